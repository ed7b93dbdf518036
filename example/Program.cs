// The host's part of the engine for the game's scripts: builds scene "scene" as the scene file
// would (art and sound are blank placeholders), runs frames and turns typed lines into taps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Example
{
    public static void Main(string[] args)
    {
        // With no argument the current directory becomes the data folder, so prefs and cloud data
        // saved there by earlier runs are read back.
        Launch(args.Length > 0 ? args[0] : Directory.GetCurrentDirectory());
        // Stops at the end of standard input, where ReadLine gives null, or once a frame has
        // carried out Application.Quit and set Engine.quit; lines typed after that are never read.
        for (string line; !Engine.quit && (line = Console.ReadLine()) != null;) Do(line);
        // If input ran out first, Application.Quit only marks the quit as pending; the extra frame
        // is what sends OnApplicationQuit to the live scripts and sets Engine.quit.
        if (!Engine.quit)
        {
            Application.Quit();
            Engine.Frame();
        }
    }

    public static void Launch(string dataFolder)
    {
        Directory.CreateDirectory(dataFolder);
        Application.persistentDataPath = dataFolder;
        Application.identifier = "com.example.stacking";
        // Start clears any earlier run, builds the scene and sends Awake; Start messages wait for
        // the first Frame, which also fetches remote settings and runs one Update, so the game is
        // ready before the first command is read.
        Engine.Start(BuildScene);
        Engine.Frame();
    }

    // A button's name clicks it; "wait S", "key R", "key Escape", "drag DX" and "screen".
    public static void Do(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        // A missing or unreadable number leaves number at 0, so "wait" alone runs no frame and
        // "drag" alone turns nothing; the invariant culture makes "0.5" parse the same under any
        // locale.
        float.TryParse(words.Length > 1 ? words[1] : "", NumberStyles.Float, CultureInfo.InvariantCulture, out float number);
        switch (words[0])
        {
            case "wait":
                // Runs S × 60 frames, rounded: "wait 1.5" runs 90 frames, 1.5 s of game time, and
                // "wait 0.01" rounds 0.6 up to one frame; no further frame follows.
                for (int i = 0; i < Math.Round(number * 60); i++) Engine.Frame();
                return;
            case "key":
                // Only R and Escape parse; any other name, or none after "key", throws and ends
                // the host. The key counts as pressed only in the one frame run below.
                Input.key = Enum.Parse<KeyCode>(words[1]);
                break;
            case "drag":
                // Holds the left button with a Mouse X of DX for one frame; SmartCamera turns only
                // while GameController.freeCam is set, by DX × dragSpeed degrees, so "drag 3" at
                // the default speed of 5 adds 15.
                Input.mouseHeld = true;
                Input.mouseX = number;
                break;
            case "screen":
                // Only active objects are searched, so hidden panels print nothing; entries come
                // in the order the objects were created, a button as its name in brackets and a
                // label as its name and text.
                foreach (Behaviour shown in UnityEngine.Object.FindObjectsOfType<Behaviour>())
                {
                    // Null for any behaviour that is neither Text nor TextMeshProUGUI, such as an
                    // Image or AudioSource, so those print nothing.
                    string text = (shown as Text)?.text ?? (shown as TextMeshProUGUI)?.text;
                    if (shown is Button) Console.WriteLine("[" + shown.gameObject.name + "]");
                    else if (text != null) Console.WriteLine(shown.gameObject.name + ": " + text);
                }
                return;
            default:
                // Find returns the first active object with exactly that name, case included, so a
                // button inside a hidden panel cannot be typed until its panel shows.
                Button button = GameObject.Find(words[0])?.GetComponent<Button>();
                // A non-interactable or missing button only logs, and the frame below still runs.
                if (button != null && button.interactable) button.onClick.Invoke();
                else Debug.Log("[Example] no active button " + words[0]);
                break;
        }
        // The one frame lets the scripts' Update read the input set above, carries out the
        // destroys and scene loads that a click asked for, and then clears the input.
        Engine.Frame();
    }

    static GameObject Node(string name, GameObject parent, bool ui = false)
    {
        GameObject node = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // With worldPositionStays false the node keeps a zero local position, so it sits at its
        // parent's position; a null parent makes it a root.
        node.transform.SetParent(parent?.transform, false);
        return node;
    }

    static GameObject Panel(string name, GameObject parent, bool active = true)
    {
        GameObject panel = Node(name, parent, true);
        // An inactive panel hides its whole subtree from Find, from "screen" and from script
        // updates until it is activated.
        panel.SetActive(active);
        return panel;
    }

    static TextMeshProUGUI Label(string name, GameObject parent, string text)
    {
        TextMeshProUGUI label = Node(name, parent, true).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    // Like a persistent call in a scene file, the call is skipped once its target is destroyed.
    static Button Tap(string name, GameObject parent, UnityEngine.Object target, UnityAction call)
    {
        Button button = Node(name, parent, true).AddComponent<Button>();
        button.onClick.AddListener(() => { if (target != null) call(); });
        return button;
    }

    static GameObject Block(string name, GameObject parent)
    {
        GameObject block = Node(name, parent);
        block.AddComponent<BoxCollider>().isTrigger = true;
        // Each copy of a block gets its own Material when cloned, so recolouring one placed block
        // leaves the prefab and the other blocks unchanged.
        block.AddComponent<MeshRenderer>();
        return block;
    }

    static void BuildScene()
    {
        // While the scene is being built, Awake is held back until BuildScene returns, so every
        // script's Awake sees all the fields set in this method, whatever the order of the
        // AddComponent calls.
        GameObject serviceObject = new GameObject("Service");
        Service service = serviceObject.AddComponent<Service>();
        service.ad_trigger_period = 90;
        service.rate_trigger_period = 180;
        serviceObject.AddComponent<AdsController>();
        serviceObject.AddComponent<InAppController>();
        RateAppController rateApp = serviceObject.AddComponent<RateAppController>();
        serviceObject.AddComponent<DataController>();
        DebugController debug = serviceObject.AddComponent<DebugController>();
        PlayCenterController playCenter = serviceObject.AddComponent<PlayCenterController>();

        GameObject level = Node("Level", null);
        level.transform.position = new Vector3(0, -150, 0);
        GameObject stack = Node("Stack", level);
        stack.AddComponent<Rigidbody>();
        GameObject startBlock = Block("StartBlock", stack);
        startBlock.GetComponent<BoxCollider>().isTrigger = false;
        GameObject ghostCenter = Node("GhostCenter", startBlock);
        List<GameObject> ghostPositions = new List<GameObject>();
        // Six spots one unit from the start block's center along each axis; with Level at y -150
        // and no offsets in between, the (0, 1, 0) spot lies at (0, -149, 0) in the world.
        foreach (Vector3 offset in new[] { new Vector3(1, 0, 0), new Vector3(-1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, -1, 0), new Vector3(0, 0, 1), new Vector3(0, 0, -1) })
        {
            GameObject spot = Node("GhostSpot", ghostCenter);
            spot.transform.localPosition = offset;
            ghostPositions.Add(spot);
        }
        // Prefabs are kept under an inactive object, as assets that are not in the scene.
        GameObject prefabs = Panel("Prefabs", null, false);
        GameObject ghost = Node("Ghost", null);
        ghost.AddComponent<MeshRenderer>();
        ghost.SetActive(false);

        GameObject gameControllerObject = new GameObject("GameController");
        GameController game = gameControllerObject.AddComponent<GameController>();
        game.Level = level;
        game.Stack = stack;
        game.startBlock = startBlock;
        game.ghostCenter = ghostCenter;
        game.ghostPositions = ghostPositions;
        game.ghostBlock = ghost;
        game.ghostTime = 0.5f;
        // The prefab is active itself but hidden by its inactive Prefabs parent; a clone copies
        // its own active flag, so blocks cloned under the level show at once.
        game.prefabBlock = Block("Block", prefabs);
        game.grade = Panel("Grade", prefabs);
        Label("GradeText", game.grade, "");

        GameObject canvas = Panel("Canvas", null);
        game.MenuUI = Panel("MenuUI", canvas);
        Tap("Play", game.MenuUI, game, game.StartGame);
        Tap("Options", game.MenuUI, game, () => game.SwitchObject(game.OptionsUI));
        playCenter.PlayCenterButton = Tap("PlayCenter", game.MenuUI, playCenter, playCenter.PlayCenterMenuToggle).gameObject;
        Label("Title", game.MenuUI, "Build the highest stack").gameObject.AddComponent<RussianText>().ruText = "Построй самую высокую башню";

        game.HowToUI = Panel("HowToUI", canvas, false);
        Label("HowToText", game.HowToUI, "Tap Plant while a ghost block shows, to plant a block there.");
        // This button lives inside the hidden HowToUI panel, so typing "HowTo" fails until that
        // panel is shown.
        Tap("HowTo", game.HowToUI, game, game.ShowHideHowTo);

        game.GameUI = Panel("GameUI", canvas);
        game.PlantButton = Tap("Plant", game.GameUI, game, () => game.BuildNewBlockAtGhost(true)).gameObject;
        game.currentCountText = Label("Count", game.GameUI, "0");
        GameObject gauge = Panel("Gauge", game.GameUI);
        game.metrica = Panel("Metrica", gauge);
        game.heightPointer = Label("HeightPointer", gauge, "").gameObject;
        TextMeshProUGUI record = Label("RecordPointer", game.metrica, "Record");
        record.color = new Color(1, 0.8f, 0);
        game.recordPointer = record.gameObject;

        game.GameOverUI = Panel("GameOverUI", canvas);
        game.resultCountText = Label("ResultCount", game.GameOverUI, "");
        game.resultBestCountText = Label("ResultBestCount", game.GameOverUI, "");
        game.resultHeightText = Label("ResultHeight", game.GameOverUI, "");
        game.resultBestHeightText = Label("ResultBestHeight", game.GameOverUI, "");
        Tap("Menu", game.GameOverUI, game, game.GoMenu);
        Tap("Restart", game.GameOverUI, game, game.RestartGame);

        GameObject audioObject = new GameObject("AudioController");
        AudioController audio = audioObject.AddComponent<AudioController>();
        audio.musicSource = audioObject.AddComponent<AudioSource>();
        audio.soundSource = audioObject.AddComponent<AudioSource>();
        audio.soundSource2 = audioObject.AddComponent<AudioSource>();
        // Lengths are seconds of game time; after PlayOneShot the sound source reports isPlaying
        // for that long, so the gameOver clip keeps it busy for 120 frames.
        audio.blockPlantSide = new AudioClip("blockPlantSide", 0.2f);
        audio.blockPlantTop = new AudioClip("blockPlantTop", 0.2f);
        audio.newRecord = new AudioClip("newRecord", 1);
        audio.gameOver = new AudioClip("gameOver", 2);

        game.OptionsUI = Panel("OptionsUI", canvas, false);
        audio.musicToggle = Tap("Music", game.OptionsUI, audio, audio.switchMusic).gameObject.AddComponent<Toggle>();
        audio.soundToggle = Tap("Sound", game.OptionsUI, audio, audio.switchSound).gameObject.AddComponent<Toggle>();
        Tap("Unlock", game.OptionsUI, service, service.DebugUnlockButton);

        playCenter.PlayCenterMenu = Panel("PlayCenterMenu", canvas, false);
        playCenter.ButtonSignSwitch = Node("SignSwitch", playCenter.PlayCenterMenu, true).AddComponent<Button>();
        playCenter.TextSignInOut = Label("SignText", playCenter.ButtonSignSwitch.gameObject, "Sign in");
        playCenter.ButtonLeaderboard = Tap("Leaderboard", playCenter.PlayCenterMenu, playCenter, playCenter.ShowLeaderboardOverlay);
        playCenter.ButtonAchievements = Tap("Achievements", playCenter.PlayCenterMenu, playCenter, playCenter.ShowAchievementsOverlay);
        playCenter.PlayCenterIcon = Node("PlayCenterIcon", playCenter.PlayCenterMenu, true).AddComponent<Image>();
        playCenter.PlayerAvatarBlock = Panel("PlayerAvatar", playCenter.PlayCenterMenu);
        playCenter.PlayerAvatarImage = playCenter.PlayerAvatarBlock.AddComponent<RawImage>();
        playCenter.dummyAvatar = new Texture2D();

        // Kept across scene loads by their controllers.
        rateApp.RateAppUI = Panel("RateAppUI", null);
        Label("RateText", rateApp.RateAppUI, "Do you like the game? Rate it!");
        foreach (string answer in new[] { "Yes", "No", "Later" })
        {
            // Each loop pass captures its own answer; the call gets it in lower case, while the
            // button keeps the capitalised name that is typed.
            Tap(answer, rateApp.RateAppUI, rateApp, () => rateApp.RateDialogButton(answer.ToLowerInvariant()));
        }
        debug.DebugCanvas = Panel("DebugCanvas", null);
        debug.fpsText = Node("FPS", debug.DebugCanvas, true).AddComponent<Text>();
        Tap("DebugPanel", debug.DebugCanvas, debug, debug.D_SwitchPanelButtons);
        debug.PanelButtons = Panel("PanelButtons", debug.DebugCanvas);
        Tap("Quit", debug.PanelButtons, debug, debug.D_QuitApp);
        Tap("ClearData", debug.PanelButtons, debug, () => debug.D_ClearData(false));
        Tap("ClearAll", debug.PanelButtons, debug, () => debug.D_ClearData(true));
        Tap("ClearPrefs", debug.PanelButtons, debug, debug.D_ClearPlayerPrefs);
        Tap("Reload", debug.PanelButtons, debug, debug.D_ReloadScene);
        Tap("GameOver", debug.PanelButtons, game, game.DebugGameOver);
        Tap("CloudLoad", debug.PanelButtons, playCenter, playCenter.LoadFromCloud);
        Tap("Scores", debug.PanelButtons, playCenter, playCenter.LoadScores);

        new GameObject("Camera").AddComponent<SmartCamera>();
    }
}
