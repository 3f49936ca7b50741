// Stand-in for the Google Play Games plug-in and its servers (sign-in, real-time rooms, saved
// games, achievements, leaderboards). Sign-in takes the player named by the settings; a room joins
// this program and one peer program on this machine over UDP (addresses and ports are settings);
// saved games are files in a folder; achievements and scores are printed and remembered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public static class PlayGamesSettings
    {
        public static string PlayerName = "Player";
        public static string PlayerId = "p1";
        public static string Address = "127.0.0.1";
        public static int Port;
        public static string PeerAddress = "127.0.0.1";
        public static int PeerPort;
        public static string SaveFolder;
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        PlayGamesClientConfiguration config;
        bool authenticated;

        public static bool DebugLogEnabled;
        public static PlayGamesPlatform Instance { get; private set; }
        public readonly HashSet<string> UnlockedAchievements = new HashSet<string>();
        public readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
        public RealTimeClient RealTime { get; private set; }
        public SavedGameClient SavedGame { get; private set; }

        PlayGamesPlatform(PlayGamesClientConfiguration config)
        {
            this.config = config;
            RealTime = new RealTimeClient(this);
            SavedGame = new SavedGameClient(this);
        }

        public static void InitializeInstance(PlayGamesClientConfiguration config)
        {
            // the sign-in and the room belong to the device's Play services: a second client keeps them
            if (Instance != null) Instance.config = config;
            else Instance = new PlayGamesPlatform(config);
        }

        public static PlayGamesPlatform Activate() { Social.Active = Instance; return Instance; }

        internal InvitationReceivedDelegate InvitationDelegate { get { return config.invitationDelegate; } }

        /// <summary>
        /// Sign-in here always succeeds and the callback runs before Authenticate returns, whereas
        /// the plug-in's sign-in can fail or be cancelled by the player.
        /// </summary>
        public void Authenticate(Action<bool> callback, bool silent)
        {
            authenticated = true;
            RealTime.Open();
            Engine.Log("play games: signed in as " + PlayGamesSettings.PlayerName + (silent ? " (silently)" : ""));
            if (callback != null) callback(true);
        }

        public void SignOut() { authenticated = false; Engine.Log("play games: signed out"); }
        public bool IsAuthenticated() { return authenticated; }
        public string GetUserDisplayName() { return authenticated ? PlayGamesSettings.PlayerName : string.Empty; }

        bool Answer(Action<bool> callback, string what)
        {
            if (!authenticated) Engine.Log("play games: not signed in, " + what + " refused");
            else Engine.Log("play games: " + what);
            if (callback != null) callback(authenticated);
            return authenticated;
        }

        /// <summary>
        /// Only logs the steps. No count is kept and this call never unlocks the achievement,
        /// unlike the plug-in, which adds the steps on its servers.
        /// </summary>
        public void IncrementAchievement(string id, int steps, Action<bool> callback) { Answer(callback, "achievement " + id + " +" + steps); }

        public void ReportProgress(string id, double progress, Action<bool> callback)
        {
            if (Answer(callback, "achievement " + id + " at " + progress + "%") && progress >= 100.0) UnlockedAchievements.Add(id);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (Answer(callback, "score " + score + " on leaderboard " + board)) Scores[board] = score;
        }

        /// <summary>
        /// Both screens are only logged and nothing is shown, unlike the plug-in, which opens its
        /// own leaderboard and achievements screens.
        /// </summary>
        public void ShowLeaderboardUI() { Engine.Log("play games: leaderboard screen shown"); }
        public void ShowAchievementsUI() { Engine.Log("play games: achievements screen shown"); }
    }

    // A room of this program and the peer program: datagrams "KIND|field|…" between the two.
    public class RealTimeClient
    {
        readonly PlayGamesPlatform platform;
        readonly List<Invitation> invitations = new List<Invitation>();
        UdpClient socket;
        RealTimeMultiplayerListener listener;
        Participant peer;
        string[] waitingPeer;
        uint quickVariant;
        bool quick;
        object[] calling;
        Timer retry;

        internal RealTimeClient(PlayGamesPlatform platform) { this.platform = platform; }

        Participant Self { get { return new Participant(PlayGamesSettings.PlayerId, PlayGamesSettings.PlayerName); } }

        // Listens on the port of the settings (again when the settings change).
        internal void Open()
        {
            if (socket != null && ((IPEndPoint)socket.Client.LocalEndPoint).Port == PlayGamesSettings.Port) return;
            if (socket != null) socket.Close();
            socket = null;
            if (PlayGamesSettings.Port == 0) return;
            socket = new UdpClient(new IPEndPoint(IPAddress.Parse(PlayGamesSettings.Address), PlayGamesSettings.Port));
            UdpClient s = socket;
            Thread thread = new Thread(() =>
            {
                IPEndPoint from = null;
                try { while (true) { string text = Encoding.UTF8.GetString(s.Receive(ref from)); Engine.Post(() => Receive(text.Split('|'))); } }
                catch (Exception) { }
            });
            thread.IsBackground = true;
            thread.Start();
            if (retry != null) return;
            // a request is sent again each second until the peer answers (it may start later)
            retry = new Timer(o => { object[] c = calling; if (c != null && peer == null) Send(c); }, null, 1000, 1000);
            AppDomain.CurrentDomain.ProcessExit += (o, e) => { if (peer != null) Send("LEAVE", PlayGamesSettings.PlayerId); };
        }

        void Send(params object[] fields)
        {
            Open();
            if (socket == null) return;
            byte[] data = Encoding.UTF8.GetBytes(string.Join("|", fields));
            socket.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(PlayGamesSettings.PeerAddress), PlayGamesSettings.PeerPort));
        }

        bool Start(RealTimeMultiplayerListener l)
        {
            listener = l;
            if (!platform.IsAuthenticated()) { l.OnRoomConnected(false); return false; }
            Open();
            l.OnRoomSetupProgress(20f);
            return true;
        }

        /// <summary>
        /// The listener is never given OnPeersConnected here: only OnRoomSetupProgress(100) and
        /// OnRoomConnected(true) mark the peer's arrival, whereas the plug-in also reports the
        /// peers that connected.
        /// </summary>
        void Connect(string id, string name)
        {
            quick = false;
            calling = null;
            peer = new Participant(id, name);
            Engine.Log("play games: room connected with " + name + " (" + id + ")");
            listener.OnRoomSetupProgress(100f);
            listener.OnRoomConnected(true);
        }

        void Receive(string[] f)
        {
            switch (f[0])
            {
                case "JOIN":
                    if (peer != null) { if (peer.ParticipantId == f[2]) Send("JOIN", f[1], PlayGamesSettings.PlayerId, PlayGamesSettings.PlayerName); return; }
                    if (quick && uint.Parse(f[1]) == quickVariant) { Send("JOIN", quickVariant, PlayGamesSettings.PlayerId, PlayGamesSettings.PlayerName); Connect(f[2], f[3]); }
                    else waitingPeer = f;
                    break;
                case "INVITE":
                    if (peer != null) { if (peer.ParticipantId == f[2]) Send("ACCEPT", PlayGamesSettings.PlayerId, PlayGamesSettings.PlayerName); return; }
                    if (invitations.Exists(i => i.InvitationId == f[2])) return;
                    Invitation invitation = new Invitation { Variant = uint.Parse(f[1]), InvitationId = f[2], Inviter = new Participant(f[2], f[3]) };
                    invitations.Add(invitation);
                    Engine.Log("play games: invitation from " + f[3]);
                    if (platform.InvitationDelegate != null) platform.InvitationDelegate(invitation, false);
                    break;
                case "ACCEPT":
                    if (peer == null && listener != null) Connect(f[1], f[2]);
                    break;
                case "MSG":
                    if (peer != null && listener != null) listener.OnRealTimeMessageReceived(f[1] == "1", peer.ParticipantId, Convert.FromBase64String(f[2]));
                    break;
                case "LEAVE":
                    if (peer == null) return;
                    Participant gone = peer;
                    peer = null;
                    Engine.Log("play games: " + gone.DisplayName + " left the room");
                    listener.OnParticipantLeft(gone);
                    listener.OnPeersDisconnected(new string[] { gone.ParticipantId });
                    break;
            }
        }

        /// <summary>
        /// minOpponents and maxOpponents are ignored. The room always holds just the one peer
        /// program of the settings, whereas the plug-in can match several opponents.
        /// </summary>
        public void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener l)
        {
            if (!Start(l)) return;
            quick = true;
            quickVariant = variant;
            calling = new object[] { "JOIN", variant, PlayGamesSettings.PlayerId, PlayGamesSettings.PlayerName };
            Send(calling);
            if (waitingPeer != null && uint.Parse(waitingPeer[1]) == variant) Connect(waitingPeer[2], waitingPeer[3]);
            waitingPeer = null;
        }

        /// <summary>
        /// No screen is shown. The invitation goes straight to the peer address of the settings,
        /// where the plug-in would let the player choose whom to invite.
        /// </summary>
        public void CreateWithInvitationScreen(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener l)
        {
            if (!Start(l)) return;
            calling = new object[] { "INVITE", variant, PlayGamesSettings.PlayerId, PlayGamesSettings.PlayerName };
            Send(calling);
        }

        public void AcceptInvitation(string invitationId, RealTimeMultiplayerListener l)
        {
            Invitation invitation = invitations.FirstOrDefault(i => i.InvitationId == invitationId);
            if (invitation == null || !Start(l)) return;
            invitations.Remove(invitation);
            Send("ACCEPT", PlayGamesSettings.PlayerId, PlayGamesSettings.PlayerName);
            Connect(invitation.Inviter.ParticipantId, invitation.Inviter.DisplayName);
        }

        // The inbox screen: here the newest invitation is the one taken.
        public void AcceptFromInbox(RealTimeMultiplayerListener l)
        {
            if (invitations.Count > 0) AcceptInvitation(invitations[invitations.Count - 1].InvitationId, l);
        }

        public void LeaveRoom()
        {
            if (peer != null) Send("LEAVE", PlayGamesSettings.PlayerId);
            bool wasInRoom = peer != null || quick;
            peer = null;
            quick = false;
            calling = null;
            if (wasInRoom && listener != null) listener.OnLeftRoom();
        }

        /// <summary>
        /// The reliable flag only travels as 1 or 0 in the datagram. Both kinds go over plain UDP
        /// and may be lost or reordered, unlike the plug-in's reliable messages, which are
        /// delivered.
        /// </summary>
        public void SendMessageToAll(bool reliable, byte[] data)
        {
            if (peer != null) Send("MSG", reliable ? 1 : 0, Convert.ToBase64String(data));
        }

        public void SendMessage(bool reliable, string participantId, byte[] data)
        {
            if (peer != null && peer.ParticipantId == participantId) SendMessageToAll(reliable, data);
        }

        public List<Participant> GetConnectedParticipants()
        {
            List<Participant> list = new List<Participant> { Self };
            if (peer != null) list.Add(peer);
            return list.OrderBy(p => p.ParticipantId, StringComparer.Ordinal).ToList();
        }

        public Participant GetSelf() { return Self; }
    }

    // Saved games: one file a slot in the save folder.
    public class SavedGameClient : ISavedGameClient
    {
        readonly PlayGamesPlatform platform;
        internal SavedGameClient(PlayGamesPlatform platform) { this.platform = platform; }

        static string PathOf(ISavedGameMetadata game)
        {
            string folder = PlayGamesSettings.SaveFolder ?? Path.Combine(Application.persistentDataPath, "saves");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, game.Filename + ".sav");
        }

        /// <summary>
        /// source and strategy are ignored and nothing is read or resolved. The callback runs
        /// before the call returns, whereas the plug-in answers later.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy strategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (!platform.IsAuthenticated()) callback(SavedGameRequestStatus.AuthenticationError, null);
            else callback(SavedGameRequestStatus.Success, new SavedGameMetadata { Filename = filename });
        }

        /// <summary>
        /// The file is written and the callback runs at once, with no sign-in check, unlike the
        /// plug-in, which answers asynchronously.
        /// </summary>
        public void CommitUpdate(ISavedGameMetadata game, SavedGameMetadataUpdate update, byte[] data, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            File.WriteAllBytes(PathOf(game), data);
            Engine.Log("play games: saved game " + game.Filename + " (" + data.Length + " bytes, " + update.Description + ")");
            callback(SavedGameRequestStatus.Success, game);
        }

        public void ReadBinaryData(ISavedGameMetadata game, Action<SavedGameRequestStatus, byte[]> callback)
        {
            string path = PathOf(game);
            callback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
        }

        class SavedGameMetadata : ISavedGameMetadata { public string Filename { get; set; } }
    }
}

namespace GooglePlayGames.BasicApi
{
    public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept);

    public enum DataSource { ReadCacheOrNetwork, ReadNetworkOnly }

    public class PlayGamesClientConfiguration
    {
        internal InvitationReceivedDelegate invitationDelegate;

        public class Builder
        {
            readonly PlayGamesClientConfiguration config = new PlayGamesClientConfiguration();
            public Builder WithInvitationDelegate(InvitationReceivedDelegate d) { config.invitationDelegate = d; return this; }
            public PlayGamesClientConfiguration Build() { return config; }
        }
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Participant
    {
        public Participant(string id, string name) { ParticipantId = id; DisplayName = name; }
        public string ParticipantId { get; private set; }
        public string DisplayName { get; private set; }
    }

    public class Invitation
    {
        public uint Variant { get; internal set; }
        public string InvitationId { get; internal set; }
        public Participant Inviter { get; internal set; }
    }

    public interface RealTimeMultiplayerListener
    {
        void OnRoomSetupProgress(float percent);
        void OnRoomConnected(bool success);
        void OnLeftRoom();
        void OnPeersConnected(string[] participantIds);
        void OnPeersDisconnected(string[] participantIds);
        void OnParticipantLeft(Participant participant);
        void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum ConflictResolutionStrategy { UseLongestPlaytime, UseUnmerged }
    public enum SavedGameRequestStatus { Success, AuthenticationError }

    public interface ISavedGameMetadata { string Filename { get; } }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy strategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void CommitUpdate(ISavedGameMetadata game, SavedGameMetadataUpdate update, byte[] data, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata game, Action<SavedGameRequestStatus, byte[]> callback);
    }

    public class SavedGameMetadataUpdate
    {
        public string Description { get; private set; }

        public class Builder
        {
            string description;
            public Builder WithUpdatedDescription(string d) { description = d; return this; }
            public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate { Description = description }; }
        }
    }
}
