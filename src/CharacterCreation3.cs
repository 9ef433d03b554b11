/*
 * Runs the whole character-creation scene as one long coroutine script. SetupScene leads the
 * player through an intro, an appearance editor, naming, a crime and plea, a rescuer reveal, a
 * stat-allocation panel and a personality choice, then saves the result and loads the map scene.
 * Each stage that takes a choice builds a fresh CCPanel off-screen to the right, slides it in,
 * sets ready so the tk2d button handlers accept clicks, and waits until a handler sets nextStep;
 * the handlers only write the shared CC* fields and refresh the view through
 * UpdateCharacterCreation or UpdateLevelUpPanel. Appearance and stats are packed into 180 bytes by
 * EncodeToBytes and hidden in the two outer pixel columns of a 64×64 PNG by EncodeToTexture;
 * DecodePng and DisseminateData read them back when an earlier roster image is loaded as an
 * outfit. Update and OnGUI run alongside to move the cursor, take screenshots, count down the
 * Escape-to-title timer and feed the hidden name text field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

public class CharacterCreation3 : MonoBehaviour
{
    /// <summary>
    /// Shared singletons cached in Start. Sprite and label creation, sounds and music all go
    /// through them, so Start has to assign them before the SetupScene and UpdatePhaser coroutines
    /// touch them, which is why those coroutines are started at the end of Start.
    /// </summary>
    public static Sprite sprite;
    public static PixelGUI PGUI;
    public static GAudio gaudio;
    /// <summary>
    /// Half the screen size, read once when the component is created. It converts mouse positions
    /// into camera space, and its x is the resting x of every CCPanel: panels are built at
    /// Screen.width + screenhalf.x, one full screen to the right, and slide to screenhalf.x.
    /// </summary>
    private Vector3 screenhalf = new Vector3(Screen.width / 2, Screen.height / 2, 0);
    public Camera cam;
    /// <summary>
    /// Source of the 80-colour clothing palette. SetupPalettes keeps its distinct pixel colours in
    /// first-seen order and indexes up to entry 79, so the texture must contain at least 80
    /// different colours.
    /// </summary>
    public Texture2D clothingSwatch;
    public Texture2D swatchGrid;
    public Texture2D pip;
    /// <summary>
    /// Body sheet sampled by EncodeToTexture in 40×64 cells, 51 cells per row, with rows counted
    /// down from the top of the texture.
    /// </summary>
    public Texture2D base01;
    /// <summary>
    /// Clothing sheet sampled like base01 but with 48 cells per row; the cell for a piece is CCBody
    /// + piece * 24, one block of 24 body variants per piece.
    /// </summary>
    public Texture2D outfitOverlay;
    /// <summary>
    /// Candidate backgrounds for the saved portrait. EncodeToTexture copies the pixels of one
    /// picked at random into a 64×64 texture with SetPixels, so each entry has to be exactly 64×64.
    /// </summary>
    public List<Texture2D> backdrop;
    public Texture2D backdropOverlay;
    private Texture2D[] skintones;
    private Texture2D[] orctones;
    private Texture2D[] skinhues;
    private Texture2D[] outfitPips;
    private tk2dSprite cursor;
    /// <summary>
    /// Materials for the three full-screen quads built in SetupScene: background at z 100, overlay
    /// at z 90 and blackout at z 1. Only boMat's colour is animated, to fade the scene in at the
    /// start and to black at the end.
    /// </summary>
    public Material bgMat;
    public Material olMat;
    public Material boMat;
    /// <summary>
    /// True while a ScrollText coroutine is still typing. SetupScene polls it after each
    /// StartCoroutine(ScrollText(...)) so it only waits for Return or a click once the text is
    /// complete.
    /// </summary>
    private bool textScrolling;
    /// <summary>
    /// Set by Update on any Return press or left click. ScrollText clears it when it starts and
    /// checks it after every character, so a press during typing finishes the text at once.
    /// </summary>
    private bool breakout;
    private tk2dSprite actorBase;
    private tk2dSprite spotLight;
    /// <summary>
    /// Input gate for the button handlers: while it is false their actions are skipped
    /// (ReturnSelfMannequin still resets the animation timers). SetupScene clears it before each
    /// slide and sets it once a panel is in place; StatCascade clears it for its 0.6-second effect
    /// so further stat clicks wait.
    /// </summary>
    private bool ready;
    /// <summary>
    /// Music track passed to gaudio.PlayMusic when SetupScene begins; later stages switch tracks
    /// with literal indices.
    /// </summary>
    private int musicIndex = 5;
    public enum crime
    {
        Murder,
        Thievery,
        Heresy,
        Apostasy,
        Extortion,
        Miscegenation,
        Conspiracy,
        Treason,
        Indecency,
        Fraud,
        Rape,
        Blackmail,
        Abduction,
        Arson,
        Banditry,
        Assault,
        Rioting,
        Blasphemy,
        Malediction,
        Buggery,
        Desertion,
        Forgery,
        Racketeering,
        Quackery,
        Slavery,
        Desecration,
        Necromancy,
        Vandalism,
        Cannibalism,
        Profiteering,
        Length
    }
    /// <summary>
    /// Agent nouns in the same order as crime, so (criminal)CCCrime names the person who commits
    /// crime CCCrime; it adds Innocent at 30 before its own Length.
    /// </summary>
    public enum criminal
    {
        Murderer,
        Thief,
        Heretic,
        Apostate,
        Extortionist,
        Miscegenator,
        Conspirator,
        Traitor,
        Indecent,
        Fraudster,
        Rapist,
        Blackmailer,
        Abductor,
        Arsonist,
        Bandit,
        Assaulter,
        Rioter,
        Blasphemer,
        Maledicus,
        Buggerer,
        Deserter,
        Forger,
        Racketeer,
        Quack,
        Slaver,
        Desecrator,
        Necromancer,
        Vandal,
        Cannibal,
        Profiteer,
        Innocent,
        Length
    }
    /// <summary>
    /// Marker moved onto the last clicked palette swatch, placed one unit lower in z than that
    /// swatch.
    /// </summary>
    private tk2dSprite paletteCursor;
    /// <summary>
    /// True while the saved-roster list is shown. The likeness loop in SetupScene watches for
    /// changes and slides CCPanel up by 720 units or back, and AnimateSprites stops moving the
    /// actor while it is set.
    /// </summary>
    private bool showFileList;
    /// <summary>
    /// Full paths of the .png files in the Roster folder after SetupScene filters them; entry i is
    /// the file behind CharacterListLabels[i].
    /// </summary>
    private string[] existingCharacterList;
    private TextMesh[] CharacterListLabels;
    /// <summary>
    /// Handshake between handlers and SetupScene: a handler sets it when the player commits a
    /// choice, and SetupScene resets it after leaving the wait loop for that stage.
    /// </summary>
    private bool nextStep;
    /// <summary>
    /// True only during the naming stage. It turns on the hidden text field in OnGUI, and F1
    /// screenshots are ignored while it is set.
    /// </summary>
    private bool inputName;
    private TextMesh inputTextField;
    /// <summary>
    /// Result of the last name check. SetupScene shows the rejection text when it is set and then
    /// clears it; handlers only advance when it is false.
    /// </summary>
    private bool badname;
    private TextMesh[] crimeList;
    private int CCCrime;
    /// <summary>
    /// Two labels reused for two questions, the court plea and later the guilt question; index 0 is
    /// the admitting answer in both, which the handlers turn into true.
    /// </summary>
    private TextMesh[] Plea;
    /// <summary>
    /// True when the player pleaded guilty in court. With CCGuilt it picks the rescuer, the
    /// alignment and whether the saved crime is prefixed "Alleged".
    /// </summary>
    private bool CCPlea;
    /// <summary>
    /// True when the player later admits the crime to the voice at the cell door.
    /// </summary>
    private bool CCGuilt;
    /// <summary>
    /// Slots of the aptitude panel, filled by SetupScene: 0 level label, 1 alignment sprite, 2
    /// personal skill, 8–10 HP, Move and Carry, 13 unspent points, 14 refund, 15–20 the six base
    /// stats, then for skill i a block at 21+10i (label, "Next Skill", gauge cover, six pips,
    /// feedback), 120–128 the click areas and 130 the readout. The array therefore needs at least
    /// 131 entries.
    /// </summary>
    public GameObject[] LevelUpGameObject;
    /// <summary>
    /// Panel-relative positions for the fixed slots (0, 1, 8–10, 13–20); entries 18 and 15 also
    /// give the x and y of the first cell of the 3×3 skill grid.
    /// </summary>
    public Vector3[] LevelUpCoordinates;
    /// <summary>
    /// Prefabs instantiated for the aptitude panel effects: the hover highlight, the flash strips
    /// drawn by StatCascade and the spark shown when a skill pip lights up.
    /// </summary>
    public GameObject panelHighlight;
    public GameObject panelFlashH;
    public GameObject panelFlashV;
    public GameObject smallSpark;
    /// <summary>
    /// Where the hover highlight is first instantiated; UpdatePanelHitTest moves it afterwards.
    /// </summary>
    private Vector3 highlightDefaultPosition;
    private ParticleSystem highlight;

    /// <summary>
    /// Snapshot of the six stats and the unspent points, taken once the aptitude panel has slid in;
    /// RefundPoints restores all seven together.
    /// </summary>
    private int BUForce, BUGuile, BUMagic, BUAttack, BUDefense, BUUtility, BUPoints;

    /// <summary>
    /// Index of the chosen personality, 0–11, matching personalityType and the two closing-line
    /// arrays in SetupScene; saved in byte 16.
    /// </summary>
    private int CCDialogue;
    private GameObject[] PersonalityResponse;
    private bool tryagain;

    // character creation vars
    private string CCName = "Defendant";
    /// <summary>
    /// Body variant 0–23: 0–5 come from the Man buttons, 6–11 from the Wom buttons and 12–23 from
    /// the Orc buttons, which is why many checks test CCBody &lt; 12.
    /// </summary>
    private int CCBody;
    /// <summary>
    /// Skin row 0–3, used as CCSkin * 51 in sprite indices and packed with CCHue into byte 15.
    /// </summary>
    private int CCSkin;
    /// <summary>
    /// Tint choice 0–3 applied to actorBase in UpdateCharacterCreation.
    /// </summary>
    private int CCHue;
    /// <summary>
    /// The six stats start at 1 and each spent point raises one trait (Force, Guile, Magic) and one
    /// approach (Attack, Defense, Utility); a skill value is a trait times an approach, so all nine
    /// skills start at 1.
    /// </summary>
    private int CCForce = 1;
    private int CCGuile = 1;
    private int CCMagic = 1;
    private int CCAttack = 1;
    private int CCDefense = 1;
    private int CCUtility = 1;
    /// <summary>
    /// Half-unit offset added to positions of instantiated effect prefabs.
    /// </summary>
    private Vector3 halfpixel = new Vector3(0.5f, 0.5f, 0);
    /// <summary>
    /// Points still to spend; each stat click costs one and ProceedAptitude only advances at zero.
    /// </summary>
    private int CCPoints = 10;
    /// <summary>
    /// Kept as a float but cast to int wherever it is shown or added to HP.
    /// </summary>
    private float CCLevel = 1;
    /// <summary>
    /// Idle animation 1–9; the animation buttons are numbered 0–8 and store one more than their
    /// number.
    /// </summary>
    private int CCAnim = 1;
    /// <summary>
    /// Recomputed by UpdateLevelUpPanel from skill thresholds; saved in bytes 19 and 18 by
    /// EncodeToBytes.
    /// </summary>
    private int CCMove = 6;
    private int CCCarry = 2;
    /// <summary>
    /// Name of the companion chosen by DecideRescuer; it picks the rescue text, the rescuer sprite,
    /// the ally advice and the second hero saved.
    /// </summary>
    private string CCRescuer = string.Empty;
    /// <summary>
    /// Phase accumulators for the slow, middle and fast waves in AnimateSprites.
    /// </summary>
    private float[] timer = new float[3];
    /// <summary>
    /// Seconds-like countdown while Escape is held; it drains at 1.5 per second, so holding for
    /// about two seconds returns to the title.
    /// </summary>
    private float escapeTimer = 3;
    private TextMesh escapeAlert = new TextMesh();
    private TextMesh allySummary = new TextMesh();
    /// <summary>
    /// Button labels of the personality step; entry i pairs with closing line i in SetupScene, so
    /// both must keep the same order and count of 12.
    /// </summary>
    private string[] personalityType = { "Adventurous", "Angry", "Arrogant", "Heroic", "Insane", "Lewd", "Miserable", "Pathetic", "Revelrous", "Terse", "Timid", "Violent" };

    // outfit shit
    private string[] outfitNames = new string[]{
		"Short Hair","Long Hair", "Beard / Tail","Body / Bun","Circlet","Bandana","Hood","Cape","Cowl","Collar","Scarf","Strap Left","Strap Right","Chest Buckle","Slim Tank","Tank","Half Cuirass","Vest","Jacket","Gi","Trench","Breastplate","Gutplate","Tabard Top","Tabard Bottom","Cup","Brief","Loincloth","Mawashi","Short Shorts","Tights","Chaps","Kilt","Sarong","Dress","Hakama","Robe Backing","Robe Front","Sash","Belt","Waist Buckle","Knees","Legwarmer","Ankles","Anklesocks","Sandals","Shoulder Left","Shoulder Right","Bicep Left","Bicep Right","Elbow Left","Elbow Right","Forearm Left","Forearm Right","Wrist Left","Wrist Right","Knuckleglove Left","Knuckleglove Right","Glove Left","Glove Right","Halfsleeve Left","Halfsleeve Right","Sleeve Left","Sleeve Right"};
    /// <summary>
    /// Slur used by the voice at the cell door, indexed by CCCrime, so it must keep the 30 entries
    /// in crime order; index 5 is replaced in SetupScene depending on body.
    /// </summary>
    private string[] jargon = {"killer","pinch","heathen",    "apostate","strongarm","orcfucker","schemer","traitor","streak","swindler","rapist",   "squeeze","kidnapper","firestarter","highwayman","thug",  "punk","heathen","maledicus",    "muckfucker","coward","penman","numbers","doc","boss","gravedigger","bonemage","punk","munchy","boss"};
    /// <summary>
    /// Fixed-size widget arrays filled by SetupScene; the sizes match the loops there (24 body
    /// buttons, 4 skin, 4 hue, 9 animation).
    /// </summary>
    private TextMesh[] bodyButtonList = new TextMesh[24];
    private tk2dSprite[] skinButtonList = new tk2dSprite[4];
    private tk2dSprite[] hueButtonList = new tk2dSprite[4];
    private TextMesh[] animButtonList = new TextMesh[9];
    /// <summary>
    /// 40 rows of the worn-piece list. The list is centred, so piece k sits in row 20 - count / 2 +
    /// k, and the handlers map a clicked row back with row + count / 2 - 20.
    /// </summary>
    private tk2dSprite[] listSwatches = new tk2dSprite[40];
    private TextMesh[] listLabels = new TextMesh[40];
    private tk2dSprite[] listUp = new tk2dSprite[40];
    private tk2dSprite[] listDown = new tk2dSprite[40];
    private tk2dSprite[] listDelete = new tk2dSprite[40];
    /// <summary>
    /// 80 palette buttons; button i picks colorDefinitions[i].
    /// </summary>
    private tk2dSprite[] paletteSwatches = new tk2dSprite[80];
    private Color[] colorDefinitions = new Color[80];
    private Color currentColor = Color.white;
    /// <summary>
    /// 64 clickable mannequins and 64 catalogue images. catalogue[i] shows piece i and is placed
    /// over mannequins[63 - i], so the mannequin at array position p adds piece 63 - p.
    /// </summary>
    private tk2dSprite[] mannequins = new tk2dSprite[64];
    private tk2dSprite[] catalogue = new tk2dSprite[64];
    /// <summary>
    /// Grey pulse subtracted from the mannequin tint by UpdatePhaser.
    /// </summary>
    private Color phaseColor = new Color(0.1f, 0.1f, 0.1f, 1f);
    /// <summary>
    /// Parallel lists of worn piece numbers and their colours, at most 40 long; index 0 is drawn on
    /// top and is where new pieces are inserted. Every add, remove or swap has to change both lists
    /// the same way.
    /// </summary>
    private List<int> outfitPieces = new List<int>();
    private List<Color> outfitColors = new List<Color>();
    /// <summary>
    /// Live sprites stacked on actorBase for the worn pieces; UpdateCharacterCreation destroys and
    /// rebuilds them on every refresh.
    /// </summary>
    private List<tk2dSprite> outfitStack = new List<tk2dSprite>();
    /// <summary>
    /// Unity entry point. The order matters: the singletons and cursor come first, then a fresh
    /// Progress record, the bad-name list and the palette, and only then the two coroutines that
    /// use them.
    /// </summary>
    private void Start()
    {
        sprite = Sprite.instance;
        PGUI = PixelGUI.instance;
        gaudio = GAudio.Instance;
        Screen.showCursor = false;
        cursor = sprite.MakeAnimatedSprite("cursor", cam.transform.position - screenhalf + Input.mousePosition, "ArrowCursorL");
        // Fresh progress record that SaveCreatedCharacter later fills with the party and heroes.
        Paging.page = new Progress();
        // Rewrites the bad-name file now, before any name can be checked against it.
        CompileBadNames();
        SetupPalettes();
        // Started before SetupScene has built the mannequins, which is why UpdatePhaser checks
        // mannequins[0] for null.
        StartCoroutine(UpdatePhaser());
        StartCoroutine(SetupScene());
        escapeAlert = PGUI.MakeLabel("escapealert", cam.transform.position - screenhalf + new Vector3(0, 0, 1), string.Empty, 3, 400);
        escapeAlert.transform.parent = cam.transform;
    }
    /// <summary>
    /// Per-frame work that runs in every stage: screenshots, the Escape countdown, the custom
    /// cursor, the skip flag for scrolling text and the play-time counter.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F1) && !inputName)
        {
            if (!Directory.Exists(Application.dataPath + "/../Screenshots"))
            {
                Directory.CreateDirectory(Application.dataPath + "/../Screenshots");
            }
            // Counts the files already in the Screenshots folder to number the next one; with
            // three files present the next capture is Creation_3.png.
            int screenshot = Directory.GetFiles(Application.dataPath + "/../Screenshots").Length;
            Application.CaptureScreenshot(Application.dataPath + "/../Screenshots/Creation_" + screenshot + ".png");
        }
        // While Escape is held the timer drains and the label shows its ceiling; after one second
        // it holds 1.5 and reads "Quit to Title in 2". Releasing resets it to 3 and clears the
        // label.
        if (Input.GetKey(KeyCode.Escape))
        {
            escapeTimer -= Time.deltaTime * 1.5f;
            escapeAlert.text = "Quit to Title in " + Mathf.CeilToInt(escapeTimer).ToString();
        }
        else if (escapeTimer < 3)
        {
            escapeTimer = 3;
            escapeAlert.text = string.Empty;
        }
        if (escapeTimer <= 0)
        {
            Application.LoadLevel("TitlePage");
        }
        Screen.showCursor = false;
        // Input.mousePosition counts y up from the bottom of the screen, so y is mirrored against
        // Screen.height before being offset into camera space.
        Vector3 mouseloc = cam.transform.position - screenhalf + new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0.5f);
        cursor.transform.position = mouseloc;
        // Raised on any Return or click, not only during typing; ScrollText clears it when it
        // starts, so a stale press does not skip the next text.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetMouseButtonDown(0))
        {
            breakout = true;
        }
        // Adds play time to the progress record created in Start.
        Paging.page.time += Time.deltaTime;
    }

    /// <summary>
    /// Personality buttons are kept in PersonalityResponse in personalityType order, so the clicked
    /// object's index is the personality.
    /// </summary>
    public void ButtonHandler_Personality(tk2dUIItem u)
    {
        if (ready)
        {
            CCDialogue = Array.IndexOf(PersonalityResponse, u.gameObject);
            nextStep = true;
            gaudio.PlaySFX(4);
        }
    }

    public void ButtonHandler_ClickStat(tk2dUIItem u)
    {
        if (ready && CCPoints > 0)
        {
            // Click areas live at LevelUpGameObject[120..128], so subtracting 120 gives skill 0–8,
            // laid out as trait row (index / 3) and approach column (index % 3). The point is
            // deducted here and StatCascade raises the two stats.
            int index = Array.IndexOf(LevelUpGameObject, u.gameObject) - 120;
            CCPoints--;
            StartCoroutine(StatCascade(index));
        }
    }
    /// <summary>
    /// Advancing from the aptitude panel is only allowed once every point is spent.
    /// </summary>
    public void ButtonHandler_ProceedAptitude(tk2dUIItem u)
    {
        if (ready && CCPoints == 0)
        {
            nextStep = true;
            gaudio.PlaySFX(4);
        }
    }
    /// <summary>
    /// Only acts after at least one point was spent since the snapshot, and restores all six stats
    /// and the points together before redrawing.
    /// </summary>
    public void ButtonHandler_RefundPoints(tk2dUIItem u)
    {
        if (ready && CCPoints < BUPoints)
        {
            CCPoints = BUPoints;
            CCAttack = BUAttack;
            CCDefense = BUDefense;
            CCUtility = BUUtility;
            CCForce = BUForce;
            CCGuile = BUGuile;
            CCMagic = BUMagic;
            UpdateLevelUpPanel();
            gaudio.PlaySFX(6);
        }
    }
    /// <summary>
    /// Index 0 of Plea is the "It is true" answer, so choosing it sets CCGuilt.
    /// </summary>
    public void ButtonHandler_Guilt(tk2dUIItem u)
    {
        if (ready)
        {
            int index = Array.IndexOf(Plea, u.gameObject.GetComponent<TextMesh>());
            if (index == 0) CCGuilt = true;
            else CCGuilt = false;
            nextStep = true;
            gaudio.PlaySFX(4);
        }
    }
    /// <summary>
    /// Same two-label pattern for the court plea: index 0 pleads guilty and sets CCPlea.
    /// </summary>
    public void ButtonHandler_Plea(tk2dUIItem u)
    {
        if (ready)
        {
            int index = Array.IndexOf(Plea, u.gameObject.GetComponent<TextMesh>());
            if (index == 0) CCPlea = true;
            else CCPlea = false;
            nextStep = true;
            gaudio.PlaySFX(4);
        }
    }
    /// <summary>
    /// Button path for ending the name step; a rejected name sets badname, which SetupScene reacts
    /// to, and leaves nextStep unset.
    /// </summary>
    public void ButtonHandler_FinishedNaming(tk2dUIItem u)
    {
        if (ready)
        {
            badname = CheckForBadName(CCName);
            if (!badname)
            {
                nextStep = true;
                gaudio.PlaySFX(4);
            }
        }
    }
    public void ButtonHandler_IdentifyCrime(tk2dUIItem u)
    {
        if (ready)
        {
            CCCrime = Array.IndexOf(crimeList, u.gameObject.GetComponent<TextMesh>());
            nextStep = true;
            gaudio.PlaySFX(4);
        }
    }
    /// <summary>
    /// Fresh empty lists drop every worn piece at once; the refresh then re-enables all mannequins.
    /// </summary>
    public void ButtonHandler_ClearOutfit(tk2dUIItem u)
    {
        if (ready)
        {
            outfitPieces = new List<int>();
            outfitColors = new List<Color>();
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    /// <summary>
    /// Sets the flag only; SetupScene's likeness loop sees the change and slides the panel to the
    /// file list.
    /// </summary>
    public void ButtonHandler_LoadOutfit(tk2dUIItem u)
    {
        if (ready)
        {
            showFileList = true;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_LoadOutfitCancel(tk2dUIItem u)
    {
        if (ready)
        {
            showFileList = false;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    /// <summary>
    /// Decodes the clicked roster image and replaces the current body, skin, hue, animation and
    /// outfit with its contents; stats and crime are not touched.
    /// </summary>
    public void ButtonHandler_LoadThisOutfit(tk2dUIItem u)
    {
        if (ready)
        {
            int index = Array.IndexOf(CharacterListLabels, u.gameObject.GetComponent<TextMesh>());
            byte[] x = DecodePng(existingCharacterList[index]);
            DisseminateData(x);
            showFileList = false;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    /// <summary>
    /// Ends the appearance step; SetupScene's likeness loop is waiting on nextStep.
    /// </summary>
    public void ButtonHandler_Proceed(tk2dUIItem u)
    {
        if (ready)
        {
            StopCoroutine("AnimateSprites");
            nextStep = true;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    /// <summary>
    /// Maps the clicked row back to a list index; with five pieces the list starts at row 18, so a
    /// click on row 19 gives 19 + 5 / 2 - 20 = 1.
    /// </summary>
    public void ButtonHandler_ClearSlot(tk2dUIItem u)
    {
        if (ready)
        {
            int index = Array.IndexOf(listDelete, u.gameObject.GetComponent<tk2dSprite>());
            index += outfitPieces.Count / 2 - 20;

            // Removes from both parallel lists at the same index so piece and colour stay paired.
            outfitPieces.RemoveAt(index);
            outfitColors.RemoveAt(index);
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    /// <summary>
    /// Replaces the colour of the clicked list row with the current palette colour, using the same
    /// row-to-index mapping as ClearSlot.
    /// </summary>
    public void ButtonHandler_RecolorSlot(tk2dUIItem u)
    {
        if (ready)
        {
            int index = Array.IndexOf(listSwatches, u.gameObject.GetComponent<tk2dSprite>());
            index += outfitPieces.Count / 2 - 20;

            outfitColors[index] = currentColor;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    /// <summary>
    /// Stores the palette colour and moves the palette cursor onto the clicked swatch; the refresh
    /// recolours the catalogue images to match.
    /// </summary>
    public void ButtonHandler_ReturnSelf(tk2dUIItem u)
    {
        if (ready)
        {
            int index = Array.IndexOf(paletteSwatches, u.gameObject.GetComponent<tk2dSprite>());
            currentColor = colorDefinitions[index];
            paletteCursor.transform.position = paletteSwatches[index].transform.position + new Vector3(0, 0, -1);
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_ReturnSelfMannequin(tk2dUIItem u)
    {
        if (ready)
        {
            // Mannequin at position p stands for piece 63 - p, the same pairing
            // UpdateCharacterCreation uses. A piece already worn has its mannequin disabled, so
            // the same piece is not added twice.
            int index = 63 - Array.IndexOf(mannequins, u.gameObject.GetComponent<tk2dSprite>());
            // Caps the outfit at 40 pieces, the number of list rows and of byte slots; a 41st
            // click is ignored apart from the sound.
            if (outfitPieces.Count < 40)
            {
                // New pieces go to index 0, so the latest piece is drawn on top.
                outfitPieces.Insert(0, index);
                outfitColors.Insert(0, currentColor);
            }
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
        // Restarts the idle animation phases on every mannequin click, whether or not the click
        // was accepted.
        timer[0] = 0;
        timer[1] = 0;
        timer[2] = 0;
    }
    /// <summary>
    /// Swaps the clicked piece with the one below it in both lists; the bound check skips the last
    /// row.
    /// </summary>
    public void ButtonHandler_SwapWithNext(tk2dUIItem u)
    {
        if (ready)
        {
            int index = Array.IndexOf(listDown, u.gameObject.GetComponent<tk2dSprite>());
            index += outfitPieces.Count / 2 - 20;
            if (index < outfitPieces.Count - 1 && outfitPieces.Count > 1)
            {
                int first = outfitPieces[index];
                Color firstcol = outfitColors[index];

                outfitPieces[index] = outfitPieces[index + 1];
                outfitColors[index] = outfitColors[index + 1];
                outfitPieces[index + 1] = first;
                outfitColors[index + 1] = firstcol;
                gaudio.PlaySFX(4);
                UpdateCharacterCreation();
            }
        }
    }
    /// <summary>
    /// Mirror of SwapWithNext toward index 0; the first row has no piece above it to swap with.
    /// </summary>
    public void ButtonHandler_SwapWithPrevious(tk2dUIItem u)
    {
        if (ready)
        {
            int index = Array.IndexOf(listUp, u.gameObject.GetComponent<tk2dSprite>());
            index += outfitPieces.Count / 2 - 20;
            if (index > 0 && outfitPieces.Count > 1)
            {
                int first = outfitPieces[index];
                Color firstcol = outfitColors[index];

                outfitPieces[index] = outfitPieces[index - 1];
                outfitColors[index] = outfitColors[index - 1];
                outfitPieces[index - 1] = first;
                outfitColors[index - 1] = firstcol;
                gaudio.PlaySFX(4);
                UpdateCharacterCreation();
            }
        }
    }
    /// <summary>
    /// The 24 body handlers each store their own number in CCBody; SetupScene wires 0–5 to the Man
    /// buttons, 6–11 to the Wom buttons and 12–23 to the Orc buttons.
    /// </summary>
    public void ButtonHandler_bodyButton0(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 0;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton1(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 1;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton2(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 2;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton3(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 3;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton4(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 4;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton5(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 5;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton6(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 6;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton7(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 7;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton8(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 8;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton9(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 9;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton10(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 10;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton11(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 11;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    /// <summary>
    /// First of the orc bodies; from here UpdateCharacterCreation switches the skin buttons to
    /// SwatchPips/4–7.
    /// </summary>
    public void ButtonHandler_bodyButton12(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 12;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton13(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 13;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton14(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 14;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton15(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 15;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton16(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 16;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton17(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 17;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton18(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 18;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton19(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 19;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton20(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 20;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton21(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 21;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton22(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 22;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_bodyButton23(tk2dUIItem u)
    {
        if (ready)
        {
            CCBody = 23;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    /// <summary>
    /// Animation button n stores n + 1, since AnimateSprites treats 1–9 as the animations and
    /// anything else as the still pose.
    /// </summary>
    public void ButtonHandler_animButton0(tk2dUIItem u)
    {
        if (ready)
        {
            CCAnim = 1;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_animButton1(tk2dUIItem u)
    {
        if (ready)
        {
            CCAnim = 2;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_animButton2(tk2dUIItem u)
    {
        if (ready)
        {
            CCAnim = 3;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_animButton3(tk2dUIItem u)
    {
        if (ready)
        {
            CCAnim = 4;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_animButton4(tk2dUIItem u)
    {
        if (ready)
        {
            CCAnim = 5;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_animButton5(tk2dUIItem u)
    {
        if (ready)
        {
            CCAnim = 6;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_animButton6(tk2dUIItem u)
    {
        if (ready)
        {
            CCAnim = 7;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_animButton7(tk2dUIItem u)
    {
        if (ready)
        {
            CCAnim = 8;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_animButton8(tk2dUIItem u)
    {
        if (ready)
        {
            CCAnim = 9;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    /// <summary>
    /// Skin buttons 0–3 select skin row 0–3; SetupScene wires them to the four skin swatches.
    /// </summary>
    public void ButtonHandler_skinButton0(tk2dUIItem u)
    {
        if (ready)
        {
            CCSkin = 0;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();

        }
    }
    public void ButtonHandler_skinButton1(tk2dUIItem u)
    {
        if (ready)
        {
            CCSkin = 1;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();

        }
    }
    public void ButtonHandler_skinButton2(tk2dUIItem u)
    {
        if (ready)
        {
            CCSkin = 2;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();

        }
    }
    public void ButtonHandler_skinButton3(tk2dUIItem u)
    {
        if (ready)
        {
            CCSkin = 3;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    /// <summary>
    /// Handlers 4–7 set the same skin values as 0–3.
    /// </summary>
    public void ButtonHandler_skinButton4(tk2dUIItem u)
    {
        if (ready)
        {
            CCSkin = 0;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_skinButton5(tk2dUIItem u)
    {
        if (ready)
        {
            CCSkin = 1;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_skinButton6(tk2dUIItem u)
    {
        if (ready)
        {
            CCSkin = 2;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();

        }
    }
    public void ButtonHandler_skinButton7(tk2dUIItem u)
    {
        if (ready)
        {
            CCSkin = 3;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    /// <summary>
    /// Handlers 8–11 set the hue, not the skin; SetupScene wires them to the four Skin Hue
    /// swatches.
    /// </summary>
    public void ButtonHandler_skinButton8(tk2dUIItem u)
    {
        if (ready)
        {
            CCHue = 0;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_skinButton9(tk2dUIItem u)
    {
        if (ready)
        {
            CCHue = 1;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_skinButton10(tk2dUIItem u)
    {
        if (ready)
        {
            CCHue = 2;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }
    public void ButtonHandler_skinButton11(tk2dUIItem u)
    {
        if (ready)
        {
            CCHue = 3;
            gaudio.PlaySFX(4);
            UpdateCharacterCreation();
        }
    }

    /// <summary>
    /// Immediate-mode GUI used only to capture typed text during the naming stage.
    /// </summary>
    private void OnGUI()
    {
        if (inputName)
        {
            Event e = Event.current;
            // Return is checked before the field is drawn, so pressing it ends naming through
            // FinishedNaming.
            if (e.keyCode == KeyCode.Return && e.type == EventType.KeyDown)
                FinishedNaming();
            GUI.SetNextControlName("INPTXT");
            // The field is drawn off-screen at (-200, -200); it only collects keystrokes, and the
            // visible name is inputTextField, copied from CCName right after.
            CCName = GUI.TextField(new Rect(-200, -200, 400, 30), CCName);
            inputTextField.text = CCName;
            // Refocuses the field whenever focus moves away so typing keeps reaching CCName.
            if (GUI.GetNameOfFocusedControl() != "INPTXT")
                GUI.FocusControl("INPTXT");
        }
    }
    /// <summary>
    /// Picks the article from the first letter only: "arsonist" gives "an arsonist", "thief" gives
    /// "a thief".
    /// </summary>
    private string an(string noun)
    {
        string first = noun.Substring(0, 1).ToLower();
        switch (first)
        {
            case "a":
                return "an " + noun;
            case "e":
                return "an " + noun;
            case "i":
                return "an " + noun;
            case "o":
                return "an " + noun;
            case "u":
                return "an " + noun;
            default:
                return "a " + noun;
        }
    }
    /// <summary>
    /// Case-insensitive match against the list written by CompileBadNames, plus the reserved name
    /// "PCRandom", which is matched with exact case.
    /// </summary>
    private bool CheckForBadName(string name)
    {
        string[] names = File.ReadAllLines(Application.dataPath + "/../Save/bnl");
        List<string> chopped = new List<string>();
        foreach (string n in names)
            chopped.Add(n.ToLower());
        if (chopped.Contains(name.ToLower()))
            return true;
        if (name == "PCRandom") return true;
        return false;
    }
    /// <summary>
    /// Builds the reserved-name file from the NPC roster file names and the hero names in save
    /// slots 0–7, then writes it to Save/bnl, replacing the previous contents.
    /// </summary>
    private void CompileBadNames()
    {
        List<string> badnames = new List<string>();
        string[] roster = Directory.GetFiles(Application.dataPath + "/../NPCRoster");
        for (int i = 0; i < roster.Length; i++)
        {
            // It takes the file name up to the first dot.
            string[] words = roster[i].Split('/');
            string fn = words[words.Length - 1];
            fn = Path.GetFileName(fn).Split('.')[0];
            badnames.Add(fn);
        }
        // Save slots that are missing or fail to load are passed over by the empty catch, so they
        // add no names.
        for (int i = 0; i < 8; i++)
        {
            try
            {
                Progress p = (Progress)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../Save/save" + i);
                foreach (SavedHero x in p.heroes)
                {
                    // Hero names are added once each even when several saves contain them.
                    if (!badnames.Contains(x.name))
                        badnames.Add(x.name);
                }
            }
            catch
            {

            }
        }
        string path = Application.dataPath + "/../Save/bnl";
        File.WriteAllLines(path, badnames.ToArray());
    }
    /// <summary>
    /// Chooses the rescuer from the plea, the admission, the crime and the body, and returns the
    /// text shown when the cell door opens.
    /// </summary>
    private string DecideRescuer()
    {
        string m = "The person who rescues you reveals themselves here.";
        // Pools for random picks: whitemen holds every name from the other two pools; whitewomen
        // and whiteorcs are used only for the body-dependent crime.
        string[] whitemen = {"Borgnina","Peregrine","Shapiro","Moria","Rosaline","Nazar","Kirilo","Vankan"};
        string[] whitewomen = { "Borgnina", "Peregrine", "Shapiro", "Moria", "Rosaline" };
        string[] whiteorcs = { "Nazar", "Kirilo", "Vankan" };
        string[] whitewhy = {"\"Alright, I just needed to know what I'm getting myself into.\"\n\n",
                             "\"Well, I've tried this key in all the other doors, so that means it must be yours.\"\n\n",
                             "\"I see. Well, now really isn't the time to worry about it.\"\n\n",
                             "\"That's mild compared to what some are here for.\"\n\n",
                             "\"Strange that they would send you here, then.\"\n\n",
                             "\"Seriously? You must've really angered the wrong person to get sent here.\"\n\n",
                             "\"Well they've gone to great lengths to ensure you are quietly forgotten.\"\n\n",
                             "\"You and everybody else. Welcome to Lukatt.\"\n\n",
                             "\"I'm not in a position to be choosy here. You'll have to do.\"\n\n",
                             "\"Did you get a trial and everything? That's generous of them.\"\n\n",
                             "\"Hardly a glorious alliance, but we'll have to manage.\"\n\n",
                             "\"Well, can I assume you'd rather escape than starve to death?\"\n\n"};

        // Pleading not guilty and also denying the crime to the voice always brings Greave.
        if (!CCGuilt && !CCPlea)
        {
            CCRescuer = "Greave";
        }
        else if (!CCGuilt)
        {
            CCRescuer = whitemen[UnityEngine.Random.Range(0, whitemen.Length)];
            m = whitewhy[UnityEngine.Random.Range(0, whitewhy.Length)];
        }
        else
        {
            // Admitting the crime lets the crime decide the rescuer.
            switch ((crime)CCCrime)
            {
                case crime.Rape:
                case crime.Abduction:
                case crime.Cannibalism:
                case crime.Murder:
                    CCRescuer = "Leftie"; break;
                case crime.Miscegenation:
                    // Bodies below 12 get one of the whiteorcs names and the rest one of the
                    // whitewomen names, each with a line from whynot.
                    if (CCBody < 12) CCRescuer = whiteorcs[UnityEngine.Random.Range(0, whiteorcs.Length)];
                    else CCRescuer = whitewomen[UnityEngine.Random.Range(0, whitewomen.Length)];

                    string[] whynot = {"\"Well, I guess it's your lucky day.\"\n\n",
                                       "\"So you were convicted of having good taste.\"\n\n",
                                       "\"Ugh, I can't even believe they still jail people for that.\"\n\n",
                                       "\"Sounds to me like someone set you up.\"\n\n",
                                       "\"I still haven't figured out why that one's a crime.\"\n\n",
                                       "\"Well, I'll take you over a cold-blooded killer.\"\n\n"};

                    m = whynot[UnityEngine.Random.Range(0, whynot.Length)]; break;
                case crime.Malediction:
                    CCRescuer = "Zantanak"; break;
                case crime.Necromancy:
                    CCRescuer = "Reanimated Guard"; break;
                default:
                    CCRescuer = whitemen[UnityEngine.Random.Range(0, whitemen.Length)];
                    m = whitewhy[UnityEngine.Random.Range(0, whitewhy.Length)];
                    break;
            }
        }
        // Builds the rescue scene. Greave falls to the default branch; his text, Leftie's, the
        // Reanimated Guard's and Zantanak's replace m, while the other names append to the opening
        // line chosen above. Each path above sets m before an append, so the placeholder at the
        // top of the method is never returned.
        switch (CCRescuer)
        {
            default:
                m = "\"You've maintained your innocence from the beginning. I believe you.\"\n\n A young man in a guard's uniform steps up to the bars and begins fumbling with a keyring.\n\n \"My name is Greave. I thought I was coming here to keep people safe, but the other guards are thugs. They don't care who deserves to be here and who doesn't. I'm getting out of here, but there's no way I'm leaving an innocent person in this pit.\"\n\n The door clicks open, and Greave looks straight at you.\n\n \"This might be a bit rough. You got any experience with a weapon or anything?\"";
                break;
            case "Borgnina":
                m += "A woman in a brown hooded robe steps up to the bars and begins working with the lock. \n\n\"I'm Sister Borgnina. I heard whispers of this place being cruel, but I never imagined it was really this bad. Nobody deserves to be treated like this, even if you are " + an(((criminal)CCCrime).ToString().ToLower()) + ".\"\n\nThe door clicks open, and you can see that under her robe, she is fitted in the gear of a crusader.\n\n\"They are not going to let us leave without a fight. Can you handle yourself?\"";
                break;
            case "Kirilo":
                m +="Peering into the bars through a wild shock of hair is the wry face of a young orc. He begins to work the lock open quietly.\n\n\"Name's Kirilo. I escaped a while back, but I saw the boat come in, and... well I remember sitting in one of these cells myself, just wishing someone would come and help.\"\n\nThe lock quietly snaps open and the door goes slack. Kirilo, barefoot and dressed in scant more than tatters and a ragged cloak, pushes it open and motions you out into the hall.\n\n\"Now the fun starts. You got any tricks up your sleeve I should know about?\"";
                break;
            case "Leftie":
                m ="\"Well at least you're smart enough not to shit me.\"\n\nA man the size of an ox steps up to the bars and begins to struggle with the lock.\n\n\"Some of the guards thought it'd be fun to take me out of the cell for a little sport, but now they're fuckin' dead, and I got their boots. And the key to your cell, 'parently.\"\n\nThe lock clicks open, and he wastes no time throwing the door wide. He's been stripped, but has a hastily-gathered pack of things, presumably scavenged from the guards he killed.\n\n\"Call me Leftie. And tell me you can fight, cuz I ain't fucking carrying you.\"";
                break;
            case "Moria":
                m+= "A dark-skinned woman with wild hair steps up to the bars and struggles to open the lock.\n\n\"Moria is my name, " + ((criminal)CCCrime).ToString().ToLower() + ". I have slain a guard and taken this key, but before long, more will come. I aim to escape, but two have better odds than one.\"\n\nThe door pops open, and she ushers you into the hall. She is athletic and travel-worn, and she seems calm, like someone accustomed to violence.\n\n\"Are you able to fight, if the need arises?\"";
                break;
            case "Nazar":
                m += "A mountainous orc with a bald head and a neatly-trimmed beard steps up to the bars and begins quietly undoing the lock.\n\n\"I am called Nazar, friend. I broke into this place looking for someone, but all I found was this key, and I don't like leaving empty-handed. Lucky for you!\"\n\nThe door clicks open, and Nazar stands before you, olive-skinned, barrel-chested, and fur-clad.\n\n\"You can thank me later. For now, we have to get out of here, and I can't promise it'll be easy. Can you fight if we need to?\"";
                break;
            case "Peregrine":
                m += "An athletic man with a bandana tied over his forehead steps up to the bars and begins silently working the lock open. He has a broad grin, but his eyebrows are covered so his expression is difficult to read.\n\n\"I broke in to raid their supplies, but they ain't got shit right now. Saw this key on the desk though, and thought a prison break sounded like fun. You agree, of course.\"\n\nQuiet as a whisper, the door swings open. The man is clearly an accomplished burglar, and seems dressed for the occasion.\n\n\"I'm Peregrine, by the way. Ready to roll?\"";
                break;
            case "Reanimated Guard":
                m = "\"Wait, an actual necromancer? I didn't think-\"\n\nThe man's voice is cut off in a strangled cry, as he is slammed against the bars by a gigantic, nearly naked man the size of an ox. In the space of just a few moments, the large man breaks the smaller one's neck, then searches his body. Finding nothing to his liking, he takes the dead man's boots and leaves.\n\nYou stand and peer through the bars and see the key, presumably to your cell, on the floor just a few feet away.\n\nThe opportunity could not be better. With a simple incantation, you sieze on the moment of the guard's death to push his corpse into unlife and bind it to your will, unlocking the door and releasing you.\n\nYou gather yourself and set forth.";
                // The guard's death in this scene also marks Greave as played.
                Paging.page.playedHeroes.Add("Greave");
                break;
            case "Rosaline":
                m += "A sprightly young woman with a full head of auburn curls steps up to the bars and begins to work the lock.\n\n\"You know, I've broken out of a few prisons in my time, but I've got a good feeling about this one. The guards are all morons, as far as I can tell. Also, hi. I'm Rosaline. Come with?\"\n\nShe pushes the door open as the lock clicks, and motions you out into the hallway. She has the look of a dancer, but it's clear that right now, she isn't fooling around.\n\n\"Well, ready to go? Oh wait, please don't tell me that I rescued a baker or something. You can fight or at least hide or something, yeah?\"";
                break;
            case "Shapiro":
                m += "A man with grizzled hair and a dour expression steps up to the bars and begins to unlock the door.\n\n\"I'm Shapiro, a sorcerer. I managed to snag a few keys from the guard as he passed by my cell, but there's no telling how long it'll be before they discover something is amiss.\"\n\nThe door swings open gently as the lock is undone. Shapiro is dressed in what must have once have been a grand magister's robe, now soiled and tattered, and he looks very tired.\n\n\"We don't have much time, and we'll need some kind of strategy. I can cast some simple spells. What should I expect of you?\"";
                break;
            case "Vankan":
                m += "A very tall orc with a long and well-kept beard steps up to the bars and gets to work unlocking your cell.\n\n\"I am Vankan, stranger. I've been here quite some time, but I took advantage of the commotion of the new arrivals to steal some keys. I got the one for my cell, and apparently the one for yours.\"\n\nThe lock clicks and the door swings open, and you can see that Vankan has made an attempt to make himself presentable, despite being clothed in tattered furs.\n\n\"And now, we're both free. Comparitively, anyway. We've still got to get out of the compound. I can cast a few spells if you... what do you do, exactly?\"";
                break;
            case "Zantanak":
                m ="\"You, then, are the one I have been seeking!\"\n\nA clawed hand reaches into the bars and peels the door from its hinges. On the other side stands a creature that can only be a demon from the pit of hell. He is the size of lean man, but his skin has the color and sheen of an open wound, and his grinning face is crowned with sharp horns.\n\n\"Your call has been answered, and I, Zantanak, have come to serve.\"\n\nHe bows and presents the hallway to you as any gracious host might, before standing straight and brandishing a horribly jagged spear.\n\n\"There yet remain fools blocking the way. Are you well enough to fight?\"";
                break;
        }
        return m;
    }
    /// <summary>
    /// Reads a roster PNG and returns the 180 hidden bytes. LoadImage resizes the 4×4 texture to
    /// the image size; pixel i is read from column 63 * (i % 2) and row i / 2 and gives bytes 3i to
    /// 3i+2. For i = 5 that is column 63, row 2, giving bytes 15–17: skin and hue, dialogue and
    /// body remainder.
    /// </summary>
    private byte[] DecodePng(string file)
    {
        Texture2D x = new Texture2D(4, 4);
        string readFile = file;
        FileStream fileStream = new FileStream(readFile, FileMode.Open, FileAccess.Read);
        byte[] ImageData = new byte[fileStream.Length];
        fileStream.Read(ImageData, 0, (int)fileStream.Length);
        x.LoadImage(ImageData);
        fileStream.Close();

        byte[] y = new byte[180];
        for (int i = 0; i < y.Length / 3; i++)
        {
            Color32 c = (Color32)x.GetPixel(63 * (i % 2), i / 2);
            y[i * 3] = c.r;
            y[1 + i * 3] = c.g;
            y[2 + i * 3] = c.b;
        }
        return y;
    }
    /// <summary>
    /// Returns the judge's wording for a crime index and stores the index in CCCrime.
    /// </summary>
    private string DescribeCrime(int index)
    {
        string m = string.Empty;
        while (index >= (int)crime.Length)
            index = UnityEngine.Random.Range(0, (int)crime.Length);
        // Writing the rolled value back makes every later stage, the save and the rescuer use the
        // same crime.
        CCCrime = index;
        switch ((crime)index)
        {
            case crime.Abduction:
                m = "You have been accused of abducting your countrymen. \n\nWhat say you to these charges?"; break;
            case crime.Apostasy:
                m = "You have been accused of turning your eyes away from your Holy Lord. \n\nWhat say you to these charges?"; break;
            case crime.Arson:
                m = "You have been accused of lighting aflame your countrymen's property. \n\nWhat say you to these charges?"; break;
            case crime.Assault:
                m = "You have been accused of violently attacking your countrymen. \n\nWhat say you to these charges?"; break;
            case crime.Banditry:
                m = "You have been accused of attacking and robbing your countrymen. \n\nWhat say you to these charges?"; break;
            case crime.Blackmail:
                m = "You have been accused of unerhandedly manipulating your countrymen. \n\nWhat say you to these charges?"; break;
            case crime.Blasphemy:
                m = "You have been accused of speaking in defiance of your Holy Lord. \n\nWhat say you to these charges?"; break;
            case crime.Buggery:
                m = "You have been accused of unclean copulation with your countrymen. \n\nWhat say you to these charges?"; break;
            case crime.Cannibalism:
                m = "You have been accused of devouring your own kind. \n\nWhat say you to these charges?"; break;
            case crime.Conspiracy:
                m = "You have been accused of conspiring against your sovereign. \n\nWhat say you to these charges?"; break;
            case crime.Desecration:
                m = "You have been accused of violating sacred ground. \n\nWhat say you to these charges?"; break;
            case crime.Desertion:
                m = "You have been accused of vacating your shield upon the frontier. \n\nWhat say you to these charges?"; break;
            case crime.Extortion:
                m = "You have been accused of threatening your countrymen for coin. \n\nWhat say you to these charges?"; break;
            case crime.Forgery:
                m = "You have been accused of producing false documents. \n\nWhat say you to these charges?"; break;
            case crime.Fraud:
                m = "You have been accused of plying false coin upon your countrymen. \n\nWhat say you to these charges?"; break;
            case crime.Heresy:
                m = "You have been accused of unholy worship. \n\nWhat say you to these charges?"; break;
            case crime.Indecency:
                m = "You have been accused of gracelessly offending your dignity and that of your kin. \n\nWhat say you to these charges?"; break;
            case crime.Malediction:
                m = "You have been accused of invoking unholy arcana. \n\nWhat say you to these charges?"; break;
            case crime.Miscegenation:
                // Human bodies are charged with consorting with orcs; orc bodies get the reverse
                // wording.
                if (CCBody < 12)
                    m = "You have been accused of consorting with unclean orcfolk. \n\nWhat say you to these charges?";
                else
                    m = "You, Orc, have been accused of polluting the race of man with your own flesh. \n\nWhat say you to these charges?";
                break;
            case crime.Murder:
                m = "You have been accused of killing your countrymen in cold blood. \n\nWhat say you to these charges?"; break;
            case crime.Necromancy:
                m = "You have been accused of magicking the restful dead to your will. \n\nWhat say you to these charges?"; break;
            case crime.Profiteering:
                m = "You have been accused of advantaging your countrymen in their time of need. \n\nWhat say you to these charges?"; break;
            case crime.Quackery:
                m = "You have been accused of peddling false the healer's trade. \n\nWhat say you to these charges?"; break;
            case crime.Racketeering:
                m = "You have been accused of cheating your countrymen out of their hard-earned coin. \n\nWhat say you to these charges?"; break;
            case crime.Rape:
                m = "You have been accused of forcing yourself upon your countrymen. \n\nWhat say you to these charges?"; break;
            case crime.Rioting:
                m = "You have been accused of inciting chaos and public mayhem. \n\nWhat say you to these charges?"; break;
            case crime.Slavery:
                m = "You have been accused of trafficking your countrymen as fodder. \n\nWhat say you to these charges?"; break;
            case crime.Thievery:
                m = "You have been accused of burgling your countrymen's possessions and coin. \n\nWhat say you to these charges?"; break;
            case crime.Treason:
                m = "You have been accused of treachery against the Sovereign Crown. \n\nWhat say you to these charges?"; break;
            case crime.Vandalism:
                m = "You have been accused of damaging the property of your Sovereign Lord. \n\nWhat say you to these charges?"; break;
        }
        return m;
    }
    /// <summary>
    /// Sentence text for the judge; crimes not listed in a group fall to the five-year default.
    /// </summary>
    private string DescribeSentence(crime c)
    {
        string m = string.Empty;
        switch (c)
        {
            default:
                m = "Your crime shall afford you much time to consider your actions. Five years of your life shall be paid in penance.";
                break;
            case crime.Murder:
            case crime.Conspiracy:
            case crime.Treason:
            case crime.Desertion:
            case crime.Cannibalism:
                m = "You are a threat to your kin and country, and death shall be your sentence."; break;
            case crime.Apostasy:
            case crime.Blasphemy:
            case crime.Desecration:
                m = "You must repent, and pray that God forgives your sin. You shall be sequestered for five years' time."; break;
            case crime.Miscegenation:
            case crime.Indecency:
            case crime.Rape:
            case crime.Buggery:
                m = "You are unclean, and cannot be left to infect the rest of your countrymen with your filth. You shall be sequestered for ten years' time."; break;
            case crime.Heresy:
            case crime.Malediction:
            case crime.Necromancy:
                m = "There is no salvation for you in this world. You shall be blinded, your tongue cut, and your sin purged in Holy flame.";
                break;
        }
        return m;
    }
    /// <summary>
    /// Reverses EncodeToBytes for appearance only: skin, hue, body, animation and outfit are set,
    /// while stats, crime and the other bytes are left alone.
    /// </summary>
    private void DisseminateData(byte[] data)
    {
        outfitPieces = new List<int>();
        outfitColors = new List<Color>();
        // Byte 15 holds skin * 4 + hue, so 11 gives skin 2 and hue 3.
        CCSkin = data[15] / 4;
        CCHue = data[15] % 4;
        // Byte 11 flags bodies 6–11 and byte 12 flags bodies 12–23; body 20 is stored as 8 with
        // byte 12 set, giving 8 + 12 = 20, and body 9 as 3 with byte 11 set, giving 3 + 6 = 9.
        CCBody = data[17] + data[11] * 6 + data[12] * 12;
        CCAnim = data[14];

        int where = 19;
        // Slot i occupies bytes 20 + 4i to 23 + 4i: piece number, then red, green and blue.
        for (int i = 0; i < 40; i++)
        {
            where = 19 + i * 4;
            // Empty slots are written as 128, so any value up to 64 is taken as a worn piece.
            if (data[where + 1] <= 64)
                outfitPieces.Add((int)data[where + 1]);
            // Each component starts at zero from Color.clear and is filled from its byte over 255;
            // a stored 127 comes back as about 0.498.
            Color col = Color.clear;
            if (data[where + 2] > 0)
                col.r = data[where + 2] / 255f;
            if (data[where + 3] > 0)
                col.g = data[where + 3] / 255f;
            if (data[where + 4] > 0)
                col.b = data[where + 4] / 255f;
            // A colour is added whenever a piece is added, so both lists stay the same length. An
            // empty slot therefore adds nothing to either list.
            if (data[where + 1] <= 64)
            {
                // The colour is opaque once added.
                col.a = 255;
                outfitColors.Add(col);
            }
        }
    }
    /// <summary>
    /// Copies the level-up coordinates into a serialisable levelUpInfo with the slot count and
    /// writes it to Core/LUCO.bbd.
    /// </summary>
    private void DumpLUCO()
    {
        levelUpInfo lui = new levelUpInfo();
        lui.LUCO = new Vec3[LevelUpCoordinates.Length];
        for (int i = 0; i < LevelUpCoordinates.Length; i++)
        {
            lui.LUCO[i] = new Vec3();
            lui.LUCO[i].x = LevelUpCoordinates[i].x;
            lui.LUCO[i].y = LevelUpCoordinates[i].y;
            lui.LUCO[i].z = LevelUpCoordinates[i].z;
        }
        lui.LUGOLength = LevelUpGameObject.Length;
        EasySerializer.SerializeObjectToFile(lui, Application.dataPath + "/../Core/LUCO.bbd");
        Debug.Log("Luco has been successfully dumped");
    }
    /// <summary>
    /// Builds the 64×64 portrait: random backdrop, body cell tinted by the current hue, outfit
    /// pieces tinted by their colours, then the 180 data bytes hidden in columns 0 and 63. Saves it
    /// as Roster/&lt;CCName&gt;.png and returns it.
    /// </summary>
    private Texture2D EncodeToTexture()
    {
        Texture2D base02 = new Texture2D(64, 64);
        base02.SetPixels(Pick(backdrop).GetPixels());
        // Body cell number is CCBody + CCSkin * 51; for body 5 and skin 2 that is 107, so x = (107
        // % 51) * 40 = 200 and y = (31 - 107 / 51) * 64 = 1856.
        int pos = CCBody + CCSkin * 51;
        int xw = (pos % 51) * 40;
        int yw = (31 - (int)(pos / 51)) * 64;
        for (int y = 0; y < 64; y++)
        {
            for (int x = 0; x < 40; x++)
            {
                Color px = base01.GetPixel(xw + x, yw + y);
                // Transparent pixels are skipped so the backdrop shows around the figure; the
                // 40-pixel-wide cell lands at x 12–51, away from the data columns.
                if (px.a != 0)
                    base02.SetPixel(12 + x, y, px * actorBase.color);
            }
        }
        // Pieces are painted from the end of the list back to index 0, so index 0 is painted last
        // and covers the others, as in the editor list.
        for (int i = outfitPieces.Count - 1; i >= 0; i--)
        {
            // Piece 3 on body 5 is cell 77: x = (77 % 48) * 40 = 1160, y = (31 - 77 / 48) * 64 =
            // 1920.
            pos = CCBody + outfitPieces[i] * 24;
            xw = (pos % 48) * 40;
            yw = (31 - (int)(pos / 48)) * 64;
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 40; x++)
                {
                    Color px = outfitOverlay.GetPixel(xw + x, yw + y);
                    if (px.a != 0)
                        base02.SetPixel(12 + x, y, px * outfitColors[i]);
                }
            }
        }

        byte[] data = EncodeToBytes();
        // The 180 bytes become 60 pixels with alpha 0, alternating between column 0 and column 63
        // one row at a time, the exact layout DecodePng reads back.
        for (int i = 0; i < data.Length / 3; i++)
        {
            byte nothing = 0;
            Color32 c = new Color32(data[i * 3], data[1 + i * 3], data[2 + i * 3], nothing);
            base02.SetPixel(63 * (i % 2), i / 2, c);
        }

        byte[] bytez = base02.EncodeToPNG();
        try
        {
            // A file with the same name in Roster is overwritten.
            File.WriteAllBytes(Application.dataPath + "/../Roster/" + CCName + ".png", bytez);
        }
        catch
        {
            Directory.CreateDirectory("Roster");
            File.WriteAllBytes(Application.dataPath + "/../Roster/" + CCName + ".png", bytez);
        }
        return base02;
    }
    /// <summary>
    /// Packs the character into 180 bytes: 0 crime, 1 guilt, 2 plea, 5–10 stats, 11–12 body group
    /// flags, 14 animation, 15 skin and hue, 16 personality, 17 body remainder, 18 carry, 19 move,
    /// then 40 four-byte outfit slots from byte 20.
    /// </summary>
    private byte[] EncodeToBytes()
    {
        byte[] data = new byte[180];
        data[0] = (byte)CCCrime;
        data[1] = Convert.ToByte(CCGuilt);
        data[2] = Convert.ToByte(CCPlea);
        data[3] = 0;
        data[4] = 0;
        // Stats are stored minus one, so the starting value 1 is saved as 0.
        data[5] = (byte)(CCAttack - 1);
        data[6] = (byte)(CCDefense - 1);
        data[7] = (byte)(CCUtility - 1);
        data[8] = (byte)(CCForce - 1);
        data[9] = (byte)(CCMagic - 1);
        data[10] = (byte)(CCGuile - 1);
        if (CCBody >= 6 && CCBody < 12)
            data[11] = 1;
        else
            data[11] = 0;
        if (CCBody >= 12)
            data[12] = 1;
        else
            data[12] = 0;
        data[13] = 0;
        data[14] = (byte)CCAnim;
        data[15] = (byte)(CCSkin * 4 + CCHue);
        data[16] = (byte)CCDialogue;
        // Body remainder: 0–5 within the human groups (body % 6) or 0–11 within the orc group
        // (body % 12); bytes 11 and 12 carry the group.
        int b = 0;
        if (CCBody < 12)
            b = CCBody % 6;
        else
            b = CCBody % 12;
        data[17] = (byte)b;
        data[18] = (byte)CCCarry;
        // Move sits in byte 19; the slot loop writes from pos + 1, so byte 19 is not overwritten.
        data[19] = (byte)CCMove;
        int pos = 19;
        for (int i = 0; i < 40; i++)
        {
            pos = 19 + i * 4;
            // Colour components are scaled by 255 and truncated, so 0.5 is stored as 127.
            if (i < outfitPieces.Count)
            {
                data[pos + 1] = (byte)outfitPieces[i];
                data[pos + 2] = (byte)(outfitColors[i].r * 255);
                data[pos + 3] = (byte)(outfitColors[i].g * 255);
                data[pos + 4] = (byte)(outfitColors[i].b * 255);
            }
            else
            {
                // 128 marks an unused slot; DisseminateData skips anything above 64.
                data[pos + 1] = 128;
                data[pos + 2] = 0;
                data[pos + 3] = 0;
                data[pos + 4] = 0;
            }
        }
        return data;
    }
    /// <summary>
    /// Return-key path for ending the name step; the nextStep check keeps a repeated Return from
    /// playing the sound twice after the name was accepted.
    /// </summary>
    private void FinishedNaming()
    {
        badname = CheckForBadName(CCName);
        if (!badname && !nextStep)
        {
            nextStep = true;
            gaudio.PlaySFX(4, 1, 1, 0, 0, true);
        }
    }
    /// <summary>
    /// Advice text for the aptitude panel keyed on CCRescuer; names without a case, including
    /// Zantanak, get the default text.
    /// </summary>
    private string GetAllyInfo()
    {
        switch (CCRescuer)
        {
            default:
                return "Zantanak has balanced traits and a nightmarish aura that will sometimes force the target of his attacks to fumble. \n\nRecommendation : have Zantanak tank and support him with long-range BLAST.";
            case "Reanimated Guard":
                return "This zombie is not very sturdy or very useful, but it will have to do.\n\nRecommendation : any combination of abilities will compliment the zombie, but GUARD and WARD skills give you more survivability.";
            case "Leftie":
                return "Leftie has excellent offensive capabilities, but poor defense.\n\nRecommendation : split your points between GUARD and WARD evenly so you can fight on the front line while keeping Leftie's health up.";
            case "Vankan":
                return "Vankan has long-range magic attacks, but poor melee and poor defense.\n\nRecommendation : split between FIGHT and GUARD so you can keep enemies focused on you, and have Vankan support.";
            case "Kirilo":
                return "Kirilo will inflict powerful critical hits, but his defense is low.\n\nRecommendation : split your points between GUARD and WARD evenly so you fight on the front line while keeping Kirilo's health up.";
            case "Nazar":
                return "Nazar has powerful close-range combat abilities and a large number of hit points.\n\nRecommendation : any combination of abilities can be effective with Nazar.";
            case "Rosaline":
                return "Rosaline has good defense, and sometimes forces enemies to fumble.\n\nRecommendation : split your points between BLAST and WARD and support Rosaline from afar or heal her as necessary.";
            case "Moria":
                return "Moria has powerful attacks, but her defense is lacking.\n\nRecommendation : split your points between GUARD and WARD evenly so you fight on the front line while keeping Moria's health up.";
            case "Shapiro":
                return "Shapiro has long-range magic attacks, but poor melee and poor defense.\n\nRecommendation : split between FIGHT and GUARD so you can keep enemies focused on you, and have Shapiro support.";
            case "Peregrine":
                return "Peregrine can disable some mechanisms, but has poor combat abilities.\n\nRecommendation : split your points between GUARD and WARD evenly so you fight on the front line while keeping Peregrine alive.";
            case "Borgnina":
                return "Borgnina has solid defense and can heal wounds.\n\nRecommendation : focus on FIGHT, HUNT, or a combination of the two in order to maximize your damage output, while Borgnina defends and heals.";
            case "Greave":
                return "Greave has good defense and decent attacks.\n\nRecommendation : any combination of abilities can be effective with Greave.";
        }
    }
    /// <summary>
    /// Makes a sprite-based button under parent, showing spriteName in every button state, and
    /// returns the tk2dUIItem to which the caller attaches its click handler.
    /// </summary>
    private tk2dUIItem MakeButton(Vector3 coords, string spriteName, int ind, GameObject parent)
    {
        int layer = 7;
        tk2dSprite s = sprite.MakeSprite("button", coords, layer, ind, Color.white, 0.5f);
        s.transform.parent = parent.transform;
        tk2dButton b = s.gameObject.AddComponent<tk2dButton>();
        b.buttonDownSprite = spriteName;
        b.buttonUpSprite = spriteName;
        b.buttonPressedSprite = spriteName;
        b.targetScale = 1;
        return s.gameObject.AddComponent<tk2dUIItem>();
    }
    /// <summary>
    /// Makes a grey text label button under parent; UpdateCharacterCreation turns the selected one
    /// white.
    /// </summary>
    private tk2dUIItem MakeTextButton(Vector3 coords, string label, float scale, GameObject parent)
    {
        TextMesh TM = PGUI.MakeLabel(label, coords, label, (int)scale, 80, false, TextAnchor.UpperLeft);
        TM.color = Color.gray;
        TM.transform.parent = parent.transform;
        tk2dButton b = TM.gameObject.AddComponent<tk2dButton>();
        b.targetScale = 1;
        return TM.gameObject.AddComponent<tk2dUIItem>();
    }

    /// <summary>
    /// Random element helpers; Random.Range with ints excludes the upper bound, so every index is
    /// in range.
    /// </summary>
    private string Pick(string[] array)
    {
        return array[UnityEngine.Random.Range(0, array.Length)];
    }
    private Texture2D Pick(List<Texture2D> list)
    {
        return list[UnityEngine.Random.Range(0, list.Count)];
    }
    /// <summary>
    /// Writes the portrait file, then records the player and rescuer as the party and as two new
    /// heroes; DecideRescuer must have run first so CCRescuer is set.
    /// </summary>
    private void SaveCreatedCharacter()
    {
        Texture2D legend = EncodeToTexture();
        Paging.page.party[0] = CCName;
        Paging.page.party[1] = CCRescuer;

        SavedHero x = new SavedHero();
        x.name = CCName;
        x.crime = ((criminal)CCCrime).ToString();
        // Denying the crime to the voice saves it as "Alleged <criminal>".
        if (!CCGuilt)
            x.crime = "Alleged " + x.crime;
        x.level = 1;
        // Alignment 0 by default, 2 when the crime was admitted, and 1 when the player pleaded
        // guilty, which wins over admission; it equals the alignment sprite id minus 120 chosen in
        // SetupScene.
        x.alignment = 0;
        if (CCGuilt)
            x.alignment = 2;
        if (CCPlea)
            x.alignment = 1;
        x.attack = CCAttack;
        x.defense = CCDefense;
        x.utility = CCUtility;
        x.force = CCForce;
        x.guile = CCGuile;
        x.magic = CCMagic;
        Paging.page.heroes.Add(x);
        Paging.page.playedHeroes.Add(x.name);

        // The rescuer is saved at level 1 with only name and gender set; Borgnina, Moria and
        // Rosaline get gender 1.
        x = new SavedHero();
        x.name = CCRescuer;
        if (x.name == "Borgnina" || x.name == "Moria" || x.name == "Rosaline")
            x.gender = 1;
        x.level = 1;
        Paging.page.heroes.Add(x);
        Paging.page.playedHeroes.Add(x.name);
    }
    /// <summary>
    /// Fills the 80 palette entries from the distinct colours of clothingSwatch, reversing blocks
    /// of ten: entry x * 10 + y takes distinct colour (7 - x) * 10 + y, so entry 0 gets colour 70
    /// and entry 75 gets colour 5.
    /// </summary>
    private void SetupPalettes()
    {
        Color[] clothingPal = clothingSwatch.GetPixels();
        List<Color> colors = new List<Color>();
        foreach (Color clr in clothingPal)
        {
            if (!colors.Contains(clr))
                colors.Add(clr);
        }
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 10; y++)
            {
                int pos = 7 - x;
                colorDefinitions[x * 10 + y] = colors[pos * 10 + y];
            }
        }
    }
    /// <summary>
    /// Redraws the appearance editor from the CC* fields and the outfit lists; every handler that
    /// changes appearance calls it.
    /// </summary>
    private void UpdateCharacterCreation()
    {
        // process body and skin buttons
        for (int i = 0; i < bodyButtonList.Length; i++)
        {
            if (CCBody == i) bodyButtonList[i].color = Color.white;
            else bodyButtonList[i].color = Color.gray;
        }
        for (int i = 0; i < animButtonList.Length; i++)
        {
            if (CCAnim == i + 1) animButtonList[i].color = Color.white;
            else animButtonList[i].color = Color.gray;
        }
        // Skin swatches show pips 0–3 for human bodies and 4–7 for orc bodies; the chosen skin and
        // hue swatches are full size and the rest 0.8.
        for (int i = 0; i < 4; i++)
        {
            string workerSprite;
            if (CCBody >= 12) workerSprite = "SwatchPips/" + (i + 4);
            else workerSprite = "SwatchPips/" + i;
            skinButtonList[i].SetSprite(workerSprite);
            if (CCSkin == i)
            {
                skinButtonList[i].scale = Vector3.one;
            }
            else
            {
                skinButtonList[i].scale = new Vector3(0.8f, 0.8f, 1);
            }
            if (CCHue == i)
            {
                hueButtonList[i].scale = Vector3.one;
            }
            else
            {
                hueButtonList[i].scale = new Vector3(0.8f, 0.8f, 1);
            }
        }
        // Mannequins all show sprite 306 + CCBody and the catalogue shows each piece for the
        // current body in the current colour. A worn piece hides its catalogue image and both
        // hides and disables its mannequin, which stops it from being added twice.
        for (int i = 0; i < 64; i++)
        {
            mannequins[i].SetSprite(306 + CCBody);
            catalogue[i].SetSprite(i * 24 + CCBody);
            catalogue[i].color = currentColor;
            if (outfitPieces.Contains(i))
            {
                mannequins[63 - i].renderer.enabled = false;
                mannequins[63 - i].GetComponent<tk2dUIItem>().enabled = false;
                catalogue[i].renderer.enabled = false;
            }
            else
            {
                mannequins[63 - i].renderer.enabled = true;
                mannequins[63 - i].GetComponent<tk2dUIItem>().enabled = true;
                catalogue[i].renderer.enabled = true;
            }
        }
        // Hides and disables all 40 list rows before showing the rows in use.
        for (int i = 0; i < 40; i++)
        {
            listLabels[i].text = string.Empty;
            listLabels[i].renderer.enabled = false;
            listSwatches[i].color = Color.white;
            listSwatches[i].renderer.enabled = false;
            listSwatches[i].GetComponent<tk2dUIItem>().enabled = false;
            listUp[i].renderer.enabled = false;
            listUp[i].GetComponent<tk2dUIItem>().enabled = false;
            listDown[i].renderer.enabled = false;
            listDown[i].GetComponent<tk2dUIItem>().enabled = false;
            listDelete[i].renderer.enabled = false;
            listDelete[i].GetComponent<tk2dUIItem>().enabled = false;
        }
        foreach (TextMesh TM in listLabels)
        {
            TM.text = string.Empty;
            TM.renderer.enabled = false;
        }
        foreach (tk2dSprite sp in listSwatches)
        {
            sp.color = Color.white;
            sp.renderer.enabled = false;
        }
        if (outfitPieces.Count > 0)
        {
            // Centres the list on row 20: five pieces start at row 20 - 2 = 18 and fill rows
            // 18–22.
            int start = 20 - outfitPieces.Count / 2;
            for (int i = 0; i < outfitPieces.Count; i++)
            {
                listLabels[start + i].text = outfitNames[outfitPieces[i]];
                listLabels[start + i].renderer.enabled = true;
                listSwatches[start + i].color = outfitColors[i];
                listSwatches[start + i].renderer.enabled = true;
                listSwatches[start + i].GetComponent<tk2dUIItem>().enabled = true;
                // Up buttons appear from the second piece on and down buttons up to the
                // second-last, matching the bounds checks in the swap handlers.
                if (i > 0)
                {
                    listUp[start + i].renderer.enabled = true;
                    listUp[start + i].GetComponent<tk2dUIItem>().enabled = true;
                }
                if (i < outfitPieces.Count - 1)
                {
                    listDown[start + i].renderer.enabled = true;
                    listDown[start + i].GetComponent<tk2dUIItem>().enabled = true;
                }
                listDelete[start + i].renderer.enabled = true;
                listDelete[start + i].GetComponent<tk2dUIItem>().enabled = true;
            }
        }
        // process actor sprite
        int sprn = CCBody + CCSkin * 51;
        actorBase.SetSprite(sprn);
        // Hue 0 and any unexpected value leave the figure white; 1–3 apply the three tints, which
        // EncodeToTexture also uses through actorBase.color.
        switch (CCHue)
        {
            default:
                actorBase.color = Color.white;
                break;
            case 1:
                actorBase.color = new Color(0.66f, 0.66f, 0.5f);
                break;
            case 2:
                actorBase.color = new Color(0.66f, 0.5f, 0.5f);
                break;
            case 3:
                actorBase.color = new Color(0.5f, 0.5f, 0.66f);
                break;
        }
        // The stacked outfit sprites are rebuilt from scratch; piece i sits at z -40 + i relative
        // to actorBase and copies its scale and rotation so it follows the animation.
        foreach (tk2dSprite sp in outfitStack)
        {
            Destroy(sp.gameObject);
        }
        outfitStack = new List<tk2dSprite>();
        for (int i = 0; i < outfitPieces.Count; i++)
        {
            tk2dSprite tsp = sprite.MakeSprite("outfitStack" + i, actorBase.transform.position + new Vector3(0, 0, -40 + i), 1, outfitPieces[i] * 24 + CCBody, outfitColors[i]);
            tsp.transform.localScale = actorBase.transform.localScale;
            tsp.transform.rotation = actorBase.transform.rotation;
            tsp.transform.parent = actorBase.transform;
            outfitStack.Add(tsp);
        }
    }
    /// <summary>
    /// Redraws the aptitude panel from the current stats and recomputes HP, Move and Carry; CCMove
    /// and CCCarry are written here, so it must run before the character is saved.
    /// </summary>
    private void UpdateLevelUpPanel()
    {
        LevelUpGameObject[0].GetComponent<TextMesh>().text = "Level " + (int)CCLevel + " ";
        LevelUpGameObject[13].GetComponent<TextMesh>().text = "Unspent : " + CCPoints;
        // Unspent is white and Proceed grey while points remain, and the reverse at zero.
        if (CCPoints > 0)
        {
            LevelUpGameObject[13].GetComponent<TextMesh>().color = Color.white;
            GameObject.Find("Proceed").GetComponent<TextMesh>().color = Color.gray;
        }
        else
        {
            LevelUpGameObject[13].GetComponent<TextMesh>().color = Color.gray;
            GameObject.Find("Proceed").GetComponent<TextMesh>().color = Color.white;
        }
        if (CCPoints < BUPoints)
            LevelUpGameObject[14].GetComponent<TextMesh>().color = Color.white;
        else
            LevelUpGameObject[14].GetComponent<TextMesh>().color = Color.gray;
        // Cumulative thresholds: a skill below 50 is at step 1, below 120 at step 2, and so on up
        // to 2600.
        int[] xp = { 0, 50, 120, 280, 600, 1200, 2600 };

        bool sfx = false;
        // adjust meters
        for (int i = 0; i < 9; i++)
        {
            int index = 23 + i * 10;
            int skill = 0;
            int lvl = 0;
            switch (i)
            {
                // Case i pairs trait i / 3 with approach i % 3, the same grid the click areas and
                // StatCascade use.
                default: skill = CCForce * CCAttack; break;
                case 1: skill = CCForce * CCDefense; break;
                case 2: skill = CCForce * CCUtility; break;
                case 3: skill = CCGuile * CCAttack; break;
                case 4: skill = CCGuile * CCDefense; break;
                case 5: skill = CCGuile * CCUtility; break;
                case 6: skill = CCMagic * CCAttack; break;
                case 7: skill = CCMagic * CCDefense; break;
                case 8: skill = CCMagic * CCUtility; break;
            }
            // lvl is the first threshold above the skill. A skill of 121 (11 × 11, ten points on
            // Fight) is not below 50 or 120 but is below 280, so lvl is 3.
            for (int j = 0; j < xp.Length; j++)
            {
                if (skill < xp[j])
                {
                    lvl = j;
                    break;
                }
            }
            // The black cover shrinks as progress fills the step: a skill of 6 gives r = 6 / 50 =
            // 0.12 and a cover width of 0.44; at 121 r = 1 / 160 and the cover is almost full
            // width.
            if (lvl > 0)
            {
                float total = xp[lvl] - xp[lvl - 1];
                float progress = skill - xp[lvl - 1];
                float r = progress / total;
                LevelUpGameObject[index].GetComponent<tk2dSprite>().transform.localScale = new Vector3((1 - r) * 0.5f, 0.5f, 1);
                LevelUpGameObject[index].GetComponent<tk2dSprite>().color = Color.black;
            }
            else
            {
                LevelUpGameObject[index].GetComponent<tk2dSprite>().transform.localScale = new Vector3(0.5f, 0.5f, 1);
                LevelUpGameObject[index].GetComponent<tk2dSprite>().color = Color.black;
            }
            for (int j = 0; j < 6; j++)
            {
                int gx = 24 + i * 10 + j;
                tk2dSprite sp = LevelUpGameObject[gx].GetComponent<tk2dSprite>();
                int lastspr = sp.spriteId;
                // Pips below lvl - 1 are lit, so lvl 3 lights the first two; that is how two
                // skills at first level appear.
                if (lvl > 0 && j < lvl - 1)
                {
                    sp.SetSprite(109);
                    sp.color = Color.white;
                }
                else
                {
                    sp.SetSprite(97);
                    sp.color = Color.gray;
                }
                // A pip that just changed from unlit to lit gets a spark, and one sound plays for
                // the whole refresh.
                if (sp.spriteId == 109 && lastspr == 97)
                {
                    Instantiate(smallSpark, sp.transform.position + new Vector3(0, 0, -1), Quaternion.identity);
                    sfx = true;
                }
            }
        }
        if (sfx)
        {
            gaudio.PlaySFX(13, 0.6f, 1, 0, 0, true);
        }

        string allegedCriminal = ((criminal)CCCrime).ToString();
        if (CCGuilt)
        {
            // Admitted crimes map to a personal skill name; the label text is later parsed as a
            // skill by UpdatePanelHitTest.
            switch (allegedCriminal)
            {
                case "Murderer":
                case "Assaulter":
                case "Rioter":
                    LevelUpGameObject[2].GetComponent<TextMesh>().text = "Violent"; break;
                case "Thief":
                case "Bandit":
                case "Racketeer":
                case "Profiteer":
                case "Extortionist":
                    LevelUpGameObject[2].GetComponent<TextMesh>().text = "Frugal"; break;
                case "Heretic":
                case "Apostate":
                case "Blasphemer":
                case "Desecrator":
                    LevelUpGameObject[2].GetComponent<TextMesh>().text = "Godless"; break;
                case "Miscegenator":
                case "Indecent":
                case "Buggerer":
                    LevelUpGameObject[2].GetComponent<TextMesh>().text = "Impassioned"; break;
                case "Conspirator":
                case "Traitor":
                case "Deserter":
                case "Vandal":
                    LevelUpGameObject[2].GetComponent<TextMesh>().text = "Detached"; break;
                case "Fraudster":
                case "Blackmailer":
                case "Forger":
                case "Quack":
                    LevelUpGameObject[2].GetComponent<TextMesh>().text = "Opportunist"; break;
                case "Rapist":
                case "Kidnapper":
                case "Slaver":
                case "Abductor":
                    LevelUpGameObject[2].GetComponent<TextMesh>().text = "Heartless"; break;
                case "Arsonist":
                case "Maledicus":
                case "Necromancer":
                case "Cannibal":
                    LevelUpGameObject[2].GetComponent<TextMesh>().text = "Touched"; break;
            }
        }
        else
        {
            LevelUpGameObject[2].GetComponent<TextMesh>().text = "Innocent";
        }
        // The title gets "Alleged" when the personal skill reads "Innocent", which happens when
        // the crime was denied.
        if (LevelUpGameObject[2].GetComponent<TextMesh>().text == "Innocent")
        {
            LevelUpGameObject[0].GetComponent<TextMesh>().text += "Alleged " + allegedCriminal;
        }
        else
        {
            LevelUpGameObject[0].GetComponent<TextMesh>().text += allegedCriminal;
        }
        LevelUpGameObject[15].GetComponent<TextMesh>().text = "Force\n" + CCForce;
        LevelUpGameObject[16].GetComponent<TextMesh>().text = "Guile\n" + CCGuile;
        LevelUpGameObject[17].GetComponent<TextMesh>().text = "Magic\n" + CCMagic;
        LevelUpGameObject[18].GetComponent<TextMesh>().text = "Attack\n" + CCAttack;
        LevelUpGameObject[19].GetComponent<TextMesh>().text = "Defense\n" + CCDefense;
        LevelUpGameObject[20].GetComponent<TextMesh>().text = "Utility\n" + CCUtility;
        LevelUpGameObject[21].GetComponent<TextMesh>().text = "Fight\n" + CCForce * CCAttack;
        LevelUpGameObject[31].GetComponent<TextMesh>().text = "Guard\n" + CCForce * CCDefense;
        LevelUpGameObject[41].GetComponent<TextMesh>().text = "Labour\n" + CCForce * CCUtility;
        LevelUpGameObject[51].GetComponent<TextMesh>().text = "Hunt\n" + CCGuile * CCAttack;
        LevelUpGameObject[61].GetComponent<TextMesh>().text = "Dodge\n" + CCGuile * CCDefense;
        LevelUpGameObject[71].GetComponent<TextMesh>().text = "Thwart\n" + CCGuile * CCUtility;
        LevelUpGameObject[81].GetComponent<TextMesh>().text = "Blast\n" + CCMagic * CCAttack;
        LevelUpGameObject[91].GetComponent<TextMesh>().text = "Ward\n" + CCMagic * CCDefense;
        LevelUpGameObject[101].GetComponent<TextMesh>().text = "Weave\n" + CCMagic * CCUtility;

        // With every stat at 1 this gives 1 + 2 + 1 + 2 + 1 + 1 + 15 = 23. Ten points on Fight
        // (Attack 11, Force 11) give 11 + 2 + 1 + 22 + 1 + 1 + 15 = 53, since Guard (11) is below
        // 120 and Labour (11) below 1200.
        int hp = CCAttack + CCDefense * 2 + CCUtility + CCForce * 2 + CCGuile + CCMagic;

        if (CCDefense * CCForce >= xp[2])
            hp += (int)CCLevel;
        if (CCUtility * CCForce >= xp[5])
            hp += (int)CCLevel;
        hp += 15;
        LevelUpGameObject[8].GetComponent<TextMesh>().text = "HP : " + hp;
        // Move is 6, plus 1 once Hunt reaches 280.
        CCMove = 6;
        if (CCGuile * CCAttack >= xp[3])
            CCMove++;
        LevelUpGameObject[9].GetComponent<TextMesh>().text = "Move : " + CCMove;
        // Carry is 2, plus 1 each for Labour at 280, Thwart at 120 and Weave at 1200.
        CCCarry = 2;
        if (CCForce * CCUtility >= xp[3])
            CCCarry++;
        if (CCGuile * CCUtility >= xp[2])
            CCCarry++;
        if (CCMagic * CCUtility >= xp[5])
            CCCarry++;
        LevelUpGameObject[10].GetComponent<TextMesh>().text = "Carry : " + CCCarry;
    }
    /// <summary>
    /// Hover help for the aptitude panel: raycasts from the main camera each frame and fills the
    /// readout by the name of the object under the mouse.
    /// </summary>
    private void UpdatePanelHitTest()
    {
        Ray ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.name.Substring(0, 3) == "hit")
        {
            highlight.enableEmission = true;
            int stat = Array.IndexOf(LevelUpGameObject, hit.collider.gameObject) - 120;
            highlight.transform.position = LevelUpGameObject[120 + stat].transform.position + new Vector3(18, -90, 0);
            switch (hit.collider.gameObject.name)
            {
                default:
                    LevelUpGameObject[130].GetComponent<TextMesh>().text = "FIGHT improves your melee damage, and helps you cripple and kill your enemies faster.\nImproving FIGHT grants 3hp."; break;
                case "hit_1":
                    LevelUpGameObject[130].GetComponent<TextMesh>().text = "GUARD reduces incoming damage, and makes enemy attacks less effective.\nImproving GUARD grants 4hp."; break;
                case "hit_2":
                    LevelUpGameObject[130].GetComponent<TextMesh>().text = "LABOUR is used to perform strength or endurance-based tasks.\nRequires skill \"HARDWORKING\" to attempt. Improving LABOUR grants 3hp."; break;
                case "hit_3":
                    LevelUpGameObject[130].GetComponent<TextMesh>().text = "HUNT improves the frequency and power of critical hits with both weapons and magic,\nas well as improving your combat initiative. Improving HUNT grants 2hp."; break;
                case "hit_4":
                    LevelUpGameObject[130].GetComponent<TextMesh>().text = "DODGE is used to entirely avoid damage from both weapons and magic, and improves combat initiative. \nImproving DODGE grants 3hp."; break;
                case "hit_5":
                    LevelUpGameObject[130].GetComponent<TextMesh>().text = "THWART is used to perform tasks requiring dexterity and improvisation, and improves combat initiative. \nRequires skill \"CRAFTY\" to attempt. Improving THWART grants 2hp."; break;
                case "hit_6":
                    LevelUpGameObject[130].GetComponent<TextMesh>().text = "BLAST spells attack from a range and apply status effects to both enemies and allies.\nImproving BLAST grants 2hp."; break;
                case "hit_7":
                    LevelUpGameObject[130].GetComponent<TextMesh>().text = "WARD is used to resist and counter offensive magic, and WARD spells heal and invigorate allies.\nImproving WARD grants 3hp."; break;
                case "hit_8":
                    LevelUpGameObject[130].GetComponent<TextMesh>().text = "WEAVE is used to perform magical or academic tasks. \nRequires skill \"RITUALIST\" to attempt. Improving WEAVE grants 2hp."; break;
            }
        }
        else if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.name.Substring(0, 3) == "Ski")
        {
            highlight.enableEmission = false;
            // Pip names are "Skill " plus a number, so "Skill 17" gives 17 after the first six
            // characters; the number is read as a skillname, whose name is then parsed as a skill
            // to look up its description.
            int index = int.Parse(hit.collider.gameObject.name.Substring(6, hit.collider.gameObject.name.Length - 6));
            string name = ((skillname)index).ToString();
            skill sk = (skill)Enum.Parse(typeof(skill), name, true);
            LevelUpGameObject[130].GetComponent<TextMesh>().text = MapExplore.LookupSkillDescription(sk);
        }
        else if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.name == "PersonalSkill")
        {
            highlight.enableEmission = false;
            // The personal skill label is parsed as a skill name, so its text must match a skill.
            string n = LevelUpGameObject[2].GetComponent<TextMesh>().text.Split('\n')[0];
            skill sk = (skill)Enum.Parse(typeof(skill), n, true);
            LevelUpGameObject[130].GetComponent<TextMesh>().text = MapExplore.LookupSkillDescription(sk);
        }
        else if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.name == "Alignment")
        {
            highlight.enableEmission = false;
            string lawful = string.Empty;
            int xy = LevelUpGameObject[1].GetComponent<tk2dSprite>().spriteId;
            // Alignment sprite 121 reads Neutral and 122 Chaotic; the default sprite 120 reads
            // Lawful.
            switch (xy)
            {
                default:
                    lawful = "Lawful\nYou understand the value of rules, and actively follow and respect them.\nYou are not comfortable in close company with lawless criminals."; break;
                case 121:
                    lawful = "Neutral\nYou understand that rules are subject to interpretation, and not necessarily iron-clad.\nYou can get along with just about anybody, with a little effort."; break;
                case 122:
                    lawful = "Chaotic\nYou understand the meaninglessness of rules, and act on your own conscience.\nYou are not comfortable in close company with law-abiding sheep."; break;
            }
            LevelUpGameObject[130].GetComponent<TextMesh>().text = lawful;
        }
        else
        {
            highlight.enableEmission = false;
            LevelUpGameObject[130].GetComponent<TextMesh>().text = "You can gain up to two skills at first level, either in the same trait, or in two traits that share an axis.\nYou will have more points to spend each time you gain a level.";
        }
    }
    /// <summary>
    /// Idle animation of the player figure: about every 0.05 s it advances three wave phases and
    /// poses actorBase by CCAnim. It keeps running through the later stages, so the figure stays
    /// animated after the editor closes.
    /// </summary>
    private IEnumerator AnimateSprites()
    {
        // Offset of the figure from CCPanel at the moment animation starts; later poses are
        // computed around it.
        Vector3 origLoc = actorBase.transform.position - actorBase.transform.parent.transform.position;
        while (true)
        {
            if (!showFileList)
            {
                Vector3 loc;
                // After the editor closes actorBase is detached, so the pose is anchored at
                // screenhalf.x instead of the panel.
                if (actorBase.transform.parent == null)
                    loc = new Vector3(screenhalf.x, 0, 50) + origLoc;
                else
                    loc = actorBase.transform.parent.transform.position + origLoc;
                // The slow, middle and fast phases advance 8, 12 and 16 units per second.
                timer[0] = (timer[0] + Time.deltaTime * 8) % 360;
                float slowSin = Mathf.Sin(timer[0]);
                float slowSinOff = Mathf.Sin((timer[0] + 90) % 360);
                timer[1] = (timer[1] + Time.deltaTime * 12) % 360;
                float midSin = Mathf.Sin(timer[1]);
                float midSinOff = Mathf.Sin((timer[1] + 90) % 360);
                timer[2] = (timer[2] + Time.deltaTime * 16) % 360;
                float fastSin = Mathf.Sin(timer[2]);
                float fastSinOff = Mathf.Sin((timer[2] + 90) % 360);
                switch (CCAnim)
                {
                    default:
                        actorBase.transform.position = loc + new Vector3(0.5f, 0.5f, 0);
                        actorBase.transform.rotation = Quaternion.identity;
                        actorBase.transform.localScale = new Vector3(1, -1, 1);
                        break;
                    case 1:
                        actorBase.transform.rotation = Quaternion.identity * Quaternion.Euler(0, 0, midSin * 0.5f);
                        actorBase.transform.position = loc + new Vector3(midSinOff * 1.5f, 0, 0);
                        actorBase.transform.localScale = new Vector3((1.02f - Mathf.Abs(midSinOff) * 0.02f), (1.02f + Mathf.Abs(midSinOff) * 0.02f) * -1, 1); break;
                    case 2:
                        actorBase.transform.position = loc;
                        actorBase.transform.rotation = Quaternion.identity;
                        actorBase.transform.localScale = new Vector3((1.03f + slowSinOff * 0.03f), (1.03f - slowSin * 0.03f) * -1, 1);
                        break;
                    case 3:
                        actorBase.transform.position = loc + new Vector3(fastSin * 2, Mathf.Abs(fastSin) * 2, 0);
                        actorBase.transform.rotation = Quaternion.identity;
                        actorBase.transform.localScale = new Vector3((1.02f + Mathf.Abs(fastSin) * 0.02f), (1.02f - Mathf.Abs(fastSin) * 0.02f) * -1, 1);
                        break;
                    case 4:
                        actorBase.transform.position = loc;
                        actorBase.transform.rotation = Quaternion.identity * Quaternion.Euler(0, 0, fastSin * -1);
                        actorBase.transform.localScale = new Vector3((1.02f - Mathf.Abs(fastSinOff) * 0.02f), (1.03f + Mathf.Abs(fastSinOff) * 0.03f) * -1, 1);
                        break;
                    case 5:
                        // Jitter fires only when the roll lands outside ±18, about one pose in
                        // ten, and then moves the figure by up to about two pixels.
                        float rnd = UnityEngine.Random.Range(-20f, 20f);
                        if (Mathf.Abs(rnd) <= 18) rnd = 0;
                        actorBase.transform.position = loc + new Vector3(rnd / 10 * fastSin, (rnd / 10) * slowSin, 0);
                        actorBase.transform.rotation = Quaternion.identity;
                        actorBase.transform.localScale = new Vector3(1, -1, 1);
                        break;
                    case 6:
                        actorBase.transform.position = loc;
                        actorBase.transform.rotation = Quaternion.identity;
                        actorBase.transform.localScale = new Vector3((1.02f - Mathf.Abs(fastSin) * 0.02f), (1.03f + Mathf.Abs(fastSin) * 0.03f) * -1, 1);
                        break;
                    case 7:
                        actorBase.transform.position = loc + new Vector3(slowSinOff * 2, 0, 0);
                        actorBase.transform.rotation = Quaternion.identity * Quaternion.Euler(0, 0, slowSin); ;
                        actorBase.transform.localScale = new Vector3((1.02f - fastSinOff * 0.02f), (1.02f + fastSinOff * 0.02f) * -1, 1);
                        break;
                    case 8:
                        // Animation 8 sets no position, so the figure keeps its last one.
                        actorBase.transform.rotation = Quaternion.identity * Quaternion.Euler(0, 0, slowSinOff);
                        actorBase.transform.localScale = new Vector3((1.02f + slowSinOff * 0.02f), (1.02f - slowSin * 0.02f) * -1, 1); break;
                    case 9:
                        // Animation 9 also pulses the figure's alpha between 0.8 and 1.2.
                        actorBase.color = new Color(actorBase.color.r, actorBase.color.g, actorBase.color.b, 1 - midSin * 0.2f);
                        actorBase.transform.position = loc + new Vector3(fastSinOff * 2, slowSin * -8 - 4, 0);
                        actorBase.transform.rotation = Quaternion.identity;
                        actorBase.transform.localScale = new Vector3((1.05f + fastSin * 0.1f), (0.98f - slowSin * 0.06f) * -1, 1); break;
                }
                // Every pose is doubled in scale after being set; the negative y scale in each
                // case flips the sprite vertically.
                actorBase.transform.localScale *= 2;
            }
            yield return new WaitForSeconds(0.05f);
        }
    }
    /// <summary>
    /// The whole scene as one coroutine. A stage with a choice follows the same pattern: build
    /// CCPanel one screen to the right, slide it to centre with ready false, set ready, wait for
    /// nextStep, clear it, slide out and destroy; text stages wait for ScrollText and then a fresh
    /// Return or click.
    /// </summary>
    private IEnumerator SetupScene()
    {
        gaudio.PlayMusic(musicIndex, 1, 0);

        // Full-screen quad at z 100 for the background material; the overlay and blackout quads
        // below use the same vertex and UV layout at z 90 and z 1.
        Vector3[] meshVerts = new Vector3[4];
        meshVerts[0] = new Vector3(0, -1, 100);
        meshVerts[1] = new Vector3(Screen.width, -1, 100);
        meshVerts[2] = new Vector3(0, Screen.height, 100);
        meshVerts[3] = new Vector3(Screen.width, Screen.height, 100);
        int[] meshTris = new int[6];
        meshTris[0] = 0;
        meshTris[1] = 2;
        meshTris[2] = 1;
        meshTris[3] = 1; ;
        meshTris[4] = 2;
        meshTris[5] = 3;
        Vector3[] meshNorms = new Vector3[4];
        meshNorms[0] = Vector3.up;
        meshNorms[1] = Vector3.up;
        meshNorms[2] = Vector3.up;
        meshNorms[3] = Vector3.up;
        Vector2[] meshUVs = new Vector2[4];
        meshUVs[0] = new Vector2(0, 1);
        meshUVs[1] = new Vector2(1, 1);
        meshUVs[2] = new Vector2(0, 0);
        meshUVs[3] = new Vector2(1, 0);
        Color32[] meshVCols = new Color32[4];
        meshVCols[0] = Color.white;
        meshVCols[1] = Color.white;
        meshVCols[2] = Color.white;
        meshVCols[3] = Color.white;

        Mesh mesh = new Mesh();
        mesh.vertices = meshVerts;
        mesh.triangles = meshTris;
        mesh.normals = meshNorms;
        mesh.uv = meshUVs;
        mesh.colors32 = meshVCols;

        GameObject go = new GameObject("TitleBackground");
        MeshFilter backgroundMF = go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        go.renderer.material = bgMat;
        backgroundMF.mesh = mesh;

        meshVerts = new Vector3[4];
        meshVerts[0] = new Vector3(0, -1, 90);
        meshVerts[1] = new Vector3(Screen.width, -1, 90);
        meshVerts[2] = new Vector3(0, Screen.height, 90);
        meshVerts[3] = new Vector3(Screen.width, Screen.height, 90);
        meshTris = new int[6];
        meshTris[0] = 0;
        meshTris[1] = 2;
        meshTris[2] = 1;
        meshTris[3] = 1; ;
        meshTris[4] = 2;
        meshTris[5] = 3;
        meshNorms = new Vector3[4];
        meshNorms[0] = Vector3.up;
        meshNorms[1] = Vector3.up;
        meshNorms[2] = Vector3.up;
        meshNorms[3] = Vector3.up;
        meshUVs = new Vector2[4];
        meshUVs[0] = new Vector2(0, 1);
        meshUVs[1] = new Vector2(1, 1);
        meshUVs[2] = new Vector2(0, 0);
        meshUVs[3] = new Vector2(1, 0);
        meshVCols = new Color32[4];
        meshVCols[0] = Color.white;
        meshVCols[1] = Color.white;
        meshVCols[2] = Color.white;
        meshVCols[3] = Color.white;

        mesh = new Mesh();
        mesh.vertices = meshVerts;
        mesh.triangles = meshTris;
        mesh.normals = meshNorms;
        mesh.uv = meshUVs;
        mesh.colors32 = meshVCols;

        go = new GameObject("TitleOverlay");
        MeshFilter overlayMF = go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        go.renderer.material = olMat;
        overlayMF.mesh = mesh;

        meshVerts = new Vector3[4];
        meshVerts[0] = new Vector3(0, -1, 1);
        meshVerts[1] = new Vector3(Screen.width, -1, 1);
        meshVerts[2] = new Vector3(0, Screen.height, 1);
        meshVerts[3] = new Vector3(Screen.width, Screen.height, 1);
        meshTris = new int[6];
        meshTris[0] = 0;
        meshTris[1] = 2;
        meshTris[2] = 1;
        meshTris[3] = 1; ;
        meshTris[4] = 2;
        meshTris[5] = 3;
        meshNorms = new Vector3[4];
        meshNorms[0] = Vector3.up;
        meshNorms[1] = Vector3.up;
        meshNorms[2] = Vector3.up;
        meshNorms[3] = Vector3.up;
        meshUVs = new Vector2[4];
        meshUVs[0] = new Vector2(0, 1);
        meshUVs[1] = new Vector2(1, 1);
        meshUVs[2] = new Vector2(0, 0);
        meshUVs[3] = new Vector2(1, 0);
        meshVCols = new Color32[4];
        meshVCols[0] = Color.white;
        meshVCols[1] = Color.white;
        meshVCols[2] = Color.white;
        meshVCols[3] = Color.white;

        mesh = new Mesh();
        mesh.vertices = meshVerts;
        mesh.triangles = meshTris;
        mesh.normals = meshNorms;
        mesh.uv = meshUVs;
        mesh.colors32 = meshVCols;

        go = new GameObject("TitleBlackout");
        MeshFilter blackoutMF = go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        go.renderer.material = boMat;
        blackoutMF.mesh = mesh;

        // The blackout starts opaque so the scene opens in black.
        boMat.color = Color.black;

        // fade background in 
        float fadeSpeed = 0.025f;
        Color workCol = Color.black;

        yield return new WaitForSeconds(1f);
        // Alpha drops by 0.025 per wait of about 1/60 s, around 40 steps, then is set to clear
        // exactly.
        while (boMat.color != Color.clear)
        {
            workCol = boMat.color;
            workCol = new Color(0, 0, 0, workCol.a - fadeSpeed);
            boMat.color = workCol;
            yield return new WaitForSeconds(0.016666668f);
        }
        boMat.color = Color.clear;
        
        // character creation
        // intro text
        string preText = string.Empty;
        int scrollTextWidth = 800;
        Vector3 scrollTextPosition = new Vector3(250, 20, 80);

        preText = "The door creaks open, and a guard takes you by the arm. Expressionless, he takes you into a dim courtroom and leads you up to a podium where you stand alone before a row of white wigs and black robes.";
        TextMesh scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        // After the text finishes, the stage waits for a new Return or click before moving on.
        while (!Input.GetKeyDown(KeyCode.Return) && !Input.GetMouseButtonDown(0))
        {
            yield return new WaitForSeconds(0);
        }
        Destroy(scrollText.gameObject);

        preText = "A hush falls over the assembly, and the judge speaks, \n\n\"Take record of the defendant's likeness for the court archives.\"";
        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        while (!Input.GetKeyDown(KeyCode.Return) && !Input.GetMouseButtonDown(0))
        {
            yield return new WaitForSeconds(0);
        }
        GameObject CCPanel = new GameObject();
        // Panels are built one screen to the right and later slid to screenhalf.x.
        CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
        // The judge's text rides on the panel and is destroyed once the panel has slid in.
        scrollText.transform.parent = CCPanel.transform;
        TextMesh tm = PGUI.MakeLabel("label", CCPanel.transform.position + new Vector3(0, 10, -40), "Record your likeness", 2, 500, false, TextAnchor.UpperCenter);
        tm.color = Color.gray;
        tm.transform.parent = CCPanel.transform;
        // The player figure is created on the panel; it is detached when the editor closes and
        // stays on screen for the rest of the scene.
        actorBase = sprite.MakeSprite("spriteBase", CCPanel.transform.position + new Vector3(-520, 610, 0), 0, 0, Color.white, 2);
        actorBase.transform.parent = CCPanel.transform;
        spotLight = sprite.MakeSprite("Spotlight", CCPanel.transform.position + new Vector3(-520, 642, 1), 7, 298, new Color(1, 1, 1, 0.5f));
        spotLight.transform.parent = CCPanel.transform;
        tm = PGUI.MakeLabel("ClearOutfit", CCPanel.transform.position + new Vector3(-610, 680, 0), "Clear Outfit", 2, 120, false, TextAnchor.UpperLeft);
        tm.gameObject.AddComponent<tk2dButton>().targetScale = 1;
        tm.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_ClearOutfit);
        tm.transform.parent = CCPanel.transform;
        tm = PGUI.MakeLabel("LoadOutfit", CCPanel.transform.position + new Vector3(-380, 680, 0), "Load Outfit", 2, 120, false, TextAnchor.UpperLeft);
        tm.gameObject.AddComponent<tk2dButton>().targetScale = 1;
        tm.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_LoadOutfit);
        tm.transform.parent = CCPanel.transform;
        tm = PGUI.MakeLabel("Proceed", CCPanel.transform.position + new Vector3(300, 10, 0), "Proceed with the Trial", 2, 150, false, TextAnchor.UpperLeft);
        tm.gameObject.AddComponent<tk2dButton>().targetScale = 1;
        tm.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_Proceed);
        tm.transform.parent = CCPanel.transform;

        tm = PGUI.MakeLabel("label", CCPanel.transform.position + new Vector3(-630, 10, 0), "Body Type", 2, 500, false, TextAnchor.UpperLeft);
        tm.color = Color.gray;
        tm.transform.parent = CCPanel.transform;
        // Text buttons are laid out three per line, 80 units apart and 20 lines high; Man button 4
        // sits at x -610 + 80, y 40 + 20.
        int perLine = 3;
        int width = 80;
        int height = 20;
        tk2dUIItem[] gps = new tk2dUIItem[6];
        for (int i = 0; i < 6; i++)
        {
            gps[i] = MakeTextButton(CCPanel.transform.position + new Vector3(-610 + width * (i % perLine), 40 + (i / perLine) * height, 0), "Man" + i, 1, CCPanel);
            bodyButtonList[i] = gps[i].GetComponent<TextMesh>();
        }
        // Man buttons are wired to body handlers 0–5; the Wom and Orc groups below take 6–11 and
        // 12–23.
        gps[0].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton0);
        gps[1].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton1);
        gps[2].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton2);
        gps[3].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton3);
        gps[4].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton4);
        gps[5].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton5);
        gps = new tk2dUIItem[6];
        for (int i = 0; i < 6; i++)
        {
            gps[i] = MakeTextButton(CCPanel.transform.position + new Vector3(-610 + width * (i % perLine), 80 + (i / perLine) * height, 0), "Wom" + i, 1, CCPanel);
            bodyButtonList[i + 6] = gps[i].GetComponent<TextMesh>();
        }
        gps[0].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton6);
        gps[1].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton7);
        gps[2].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton8);
        gps[3].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton9);
        gps[4].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton10);
        gps[5].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton11);
        gps = new tk2dUIItem[12];
        for (int i = 0; i < 12; i++)
        {
            gps[i] = MakeTextButton(CCPanel.transform.position + new Vector3(-610 + width * (i % perLine), 120 + (i / perLine) * height, 0), "Orc" + i, 1, CCPanel);
            bodyButtonList[i + 12] = gps[i].GetComponent<TextMesh>();
        }
        gps[0].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton12);
        gps[1].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton13);
        gps[2].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton14);
        gps[3].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton15);
        gps[4].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton16);
        gps[5].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton17);
        gps[6].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton18);
        gps[7].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton19);
        gps[8].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton20);
        gps[9].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton21);
        gps[10].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton22);
        gps[11].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_bodyButton23);
        tm = PGUI.MakeLabel("label", CCPanel.transform.position + new Vector3(-630, 200, 0), "Skintone", 2, 500, false, TextAnchor.UpperLeft);
        tm.color = Color.gray;
        tm.transform.parent = CCPanel.transform;
        // Skin swatches call skin handlers 0–3, and the hue swatches below call handlers 8–11.
        skinButtonList[0] = MakeButton(CCPanel.transform.position + new Vector3(-585, 243, 0), "SwatchPips/0", 284, CCPanel).GetComponent<tk2dSprite>();
        skinButtonList[0].GetComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_skinButton0);
        skinButtonList[1] = MakeButton(CCPanel.transform.position + new Vector3(-535, 243, 0), "SwatchPips/1", 285, CCPanel).GetComponent<tk2dSprite>();
        skinButtonList[1].GetComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_skinButton1);
        skinButtonList[2] = MakeButton(CCPanel.transform.position + new Vector3(-485, 243, 0), "SwatchPips/2", 286, CCPanel).GetComponent<tk2dSprite>();
        skinButtonList[2].GetComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_skinButton2);
        skinButtonList[3] = MakeButton(CCPanel.transform.position + new Vector3(-435, 243, 0), "SwatchPips/3", 287, CCPanel).GetComponent<tk2dSprite>();
        skinButtonList[3].GetComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_skinButton3);

        tm = PGUI.MakeLabel("label", CCPanel.transform.position + new Vector3(-630, 260, 0), "Skin Hue", 2, 500, false, TextAnchor.UpperLeft);
        tm.color = Color.gray;
        tm.transform.parent = CCPanel.transform;
        hueButtonList[0] = MakeButton(CCPanel.transform.position + new Vector3(-585, 303, 0), "SwatchPips/8", 292, CCPanel).GetComponent<tk2dSprite>();
        hueButtonList[0].GetComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_skinButton8);
        hueButtonList[1] = MakeButton(CCPanel.transform.position + new Vector3(-535, 303, 0), "SwatchPips/9", 293, CCPanel).GetComponent<tk2dSprite>();
        hueButtonList[1].GetComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_skinButton9);
        hueButtonList[2] = MakeButton(CCPanel.transform.position + new Vector3(-485, 303, 0), "SwatchPips/10", 294, CCPanel).GetComponent<tk2dSprite>();
        hueButtonList[2].GetComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_skinButton10);
        hueButtonList[3] = MakeButton(CCPanel.transform.position + new Vector3(-435, 303, 0), "SwatchPips/11", 295, CCPanel).GetComponent<tk2dSprite>();
        hueButtonList[3].GetComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_skinButton11);

        tm = PGUI.MakeLabel("label", CCPanel.transform.position + new Vector3(-630, 320, 0), "Idle Animation", 2, 500, false, TextAnchor.UpperLeft);
        tm.color = Color.gray;
        tm.transform.parent = CCPanel.transform;
        gps = new tk2dUIItem[9];
        for (int i = 0; i < 9; i++)
        {
            gps[i] = MakeTextButton(CCPanel.transform.position + new Vector3(-610 + width * (i % perLine), 350 + (i / perLine) * height, 0), "Anim" + i, 1, CCPanel);
            animButtonList[i] = gps[i].GetComponent<TextMesh>();
        }
        gps[0].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_animButton0);
        gps[1].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_animButton1);
        gps[2].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_animButton2);
        gps[3].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_animButton3);
        gps[4].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_animButton4);
        gps[5].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_animButton5);
        gps[6].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_animButton6);
        gps[7].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_animButton7);
        gps[8].OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_animButton8);


        // Forty list rows 16 units apart; each row has a label, a colour swatch, up, down and
        // delete buttons, each bound to the handler that maps its row back to a list index.
        for (int i = 0; i < 40; i++)
        {
            int next = 8;
            listLabels[i] = PGUI.MakeLabel("layer" + i, CCPanel.transform.position + new Vector3(-360, next + 16 * i, 0), "KnuckleGlove Right", 1, 100, false, TextAnchor.UpperLeft);
            listLabels[i].transform.parent = CCPanel.transform;
            listSwatches[i] = sprite.MakeSprite("swatch", CCPanel.transform.position + new Vector3(-380, next + 16 * i, 0), 9, 225, Color.white);
            listSwatches[i].gameObject.AddComponent<tk2dButton>().targetScale = 1;
            listSwatches[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_RecolorSlot);
            listSwatches[i].transform.parent = CCPanel.transform;
            listUp[i] = sprite.MakeSprite("upButton", CCPanel.transform.position + new Vector3(-232, next + 16 * i, 0), 9, 281);
            listUp[i].gameObject.AddComponent<tk2dButton>().targetScale = 1;
            listUp[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_SwapWithPrevious);
            listUp[i].transform.parent = CCPanel.transform;
            listDown[i] = sprite.MakeSprite("downButton", CCPanel.transform.position + new Vector3(-216, next + 16 * i, 0), 9, 309);
            listDown[i].gameObject.AddComponent<tk2dButton>().targetScale = 1;
            listDown[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_SwapWithNext);
            listDown[i].transform.parent = CCPanel.transform;
            listDelete[i] = sprite.MakeSprite("deleteButton", CCPanel.transform.position + new Vector3(-200, next + 16 * i, 0), 9, 337);
            listDelete[i].gameObject.AddComponent<tk2dButton>().targetScale = 1;
            listDelete[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_ClearSlot);
            listDelete[i].transform.parent = CCPanel.transform;
        }
        for (int i = 0; i < 80; i++)
        {
            // Two blocks of four rows by ten: entries 0–39 on the left and 40–79 shifted 240 right
            // and 96 up, so entry 45 lands at x 480, y 70.
            paletteSwatches[i] = sprite.MakeSprite("palette", CCPanel.transform.position + new Vector3(120 + (i % 10) * 24 + (i / 40) * 240, 70 + (i / 10) * 24 + (i / 40) * -96, 0), 9, 796 + i);
            paletteSwatches[i].scale = new Vector3(1.5f, 1.5f, 1);
            paletteSwatches[i].transform.parent = CCPanel.transform;
            tk2dButton workbut = paletteSwatches[i].gameObject.AddComponent<tk2dButton>();
            workbut.targetScale = 1;
            paletteSwatches[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_ReturnSelf);
        }
        // The cursor starts on swatch 0, while currentColor starts as white until a swatch is
        // clicked.
        paletteCursor = sprite.MakeAnimatedSprite("paletteCursor", paletteSwatches[0].transform.position + new Vector3(0, 0, -1), "SquareCursor", 1.5f);
        paletteCursor.transform.parent = CCPanel.transform;
        // Twelve mannequins per row, 68 apart, rows 112 apart; the last four (60–63) form a sixth
        // row moved 544 units further left.
        for (int i = 0; i < 64; i++)
        {
            int boost = 544;
            if (i < 60)
                boost = 0;
            mannequins[i] = sprite.MakeSprite("mannequin", CCPanel.transform.position + new Vector3(560 - i % 12 * 68 - boost, 580 - 112 * (i / 12), 0), 0, 306 + CCBody);
            mannequins[i].transform.parent = CCPanel.transform;
            mannequins[i].gameObject.AddComponent<tk2dButton>().targetScale = 1;
            mannequins[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_ReturnSelfMannequin);
        }
        for (int i = 0; i < 64; i++)
        {
            // Each catalogue image sits over its paired mannequin, 63 - i, offset by (40, 106).
            catalogue[i] = sprite.MakeSprite("catalogue", mannequins[63 - i].transform.position + new Vector3(40, 106, -10), 1, i * 24 + CCBody, currentColor);
            catalogue[i].transform.parent = CCPanel.transform;
        }

        // read filenames as outfit
        if (Directory.Exists(Application.dataPath + "/../Roster"))
        {
            // The Roster folder is created when missing so the portrait can be written into it at
            // the end.
            existingCharacterList = Directory.GetFiles(Application.dataPath + "/../Roster");
        }
        else
        {
            Directory.CreateDirectory(Application.dataPath + "/../Roster");
            existingCharacterList = new string[0];
        }
        // The label array is sized from the unfiltered listing; only the first goUntil entries are
        // filled.
        CharacterListLabels = new TextMesh[existingCharacterList.Length];
        List<string> hold = new List<string>();
        foreach (string x in existingCharacterList)
        {
            // Keeps files whose last three characters are "png" in any case.
            if (x.Substring(x.Length - 3, 3).ToLower() == "png")
                hold.Add(x);
        }
        existingCharacterList = new string[hold.Count];
        for (int i = 0; i < hold.Count; i++)
        {
            existingCharacterList[i] = hold[i];
        }
        int perColumn = 40;
        int columnWidth = 240;
        int goUntil = existingCharacterList.Length;
        // At most 200 names are listed, five columns of 40.
        if (existingCharacterList.Length > 200)
            goUntil = 200;
        for (int i = 0; i < goUntil; i++)
        {
            // Dropping the 4-character ".png" from the last path piece leaves the bare name.
            string[] words = existingCharacterList[i].Split('/', '\\');
            // Splitting on both slash kinds and dropping the last four characters turns
            // ".../Roster/Name.png" into "Name".
            string writename = words[words.Length - 1].Substring(0, words[words.Length - 1].Length - 4);

            CharacterListLabels[i] = PGUI.MakeLabel("charlist", CCPanel.transform.position + new Vector3(-630 + (i / perColumn) * columnWidth, 730 + (i % perColumn) * 16, 0), writename, 1, 100, false, TextAnchor.UpperLeft);
            CharacterListLabels[i].gameObject.AddComponent<tk2dButton>().targetScale = 1;
            CharacterListLabels[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_LoadThisOutfit);
            CharacterListLabels[i].transform.parent = CCPanel.transform;
        }
        tm = PGUI.MakeLabel("cancel", CCPanel.transform.position + new Vector3(-630, 1400, 0), "Cancel", 2, 100, false, TextAnchor.UpperLeft);
        tm.gameObject.AddComponent<tk2dButton>().targetScale = 1;
        tm.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_LoadOutfitCancel);
        tm.transform.parent = CCPanel.transform;
        tm = PGUI.MakeLabel("warning", CCPanel.transform.position + new Vector3(630, 1416, 0), "Roster limit is 200", 1, 100, false, TextAnchor.UpperRight);
        tm.transform.parent = CCPanel.transform;
        UpdateCharacterCreation();
        int start = (int)(Screen.width + screenhalf.x);
        int end = (int)screenhalf.x;
        float phase = 0;
        ready = false;
        // Slide-in: SmoothStep from one screen right to centre while phase grows by frame time, so
        // it takes about one second at any frame rate.
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        StartCoroutine(AnimateSprites());
        Destroy(scrollText.gameObject);
        ready = true;
        // Tracks showFileList so a slide starts only on the frame it changes: up 720 units to show
        // the file list, back to the saved position on cancel or load.
        bool oldShowFileList = showFileList;
        Vector3 originalPosition = CCPanel.transform.position;
        while (!nextStep)
        {
            if (oldShowFileList != showFileList)
            {
                if (showFileList)
                {
                    Vector3 target = CCPanel.transform.position + new Vector3(0, -720, 0);
                    StartCoroutine(SlideGameObject(CCPanel, CCPanel.transform.position, target, 0.25f));
                }
                else
                {
                    StartCoroutine(SlideGameObject(CCPanel, CCPanel.transform.position, originalPosition, 0.25f));
                }
            }
            oldShowFileList = showFileList;
            yield return new WaitForSeconds(0.016666668f);
        }
        nextStep = false;

        start = (int)screenhalf.x;
        end = (int)(Screen.width + screenhalf.x);
        // Detaching keeps the figure and spotlight on screen while the panel slides away and is
        // destroyed.
        actorBase.transform.parent = null;
        spotLight.transform.parent = null;
        ready = false;
        phase = 0;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        preText = "\"State your name for the court.\"";
        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        Destroy(CCPanel);
        CCPanel = new GameObject("CCPANEL");
        CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
        inputTextField = PGUI.MakeLabel("NameLabel", CCPanel.transform.position + new Vector3(0, 300, 0), CCName, 2, 500, false, TextAnchor.UpperCenter);
        inputTextField.alignment = TextAlignment.Center;
        inputTextField.transform.parent = CCPanel.transform;
        // Bracket sprites on either side of the name, half the label width plus 8 units from its
        // centre.
        tk2dSprite left = sprite.MakeSprite("left", inputTextField.transform.position + new Vector3((inputTextField.renderer.bounds.size.x + 16) * -0.5f, 16, 0), 7, 64);
        left.transform.parent = CCPanel.transform;
        tk2dSprite right = sprite.MakeSprite("left", inputTextField.transform.position + new Vector3((inputTextField.renderer.bounds.size.x + 16) * 0.5f, 16, 0), 7, 65);
        right.transform.parent = CCPanel.transform;

        tm = PGUI.MakeLabel("Proceed", CCPanel.transform.position + new Vector3(300, 10, 0), "Proceed with the Trial", 2, 150, false, TextAnchor.UpperLeft);
        tm.gameObject.AddComponent<tk2dButton>().targetScale = 1;
        tm.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_FinishedNaming);
        tm.transform.parent = CCPanel.transform;

        start = (int)(Screen.width + screenhalf.x);
        end = (int)screenhalf.x;
        ready = false;
        phase = 0;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        ready = true;
        inputName = true;
        // Naming loop: each frame it reshows the rejection text when badname was set, moves the
        // brackets to the current width, strips CCName to letters and trims it until the label is
        // no wider than 300 units.
        while (!nextStep)
        {
            if (badname)
            {
                Destroy(scrollText.gameObject);
                preText = "\"The archives hold a record of a\nnotorious criminal by that name already.\nState your full name for the court.\"\n\nThis name may be in use by an important character, or may be the name of someone already involved in one of your save files.";
                scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition + new Vector3(0, 0, 0), preText, 2, scrollTextWidth, true);
                StartCoroutine(ScrollText(scrollText));
                while (textScrolling)
                {
                    yield return new WaitForSeconds(0);
                }
                // Cleared only after the rejection text has finished typing, so the text is not
                // restarted every frame.
                badname = false;
            }
            left.transform.position = inputTextField.transform.position + new Vector3((inputTextField.renderer.bounds.size.x + 16) * -0.5f, 16, 0);
            right.transform.position = inputTextField.transform.position + new Vector3((inputTextField.renderer.bounds.size.x + 16) * 0.5f, 16, 0);
            CCName = Regex.Replace(CCName, "[^a-zA-Z]", string.Empty);
            // Removes the last character and updates the label until the label fits.
            while (inputTextField.renderer.bounds.size.x > 300)
            {
                CCName = CCName.Substring(0, CCName.Length - 1);
                inputTextField.text = CCName;
            }
            yield return new WaitForSeconds(0.016666668f);
        }
        inputName = false;
        ready = false;
        nextStep = false;
        scrollText.transform.parent = CCPanel.transform;
        // The name label moves to the camera beside the figure and stays visible for the rest of
        // the scene.
        inputTextField.transform.parent = cam.transform;
        inputTextField.transform.position = actorBase.transform.position + new Vector3(30, 60, 0);
        end = (int)(Screen.width + screenhalf.x);
        start = (int)screenhalf.x;
        phase = 0;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        Destroy(CCPanel);

        // select crime
        preText = "\"" + CCName + ", you stand accused before the court. Know you the charges brought against you?\"";
        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        Destroy(CCPanel);
        CCPanel = new GameObject("CCPANEL");
        CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
        crimeList = new TextMesh[31];
        for (int i = 0; i < 30; i++)
        {
            crimeList[i] = PGUI.MakeLabel("crime", CCPanel.transform.position + new Vector3(-340 + (i / 10) * 240, 160 + 36 * (i % 10), 0), ((crime)i).ToString(), 2, 200, false, TextAnchor.UpperLeft);
            crimeList[i].gameObject.AddComponent<tk2dButton>().targetScale = 1;
            crimeList[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_IdentifyCrime);
            crimeList[i].transform.parent = CCPanel.transform;
        }
        int cl = crimeList.Length - 1;
        crimeList[cl] = PGUI.MakeLabel("crime", CCPanel.transform.position + new Vector3(-100, 520, 0), "I know not", 2, 200, false, TextAnchor.UpperLeft);
        crimeList[cl].gameObject.AddComponent<tk2dButton>().targetScale = 1;
        crimeList[cl].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_IdentifyCrime);
        crimeList[cl].transform.parent = CCPanel.transform;

        tm = PGUI.MakeLabel("explanation", CCPanel.transform.position + new Vector3(-310, 660, 0), "This choice influences the availability of party members and personal traits.", 1, 600, true, TextAnchor.UpperCenter);
        tm.transform.parent = CCPanel.transform;

        start = (int)(Screen.width + screenhalf.x);
        end = (int)screenhalf.x;
        ready = false;
        phase = 0;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        ready = true;
        while (!nextStep)
        {
            yield return new WaitForSeconds(0.016666668f);
        }
        nextStep = false;
        end = (int)(Screen.width + screenhalf.x);
        start = (int)screenhalf.x;
        scrollText.transform.parent = CCPanel.transform;
        phase = 0;
        ready = false;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        preText = "\"" + DescribeCrime(CCCrime) + "\"";
        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));

        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        Destroy(CCPanel);
        CCPanel = new GameObject("CCPANEL");
        CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
        Plea = new TextMesh[2];
        // Both plea labels call ButtonHandler_Plea; index 0 is the guilty plea.
        Plea[0] = PGUI.MakeLabel("guilty", CCPanel.transform.position + new Vector3(0, 400, 0), "Tell the court I have committed " + ((crime)CCCrime).ToString().ToLower() + ".", 2, 100, false, TextAnchor.UpperCenter);
        Plea[0].transform.parent = CCPanel.transform;
        Plea[0].gameObject.AddComponent<tk2dButton>().targetScale = 1;
        Plea[0].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_Plea);

        Plea[1] = PGUI.MakeLabel("guilty", CCPanel.transform.position + new Vector3(0, 448, 0), "Tell the court I have not committed " + ((crime)CCCrime).ToString().ToLower() + ".", 2, 100, false, TextAnchor.UpperCenter);
        Plea[1].transform.parent = CCPanel.transform;
        Plea[1].gameObject.AddComponent<tk2dButton>().targetScale = 1;
        Plea[1].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_Plea);

        tm = PGUI.MakeLabel("explanation", CCPanel.transform.position + new Vector3(-310, 660, 0), "What you decide to plea influences the availability of party members and personal traits, as well as the player's alignment. Your plea is not necessarily truthful.", 1, 600, true, TextAnchor.UpperCenter);
        tm.transform.parent = CCPanel.transform;
        start = (int)(Screen.width + screenhalf.x);
        end = (int)screenhalf.x;
        phase = 0;
        ready = false;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        ready = true;
        while (!nextStep)
        {
            yield return new WaitForSeconds(0.016666668f);
        }
        end = (int)(Screen.width + screenhalf.x);
        start = (int)screenhalf.x;
        scrollText.transform.parent = CCPanel.transform;
        phase = 0;
        ready = false;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        Destroy(CCPanel);

        // judge response to statement
        CCPanel = new GameObject("CCPANEL");
        CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
        // The judge's reply depends only on the plea.
        if (CCPlea)
            preText = "\"Your admission of guilt is commendable, and the court will consider this in your judgement.\"";
        else
            preText = "\"You claim you are innocent, but the court has already heard the testimony of a most honourable witness against you. Your plea rings false, and the court notes your deception.\"";
        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        while (!Input.GetKeyDown(KeyCode.Return) && !Input.GetMouseButtonDown(0))
        {
            yield return new WaitForSeconds(0);
        }
        Destroy(scrollText.gameObject);

        yield return new WaitForSeconds(1f);
        gaudio.PlayMusic(6, 0, 4);

        preText = "\"" + CCName + ", the court has deliberated upon your fate.\"";
        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        while (!Input.GetKeyDown(KeyCode.Return) && !Input.GetMouseButtonDown(0))
        {
            yield return new WaitForSeconds(0);
        }
        Destroy(scrollText.gameObject);

        preText = "\"" + DescribeSentence((crime)CCCrime) + "\"";
        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        while (!Input.GetKeyDown(KeyCode.Return) && !Input.GetMouseButtonDown(0))
        {
            yield return new WaitForSeconds(0);
        }
        Destroy(scrollText.gameObject);


        preText = "\"You are hereby stripped of your citizenship and judged guilty. You shall be branded with your crime, and interned at The Stocks of Lukatt to await the execution of your sentence. \n\nMay God have mercy upon your soul.\"";

        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        while (!Input.GetKeyDown(KeyCode.Return) && !Input.GetMouseButtonDown(0))
        {
            yield return new WaitForSeconds(0);
        }

        end = (int)(Screen.width + screenhalf.x);
        start = (int)screenhalf.x;
        CCPanel.transform.position = new Vector3(start, CCPanel.transform.position.y, CCPanel.transform.position.z);
        scrollText.transform.parent = CCPanel.transform;
        phase = 0;
        ready = false;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        Destroy(CCPanel);

        CCPanel = new GameObject("CCPANEL");
        CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);

        preText = "You are taken back to your cell, where you are held down by several guards as your neck is burned with hot iron. \n\nYou are forever branded " + an(((criminal)CCCrime).ToString().ToLower()) + ".";
        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        while (!Input.GetKeyDown(KeyCode.Return) && !Input.GetMouseButtonDown(0))
        {
            yield return new WaitForSeconds(0);
        }
        Destroy(scrollText.gameObject);

        preText = "Over the next few days, you are taken by boat to the island of Lukatt. \n\nAn angry wind whips heavy rain as you are put on a lifeboat with another man in chains and jettisoned some distance from the shore. \n\nThe current carries you rapidly toward a short cove where men in guards' uniforms wait to receive you. Without a word, you are dragged from the boat and up the path to the old fortress that houses the Stocks, and thrown, soaked and shivering, into your cell where you will wait for the execution of your sentence.";
        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        while (!Input.GetKeyDown(KeyCode.Return) && !Input.GetMouseButtonDown(0))
        {
            yield return new WaitForSeconds(0);
        }
        Destroy(scrollText.gameObject);

        preText = "Something, however, seems strange. \n\nNobody comes to check on you. \n\nNobody comes to feed you. \n\nTime passes at an angonizing crawl, and it seems you are being left to die here, despite your sentence.";
        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        while (!Input.GetKeyDown(KeyCode.Return) && !Input.GetMouseButtonDown(0))
        {
            yield return new WaitForSeconds(0);
        }
        Destroy(scrollText.gameObject);
        preText = "Then, after who knows how long, there is a voice at your cell door that snaps you back to attention.";

        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        while (!Input.GetKeyDown(KeyCode.Return) && !Input.GetMouseButtonDown(0))
        {
            yield return new WaitForSeconds(0);
        }
        Destroy(scrollText.gameObject);
        gaudio.PlayMusic(3, 1, 0);
        // The slur comes from jargon by crime; Miscegenation is swapped for a word that depends on
        // whether the body is human or orc.
        string derogatory = jargon[CCCrime];
        if (CCCrime == 5) // miscegenation gets special treatment
        {
            if (CCBody < 12)
                derogatory = "orcfucker";
            else
                derogatory = "runtfucker";
        }

        preText = "\"Hey, you, " + derogatory + ". Eat this. You don't look so good.\" \n\nA roll of bread drops in through the bars and tumbles toward you.";
        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        while (!Input.GetKeyDown(KeyCode.Return) && !Input.GetMouseButtonDown(0))
        {
            yield return new WaitForSeconds(0);
        }
        Destroy(scrollText.gameObject);
        preText = " As you tear into it, the voice continues. \n\n\"I have a proposition for you, but first I need to know if you really are what they say you are. \n\nTell me, are you really " + an(((criminal)CCCrime).ToString().ToLower()) + "?\"";
        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        Destroy(CCPanel);
        CCPanel = new GameObject("CCPANEL");
        CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
        // The Plea array is rebuilt for the guilt question; index 0 admits the crime and calls
        // ButtonHandler_Guilt.
        Plea = new TextMesh[2];
        Plea[0] = PGUI.MakeLabel("guilty", CCPanel.transform.position + new Vector3(0, 400, 0), "It is true. I am " + an(((criminal)CCCrime).ToString().ToLower()) + ".", 2, 100, false, TextAnchor.UpperCenter);
        Plea[0].transform.parent = CCPanel.transform;
        Plea[0].gameObject.AddComponent<tk2dButton>().targetScale = 1;
        Plea[0].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_Guilt);
        Plea[1] = PGUI.MakeLabel("guilty", CCPanel.transform.position + new Vector3(0, 448, 0), "No, I am not " + an(((criminal)CCCrime).ToString().ToLower()) + ".", 2, 100, false, TextAnchor.UpperCenter);
        Plea[1].transform.parent = CCPanel.transform;
        Plea[1].gameObject.AddComponent<tk2dButton>().targetScale = 1;
        Plea[1].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_Guilt);

        tm = PGUI.MakeLabel("explanation", CCPanel.transform.position + new Vector3(-310, 660, 0), "Whether you stick to your story influences the availability of party members and personal traits, as well as the player's alignment.", 1, 600, true, TextAnchor.UpperCenter);
        tm.transform.parent = CCPanel.transform;
        start = (int)(Screen.width + screenhalf.x);
        end = (int)screenhalf.x;
        phase = 0;
        ready = false;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        ready = true;
        nextStep = false;
        while (!nextStep)
        {
            yield return new WaitForSeconds(0.016666668f);
        }
        nextStep = false;
        end = (int)(Screen.width + screenhalf.x);
        start = (int)screenhalf.x;
        scrollText.transform.parent = CCPanel.transform;
        phase = 0;
        ready = false;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        Destroy(CCPanel);
        CCPanel = new GameObject("CCPANEL");
        CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
        // The rescuer is decided only after the guilt answer, since DecideRescuer reads CCGuilt,
        // CCPlea, CCCrime and CCBody.
        string response = DecideRescuer();
        int rescuerIndex;
        // Sprite index for the rescuer figure; Greave, having no case, uses the default 292.
        switch (CCRescuer)
        {
            default: rescuerIndex = 292; break;
            case "Borgnina": rescuerIndex = 293; break;
            case "Peregrine": rescuerIndex = 294; break;
            case "Shapiro": rescuerIndex = 295; break;
            case "Moria": rescuerIndex = 296; break;
            case "Rosaline": rescuerIndex = 297; break;
            case "Nazar": rescuerIndex = 298; break;
            case "Kirilo": rescuerIndex = 299; break;
            case "Vankan": rescuerIndex = 300; break;
            case "Leftie": rescuerIndex = 301; break;
            case "Reanimated Guard": rescuerIndex = 302; break;
            case "Zantanak": rescuerIndex = 303; break;
        }

        actorBase.transform.parent = null;
        spotLight.transform.parent = null;

        tk2dSprite rescueSpot = sprite.MakeSprite("Spotlight", CCPanel.transform.position + new Vector3(520, 642, -20), 7, 298);
        rescueSpot.transform.parent = CCPanel.transform;

        tk2dSprite rescueBase = sprite.MakeSprite("spriteBase", CCPanel.transform.position + new Vector3(520, 610, -21), 0, rescuerIndex, Color.white, 2);
        rescueBase.transform.parent = CCPanel.transform;

        TextMesh rescueName = PGUI.MakeLabel("spritename", rescueBase.transform.position + new Vector3(30, 60, -22), CCRescuer, 2, 100, false, TextAnchor.UpperRight);
        rescueName.alignment = TextAlignment.Right;
        rescueName.transform.parent = CCPanel.transform;

        start = (int)(Screen.width + screenhalf.x);
        end = (int)screenhalf.x;
        phase = 0;
        ready = false;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }

        // The rescuer's spotlight, figure and name are detached so they stay when the panel is
        // destroyed.
        rescueSpot.transform.parent = null;
        rescueBase.transform.parent = null;
        rescueName.transform.parent = null;
        Destroy(CCPanel);
        CCPanel = new GameObject("CCPANEL");
        CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);

        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, response, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        while (!Input.GetKeyDown(KeyCode.Return) && !Input.GetMouseButtonDown(0))
        {
            yield return new WaitForSeconds(0);
        }

        tm = PGUI.MakeLabel("label", CCPanel.transform.position + new Vector3(0, 10, -40), "Record your aptitude", 2, 500, false, TextAnchor.UpperCenter);
        tm.color = Color.gray;
        tm.transform.parent = CCPanel.transform;
        scrollText.transform.parent = CCPanel.transform;

        tm = PGUI.MakeLabel("Proceed", CCPanel.transform.position + new Vector3(300, 10, 0), "Escape from your cell", 2, 150, false, TextAnchor.UpperLeft);
        tm.gameObject.AddComponent<tk2dButton>().targetScale = 1;
        tm.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_ProceedAptitude);
        tm.transform.parent = CCPanel.transform;


        // Aptitude panel: every slot is positioned relative to this backpane and reparented to it
        // at the end, so the panel slides as one piece.
        tk2dSprite backpane = sprite.MakeSprite("LevelUpPane", CCPanel.transform.position + new Vector3(-430, 50, 0), 7, 296);
        backpane.transform.parent = CCPanel.transform;
        Vector3 bpp = backpane.transform.position;
        int index = 0;
        LevelUpGameObject[index] = PGUI.MakeLabel("Level", bpp + LevelUpCoordinates[index], "Level 1 " + ((criminal)CCCrime).ToString(), 2, 100, false, TextAnchor.UpperLeft).gameObject;
        // Alignment sprite 120 by default, 121 after a guilty plea, 122 after denying in court and
        // then admitting.
        int alignment = 120;
        if (CCPlea) alignment = 121;
        if (!CCPlea && CCGuilt) alignment = 122;
        index = 1;
        LevelUpGameObject[index] = sprite.MakeSprite("Alignment", bpp + LevelUpCoordinates[index], 7, alignment, Color.white, 2).gameObject;
        LevelUpGameObject[index].AddComponent<tk2dButton>().targetScale = 1;
        Vector3 adjust = new Vector3(44, -32, 0);
        index = 2;
        // The personal skill label is placed from coordinate 1 plus a fixed offset rather than its
        // own coordinate.
        LevelUpGameObject[index] = PGUI.MakeLabel("PersonalSkill", bpp + LevelUpCoordinates[1] + adjust, "Personal Skill", 2, 100, false, TextAnchor.UpperLeft).gameObject;
        LevelUpGameObject[index].AddComponent<tk2dButton>().targetScale = 1;

        index = 8;
        LevelUpGameObject[index] = PGUI.MakeLabel("HPMax", bpp + LevelUpCoordinates[index], "HP : 999", 2, 100, false, TextAnchor.UpperLeft).gameObject;
        index = 9;
        LevelUpGameObject[index] = PGUI.MakeLabel("Move", bpp + LevelUpCoordinates[index], "Move : 6", 2, 100, false, TextAnchor.UpperLeft).gameObject;
        index = 10;
        LevelUpGameObject[index] = PGUI.MakeLabel("Carry", bpp + LevelUpCoordinates[index], "Carry : 2", 2, 100, false, TextAnchor.UpperLeft).gameObject;
        index = 13;
        LevelUpGameObject[index] = PGUI.MakeLabel("Unspent", bpp + LevelUpCoordinates[index], "Unspent : 10", 2, 100, false, TextAnchor.UpperLeft).gameObject;
        index = 14;
        LevelUpGameObject[index] = PGUI.MakeLabel("Refund", bpp + LevelUpCoordinates[index], "Refund", 2, 100, false, TextAnchor.UpperLeft).gameObject;
        LevelUpGameObject[14].AddComponent<tk2dButton>().targetScale = 1;
        LevelUpGameObject[14].AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_RefundPoints);

        index = 15;
        LevelUpGameObject[index] = PGUI.MakeLabel("Force", bpp + LevelUpCoordinates[index], "Force\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
        LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
        index = 16;
        LevelUpGameObject[index] = PGUI.MakeLabel("Guile", bpp + LevelUpCoordinates[index], "Guile\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
        LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
        index = 17;
        LevelUpGameObject[index] = PGUI.MakeLabel("Magic", bpp + LevelUpCoordinates[index], "Magic\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
        LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
        index = 18;
        LevelUpGameObject[index] = PGUI.MakeLabel("Attack", bpp + LevelUpCoordinates[index], "Attack\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
        LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
        index = 19;
        LevelUpGameObject[index] = PGUI.MakeLabel("Defense", bpp + LevelUpCoordinates[index], "Defense\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
        LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
        index = 20;
        LevelUpGameObject[index] = PGUI.MakeLabel("Utility", bpp + LevelUpCoordinates[index], "Utility\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
        LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;

        // Grid origin from coordinate 18's x and coordinate 15's y; cell i is offset (i % 3) * 238
        // across and (i / 3) * 174 down.
        Vector3 position = new Vector3(LevelUpCoordinates[18].x, LevelUpCoordinates[15].y, -1);
        for (int i = 0; i < 9; i++)
        {
            Vector3 offset = new Vector3((i % 3) * 238, (i / 3) * 174, 0);
            adjust = new Vector3(0, 0, 0);
            index = 21 + i * 10;

            LevelUpGameObject[index] = PGUI.MakeLabel("Fight", bpp + position + adjust + offset, "Fight\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
            LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;

            adjust = new Vector3(-140, 72, 0);
            string heading = "Next Skill";
            index = 22 + i * 10;
            LevelUpGameObject[index] = PGUI.MakeLabel("Next", bpp + position + adjust + offset, heading, 1, 100, false, TextAnchor.UpperRight).gameObject;
            LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;

            adjust = new Vector3(-70, 79, -1);
            index = 23 + i * 10;
            // Slot 23 + 10i first holds the animated gauge, which is parented straight to the
            // backpane, and is then reassigned to the black cover that UpdateLevelUpPanel resizes.
            LevelUpGameObject[index] = sprite.MakeAnimatedSprite("gauge", bpp + position + adjust + offset, "Gauge_Experience", 0.5f).gameObject;
            LevelUpGameObject[index].transform.parent = backpane.transform;
            adjust += new Vector3(66, -5, -1);
            LevelUpGameObject[index] = sprite.MakeSprite("gaugeBlackout", bpp + position + adjust + offset, 7, 297, Color.white, 0.5f).gameObject;

            for (int j = 0; j < 6; j++)
            {
                adjust = new Vector3(-186 + j * 32, 108, 0);
                index = 24 + j + i * 10;

                // Pips are named "Skill " + (i * 6 + j), the number UpdatePanelHitTest reads back
                // as a skillname.
                LevelUpGameObject[index] = sprite.MakeSprite("Skill " + (i * 6 + j), bpp + position + adjust + offset, 7, 97).gameObject;
                LevelUpGameObject[index].AddComponent<tk2dButton>().targetScale = 1;
            }
            adjust = new Vector3(-108, 128, 0);
            index = 30 + i * 10;
            LevelUpGameObject[index] = PGUI.MakeLabel("Feedback", bpp + position + adjust + offset, string.Empty, 1, 100, false, TextAnchor.UpperCenter).gameObject;
            LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Center;
        }
        for (int i = 0; i < 9; i++)
        {
            Vector3 offset = new Vector3((i % 3) * 238, (i / 3) * 174, -2);
            adjust = new Vector3(-106, 32, 0);
            // Invisible click areas named hit_0 to hit_8 cover each skill cell; their array
            // positions 120–128 give the skill index in ClickStat.
            LevelUpGameObject[120 + i] = sprite.MakeSprite("hit_" + i, bpp + position + adjust + offset, 7, 120).gameObject;
            LevelUpGameObject[120 + i].transform.localScale = new Vector3(6.5f, -2, 1);
            LevelUpGameObject[120 + i].GetComponent<MeshRenderer>().enabled = false;
            LevelUpGameObject[120 + i].AddComponent<tk2dButton>().targetScale = 1;
            LevelUpGameObject[120 + i].AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_ClickStat);
        }

        LevelUpGameObject[130] = PGUI.MakeLabel("readout", CCPanel.transform.position + new Vector3(0, 660, -1), string.Empty, 1, 800, false, TextAnchor.UpperCenter).gameObject;
        LevelUpGameObject[130].GetComponent<TextMesh>().alignment = TextAlignment.Center;
        // Ally advice for the chosen rescuer, shown beside the panel.
        allySummary = PGUI.MakeLabel("allysummary", bpp + new Vector3(960, 400, -1), GetAllyInfo(), 1, 160, true, TextAnchor.LowerCenter);
        allySummary.alignment = TextAlignment.Center;
        allySummary.transform.parent = backpane.transform;
        foreach (GameObject g in LevelUpGameObject)
        {
            if (g != null)
                g.transform.parent = backpane.transform;
        }
        UpdateLevelUpPanel();
        start = (int)(Screen.width + screenhalf.x);
        end = (int)screenhalf.x;
        phase = 0;
        ready = false;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        bpp = backpane.transform.position;
        highlightDefaultPosition = new Vector3(694, 90, 40);
        highlight = ((GameObject)Instantiate(panelHighlight, highlightDefaultPosition + halfpixel, Quaternion.identity)).GetComponent<ParticleSystem>();
        highlight.gameObject.name = "PanelHighlight";
        // Snapshot taken once the panel is in place; RefundPoints returns to these values.
        BUAttack = CCAttack;
        BUDefense = CCDefense;
        BUUtility = CCUtility;
        BUForce = CCForce;
        BUGuile = CCGuile;
        BUMagic = CCMagic;
        BUPoints = CCPoints;

        ready = true;
        // While the player spends points the hover help is refreshed about every 1/60 s.
        while (!nextStep)
        {
            UpdatePanelHitTest();
            yield return new WaitForSeconds(0.016666668f);
        }
        Destroy(highlight.gameObject);
        Destroy(scrollText.gameObject);
        end = (int)(Screen.width + screenhalf.x);
        start = (int)screenhalf.x;
        phase = 0;
        ready = false;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        Destroy(CCPanel);
        CCPanel = new GameObject("CCPANEL");
        CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);

        // An admitted necromancer (crime 26) escapes with the Reanimated Guard, so the closing
        // line names no rescuer.
        if (CCCrime == 26 && CCGuilt)
        {
            preText = "The Reanimated Guard stands ready to defend you as you make your escape.";
        }
        else
        {
            string[] finalResponse = {
            CCRescuer + " nods and turns toward the hall. \n\n\"Let's go then.\"",
            "You and " + CCRescuer + " turn to the hall, prepared to make your escape.",
            CCRescuer + " nods and turns toward the hall.\n\n\"Good to know. I'm ready if you are.\"",
            CCRescuer + " nods and turns toward the hall.\n\n\"That'll do fine. We just have to watch each other's backs until we're clear.\"",
            CCRescuer + " nods and turns toward the hall.\n\n\"Let's not waste any more time then.\"",
            CCRescuer + " nods and turns toward the hall.\n\n\"They'll be upon us soon. We should go.\"",
            CCRescuer + " nods and turns toward the hall.\n\n\"This should be interesting then.\"",
            CCRescuer + " nods and turns toward the hall.\n\n\"There are just a few guards and locks between us and the exit.\"",
            CCRescuer + " nods and turns toward the hall.\n\n\"We should move while we still have surprise on our side.\"",
            CCRescuer + " nods and turns toward the hall.\n\n\"Well, I hope you're ready to use it.\"",
            CCRescuer + " nods and turns toward the hall.\n\n\"Don't worry, between the two of us, we'll be fine.\"",
            CCRescuer + " nods and turns toward the hall.\n\n\"Well, there's no turning back now.\""};

            preText = Pick(finalResponse);
        }
        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText, 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        string[] personalityChoice;
        // Closing lines indexed by CCDialogue, in personalityType order; the necromancer set
        // avoids naming a rescuer.
        if (CCCrime == 26 && CCGuilt)
        {
            personalityChoice = new string[]{
            "\"This ought to be interesting. Let's get out of here.\"",
            "\"I am gonna make them sorry they locked me up!\"",
            "\"Let's be rid of this wretched place.\"",
            "\"Let us avenge your death, shall we?\"",
            "\"Yes, everything unwinding, but I caught the end.\"",
            "\"Let's get the fuck out of here.\"",
            "\"Forced to use this terrible power again...\"",
            "\"This has got to be a bad dream.\"",
            "\"And now, the slaughter begins.\"",
            "\"Move.\"",
            "\"I can't just stay here and wait to die!\"",
            "\"I can't wait to hit something!\"" };
        }
        else
        {
            personalityChoice = new string[]{
            "\"Thank you, " + CCRescuer + ". Let's get out of here.\"",
            "\"I am gonna make them sorry they locked me up!\"",
            "\"Let's be rid of this wretched place.\"",
            "\"I owe you one, " + CCRescuer + ". I've got your back.\"",
            "\"Yes, everything unwinding, but I caught the end.\"",
            "\"Well fuck, you don't gotta tell me twice!\"",
            "\"This is a terrible idea.\"",
            "\"This has got to be a bad dream.\"",
            "\"And now, the slaughter begins.\"",
            "\"Then let's go.\"",
            "\"Just don't leave me behind!\"",
            "\"I can't wait to hit something!\"" };
        }
        // Twelve personality buttons, one per personalityType entry, each calling
        // ButtonHandler_Personality.
        PersonalityResponse = new GameObject[12];
        PGUI.MakeLabel("title", CCPanel.transform.position + new Vector3(-400, 168, 0), "What is the character of your response?", 2, 600, false, TextAnchor.UpperLeft).transform.parent = CCPanel.transform;
        for (int i = 0; i < 12; i++)
        {
            PersonalityResponse[i] = PGUI.MakeLabel("response", CCPanel.transform.position + new Vector3(-400, 216 + 32 * i, 0), personalityType[i], 2, 100, false, TextAnchor.UpperLeft).gameObject;
            PersonalityResponse[i].AddComponent<tk2dButton>().targetScale = 1;
            PersonalityResponse[i].AddComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(ButtonHandler_Personality);
            PersonalityResponse[i].transform.parent = CCPanel.transform;
        }
        tm = PGUI.MakeLabel("explanation", CCPanel.transform.position + new Vector3(-310, 660, 0), "This choice determines your character's personality type. This affects in-game banter, as well as the dialogue your character will use when appearing in other users' games.", 1, 600, true, TextAnchor.UpperCenter);
        tm.transform.parent = CCPanel.transform;

        start = (int)(Screen.width + screenhalf.x);
        end = (int)screenhalf.x;
        ready = false;
        phase = 0;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        nextStep = false;
        ready = true;
        while (!nextStep)
        {
            yield return new WaitForSeconds(0.016666668f);
        }
        nextStep = false;

        end = (int)(Screen.width + screenhalf.x);
        start = (int)screenhalf.x;
        scrollText.transform.parent = CCPanel.transform;
        phase = 0;
        ready = false;
        while (phase < 1)
        {
            int pos = (int)Mathf.SmoothStep(start, end, phase);
            CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        Destroy(scrollText.gameObject);

        preText = "You step out of the cell and into the hallway. \n\n";
        scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, preText + personalityChoice[CCDialogue], 2, scrollTextWidth, true);
        StartCoroutine(ScrollText(scrollText));
        while (textScrolling)
        {
            yield return new WaitForSeconds(0);
        }
        while (!Input.GetKeyDown(KeyCode.Return) && !Input.GetMouseButtonDown(0))
        {
            yield return new WaitForSeconds(0);
        }
        // Saves only after the personality is chosen, since EncodeToBytes stores CCDialogue.
        SaveCreatedCharacter();
        gaudio.PlayMusic(6, 0f, 2f);
        phase = 0;
        ready = false;
        // Fades the blackout to opaque over about two seconds (alpha = phase * 0.5).
        while (phase < 2)
        {
            boMat.color = new Color(0, 0, 0, phase * 0.5f);
            phase += Time.deltaTime;
            yield return new WaitForSeconds(0);
        }
        Paging.page.location = "The Stocks of Lukatt";
        tm = PGUI.MakeLabel("Return", cam.transform.position + new Vector3(0, 0, 0.4f), "LOADING\n\nMaking different choices during your trial can cause a different person to rescue you.", 2, 1280, true, TextAnchor.MiddleCenter);
        tm.alignment = TextAlignment.Center;
        // The loading label has its LOC component removed right after creation.
        Destroy(tm.gameObject.GetComponent<LOC>());
        // enter map
        yield return new WaitForSeconds(1);
        // Loads the map scene after a one-second hold on the loading text.
        Application.LoadLevel("MapExplore");
        yield return new WaitForSeconds(0);
    }
    /// <summary>
    /// Types a label's text one character about every 1/60 s, line by line, playing a blip whenever
    /// no sound is playing; a breakout press jumps to the full text.
    /// </summary>
    private IEnumerator ScrollText(TextMesh textmesh)
    {
        string fullText = textmesh.text;
        string[] digest = textmesh.text.Split('\n');
        string working = string.Empty;
        // Clears breakout and raises textScrolling before the first character, so SetupScene's
        // wait loop sees the text as busy.
        breakout = false;
        textScrolling = true;
        foreach (string sentence in digest)
        {
            for (int i = 0; i < sentence.Length; i++)
            {
                working += sentence.Substring(i, 1);
                textmesh.text = working;
                textScrolling = true;
                if (!gaudio.SoundIsPlaying())
                {
                    gaudio.PlaySFX(39, 0.1f);
                }
                if (breakout)
                    break;
                yield return new WaitForSeconds(0.016666668f);
            }
            working += "\n";
            if (breakout)
                break;
        }
        // Restores the full text whether typing finished or was cut short, then stops any blip
        // still playing.
        textmesh.text = fullText;
        textScrolling = false;
        breakout = false;
        if (gaudio.SoundIsPlaying())
            gaudio.StopAllSounds();
    }


    /// <summary>
    /// Animates a stat click and applies it: the clicked cell flashes, then the cells sharing its
    /// row or column, then the stats rise and the panel redraws; ready stays false for the two 0.3
    /// s waits.
    /// </summary>
    private IEnumerator StatCascade(int index)
    {
        ready = false;
        // Skill index splits into approach column index % 3 and trait row index / 3.
        int targetMod = index % 3;
        int targetQuot = index / 3;
        List<int> affectedStats = new List<int>();
        affectedStats.Add(index);
        // Affected cells share the clicked cell's row or column; index 0 affects 0, 1, 2, 3 and 6.
        for (int i = 0; i < 9; i++)
        {
            if (i % 3 == targetMod || i / 3 == targetQuot)
            {
                if (!affectedStats.Contains(i))
                    affectedStats.Add(i);
            }
        }
        List<int> primary = new List<int>();
        List<int> secondary = new List<int>();
        List<int> tertiary = new List<int>();
        // Within the same row or column, a difference of 1 or 3 is an adjacent cell. For index 0,
        // cells 1 and 3 are secondary and 2 and 6 tertiary; for the centre 4, all four neighbours
        // are secondary.
        foreach (int i in affectedStats)
        {
            if (i == index)
            {
                primary.Add(i);
            }
            else if (Mathf.Abs(i - index) == 1 || Mathf.Abs(i - index) == 3)
            {
                secondary.Add(i);
            }
            else
            {
                tertiary.Add(i);
            }
        }
        for (int i = 0; i < primary.Count; i++)
        {
            // Flash position for grid cell k: 478 + column * 238 across and 222 + row * 174 down,
            // plus (80, -40).
            Vector3 loc = new Vector3(478 + (primary[i] % 3) * 238, 222 + (primary[i] / 3) * 174, 40) + new Vector3(80, -40, 0);
            Instantiate(panelFlashV, loc + halfpixel, Quaternion.identity).name = "flashH";
        }
        gaudio.PlaySFX(16, 0.6f, 0.43f, 0f, 0f, true);
        yield return new WaitForSeconds(0.3f);

        for (int i = 0; i < secondary.Count; i++)
        {
            Vector3 loc = new Vector3(478 + (secondary[i] % 3) * 238, 222 + (secondary[i] / 3) * 174, 40) + new Vector3(80, -40, 0);
            Instantiate(panelFlashH, loc + halfpixel, Quaternion.identity).name = "flashH";
        }
        gaudio.PlaySFX(16, 0.6f, 0.6f, 0, 0, true);
        if (tertiary.Count > 0)
            for (int i = 0; i < tertiary.Count; i++)
            {
                Vector3 loc = new Vector3(478 + (tertiary[i] % 3) * 238, 222 + (tertiary[i] / 3) * 174, 40) + new Vector3(80, -40, 0);
                Instantiate(panelFlashH, loc + halfpixel, Quaternion.identity).name = "flashH";
            }
        // One point raises one approach and one trait, so both the row and the column of skills
        // grow; clicking Fight (0) raises Attack and Force.
        switch (index % 3)
        {
            case 0: CCAttack++; break;
            case 1: CCDefense++; break;
            case 2: CCUtility++; break;
        }
        switch (index / 3)
        {
            case 0: CCForce++; break;
            case 1: CCGuile++; break;
            case 2: CCMagic++; break;
        }
        UpdateLevelUpPanel();
        yield return new WaitForSeconds(0.3f);
        ready = true;
        yield break;
    }
    /// <summary>
    /// Pulses the mannequin tint with a one-second triangle wave and darkens it by half the current
    /// palette colour, so the selectable figures echo the chosen colour.
    /// </summary>
    private IEnumerator UpdatePhaser()
    {
        float phaseA = 0;
        while (true)
        {
            phaseA = (phaseA + Time.deltaTime) % 1;
            // phaseColVal goes 1 → 0 → 1 over each second; at 0.2 intensity the pulse removes up
            // to 0.2 from each channel.
            float phaseColVal = Mathf.Abs((phaseA * 2) - 1);
            float intensity = 0.2f;
            phaseColor = new Color(phaseColVal * intensity, phaseColVal * intensity, phaseColVal * intensity, 0);
            // The array holds nulls until SetupScene creates the mannequins after its one-second
            // wait, so the tint starts only then.
            if (mannequins[0] != null)
                foreach (tk2dSprite sp in mannequins)
                {
                    // With a white current colour the RGB is 1 - 0.5 = 0.5, minus up to 0.2 from
                    // the pulse.
                    sp.color = Color.white - currentColor / 2 + new Color(0, 0, 0, 1) - phaseColor;
                }
            yield return new WaitForSeconds(0.016666668f);
        }
    }
    /// <summary>
    /// Eases obj from start to end over time seconds with SmoothStep on each axis, then snaps it
    /// exactly to end.
    /// </summary>
    private IEnumerator SlideGameObject(GameObject obj, Vector3 start, Vector3 end, float time)
    {
        float phase = 0;
        while (phase < time)
        {
            phase += Time.deltaTime;
            obj.transform.position = new Vector3(Mathf.SmoothStep(start.x, end.x, phase / time), Mathf.SmoothStep(start.y, end.y, phase / time), Mathf.SmoothStep(start.z, end.z, phase / time));
            yield return new WaitForSeconds(0.016666668f);
        }
        obj.transform.position = end;
    }
}
