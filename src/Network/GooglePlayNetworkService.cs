/*
 * Connects the game to Google Play Games: it configures and activates the platform, signs in,
 * creates or joins two-player real-time rooms, and acts as the library's real-time listener, so
 * that room, peer and message callbacks update the player bookkeeping inherited from
 * NetworkService before raising its events. Outgoing messages are serialized together with a view
 * byte, and incoming bytes are deserialized and routed either to MessageReceived or to registered
 * views. Saving and loading run as chains of saved-game callbacks that end in GameSaved or
 * GameLoaded. Members that cast Social.Active depend on OnInitialize having activated the platform
 * first.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.BasicApi.SavedGame;
using System;

namespace Network
{   
    public class GooglePlayNetworkService : NetworkService, GooglePlayGames.BasicApi.Multiplayer.RealTimeMultiplayerListener
    {
        /// <summary>
        /// The one slot that both OpenSaveSlot and LoadGame open, so a load reads what the last
        /// save committed.
        /// </summary>
        public const string SaveSlotName = "racingsimsaved1";
        /// <summary>
        /// Written only when an invitation arrives without auto-launch, just before the inbox is
        /// opened.
        /// </summary>
        GooglePlayGames.BasicApi.Multiplayer.Invitation pendingInvitation;

        /// <summary>
        /// Runs from NetworkService.Initialize. Activate makes PlayGamesPlatform the Social.Active
        /// platform, which the saved-game and achievement members cast to, so they must not run
        /// before this; invitations arriving later go to OnInvitationReceived.
        /// </summary>
        protected override void OnInitialize()
        {
            PlayGamesClientConfiguration config = new
                   PlayGamesClientConfiguration.Builder().WithInvitationDelegate(OnInvitationReceived).Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.DebugLogEnabled = true;
            PlayGamesPlatform.Activate();
        }

        /// <summary>
        /// The variant is stored before any check, so it changes even for an invitation that is
        /// then ignored. An invitation is acted on only when GameManager accepts the variant and
        /// its road name equals the literal compared below.
        /// </summary>
        private void OnInvitationReceived(Invitation invitation, bool shouldAutoLaunch)
        {
            NetworkUtils.Variant = (uint)invitation.Variant;

            if (!GameManager.IsNextRoad(NetworkUtils.Variant))
                return;

            string mode = GameManager.ToRoadName(NetworkUtils.Variant);
            if (String.Compare("t1", mode) != 0)
                return;

            NetworkUtils.State = NetworkUtils.ConnectionState.Connecting;

            // Auto-launch accepts this exact invitation at once and switches to the garage scene
            // unless it is already loaded (names compared ignoring case); otherwise the invitation
            // is kept and the inbox is shown so the user can pick one.
            if (shouldAutoLaunch)
            {
                PlayGamesPlatform.Instance.RealTime.AcceptInvitation(invitation.InvitationId, this);
                if (!Application.loadedLevelName.Equals("garage", StringComparison.OrdinalIgnoreCase))
                    Application.LoadLevel("garage");
            }
            else
            {
                pendingInvitation = invitation;
                PlayGamesPlatform.Instance.RealTime.AcceptFromInbox(this);
            }
        }

        /// <summary>
        /// The second Authenticate argument is the silent flag; the result passed to the callback
        /// is discarded, so callers learn the outcome only through IsAuthenticated.
        /// </summary>
        public override void SignIn()
        {
            PlayGamesPlatform.Instance.Authenticate((bool a) => { }, false);
        }

        public override void SignInSilently()
        {
            PlayGamesPlatform.Instance.Authenticate((bool a) => { }, true);
        }

        public override void SignOut()
        {
            PlayGamesPlatform.Instance.SignOut();
        }

        public override void Refresh()
        {
        }

        public override bool IsAuthenticated()
        {
            return PlayGamesPlatform.Instance.IsAuthenticated();
        }

        public override void LeaveRoom()
        {
            PlayGamesPlatform.Instance.RealTime.LeaveRoom();
        }

        /// <summary>
        /// The two 1 arguments are the minimum and maximum opponent counts, so the room is for
        /// exactly two players, matched on the same variant.
        /// </summary>
        public override void CreateQuickGame(uint variant)
        {
            PlayGamesPlatform.Instance.RealTime.CreateQuickGame(1, 1, variant, this);
        }

        public override void CreateWithInvitationScreen(uint variant)
        {
            PlayGamesPlatform.Instance.RealTime.CreateWithInvitationScreen(1, 1, variant, this);
        }

        /// <summary>
        /// The view byte is handed to the serializer with the message; on receipt
        /// OnRealTimeMessageReceived gets a view byte back from Deserialize and routes on it.
        /// </summary>
        public override void SendToAll(bool reliable, IMessage data, byte view)
        {
            byte[] serialized = MessageSerializer.Serialize(data, view);
            PlayGamesPlatform.Instance.RealTime.SendMessageToAll(reliable, serialized);
        }

        public override void SendTo(bool reliable, string recepient, IMessage data, byte view)
        {
            byte[] serialized = MessageSerializer.Serialize(data, view);
            PlayGamesPlatform.Instance.RealTime.SendMessage(reliable, recepient, serialized);
        }

        public override string GetUserName()
        {
            return PlayGamesPlatform.Instance.GetUserDisplayName();
        }

        public void OnRoomSetupProgress(float percent)
        {
            base.RaiseRoomSetupProgress(percent);
        }

        /// <summary>
        /// ClearRoom runs first, even on failure, so nothing from an earlier room survives. On
        /// success each connected participant becomes a RoomPlayer, and the one whose id matches
        /// GetSelf is marked local. UpdateHost runs in both cases, leaving the host null after a
        /// failure because the room is then empty.
        /// </summary>
        public void OnRoomConnected(bool success)
        {
            ClearRoom();

            if (success)
            {
                foreach (Participant p in PlayGamesPlatform.Instance.RealTime.GetConnectedParticipants())
                {
                    RoomPlayer rp = new RoomPlayer(p.ParticipantId);
                    rp.SetDisplayName(p.DisplayName);

                    if (PlayGamesPlatform.Instance.RealTime.GetSelf().ParticipantId == p.ParticipantId)
                    {
                        rp.SetLocal(true);
                        SetLocalPlayer(rp);
                    }
                    else
                        rp.SetLocal(false);

                    AddPlayer(rp);
                }
            }

            UpdateHost();

            base.RaiseRoomConnected(success);
        }

        public void OnLeftRoom()
        {
            ClearRoom();

            RaiseLeftRoom();
        }

        public void OnPeersConnected(string[] participantIds)
        {
            base.RaisePeersConnected(participantIds);
        }

        /// <summary>
        /// Ids not in the room are skipped; each known one is removed along with a view it owns and
        /// reported through PlayerLeft, and afterwards PeersDisconnected receives the full array,
        /// unknown ids included.
        /// </summary>
        public void OnPeersDisconnected(string[] participantIds)
        {
            foreach (string p in participantIds)
            {
                RoomPlayer roomPlayer = FindPlayer(p);
                if (roomPlayer != null)
                {
                    RemovePlayer(p);
                    RaisePlayerLeft(roomPlayer);
                }
            }

            base.RaisePeersDisconnected(participantIds);
        }

        public void OnParticipantLeft(Participant participant)
        {
            RoomPlayer roomPlayer = FindPlayer(participant.ParticipantId);
            if (roomPlayer != null)
            {
                RemovePlayer(participant.ParticipantId);
                RaisePlayerLeft(roomPlayer);
            }
        }

        /// <summary>
        /// Deserialize fills view through ref, and a null message is dropped. View 0xFF goes to
        /// MessageReceived subscribers; any other value goes to DispatchMessage, where 0 reaches
        /// every owner view and, for example, 3 reaches only the view registered with id 3.
        /// </summary>
        public void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data)
        {
            byte view = 0x0;

            IMessage msg = MessageSerializer.Deserialize(data, ref view);
            if (msg == null)
                return;

            if (view == 0xFF)
                RaiseMessageReceived(isReliable, senderId, msg);
            else
                DispatchMessage(view, isReliable, senderId, msg);
        }
        
        /// <summary>
        /// First step of saving: the slot is opened from the network with the UseUnmerged conflict
        /// strategy, then OnSaveSlotOpened serializes the Registry and SaveGame commits it. A
        /// failed status at any step ends the chain without raising an event.
        /// </summary>
        public override void OpenSaveSlot()
        {
            ISavedGameClient savedGameClient = ((PlayGamesPlatform)Social.Active).SavedGame;
            savedGameClient.OpenWithAutomaticConflictResolution(
                                SaveSlotName,
                                DataSource.ReadNetworkOnly,
                                ConflictResolutionStrategy.UseUnmerged,
                                this.OnSaveSlotOpened);
        }

        /// <summary>
        /// Same open call, then OnSaveOpenedForLoad reads the slot's bytes and OnSaveDataRead gives
        /// them to Registry before GameLoaded is raised.
        /// </summary>
        public override void LoadGame()
        {
            ISavedGameClient savedGameClient = ((PlayGamesPlatform)Social.Active).SavedGame;
            savedGameClient.OpenWithAutomaticConflictResolution(
                                SaveSlotName,
                                DataSource.ReadNetworkOnly,
                                ConflictResolutionStrategy.UseUnmerged,
                                this.OnSaveOpenedForLoad);
        }

        /// <summary>
        /// Only the description is updated, rebuilt on each commit from the local clock in the "u"
        /// format.
        /// </summary>
        private void SaveGame(ISavedGameMetadata game, byte[] data)
        {
            ISavedGameClient savedGameClient = ((PlayGamesPlatform)Social.Active).SavedGame;
            SavedGameMetadataUpdate.Builder builder;

            builder = new SavedGameMetadataUpdate.Builder();

            builder = builder.WithUpdatedDescription("Saved game at " + DateTime.Now.ToString("u"));
            SavedGameMetadataUpdate updatedMetadata = builder.Build();
            savedGameClient.CommitUpdate(game, updatedMetadata, data, OnSaveCommitted);
        }

        public void OnSaveCommitted(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            if (status == SavedGameRequestStatus.Success)
            {
                base.RaiseGameSaved();
            }
        }

        void OnSaveOpenedForLoad(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            if (status == SavedGameRequestStatus.Success)
            {
                ISavedGameClient savedGameClient = ((PlayGamesPlatform)Social.Active).SavedGame;
                savedGameClient.ReadBinaryData(game, OnSaveDataRead);
            }
        }

        void OnSaveSlotOpened(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            if (status == SavedGameRequestStatus.Success)
                SaveGame(game, Registry.ToBytes());
        }

        void OnSaveDataRead(SavedGameRequestStatus status, byte[] data)
        {
            if (status == SavedGameRequestStatus.Success)
            {
                Registry.FromBytes(data);
                RaiseGameLoaded();
            }
        }

        /// <summary>
        /// The achievement and score members discard the result, except UnlockAchievement, which
        /// reports full progress of 100 and passes the caller's callback through.
        /// </summary>
        public override void IncrementAchievement(string id, int steps)
        {
            ((PlayGamesPlatform)Social.Active).IncrementAchievement(id, steps, (bool a) => { });
        }

        public override void ReportAchievementProgress(string id, float progress)
        {
            Social.ReportProgress(id, progress, (bool a) => { });
        }

        public override void UnlockAchievement(string id, Action<bool> callback)
        {
            Social.ReportProgress(id, 100.0, callback);
        }

        public override void ReportScore(string id, long score)
        {
            Social.ReportScore(score, id, (bool a) => { });
        }

        public override void ShowLeaderboard()
        {
            Social.ShowLeaderboardUI();
        }

        public override void ShowAchievements()
        {
            Social.ShowAchievementsUI();
        }
    }

}
