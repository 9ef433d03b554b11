/*
 * Runs the title screen. It loads saved settings, fades in a full-screen background quad and then
 * a logo quad, and slides in six menu buttons. Clicks then go to coroutines that either leave the
 * scene or slide in a Credits or Options panel. Start caches the shared singletons and loads the
 * config before it launches SetupTitleImage, whose last steps set ready and create the version
 * label that CloseScene later moves. The ready flag gates each of the six main-menu handlers: it
 * is cleared while an exit or panel animation runs, and the two panels set it again once the
 * buttons are back. Option buttons only change the config fields, the Options loop redraws them
 * every tick, and they reach disk through SaveCurrentConfig when the player leaves that panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TitlePage
    : MonoBehaviour
{
    /// <summary>
    /// Shared singletons cached as statics in Start. The handlers and coroutines below reach audio
    /// and GUI factories through these, so gaudio must be set before GetCurrentConfig calls
    /// SetGlobalVolumes, and PGUI before SetupTitleImage builds its buttons.
    /// </summary>
    public static Sprite sprite;
    public static PixelGUI PGUI;
    public static GAudio gaudio;
    public static Effects effects;
    /// <summary>
    /// Background material used when originalTitle is true, with titleCensoredMat as the
    /// alternative. The choice is made in SetupTitleImage and again by the two title image
    /// handlers.
    /// </summary>
    public Material titleBGMat;
    /// <summary>
    /// Assigned directly to the logo renderer, so the alpha fades in SetupTitleImage, CloseScene,
    /// Credits and Options change this material object itself rather than a per-renderer instance.
    /// </summary>
    public Material titleLogoMat;
    public Material titleCensoredMat;
    /// <summary>
    /// Camera whose position anchors the cursor sprite; it is also passed to every PGUI button
    /// factory call.
    /// </summary>
    public Camera cam;
    /// <summary>
    /// Track passed to gaudio.PlayMusic, both when the title fades in and when the music volume
    /// buttons restart the song.
    /// </summary>
    public int titleSongIndex;

    /// <summary>
    /// Created at the very end of SetupTitleImage, right after ready turns true. CloseScene, which
    /// is reachable only once ready is set, reads and moves its position.
    /// </summary>
    private TextMesh versionNumberLabel;
    /// <summary>
    /// Sprite standing in for the hidden system pointer; Update moves it to the mouse every frame.
    /// </summary>
    private tk2dSprite cursor;
    private bool devMode;
    /// <summary>
    /// Values 0, 1 and 2 pair with the Always, Combat and Never buttons, and Options lights the
    /// matching one. Any other value leaves all three gray.
    /// </summary>
    private int configTurnAudio;
    private int configTurnVisual;
    private bool configInventoryGrouped;
    private bool configFastMovement;
    /// <summary>
    /// Polled by the Options wait loop. Only ButtonHandler_BackToMainMenu sets it to true, and
    /// Credits and Options reset it to false when they start.
    /// </summary>
    private bool exitOptions;
    private bool configTextStatusUpdate;
    /// <summary>
    /// Picks titleBGMat when true and titleCensoredMat when false. It is loaded from the config
    /// file and saved back to it.
    /// </summary>
    private bool originalTitle;
    /// <summary>
    /// Gate for the main-menu handlers. It stays false until the buttons finish sliding in, and it
    /// is false again while a scene exit or a panel animation runs.
    /// </summary>
    private bool ready;
    private float debugVariance;
    private float debugPanning;
    /// <summary>
    /// Text of the small label created at the end of SetupTitleImage.
    /// </summary>
    private string versionNumber = "v1.0 Demo";
    /// <summary>
    /// Copied into Paging.isDemo in Start, so other code reads the same flag.
    /// </summary>
    private bool isDemo = true;

    /// <summary>
    /// Per-renderer instance of the background material taken in SetupTitleImage; CloseScene
    /// darkens it as the scene closes.
    /// </summary>
    private Material workingMat;
    /// <summary>
    /// Background quad object. The title image handlers swap its material while the Options panel
    /// is open.
    /// </summary>
    private GameObject titlePageObject;
    /// <summary>
    /// Half the screen in pixels, taken when the component is created. Screen.width / 2 is integer
    /// division, so 1280 x 720 gives (640, 360, 0), and a width of 1281 also gives 640. Subtracting
    /// it from the camera position turns a pixel coordinate into a world position around the
    /// camera.
    /// </summary>
    private Vector3 screenhalf = new Vector3(
        Screen.width / 2,
        Screen.height / 2,
        0.0f);
    /// <summary>
    /// The six main-menu buttons, in the order Start, Character Template, Load, Options, Credits,
    /// Quit. SetupTitleImage replaces this array, so its slots are null until then, and every slide
    /// loop indexes all six.
    /// </summary>
    private GameObject[] mmb = new GameObject[6];

    /// <summary>
    /// Volumes range from 0 to 1. The volume buttons change them in 0.1 steps, and they are shown
    /// as whole percentages.
    /// </summary>
    private float configMusic = 1f;
    private float configEffects = 1f;
    private float debugVolume = 1f;
    private float debugPitch = 1f;
    private string copySFXCommand = string.Empty;
    private int lastSound = -1;


    private void Start()
    {
        // Singletons are read first because GetCurrentConfig ends in SetGlobalVolumes, which goes
        // through gaudio, and SetupTitleImage builds its buttons through PGUI.
        sprite = Sprite.instance;
        PGUI = PixelGUI.instance;
        gaudio = GAudio.Instance;
        effects = Effects.instance;

        Paging.isDemo = isDemo;

        // Stops any audio still playing before the title song starts inside SetupTitleImage.
        gaudio.StopAllSounds();
        // The system pointer is hidden and replaced by the cursor sprite, which Update keeps on
        // the mouse.
        Screen.showCursor = false;

        // This first position uses the raw mouse y; Update replaces it on the next frame with the
        // flipped y.
        cursor = sprite.MakeAnimatedSprite(
            "cursor",
            (cam.transform.position - screenhalf) + Input.mousePosition,
            "ArrowCursorL",
            1f);

        // Must run before the coroutine starts. SetupTitleImage reads originalTitle synchronously,
        // before its first yield, to pick the background material.
        GetCurrentConfig();

        // Runs the fade-in and the button slide over roughly four seconds. Until it sets ready,
        // every main-menu click is ignored.
        StartCoroutine(SetupTitleImage());
    }

    private void Update()
    {
        // P saves a screenshot into a Screenshots folder beside the data folder, creating the
        // folder first if it does not exist.
        if (Input.GetKeyDown(KeyCode.P))
        {
            if (!System.IO.Directory.Exists(Application.dataPath + "/../Screenshots"))
            {
                System.IO.Directory.CreateDirectory(Application.dataPath + "/../Screenshots");
            }
            // The number of files already in the folder becomes the suffix, so with three files
            // present the next shot is Title_3.png. Any file in the folder counts, not only
            // earlier screenshots.
            int numFiles = System.IO.Directory.GetFiles(Application.dataPath + "/../Screenshots").Length;
            Application.CaptureScreenshot(Application.dataPath + "/../Screenshots/Title_" + numFiles + ".png");
        }

        if (Input.GetKeyDown(KeyCode.BackQuote) && !isDemo)
        {
        }

        // Hidden again every frame so the system pointer stays hidden while the sprite cursor is
        // in use.
        Screen.showCursor = false;
        // Input measures y from the bottom of the screen, so it is flipped with Screen.height - y;
        // on a 720-pixel screen, a mouse at y 700 becomes 20. The camera offset then moves the
        // point into world space, with 0.5 added to the camera's z.
        Vector3 trans = (cam.transform.position - screenhalf) + new Vector3(Input.mousePosition.x, (Screen.height - Input.mousePosition.y), 0.5f);
        cursor.transform.position = trans;
    }

    private void OnGUI()
    {
    }

    // Button listeners

    public void ButtonHandler(tk2dUIItem u)
    {
    }

    /// <summary>
    /// Leads to the CharacterCreationLight scene through the "create" branch of CloseScene.
    /// </summary>
    public void ButtonHandler_CharacterCreation(tk2dUIItem u)
    {
        if (ready)
        {
            // StartCoroutine runs CloseScene up to its first yield at once, and CloseScene clears
            // ready before that yield. So a second click, even in the same frame, already finds
            // ready false.
            StartCoroutine(CloseScene("create"));
            gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
            Debug.Log("Create a new Character");
        }
    }

    public void ButtonHandler_Credits(tk2dUIItem u)
    {
        if (ready)
        {
            // Cleared here, before the coroutine starts, because Credits only clears ready itself
            // on the way out. Without this line a second click could open a second panel.
            ready = false;
            StartCoroutine(Credits());
            gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
            Debug.Log("Show the Credits");
        }
    }

    /// <summary>
    /// CloseScene lowercases the action, so "Load" matches its "load" branch.
    /// </summary>
    public void ButtonHandler_Load(tk2dUIItem u)
    {
        if (ready)
        {
            gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
            StartCoroutine(CloseScene("Load"));
        }
    }

    public void ButtonHandler_Options(tk2dUIItem u)
    {
        if (ready)
        {
            // Options clears ready only when the panel leaves, so this line is what blocks
            // main-menu clicks while the panel is built and open.
            ready = false;
            StartCoroutine(Options());
            gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
            Debug.Log("Show game Options");
        }
    }

    /// <summary>
    /// The full slide-out in CloseScene plays before Application.Quit runs.
    /// </summary>
    public void ButtonHandler_Quit(tk2dUIItem u)
    {
        if (ready)
        {
            StartCoroutine(CloseScene("quit"));
            gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
            Debug.Log("Quit the Program");
        }
    }

    /// <summary>
    /// Leads to the CharacterCreation3 scene through the "start" branch of CloseScene.
    /// </summary>
    public void ButtonHandler_Start(tk2dUIItem u)
    {
        if (ready)
        {
            StartCoroutine(CloseScene("start"));
            gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
        }
    }

    /// <summary>
    /// Ends the Options wait loop on its next tick, and that loop then slides the panel away. This
    /// handler is the only point in the options flow that writes the settings to disk, so earlier
    /// changes are stored only when it runs.
    /// </summary>
    public void ButtonHandler_BackToMainMenu(tk2dUIItem u)
    {
        exitOptions = true;
        SaveCurrentConfig();
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    /// <summary>
    /// Steps down by 0.1 and clamps at 0, so 0.35 goes to 0.25 and 0.05 goes to 0. The percentage
    /// label catches up on the next tick of the Options loop.
    /// </summary>
    public void ButtonHandler_EfVoMinus(tk2dUIItem u)
    {
        configEffects = Mathf.Clamp(configEffects - 0.1f, 0f, 1f);
        SetGlobalVolumes();
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    /// <summary>
    /// Clamped at 1, so extra clicks at 100% only play the click sound.
    /// </summary>
    public void ButtonHandler_EfVoPlus(tk2dUIItem u)
    {
        configEffects = Mathf.Clamp(configEffects + 0.1f, 0f, 1f);
        SetGlobalVolumes();
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    /// <summary>
    /// The click sound plays only on a real change; clicking the choice that is already selected
    /// does nothing.
    /// </summary>
    public void ButtonHandler_InDiIndividual(tk2dUIItem u)
    {
        if (configInventoryGrouped == true)
        {
            configInventoryGrouped = false;
            gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
        }
    }

    public void ButtonHandler_InDiGrouped(tk2dUIItem u)
    {
        if (configInventoryGrouped == false)
        {
            configInventoryGrouped = true;
            gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
        }
    }

    /// <summary>
    /// Unlike the inventory pair, the movement pair sets the value and plays the sound even when
    /// that choice is already selected.
    /// </summary>
    public void ButtonHandler_MSNormal(tk2dUIItem u)
    {
        configFastMovement = false;
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    public void ButtonHandler_MSFast(tk2dUIItem u)
    {
        configFastMovement = true;
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    /// <summary>
    /// Swaps the live background to titleCensoredMat and forces the color to white, so the
    /// swapped-in material shows at full brightness whatever color it carried. titlePageObject
    /// exists by now because SetupTitleImage sets it before its first yield.
    /// </summary>
    public void ButtonHandler_DTPOff(tk2dUIItem u)
    {
        originalTitle = false;
        titlePageObject.renderer.material = titleCensoredMat;
        titlePageObject.renderer.material.color = Color.white;
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    /// <summary>
    /// Mirror of the DTPOff handler using titleBGMat. Neither handler saves; the choice is written
    /// only by ButtonHandler_BackToMainMenu.
    /// </summary>
    public void ButtonHandler_DTPOn(tk2dUIItem u)
    {
        originalTitle = true;
        titlePageObject.renderer.material = titleBGMat;
        titlePageObject.renderer.material.color = Color.white;
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    /// <summary>
    /// Besides setting the global volume, the title track is stopped and played again at the new
    /// level, so every click restarts it at that volume.
    /// </summary>
    public void ButtonHandler_MuVoMinus(tk2dUIItem u)
    {
        configMusic = Mathf.Clamp(configMusic - 0.1f, 0f, 1f);
        SetGlobalVolumes();
        gaudio.StopMusic();
        gaudio.PlayMusic(titleSongIndex, configMusic, 0f);
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    public void ButtonHandler_MuVoPlus(tk2dUIItem u)
    {
        configMusic = Mathf.Clamp(configMusic + 0.1f, 0f, 1f);
        SetGlobalVolumes();
        gaudio.StopMusic();
        gaudio.PlayMusic(titleSongIndex, configMusic, 0f);
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    public void ButtonHandler_TSUOff(tk2dUIItem u)
    {
        configTextStatusUpdate = false;
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    public void ButtonHandler_TSUOn(tk2dUIItem u)
    {
        configTextStatusUpdate = true;
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    public void ButtonHandler_TuAuAlways(tk2dUIItem u)
    {
        configTurnAudio = 0;
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    public void ButtonHandler_TuAuCombat(tk2dUIItem u)
    {
        configTurnAudio = 1;
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    public void ButtonHandler_TuAuNever(tk2dUIItem u)
    {
        configTurnAudio = 2;
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    /// <summary>
    /// Uses the same 0 to 2 scale as configTurnAudio, tied to the second row of Turn Alert buttons.
    /// </summary>
    public void ButtonHandler_TuViAlways(tk2dUIItem u)
    {
        configTurnVisual = 0;
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    public void ButtonHandler_TuViCombat(tk2dUIItem u)
    {
        configTurnVisual = 1;
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    public void ButtonHandler_TuViNever(tk2dUIItem u)
    {
        configTurnVisual = 2;
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
    }

    /// <summary>
    /// Keeps 1280 x 720 and flips only the full-screen flag. SaveCurrentConfig reads
    /// Screen.fullScreen, so the new mode is stored when the player leaves Options.
    /// </summary>
    public void ButtonHandler_TogFullScreen(tk2dUIItem u)
    {
        gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
        Screen.SetResolution(1280, 720, !Screen.fullScreen);
    }

    // Private procedures

    private void CompileBadNames()
    {
        List<string> cnames = new List<string>();

        string[] rfiles = System.IO.Directory.GetFiles(Application.dataPath + "/../NPCRoster");
        for (int i = 0; i < rfiles.Length; i++)
        {
            // The name keeps only what comes before the first dot of the file name.
            string[] chunks = rfiles[i].Split('/');
            string name = chunks[(chunks.Length - 1)];
            name = System.IO.Path.GetFileName(name).Split('.')[0];
            cnames.Add(name);
        }

        for (int i = 0; i < 8; i++)
        {
            try
            {
                Progress prog = (Progress)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../Save/save" + i);
                foreach (SavedHero hero in prog.heroes)
                {
                    if (!cnames.Contains(hero.name))
                    {
                        cnames.Add(hero.name);
                    }
                }
            }
            catch
            {
            }
        }

        string savePath = Application.dataPath + "/../Save/bnl";
        string[] snames = new string[cnames.Count];
        for (int i = 0; i < cnames.Count; i++)
        {
            snames[i] = cnames[i];
        }
        System.IO.File.WriteAllLines(savePath, snames);
    }

    /// <summary>
    /// Loads the settings file into the fields, or on the first run writes the current defaults and
    /// switches to full screen. Either way it ends by pushing the two volumes to gaudio.
    /// </summary>
    private void GetCurrentConfig()
    {
        if (!System.IO.Directory.Exists(Application.dataPath + "/../Config"))
        {
            System.IO.Directory.CreateDirectory(Application.dataPath + "/../Config");
        }
        // On the first run the defaults are saved: both volumes 1, both turn alerts 0, and the
        // three toggles and originalTitle false. The save happens before the switch to full
        // screen, so the stored fullscreen flag is whatever the window mode was at that moment.
        if (!System.IO.File.Exists(Application.dataPath + "/../Config/BastardBondsConfig.bbc"))
        {
            SaveCurrentConfig();
            Screen.SetResolution(1280, 720, true);
        }
        else
        {
            config current = (config)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../Config/BastardBondsConfig.bbc");
            configMusic = current.musicVolume;
            configEffects = current.effectsVolume;
            configTurnAudio = current.turnAlertAudio;
            configTurnVisual = current.turnAlertVisual;
            configInventoryGrouped = current.inventoryGrouped;
            configTextStatusUpdate = current.textStatusUpdate;
            configFastMovement = current.fastMovement;
            // The resolution is always 1280 x 720; only the full-screen flag comes from the file.
            Screen.SetResolution(1280, 720, current.fullscreen);
            originalTitle = current.originalTitle;
        }
        SetGlobalVolumes();
    }

    /// <summary>
    /// Copies every setting field, plus the live Screen.fullScreen, into a new config and writes it
    /// over the file. The Config folder must already exist, which GetCurrentConfig ensures at
    /// startup.
    /// </summary>
    private void SaveCurrentConfig()
    {
        config current = new config();
        current.musicVolume = configMusic;
        current.effectsVolume = configEffects;
        current.turnAlertAudio = configTurnAudio;
        current.turnAlertVisual = configTurnVisual;
        current.inventoryGrouped = configInventoryGrouped;
        current.textStatusUpdate = configTextStatusUpdate;
        current.fastMovement = configFastMovement;
        current.fullscreen = Screen.fullScreen;
        current.originalTitle = originalTitle;
        EasySerializer.SerializeObjectToFile(current, Application.dataPath + "/../Config/BastardBondsConfig.bbc");
    }

    /// <summary>
    /// The single place that hands both volumes to gaudio; it is called at startup and after every
    /// volume button.
    /// </summary>
    private void SetGlobalVolumes()
    {
        gaudio.SetGlobalVolumes(configMusic, configEffects);
    }

    private void ShuffleDialogue()
    {
        string template = "ifcheckhero(thisname|true){\nzoomactor(thisname|1);\nmessage(thisname|\"\");\nbreak();\n}\n\n";
        string[] retVal = new string[] { "Nazar", "Kirilo", "Rosaline", "Peregrine", "Borgnina", "Bato", "Beauregard", "Borfalgor", "Captain Logus", "Rangda", "Paul", "Grant", "Wisaka", "Shapiro", "Byrne", "Greave", "Vankan", "Leftie", "Zantanak", "Greening" };
        ShuffleArray(retVal);

        string[] script = new string[retVal.Length];
        for (int i = 0; i < script.Length; i++)
        {
            script[i] = template.Replace("thisname", retVal[i]);
        }
        System.IO.File.WriteAllLines(Application.dataPath + "/../Documents/RandomNPCTalk.txt", script);
    }

    /// <summary>
    /// Slides the menu away, darkens the background and hides the logo, then after one second acts
    /// on nextAction: quit, or load one of three scenes.
    /// </summary>
    private IEnumerator CloseScene(string nextAction)
    {
        // Each button gets its own start x and a shared end of -300, off the left edge, plus a
        // phase that starts 0.1 lower than the one before it, so the buttons leave one after
        // another.
        int[] start = new int[6];
        int[] end = new int[6];
        // Mathf.SmoothStep clamps t to 0..1, so a negative phase holds its button still. With
        // deltaTime added every frame, button 0 moves at once and button 5 starts about 0.5 s
        // later. The loop ends when phase[5] reaches 1, roughly 1.5 s in.
        float[] phase = { 0f, -0.1f, -0.2f, -0.3f, -0.4f, -0.5f };
        for (int i = 0; i < 6; i++)
        {
            // Start positions are read from where each button is now, truncated to whole units.
            start[i] = (int)mmb[i].transform.position.x;
            end[i] = -300;
        }

        // The scene must hold an object named DUST with a ParticleSystem, or this line throws and
        // no scene change happens. Raising its gravity and stopping emission pulls the particles
        // already alive downward.
        ParticleSystem DUST = GameObject.Find("DUST").GetComponent<ParticleSystem>();
        DUST.gravityModifier = 20f;
        DUST.enableEmission = false;

        int vnl = (int)versionNumberLabel.transform.position.x;

        // Cleared before the first yield, so ready is already false when the click handler that
        // started this coroutine returns.
        ready = false;
        while (phase[5] < 1f)
        {
            for (int i = 0; i < 6; i++)
            {
                int pos = (int)Mathf.SmoothStep((float)start[i], (float)end[i], phase[i]);
                mmb[i].transform.position = new Vector3(pos, mmb[i].transform.position.y, mmb[i].transform.position.z);
                phase[i] += Time.deltaTime;
            }
            // The version label follows phase[5], the last button's timing, and reaches x -300
            // together with it.
            versionNumberLabel.transform.position = new Vector3(Mathf.SmoothStep((float)vnl, -300f, phase[5]), versionNumberLabel.transform.position.y, versionNumberLabel.transform.position.z);
            // The background color falls with phase[0], from white at phase 0 to black at phase 1.
            workingMat.color = new Color(1f - phase[0], 1f - phase[0], 1f - phase[0], 1f);
            // The logo alpha falls as phase[5] rises and reaches 0 by the end of the loop.
            titleLogoMat.color = new Color(titleLogoMat.color.r, titleLogoMat.color.g, titleLogoMat.color.b, 1f - phase[5]);
            // A zero wait resumes on the next frame, so the loop advances once per frame by that
            // frame's deltaTime.
            yield return new WaitForSeconds(0f);
        }
        // Holds the darkened screen for one second before acting.
        yield return new WaitForSeconds(1f);

        // nextAction is lowercased before each test. A string that matches none of the four leaves
        // the screen dark with ready false.
        if (nextAction.ToLower() == "quit")
        {
            Application.Quit();
        }

        if (nextAction.ToLower() == "start")
        {
            Application.LoadLevel("CharacterCreation3");
        }

        if (nextAction.ToLower() == "create")
        {
            Application.LoadLevel("CharacterCreationLight");
        }

        if (nextAction.ToLower() == "load")
        {
            Application.LoadLevel("LoadFiles");
        }
    }

    /// <summary>
    /// Slides the menu out and a credits panel in, waits for a left click, then reverses both and
    /// restores ready.
    /// </summary>
    private IEnumerator Credits()
    {
        int[] start = new int[6];
        int[] end = new int[6];
        float[] phase = { 0f, -0.1f, -0.2f, -0.3f, -0.4f, -0.5f };

        exitOptions = false;

        for (int i = 0; i < 6; i++)
        {
            start[i] = (int)mmb[i].transform.position.x;
            end[i] = -300;
        }

        // An empty GameObject serves as the panel root. It starts at Screen.width + screenhalf.x
        // (1920 on a 1280-wide screen), slides to screenhalf.x, and drags every parented label
        // with it.
        GameObject options = new GameObject();
        options.transform.position = new Vector3(Screen.width + screenhalf.x, 20f, 20f);
        int ostart = (int)options.transform.position.x;
        int oend = (int)screenhalf.x;

        // next is the running y offset below the panel root, and height, 20 here, is the step
        // between the title and the list.
        int next = 0;
        int height = 20;

        string str = "Credits";
        PGUI.MakeLabel(str, options.transform.position + new Vector3(0f, next, 0f), str, 2, 400).transform.parent = options.transform;
        next += height;

        // Each line gets a leading newline, so lines A and B become "\nA\nB" and the list starts
        // one blank line below its anchor. If Credits.txt does not exist, ReadAllLines throws and
        // this coroutine ends before anything slides.
        string[] creds = System.IO.File.ReadAllLines(Application.dataPath + "/../Documents/Credits.txt");
        str = string.Empty;
        foreach (string s in creds)
        {
            str += ("\n" + s);
        }
        TextMesh creditsList = PGUI.MakeLabel(str, options.transform.position + new Vector3(0f, next, 0f), str, 1, 400);
        creditsList.transform.parent = options.transform;
        creditsList.alignment = TextAlignment.Center;
        next += height;

        // Uses the same staggered phases as CloseScene. The panel and the logo follow phase[5], so
        // the panel arrives as the last button leaves.
        while (phase[5] < 1f)
        {
            for (int i = 0; i < 6; i++)
            {
                int pos = (int)Mathf.SmoothStep((float)start[i], (float)end[i], phase[i]);
                mmb[i].transform.position = new Vector3(pos, mmb[i].transform.position.y, mmb[i].transform.position.z);
                phase[i] += Time.deltaTime;
            }
            options.transform.position = new Vector3((int)Mathf.SmoothStep((float)ostart, (float)oend, phase[5]), options.transform.position.y, options.transform.position.z);
            titleLogoMat.color = new Color(titleLogoMat.color.r, titleLogoMat.color.g, titleLogoMat.color.b, 1f - phase[5]);
            yield return new WaitForSeconds(0f);
        }

        // Waits for a left click, checking once after each 1/60 s wait.
        while (!Input.GetMouseButtonDown(0))
        {
            yield return new WaitForSeconds(1f / 60f);
        }

        // Fresh phases restart the stagger for the return trip.
        phase = new float[] { 0f, -0.1f, -0.2f, -0.3f, -0.4f, -0.5f };

        start = new int[6];
        end = new int[6];

        ostart = (int)options.transform.position.x;
        // The panel goes back to the x it started from, off the right edge.
        oend = (int)(Screen.width + screenhalf.x);

        for (int i = 0; i < 6; i++)
        {
            start[i] = (int)mmb[i].transform.position.x;
            // The buttons return to x 150, where SetupTitleImage first placed them.
            end[i] = 150;
        }

        // ready is cleared here, and the Credits and Options handlers also clear it when the
        // panel opens, so main-menu clicks cannot start actions while the panel is showing.
        ready = false;
        while (phase[5] < 1f)
        {
            for (int i = 0; i < 6; i++)
            {
                int pos = (int)Mathf.SmoothStep((float)start[i], (float)end[i], phase[i]);
                mmb[i].transform.position = new Vector3(pos, mmb[i].transform.position.y, mmb[i].transform.position.z);
                phase[i] += Time.deltaTime;
            }
            // On the way out the panel follows phase[0], so it leaves together with the first
            // button rather than the last.
            options.transform.position = new Vector3((int)Mathf.SmoothStep((float)ostart, (float)oend, phase[0]), options.transform.position.y, options.transform.position.z);
            // The logo alpha now rises with phase[5] and is opaque again at the end.
            titleLogoMat.color = new Color(titleLogoMat.color.r, titleLogoMat.color.g, titleLogoMat.color.b, phase[5]);
            yield return new WaitForSeconds(0f);
        }

        // Destroying the root removes every label parented to it. ready returns only after the
        // buttons are back in place.
        Destroy(options);
        ready = true;
    }

    /// <summary>
    /// Builds the Options panel off-screen, lights the current settings and slides it in. It then
    /// redraws the highlights every tick until exitOptions is set, and finally slides everything
    /// back and restores ready.
    /// </summary>
    private IEnumerator Options()
    {
        // dio holds true, so each else-if below that compares a flag with it is simply that flag's
        // true case.
        bool dio = true;

        int[] start = new int[6];
        int[] end = new int[6];
        float[] phase = { 0f, -0.1f, -0.2f, -0.3f, -0.4f, -0.5f };

        exitOptions = false;

        for (int i = 0; i < 6; i++)
        {
            start[i] = (int)mmb[i].transform.position.x;
            end[i] = -300;
        }

        GameObject options = new GameObject();
        // The panel root starts off the right edge, like the Credits root, but at y 40.
        options.transform.position = new Vector3(Screen.width + screenhalf.x, 40f, 20f);
        int ostart = (int)options.transform.position.x;
        int oend = (int)screenhalf.x;

        // next is the running y below the panel root and height is a row of 40. The title takes
        // two rows, so the first settings row sits at 80.
        int next = 0;
        int height = 40;

        string str = "Options";
        PGUI.MakeLabel(str, options.transform.position + new Vector3(0f, next, 0f), str, 2, 400).transform.parent = options.transform;
        next += (2 * height);

        // Two columns are laid out, left at offset -200 and right at 200. returnNext saves the row
        // where a column starts, so the other column can begin at the same height.
        int offset = -200;
        int returnNext = next;

        str = "Music Volume";
        PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), next, 0f), str, 2, 400).transform.parent = options.transform;
        next += height;

        str = Mathf.RoundToInt(configMusic * 100f) + "%";
        TextMesh musicVolume = PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), next, 0f), str, 2, 400);
        musicVolume.transform.parent = options.transform;

        // The plus and minus buttons are placed 60 to either side of the value label's current x,
        // at next plus 50. Parenting them to the panel afterwards makes them slide with it.
        GameObject MuVoMinus = PGUI.MakeMMAdjust(cam, new Vector2(musicVolume.transform.position.x - 60f, (next + 50)), "-");
        MuVoMinus.transform.parent = options.transform;
        tk2dUIItem u = MuVoMinus.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_MuVoMinus;

        GameObject MuVoPlus = PGUI.MakeMMAdjust(cam, new Vector2(musicVolume.transform.position.x + 60f, (next + 50)), "+");
        MuVoPlus.transform.parent = options.transform;
        u = MuVoPlus.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_MuVoPlus;

        // The effects column starts back on the music volume's row, 200 to the right.
        offset = 200;
        next = returnNext;

        str = "Effects Volume";
        PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), next, 0f), str, 2, 400).transform.parent = options.transform;
        next += height;

        str = Mathf.RoundToInt(configEffects * 100f) + "%";
        TextMesh effectsVolume = PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), next, 0f), str, 2, 400);
        effectsVolume.transform.parent = options.transform;

        GameObject EfVoMinus = PGUI.MakeMMAdjust(cam, new Vector2(effectsVolume.transform.position.x - 60f, (next + 50)), "-");
        EfVoMinus.transform.parent = options.transform;
        u = EfVoMinus.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_EfVoMinus;

        GameObject EfVoPlus = PGUI.MakeMMAdjust(cam, new Vector2(effectsVolume.transform.position.x + 60f, (next + 50)), "+");
        EfVoPlus.transform.parent = options.transform;
        u = EfVoPlus.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_EfVoPlus;

        // Two rows of spacing, then the left column resumes for the alert and title settings, with
        // returnNext saving this row for the right column.
        next += (2 * height);
        offset = -200;
        returnNext = next;

        // Turn alert Audio
        str = "Turn Alert";
        PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), next, 0f), string.Empty, 2, 400).transform.parent = options.transform;

        str = "Audio Turn Alert";
        TextMesh TuAu = PGUI.MakeLabel(str, options.transform.position + new Vector3(offset, next, 0f), str, 2, 400);
        TuAu.transform.parent = options.transform;

        str = "Play a chirp when the active character changes";
        PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), (next + 28), 0f), str, 1, 400).transform.parent = options.transform;
        next += height;

        // Three choice buttons sit 120 apart around the audio label's x, on the row after the
        // description line.
        GameObject TuAuAlways = PGUI.MakeMMAdjust(cam, new Vector2(TuAu.transform.position.x - 120f, (next + 54)), "Always");
        TuAuAlways.transform.parent = options.transform;
        u = TuAuAlways.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_TuAuAlways;

        GameObject TuAuCombat = PGUI.MakeMMAdjust(cam, new Vector2(TuAu.transform.position.x, (next + 54)), "Combat");
        TuAuCombat.transform.parent = options.transform;
        u = TuAuCombat.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_TuAuCombat;

        GameObject TuAuNever = PGUI.MakeMMAdjust(cam, new Vector2(TuAu.transform.position.x + 120f, (next + 54)), "Never");
        TuAuNever.transform.parent = options.transform;
        u = TuAuNever.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_TuAuNever;

        next += height;

        str = "Visual Turn Alert";
        TextMesh TuVi = PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), next, 0f), str, 2, 400);
        TuVi.transform.parent = options.transform;

        str = "Show an arrow when the active character changes";
        PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), (next + 28), 0f), str, 1, 400).transform.parent = options.transform;
        next += height;

        // The visual alert buttons reuse TuAu's x rather than TuVi's.
        GameObject TuViAlways = PGUI.MakeMMAdjust(cam, new Vector2(TuAu.transform.position.x - 120f, (next + 54)), "Always");
        TuViAlways.transform.parent = options.transform;
        u = TuViAlways.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_TuViAlways;

        GameObject TuViCombat = PGUI.MakeMMAdjust(cam, new Vector2(TuAu.transform.position.x, (next + 54)), "Combat");
        TuViCombat.transform.parent = options.transform;
        u = TuViCombat.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_TuViCombat;

        GameObject TuViNever = PGUI.MakeMMAdjust(cam, new Vector2(TuAu.transform.position.x + 120f, (next + 54)), "Never");
        TuViNever.transform.parent = options.transform;
        u = TuViNever.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_TuViNever;

        // Lit choices are white and the rest gray. These grays are repeated in the full recolor
        // further down.
        TuAuAlways.GetComponentInChildren<TextMesh>().color = Color.gray;
        TuAuCombat.GetComponentInChildren<TextMesh>().color = Color.gray;
        TuAuNever.GetComponentInChildren<TextMesh>().color = Color.gray;
        TuViAlways.GetComponentInChildren<TextMesh>().color = Color.gray;
        TuViCombat.GetComponentInChildren<TextMesh>().color = Color.gray;
        TuViNever.GetComponentInChildren<TextMesh>().color = Color.gray;

        next += height;

        str = "Title Image";
        TextMesh DTP = PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), next, 0f), str, 2, 400);
        DTP.transform.parent = options.transform;

        str = "This setting does not affect in-game content";
        PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), (next + 28), 0f), str, 1, 400).transform.parent = options.transform;
        next += height;

        GameObject DTPOff = PGUI.MakeMMAdjust(cam, new Vector2(DTP.transform.position.x - 60f, (next + 54)), "Hairshirt");
        DTPOff.transform.parent = options.transform;
        u = DTPOff.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_DTPOff;

        GameObject DTPOn = PGUI.MakeMMAdjust(cam, new Vector2(TuAu.transform.position.x + 60f, (next + 54)), "Devil");
        DTPOn.transform.parent = options.transform;
        u = DTPOn.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_DTPOn;

        // Back to the saved row, this time in the right column, for the inventory, status text and
        // movement settings.
        next = returnNext;
        offset = 200;

        str = "Inventory";
        TextMesh InDi = PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), next, 0f), str, 2, 600);
        InDi.transform.parent = options.transform;

        str = "Position of party members' inventory bars";
        PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), (next + 28), 0f), str, 1, 400).transform.parent = options.transform;
        next += height;

        GameObject InDiIndividual = PGUI.MakeMMAdjust(cam, new Vector2(InDi.transform.position.x - 100f, (next + 54)), "Individual");
        InDiIndividual.transform.parent = options.transform;
        u = InDiIndividual.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_InDiIndividual;

        GameObject InDiGrouped = PGUI.MakeMMAdjust(cam, new Vector2(InDi.transform.position.x + 100f, (next + 54)), "Grouped");
        InDiGrouped.transform.parent = options.transform;
        u = InDiGrouped.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_InDiGrouped;

        InDiIndividual.GetComponentInChildren<TextMesh>().color = Color.gray;
        InDiGrouped.GetComponentInChildren<TextMesh>().color = Color.gray;

        next += height;

        str = "Text Status Updates";
        TextMesh TSU = PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), next, 0f), str, 2, 600);
        TSU.transform.parent = options.transform;

        str = "Text alerts for combat status, such as poison";
        PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), (next + 28), 0f), str, 1, 400).transform.parent = options.transform;
        next += height;

        GameObject TSUOn = PGUI.MakeMMAdjust(cam, new Vector2(TSU.transform.position.x - 60f, (next + 54)), "On");
        TSUOn.transform.parent = options.transform;
        u = TSUOn.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_TSUOn;

        GameObject TSUOff = PGUI.MakeMMAdjust(cam, new Vector2(TSU.transform.position.x + 60f, (next + 54)), "Off");
        TSUOff.transform.parent = options.transform;
        u = TSUOff.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_TSUOff;

        TSUOn.GetComponentInChildren<TextMesh>().color = Color.gray;
        TSUOff.GetComponentInChildren<TextMesh>().color = Color.gray;

        next += height;

        str = "Movement Speed";
        TextMesh MS = PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), next, 0f), str, 2, 600);
        MS.transform.parent = options.transform;

        str = "Party movement speed out of combat";
        PGUI.MakeLabel(str, options.transform.position + new Vector3((0 + offset), (next + 28), 0f), str, 1, 400).transform.parent = options.transform;
        next += height;

        GameObject MSNormal = PGUI.MakeMMAdjust(cam, new Vector2(TSU.transform.position.x - 60f, (next + 54)), "Relaxed");
        MSNormal.transform.parent = options.transform;
        u = MSNormal.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_MSNormal;

        GameObject MSFast = PGUI.MakeMMAdjust(cam, new Vector2(TSU.transform.position.x + 60f, (next + 54)), "Rushed");
        MSFast.transform.parent = options.transform;
        u = MSFast.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_MSFast;

        MSNormal.GetComponentInChildren<TextMesh>().color = Color.gray;
        MSFast.GetComponentInChildren<TextMesh>().color = Color.gray;

        // Three rows of space, then the full-screen button at the panel root's x. The return
        // button sits four rows lower.
        next += height * 3;

        GameObject TogFullScreen = PGUI.MakeMMButton(cam, new Vector2(options.transform.position.x, next), "Toggle Full Screen");
        TogFullScreen.transform.parent = options.transform;
        u = TogFullScreen.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_TogFullScreen;

        next += height * 4;

        GameObject Return = PGUI.MakeMMButton(cam, new Vector2(options.transform.position.x, next), "Back to Main Menu");
        Return.transform.parent = options.transform;
        u = Return.GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_BackToMainMenu;

        // Highlights are set once before the slide-in so the panel arrives showing the current
        // settings: every choice turns gray, then the one matching each setting turns white.
        musicVolume.text = Mathf.RoundToInt(configMusic * 100f) + "%";
        effectsVolume.text = Mathf.RoundToInt(configEffects * 100f) + "%";
        TuAuAlways.GetComponentInChildren<TextMesh>().color = Color.gray;
        TuAuCombat.GetComponentInChildren<TextMesh>().color = Color.gray;
        TuAuNever.GetComponentInChildren<TextMesh>().color = Color.gray;
        TuViAlways.GetComponentInChildren<TextMesh>().color = Color.gray;
        TuViCombat.GetComponentInChildren<TextMesh>().color = Color.gray;
        TuViNever.GetComponentInChildren<TextMesh>().color = Color.gray;
        DTPOff.GetComponentInChildren<TextMesh>().color = Color.gray;
        DTPOn.GetComponentInChildren<TextMesh>().color = Color.gray;
        InDiIndividual.GetComponentInChildren<TextMesh>().color = Color.gray;
        InDiGrouped.GetComponentInChildren<TextMesh>().color = Color.gray;
        TSUOn.GetComponentInChildren<TextMesh>().color = Color.gray;
        TSUOff.GetComponentInChildren<TextMesh>().color = Color.gray;
        MSNormal.GetComponentInChildren<TextMesh>().color = Color.gray;
        MSFast.GetComponentInChildren<TextMesh>().color = Color.gray;

        switch (configTurnAudio)
        {
            case 0:
                TuAuAlways.GetComponentInChildren<TextMesh>().color = Color.white;
                break;

            case 1:
                TuAuCombat.GetComponentInChildren<TextMesh>().color = Color.white;
                break;

            case 2:
                TuAuNever.GetComponentInChildren<TextMesh>().color = Color.white;
                break;
        }

        switch (configTurnVisual)
        {
            case 0:
                TuViAlways.GetComponentInChildren<TextMesh>().color = Color.white;
                break;

            case 1:
                TuViCombat.GetComponentInChildren<TextMesh>().color = Color.white;
                break;

            case 2:
                TuViNever.GetComponentInChildren<TextMesh>().color = Color.white;
                break;
        }

        // false lights the DTPOff button and true lights DTPOn.
        if (originalTitle == false)
        {
            DTPOff.GetComponentInChildren<TextMesh>().color = Color.white;
        }
        else if (originalTitle == dio)
        {
            DTPOn.GetComponentInChildren<TextMesh>().color = Color.white;
        }

        if (configInventoryGrouped == false)
        {
            InDiIndividual.GetComponentInChildren<TextMesh>().color = Color.white;
        }
        else if (configInventoryGrouped == dio)
        {
            InDiGrouped.GetComponentInChildren<TextMesh>().color = Color.white;
        }

        if (configTextStatusUpdate == false)
        {
            TSUOff.GetComponentInChildren<TextMesh>().color = Color.white;
        }
        else if (configTextStatusUpdate == dio)
        {
            TSUOn.GetComponentInChildren<TextMesh>().color = Color.white;
        }

        if (configFastMovement == false)
        {
            MSNormal.GetComponentInChildren<TextMesh>().color = Color.white;
        }
        else if (configFastMovement == dio)
        {
            MSFast.GetComponentInChildren<TextMesh>().color = Color.white;
        }

        while (phase[5] < 1f)
        {
            for (int i = 0; i < 6; i++)
            {
                int pos = (int)Mathf.SmoothStep((float)start[i], (float)end[i], phase[i]);
                mmb[i].transform.position = new Vector3(pos, mmb[i].transform.position.y, mmb[i].transform.position.z);
                phase[i] += Time.deltaTime;
            }
            options.transform.position = new Vector3((int)Mathf.SmoothStep((float)ostart, (float)oend, phase[5]), options.transform.position.y, options.transform.position.z);
            titleLogoMat.color = new Color(titleLogoMat.color.r, titleLogoMat.color.g, titleLogoMat.color.b, 1f - phase[5]);
            yield return new WaitForSeconds(0f);
        }

        // Until ButtonHandler_BackToMainMenu sets exitOptions, this loop redraws both percentages
        // and every highlight after each 1/60 s wait. The option handlers only change fields, so
        // this loop is how their clicks show up. A music value just under 0.7 after three steps
        // down from 1 still shows 70% through RoundToInt.
        while (exitOptions == false)
        {
            musicVolume.text = Mathf.RoundToInt(configMusic * 100f) + "%";
            effectsVolume.text = Mathf.RoundToInt(configEffects * 100f) + "%";
            TuAuAlways.GetComponentInChildren<TextMesh>().color = Color.gray;
            TuAuCombat.GetComponentInChildren<TextMesh>().color = Color.gray;
            TuAuNever.GetComponentInChildren<TextMesh>().color = Color.gray;
            TuViAlways.GetComponentInChildren<TextMesh>().color = Color.gray;
            TuViCombat.GetComponentInChildren<TextMesh>().color = Color.gray;
            TuViNever.GetComponentInChildren<TextMesh>().color = Color.gray;
            DTPOff.GetComponentInChildren<TextMesh>().color = Color.gray;
            DTPOn.GetComponentInChildren<TextMesh>().color = Color.gray;
            InDiIndividual.GetComponentInChildren<TextMesh>().color = Color.gray;
            InDiGrouped.GetComponentInChildren<TextMesh>().color = Color.gray;
            TSUOn.GetComponentInChildren<TextMesh>().color = Color.gray;
            TSUOff.GetComponentInChildren<TextMesh>().color = Color.gray;
            MSNormal.GetComponentInChildren<TextMesh>().color = Color.gray;
            MSFast.GetComponentInChildren<TextMesh>().color = Color.gray;

            switch (configTurnAudio)
            {
                case 0:
                    TuAuAlways.GetComponentInChildren<TextMesh>().color = Color.white;
                    break;

                case 1:
                    TuAuCombat.GetComponentInChildren<TextMesh>().color = Color.white;
                    break;

                case 2:
                    TuAuNever.GetComponentInChildren<TextMesh>().color = Color.white;
                    break;
            }

            switch (configTurnVisual)
            {
                case 0:
                    TuViAlways.GetComponentInChildren<TextMesh>().color = Color.white;
                    break;

                case 1:
                    TuViCombat.GetComponentInChildren<TextMesh>().color = Color.white;
                    break;

                case 2:
                    TuViNever.GetComponentInChildren<TextMesh>().color = Color.white;
                    break;
            }

            if (originalTitle == false)
            {
                DTPOff.GetComponentInChildren<TextMesh>().color = Color.white;
            }
            else if (originalTitle == dio)
            {
                DTPOn.GetComponentInChildren<TextMesh>().color = Color.white;
            }

            if (configInventoryGrouped == false)
            {
                InDiIndividual.GetComponentInChildren<TextMesh>().color = Color.white;
            }
            else if (configInventoryGrouped == dio)
            {
                InDiGrouped.GetComponentInChildren<TextMesh>().color = Color.white;
            }

            if (configTextStatusUpdate == false)
            {
                TSUOff.GetComponentInChildren<TextMesh>().color = Color.white;
            }
            else if (configTextStatusUpdate == dio)
            {
                TSUOn.GetComponentInChildren<TextMesh>().color = Color.white;
            }

            if (configFastMovement == false)
            {
                MSNormal.GetComponentInChildren<TextMesh>().color = Color.white;
            }
            else if (configFastMovement == dio)
            {
                MSFast.GetComponentInChildren<TextMesh>().color = Color.white;
            }

            yield return new WaitForSeconds(1f / 60f);
        }

        // The exit mirrors Credits: fresh staggered phases, buttons back to x 150, the panel out
        // to the right on phase[0], and the logo alpha rising with phase[5].
        phase = new float[] { 0f, -0.1f, -0.2f, -0.3f, -0.4f, -0.5f };

        start = new int[6];
        end = new int[6];

        ostart = (int)options.transform.position.x;
        oend = (int)(Screen.width + screenhalf.x);

        for (int i = 0; i < 6; i++)
        {
            start[i] = (int)mmb[i].transform.position.x;
            end[i] = 150;
        }

        ready = false;
        while (phase[5] < 1f)
        {
            for (int i = 0; i < 6; i++)
            {
                int pos = (int)Mathf.SmoothStep((float)start[i], (float)end[i], phase[i]);
                mmb[i].transform.position = new Vector3(pos, mmb[i].transform.position.y, mmb[i].transform.position.z);
                phase[i] += Time.deltaTime;
            }
            options.transform.position = new Vector3((int)Mathf.SmoothStep((float)ostart, (float)oend, phase[0]), options.transform.position.y, options.transform.position.z);
            titleLogoMat.color = new Color(titleLogoMat.color.r, titleLogoMat.color.g, titleLogoMat.color.b, phase[5]);
            yield return new WaitForSeconds(0f);
        }

        // Destroying the root also destroys every label and button parented to it, so the next
        // Options click builds a new panel with new handler subscriptions.
        Destroy(options);
        ready = true;
    }

    /// <summary>
    /// Builds the title in stages, each waiting for the one before: the background quad fades in
    /// with the music, then the logo fades in, then the buttons slide in, then ready is set and the
    /// version label appears, roughly four seconds in all.
    /// </summary>
    private IEnumerator SetupTitleImage()
    {
        // A screen-sized quad at z 100 with corners at (0,-1), (width,-1), (0,height) and
        // (width,height) in pixel units, for example up to (1280,720) on a 720-pixel screen.
        Vector3[] meshVerts = new Vector3[4];
        meshVerts[0] = new Vector3(0, -1, 100);
        meshVerts[1] = new Vector3(Screen.width, -1, 100);
        meshVerts[2] = new Vector3(0, Screen.height, 100);
        meshVerts[3] = new Vector3(Screen.width, Screen.height, 100);

        // Two triangles, 0-2-1 and 1-2-3, share the 1-2 diagonal and together cover the rectangle;
        // their winding sets which side is front-facing.
        int[] meshTris = new int[6];
        meshTris[0] = 0;
        meshTris[1] = 2;
        meshTris[2] = 1;
        meshTris[3] = 1;
        meshTris[4] = 2;
        meshTris[5] = 3;

        Vector3[] meshNorms = new Vector3[4];
        meshNorms[0] = Vector3.up;
        meshNorms[1] = Vector3.up;
        meshNorms[2] = Vector3.up;
        meshNorms[3] = Vector3.up;

        // The v coordinate is 1 at the y -1 edge and 0 at the height edge, so the texture's top
        // row lands on the low-y edge.
        Vector2[] meshUVs = new Vector2[4];
        meshUVs[0] = new Vector2(0, 1);
        meshUVs[1] = new Vector2(1, 1);
        meshUVs[2] = new Vector2(0, 0);
        meshUVs[3] = new Vector2(1, 0);

        Color32[] meshVCols = new Color32[4];
        meshVCols[0] = (Color32)Color.white;
        meshVCols[1] = (Color32)Color.white;
        meshVCols[2] = (Color32)Color.white;
        meshVCols[3] = (Color32)Color.white;

        // The vertex, normal, UV and color arrays all describe the same four vertices, indexed 0
        // to 3 by the triangles.
        Mesh mesh = new Mesh();
        mesh.vertices = meshVerts;
        mesh.triangles = meshTris;
        mesh.normals = meshNorms;
        mesh.uv = meshUVs;
        mesh.colors32 = meshVCols;

        GameObject go = new GameObject("TitleBackground");
        // Stored before any yield, so the title image handlers always find the background object.
        titlePageObject = go;
        MeshFilter backgroundMF = go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        // originalTitle is already loaded, because Start runs GetCurrentConfig before starting
        // this coroutine.
        if (originalTitle == true)
        {
            go.renderer.material = titleBGMat;
        }
        else
        {
            go.renderer.material = titleCensoredMat;
        }
        // Reading renderer.material gives this renderer its own material instance, and CloseScene
        // darkens that instance.
        workingMat = go.renderer.material;
        backgroundMF.mesh = mesh;

        // The background starts black, and the loop below brightens it.
        go.renderer.material.color = Color.black;
        float fadeSpeed = 0.025f;
        Color workCol = Color.black;

        // One second of black, then the title song starts while the fade runs.
        yield return new WaitForSeconds(1f);
        gaudio.PlayMusic(titleSongIndex, 1f, 0.5f);

        // Each step adds 0.025 to red, green and blue and waits 1/60 s, so going from black to
        // white takes 40 steps, about two thirds of a second.
        while (go.renderer.material.color != Color.white)
        {
            workCol = go.renderer.material.color;
            workCol = new Color(workCol.r + fadeSpeed, workCol.g + fadeSpeed, workCol.b + fadeSpeed, 1f);
            go.renderer.material.color = workCol;
            yield return new WaitForSeconds(1f / 60f);
        }
        go.renderer.material.color = workCol;

        // A second quad of the same shape at z 10, used for the logo.
        meshVerts = new Vector3[4];
        meshVerts[0] = new Vector3(0, -1, 10);
        meshVerts[1] = new Vector3(Screen.width, -1, 10);
        meshVerts[2] = new Vector3(0, Screen.height, 10);
        meshVerts[3] = new Vector3(Screen.width, Screen.height, 10);

        meshTris = new int[6];
        meshTris[0] = 0;
        meshTris[1] = 2;
        meshTris[2] = 1;
        meshTris[3] = 1;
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
        meshVCols[0] = (Color32)Color.white;
        meshVCols[1] = (Color32)Color.white;
        meshVCols[2] = (Color32)Color.white;
        meshVCols[3] = (Color32)Color.white;

        mesh = new Mesh();
        mesh.vertices = meshVerts;
        mesh.triangles = meshTris;
        mesh.normals = meshNorms;
        mesh.uv = meshUVs;
        mesh.colors32 = meshVCols;

        // go now refers to the logo; the background stays reachable through titlePageObject.
        go = new GameObject("TitleLogo");
        MeshFilter logoMF = go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        go.renderer.material = titleLogoMat;
        logoMF.mesh = mesh;

        // The logo starts fully transparent. Each step sets red, green and blue to 1 and raises
        // alpha by 0.025, so again about 40 steps.
        titleLogoMat.color = Color.clear;
        workCol = Color.clear;
        fadeSpeed = 0.025f;
        while (titleLogoMat.color != Color.white)
        {
            workCol = titleLogoMat.color;
            workCol = new Color(1f, 1f, 1f, workCol.a + fadeSpeed);
            titleLogoMat.color = workCol;
            yield return new WaitForSeconds(1f / 60f);
        }
        // Snaps to exact white once the loop ends.
        titleLogoMat.color = Color.white;

        // Buttons start off the left edge at x -300, stacked 40 apart from y 300, so the six sit
        // at 300, 340, 380, 420, 460 and 500.
        int left = -300;
        int top = 300;
        int height = 40;
        // A new array replaces the field's initial one, and from here on the slide loops elsewhere
        // rely on all six slots being filled.
        mmb = new GameObject[6];
        mmb[0] = PGUI.MakeMMButton(cam, new Vector2(left, top), "Start New Character");
        tk2dUIItem u = mmb[0].GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_Start;
        top += height;
        mmb[1] = PGUI.MakeMMButton(cam, new Vector2(left, top), "Character Template");
        u = mmb[1].GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_CharacterCreation;
        top += height;
        mmb[2] = PGUI.MakeMMButton(cam, new Vector2(left, top), "Load Game");
        u = mmb[2].GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_Load;
        top += height;
        mmb[3] = PGUI.MakeMMButton(cam, new Vector2(left, top), "Options");
        u = mmb[3].GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_Options;
        top += height;
        mmb[4] = PGUI.MakeMMButton(cam, new Vector2(left, top), "Credits");
        u = mmb[4].GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_Credits;
        top += height;
        mmb[5] = PGUI.MakeMMButton(cam, new Vector2(left, top), "Quit");
        u = mmb[5].GetComponent<tk2dUIItem>();
        u.OnClickUIItem += ButtonHandler_Quit;
        top += height;

        int pos = left;
        float[] phase = { 0f, -0.1f, -0.2f, -0.3f, -0.4f, -0.5f };
        // Same stagger as the other slides: each button moves from -300 to 150, and button i
        // starts 0.1 times i seconds after button 0.
        while (phase[5] < 1f)
        {
            for (int i = 0; i < 6; i++)
            {
                pos = (int)Mathf.SmoothStep((float)left, (float)150, phase[i]);
                mmb[i].transform.position = new Vector3(pos, mmb[i].transform.position.y, mmb[i].transform.position.z);
                phase[i] += Time.deltaTime;
            }
            yield return new WaitForSeconds(0f);
        }
        // ready turns true and the version label is created with no yield in between, so any click
        // handler that passes the ready check finds versionNumberLabel set.
        ready = true;

        string str = versionNumber;
        // The label goes at (10, 718), anchored lower-left, showing versionNumber.
        versionNumberLabel = PGUI.MakeLabel("label", new Vector3(10, 718, 20), str, 1, 100, false, TextAnchor.LowerLeft);
    }

    /// <summary>
    /// In-place Fisher–Yates shuffle. Walking down from the last index, each slot swaps with a
    /// random slot at or below it. Random.Range with int bounds excludes the upper bound, so i + 1
    /// lets pos equal i. For three items, i = 2 picks from 0..2 and i = 1 from 0..1. Arrays of
    /// length 0 or 1 are left unchanged, and a null array throws on arr.Length.
    /// </summary>
    public static void ShuffleArray<T>(T[] arr)
    {
        for (int i = arr.Length - 1; i > 0; i--)
        {
            int pos = Random.Range(0, i + 1);
            T tmp = arr[i];
            arr[i] = arr[pos];
            arr[pos] = tmp;
        }
    }
}
