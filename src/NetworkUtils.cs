/*
 * Keeps the multiplayer room's state in static properties and talks to a network service that
 * Instance creates on first use, subscribing the three handlers below. SendReady marks this side
 * ready and sends the player's name and car index. An incoming PlayerInfoMessage marks the
 * opponent ready and records its car, and an incoming TextMessage carries the opponent's finish
 * time. A successful room connection clears race state, switches to Network mode and loads the
 * road of Variant. DestroySingleton leaves the room, so the next access to Instance builds and
 * subscribes a new service.
 */
using System.Globalization;
using UnityEngine;
using Network;

//======================================//
// Class  : NetworkUtils
// The Google Play service of the game and the state of its room: the players, their readiness and finish.
//======================================//
public static class NetworkUtils
{
	public enum ConnectionState
	{
		Disconnected,
		Connecting,
		Connected
	}

	// messages of NetworkUtils itself go to MessageReceived, not to a view
	private const byte ROOM_VIEW = 0xFF;

	private static GooglePlayNetworkService _instance;

	public static ConnectionState State { get; set; }
	public static uint Variant { get; set; }
	public static bool IsPlayerReady { get; private set; }
	public static bool IsOpponentReady { get; private set; }
	public static float OpponentFinishTime { get; private set; }
	public static int OpponentCar { get; private set; }

	public static bool IsMatchReady
	{
		get { return IsPlayerReady && IsOpponentReady; }
	}

	public static GooglePlayNetworkService Instance
	{
		get
		{
			if (null == _instance)
			{
				_instance = new GooglePlayNetworkService();
				_instance.RoomConnected += OnRoomConnected;
				_instance.LeftRoom += OnLeftRoom;
				_instance.MessageReceived += OnMessageReceived;
				_instance.Initialize();
			}
			return _instance;
		}
	}

	public static void DestroySingleton()
	{
		if (null == _instance) { return; }

		_instance.LeaveRoom();
		// Nulling the field makes the next Instance access create a fresh, newly subscribed
		// service.
		_instance = null;
		State = ConnectionState.Disconnected;
	}

	public static RoomPlayer LocalUser
	{
		get { return Instance.GetLocalPlayer(); }
	}

	public static RoomPlayer RemoteUser
	{
		get
		{
			foreach (RoomPlayer p in Instance.GetPlayers())
			{
				// The first player who is not local; null when the room holds only this side.
				if (!p.IsLocal()) { return p; }
			}
			return null;
		}
	}

	public static string RemoteUserId
	{
		get { return null != RemoteUser ? RemoteUser.GetId() : string.Empty; }
	}

	public static void SendReady()
	{
		IsPlayerReady = true;

		PlayerInfoMessage info = new PlayerInfoMessage();
		info.PlayerName = Instance.GetUserName();
		if (null != CarRepository.Instance)
		{
			// FindIndex gives -1 when no prefab has the selected name, and Max turns that into 0,
			// the first car. CarRepository.FindNetEntity reads the received value as OpponentCar.
			info.Option1 = (byte)System.Math.Max(0, CarRepository.Instance._lstCar.FindIndex(c => c.name == Registry.SelectedCar));
		}
		Instance.SendToAll(true, info, ROOM_VIEW);
	}

	// the race has begun: readiness and the opponent's finish are for the next one
	public static void StartRace()
	{
		IsPlayerReady = false;
		IsOpponentReady = false;
		OpponentFinishTime = 0f;
	}

	public static void SendFinish()
	{
		TextMessage finish = new TextMessage();
		// Sent with three decimals in the invariant culture, so 12.3456 becomes "12.346". The
		// receiver parses it with the same culture whatever the device's decimal separator.
		finish.Text = GameManager.Instance.ElapsedTime.ToString("F3", CultureInfo.InvariantCulture);
		Instance.SendToAll(true, finish, ROOM_VIEW);
	}

	private static void OnMessageReceived(bool isReliable, string senderId, IMessage message)
	{
		if (message is PlayerInfoMessage)
		{
			IsOpponentReady = true;
			OpponentCar = ((PlayerInfoMessage)message).Option1;
		}
		else if (message is TextMessage)
		{
			float time;
			// Text that doesn't parse leaves the previous finish time unchanged.
			if (float.TryParse(((TextMessage)message).Text, NumberStyles.Float, CultureInfo.InvariantCulture, out time)) { OpponentFinishTime = time; }
		}
	}

	// the room is ready: the race of the room's variant loads in Network mode
	private static void OnRoomConnected(bool success)
	{
		// A failed connection only marks the state Disconnected and loads nothing.
		State = success ? ConnectionState.Connected : ConnectionState.Disconnected;
		if (!success) { return; }

		StartRace();
		GameManager.Mode = GameManager.GameMode.Network;
		Application.LoadLevel(GameManager.ToRoadName(Variant));
	}

	private static void OnLeftRoom()
	{
		State = ConnectionState.Disconnected;
	}
}
