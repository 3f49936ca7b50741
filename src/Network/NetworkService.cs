/*
 * Holds the platform-independent room state behind the abstract network operations. Players are
 * kept both in a list and in a dictionary keyed by participant id, and views are kept by entity
 * and by owner byte. Subclasses feed platform callbacks into the protected helpers (ClearRoom,
 * AddPlayer, RemovePlayer, UpdateHost, DispatchMessage) and then call the Raise methods, which
 * invoke the private delegates behind the public events. Initialize must run before any other
 * member, because it creates the collections they all use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Network
{
    public abstract class NetworkService
    {
        public abstract void SignIn();
        public abstract void SignInSilently();
        public abstract void SignOut();
        public abstract void Refresh();
        public abstract string GetUserName();
        public abstract bool IsAuthenticated();

        public abstract void LeaveRoom();
        public abstract void CreateQuickGame(uint variant);
        public abstract void CreateWithInvitationScreen(uint variant);
        public abstract void SendToAll(bool reliable, IMessage data, byte view);
        public abstract void SendTo(bool reliable, string recepient, IMessage data, byte view);
        public abstract void OpenSaveSlot();
        public abstract void LoadGame();
        public abstract void IncrementAchievement(string id, int steps);
        public abstract void ReportAchievementProgress(string id, float percent);
        public abstract void UnlockAchievement(string id, Action<bool> callback);
        public abstract void ReportScore(string id, long score);
        public abstract void ShowLeaderboard();
        public abstract void ShowAchievements();

        /// <summary>
        /// Mirrors players; AddPlayer and RemovePlayer update both, so lookup by id and ordered
        /// enumeration agree.
        /// </summary>
        private Dictionary<string, RoomPlayer> playersById;
        private Dictionary<NetEntity, RtmView> viewsByEntity;
        private List<RoomPlayer> players;
        /// <summary>
        /// Keyed by each view's own id byte, which is the owner value DispatchMessage routes on.
        /// </summary>
        private Dictionary<byte, RtmView> viewsByOwner;

        private RoomSetupProgressHandler roomSetupProgressChanged;
        private RoomConnectedHandler roomConnected;
        private NetworkEventHandler leftRoom;
        private PeersHandler peersConnected;
        private PeersHandler peersDisconnected;
        private PlayerLeftHandler playerLeft;
        private MessageHandler messageReceived;
        private NetworkEventHandler gameLoaded;
        private NetworkEventHandler gameSaved;

        /// <summary>
        /// Each event uses explicit accessors over a private delegate so the protected Raise
        /// methods can test it for null and invoke it; with no subscriber a raise does nothing.
        /// </summary>
        public event RoomSetupProgressHandler RoomSetupProgressChanged
        {
            add { roomSetupProgressChanged += value; }
            remove { roomSetupProgressChanged -= value; }
        }

        public event RoomConnectedHandler RoomConnected
        {
            add { roomConnected += value; }
            remove { roomConnected -= value; }
        }

        public event NetworkEventHandler LeftRoom
        {
            add { leftRoom += value; }
            remove { leftRoom -= value; }
        }

        public event PeersHandler PeersConnected
        {
            add { peersConnected += value; }
            remove { peersConnected -= value; }
        }

        public event PeersHandler PeersDisconnected
        {
            add { peersDisconnected += value; }
            remove { peersDisconnected -= value; }
        }

        public event PlayerLeftHandler PlayerLeft
        {
            add { playerLeft += value; }
            remove { playerLeft -= value; }
        }

        public event MessageHandler MessageReceived
        {
            add { messageReceived += value; }
            remove { messageReceived -= value; }
        }

        public event NetworkEventHandler GameLoaded
        {
            add { gameLoaded += value; }
            remove { gameLoaded -= value; }
        }

        public event NetworkEventHandler GameSaved
        {
            add { gameSaved += value; }
            remove { gameSaved -= value; }
        }

        /// <summary>
        /// Creates all four collections before calling the subclass hook, so OnInitialize can rely
        /// on the room state existing.
        /// </summary>
        public void Initialize()
        {
            playersById = new Dictionary<string, RoomPlayer>();
            players = new List<RoomPlayer>();

            viewsByEntity = new Dictionary<NetEntity, RtmView>();
            viewsByOwner = new Dictionary<byte, RtmView>();

            OnInitialize();
        }

        protected virtual void OnInitialize()
        {
        }

        /// <summary>
        /// Both start null. UpdateHost recomputes hostPlayer, while ClearRoom resets only
        /// localPlayer.
        /// </summary>
        private RoomPlayer localPlayer = null;
        private RoomPlayer hostPlayer = null;

        protected void RaiseRoomSetupProgress(float percent)
        {
            if (roomSetupProgressChanged != null)
                roomSetupProgressChanged(percent);
        }

        protected void RaiseRoomConnected(bool success)
        {
            if (roomConnected != null)
                roomConnected(success);
        }

        protected void RaiseLeftRoom()
        {
            if (leftRoom != null)
                leftRoom();
        }

        protected void RaisePeersConnected(string[] participantIds)
        {
            if (peersConnected != null)
                peersConnected(participantIds);
        }

        protected void RaisePeersDisconnected(string[] participantIds)
        {
            if (peersDisconnected != null)
                peersDisconnected(participantIds);
        }

        protected void RaisePlayerLeft(RoomPlayer p)
        {
            if (playerLeft != null)
                playerLeft(p);
        }

        protected void RaiseMessageReceived(bool isReliable, string senderId, IMessage msg)
        {
            if (messageReceived != null)
                messageReceived(isReliable, senderId, msg);
        }

        protected void RaiseGameLoaded()
        {
            if (gameLoaded != null)
                gameLoaded();
        }

        protected void RaiseGameSaved()
        {
            if (gameSaved != null)
                gameSaved();
        }

        /// <summary>
        /// Empties players and views and clears the local player; the host reference is left for
        /// UpdateHost to reset.
        /// </summary>
        protected void ClearRoom()
        {
            playersById.Clear();
            players.Clear();

            viewsByEntity.Clear();
            viewsByOwner.Clear();

            SetLocalPlayer(null);
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate id before the list is touched, so the two
        /// collections stay in step.
        /// </summary>
        protected void AddPlayer(RoomPlayer p)
        {
            playersById.Add(p.GetId(), p);
            players.Add(p);
        }

        /// <summary>
        /// Unknown ids are ignored. After the player is removed, only the first view in
        /// viewsByEntity with that owner is dropped, from both view maps; the break is needed
        /// because the dictionary was just changed, and continuing the loop would invalidate its
        /// enumerator.
        /// </summary>
        protected void RemovePlayer(string p)
        {
            RoomPlayer roomPlayer = FindPlayer(p);
            if ( roomPlayer != null )
            {
                players.Remove(roomPlayer);
                playersById.Remove(p);

                foreach( KeyValuePair<NetEntity, RtmView> rtmView in viewsByEntity )
                {
                    if ( rtmView.Value.GetOwner() == roomPlayer )
                    {
                        viewsByOwner.Remove(rtmView.Value.GetViewId());
                        viewsByEntity.Remove(rtmView.Key);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sorting uses the default string comparison, which is lexical rather than numeric: ids
        /// "10" and "2" sort with "10" first.
        /// </summary>
        public List<string> GetSortedPlayerIds()
        {
            List<string> ids = new List<string>();

            foreach (RoomPlayer p in GetPlayers())
            {
                ids.Add(p.GetId());
            }

            // the host is the participant with the lowest id
            ids.Sort();
            return ids;
        }

        /// <summary>
        /// Resets the host first so an empty room leaves it null; otherwise the first sorted id is
        /// looked up in playersById, which holds it because both come from the same players.
        /// </summary>
        protected void UpdateHost()
        {
            SetHostPlayer(null);

            List<string> participantIds = GetSortedPlayerIds();
            if (participantIds.Count > 0)
            {
                string hostId = participantIds[0];

                SetHostPlayer(playersById[hostId]);
            }
        }

        /// <summary>
        /// Owner 0 broadcasts to every view registered by owner; any other value reaches only the
        /// view with that id, and a message for an unregistered owner is dropped.
        /// </summary>
        protected void DispatchMessage(byte owner, bool isReliable, string senderId, IMessage evt)
        {
            if (owner == 0)
            {
                foreach (KeyValuePair<byte, RtmView> view in viewsByOwner)
                {
                    view.Value.Dispatch(isReliable, senderId, evt);
                }
            }
            else
            {
                RtmView view = GetViewByOwner(owner);
                if (view != null)
                {
                    view.Dispatch(isReliable, senderId, evt);
                }
            }
        }

        /// <summary>
        /// Registering again for the same entity replaces the earlier view instead of throwing.
        /// </summary>
        public void RegisterView(NetEntity e, RtmView view)
        {
            if (viewsByEntity.ContainsKey(e))
            {
                viewsByEntity[e] = view;
            }
            else
            {
                viewsByEntity.Add(e, view);
            }
        }

        /// <summary>
        /// A second view with the same id replaces the first.
        /// </summary>
        public void RegisterOwnerView(RtmView view)
        {
            if (viewsByOwner.ContainsKey(view.GetViewId()))
            {
                viewsByOwner[view.GetViewId()] = view;
            }
            else
            {
                viewsByOwner.Add(view.GetViewId(), view);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when nothing is registered; GetViewByOwner, GetPlayer
        /// and FindPlayer follow the same rule.
        /// </summary>
        public RtmView GetView(NetEntity e)
        {
            if (viewsByEntity.ContainsKey(e))
            {
                return viewsByEntity[e];
            }

            return null;
        }

        public RtmView GetViewByOwner(byte o)
        {
            if (viewsByOwner.ContainsKey(o))
            {
                return viewsByOwner[o];
            }

            return null;
        }

        public RoomPlayer GetPlayer(string p)
        {
            if (playersById.ContainsKey(p))
            {
                return playersById[p];
            }

            return null;
        }

        protected void SetLocalPlayer(RoomPlayer c)
        {
            localPlayer = c;
        }

        public RoomPlayer GetLocalPlayer()
        {
            return localPlayer;
        }

        protected void SetHostPlayer(RoomPlayer c)
        {
            hostPlayer = c;
        }

        public RoomPlayer GetHostPlayer()
        {
            return hostPlayer;
        }

        /// <summary>
        /// The wrapper is read-only but reflects later adds and removes, since it wraps the live
        /// list.
        /// </summary>
        public ReadOnlyCollection<RoomPlayer> GetPlayers()
        {
            return players.AsReadOnly();
        }

        /// <summary>
        /// Same lookup as GetPlayer.
        /// </summary>
        public RoomPlayer FindPlayer(string p)
        {
            if (playersById.ContainsKey(p))
            {
                return playersById[p];
            }

            return null;
        }
    }
}
