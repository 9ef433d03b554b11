/*
 * Runs the map-exploration scene and holds the state that its other partial parts share. Awake
 * caches the main camera, and Start then gathers the shared singletons, loads configuration,
 * items, dialogue, heroes and the level, builds the HUD and minimap, and launches the long-running
 * coroutines. Update runs each frame: it applies the one-off start event, handles hotkeys and the
 * custom cursor, recomputes range and movement when the game is ready, and starts coroutines
 * raised by trigger flags. It then pushes the camera position and mesh colours. OnGUI draws a
 * debug command console and its info overlay, and it hands the pause state to Update through
 * repairTabout.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public partial class MapExplore : MonoBehaviour 
{
    private const int statPanelBase = 227;
    private const int statPanelStats = 228;
    private const int dot = 229;
    private const int smallweapon = 94;
    private const int smallshield = 95;
    private const int smallhammer = 96;
    private const int actorOffset = 10;
    private const string HelperDoorLock = "IconLock";
    private const string HelperDoorLockRare = "IconLockRare";
    private const string HelperDoorLockPrecious = "IconLockPrecious";
    private const string HelperDoorLockMechanism = "IconLockMechanism";
    private const string HelperExit = "IconExit";
    private const string HelperAuxExit = "IconAuxilliaryExit";
    /// <summary>
    /// 1/60 of a second.
    /// </summary>
    private const float oneFrame = 0.016666668f;
    /// <summary>
    /// 1/6 of a second.
    /// </summary>
    private const float sixFPS = 0.16666667f;
    private const ushort OpenDoorVal = 10000;
    /// <summary>
    /// Computed once, when the type is first initialised, with integer division before the cast, so
    /// 1280x720 gives (640, 360, 0) and an odd width such as 1023 gives 511.
    /// </summary>
    public static Vector3 screenhalf = new Vector3((float)(Screen.width/2), (float)(Screen.height/2), 0f);
    public static bool staticSuspend= false;
    public static Sprite sprite;
    public static PixelGUI PGUI;
	private Icons icons;
    public static GAudio gaudio;
    public static Effects effects;
    /// <summary>
    /// Static like the other public statics here, so it outlives this component across scene loads
    /// and other classes can reach it without a reference.
    /// </summary>
    public static SaveData activeFile = new SaveData();
    public static bool? priorityGuiSwitch = false;
    public static bool updateEquipment = true;
    public static bool consumeThisItem = false;
    public static item selectedItem = new item();
    public static skill selectedSkill = skill.None;
    private bool animateSprites = true;
    private bool ready = true;
    private bool actReckless;
    private bool oldReady;
    private bool camMoving;
    private bool suspend;
    public static Camera cam;
    private Vector3 oldCamPosition;
    public GUISkin MenuSkin;
	/// <summary>
	/// Fixed at 28 entries.
	/// </summary>
	public Vector3[] HudCoords = new Vector3[28];
    private List<actor> Hero = new List<actor>();
    private List<actor> actors = new List<actor>();
    public Shader customCharShader;
    private GameObject map;
    private GameObject lineDraw;
    private GameObject miniMap;
    private GameObject followIcon;
    private GameObject skillIcon;
    private GameObject callIcon;
    private GameObject searchIcon;
    private GameObject exitIcon;
    private Texture2D miniMapTex;
    private Texture2D miniMapShow;
    public static string LevelToLoad;
    private string filePath = "/../MAPS/";
    /// <summary>
    /// Read from Paging.page.location when the component instance is constructed, before Awake or
    /// Start run.
    /// </summary>
    private string fileName = Paging.page.location;
	public static Point exitCoordinates;
	public static Point mapC;
	public static Vector3 trueCameraPosition;
	public static Vector3 cameraPositionOffset;
    private tk2dSprite backPanel;
    private tk2dSprite panelCursor;
    private tk2dSprite mouseCursor;
    private tk2dSprite numerics;
    private tk2dSprite leftbar;
    private tk2dSprite topbar;
    private tk2dSprite rightbar;
    private tk2dSprite leftPeg;
    private tk2dSprite rightPeg;
    private tk2dSprite XPIcon;
    private tk2dSprite bookIcon;
    private tk2dSprite blackout;
    public static tk2dSprite mouseCarry;
    public static TextMesh cursorFeedback;
    private Vector2 cursorPos;
    private Vector2 oldCursorPos;
    private int whoseTurn;
    private Point oldPosition;
    /// <summary>
    /// Indexed by map cell over the same 160 by 160 extent as the floor, wall and prop mesh index
    /// arrays below.
    /// </summary>
    private tk2dSprite[,] helperSprites = new tk2dSprite[160,160];
    private List<Point> operationRange = new List<Point>();
    private List<Point> offLimits = new List<Point>();
    private List<Point> path = new List<Point>();
    private List<Point> goodPath = new List<Point>();
    private GameObject RangeIndicator;
    private List<GameObject> priorityGui = new List<GameObject>();
    private statblock[] sb = new statblock[4];
	private hud HUD = new hud();
	private List<pseudoSprite> floorMeshTracker;
    private List<pseudoSprite> propMeshTracker;
    private List<pseudoSprite> wallMeshTracker;
    public Material floorMat;
    public Material wallMat;
    public Material propMat;
    /// <summary>
    /// Starts at -1 so it can never equal whoseTurn on the first ready frame, which forces an
    /// initial DetermineRange call in Update.
    /// </summary>
    private int previousTurn = -1;
    private int[,] floorMeshArray = new int[160,160];
    /// <summary>
    /// Per-vertex colours that Update copies into the floor mesh every frame; writing here is
    /// enough to recolour tiles.
    /// </summary>
    private Color32[] floorCols;
    private int[,] wallMeshArray = new int[160,160];
    private Color32[] wallCols;
    private int[,] propMeshArray = new int[160,160];
    private Color32[] propCols;
    private Vector2[] wallUV;
    private Vector2[] propUV;
    private MeshFilter floorMF;
    private MeshFilter wallMF;
    private List<light> lightList = new List<light>();
    private MeshFilter propMF;
    private Color32 AmbientColor;
    private Color32 RangeColor;
    public static List<item> ItemCatalogue;
    private List<mapEvent> eventTriggers = new List<mapEvent>();
    public static List<GameObject> activeEffects;
    private List<Dialogue> DialogueList = new List<Dialogue>();
    public Texture2D charBase;
    public Texture2D charOL;
    public Texture2D monsterVariations;
    private TextMesh caution;
    private TextMesh XPBonusText;
    private string challengeStat = "force";
    private int[] challengeResults;
    private GameObject[] challengeButtons;
    private int challengeClicksLeft;
    private int challengeBestResult;
    public List<textFloat> floatingTextList = new List<textFloat>();
    private trade challengeTrade;
    private bool follow = true;
    private bool triggerChallengeEnd;
    private bool triggerCameraShake;
    private bool triggerHealingEnd;
    private List<int> CombatRoster = new List<int>();
    private List<int> ActiveRoster = new List<int>();
    private List<int> FinishedRoster = new List<int>();
    private List<queuePanel> CombatQueue = new List<queuePanel>();
    private int CombatQueueBlinker = -1;
    private Color healingColor = new Color(0.4f, 1f, 0.8f);
	private bool turnBase;
    public float XPBonus;
    private int iconstack = 4;
    private int useThisLevel = 1;
    private float subHaloCountdown;
    private float summonCountdown;
    private bool loadInventory = true;
    private List<string> UniquePeople = new List<string>();
    private List<int> MonsterVariantHoldover = new List<int>();
    private List<persistentEffect> ongoingEffects = new List<persistentEffect>();
    private int deathBanter = -1;
    private magicType moodRingMagic = magicType.Lux;
    private List<Point> tempOffLimit = new List<Point>();
    private List<sleepSpot> sleepingArrangement = new List<sleepSpot>();
    private string[] tempParty = new string[4];

    //temporary inventory double holder for exchanging items
    private int InvLeftside = -1;
    private int InvRightside = -1;

    //Skill Information panel details
    public static itemDetailPanel IDP;
    private bool showSkills;
    private bool oldShowSkills;
    private tk2dSprite skillsPanel;
    private tk2dSprite spPortrait;
    private tk2dSprite spAlignment;
    private tk2dSprite spWeaponIcon;
    private tk2dSprite spArmourIcon;
    private tk2dSprite spAccessoryIcon;
    private tk2dSprite spHPGauge;
    private tk2dSprite spXPGauge;
    private TextMesh spName;
    private TextMesh spLevel;
    private TextMesh spHP;
    private TextMesh spConviction;
    private TextMesh spMovement;
    private TextMesh spWeapon;
    private TextMesh spArmour;
    private TextMesh spAccessory;
    private TextMesh spSkillDetail;
    private TextMesh clearLabel;
    private tk2dSprite[] spSkillPlate;
    private tk2dSprite[] spSkillIcon;
    private TextMesh[] spSkillName;
    private skill oldSelectedSkill;
    private bool DeathIsAHunt;

    //Game End stuff
    private bool areaSecured;
    private bool alreadySecured;
    private int totalFloorPanels;
    private int revealedFloorPanels;

    //Pausing vars
    private bool paused;

    //temporary state variables
    private Point currentEventLocation;
    public Material cameraTransition;
    public Material[] helpScreen;
    private GameObject transitionGel;
    private bool tog;
    private shopPanel shop;
    private bool eventing;
    private bool repop;
    private int rememberWho;
    private bool exitInProgress;
    private GameObject[] LevelUpGameObject;
    private Vector3[] LevelUpCoordinates;
    public GameObject panelHighlight;
    public GameObject panelFlashH;
    public GameObject panelFlashV;
    public GameObject smallSpark;
    private int peopleGettingXP;
    private bool isStronghold;
    private bool inventoryManage;
    private GameObject sip;
    private tk2dSprite[] invPips;
    private List<TextMesh> peopleLabel;
    private tk2dSprite[] peopleSlice;
    private TextMesh LSLabel;
    private TextMesh RSLabel;
    private tk2dSprite LSPack;
    private tk2dSprite LSGear;
    private tk2dSprite RSPack;
    private tk2dSprite RSGear;
    private GameObject itemSlotHolder;
    private ItemSlotScript[] itemCache;
    private ItemSlotScript[] stash;
    private ItemSlotScript[] qm;
    private ItemSlotScript[] sale;
    private ItemSlotScript[] porterInventory;
    private ItemSlotScript[] smith;
    private TextMesh[] smithLabel;
    private bool baseManage;
    private List<DungeonDescription> codex;
    private DungeonDescription DDesc;

    //List of services available at the base
    private List<string> services;

    //panel shows the list of available services
    private GameObject serviceBar;
    private GameObject[] servicePanels;
    private GameObject[] selectedServicePanels;
    private int surplusManpower;

    //Click to finish 
    private TextMesh CombineButton;
    private bool whoahHoldIt;
    private bool consoleToggle;

    private consoleMode conMode;
    private bool cannibalTrigger;
    private List<string> modList;
    private LineRenderer LOS;
    private tk2dSprite losSprt;
    private GameObject losHolder;
    private bool hitAButton;
    private TextMesh firstLevelHelp;
    private int prenakedIndex;
    private bool pressCTRL;
    private bool MCBeard;
    private bool MCBodyHair;
    private bool MCBallsOut = true;
    private bool MCBoobsOut = true;
    private bool MCOpenShirt = true;
    private bool cameraFading;
    private bool AIThinking;
    private bool repairTabout;
    private bool startEventProcessing;
    private bool startEventFinished;
    private string oldItemName = string.Empty;
    private List<string> selectedServices = new List<string>();
    private tk2dUIItem dummy = new tk2dUIItem();
    private bool triggerStart = true;
    private float escapeTimer = 3f;
    private TextMesh escapeAlert = new TextMesh();
    private string consoleInput = string.Empty;
    
    //--------------------------------------------------------------------------------------
    //
    // FUNCTIONS
    //
    //--------------------------------------------------------------------------------------
    private void Awake()
    {
        // Set in Awake so cam is already assigned when Start and the other parts' Start-time code
        // use it.
        cam = Camera.main;
    }
    void Start() 
    {
        // The shared singletons are fetched first because most of the setup calls below draw
        // through sprite, PGUI and gaudio.
        sprite = Sprite.instance;
        PGUI = PixelGUI.instance;
		icons = Icons.instance;
        gaudio = GAudio.Instance;
        effects = Effects.instance;
        Paging.page.conversationWith = string.Empty;
        RangeIndicator = new GameObject();
        // Seeds Unity's generator with the current second of the minute, so only values from 0 to
        // 59 are ever used as the seed.
        UnityEngine.Random.seed = DateTime.Now.Second;        
        cam.transform.position = Vector3.zero;
        // The codex is deserialized from a fixed file relative to the data folder and cast
        // straight to a list of DungeonDescription.
        codex = (List<DungeonDescription>)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../Core/WDCodex.bbw");
        ready = true;
        oldReady = false;
        camMoving = false;
        suspend = false;
        priorityGuiSwitch = false;
		// The system cursor stays hidden because a sprite cursor parented to the camera is drawn
		// instead; Update hides it again every frame.
		Screen.showCursor = false;
        activeEffects = new List<GameObject>();
        mouseCursor = sprite.MakeAnimatedSprite("MouseCursor", cam.transform.position + new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.5f), "ArrowCursorL", 1f);
        mouseCursor.transform.parent = cam.transform;
        // The carry sprite is parented to the cursor, so it follows the pointer; Update also sets
        // its position explicitly each frame.
        mouseCarry = PGUI.MakeDDCarry(mouseCursor.transform.position + new Vector3(40f, 40f, -0.5f), "DDCarry");
        mouseCarry.transform.parent = mouseCursor.transform;
		ItemFloatingScript.thisItem = new item();
		try
		{
			// Any exception from setting the floating item sprite is swallowed, so Start continues
			// with the rest of the setup.
			ItemFloatingScript.thisSprite.SetSprite(224);
		}
		catch {}
        LoadConfig();
		LoadCustomSprites();
        CreateItemCatalogue();
        // actors is reset just before AddHeroes, so heroes fill the list first and SnapTo below
        // can treat actors[0] as the lead hero.
        actors = new List<actor>();
        LoadDialogueData();
        AddHeroes();
        InitializeView();
        // The editor's static level name is copied before LoadLevelData, which runs next and loads
        // whatever LevelToLoad names.
        LevelToLoad = MapEditor.LevelToLoad;
        LoadLevelData();
        Curfew();
        RollCall();
        // The mod list is built only while Paging.modsprites is still null.
        if (Paging.modsprites == null)
        {
            CreateModList();
        }
        CreateHudSprites();
        CreateMiniMap();
        // Needs at least one actor after heroes and level are loaded; the camera jumps to the
        // first actor's minimap marker.
        SnapTo(new Vector2(actors[0].mini.transform.position.x, actors[0].mini.transform.position.y));
        CreatePersistentEffects();

        // Every coroutine starts after the scene objects they update have been created above.
        StartCoroutine(AnimateSprites());
        StartCoroutine(UpdateMiniMap());
        // Started by name, the form Unity requires for StopCoroutine to stop it by that name.
        StartCoroutine("UpdateHud");
        StartCoroutine(UpdateLights());
        StartCoroutine(UpdateFloatingText());
        StartCoroutine(QuickPanel());
        StartCoroutine(MoveFrame());
        StartCoroutine(UpdateCombatQueue());
        StartCoroutine(RiskFrame());
        StartCoroutine(RiskHalo());
        StartCoroutine(CheckForLevelClear());
        StartCoroutine(UpdateHelpPage());
        StartCoroutine(BanterEngine());
        StartCoroutine(ChurnWater());
        // isStronghold is read here after LoadLevelData, so music choice and the Meander coroutine
        // depend on the loaded level.
        if (isStronghold)
        {
            gaudio.PlayMusic(4, 0.4f, 0f);
        }
        else
        {
            gaudio.PlayMusic(activeFile.music, 0.4f, 0f);
        }
        if (isStronghold)
        {
            StartCoroutine(Meander());
        }
        // A pending stage flag is consumed once here, clearing both stage and spawn on the shared
        // page.
        if (Paging.page.stage)
        {
            Paging.page.stage = false;
            Paging.page.spawn = false;
        }
		// The perks run only when the first actor has this exact name; the Insert hotkey in Update
		// checks the same name.
		if(actors[0].name == "Barrod")
		{
			BarrodPerks();
		}
        // Immediate events are processed in a coroutine; Update applies the start-of-level damage
        // only after startEventProcessing is set and no event is running.
        StartCoroutine(ProcessImmediateEvents());
        StartCoroutine(CameraTransition(true));
        // This replaces the TextMesh from the field initialiser; it sits half a screen away from
        // the camera's position and is parented to the camera so it pans with it.
        escapeAlert = PGUI.MakeLabel("escapealert", cam.transform.position-screenhalf + new Vector3(0f, 0f, 1f), string.Empty, 3, 400, false, TextAnchor.UpperLeft);
        escapeAlert.transform.parent = cam.transform;
    }
    void Update() 
    {
        // Runs at most once per scene: startEventFinished is set at the end whether or not the tag
        // is present.
        if (startEventProcessing && !startEventFinished && !eventing)
        {
            if (Paging.page.playedHeroes.Contains("GrowingAStone".ToLower()))
            {
                // Damage is a fraction of max HP, clamped so the hero always takes at least 1 and
                // is never taken to 0. For example, HPMax 40 with stoneGrowth 0.5 gives 20, growth
                // 0 gives 0 and is raised to 1, and growth 1 gives 40 and is cut to 39.
                int damage = (int)((float)actors[0].HPMax * Paging.page.stoneGrowth);
                damage = Mathf.Clamp(damage, 1, actors[0].HPMax-1);
                Debug.Log("Damage is " + actors[0].HPMax.ToString() + " times " + Paging.page.stoneGrowth.ToString("0.00") + " resulting in a total of " + damage.ToString());
                ApplyDamage(0, damage, 0, false, 0f, false, false);
                DoEventMessage(string.Empty, "You are in a great deal of pain.");
            }
            startEventFinished = true;
        }
        // OnGUI sets repairTabout on every GUI pass while paused. Here it plays the sound only if
        // an ongoing effect with index 84 exists and nothing is already playing, then clears the
        // flag.
        if (repairTabout)
        {
            bool foo = false;
            foreach (persistentEffect p in ongoingEffects)
            {
                if (p.index == 84)
                {
                    foo = true;
                    break;
                }
            }
            bool bar = gaudio.SoundIsPlaying();
            if (foo && !bar)
            {
                gaudio.PlaySFX(52, 0.5f, 0.8f, 0f, 0f, 1);
            }
            repairTabout = false;
        }
        // Each Ctrl press flips pressCTRL, so it records a toggle and not whether the key is held.
        if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl))
        {
            pressCTRL = !pressCTRL;
        }
        if(Input.GetKeyDown(KeyCode.P))
        {
            if (!Directory.Exists(Application.dataPath + "/../Screenshots")) {
                Directory.CreateDirectory(Application.dataPath + "/../Screenshots");
            }
            // The file name uses the lead actor's name and Paging.page.time, the running total
            // that the last line of Update adds to each frame.
            Application.CaptureScreenshot(Application.dataPath + "/../Screenshots/" + actors[0].name + "_" + Paging.page.time + ".png");
        }
        // Feedback is shown on key release, one frame or more after the capture was requested on
        // key down.
        if (Input.GetKeyUp(KeyCode.P))
        {
            AddFloatingText("Screenshot Saved", actors[whoseTurn].position, Color.white, 2, 1f, -30, false);
        }
        // Holding Escape drains the timer at 1.5 times real time, so 3 units last 2 seconds. After
        // 1 second held the timer is 1.5 and the label shows 2.
        if (Input.GetKey(KeyCode.Escape))
        {
            escapeTimer -= Time.deltaTime*1.5f;
            escapeAlert.text = "Quit to Title in " + Mathf.CeilToInt(escapeTimer).ToString();
        }
        else if (escapeTimer < 3f)
        {
            escapeTimer = 3f;
            escapeAlert.text = string.Empty;
        }
        if (escapeTimer <= 0f)
            Application.LoadLevel("TitlePage");
        Screen.showCursor = false;
        // The pointer is converted to coordinates centred on the screen with y negated, local to
        // the camera. On 1280x720, a pointer at (0, 0) gives local (-640, 360).
        mouseCursor.transform.localPosition = new Vector3(Input.mousePosition.x - (float)(Screen.width/2), (Input.mousePosition.y*-1) + (float)(Screen.height/2), 0.5f);
        mouseCarry.transform.position = mouseCursor.transform.position + new Vector3(24.5f, 24.5f, -0.1f);
        // The base toggle opens only in a stronghold, and only when inventory management, priority
        // GUI windows and the skills panel are all closed.
        if(Input.GetKeyDown(KeyCode.C) && isStronghold && !inventoryManage && priorityGui.Count == 0 && !showSkills)
        {
            ButtonHandler_ToggleBase(dummy);
        }
		if(Input.GetKeyDown(KeyCode.Insert) && actors[0].name == "Barrod"){
			StartCoroutine(PacifyAllActors());
		}
        // Range and movement are processed only while the game is ready and the camera is not
        // moving.
        if (ready && !camMoving)
        {
            // Range is recomputed when the turn passes to another actor or when ready has just
            // become true, not on every frame.
            if (whoseTurn != previousTurn || !oldReady)
            {
                DetermineRange(actors[whoseTurn].position, actors[whoseTurn].useMove);
            }
            previousTurn = whoseTurn;
            // Open priority GUI windows block movement and stronghold input.
            if (priorityGui.Count == 0)
            {
                UpdateForMovement();
                if (isStronghold)
                {
                    UpdateForStronghold();
                }
            }
            oldReady = ready;
            }
        UpdateOcclusion();

        // Records the current actor's cell each frame.
        oldPosition = actors[whoseTurn].position;
        // Party following runs only in real-time, non-stronghold play with follow on, no event
        // running, and the back panel's z above zero.
        if (!turnBase && follow && !isStronghold && !eventing && backPanel.transform.position.z > 0f)
        {
            PartyFollow();
        }
        // A new coroutine starts on every frame its flag is true, so the flag has to be cleared
        // before the next Update to get a single run.
        if (triggerChallengeEnd)
        {
            StartCoroutine(EndChallenge());
        }
        if (triggerHealingEnd)
        {
            StartCoroutine(EndHealing());
        }

        if (triggerCameraShake)
        {
            StartCoroutine(CameraShake(10, 0.3f));
        }
        CheckSkillsPanel();

        //----------------------------------------
        // Update Camera Panning
        cam.transform.position = trueCameraPosition + cameraPositionOffset;

        // Colour arrays edited anywhere during the frame are applied to the three meshes here.
        floorMF.mesh.colors32 = floorCols;
        wallMF.mesh.colors32 = wallCols;
        propMF.mesh.colors32 = propCols;
        Paging.page.time += Time.deltaTime;
    }
    private void OnGUI() 
    {
        GUI.skin = MenuSkin;
        string holder = string.Empty;
        if (consoleToggle)
        {   
            GUI.Label(new Rect(screenhalf.x - 200/2, screenhalf.y - 40/2, 200, 40), "Debug Command");
            Event e = Event.current;
            // A command runs on Return or on the Submit button; the input is echoed as floating
            // text, stripped of newlines and lowercased, and its first space-separated word picks
            // the command.
            if (e.keyCode == KeyCode.Return || GUI.Button(new Rect(screenhalf.x + 100, screenhalf.y, 80, 40), "Submit"))
            {
               AddFloatingText(">\n" + consoleInput.ToLower() + "\n<", actors[whoseTurn].position, Color.white, 1, 10f, 0, false);
                consoleInput = consoleInput.Replace("\n", string.Empty);
                string line = consoleInput.ToLower();
                string first = line.Split(' ')[0];
                switch (first)
                {
                    // Each argument is taken with Substring after the command word plus one space,
                    // 10 characters for "spawnitem ". A command typed with no argument makes
                    // Substring throw ArgumentOutOfRangeException.
                    case "spawnitem":
                        conMode = consoleMode.None;
                        DropItem(GetItem(line.Substring(10, line.Length - 10)), actors[whoseTurn].position);
                        break;
                    case "forgetmap":
                        conMode = consoleMode.None;
                        ForgetMap(line.Substring(10, line.Length - 10));
                        break;
                    case "settag":
                        conMode = consoleMode.None;
                        // Adds the lowercased argument as a tag, 7 characters in for "settag ".
                        Paging.page.playedHeroes.Add(line.Substring(7, line.Length - 7));
                        break;
                    case "removetag":
                        conMode = consoleMode.None;
                        string foo = line.Substring(10, line.Length - 10);
                        // Walks backwards so RemoveAt does not skip entries, removing every tag
                        // that matches regardless of case.
                        for (int i = Paging.page.playedHeroes.Count - 1; i >= 0; i--)
                        {
                            if (Paging.page.playedHeroes[i].ToLower() == foo.ToLower()) Paging.page.playedHeroes.RemoveAt(i);
                        }
                        break;
                    case "maturestone":
                        conMode = consoleMode.None;
                        Paging.page.stoneGrowth = 1f;
                        break;
                    case "addexp":
                        conMode = consoleMode.None;
                        // For "addexp 250", Substring(7, 3) gives "250" and XPBonus grows by 250.
                        // Text that is not a number makes float.Parse throw a FormatException.
                        float foo2 = float.Parse(line.Substring(7, line.Length - 7));
                        XPBonus += foo2;
                        break; 
                    // These commands only switch the overlay mode; the drawing happens in the
                    // unpaused branch below.
                    case "showplayed":
                        conMode = consoleMode.ShowPlayed;
                        break;
                    case "showinfo":
                        conMode = consoleMode.ShowInfo;
                        break;
                    case "showwounded":
                        conMode = consoleMode.ShowWounded;
                        break;
                    case "showlos":
                        conMode = consoleMode.ShowLOS;
                        break;
                    default:
                        // Any unrecognised word turns the overlay off and destroys losHolder.
                        conMode = consoleMode.None;
                        Destroy(losHolder.gameObject);
                        break;                        
                }
                // After any command the input clears and the console closes.
                consoleInput = string.Empty;
                consoleToggle = false;
            }
        }
        if(consoleToggle)
        {
            GUI.SetNextControlName("INPTXT");
            // On every GUI pass the text field is filtered down to letters, digits, spaces,
            // apostrophes and periods.
            consoleInput = System.Text.RegularExpressions.Regex.Replace((GUI.TextField(new Rect(screenhalf.x - 200/2, screenhalf.y, 200, 40), consoleInput)), @"[^a-zA-Z' 0-9.]", string.Empty);
            // Focus is forced back onto the field, so keystrokes always go to the console while it
            // is open.
            if (GUI.GetNameOfFocusedControl() != "INPTXT")
            {
                GUI.FocusControl("INPTXT");
            }
        }
        if (paused)
        {
            GUI.Label(new Rect(screenhalf.x, screenhalf.y, 300, 40), "GAME PAUSED");
            // This sets repairTabout on every GUI pass while paused, and Update consumes the flag
            // on the next frame.
            repairTabout = true;
        }
        else
        {
            holder = string.Empty;
           switch (conMode)
            {
                case consoleMode.ShowPlayed:
                    holder = "Played Heroes and Events\n\n";
                    
                    foreach(string s in Paging.page.playedHeroes)
                    {
                        holder += s + "         ";
                    }
                    break;
                case consoleMode.ShowWounded:
                    holder = "Wounded party members\n\n";
                    foreach(SavedHero x in Paging.page.heroes)
                    {
                        if (x.incapacitated)
                        {
                            holder += x.name + " has been wounded for " + x.timesHealed + " stages\n";
                        }
                    }
                    break;
                case consoleMode.ShowInfo:
                    // The info overlay describes the map cell under the mouse, mapC, with its
                    // floor and solid indices.
                    holder = "Current Map : " + LevelToLoad + "\n" + "\n" + "Mouse Coordinates : " + mapC.x + "," + mapC.y + "\n";
                    holder += "\n" + "Floor Index : " + activeFile.floorData[mapC.x, mapC.y] + "\n";
                    holder += "\n" + "Solid Index : " + activeFile.solidData[mapC.x, mapC.y] + "\n";
                    // Solid values above 300 are shown as prop indices counted from 301, so 305 is
                    // shown as prop 4.
                    if (activeFile.solidData[mapC.x, mapC.y] > 300)
                    holder += "Prop Index : " + (activeFile.solidData[mapC.x, mapC.y] - 301).ToString() + "\n";
                    // Only the first event and the first actor found on the cell are listed,
                    // because each loop breaks after its first match.
                    foreach(EventData ed in activeFile.eventsList)
                    {
                        if (ed.position.x == mapC.x && ed.position.y == mapC.y)
                        {
                            holder += "\n" + "Event Name : " + ed.name;
                            holder += "\n" + "  Light Radius : " + ed.lightRange;
                            holder += "\n" + "  Light Color : " + ed.lightR + "," + ed.lightG + "," + ed.lightB;
                            holder += "\n" + "  Enabled : " + ed.enabled;
                            holder += "\n" + "  On : " + ed.on;
                            holder += "\n" + "  Walkable : " + ed.walkable;
                            holder += "\n" + "  Steptrigger : " + ed.stepOn;
                            holder += "\n" + "  Must Touch : " + ed.mustTouch;
                            holder += "\n" + "  Invisible : " + ed.invisible;
                            holder += "\n" + "  Value : " + ed.val;
                            holder += "\n";
                            break;
                        }
                    }
                    foreach(actor a in actors)
                    {
                        if (a.position.x == mapC.x && a.position.y == mapC.y)
                        {
                            holder += "\n" + "Actor Name : " + a.name;
                            holder += "\n" + "\t Index : " + actors.IndexOf(a);
                            holder += "\n" + "  Crime : " + a.crime;
                            holder += "\n" + "  Behavior : " + a.behavior;
                            holder += "\n" + "  Dialogue : " + DialogueList[a.dialogueIndex].name;
                            break;
                        }
                    }
                    break;
                case consoleMode.ShowLOS:
                    // Shows the result of ClearPathBetween from the current actor's cell to the
                    // cell under the mouse.
                    GUI.Label(new Rect(100, 100, 100, 100), ClearPathBetween(actors[whoseTurn].position, mapC, false).ToString());
                    break;
                default:
                    break;
            }
            // The overlay panel starts at the horizontal centre and 50 pixels from the top, and is
            // half the screen wide.
            if (conMode != consoleMode.None)
                GUI.Label(new Rect(screenhalf.x, 50f, screenhalf.x, (float)Screen.height-100), holder);
        }
        
    }
}
