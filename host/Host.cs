// The start of the game: plays Unity's part on a console. It loads the first scene, runs frames,
// holds keys and presses GUI widgets at the times given, does what the missing garage screen
// would (browse, buy, pick a mode, start a room), prints the screen once a second and each event
// as it happens, and the saved values at the end.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using GooglePlayGames;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// One fixed frame step. Every frame of the run is exactly this long, whether or not --realtime
    /// is set.
    /// </summary>
    public const float FrameTime = 1f / 60f;

    const string Usage = @"dotnet run --project host -- [options]
  --scene NAME        first scene: menu (default), garage, t1, t2, s
  --mode MODE         mode of a road scene: race (default), time, challenge, network, free
  --challenge N       the challenge to play (Challenge mode), from 0
  --seconds S         how long to run, in seconds (default 10)
  --realtime          run at the clock's pace (two programs in one race)
  --hold WHAT@A-B     hold a key (Up Down Left Right Space C H Escape F1) or press a widget from A to B s
  --at T:ACTION       at T s: key:KEY, press:WIDGET, tilt:X, pause-app, left, right, select, buy:UPGRADE,
                      race:ROAD, time:ROAD, challenge:N, quickgame:ROAD, invite:ROAD, signin, signout,
                      cloudsave, cloudload
  --data DIR          the app's data folder (PlayerPrefs, screenshots, saved games)
  --player NAME       Play Games player name (default Player); --player-id ID (default p1)
  --port N            this program's room port; --peer HOST:PORT the other program's (127.0.0.1)";

    /// <summary>
    /// One scheduled action. The list holds them in order of At, and Advance takes them from the
    /// front.
    /// </summary>
    class Step
    {
        public float At;
        public string Action;
    }

    static readonly List<Step> steps = new List<Step>();
    static GameManager.GameState? lastState;
    static float nextScreen;

    /// <summary>
    /// Runs frames until --seconds of game time have passed or the game asks to quit. It then logs
    /// the last screen and the registry values, and writes PlayerPrefs to the data folder.
    /// </summary>
    public static void Main(string[] args)
    {
        float seconds = 10f;
        bool realtime = false;
        // A bad option ends the run with the usage text and exit code 2. Examples are an
        // unparsable number, a --hold without '@' or '-', or an --at without ':'.
        try { Setup(args, out seconds, out realtime); }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            Console.Error.WriteLine(e.Message + "\n" + Usage);
            Environment.Exit(2);
        }

        Stopwatch clock = Stopwatch.StartNew();
        while (Time.unscaledTime < seconds && !Engine.QuitRequested)
        {
            // The target is one frame ahead, so each pass runs exactly one frame.
            Advance(Time.unscaledTime + FrameTime);
            if (realtime)
            {
                // Wait is game time minus wall time, in ms. At 2.0 s of game time and 1950 ms
                // elapsed, it sleeps 50 ms. When the run is behind, nothing sleeps and frames run
                // back to back until it catches up.
                int wait = (int)(Time.unscaledTime * 1000 - clock.ElapsedMilliseconds);
                if (wait > 0) Thread.Sleep(wait);
            }
        }
        Engine.Log(Screen());
        Engine.Log(string.Format(CultureInfo.InvariantCulture, "registry: coins={0} distance={1} wins={2} sound={3} camera={4} schema={5} transmission={6} car={7} challenge={8} upgrades=[{9}]",
            Registry.Coin, Registry.TotalDistance, Registry.WinCount, Registry.SoundVolume, Registry.CameraOption, Registry.CurControlSchema,
            Registry.Transmission, Registry.SelectedCar, Registry.GetCurrentChallenge(), string.Join(", ", Registry.GetPurchasedUpgrades())));
        PlayerPrefs.Save();
    }

    // A fresh player: the settings of the options, the player signed in, the first scene loading.
    public static void Setup(string[] args, out float seconds, out bool realtime)
    {
        // Resets every piece of shared state first, so a second Setup in the same process starts
        // from a fresh player.
        NetworkUtils.DestroySingleton();
        Engine.Reset();
        steps.Clear();
        lastState = null;
        nextScreen = 1f;
        seconds = 10f;
        realtime = false;
        string scene = "menu", mode = "race";
        ChallengeManager.CurrentChallenge = null;
        Scenes.ChallengeIndex = 0;
        for (int i = 0; i < args.Length; i++)
        {
            // Value is the next argument, and an option that uses it skips it with i++. Only
            // --help and --realtime may come last with nothing after them.
            string value = i + 1 < args.Length ? args[i + 1] : null;
            if (value == null && args[i] != "--help" && args[i] != "--realtime") throw new ArgumentException("no value for " + args[i]);
            switch (args[i])
            {
                case "--help": Console.WriteLine(Usage); Environment.Exit(0); break;
                case "--scene": scene = value; i++; break;
                case "--mode": mode = value; i++; break;
                case "--challenge": Scenes.ChallengeIndex = int.Parse(value); i++; break;
                case "--seconds": seconds = float.Parse(value, CultureInfo.InvariantCulture); i++; break;
                case "--realtime": realtime = true; break;
                case "--data": Application.persistentDataPath = value; i++; break;
                case "--player": PlayGamesSettings.PlayerName = value; i++; break;
                case "--player-id": PlayGamesSettings.PlayerId = value; i++; break;
                case "--port": PlayGamesSettings.Port = int.Parse(value); i++; break;
                case "--peer":
                    // Must be HOST:PORT. Without a port, [1] throws IndexOutOfRangeException,
                    // which Main reports.
                    PlayGamesSettings.PeerAddress = value.Split(':')[0];
                    PlayGamesSettings.PeerPort = int.Parse(value.Split(':')[1]);
                    i++;
                    break;
                case "--hold":
                    // Up@1-3 becomes down:Up at 1 s and up:Up at 3 s. Because '-' splits the span,
                    // times cannot be negative.
                    string[] what = value.Split('@'), span = what[1].Split('-');
                    steps.Add(new Step { At = float.Parse(span[0], CultureInfo.InvariantCulture), Action = "down:" + what[0] });
                    steps.Add(new Step { At = float.Parse(span[1], CultureInfo.InvariantCulture), Action = "up:" + what[0] });
                    i++;
                    break;
                case "--at":
                    // Splits at the first colon only, so the action keeps its own parts:
                    // "2:challenge:1:t2" runs challenge:1:t2 at 2 s.
                    int colon = value.IndexOf(':');
                    steps.Add(new Step { At = float.Parse(value.Substring(0, colon), CultureInfo.InvariantCulture), Action = value.Substring(colon + 1) });
                    i++;
                    break;
                default: throw new ArgumentException("unknown option " + args[i]);
            }
        }
        // Advance only looks at the front, so the list must be in time order. List.Sort is not
        // stable, so steps with equal times may run in either order.
        steps.Sort((a, b) => a.At.CompareTo(b.At));

        Scenes.Register();
        // The mode name is matched ignoring case. An unknown name throws ArgumentException and
        // ends in the usage text.
        GameManager.Mode = (GameManager.GameMode)Enum.Parse(typeof(GameManager.GameMode), mode, true);
        NetworkUtils.Instance.SignInSilently();
        Application.LoadLevel(scene);
    }

    // Runs frames until the given time, doing each step when its time comes.
    public static void Advance(float until)
    {
        // The 1e-4 margin absorbs float rounding from adding FrameTime many times. Without it, a
        // frame could land just short of the target and run once more.
        while (Time.unscaledTime < until - 1e-4f && !Engine.QuitRequested)
        {
            // Every step due by now runs before this frame, so a step at 0 runs before the first
            // frame.
            while (steps.Count > 0 && steps[0].At <= Time.unscaledTime + 1e-4f)
            {
                string action = steps[0].Action;
                // The step is removed before it runs, so Release can insert into the list and a
                // throwing action never repeats.
                steps.RemoveAt(0);
                // A failing action is logged and skipped, and the run goes on.
                try { Do(action); }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidOperationException)
                {
                    Engine.Log("--at " + action + ": " + e.Message);
                }
            }
            Engine.Frame(FrameTime);
            // Only changes of state are logged. lastState starts null, so the first state is
            // always logged.
            if (null != GameManager.Instance && lastState != GameManager.Instance.State)
            {
                lastState = GameManager.Instance.State;
                Engine.Log("game state: " + lastState + " (" + GameManager.Mode + " on " + Application.loadedLevelName + ")");
            }
            // The screen is printed once per game second, at 1 s, 2 s, 3 s and so on.
            if (Time.unscaledTime >= nextScreen - 1e-4f)
            {
                nextScreen += 1f;
                Engine.Log(Screen());
            }
        }
    }

    /// <summary>
    /// The four arrows go by short name, anything else by its KeyCode name. Null means the name is
    /// not a key, and callers then treat it as a widget.
    /// </summary>
    static KeyCode? Key(string name)
    {
        switch (name)
        {
            case "Up": return KeyCode.UpArrow;
            case "Down": return KeyCode.DownArrow;
            case "Left": return KeyCode.LeftArrow;
            case "Right": return KeyCode.RightArrow;
        }
        KeyCode k;
        return Enum.TryParse(name, out k) ? k : (KeyCode?)null;
    }

    // A widget on the screen: active and not slid away by its tweeners.
    static bool Visible(GameObject go)
    {
        // A tweener at factor 0 on the widget or on any parent counts as slid off the screen.
        if (!go.activeInHierarchy) return false;
        for (Transform t = go.transform; t != null; t = t.parent)
            foreach (UITweener tween in t.GetComponents<UITweener>())
                if (tween.tweenFactor <= 0f) return false;
        return true;
    }

    // Presses (or releases) a widget the way NGUI does: OnPress sent to it.
    public static bool Press(string widget, bool down)
    {
        // Takes the first visible forwarder with that name, so hidden widgets sharing the name are
        // passed over.
        GuiEventForwarder target = UnityEngine.Object.FindObjectsOfType<GuiEventForwarder>().FirstOrDefault(f => f.name == widget && Visible(f.gameObject));
        if (target == null)
        {
            // Only a failed press is logged. Releasing a widget that has gone away stays quiet.
            if (down) Engine.Log("press: " + widget + " is not on the screen");
            return false;
        }
        if (down) Engine.Log("press: " + widget);
        target.gameObject.SendMessage("OnPress", down);
        return true;
    }

    public static void Do(string action)
    {
        // The action is NAME, NAME:ARG or NAME:ARG:ROAD.
        string[] a = action.Split(':');
        string arg = a.Length > 1 ? a[1] : null;
        switch (a[0])
        {
            case "down":
            case "up":
                if (Key(arg) != null) Input.SetKey(Key(arg).Value, a[0] == "down");
                else Press(arg, a[0] == "down");
                break;
            case "key":
                // A tap: the key goes down now and up one frame later.
                Input.SetKey(Key(arg) ?? throw new ArgumentException("unknown key " + arg), true);
                Release(arg);
                break;
            case "press":
                // The release is scheduled only when the press found the widget.
                if (Press(arg, true)) Release(arg);
                break;
            case "tilt": Input.acceleration = new Vector3(float.Parse(arg, CultureInfo.InvariantCulture), 0, 0); break;
            // Sends only the pause, with no resume after it.
            case "pause-app": Engine.Log("the OS pauses the app"); Engine.Broadcast("OnApplicationPause", true); break;
            // the garage screen
            case "left": GarageManager.Instance.Left(); break;
            case "right": GarageManager.Instance.Right(); break;
            case "select":
                Registry.SelectedCar = GarageManager.Instance.Car.name;
                Registry.Save();
                Engine.Log("selected car: " + Registry.SelectedCar);
                break;
            case "buy":
                // The game's registry is saved only when the purchase goes through.
                bool bought = UpgradeManager.GetInstance().BuyUpgrade(arg, GarageManager.Instance.Car);
                if (bought) Registry.Save();
                Engine.Log("buy " + arg + ": " + (bought ? "bought" : "not enough coins") + ", coins " + Registry.Coin);
                break;
            case "race": Play(GameManager.GameMode.Race, arg); break;
            case "time": Play(GameManager.GameMode.Time, arg); break;
            case "challenge":
                ChallengeManager.CurrentChallenge = null;
                Scenes.ChallengeIndex = int.Parse(arg);
                // The road defaults to t1 when the action has no third part.
                Play(GameManager.GameMode.Challenge, a.Length > 2 ? a[2] : "t1");
                break;
            case "quickgame":
            case "invite":
                NetworkUtils.Variant = GameManager.ShowNextRoad(arg);
                // The state is Connecting before the room is asked for, and the variant comes from
                // the road name.
                NetworkUtils.State = NetworkUtils.ConnectionState.Connecting;
                if (a[0] == "quickgame") NetworkUtils.Instance.CreateQuickGame(NetworkUtils.Variant);
                else NetworkUtils.Instance.CreateWithInvitationScreen(NetworkUtils.Variant);
                break;
            case "signin": NetworkUtils.Instance.SignIn(); break;
            case "signout": NetworkUtils.Instance.SignOut(); break;
            case "cloudsave": NetworkUtils.Instance.OpenSaveSlot(); break;
            case "cloudload": NetworkUtils.Instance.LoadGame(); break;
            default: throw new ArgumentException("unknown action " + action);
        }
    }

    // Lets a key or a widget go a frame on, after the steps that are due before then.
    static void Release(string what)
    {
        // Released one frame later. It goes after every step already due by that time, so those
        // steps keep their order.
        Step step = new Step { At = Time.unscaledTime + FrameTime, Action = "up:" + what };
        int later = steps.FindIndex(s => s.At > step.At);
        steps.Insert(later < 0 ? steps.Count : later, step);
    }

    static void Play(GameManager.GameMode mode, string road)
    {
        GameManager.Mode = mode;
        Application.LoadLevel(road);
    }

    /// <summary>
    /// One decimal in the invariant culture, so the output is the same on any locale.
    /// </summary>
    static string F(float v) { return v.ToString("F1", CultureInfo.InvariantCulture); }

    // What a player would see: the labels on the screen, the cars, and the player's gauges.
    public static string Screen()
    {
        StringBuilder sb = new StringBuilder("screen:");
        foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
            if (Visible(label.gameObject) && label.text.Length > 0) sb.Append(' ').Append(label.name).Append("=\"").Append(label.text).Append('"');
        foreach (RoarCar car in UnityEngine.Object.FindObjectsOfType<RoarCar>())
            sb.Append(" | ").Append(car.name).Append(" at ").Append(car.transform.position).Append(' ').Append((int)car.SpeedKph).Append(" km/h");
        GameManager game = GameManager.Instance;
        if (null != game && null != game.m_playerCar)
        {
            RoarCar car = game.m_playerCar;
            CarController c = car.GetComponent<CarController>();
            sb.Append(" | gear ").Append(car.CurrentGear).Append(", engine pitch ").Append(F(car.GetComponent<AudioSource>().pitch))
              .Append(", speed needle ").Append(F(c.GetComponent<CarSoundController>().needle.transform.localEulerAngles.x))
              .Append(", brake lights a=").Append(F(c.redLightsObj[0].GetComponent<Renderer>().material.GetColor("_TintColor").a))
              .Append(", camera ").Append(game.m_freeCameraOption);
            // The rpm needle is added only while the in-game GUI exists.
            if (null != GuiInGame.Instance) sb.Append(", rpm needle ").Append(F(GuiInGame.Instance.indicator.needle.localEulerAngles.z));
        }
        if (null != GarageManager.Instance && null != GarageManager.Instance.Car)
            sb.Append(" | garage: ").Append(GarageManager.Instance.Car.name).Append(" at ").Append(GarageManager.Instance.Car.transform.position)
              .Append(", camera at ").Append(F(Camera.main.transform.localEulerAngles.y)).Append("°, coins ").Append(Registry.Coin);
        return sb.ToString();
    }
}
