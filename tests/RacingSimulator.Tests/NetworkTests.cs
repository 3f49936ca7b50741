using System.Linq;
using UnityEngine;
using Xunit;
using Network;

public class NetworkTests
{
    [Fact]
    public void TheFirstToFinishWinsTheRoomsRace()
    {
        using (Peer peer = new Peer("a0"))
        {
            peer.JoinQuickGame();
            Assert.Equal(GameManager.GameMode.Network, GameManager.Mode);
            Assert.Equal(NetworkUtils.ConnectionState.Connected, NetworkUtils.State);
            // The game announces itself with the name given by --player.
            Assert.Equal("Ann", peer.Receive<PlayerInfoMessage>().PlayerName);
            Game.Run(0.5f);
            Assert.Equal("waiting for opponent", GuiInGame.Instance.waitingForOpponentLabel.text);
            Assert.True(GuiInGame.Instance.waitingForOpponentLabel.gameObject.activeInHierarchy);
            // The race waits in Start until the opponent's PlayerInfo arrives.
            Assert.Equal(GameManager.GameState.Start, GameManager.Instance.State);

            // View 0xFF addresses the room as a whole, not one view.
            peer.Send(new PlayerInfoMessage { PlayerName = "Tester", Option1 = 1 }, 0xFF);
            Assert.True(Game.RunUntil(() => GameManager.Instance.IsPlaying(), 5f));
            RoarCar opponent = NetworkUtils.RemoteUser.GetEntity().GetComponent<RoarCar>();
            Assert.Equal("Coupe", opponent.name);
            peer.Send(new TransformMessage { x = 2, z = 30 }, 1);
            Game.Run(0.5f);
            // y is left unset in the message and arrives as 0.
            Assert.Equal(new Vector3(2, 0, 30), opponent.transform.position);

            Assert.True(Game.RunUntil(Game.Ended, 20f));
            // The results are read 1.1 s after the race ends.
            Game.Run(1.1f);
            Assert.Equal(GameManager.RaceResult.Win, GameManager.Instance.Result);
            Assert.Equal(new[] { 1, 1200 }, new[] { Registry.WinCount, Registry.Coin });
            Assert.Equal("Tester", GuiInGame.Instance.multiplayerResultsOpponentNameLabel.text);
            Assert.Equal(Utils.FormatTime(GameManager.Instance.ElapsedTime), GuiInGame.Instance.multiplayerResultsMyTimeLabel.text);
            // The game sends its finish time as text, written in the invariant culture.
            Assert.Equal(GameManager.Instance.ElapsedTime, float.Parse(peer.Receive<TextMessage>().Text, System.Globalization.CultureInfo.InvariantCulture), 2);
        }
    }

    [Fact]
    public void MessagesComeBackFromTheSerializerAndAnUnknownTypeIsNull()
    {
        IMessage[] messages =
        {
            new PlayerInfoMessage { Option1 = 1, Option4 = 4, PlayerName = "Ann" },
            new ControlMessage { Controls = 7, Flags = (int)ControlMessage.ControlFlags.Handbrake },
            new TransformMessage { time = 1.5f, x = 1, y = 2, z = 3, rx = 4, ry = 5, rz = 6, rpm = 7, flags = 8 },
            new TextMessage { Text = "12.345" },
        };
        foreach (IMessage message in messages)
        {
            // Deserialize writes the view that Serialize stored, here 9. Byte 1 carries the
            // message type.
            byte view = 0;
            byte[] data = MessageSerializer.Serialize(message, 9);
            Assert.Equal(message.GetMessageType(), data[1]);
            Assert.Equal(message, MessageSerializer.Deserialize(data, ref view));
            Assert.Equal(9, view);
        }
        byte unknown = 0;
        // Type 42 has no message class, so Deserialize returns null.
        Assert.Null(MessageSerializer.Deserialize(new byte[] { 1, 42, 0, 0 }, ref unknown));
    }

    [Fact]
    public void TheRoomDispatchesByViewChoosesTheLowestIdAsHostAndALeaverLoses()
    {
        using (Peer peer = new Peer("a0"))
        {
            peer.JoinQuickGame();
            // "a0" sorts below "p1", so the peer is host.
            Assert.Equal("a0", NetworkUtils.Instance.GetHostPlayer().GetId());
            Assert.Equal("p1", NetworkUtils.LocalUser.GetId());

            RtmView view = new GameObject("view").AddComponent<RtmView>();
            view.SetViewId(7);
            IMessage atView = null, atRoom = null;
            view.AddHandler((reliable, sender, message) => atView = message);
            NetworkUtils.Instance.MessageReceived += (reliable, sender, message) => atRoom = message;
            // No handler listens on view 8. View messages do not reach MessageReceived, so the
            // last room message stays "room".
            peer.Send(new ControlMessage { Controls = 1 }, 8);
            peer.Send(new TextMessage { Text = "room" }, 0xFF);
            peer.Send(new ControlMessage { Controls = 2 }, 7);
            Game.Run(0.2f);
            Assert.Equal(2, ((ControlMessage)atView).Controls);
            Assert.Equal("room", ((TextMessage)atRoom).Text);

            peer.Send(new PlayerInfoMessage { PlayerName = "Tester" }, 0xFF);
            Assert.True(Game.RunUntil(() => GameManager.Instance.IsPlaying(), 5f));
            // A LEAVE with the peer's own id ends the race within a second, and the remaining
            // player wins.
            peer.Send("LEAVE", peer.Id);
            Assert.True(Game.RunUntil(Game.Ended, 1f));
            Game.Run(1.1f);
            Assert.Equal(GameManager.RaceResult.Win, GameManager.Instance.Result);
            Assert.Equal("Opponent left the race", GuiInGame.Instance.multiplayerResultsStatusLabel.text);
        }
    }
}
