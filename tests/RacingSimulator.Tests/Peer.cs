using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;
using Network;

// The other player of a room, played by the test over the Play Games stand-in's datagrams.
sealed class Peer : IDisposable
{
    /// <summary>
    /// Loopback socket on a port chosen by the system.
    /// </summary>
    readonly UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
    readonly int gamePort;
    public readonly string Id;
    public readonly List<IMessage> Messages = new List<IMessage>();

    public Peer(string id)
    {
        Id = id;
        // Binding port 0 finds a free port. The probe is closed again so the game can bind that
        // port.
        using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) gamePort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
    }

    // Starts the game in the garage, as player p1, and joins its quick game on t1.
    public void JoinQuickGame()
    {
        int port = ((IPEndPoint)socket.Client.LocalEndPoint).Port;
        Game.Start("--scene", "garage", "--player", "Ann", "--player-id", "p1", "--port", gamePort.ToString(), "--peer", "127.0.0.1:" + port);
        Host.Do("quickgame:t1");
        string[] join = WaitFor("JOIN");
        // Answers the game's JOIN, echoing its second field, with the peer's id and name.
        Send("JOIN", join[1], Id, "Tester");
        Assert.True(Game.RunUntil(() => Application.loadedLevelName == "t1" && null != GameManager.Instance, 2f));
    }

    public void Send(params object[] fields)
    {
        // Fields are joined with '|'. Pump splits on '|', so no field may contain one.
        byte[] data = Encoding.UTF8.GetBytes(string.Join("|", fields));
        socket.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, gamePort));
        System.Threading.Thread.Sleep(50); // the game's receiving thread hands it to the next frame
    }

    /// <summary>
    /// Base64 keeps the binary message free of '|'. It is field 2, which is where Pump reads it.
    /// </summary>
    public void Send(IMessage message, byte view) { Send("MSG", 1, Convert.ToBase64String(MessageSerializer.Serialize(message, view))); }

    // Runs the game until a datagram of that kind arrives; messages are kept as they come.
    public string[] WaitFor(string kind)
    {
        string[] found = null;
        // Datagrams that arrive before the wanted one are still stored in Messages.
        Pump(f => { if (f[0] == kind) found = f; }, () => found != null);
        return found;
    }

    // Runs the game until the game has sent a message of that type.
    public T Receive<T>() where T : IMessage
    {
        Pump(f => { }, () => Messages.Exists(m => m is T));
        // FindLast returns the newest message of that type.
        return (T)Messages.FindLast(m => m is T);
    }

    void Pump(Action<string[]> take, Func<bool> done)
    {
        Game.RunUntil(() =>
        {
            // Sleeps for a millisecond when nothing is waiting, so the game's thread can deliver
            // without a busy spin.
            if (socket.Available == 0) System.Threading.Thread.Sleep(1);
            // Reading stops once done holds, so later datagrams stay in the socket for the next
            // call.
            while (!done() && socket.Available > 0)
            {
                IPEndPoint from = null;
                string[] f = Encoding.UTF8.GetString(socket.Receive(ref from)).Split('|');
                byte view = 0;
                if (f[0] == "MSG") Messages.Add(MessageSerializer.Deserialize(Convert.FromBase64String(f[2]), ref view));
                take(f);
            }
            return done();
        }, 3f);
        // Fails the test when nothing arrived within 3 s.
        Assert.True(done());
    }

    public void Dispose() { socket.Close(); }
}
