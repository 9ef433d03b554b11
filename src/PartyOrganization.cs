/*
 * Builds and runs the party-setup screen. On start it reads the save in Paging.page, paints an
 * 80x64 portrait for every saved hero into one 1024x1024 atlas that replaces sprite collection 11,
 * and lays out a clickable roster plus four party slots along the top. Each hero's portrait comes
 * from one of three sources: layered creation data stored in a Roster PNG, an appearance file in
 * NPCRoster, or a custom 80x64 PNG from PCCustom, whose atlas is built once and kept in
 * Paging.modsprites. Clicking a slot adds or removes a name in Paging.page.party, and every such
 * change goes through UpdatePartyButtons, which recolors the slots and then calls
 * UpdatePartySprites. Escape, F5 or the Return button play a slide-out transition and then load
 * the Overworld scene.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;

public class PartyOrganization : MonoBehaviour {
    /// <summary>
    /// Cached in Start from each service's static instance; the other methods use these fields
    /// rather than looking the instance up again.
    /// </summary>
    public static Sprite sprite;
    public static PixelGUI PGUI;
    public static GAudio gaudio;
    public static Effects effects;

    /// <summary>
    /// The camera's position anchors the cursor and the transition gel, and the GUI slots, labels
    /// and icons are parented to it.
    /// </summary>
    public Camera cam;
    //saved/debug stuff
    tk2dSprite cursor;
    bool devMode = false;
    public Material LRMat;
    public Material cameraTransition;
    public Material basicMat;
    public Texture2D CharacterTemplate;
    /// <summary>
    /// charBase holds body tiles, either 40x64 with 51 per row or 80x64 with 25 per row. charOL
    /// holds 40x64 layer tiles, 48 per row. monsterVariations holds variant overlays. Rows are
    /// counted down from a fixed top row.
    /// </summary>
    public Texture2D charBase;
    public Texture2D charOL;
    public Texture2D monsterVariations;
    /// <summary>
    /// Put on both runtime atlases: collection 11 and the mod collection.
    /// </summary>
    public Shader CustomCharShader;

    /// <summary>
    /// Trimmed copy of a SavedHero that carries only what GetPortraitArt needs, plus the source
    /// type decided in CompilePartySprites.
    /// </summary>
    public class leanHero {

        public string name;
        public string crime;
        public herotype type;
        public int variant;
		public float trust;
    }
	/// <summary>
	/// Says which source supplies a hero's portrait art; this class only ever assigns PC, NPC or
	/// MONSTER.
	/// </summary>
	public enum herotype{
		PC,
		NPC,
		MONSTER,
		Length
	}

    /// <summary>
    /// Full-screen quad created once by CameraTransition and reused for the slide out.
    /// </summary>
    GameObject transitionGel;
    /// <summary>
    /// slots and names are indexed like Paging.page.heroes; partySlots, partyNames and partyClasses
    /// are indexed like Paging.page.party, which has four entries.
    /// </summary>
    GameObject[] slots;
    TextMesh[] names;
    GameObject[] partySlots;
    TextMesh[] partyNames;
    /// <summary>
    /// Icon for each party slot, taken from GetBestStat; entries stay null until a hero first fills
    /// that slot.
    /// </summary>
    tk2dSprite[] partyClasses;
    Material[] portraitMats = new Material[8];
    List<tk2dSprite> spriteList = new List<tk2dSprite>(); //to animate and control character sprites
    /// <summary>
    /// Party portraits from collection 11; each is made on the first UpdatePartySprites call and
    /// re-pointed on later calls.
    /// </summary>
    tk2dSprite[] partySprites = new tk2dSprite[4];

    /// <summary>
    /// Half the screen size in pixels, taken once when the component is created.
    /// </summary>
    Vector3 screenhalf = new Vector3((Screen.width / 2), (Screen.height / 2), 0);

    // Use this for initialization
    void Start() {
        sprite = Sprite.instance;
        PGUI = PixelGUI.instance;
        gaudio = GAudio.Instance;
        effects = Effects.instance;

        // The hardware cursor is hidden, and the tk2d arrow sprite made below is drawn in its
        // place and moved each frame by Update.
        Screen.showCursor = false;
        cursor = sprite.MakeAnimatedSprite("cursor", cam.transform.position - screenhalf + Input.mousePosition, "ArrowCursorL", 1);

        // This must come before SetupGUI, because it fills collection 11 and Paging.modlist, and
        // UpdatePartySprites reads both while the GUI is being built.
        CompilePartySprites();

        // StartCoroutine runs each coroutine up to its first yield at once. SetupGUI's only yield
        // is at its end, so the whole GUI is laid out here from the current hero list.
        StartCoroutine(CameraTransition());
        StartCoroutine(SetupGUI());

        // This runs after CompilePartySprites and SetupGUI have read the hero list, so the
        // placeholder hero is not in the atlas or slots built above. It gives the save a first
        // hero and a location.
        if (Paging.page.heroes.Count == 0) {//BRAND NEW SAVE FILE!
            SavedHero TestHero = new SavedHero();
            TestHero.name = "Testing Save File";
            TestHero.crime = "Criminal";
            Paging.page.heroes.Add(TestHero);
            Paging.page.location = "Nowhere in particular";
        }
    }

    // Update is called once per frame
    void Update() {

        // P saves a screenshot named from the first party entry and the accumulated play time, in
        // a Screenshots folder beside the data folder; that folder is created on first use.
        if (Input.GetKeyDown(KeyCode.P)) {
            //capture custom party screenshot
            if (!System.IO.Directory.Exists(Application.dataPath + "/../Screenshots")) {
                System.IO.Directory.CreateDirectory(Application.dataPath + "/../Screenshots");
            }
            Application.CaptureScreenshot(Application.dataPath + "/../Screenshots/" + Paging.page.party[0] + "_" + Paging.page.time + ".png");
        }

        if (Input.GetKeyDown(KeyCode.BackQuote)) {
            devMode = !devMode;
        }

        // F5 or Escape leaves the screen the same way as the Return button, without disabling that
        // button.
        if (Input.GetKeyDown(KeyCode.F5) || Input.GetKeyDown(KeyCode.Escape)) {
            StartCoroutine(QuitToWorldMap());
        }

        // Reapplied every frame so the system cursor stays hidden.
        Screen.showCursor = false;
        // Mouse y is measured from the bottom of the screen, so it is flipped against
        // Screen.height before being offset from the camera. Example on a 1280x720 screen with the
        // camera at the origin: mouse (100, 700) maps to (-540, -340, 0.5).
        Vector3 cursorPos = cam.transform.position - screenhalf + new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0.5f);
        cursor.transform.position = cursorPos;

        // Play time accumulates in seconds on the save while this screen is open; it also names
        // screenshots.
        Paging.page.time += Time.deltaTime;
    }

    void OnGUI() {
    }

    public void ButtonHandler_QuitToOverworld(tk2dUIItem u) {
        // The clicked button's collider is turned off first, so a second click cannot start
        // another quit.
        u.gameObject.collider.enabled = false;
        StartCoroutine(QuitToWorldMap());
    }

    public void ButtonHandler_ReportButton(tk2dUIItem u) {
        // Only party slots 1-3 get this handler in SetupGUI, so slot 0 is never cleared here. The
        // slot is found by the clicked object's index in partySlots. An already empty slot does
        // nothing and plays no sound.
        int partyPosition = System.Array.IndexOf(partySlots, u.gameObject);
        if (Paging.page.party[partyPosition] != string.Empty) {
            gaudio.PlaySFX(0, 1.0f, 1.0f, 0.0f, 0, 0);
            Paging.page.party[partyPosition] = string.Empty;
            UpdatePartyButtons();
        }
    }

    public void ButtonHandler_ReportButtonRoster(tk2dUIItem u) {
        // Roster slots were built in hero order, so the clicked slot's index is also the hero's
        // index in Paging.page.heroes. Roster slot 0 has no handler.
        int heropos = System.Array.IndexOf(slots, u.gameObject);
        bool inParty = false;
        foreach (string partyName in Paging.page.party) {
            if (partyName == Paging.page.heroes[heropos].name) {
                inParty = true;
                break;
            }
        }
        // Incapacitated heroes pass through both branches untouched, so they can be neither
        // removed from nor added to the party from the roster.
        if (inParty && !Paging.page.heroes[heropos].incapacitated) {
            // Clears every party entry holding this name, refreshing the buttons and playing the
            // sound once per match.
            for (int i = 0; i < 4; i++) {
                if (Paging.page.party[i] == Paging.page.heroes[heropos].name) {
                    Paging.page.party[i] = string.Empty;
                    gaudio.PlaySFX(0, 1.0f, 1.0f, 0.0f, 0, 0);
                    UpdatePartyButtons();
                }
            }
        } else {
            if (!Paging.page.heroes[heropos].incapacitated) {
                // Scans from 3 down to 1, so the last write is the lowest empty slot, and slot 0
                // is never chosen. Left at 0, it means the party is full. Example: party {A, "",
                // B, ""} sets 3 and then 1, so the hero goes into slot 1.
                int emptyspot = 0;
                for (int i = 3; i > 0; i--) {
                    if (Paging.page.party[i] == string.Empty) {
                        emptyspot = i;
                    }
                }
                if (emptyspot > 0) {
                    Paging.page.party[emptyspot] = Paging.page.heroes[heropos].name;
                    gaudio.PlaySFX(0, 1.0f, 1.0f, 0.0f, 0, 0);
                    UpdatePartyButtons();
                }
            }
        }

    }

    //compile portraits 
    void CompilePartySprites() {
        //Get a list of PC Files, so as to apart them from monsters and npcs
        if (Paging.modsprites == null) {
            // CreateModList sets Paging.modsprites before reading any file, so this runs once per
            // run, and later visits reuse the static mod list.
            CreateModList();
        }
        // Roster and NPCRoster must exist, because Directory.GetFiles throws on a missing folder.
        // Only the file names are used, to tell PCs and NPCs apart.
        string[] fileEntries = Directory.GetFiles(Application.dataPath + "/../Roster");
        List<string> pc_list = new List<string>();
        for (int i = 0; i < fileEntries.Length; i++) {
            // The file name is taken up to the first dot.
            pc_list.Add(Path.GetFileName(fileEntries[i]).Split('.')[0]);
        }
        // NPC files use the same first-dot naming; for example, "Guard.npc" gives "Guard".
        string[] npcfileEntries = Directory.GetFiles(Application.dataPath + "/../NPCRoster");
        List<string> npc_list = new List<string>();
        for (int i = 0; i < npcfileEntries.Length; i++) {
            npc_list.Add(Path.GetFileName(npcfileEntries[i]).Split('.')[0]);
        }


        //replacement texture for the party member character placement
        Texture2D texBuffer = new Texture2D(16 * 64, 16 * 64);
        // The name decides the art source: a match in Roster wins, then NPCRoster, and anything
        // else is drawn as a monster from the file named by its crime. Hero i is painted into
        // atlas cell i, which matches the sprite index used below and in UpdatePartySprites.
        for (int i = 0; i < Paging.page.heroes.Count; i++) {
            SavedHero sh = Paging.page.heroes[i];
            leanHero pushHero = new leanHero();
            pushHero.name = sh.name;
            pushHero.crime = sh.crime;
            pushHero.variant = sh.variant;
			pushHero.trust = sh.trust;
            if (pc_list.Contains(sh.name)) {
                pushHero.type = herotype.PC;
            } else {
                if (npc_list.Contains(sh.name)) {
                    pushHero.type = herotype.NPC;
                } else {
                    pushHero.type = herotype.MONSTER;
                }
            }
            GetPortraitArt(pushHero, texBuffer, i);
        }
        // One Apply uploads all the SetPixel writes made by GetPortraitArt.
        texBuffer.Apply();

        //now convert texBuffer into a sprite collection that can be assigned to the sprite system
        string[] spritenames = new string[200];
        Rect[] spriterects = new Rect[200];
        Vector2[] spritemids = new Vector2[200];
        // Frame rects for a 12-column grid of 80x64 cells. For example, i = 13 gives the rect (80,
        // 896, 80, 64). Every frame shares the pivot (40, 52).
        for (int i = 0; i < 200; i++) {
            spritenames[i] = "CustomSprite";
            spriterects[i] = new Rect((i % 12) * 80, 1024 - (i / 12) * 64 - 64, 80, 64);
            spritemids[i] = new Vector2(40, 52);
        }
        // Overwrites collection 11 in the shared sprite system, so later MakeSprite and SetSprite
        // calls with 11 use this atlas. Point filtering keeps the pixels unblended.
        sprite.spriteCollections[11] = tk2dSpriteCollectionData.CreateFromTexture(texBuffer, tk2dSpriteCollectionSize.PixelsPerMeter(0.5f), spritenames, spriterects, spritemids);
        sprite.spriteCollections[11].textures[0].filterMode = FilterMode.Point;
        sprite.spriteCollections[11].material.shader = CustomCharShader;

        // Roster portraits sit five per row, 250 apart across and 55 apart per row, with each row
        // 0.05 nearer in z. For example, hero 7 lands at (564, 245, 7.95).
        Vector3 buttonOrigin = new Vector3(64, 190, 8);
        for (int i = 0; i < Paging.page.heroes.Count; i++) {
            SavedHero sh = Paging.page.heroes[i];

            //generate sprite representing hero/npc/monster
            tk2dSprite buffSprite = sprite.MakeSprite(sh.name, buttonOrigin + new Vector3((i % 5) * 250, (i / 5) * 55, 0 - ((i / 5) * 0.05f)), 11, i, Color.white, 0.5f);
            spriteList.Add(buffSprite);
            // A hero whose name matches a PCCustom file shows that custom frame instead; if names
            // repeat in the mod list, the last match wins.
            if (Paging.modlist != null) {
                for (int m = 0; m < Paging.modlist.Count; m++) {
                    if (sh.name == Paging.modlist[m]) {
                        buffSprite.SetSprite(Paging.modsprites, m);
                    }
                }
            }

            // A trust of 3 or more adds sprite 183 from collection 7 at offset (35, -10) from the
            // portrait.
            if (sh.trust >= 3) {
                sprite.MakeSprite("trust", buttonOrigin + new Vector3(35 + ((i % 5) * 250), -10 + ((i / 5) * 55), 1.5f), 7, 183, Color.white, 0.5f);
            }

            // Looks up the first hero that shares hero i's name, so with duplicate names the icon
            // follows the earlier hero's stats.
            foreach (SavedHero hero in Paging.page.heroes) {
                if (hero.name == Paging.page.heroes[i].name) {
                    sprite.MakeSprite("icon", buttonOrigin + new Vector3(35 + ((i % 5) * 250), 7 + ((i / 5) * 55), 1.5f), 7, GetBestStat(hero), Color.white, 0.5f);
                    break;
                }
            }
        }
    }
    //collect mod sprites if they are available
    void CreateModList() {
        // Both statics are set before any file is read. Even an empty PCCustom leaves a non-null,
        // empty mod collection, and CompilePartySprites will not call this again.
        Paging.modlist = new List<string>();
        Paging.modsprites = new tk2dSpriteCollectionData();

        //first, check for fresh customs in the PCCustom folder
        string freshPath = Application.dataPath + "/../PCCustom";
        // Read the freshs
        string[] freshPCs = Directory.GetFiles(freshPath);
        List<string> freshNames = new List<string>();
        // PCCustom must exist, as GetFiles throws otherwise. With no files in it, the empty
        // collection created above is kept.
        if (freshPCs.Length > 0) {
            //make texture buffer atlas to hold them all
            Texture2D texBuffer = new Texture2D(1024, 1024);
            // The new texture is filled with transparent pixels so that unused cells draw nothing;
            // this takes 1024x1024 SetPixel calls.
            for (int i = 0; i < 1024; i++) {
                for (int j = 0; j < 1024; j++) {
                    texBuffer.SetPixel(j, i, Color.clear);
                }
            }
            foreach (string file in freshPCs) {
                // Only names ending in png, in any letter case, are read. Images that are not
                // exactly 80x64 are skipped without adding a name.
                if (file.Substring(file.Length - 3, 3).ToLower() == "png") {
                    //it is a png file, load it up
                    Texture2D loadTex = new Texture2D(4, 4);
                    // The whole file is read into memory, and LoadImage then resizes the 4x4
                    // texture to the image's own size.
                    FileStream loadStream = new FileStream(file, FileMode.Open, FileAccess.Read);
                    byte[] loadBytes = new byte[loadStream.Length];
                    loadStream.Read(loadBytes, 0, (int)loadStream.Length);
                    loadTex.LoadImage(loadBytes);
                    loadStream.Close();
                    if (loadTex.width == 80 && loadTex.height == 64) {
                        string modname = Path.GetFileName(file).Split('.')[0];
                        //found custom , inject into texBuffer->modsprites
                        for (int loop = 0; loop < 64; loop++) {
                            for (int loopb = 0; loopb < 80; loopb++) {
                                int sample_x = loopb;
                                int sample_y = loop;
                                // The target cell is the index the name is about to take in
                                // modlist, so frame m in modsprites belongs to modlist[m]. For
                                // example, the 14th accepted file (Count 13) fills x 80-159, y
                                // 64-127.
                                int inject_x = ((Paging.modlist.Count % 12) * 80) + loopb;
                                int inject_y = (Paging.modlist.Count / 12) * 64 + loop;
                                texBuffer.SetPixel(inject_x, inject_y, loadTex.GetPixel(sample_x, sample_y));
                            }
                        }
                        Paging.modlist.Add(modname);
                    }
                }
            }
            texBuffer.Apply();
            // Uses the same 12-column frame layout as the party atlas, so frame indices line up
            // with modlist positions.
            string[] spritenames = new string[200];
            Rect[] spriterects = new Rect[200];
            Vector2[] spritemids = new Vector2[200];
            for (int i = 0; i < 200; i++) {
                spritenames[i] = "CustomSprite";
                spriterects[i] = new Rect((i % 12) * 80, 1024 - (i / 12) * 64 - 64, 80, 64);
                spritemids[i] = new Vector2(40, 52);
            }
            Paging.modsprites = tk2dSpriteCollectionData.CreateFromTexture(texBuffer, tk2dSpriteCollectionSize.PixelsPerMeter(0.5f), spritenames, spriterects, spritemids);
            Paging.modsprites.textures[0].filterMode = FilterMode.Point;
            Paging.modsprites.material.shader = CustomCharShader;
        }
    }

    /// <summary>
    /// Forms nine products, each pairing one of force, guile or magic with one of attack, defense
    /// or utility, and returns a collection 7 sprite index for the largest. Example: force 3, guile
    /// 1 and magic 2 with attack 2, defense 1 and utility 1 give 6,3,3,2,1,1,4,2,2. Index 0 wins
    /// alone, so 140 is returned.
    /// </summary>
    int GetBestStat(SavedHero sh) {
        int[] stats = { (sh.force * sh.attack),
		(sh.force * sh.defense),
		(sh.force * sh.utility),
		(sh.guile * sh.attack),
		(sh.guile * sh.defense),
		(sh.guile * sh.utility),
		(sh.magic * sh.attack),
		(sh.magic * sh.defense),
		(sh.magic * sh.utility)
		};
        //find best stat
        int beststat = 0;
        // The strict > keeps the earlier index when two values are equal.
        for (int i = 0; i < 9; i++) {
            if (stats[i] > stats[beststat]) {
                beststat = i;
            }
        }
        //check tie
        bool tie = false;
        // Any other product equal to the maximum counts as a tie and returns 8 instead. For
        // example, force = guile = 2 with attack 3 makes products 0 and 3 both 6, if nothing else
        // is larger.
        for (int i = 0; i < 9; i++) {
            if (stats[i] == stats[beststat] && i != beststat) {
                tie = true;
                break;
            }
        }

        if (tie) {
            return 8;
        }

        // beststat is always 0-8 here, so the switch covers every value; the final return is there
        // only so that every code path returns.
        switch (beststat) {
            case 0:
                return 140;
            case 1:
                return 154;
            case 2:
                return 157;
            case 3:
                return 141;
            case 4:
                return 155;
            case 5:
                return 169;
            case 6:
                return 142;
            case 7:
                return 156;
            case 8:
                return 170;
        }
        return 140;
    }

    /// <summary>
    /// Paints one hero onto a transparent 80x64 canvas, then copies the canvas into cell position
    /// of the shared atlas, 12 cells per row. Only pixels with nonzero alpha are written, so each
    /// later draw overlays the earlier ones.
    /// </summary>
    void GetPortraitArt(leanHero lh, Texture2D destination, int position) {
        //height may vary from team to team, but thats ok
        Texture2D fullTex = new Texture2D(80, 64);
        for (int i = 0; i < fullTex.height; i++) {
            for (int j = 0; j < fullTex.width; j++) {
                fullTex.SetPixel(j, i, Color.clear);
            }
        }

        // PC is also the default case, so any other type value is read as creation data from
        // Roster.
        switch (lh.type) {
            case herotype.PC:
            default:
                int[] layers = new int[40];//should hold values to determine shading
                Color[] colors = new Color[40];

                // Needs Roster/<name>.png, which DecodePng turns into 180 bytes. Fixed offsets: 11
                // gender, 12 race (0 Human, 1 Orc, any other value leaves race unset), 13 size, 15
                // skin, 17 body.
                byte[] data = DecodePng(Application.dataPath + "/../Roster/" + lh.name + ".png");
                actor fetched = new actor();
                fetched.gender = data[11];
                if (data[12] == 0) {
                    fetched.race = "Human";
                } else if (data[12] == 1) {
                    fetched.race = "Orc";
                }
                fetched.size = data[13];

                fetched.skin = data[15];
                fetched.body = data[17];

                for (int i = 0; i < 40; i++) {
                    //each layer has default values of 0,0,0 , none
                    //so we can go through and set each one
                    //this loop will run 40 times, setting each value
                    int datapos = 19 + (i * 4);
                    // Layer i reads bytes 20+4i to 23+4i: a tile byte and then r, g, b. Layer 39
                    // ends at byte 179, the last of the 180. A tile byte above 64 marks the layer
                    // empty (-1).
                    if (data[datapos + 1] > 64) {
                        layers[i] = -1;
                    } else {
                        layers[i] = data[datapos + 1];
                    }
                    //colors
                    if (data[datapos + 2] > 0) {
                        colors[i].r = data[datapos + 2] / 255.0f;
                    }
                    if (data[datapos + 3] > 0) {
                        colors[i].g = data[datapos + 3] / 255.0f;
                    }
                    if (data[datapos + 4] > 0) {
                        colors[i].b = data[datapos + 4] / 255.0f;
                    }
                    //if any colors, set alpha
                    if ((colors[i].r + colors[i].g + colors[i].b) > 0) {
                        // A layer whose three color bytes are all zero keeps alpha 0, so its
                        // pixels fail the alpha test below and draw nothing, even when a tile is
                        // set.
                        colors[i].a = 255;
                    }
                    //else default is clear
                }

                //got all creation data

                //draw to blank
                //draw skin
                int pos = fetched.body + (fetched.gender * 6) + (data[12] * 12) + ((fetched.skin / 4)) * 51;
                // pos is the skin tile index: body, plus 6 per gender, 12 per race, and 51 (one
                // sheet row) per group of four skin values. For example, body 2, gender 1, race 0
                // and skin 5 give 59, which is column 8, row 30, so the tile starts at (320,
                // 1920).
                int startx = 40 * (pos % 51);
                int starty = 64 * (31 - (pos / 51));
                //pick appropriate color for skin
                Color skinCol = Color.white;
                // skin % 4 picks a tint that is multiplied into the body pixels; a remainder of 0
                // keeps white.
                switch (fetched.skin % 4) {
                    case 1:
                        skinCol = new Color32(160, 160, 128, 255);
			
                        break;
                    case 2:
                        skinCol = new Color32(160, 128, 128, 255);
                        break;
                    case 3:
                        skinCol = new Color32(128, 128, 160, 255);
                        break;
                    default:
                        skinCol = Color.white;
                        break;
                }
                // The 40-wide tile is drawn at x + 20, centred in the 80-wide canvas.
                for (int loop = 0; loop < 64; loop++) {
                    for (int loopb = 0; loopb < 40; loopb++) {
                        Color bodycol = charBase.GetPixel(startx + loopb, starty + loop);
                        if (bodycol.a != 0) {
                            fullTex.SetPixel(loopb + 20, loop, bodycol * skinCol);
                        }
                    }
                }
                //second, draw all layers
                for (int i = layers.Length - 1; i >= 0; i--) {
                    if (layers[i] >= 0) {
                        pos = fetched.body + (fetched.gender * 6) + (data[12] * 12) + layers[i] * 24;
                        startx = 40 * (pos % 48);
                        starty = 64 * (31 - (pos / 48));
                        for (int loop = 0; loop < 64; loop++) {
                            for (int loopb = 0; loopb < 40; loopb++) {
                                //for each px in this chunk
                                Color olcol = charOL.GetPixel(startx + loopb, starty + loop) * colors[i];
                                if (olcol.a != 0) {
                                    fullTex.SetPixel(loopb + 20, loop, olcol);
                                }
                            }
                        }
                    }
                }
                break;
            case herotype.NPC://hero is an npc
                //actual details aren't used, just the appearance
                //npc is of the form name.npc
                //can be found in /NPCRoster/
                NPC get = (NPC)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../NPCRoster/" + lh.name + ".npc");

#region draw body
                int h = 64;
                int w = 40;
                int x, y, npcpos;
                int moveright;
                // Small bodies are 40 wide and shifted 20 right. They index the 51-per-row sheet
                // after an offset of 24, plus 24 per block of 26 skins, clamped to 24-96. For
                // example, cSkin 30 gives offset 48, tile 78, column 27, row 30, source (1080,
                // 1920). Large bodies use 80-wide tiles, 25 per row, counted down from row 25,
                // with no shift.
                if (get.cSize == 0) {//small

                    int lateshift = 24;
                    lateshift += (get.cSkin / 26) * 24;
                    lateshift = Mathf.Clamp(lateshift, 24, 96);
                    npcpos = get.cSkin + lateshift;
                    x = (40 * (npcpos % 51));
                    y = (64 * (31 - (npcpos / 51)));
                    moveright = 20;
                } else {
                    w += 40;
                    npcpos = get.cSkin;
                    x = (80 * (npcpos % 25));
                    y = (64 * (25 - (npcpos / 25)));
                    moveright = 0;
                }
                for (int loop = 0; loop < h; loop++) {
                    for (int loopb = 0; loopb < w; loopb++) {
                        Color bodycol = charBase.GetPixel(x + loopb, y + loop);
                        if (bodycol.a != 0) {
                            fullTex.SetPixel(loopb + moveright, loop, bodycol);
                        }
                    }
                }
                #endregion
                break;
            case herotype.MONSTER://hero is a monster
                //monster could either be stock, or packaged with mods
                //check the monster roster for its appearance
                //monster is of the form crimeName.npc
                //can be found in /NPCRoster/
                NPC mob = (NPC)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../NPCRoster/" + lh.crime + ".npc");
                #region draw body
                h = 64;
                w = 40;
                int mobpos;
                // Same layout as NPC bodies, but the skin block size is 27; cSkin 30 still gives
                // offset 48 and tile 78.
                if (mob.cSize == 0) {//small, sprites on multiple rows
                    int lateshift = 24;
                    lateshift += (mob.cSkin / 27) * 24;
                    lateshift = Mathf.Clamp(lateshift, 24, 96);
                    mobpos = mob.cSkin + lateshift;
                    x = (40 * (mobpos % 51));
                    y = (64 * (31 - (mobpos / 51)));
                    moveright = 20;
                } else {
                    w += 40;
                    mobpos = mob.cSkin;
                    x = (80 * (mobpos % 25));
                    y = (64 * (25 - (mobpos / 25)));
                    moveright = 0;
                }
                for (int loop = 0; loop < h; loop++) {
                    for (int loopb = 0; loopb < w; loopb++) {
                        Color bodycol = charBase.GetPixel(x + loopb, y + loop);
                        if (bodycol.a != 0) {
                            fullTex.SetPixel(loopb + moveright, loop, bodycol);
                        }
                    }
                }
                #endregion

                #region variant
                // The variant is spent greedily in parts of 4, 2 and 1, and each part draws its
                // own overlay from monsterVariations on top of the body. For example, 7 draws the
                // 4, 2 and 1 parts, while 9 draws the 4 part twice and then the 1 part. Zero or a
                // negative value draws nothing.
                int var = lh.variant;
                while (var > 0) {
                    // Each variation entry is three frames side by side: small entries are 120
                    // wide with 17 per row, large entries 240 wide with 8 per row. The 1-point
                    // frame sits at offset 0, the 2-point frame one frame width in (40 or 80), and
                    // the 4-point frame two widths in.
                    if (var >= 4) {
                        if (mob.cSize == 0) {//small
                            mobpos = mob.cVariationSmall;
                            x = (120 * (mobpos % 17)) + 80;
                            y = (64 * (15 - (mobpos / 17)));
                            moveright = 20;
                        } else {
                            mobpos = mob.cVariationLarge;
                            x = (240 * (mobpos % 8)) + 160;
                            y = (64 * (7 - (mobpos / 8)));
                            moveright = 0;
                        }
                        // w and h are still the body's 40 or 80 by 64, which matches the frame
                        // width for the mob's size.
                        for (int loop = 0; loop < h; loop++) {
                            for (int loopb = 0; loopb < w; loopb++) {
                                Color bodycol = monsterVariations.GetPixel(x + loopb, y + loop);
                                if (bodycol.a != 0) {
                                    fullTex.SetPixel(loopb + moveright, loop, bodycol);
                                }
                            }
                        }
                        var -= 4;

                    }
                    //2pt variant
                    else if (var >= 2) {
                        if (mob.cSize == 0) {//small
                            mobpos = mob.cVariationSmall;
                            x = ((120) * (mobpos % 17)) + 40;
                            y = (64 * (15 - (mobpos / 17)));
                            moveright = 20;
                        } else {
                            mobpos = mob.cVariationLarge;
                            x = ((240) * (mobpos % 8)) + 80;
                            y = (64 * (7 - (mobpos / 8)));
                            moveright = 0;
                        }

                        for (int loop = 0; loop < h; loop++) {
                            for (int loopb = 0; loopb < w; loopb++) {
                                Color bodycol = monsterVariations.GetPixel(x + loopb, y + loop);
                                if (bodycol.a != 0) {
                                    fullTex.SetPixel(loopb + moveright, loop, bodycol);
                                }
                            }
                        }

                        var -= 2;
                    }
                    //1pt variant
                    else if (var >= 1) {
                        if (mob.cSize == 0) {//small
                            mobpos = mob.cVariationSmall;
                            x = ((120) * (mobpos % 17));
                            y = (64 * (15 - (mobpos / 17)));
                            moveright = 20;
                        } else {
                            mobpos = mob.cVariationLarge;
                            x = ((240) * (mobpos % 8));
                            y = (64 * (7 - (mobpos / 8)));
                            moveright = 0;
                        }

                        for (int loop = 0; loop < h; loop++) {
                            for (int loopb = 0; loopb < w; loopb++) {
                                Color bodycol = monsterVariations.GetPixel(x + loopb, y + loop);
                                if (bodycol.a != 0) {
                                    fullTex.SetPixel(loopb + moveright, loop, bodycol);
                                }
                            }
                        }

                        var--;

                    }
                }
                #endregion
                break;
        }


        //add finished hero to the buffer at position
        for (int loop = 0; loop < 64; loop++) {
            for (int loopb = 0; loopb < 80; loopb++) {
                int sample_x = loopb;
                int sample_y = loop;
                // Cell p starts at x (p % 12) * 80 and y (p / 12) * 64. For example, p 14 writes x
                // 160-239, y 64-127.
                int inject_x = ((position % 12) * 80) + loopb;
                int inject_y = (position / 12) * 64 + loop;
                destination.SetPixel(inject_x, inject_y, fullTex.GetPixel(sample_x, sample_y));
            }
        }
    }

    /// <summary>
    /// Builds a quad with its lower-left corner at coordinates and a new copy of basicMat textured
    /// with skin; each call makes another material. The v coordinate runs opposite to mesh y: the
    /// vertices at coordinates.y get v 1.
    /// </summary>
    GameObject CreatePortraitPanel(Vector3 coordinates, int width, int height, Texture2D skin) {
        GameObject glassPanel = new GameObject("PortraitPanel");
        Vector3[] meshVerts = new Vector3[4];
        meshVerts[0] = new Vector3(coordinates.x, coordinates.y, coordinates.z);
        meshVerts[1] = new Vector3(coordinates.x + width, coordinates.y, coordinates.z);
        meshVerts[2] = new Vector3(coordinates.x, coordinates.y + height, coordinates.z);
        meshVerts[3] = new Vector3(coordinates.x + width, coordinates.y + height, coordinates.z);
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
        Vector2[] meshUVs = new Vector2[4];
        meshUVs[0] = new Vector2(0.0f, 1.0f);
        meshUVs[1] = new Vector2(1.0f, 1.0f);
        meshUVs[2] = new Vector2(0.0f, 0.0f);
        meshUVs[3] = new Vector2(1.0f, 0.0f);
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
        MeshFilter glass = glassPanel.AddComponent<MeshFilter>();
        MeshRenderer glassMesh = glassPanel.AddComponent<MeshRenderer>();
        Material newMat = new Material(basicMat);
        newMat.mainTexture = skin;
        glassPanel.renderer.material = newMat;
        glass.mesh = mesh;
        return glassPanel;
    }

    /// <summary>
    /// Reads a whole image file into a new texture; LoadImage replaces the 4x4 start size with the
    /// file's dimensions.
    /// </summary>
    Texture2D DecodePngToTexture(string file) {
        Texture2D tex = new Texture2D(4, 4);
        string path = file;
        FileStream load;
        load = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
        byte[] LoadData = new byte[load.Length];
        load.Read(LoadData, 0, (int)load.Length);
        tex.LoadImage(LoadData);
        load.Close();
        return tex;
    }

    /// <summary>
    /// Reads the creation data stored in a PNG's edge pixels: 60 pixels that alternate between
    /// column 0 and column 63 over rows 0-29, each giving r, g, b bytes. For example, byte 11 is
    /// the blue of pixel 3, read at (63, 1), and byte 12 is the red of pixel 4, at (0, 2). The
    /// image must be at least 64 wide and 30 tall.
    /// </summary>
    byte[] DecodePng(string file) {
        Texture2D tex = new Texture2D(4, 4);
        FileStream load;
        load = new FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
        byte[] LoadData = new byte[load.Length];
        load.Read(LoadData, 0, (int)load.Length);
        tex.LoadImage(LoadData);
        load.Close();

        //decode 60 pixels to 180 data bytes
        byte[] data = new byte[180];
        for (int i = 0; i < data.Length / 3; i++) {
            Color32 shade = tex.GetPixel((i % 2) * 63, (i / 2));
            data[i * 3] = shade.r;
            data[(i * 3) + 1] = shade.g;
            data[(i * 3) + 2] = shade.b;
        }

        return data;
    }

    void SavePagingFile(int slot) {
        // Replaces Save/save<slot> with the current Paging.page. File.Delete does nothing when the
        // file is absent, and the Save folder must already exist.
        System.IO.File.Delete(Application.dataPath + "/../Save/save" + slot);
        EasySerializer.SerializeObjectToFile(Paging.page, Application.dataPath + "/../Save/save" + slot);
    }

    void UpdatePartyButtons() {
        // Party slots: an empty slot is dimmed and its label and icon hidden, while a filled slot
        // shows "name, Lv level crime" and a GetBestStat icon made on first use. Roster slots are
        // white when in the party, red when incapacitated, and otherwise the blue-grey unsel.
        Color unsel = new Color(0.4f, 0.5f, 0.6f, 1.0f);
        Color textCol = new Color(1.0f, 0.8f, 0.5f);
        //shade slot based on name being in the party or not
        for (int i = 0; i < 4; i++) {
            if (Paging.page.party[i] == string.Empty) {
                partySlots[i].GetComponent<tk2dSprite>().color = Color.white * 0.5f;
                partyNames[i].text = string.Empty;
                if (partyClasses[i] != null) {
                    partyClasses[i].renderer.enabled = false;
                }
            } else {
                partySlots[i].GetComponent<tk2dSprite>().color = Color.white;
                string textinfo = string.Empty;
                // Every hero with this name is visited, so with duplicate names the last one's
                // text and icon remain.
                foreach (SavedHero sh in Paging.page.heroes) {
                    if (sh.name == Paging.page.party[i]) {
                        textinfo = sh.name + "\n" + "Lv " + (int)(sh.level) + " " + sh.crime;
                        partyNames[i].text = textinfo;
                        //report/classes
                        if (partyClasses[i] == null) {
                            partyClasses[i] = sprite.MakeSprite("c", partySlots[i].transform.position + new Vector3(120, 0, -1), 7, GetBestStat(sh), Color.white, 1);
                            partyClasses[i].transform.parent = cam.transform;
                        } else {
                            partyClasses[i].renderer.enabled = true;
                            partyClasses[i].SetSprite(GetBestStat(sh));
                        }
                    }
                }
            }
        }
        // Indexes heroes by slot position, so it relies on slots having been built from the same
        // hero list.
        for (int i = 0; i < slots.Length; i++) {
            bool inParty = false;
            foreach (string partyName in Paging.page.party) {
                if (partyName == Paging.page.heroes[i].name) {
                    inParty = true;
                    break;
                }
            }

            if (inParty) {
                slots[i].gameObject.GetComponent<tk2dSprite>().color = Color.white;
                names[i].color = Color.white;
            } else {
                if (Paging.page.heroes[i].incapacitated) {
                    slots[i].gameObject.GetComponent<tk2dSprite>().color = Color.red;
                    names[i].color = textCol;
                } else {
                    slots[i].gameObject.GetComponent<tk2dSprite>().color = unsel;
                    names[i].color = textCol;
                }
            }
        }
        UpdatePartySprites();
    }

    void UpdatePartySprites() {
        // For each party slot, finds the first hero with that name and shows the atlas frame at
        // that index from collection 11; a name that is not found leaves index 0. A matching
        // PCCustom name switches the sprite to its custom frame. An empty slot is hidden rather
        // than destroyed, so its sprite can be reused.
        for (int j = 0; j < 4; j++) {
            int pos = 0;
            //Find the correct position of the hero in party
            for (int i = 0; i < Paging.page.heroes.Count; i++) {
                if (Paging.page.heroes[i].name == Paging.page.party[j]) {
                    pos = i;
                    break;
                }
            }
            if (partySprites[j] == null) {
                // Portraits sit 310 apart starting at x 80, at the same y of 120 as the party slot
                // backgrounds.
                partySprites[j] = sprite.MakeSprite("Partyslot" + j, new Vector3(80 + (310 * j), 120, 9), 11, pos, Color.white, 1);
            } else {
                partySprites[j].SetSprite(sprite.spriteCollections[11], pos);
            }
            //check for custom portait
            if (Paging.modlist != null) {
                for (int m = 0; m < Paging.modlist.Count; m++) {
                    if (Paging.page.party[j] == Paging.modlist[m]) {
                        partySprites[j].SetSprite(Paging.modsprites, m);
                    }
                }
            }
            if (Gmath.StringIsEmpty(Paging.page.party[j])) {
                partySprites[j].renderer.enabled = false;
            } else {
                partySprites[j].renderer.enabled = true;
            }
        }
    }


    /// <summary>
    /// Slides the gel's texture window by changing its UVs: the quad shows half the texture width,
    /// and the window's left edge moves from 0 to 1 when coming in, or from 1 to 0 when going out.
    /// count changes by twice the frame time per step, so a slide takes about half a second. At the
    /// end every UV collapses to one column: u 1 after coming in, u 0 after going out.
    /// </summary>
    IEnumerator CameraTransition(bool TransitionIn = true) {//if true, transition in, else transition out

        //Create Transition Gel to cover camera
        if (transitionGel == null) {
            Vector3[] meshVerts = new Vector3[4];
            Vector3 c = cam.transform.position;
            meshVerts[0] = c + new Vector3(-640, -360, 0.5f);
            meshVerts[1] = c + new Vector3(640, -360, 0.5f);
            meshVerts[2] = c + new Vector3(-640, 360, 0.5f);
            meshVerts[3] = c + new Vector3(640, 360, 0.5f);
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
            Vector2[] meshUVs = new Vector2[4];
            meshUVs[0] = new Vector2(0.0f, 1.0f);
            meshUVs[1] = new Vector2(0.5f, 1.0f);
            meshUVs[2] = new Vector2(0.0f, 0.0f);
            meshUVs[3] = new Vector2(0.5f, 0.0f);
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
            transitionGel = new GameObject("TransitionGel");
            MeshFilter gel = transitionGel.AddComponent<MeshFilter>();
            MeshRenderer gelMesh = transitionGel.AddComponent<MeshRenderer>();
            transitionGel.renderer.material = cameraTransition;
            gel.mesh = mesh;
            transitionGel.transform.localScale = new Vector3(1, 1, 1);
            transitionGel.transform.parent = cam.transform;
        }
        if (TransitionIn) {
            MeshFilter gel = transitionGel.GetComponent<MeshFilter>();

            Vector2[] meshUVs = new Vector2[4];
            meshUVs[0] = new Vector2(0.0f, 1.0f);
            meshUVs[1] = new Vector2(0.5f, 1.0f);
            meshUVs[2] = new Vector2(0.0f, 0.0f);
            meshUVs[3] = new Vector2(0.5f, 0.0f);
            gel.mesh.uv = meshUVs;
            // Waits about a frame between steps; progress comes from Time.deltaTime, not from the
            // length of the wait.
            yield return new WaitForSeconds(1.0f / 60.0f);
            float count = 0.0f;
            while (count < 1.0f) {
                meshUVs[0] = new Vector2(0.0f + count, 1.0f);
                meshUVs[1] = new Vector2(0.5f + count, 1.0f);
                meshUVs[2] = new Vector2(0.0f + count, 0.0f);
                meshUVs[3] = new Vector2(0.5f + count, 0.0f);
                gel.mesh.uv = meshUVs;
                yield return new WaitForSeconds(1.0f / 60.0f);
                count += Time.deltaTime * 2;
            }
            meshUVs[0] = new Vector2(1, 1);
            meshUVs[1] = new Vector2(1, 1);
            meshUVs[2] = new Vector2(1, 0);
            meshUVs[3] = new Vector2(1, 0);
            gel.mesh.uv = meshUVs;
        } else {
            MeshFilter gel = transitionGel.GetComponent<MeshFilter>();

            Vector2[] meshUVs = new Vector2[4];
            meshUVs[0] = new Vector2(1, 1);
            meshUVs[1] = new Vector2(1.5f, 1);
            meshUVs[2] = new Vector2(1, 0);
            meshUVs[3] = new Vector2(1.5f, 0);
            gel.mesh.uv = meshUVs;
            yield return new WaitForSeconds(1.0f / 60.0f);
            float count = 1.0f;
            while (count > 0.0f) {
                meshUVs[0] = new Vector2(0.0f + count, 1.0f);
                meshUVs[1] = new Vector2(0.5f + count, 1.0f);
                meshUVs[2] = new Vector2(0.0f + count, 0.0f);
                meshUVs[3] = new Vector2(0.5f + count, 0.0f);
                gel.mesh.uv = meshUVs;
                yield return new WaitForSeconds(1.0f / 60.0f);
                count -= Time.deltaTime * 2;
            }
            meshUVs[0] = new Vector2(0, 1);
            meshUVs[1] = new Vector2(0, 1);
            meshUVs[2] = new Vector2(0, 0);
            meshUVs[3] = new Vector2(0, 0);
            gel.mesh.uv = meshUVs;
        }
    }

    /// <summary>
    /// Builds the title, the Return button, four party slots along the top and one roster slot per
    /// hero, then styles them all. With SaveMode false the title reads "Load File"; Start uses the
    /// default.
    /// </summary>
    IEnumerator SetupGUI(bool SaveMode = true) {
        string labelText = "Load File";
        if (SaveMode) {
            labelText = "Party Setup";
        }
        PGUI.MakeLabel("Title", new Vector3(100, 1, 9), labelText, 2, 500, false, TextAnchor.UpperLeft);

        PGUI.MakeLabel("Choose Party Members", new Vector3(640, 10, 9), "Choose Party Members", 1, 500, false, TextAnchor.UpperCenter);

        GameObject returnBut = PGUI.MakeMMButton(cam, new Vector2(1260, 17), "Return");
        returnBut.GetComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_QuitToOverworld;
        // The arrays are sized from the current hero count, and the roster handler and
        // UpdatePartyButtons index heroes by these slot positions.
        slots = new GameObject[Paging.page.heroes.Count];
        names = new TextMesh[Paging.page.heroes.Count];
        partySlots = new GameObject[4];
        partyNames = new TextMesh[4];
        partyClasses = new tk2dSprite[4];
        //make party slots along the top of the screen
        for (int i = 0; i < 4; i++) {
            partySlots[i] = (sprite.MakeSprite("t", new Vector3(172 + 310 * i, 120, 10), 7, 351, Color.white, 1)).gameObject;
            partySlots[i].transform.parent = cam.transform;
            if (i > 0)//first is locked, user cant remove mc
            {
                partySlots[i].gameObject.AddComponent<tk2dButton>().targetScale = 1.02f;
                partySlots[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_ReportButton;
            }
            //probably blank, but check anyway
            string textinfo = string.Empty;
            // Fills in the label and icon for any hero already in this party slot; the icon is
            // parented to the camera like the slot.
            foreach (SavedHero sh in Paging.page.heroes) {
                if (sh.name == Paging.page.party[i]) {
                    textinfo = sh.name + "\n" + "Lv " + (int)(sh.level) + " " + sh.crime;
                    //best stat
                    partyClasses[i] = sprite.MakeSprite("c", partySlots[i].transform.position + new Vector3(120, 0, -1), 7, GetBestStat(sh), Color.white, 1);
                    partyClasses[i].transform.parent = cam.transform;
                }
            }
            partyNames[i] = PGUI.MakeLabel("l", (partySlots[i].transform.position + new Vector3(-30, 0, -1)), textinfo, 1, 310, false, TextAnchor.MiddleLeft);
            partyNames[i].alignment = TextAlignment.Left;
            partyNames[i].transform.parent = cam.transform;
        }

        //for how player can select their party members
        Vector3 basePos = new Vector3(136, 190, 10);
        // Roster slots follow the same five-per-row, 250 by 55 grid as the portraits in
        // CompilePartySprites, but they start 72 further right, at x 136.
        for (int i = 0; i < Paging.page.heroes.Count; i++) {
            Vector3 adjustPos = new Vector3(((i % 5) * 250), ((i / 5) * 55), 10);


            slots[i] = (sprite.MakeSprite("t", basePos + adjustPos, 7, 352, Color.white, 1)).gameObject;
            slots[i].transform.parent = cam.transform;
            if (i > 0)//first is locked, user cant remove mc
            {
                slots[i].gameObject.AddComponent<tk2dButton>().targetScale = 1.02f;
                slots[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_ReportButtonRoster;
            }
            names[i] = PGUI.MakeLabel("l", basePos + adjustPos + new Vector3(-30, 0, -1), Paging.page.heroes[i].name + "\n" + "Lv " + (int)(Paging.page.heroes[i].level) + " " + Paging.page.heroes[i].crime, 1, 310, false, TextAnchor.MiddleLeft);
            names[i].alignment = TextAlignment.Left;
            names[i].transform.parent = cam.transform;
        }
        UpdatePartyButtons();
        UpdatePartySprites();
        yield return new WaitForSeconds(0.0f);
    }

    /// <summary>
    /// Starts the slide-out alongside, waits one second while the slide itself takes about half of
    /// that, and then loads the Overworld scene. Sound 4 plays only when the audio service exists.
    /// </summary>
    IEnumerator QuitToWorldMap() {
        StartCoroutine(CameraTransition(false));

        if (gaudio != null) {
            gaudio.PlaySFX(4, 1.0f, 1.0f, 0.2f, 0, 1);
        }
        yield return new WaitForSeconds(1.0f);

        Application.LoadLevel("Overworld");
    }
}
