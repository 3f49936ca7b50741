// The scenes of the game, as Unity would load them from the project's scene files: built here from
// the game's own classes with plain data (roads, car prefabs, upgrade packs, challenges, the GUI).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Register maps each scene name to a builder. Each builder creates the scene's objects from the
/// tables below. The car prefabs are built once and shared by every later scene.
/// </summary>
public static class Scenes
{
    // The challenge the player picked in the garage (its index in the challenge list).
    public static int ChallengeIndex;

    /// <summary>
    /// Figures of one road. Straight is the length of each straight along z and Radius the radius
    /// of the half circles joining them. Goal is the z of the goal trigger on the first straight,
    /// TimeLimit the road's time limit, and Items the z of each item on that straight.
    /// </summary>
    class Road
    {
        public string Name;
        public float Straight, Radius, Goal, TimeLimit;
        public float[] Items = new float[0];
    }

    /// <summary>
    /// Keys are scene names: Register adds one road scene per key, and Menu builds "t1".
    /// </summary>
    static readonly Dictionary<string, Road> Roads = new Dictionary<string, Road>
    {
        { "t1", new Road { Name = "Thrill Track", Straight = 300, Radius = 40, Goal = 150, TimeLimit = 30 } },
        { "t2", new Road { Name = "Tension Drive", Straight = 250, Radius = 30, Goal = 200, TimeLimit = 30 } },
        { "s", new Road { Name = "Long Yard", Straight = 600, Radius = 50, Goal = 590, TimeLimit = 12, Items = new float[] { 100, 200, 300, 400, 500 } } },
    };

    /// <summary>
    /// RoadScene turns the rows into Challenge objects in this order, so a row's index is its
    /// Challenge.Number and the value ChallengeIndex selects. The time column goes through
    /// float.Parse.
    /// </summary>
    static readonly string[,] Challenges =
    {
        // track, description, time limit
        { "t1", "Win the race on $track in less than $duration!", "90" },
        { "t1", "Beat both rivals on $track.", "-1" },
        { "t2", "Finish first on $track within $seconds seconds.", "20" },
    };

    /// <summary>
    /// RoadScene makes each upgrade once per car prefab as a pack named
    /// "&lt;car&gt;_&lt;upgrade&gt;", such as "Sedan_Speed_1". CarUpgradePack.Apply picks the
    /// figure to raise from the Speed, Handling or Braking in that name.
    /// </summary>
    static readonly string[] Upgrades = { "Speed_1", "Speed_2", "Handling_1", "Braking_1" };

    /// <summary>
    /// Set on the first call to Prefabs and kept across scene loads.
    /// </summary>
    static List<GameObject> cars;
    static GameObject rival, rival2;

    public static void Register()
    {
        SceneManager.AddScene("menu", Menu);
        SceneManager.AddScene("garage", Garage);
        foreach (string road in Roads.Keys)
        {
            // A fresh local per road, so each lambda builds its own road when its scene loads.
            string name = road;
            SceneManager.AddScene(name, () => RoadScene(name));
        }
    }

    /// <summary>
    /// Parents the new object before placing it, so the position is local to the parent. A
    /// Transform request returns the object's existing Transform, because every GameObject already
    /// has one and a second can't be added.
    /// </summary>
    static T Make<T>(string name, Transform parent = null, float x = 0, float y = 0, float z = 0) where T : Component
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, z);
        return typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
    }

    // A car prefab: body, wheels, lights, cameras and gauges, as the car's scripts expect them.
    static GameObject Car(string name, float aiSpeedRate)
    {
        GameObject root = Engine.MakeAsset(new GameObject(name));
        Transform t = root.transform;
        root.AddComponent<Rigidbody>().mass = 1500f;
        CarController controller = root.AddComponent<CarController>();
        controller.centerOfMass = Make<Transform>("centerOfMass", t, 0, 0.3f, 0);
        controller.carBody = Make<Transform>("body", t);
        // The wheels sit 0.8 to each side and 1.3 ahead of or behind the root, 0.35 up, which
        // matches the radius the next loop gives all four.
        controller.frontLeftWheel = Make<WheelCollider>("wheelFL", t, -0.8f, 0.35f, 1.3f);
        controller.frontRightWheel = Make<WheelCollider>("wheelFR", t, 0.8f, 0.35f, 1.3f);
        controller.rearLeftWheel = Make<WheelCollider>("wheelRL", t, -0.8f, 0.35f, -1.3f);
        controller.rearRightWheel = Make<WheelCollider>("wheelRR", t, 0.8f, 0.35f, -1.3f);
        foreach (WheelCollider w in t.GetComponentsInChildren<WheelCollider>()) w.radius = 0.35f;
        controller.frontLeftMesh = Make<Transform>("meshFL", controller.carBody).gameObject;
        controller.frontRightMesh = Make<Transform>("meshFR", controller.carBody).gameObject;
        controller.rearLeftMesh = Make<Transform>("meshRL", controller.carBody).gameObject;
        controller.rearRightMesh = Make<Transform>("meshRR", controller.carBody).gameObject;
        controller.redLightsObj = new GameObject[] { Make<Renderer>("brakeLightL", controller.carBody).gameObject, Make<Renderer>("brakeLightR", controller.carBody).gameObject };
        controller.SportStick = Make<Transform>("sportStick", controller.carBody).gameObject;
        Camera ride = Make<Camera>("rideCamera", t, 0, 1.2f, -0.3f);
        Camera sport = Make<Camera>("sportCamera", t, 0, 1.1f, 0.2f);
        // Only the ride camera and its AudioListener start enabled, so just one of the car's two
        // listeners is active. The sport camera is the second entry of cams.
        sport.enabled = false;
        ride.gameObject.AddComponent<AudioListener>();
        sport.gameObject.AddComponent<AudioListener>().enabled = false;
        controller.cams = new Camera[] { ride, sport };

        CarSoundController sound = root.AddComponent<CarSoundController>();
        sound.CarController = controller;
        sound.gearsSpeeds = new float[] { 0, 15, 30, 45, 60, 70 };
        sound.needle = Make<Transform>("speedNeedle", controller.carBody).gameObject;
        sound.sportNeedle = Make<Transform>("sportNeedle", controller.carBody).gameObject;

        RoarCar car = root.AddComponent<RoarCar>();
        car.m_graphics = Make<Transform>("graphics", controller.carBody).gameObject;
        car.m_reflection = Make<Transform>("reflection", controller.carBody).gameObject;
        // Reflection, light and free-look camera start inactive. RoarCar's UpdateReflection and
        // ActiveCarLight switch the first two.
        car.m_reflection.SetActive(false);
        car.m_carLight = Make<Transform>("carLight", controller.carBody).gameObject;
        car.m_carLight.SetActive(false);
        car.m_cameraSocket = Make<Transform>("cameraSocket", t, 0, 2, -6);
        car.m_pauseCamera = Make<Transform>("pauseCamera", t, 4, 2, 6);
        Camera freeLook = Make<Camera>("freeLookCamera", t, 0, 2, -7);
        freeLook.gameObject.AddComponent<CustomLookAtCam>().target = t;
        car.m_freeLookCamera = freeLook.gameObject;
        car.m_freeLookCamera.SetActive(false);
        // Only a positive rate adds a CarAI here. The Sedan and Coupe get none, and the rivals
        // drive at 0.9 and 0.85. RoarCar adds a CarAI on demand when one is later needed.
        if (aiSpeedRate > 0) root.AddComponent<CarAI>().speedRate = aiSpeedRate;
        Engine.MakeAsset(root);
        return root;
    }

    static void Prefabs()
    {
        // The prefabs are built by the first scene that needs them; every later call reuses them.
        if (cars != null) return;
        cars = new List<GameObject> { Car("Sedan", 0), Car("Coupe", 0) };
        rival = Car("Rival", 0.9f);
        rival2 = Car("Rival2", 0.85f);
    }

    static SmoothFollowCS MainCamera()
    {
        SmoothFollowCS follow = Make<SmoothFollowCS>("Main Camera");
        follow.gameObject.tag = "MainCamera";
        follow.gameObject.AddComponent<Camera>();
        follow.gameObject.AddComponent<AudioListener>();
        return follow;
    }

    static void Repository()
    {
        Prefabs();
        // The repository gets its own copy of the list, so changing it leaves the shared prefab
        // list untouched.
        Make<CarRepository>("CarRepository")._lstCar = new List<GameObject>(cars);

        // the packs are children of the manager before it wakes, as in the scene file
        GameObject manager = new GameObject("UpgradeManager");
        // The price alternates 200, 400 across all packs. With four upgrades per car, each car
        // gets Speed_1 200, Speed_2 400, Handling_1 200 and Braking_1 400.
        int price = 200;
        foreach (GameObject car in cars)
            foreach (string upgrade in Upgrades)
            {
                CarUpgradePack pack = Make<CarUpgradePack>(car.name + "_" + upgrade, manager.transform);
                pack.price = price;
                // Handling packs add 4 to maxSteerAngle; the Speed and Braking packs add 200 to
                // their torque, as CarUpgradePack.Apply shows.
                pack.amount = upgrade.StartsWith("Handling") ? 4f : 200f;
                price = price == 200 ? 400 : 200;
            }
        manager.AddComponent<UpgradeManager>();
    }

    // A loop: up the first straight (+z), a half circle, down the second, a half circle home.
    static RoadDefinition RoadDefinition(string id)
    {
        // The Dictionary indexer throws KeyNotFoundException for an id not in Roads.
        Road r = Roads[id];
        RoadDefinition road = Make<RoadDefinition>("RoadDefinition");
        road.Name = r.Name;
        // Points go into the road's own list in driving order. For "t1" (Straight 300, Radius 40)
        // that is 20 + 12 + 20 + 12 = 64 points.
        List<Vector3> points = road.STARTPOS_ITEM_LIST;
        // The first straight runs along x = 0 every 15 units, from z = 0 up to but not including
        // Straight.
        for (float z = 0; z < r.Straight; z += 15) points.Add(new Vector3(0, 0, z));
        // The angle falls from π in 15° steps. For t1 this starts at (0, 0, 300), peaks at (40, 0,
        // 340) when i = 6, and stops one step before (80, 0, 300), where the next straight begins.
        for (int i = 0; i < 12; i++) { float a = (float)Math.PI * (1 - i / 12f); points.Add(new Vector3(r.Radius + r.Radius * (float)Math.Cos(a), 0, r.Straight + r.Radius * (float)Math.Sin(a))); }
        // The second straight runs along x = 2·Radius back down to z = 15. The point at z = 0 is
        // the first point of the next half circle.
        for (float z = r.Straight; z > 0; z -= 15) points.Add(new Vector3(2 * r.Radius, 0, z));
        // The angle falls from 0 to -165°. For t1 this runs from (80, 0, 0) through (40, 0, -40)
        // and ends just short of (0, 0, 0), the first point, so the list wraps round.
        for (int i = 0; i < 12; i++) { float a = -(float)Math.PI * i / 12f; points.Add(new Vector3(r.Radius + r.Radius * (float)Math.Cos(a), 0, r.Radius * (float)Math.Sin(a))); }

        // The start markers stand on the first straight, 2 either side of x = 0 at z = 10, with
        // the special one at z = 4.
        road.STARTPOS_PLAYER = Make<Transform>("startPlayer", null, -2, 0, 10);
        road.STARTPOS_NORMAL = Make<Transform>("startNormal", null, 2, 0, 10);
        road.STARTPOS_SPECIAL = Make<Transform>("startSpecial", null, 0, 0, 4);
        road.DROP_SELECTED_CAR = new GameObject("dropSelectedCar");
        // The goal trigger spans x from -20 to 20, so only the first straight crosses it; the
        // second lies at x = 2·Radius (80 for t1). For t1 the goal is at z = 150.
        BoxCollider goal = Make<BoxCollider>("goal", null, 0, 0, r.Goal);
        goal.isTrigger = true;
        goal.size = new Vector3(40, 10, 2);
        road.GOAL = goal.gameObject;
        for (int i = 0; i < r.Items.Length; i++)
        {
            RoadItem item = Make<RoadItem>("item" + i, null, 0, 0, r.Items[i]);
            item.Score = 2f;
            BoxCollider box = item.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // Item triggers are 12 wide, centred on x = 0 like the goal.
            box.size = new Vector3(12, 10, 2);
            road.STRAIGHTROAD_ITEM_LIST.Add(item);
        }
        road.ITEM_SCORE_RATES = new List<float> { 1f, 0.5f, 0.25f };
        road.TIME_LIMIT = r.TimeLimit;
        road.TimeMinDistance = 100;
        road.TimeMaxDistance = 1000;
        road.TimeMinReward = 50;
        road.TimeMaxReward = 500;
        road.RACE_REWARD = 300;
        road.RaceMaxReward = 600;
        // Race times scale with the goal distance: for t1 (Goal 150) they are good 15, best 10 and
        // limit 50.
        road.RaceGoodTime = r.Goal / 10f;
        road.RaceBestTime = r.Goal / 15f;
        road.RaceLimitTime = r.Goal / 3f;
        return road;
    }

    static void Menu()
    {
        // The menu is the t1 road in Free mode, so RoadScene makes no challenge current.
        GameManager.Mode = GameManager.GameMode.Free;
        RoadScene("t1");
    }

    static void RoadScene(string id)
    {
        RoadDefinition(id);
        Repository();

        ChallengeManager challenges = Make<ChallengeManager>("ChallengeManager");
        challenges.Challenges = new List<Challenge>();
        for (int i = 0; i < Challenges.GetLength(0); i++)
        {
            Challenge c = Make<Challenge>("challenge" + i, challenges.transform);
            c.Number = i;
            c.Track = Challenges[i, 0];
            c.Description = Challenges[i, 1];
            c.WinDescription = "Challenge passed on $track!";
            // The "-1" row gives a TimeLimit of -1.
            c.TimeLimit = float.Parse(Challenges[i, 2]);
            challenges.Challenges.Add(c);
        }
        // the challenge picked, or the one the game made current before loading this road
        Challenge previous = ChallengeManager.CurrentChallenge;
        // ReferenceEquals is used because Unity's == treats a destroyed object as null. The
        // previous scene's challenge is destroyed by the load but its Number field can still be
        // read.
        int index = ReferenceEquals(previous, null) ? ChallengeIndex : previous.Number;
        // Outside Challenge mode no challenge is current. In Challenge mode an index of 1, for
        // instance, selects the "Beat both rivals" row.
        ChallengeManager.CurrentChallenge = GameManager.Mode == GameManager.GameMode.Challenge ? challenges.Challenges[index] : null;
        challenges.m_carObject1 = rival;
        challenges.m_carObject2 = rival2;

        GameManager game = Make<GameManager>("GameManager");
        // Only the first rival goes to the GameManager as an AI car; the ChallengeManager gets
        // both.
        game.m_AICars = new GameObject[] { rival };
        game.m_mainCamera = MainCamera();
        Gui();
    }

    static void Garage()
    {
        Repository();
        GarageManager garage = Make<GarageManager>("GarageManager");
        garage.carGaragePositions = new List<CarGaragePosition>();
        for (int i = 0; i < 3; i++)
        {
            // Three positions 120° apart on a circle of radius 8 round the origin: i = 1 gives
            // about (6.93, 0, -4).
            CarGaragePosition p = Make<CarGaragePosition>("garagePosition" + i, null, 8 * (float)Math.Sin(i * 2 * Math.PI / 3), 0, 8 * (float)Math.Cos(i * 2 * Math.PI / 3));
            p.CameraAngleY = i * 120f;
            // Adding 180° turns each position to face the origin, while its camera angle stays at
            // i·120°.
            p.transform.eulerAngles = new Vector3(0, i * 120f + 180f, 0);
            garage.carGaragePositions.Add(p);
        }
        // A plain tagged camera, without the SmoothFollowCS that the road scenes attach.
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
    }

    // Where each widget of GuiInGame sits (its parent); the rest sit on the GUI root.
    static string ParentOf(string field)
    {
        // The checks run in order and the first match wins. gamePausedContinueLabel ends in Label
        // but goes to gamePausedMenu, and steerLeftTouch goes to steerLeftWidget before the Touch
        // rule could send it to gameMenu.
        if (field.StartsWith("loadingMenuLoading")) return "loadingMenu";
        if (field == "gameMenu") return "inGameRoot";
        if (field == "challengeRemainingTimeLabel") return "timeLabelRoot";
        if (field == "soundOffSprite") return "soundButtonSprite";
        if (field == "steerLeftTouch" || field == "steerRightTouch") return field.Replace("Touch", "Widget");
        // && binds tighter than ||, so this reads as (gamePaused* except gamePausedMenu) or
        // optionsTouch.
        if (field.StartsWith("gamePaused") && field != "gamePausedMenu" || field == "optionsTouch") return "gamePausedMenu";
        if (field.StartsWith("leaderboard") || field.StartsWith("achievements")) return "mainMenuRoot";
        if (field.StartsWith("confirmQuit") && field != "confirmQuitMenu") return "confirmQuitMenu";
        if (field.StartsWith("gameResult") && field != "gameResultMenu") return "gameResultMenu";
        if (field.StartsWith("multiplayerResults") && field != "multiplayerResultsRoot" || field.StartsWith("multiplayerQuit") || field.StartsWith("multiplayerRematch")) return "multiplayerResultsRoot";
        if (field.StartsWith("controlSchema") || field.StartsWith("optionsSound") || field.StartsWith("optionsClose")) return "optionsMenu";
        if (field == "multiplayerEndingButtonSprite") return "multiplayerEndingPopup";
        // The catch-all for the HUD: labels, touches, widgets, the indicator, timeLabelRoot and
        // soundButtonSprite. gameMenu itself goes under inGameRoot.
        if (field.EndsWith("Label") || field.EndsWith("Touch") || field.EndsWith("Widget") || field.StartsWith("brakeWidget") || field == "indicator" || field == "timeLabelRoot" || field == "soundButtonSprite") return "gameMenu";
        // Null places the widget on the GUI root; inGameRoot and the named menus land here.
        return null;
    }

    // The NGUI screen: a GameObject per widget field, each pressable through GuiEventForwarder.
    static void Gui()
    {
        GameObject root = new GameObject("GuiInGame");
        // The object is built inactive, so GuiInGame and the widget components don't wake until
        // every field is set and the menus are hidden. SetActive(true) at the end wakes them
        // together.
        root.SetActive(false);
        GuiInGame gui = root.AddComponent<GuiInGame>();
        Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();
        // Only public instance fields declared on GuiInGame itself become widgets.
        List<FieldInfo> fields = new List<FieldInfo>(typeof(GuiInGame).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly));
        // Parentless fields sort first so their objects exist early. List.Sort is unstable, so the
        // order among the others is not fixed.
        fields.Sort((a, b) => (ParentOf(a.Name) == null ? 0 : 1) - (ParentOf(b.Name) == null ? 0 : 1));
        // A widget is made only once its parent exists, so each pass adds at least one more level
        // of nesting. A chain such as soundOffSprite, soundButtonSprite, gameMenu, inGameRoot fits
        // within the five passes.
        for (int pass = 0; pass < 5; pass++)
            foreach (FieldInfo f in fields)
            {
                string parent = ParentOf(f.Name);
                // Skips widgets already made and those whose parent is not made yet; a later pass
                // picks them up.
                if (made.ContainsKey(f.Name) || (parent != null && !made.ContainsKey(parent))) continue;
                GameObject go = new GameObject(f.Name);
                go.transform.parent = parent == null ? root.transform : made[parent].transform;
                made[f.Name] = go;
                // GameObject fields get the object itself. UITweener fields get nothing here and
                // are filled after the loop. Every other field gets a new component of its own
                // type.
                if (f.FieldType == typeof(GameObject)) f.SetValue(gui, go);
                else if (f.FieldType != typeof(UITweener)) f.SetValue(gui, go.AddComponent(f.FieldType));
                go.AddComponent<GuiEventForwarder>();
            }
        // the heading tweeners slide the paused menu in and out
        gui.headingLabelLeftTweener = made["gamePausedMenu"].AddComponent<UITweener>();
        gui.headingLabelRightTweener = made["gamePausedMenu"].AddComponent<UITweener>();
        // The needle is a child of the indicator, so Indicator.RpmPercentage can turn it.
        gui.indicator.needle = Make<Transform>("needle", gui.indicator.transform);
        gui.countdownAudioSource.clip = new AudioClip { name = "countdown beep" };
        gui.goAudioSource.clip = new AudioClip { name = "go" };
        gui.gamePausedContinueLabel.text = "START";
        gui.startHintLabel.text = "Drives off at GO; brake to slow down";
        gui.waitingForOpponentLabel.text = "waiting for opponent";
        gui.multiplayerResultsWaitingLabel.text = "waiting for opponent";
        // Each place shows "1st" through a label added to its widget object.
        made["multiplayerResultsMyPlace"].AddComponent<UILabel>().text = "1st";
        made["multiplayerResultsOpponentPlace"].AddComponent<UILabel>().text = "1st";
        // These are hidden before the root wakes, so they start inactive while everything else
        // shows.
        foreach (string hidden in new[] { "loadingMenu", "confirmQuitMenu", "multiplayerResultsRoot", "optionsMenu", "multiplayerEndingPopup", "multiplayerResultsWaitingLabel" })
            made[hidden].SetActive(false);
        root.SetActive(true);
    }
}
