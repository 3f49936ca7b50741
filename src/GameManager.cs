/*
 * Runs one race scene. Start reads the static Mode and spawns and places the cars for that mode.
 * Race, Time and Challenge begin a countdown at once, while Network mode first sends a ready
 * signal and waits for the opponent. The CountDown coroutine starts the timer and moves the state
 * to Playing. From then on, Update, the player car's lap and item callbacks and network events
 * decide when FinishGame ends the run. FinishGame adds the distance, requests achievements and
 * computes the coin reward, either directly for local modes or one second later through
 * NetworkResult in Network mode. Pausing sets Time.timeScale to 0, which also freezes the scaled
 * clock that elapsed and remaining time read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;

/// <summary>
/// Scene-level controller reached through the static Instance, which Awake sets; a second instance
/// would overwrite it.
/// </summary>
public class GameManager : MonoBehaviour
{
    // Variables
    public const int PLAYER1_ROAD_SID = 1;
    public const int PLAYER2_ROAD_SID = 3;
    public const int ROAD_COUNT = 24;
    /// <summary>
    /// Coins for a network win; CalculateNetworkReward derives the loss and opponent amounts from
    /// it.
    /// </summary>
    private const float WIN_REWARD = 1200f;
    private const string ACHIEVEMENT_DISTANCE_10000 = "achievement_distance_10000";
    private const string ACHIEVEMENT_DISTANCE_50000 = "achievement_distance_50000";
    private const string ACHIEVEMENT_WINS_1 = "achievement_wins_1";
    private const string ACHIEVEMENT_WINS_5 = "achievement_wins_5";
    private const string ACHIEVEMENT_WINS_25 = "achievement_wins_25";
    private const string LEADERBOARD_LONG_YARD = "leaderboard_long_yard";
    private const string LEADERBOARD_THRILL_TRACK = "leaderboard_thrill_track";
    private const string LEADERBOARD_TENSION_DRIVE = "leaderboard_tension_drive";

    /// <summary>
    /// Chosen before the scene loads through the static Mode; Start branches on it to build the
    /// scene.
    /// </summary>
    public enum GameMode
    {
        Free,
        Race,
        Time,
        Challenge,
        Network
    }

    /// <summary>
    /// Start covers the countdown and Pause is entered only from Playing. End is final: FinishGame
    /// ignores repeat calls once it is reached.
    /// </summary>
    public enum GameState
    {
        Start,
        Playing,
        End,
        Pause
    }

    /// <summary>
    /// Ride follows the car with the main camera, Free uses the car's own free-look camera, and
    /// Fixed parents the main camera to the car's pause camera point; only Free game mode starts
    /// with Fixed.
    /// </summary>
    public enum FreeCameraOption
    {
        Ride,
        Free,
        Fixed
    }

    public enum RaceResult
    {
        Draw,
        Win,
        Lose
    }
    
    public SmoothFollowCS m_mainCamera;

    public RoarCar m_playerCar;
    public RoarCar m_selectedCar;
    public GameObject[] m_AICars;
    public FreeCameraOption m_freeCameraOption;
    /// <summary>
    /// Fired after pause, start, resume and finish. In Network mode it fires before the result and
    /// reward are known, since those are set one second later.
    /// </summary>
    public Action m_onGameStateChanged;
    public Action m_onLapFinished;

    /// <summary>
    /// Cars registered through AddParticipant; ranking and race start iterate over it. It is
    /// created in Awake, so cars registering in their own Start find it ready.
    /// </summary>
    List<RoarCar> m_participants;
    /// <summary>
    /// Count of items taken in order in Time mode; StartTimer resets it.
    /// </summary>
    int m_passedItemCount;
    /// <summary>
    /// Set once the network opponent leaves; it turns the network result into a win.
    /// </summary>
    bool m_opponentLeft;
    
    private static GameManager m_instance;
    /// <summary>
    /// Static, so the mode chosen before loading the scene survives the scene load; it defaults to
    /// Free.
    /// </summary>
    private static GameMode m_gameMode = GameMode.Free;
    private GameState m_gameState;
    private GameObject m_currentCamera;
    private int m_countDown;
    private int m_playerScore;
    private int m_lapCount;
    private int m_opponentReward;
    private int m_reward;
    private bool m_goalReached;
    private RaceResult m_result;
    private float m_gameStartTime;
    private float m_gameEndTime;
    private float m_timeLimit;

    public static GameManager Instance
    {
        get { return m_instance; }
        private set { m_instance = value; }
    }

    public static GameMode Mode
    {
        get { return m_gameMode; }
        set { m_gameMode = value; }
    }

    public GameState State
    {
        get { return m_gameState; }
        private set { m_gameState = value; }
    }

    /// <summary>
    /// Packs the flag 1 into bits 16–23 and the road id into bits 0–7. For example, 0x10000 | 1
    /// gives 0x10001, which IsNextRoad reports as true and GetSid turns back into 1.
    /// </summary>
    public static uint ShowNextRoad(string track)
    {
        return 0x10000 | PLAYER1_ROAD_SID; // Next bit, road number
    }

    /// <summary>
    /// Masks bits 16–23 and shifts them down. For 0x10001 this gives 0x010000 &gt;&gt; 16 = 1, so
    /// the result is true; any other flag byte, including 0, gives false.
    /// </summary>
    public static bool IsNextRoad(uint v)
    {
        return ((0xff0000 & v) >> 16) == 1;
    }

    public static uint GetSid(uint v)
    {
        // road number, last 8 bits
        return 0xff & v;
    }

    /// <summary>
    /// Only road id 1 has a name here; every other id, including 3, maps to an empty string.
    /// </summary>
    public static string ToRoadName(uint v)
    {
        uint sid = 0xff & v;
        
        if (sid == PLAYER1_ROAD_SID) {
            return "t1";
        }
        
        return string.Empty;
    }

    /// <summary>
    /// Toggles between Free and Ride only, so Fixed switches to Free. The choice is stored in
    /// Registry.CameraOption, which Start reads back for every mode except Free.
    /// </summary>
    private void OnChange()
    {
        if (m_freeCameraOption == FreeCameraOption.Free) {
            m_freeCameraOption = FreeCameraOption.Ride;
        } else {
            m_freeCameraOption = FreeCameraOption.Free;
        }
        Registry.CameraOption = m_freeCameraOption;
    }

    public void OnChangeAndUpdateCamera()
    {
        OnChange();
        UpdateCamera();
    }

    /// <summary>
    /// Does nothing until a car is selected, which is why Start calls it after spawning. Each
    /// branch activates one camera and records it in CurrentCamera.
    /// </summary>
    private void UpdateCamera()
    {
        if (null == m_selectedCar) {
            return;
        }
        
        // Free: the car's free-look camera renders and the main camera is turned off.
        // SetGraphics(false) and UpdateReflection(true) are called on the car, the reverse of the
        // other two branches.
        if (m_freeCameraOption == FreeCameraOption.Free) {
            m_selectedCar.m_freeLookCamera.SetActive(true);
            m_mainCamera.gameObject.SetActive(false);
            CurrentCamera = m_selectedCar.m_freeLookCamera;
            m_selectedCar.SetGraphics(false);
            m_selectedCar.UpdateReflection(true);
        } else if (m_freeCameraOption == FreeCameraOption.Ride) {
            m_mainCamera.target = m_selectedCar.m_cameraSocket;
            m_selectedCar.m_freeLookCamera.SetActive(false);
            m_mainCamera.gameObject.transform.parent = null;
            m_mainCamera.gameObject.SetActive(true);
            m_mainCamera.enabled = true;
            CurrentCamera = m_mainCamera.gameObject;
            m_selectedCar.SetGraphics(true);
            m_selectedCar.UpdateReflection(false);
        } else if (m_freeCameraOption == FreeCameraOption.Fixed) {
            m_selectedCar.m_freeLookCamera.SetActive(false);
            m_mainCamera.gameObject.SetActive(true);
            m_mainCamera.gameObject.transform.parent = m_selectedCar.m_pauseCamera;
            m_mainCamera.gameObject.transform.localEulerAngles = Vector3.zero;
            m_mainCamera.gameObject.transform.localPosition = Vector3.zero;
            m_mainCamera.enabled = false;
            CurrentCamera = m_mainCamera.gameObject;
            m_selectedCar.SetGraphics(true);
            m_selectedCar.UpdateReflection(false);
        }
    }

    public GameObject CurrentCamera
    {
        get { return m_currentCamera; }
        private set { m_currentCamera = value; }
    }

    public int CountDownValue
    {
        get { return m_countDown; }
        private set { m_countDown = value; }
    }

    public int PlayerScore
    {
        get { return m_playerScore; }
        set { m_playerScore = value; }
    }

    public bool IsPlaying()
    {
        return State == GameState.Playing;
    }

    /// <summary>
    /// Only a running race can pause. Setting timeScale to 0 stops Time.time, so ElapsedTime and
    /// RemainingTime freeze while paused; audio is paused as well.
    /// </summary>
    public void PauseGame()
    {
        if (State != GameState.Playing) {
            return;
        }
        State = GameState.Pause;
        PauseTime();
        AudioListener.pause = true;
        if (m_onGameStateChanged != null) {
            m_onGameStateChanged();
        }
    }

    /// <summary>
    /// Time is resumed before the countdown starts because WaitForSeconds in CountDown uses scaled
    /// time and would never finish at timeScale 0.
    /// </summary>
    public void StartGame()
    {
        State = GameState.Start;
        ResumeTime();
        if (m_onGameStateChanged != null) {
            m_onGameStateChanged();
        }
        StartCoroutine(CountDown());
    }

    /// <summary>
    /// Sets Playing unconditionally. It is also the last step of CountDown, so it both resumes from
    /// Pause and starts the race.
    /// </summary>
    public void ResumeGame()
    {
        State = GameState.Playing;
        ResumeTime();
        AudioListener.pause = false;
        if (m_onGameStateChanged != null) {
            m_onGameStateChanged();
        }
    }

    /// <summary>
    /// The End check makes repeat calls harmless: the lap callback, the timeouts in Update and the
    /// opponent leaving can each call this, and only the first call counts.
    /// </summary>
    private void FinishGame()
    {
        if (State == GameState.End) {
            return;
        }
        State = GameState.End;
        EndTime = Time.time;
        if (m_onLapFinished != null) {
            m_onLapFinished();
        }
        if (null != m_playerCar) {
            // Distance is truncated to whole units before it is added to the saved total.
            Registry.TotalDistance = Registry.TotalDistance + (int)m_playerCar.Distance;

            // At most one achievement is requested per finish; a total that jumps from below 10000
            // to past 50000 requests only the 50000 one.
            if (Registry.TotalDistance >= 50000) {
                NetworkUtils.Instance.UnlockAchievement(ACHIEVEMENT_DISTANCE_50000, null);
            } else if (Registry.TotalDistance >= 10000) {
                NetworkUtils.Instance.UnlockAchievement(ACHIEVEMENT_DISTANCE_10000, null);
            }

            // Local modes get their reward now; Network mode leaves it to NetworkResult, which
            // runs once the result is decided.
            if (Mode != GameMode.Network) {
                CalculateReward();
            }
        }
        if (Mode == GameMode.Network) {
            StartCoroutine(NetworkResult());
        }
        if (m_onGameStateChanged != null) {
            m_onGameStateChanged();
        }
    }

    /// <summary>
    /// Decides the network outcome one scaled second after finishing. If the opponent left, it is a
    /// win. If both finished, the lower time wins and equal times draw, so 62.5 against 63.0 is a
    /// win. If only the local player finished, it is a win; if only the opponent finished, a loss;
    /// if neither finished, a draw.
    /// </summary>
    private IEnumerator NetworkResult()
    {
        yield return new WaitForSeconds(1f);
        if (m_opponentLeft) {
            Result = RaceResult.Win;
        } else {
            Result = RaceResult.Draw;
            if (IsGoalReached && NetworkUtils.OpponentFinishTime > 0f) {
                if (ElapsedTime < NetworkUtils.OpponentFinishTime) {
                    Result = RaceResult.Win;
                } else if (ElapsedTime > NetworkUtils.OpponentFinishTime) {
                    Result = RaceResult.Lose;
                }
            } else if (IsGoalReached) {
                Result = RaceResult.Win;
            } else if (NetworkUtils.OpponentFinishTime > 0f) {
                Result = RaceResult.Lose;
            }
        }
        CalculateNetworkReward();
    }

    /// <summary>
    /// Maps a finish time to coins along two linear segments that meet at RaceGoodTime, where the
    /// reward equals RACE_REWARD. With good 60, best 40, RACE_REWARD 500 and max 1000, a time of 50
    /// gives 10 / 20 * 500 + 500 = 750, and 40 gives 1000. Times below the best time are not capped
    /// here.
    /// </summary>
    private float CalculateRaceReward(float currentTime)
    {
        float reward = 0f;
        if (currentTime <= RoadDefinition.Instance.RaceGoodTime) {
            float rewardRange = Mathf.Abs(RoadDefinition.Instance.RACE_REWARD - RoadDefinition.Instance.RaceMaxReward);
            float timeRange = Mathf.Abs(RoadDefinition.Instance.RaceGoodTime - RoadDefinition.Instance.RaceBestTime);
            float timeSaved = RoadDefinition.Instance.RaceGoodTime - currentTime;
            reward = timeSaved / timeRange * rewardRange + RoadDefinition.Instance.RACE_REWARD;
        } else {
            float rewardRange = Mathf.Abs(RoadDefinition.Instance.RACE_REWARD);
            float timeRange = Mathf.Abs(RoadDefinition.Instance.RaceGoodTime - RoadDefinition.Instance.RaceLimitTime);
            float timeLeft = RoadDefinition.Instance.RaceLimitTime - currentTime;
            if (timeLeft < 0f) {
                timeLeft = 0f;
            }
            reward = timeLeft / timeRange * rewardRange;
        }
        return reward;
    }

    /// <summary>
    /// Fills Reward for the local modes and adds it to the saved coin total. FinishGame calls it
    /// only when m_playerCar is set, which the Race and Time branches rely on.
    /// </summary>
    private void CalculateReward()
    {
        switch (Mode) {
        case GameMode.Race: {
            float reward = CalculateRaceReward(m_playerCar.FinishTime);
            // Rank 1 keeps the full reward, rank 2 halves it (750 becomes 375) and rank 3 takes a
            // third. Rank 0, meaning no finish time, leaves the reward undivided.
            int rank = Instance.GetRank();
            if (rank >= 1) {
                reward /= rank;
            }
            Reward = (int)reward;
            break;
        }
        case GameMode.Time: {
            // Linear in distance, starting at TimeMinReward at TimeMinDistance, with no upper cap.
            // With distances 1000 to 5000 and rewards 100 to 900, a distance of 3000 gives 2000 /
            // 4000 * 800 + 100 = 500. Distances short enough to make the result negative clamp to
            // 0.
            float distanceRange = Mathf.Abs(RoadDefinition.Instance.TimeMinDistance - RoadDefinition.Instance.TimeMaxDistance);
            float rewardRange = Mathf.Abs(RoadDefinition.Instance.TimeMinReward - RoadDefinition.Instance.TimeMaxReward);
            float extraDistance = m_playerCar.Distance - RoadDefinition.Instance.TimeMinDistance;
            float reward = extraDistance / distanceRange * rewardRange + RoadDefinition.Instance.TimeMinReward;
            if (reward < 0f) {
                reward = 0f;
            }
            Reward = (int)reward;
            break;
        }
        // A first clear pays the challenge's own reward and any other outcome pays 100. With no
        // ChallengeManager, Reward keeps its previous value.
        case GameMode.Challenge:
            if (null != ChallengeManager.Instance) {
                if (ChallengeManager.Instance.IsCleared()) {
                    if (ChallengeManager.IsFirstClear()) {
                        Reward = ChallengeManager.Instance.m_reward;
                    } else {
                        Reward = 100;
                    }
                } else {
                    Reward = 100;
                }
            }
            break;
        }
        // Coins are added on every call; FinishGame's End guard keeps this to one call per finish.
        Registry.Coin = Registry.Coin + Reward;
        Registry.Save();

        // Time mode posts the distance to the leaderboard matching the loaded level name; any
        // other level name posts nothing.
        if (Mode == GameMode.Time) {
            if (Application.loadedLevelName == "s") {
                NetworkUtils.Instance.ReportScore(LEADERBOARD_LONG_YARD, (long)m_playerCar.Distance);
            } else if (Application.loadedLevelName == "t1") {
                NetworkUtils.Instance.ReportScore(LEADERBOARD_THRILL_TRACK, (long)m_playerCar.Distance);
            } else if (Application.loadedLevelName == "t2") {
                NetworkUtils.Instance.ReportScore(LEADERBOARD_TENSION_DRIVE, (long)m_playerCar.Distance);
            }
        }
    }

    /// <summary>
    /// A win pays WIN_REWARD (1200) and stores half (600) as the opponent's reward, or 0 if they
    /// left. A loss pays 600 and stores 1200 for the opponent, and a draw gives 50 to each. Only
    /// Reward is added to the saved coins.
    /// </summary>
    private void CalculateNetworkReward()
    {
        if (Result == RaceResult.Win) {
            Registry.WinCount = Registry.WinCount + 1;
            // As with distance, only the highest threshold reached is requested for each win.
            if (Registry.WinCount >= 25) {
                NetworkUtils.Instance.UnlockAchievement(ACHIEVEMENT_WINS_25, null);
            } else if (Registry.WinCount >= 5) {
                NetworkUtils.Instance.UnlockAchievement(ACHIEVEMENT_WINS_5, null);
            } else if (Registry.WinCount >= 1) {
                NetworkUtils.Instance.UnlockAchievement(ACHIEVEMENT_WINS_1, null);
            }

            float reward = WIN_REWARD;

            // A win caused by the opponent leaving pays nothing when the connection state is also
            // Disconnected.
            if (NetworkUtils.State == NetworkUtils.ConnectionState.Disconnected && m_opponentLeft) {
                reward = 0f;
            }

            Reward = (int)reward;
            if (m_opponentLeft) {
                OpponentReward = 0;
            } else {
                OpponentReward = (int)(reward / 2f);
            }
        } else if (Result == RaceResult.Lose) {
            OpponentReward = (int)WIN_REWARD;
            Reward = (int)(WIN_REWARD / 2f);
        } else {
            OpponentReward = 50;
            Reward = 50;
        }
        Registry.Coin = Registry.Coin + Reward;
        Registry.Save();
    }

    /// <summary>
    /// Awake runs before any Start, so other components can reach Instance and call AddParticipant
    /// from their own Start.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        State = GameState.Start;
        m_participants = new List<RoarCar>();
    }

    /// <summary>
    /// The order matters: state and counters are reset, cars for the mode are spawned, and the
    /// countdown starts for local modes. UpdateCamera runs last because it needs m_selectedCar.
    /// </summary>
    private void Start()
    {
        ResumeTime();
        Application.targetFrameRate = 60;
        AudioListener.volume = Registry.SoundVolume;
        LapCount = 1;
        IsGoalReached = false;
        Result = RaceResult.Draw;
        // Free mode skips the countdown and begins in Playing with the fixed camera, ignoring the
        // saved camera option.
        if (Mode == GameMode.Free) {
            State = GameState.Playing;
            m_freeCameraOption = FreeCameraOption.Fixed;
        } else {
            State = GameState.Start;
            m_freeCameraOption = Registry.CameraOption;
        }

        switch (Mode) {
        case GameMode.Free:
            MakeAICarByCount();
            break;
        case GameMode.Race:
            MakePlayerCar();
            break;
        case GameMode.Time:
            MakePlayerCarAndTimeCar();
            break;
        case GameMode.Challenge:
            MakePlayerCarWithAICar();
            break;
        case GameMode.Network:
            SetUpNetworkGame();
            break;
        }
        // Network mode is left out here because its countdown starts from WaitForOpponent once the
        // opponent is ready.
        if (Mode == GameMode.Race || 
            Mode == GameMode.Time || 
            Mode == GameMode.Challenge) {
            StartGame();
        }
        if (null != m_playerCar) {
            m_playerCar.SetTransmission(Registry.Transmission);
        }
        UpdateCamera();
    }

    /// <summary>
    /// Polls finish conditions each frame, only while Playing. Time mode ends when RemainingTime
    /// reaches 0, and Challenge does so only when its time limit is positive. Network mode ends as
    /// soon as the opponent reports a finish time, which NetworkResult then counts as a loss
    /// because the local player has not finished.
    /// </summary>
    private void Update()
    {
        if (Mode == GameMode.Time) {
            if (State == GameState.Playing && RemainingTime <= 0f) {
                FinishGame();
            }
        } else if (Mode == GameMode.Challenge) {
            if (State == GameState.Playing && 
                null != ChallengeManager.Instance && 
                ChallengeManager.Instance.m_timeLimitSeconds > 0f && 
                RemainingTime <= 0f) {
                FinishGame();
            }
        } else if (Mode == GameMode.Network && 
                   State == GameState.Playing && 
                   NetworkUtils.OpponentFinishTime > 0f) {
            FinishGame();
        }
    }

    /// <summary>
    /// Detaches the handlers that SetUpNetworkGame attached, so the networking singleton keeps no
    /// reference to this destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        if (Mode == GameMode.Network && NetworkUtils.Instance != null) {
            NetworkUtils.Instance.LeftRoom -= OnLeftRoom;
            NetworkUtils.Instance.RoomConnected -= OnRoomConnected;
            NetworkUtils.Instance.PeersDisconnected -= OnPeersDisconnected;
            NetworkUtils.Instance.PeersConnected -= OnPeersConnected;
            NetworkUtils.Instance.PlayerLeft -= OnParticipantLeft;
        }
    }

    public static void PauseTime()
    {
        Time.timeScale = 0f;
    }

    public static void ResumeTime()
    {
        Time.timeScale = 1f;
    }

    private void OnPeersConnected(string[] data)
    {
    }

    /// <summary>
    /// Ends the race at once; m_opponentLeft makes NetworkResult a win and sets the opponent's
    /// reward to 0.
    /// </summary>
    private void OnParticipantLeft(Network.RoomPlayer participant)
    {
        m_opponentLeft = true;
        FinishGame();
    }

    private void OnPeersDisconnected(string[] data)
    {
    }

    private void OnRoomConnected(bool success)
    {
    }

    private void OnLeftRoom()
    {
    }

    /// <summary>
    /// Free mode instantiates every AI car but places and drives only the first. It starts 1 unit
    /// above a random start point, facing the next point, with the last point wrapping to face the
    /// first. With no AI cars, nothing is selected and UpdateCamera sets up no camera.
    /// </summary>
    private void MakeAICarByCount()
    {
        List<GameObject> list = LoadAICars();
        if (list.Count > 0) {
            float random = UnityEngine.Random.Range(0f, 1f);
            int index = UnityEngine.Random.Range(0, RoadDefinition.Instance.STARTPOS_ITEM_LIST.Count);
            int nextIndex = (index + 1) % RoadDefinition.Instance.STARTPOS_ITEM_LIST.Count;
            Vector3 start = RoadDefinition.Instance.STARTPOS_ITEM_LIST[index];
            Vector3 end = RoadDefinition.Instance.STARTPOS_ITEM_LIST[nextIndex];
            list[0].transform.position = start + new Vector3(0f, 1f, 0f);
            list[0].transform.LookAt(end);
            RoarCar car = list[0].GetComponent<RoarCar>();
            car.SetAIControl(true);
            car.SetSpeedRate(0.4f);
            m_selectedCar = car;
        }
    }

    /// <summary>
    /// Race mode puts the player at STARTPOS_PLAYER and the first AI car at STARTPOS_NORMAL, so it
    /// needs at least one entry in m_AICars. Finishing is detected through OnPassFinished.
    /// </summary>
    private void MakePlayerCar()
    {
        RoadDefinition.Instance.DROP_SELECTED_CAR.SetActive(false);
        m_playerCar = CarRepository.Instance.SpawnCar(Registry.SelectedCar);
        UpgradeManager.GetInstance().ApplyAllUpgrades(m_playerCar);
        m_selectedCar = m_playerCar;
        m_playerCar.SetAsPlayer();
        m_playerCar.OnPassFinishedDelegate += OnPassFinished;
        List<GameObject> list = LoadAICars();
        m_playerCar.transform.position = RoadDefinition.Instance.STARTPOS_PLAYER.position;
        m_playerCar.transform.LookAt(m_playerCar.transform.position + RoadDefinition.Instance.STARTPOS_PLAYER.forward);
        list[0].transform.position = RoadDefinition.Instance.STARTPOS_NORMAL.position;
        list[0].transform.LookAt(list[0].transform.position + RoadDefinition.Instance.STARTPOS_NORMAL.forward);
    }

    /// <summary>
    /// Time mode has the player drive alone from STARTPOS_NORMAL, with OnPassedItem extending the
    /// time limit. A CarRecorder is attached, and a ghost is loaded from the string saved under
    /// bestcar_ plus the level name when that string is not empty.
    /// </summary>
    private void MakePlayerCarAndTimeCar()
    {
        RoadDefinition.Instance.DROP_SELECTED_CAR.SetActive(true);
        m_playerCar = CarRepository.Instance.SpawnCar(Registry.SelectedCar);
        UpgradeManager.GetInstance().ApplyAllUpgrades(m_playerCar);
        m_selectedCar = m_playerCar;
        m_playerCar.SetAsPlayer();
        m_playerCar.OnPassItemDelegate += OnPassedItem;
        m_playerCar.transform.position = RoadDefinition.Instance.STARTPOS_NORMAL.position;
        m_playerCar.transform.LookAt(m_playerCar.transform.position + RoadDefinition.Instance.STARTPOS_NORMAL.forward);
        m_playerCar.gameObject.AddComponent<CarRecorder>();
        // Bestcar
        string name = Application.loadedLevelName;
        string lastCar = PlayerPrefs.GetString("bestcar_" + name, string.Empty);
        // If the key exists and its content is not empty
        if (!string.IsNullOrEmpty(lastCar)) {
            CarRepository.Instance.LoadGhost(lastCar);
        }
    }

    /// <summary>
    /// Challenge mode takes the lap count and up to two rival cars from ChallengeManager, which
    /// must exist here. The rivals start at the NORMAL and SPECIAL points.
    /// </summary>
    private void MakePlayerCarWithAICar()
    {
        m_playerCar = CarRepository.Instance.SpawnCar(Registry.SelectedCar);
        UpgradeManager.GetInstance().ApplyAllUpgrades(m_playerCar);
        m_selectedCar = m_playerCar;
        m_playerCar.SetAsPlayer();
        m_playerCar.OnPassFinishedDelegate += OnPassFinished;
        m_playerCar.transform.position = RoadDefinition.Instance.STARTPOS_PLAYER.position;
        m_playerCar.transform.LookAt(m_playerCar.transform.position + RoadDefinition.Instance.STARTPOS_PLAYER.forward);
        RoadDefinition.Instance.DROP_SELECTED_CAR.SetActive(false);
        
        LapCount = ChallengeManager.Instance.m_lapCount;
        
        if (null != ChallengeManager.Instance.m_carObject1) {
            GameObject carObject1 = LoadCarPrefab(ChallengeManager.Instance.m_carObject1);
            carObject1.transform.position = RoadDefinition.Instance.STARTPOS_NORMAL.position;
            carObject1.transform.LookAt(carObject1.transform.position + RoadDefinition.Instance.STARTPOS_NORMAL.forward);
        }
        
        if (null != ChallengeManager.Instance.m_carObject2) {
            GameObject carObject2 = LoadCarPrefab(ChallengeManager.Instance.m_carObject2);
            carObject2.transform.position = RoadDefinition.Instance.STARTPOS_SPECIAL.position;
            carObject2.transform.LookAt(carObject2.transform.position + RoadDefinition.Instance.STARTPOS_SPECIAL.forward);
        }
    }

    /// <summary>
    /// Proceeds only with exactly two players; otherwise nothing is spawned and no countdown
    /// starts. When the local player is first in the list, its car gets view id 1 at
    /// STARTPOS_NORMAL, otherwise id 2 at STARTPOS_SPECIAL, and SetUpOpponentCar gives the remote
    /// car the opposite. Once the view is registered, a ready message is sent and the coroutine
    /// waits for the opponent's.
    /// </summary>
    private void SetUpNetworkGame()
    {
        if (NetworkUtils.Instance.GetPlayers().Count == 2) {
            NetworkUtils.Instance.LeftRoom += OnLeftRoom;
            NetworkUtils.Instance.RoomConnected += OnRoomConnected;
            NetworkUtils.Instance.PeersDisconnected += OnPeersDisconnected;
            NetworkUtils.Instance.PeersConnected += OnPeersConnected;
            NetworkUtils.Instance.PlayerLeft += OnParticipantLeft;
            RoadDefinition.Instance.DROP_SELECTED_CAR.SetActive(false);
            m_playerCar = CarRepository.Instance.SpawnCar(Registry.SelectedCar);
            UpgradeManager.GetInstance().ApplyAllUpgrades(m_playerCar);
            m_selectedCar = m_playerCar;
            m_playerCar.SetAsPlayer();
            m_playerCar.OnPassFinishedDelegate += OnPassFinished;
            NetEntity netEntity = m_playerCar.gameObject.AddComponent<NetEntity>();
            RtmView rtmView = m_playerCar.gameObject.AddComponent<RtmView>();
            RtmPlayerSync rtmPlayerSync = m_playerCar.gameObject.AddComponent<RtmPlayerSync>();
            netEntity.ConfirmOwner = true;
            if (NetworkUtils.Instance.GetPlayers()[0].IsLocal()) {
                rtmView.SetViewId(1);
                m_playerCar.transform.position = RoadDefinition.Instance.STARTPOS_NORMAL.position;
                m_playerCar.transform.LookAt(m_playerCar.transform.position + RoadDefinition.Instance.STARTPOS_NORMAL.forward);
            } else if (NetworkUtils.Instance.GetPlayers()[1].IsLocal()) {
                rtmView.SetViewId(2);
                m_playerCar.transform.position = RoadDefinition.Instance.STARTPOS_SPECIAL.position;
                m_playerCar.transform.LookAt(m_playerCar.transform.position + RoadDefinition.Instance.STARTPOS_SPECIAL.forward);
            }
            NetworkUtils.LocalUser.SetEntity(netEntity);
            rtmView.SetOwner(NetworkUtils.LocalUser);
            NetworkUtils.Instance.RegisterView(netEntity, rtmView);
            NetworkUtils.SendReady();
            StartCoroutine(WaitForOpponent());
        }
    }

    /// <summary>
    /// Instantiates a rival car and makes it AI-driven. It adds CarAI when missing and, if the car
    /// has a RoarCar, marks it as not the main car and sets automatic transmission.
    /// </summary>
    private GameObject LoadCarPrefab(GameObject prefab)
    {
        GameObject car = Instantiate(prefab);
        CarAI carAI = car.GetComponent<CarAI>();
        if (null == carAI) {
            carAI = car.AddComponent<CarAI>();
        }
        RoarCar roarCar = car.GetComponent<RoarCar>();
        if (null != roarCar) {
            roarCar.m_isMainCar = false;
            roarCar.SetTransmission("AUTO");
        }
        return car;
    }

    /// <summary>
    /// Instantiates every prefab in m_AICars in order; an unset array yields an empty list.
    /// </summary>
    private List<GameObject> LoadAICars()
    {
        List<GameObject> list = new List<GameObject>();
        if (m_AICars != null) {
            foreach (GameObject prefab in m_AICars) {
                list.Add(LoadCarPrefab(prefab));
            }
        }
        return list;
    }

    /// <summary>
    /// Polls once per frame until the opponent reports ready, sets up its car, then starts the
    /// countdown. When the opponent is already ready, a short 0.05 s wait follows the setup.
    /// </summary>
    private IEnumerator WaitForOpponent()
    {
        if (NetworkUtils.IsOpponentReady) {
            SetUpOpponentCar();
            yield return new WaitForSeconds(0.05f);
        } else {
            while (!NetworkUtils.IsOpponentReady) {
                yield return null;
            }
            SetUpOpponentCar();
        }
        StartCoroutine(CountDown());
    }

    /// <summary>
    /// Finds the remote car by the remote user id. If no entity is found, nothing is configured,
    /// and WaitForOpponent still starts the countdown.
    /// </summary>
    private void SetUpOpponentCar()
    {
        NetEntity netEntity = CarRepository.Instance.FindNetEntity(NetworkUtils.RemoteUserId);
        if (null != netEntity) {
            netEntity.ConfirmOwner = false;
            NetworkUtils.RemoteUser.SetEntity(netEntity);
            RtmView rtmView = netEntity.gameObject.GetComponent<RtmView>();
            rtmView.SetOwner(NetworkUtils.RemoteUser);
            if (NetworkUtils.Instance.GetPlayers()[0].IsLocal()) {
                rtmView.SetViewId(2);
                netEntity.transform.position = RoadDefinition.Instance.STARTPOS_SPECIAL.position;
                netEntity.transform.LookAt(netEntity.transform.position + RoadDefinition.Instance.STARTPOS_SPECIAL.forward);
            } else if (NetworkUtils.Instance.GetPlayers()[1].IsLocal()) {
                rtmView.SetViewId(1);
                netEntity.transform.position = RoadDefinition.Instance.STARTPOS_NORMAL.position;
                netEntity.transform.LookAt(netEntity.transform.position + RoadDefinition.Instance.STARTPOS_NORMAL.forward);
            }
            NetworkUtils.Instance.RegisterView(netEntity, rtmView);
        }
    }

    /// <summary>
    /// Counts 3, 2, 1, 0, one scaled second apart, so anything reading CountDownValue sees each
    /// step. At 0 it calls NetworkUtils.StartRace, starts the timer and sets Playing.
    /// </summary>
    private IEnumerator CountDown()
    {
        CountDownValue = 3;
        for (int i = 1; i <= 3; i++) {
            yield return new WaitForSeconds(1f);
            CountDownValue = 3 - i;
        }
        NetworkUtils.StartRace();
        StartTimer();
        ResumeGame();
    }

    /// <summary>
    /// The player car calls this on each finish line pass. The race ends when the pass count
    /// reaches LapCount, which is 1 unless a challenge sets it. In Network mode the opponent is
    /// told before the race finishes locally.
    /// </summary>
    private void OnPassFinished(RoarCar car)
    {
        if (null != m_playerCar && Mode != GameMode.Free && m_playerCar.GoalPassCount >= LapCount) {
            IsGoalReached = true;
            if (Mode == GameMode.Network) {
                NetworkUtils.SendFinish();
            }
            FinishGame();
        }
    }

    /// <summary>
    /// Only the next item in order counts: with 4 items and 5 already taken, only index 1 scores.
    /// The bonus seconds are scaled by a rate picked by how often that item has been passed, capped
    /// at the last rate. With rates [1, 0.5, 0.25] and score 10, the first pass adds 10, the second
    /// 5 and every later one 2.5.
    /// </summary>
    private void OnPassedItem(RoarCar car, int itemIndex)
    {
        if (null != m_playerCar && Mode == GameMode.Time) {
            int nextItem = m_passedItemCount % RoadDefinition.Instance.STRAIGHTROAD_ITEM_LIST.Count;
            if (nextItem == itemIndex) {
                float bonus = RoadDefinition.Instance.STRAIGHTROAD_ITEM_LIST[nextItem].Score;
                if (null != RoadDefinition.Instance.ITEM_SCORE_RATES && RoadDefinition.Instance.ITEM_SCORE_RATES.Count > 0) {
                    int rateIndex = RoadDefinition.Instance.ITEM_SCORE_RATES.Count - 1;
                    if (RoadDefinition.Instance.STRAIGHTROAD_ITEM_LIST[nextItem].PassCount < rateIndex) {
                        rateIndex = RoadDefinition.Instance.STRAIGHTROAD_ITEM_LIST[nextItem].PassCount;
                    }
                    bonus *= RoadDefinition.Instance.ITEM_SCORE_RATES[rateIndex];
                }
                TimeLimit = TimeLimit + bonus;
                RoadDefinition.Instance.STRAIGHTROAD_ITEM_LIST[nextItem].PassCount++;
                m_passedItemCount++;
            }
        }
    }

    /// <summary>
    /// Read-only wrapper over the live list, so later adds and removes show through it.
    /// </summary>
    public ReadOnlyCollection<RoarCar> Participants
    {
        get { return m_participants.AsReadOnly(); }
    }

    public void AddParticipant(RoarCar car)
    {
        m_participants.Add(car);
    }

    public void RemoveParticipant(RoarCar car)
    {
        m_participants.Remove(car);
    }

    public int ParticipantCount
    {
        get { return m_participants.Count; }
    }

    public int LapCount
    {
        get { return m_lapCount; }
        private set { m_lapCount = value; }
    }

    public int OpponentReward
    {
        get { return m_opponentReward; }
        private set { m_opponentReward = value; }
    }

    public int Reward
    {
        get { return m_reward; }
        private set { m_reward = value; }
    }

    public bool IsGoalReached
    {
        get { return m_goalReached; }
        private set { m_goalReached = value; }
    }

    public RaceResult Result
    {
        get { return m_result; }
        private set { m_result = value; }
    }

    /// <summary>
    /// Rank is 1 plus the number of participants with a positive finish time lower than the
    /// player's; 0 means the player has not finished or does not exist. For example, times of 45
    /// and 48 plus one unfinished car, against a player's 50, give rank 3.
    /// </summary>
    public int GetRank()
    {
        if (null == m_playerCar) {
            return 0;
        }
        if (m_playerCar.FinishTime > 0f) {
            int rank = 1;
            foreach (RoarCar participant in Participants) {
                if (participant.FinishTime > 0f && participant.FinishTime < m_playerCar.FinishTime) {
                    rank++;
                }
            }
            return rank;
        }
        return 0;
    }

    /// <summary>
    /// Returns 0 during the countdown, EndTime - StartTime after finishing, and the live time
    /// otherwise. Pause freezes it too, because Time.time stops at timeScale 0.
    /// </summary>
    public float ElapsedTime
    {
        get {
            if (Instance.State == GameState.Start) {
                return 0f;
            }
            if (Instance.State == GameState.End) {
                return EndTime - StartTime;
            }
            return Time.time - StartTime;
        }
    }

    public float StartTime
    {
        get { return m_gameStartTime; }
        private set { m_gameStartTime = value; }
    }

    public float EndTime
    {
        get { return m_gameEndTime; }
        private set { m_gameEndTime = value; }
    }

    public float TimeLimit
    {
        get { return m_timeLimit; }
        private set { m_timeLimit = value; }
    }

    /// <summary>
    /// Meaningful only in modes where StartTimer sets TimeLimit. A limit of 60 with 45 elapsed
    /// leaves 15, and item bonuses in Time mode raise the limit.
    /// </summary>
    public float RemainingTime
    {
        get { return TimeLimit - ElapsedTime; }
    }

    /// <summary>
    /// Maps the level ids used for the leaderboards to display names; unknown ids give an empty
    /// string.
    /// </summary>
    public static string GetRoadName(string roadId)
    {
        if (roadId.Equals("t1")) {
            return "Thrill Track";
        }
        if (roadId.Equals("t2")) {
            return "Tension Drive";
        }
        if (roadId.Equals("s")) {
            return "Long Yard";
        }
        return string.Empty;
    }

    /// <summary>
    /// Called at the end of the countdown. It resets the item count, sets the limit for Time mode
    /// or a timed challenge and leaves it unchanged otherwise, then starts every registered
    /// participant.
    /// </summary>
    private void StartTimer()
    {
        StartTime = Time.time;
        EndTime = 0f;
        m_passedItemCount = 0;
        if (Mode == GameMode.Time) {
            TimeLimit = RoadDefinition.Instance.TIME_LIMIT;
        } else if (Mode == GameMode.Challenge && null != ChallengeManager.Instance && ChallengeManager.Instance.m_timeLimitSeconds > 0f) {
            TimeLimit = ChallengeManager.Instance.m_timeLimitSeconds;
        }
        foreach (RoarCar participant in m_participants) {
            participant.StartRace();
        }
    }
}
