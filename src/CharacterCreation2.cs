/*
 * Runs an in-game editor for characters, drawn every GUI pass by OnGUI in four tabs (basics, stat
 * progression, dialogue and appearance) and two modes chosen by customToolbar: 1 edits a player
 * character, 0 edits an NPC. Start caches the singletons and calls InitializeScene, which fills
 * the file lists, skill names and texture catalogues, makes the preview sprite and loads the item
 * catalogue. The c-prefixed fields hold the character being edited; the GUI writes them, and the
 * save and load methods copy them to and from files. Player characters go into a 64x64 PNG with a
 * 180-byte record hidden in edge pixels, while NPCs and dialogue packs go through EasySerializer.
 * Two coroutines run alongside: one animates the preview sprite by cIdle and one scrolls the
 * background.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

public class CharacterCreation2 : MonoBehaviour {

	//required modules
	public static Sprite sprite;
	/// <summary>
	/// Set from their singleton instances in Start, before InitializeScene builds sprites through
	/// sprite.
	/// </summary>
	public static PixelGUI PGUI;
	public static GAudio gaudio;

	//Inspector variables
	public Material bgCheckerboardMat;
	/// <summary>
	/// Assigned to GUI.skin at the start of every OnGUI pass, so every control below uses it.
	/// </summary>
	public GUISkin skin;
	/// <summary>
	/// Template image that UpdateOutfitSwatches multiplies by each slot colour to build
	/// cColorSwatch; every slot swatch has its size.
	/// </summary>
	public Texture2D paletteSwatch;
	/// <summary>
	/// Colour picker image, sampled with GetPixelBilinear at the click point, so it has to be
	/// readable on the CPU.
	/// </summary>
	public Texture2D palette;
	/// <summary>
	/// Drawn over palette at the same double-size rect purely as an overlay.
	/// </summary>
	public Texture2D paletteGrid;
	/// <summary>
	/// Outfit sheet cut into 40x64 cells, 48 cells per row, one cell per piece and body variant.
	/// </summary>
	public Texture2D outfitOverlay;
	/// <summary>
	/// Silhouette sheet whose bottom row holds one 40x64 cell per body variant; InitializeScene
	/// puts each outfit piece on top of it to make catalogue icons.
	/// </summary>
	public Texture2D bodyBlackout;
	/// <summary>
	/// Body sheet with 51 cells of 40x64 per row; later rows also hold the 80-wide large skins.
	/// </summary>
	public Texture2D base01;
	public Texture2D lightPalette;
	/// <summary>
	/// ChangePickerSwatch writes 400 pixels into it, so it needs to be a writable 20x20 texture.
	/// </summary>
	public Texture2D lightSwatch;
	/// <summary>
	/// Copied whole into the 64x64 save texture by EncodeToTexture, so its pixel count has to match
	/// 64x64.
	/// </summary>
	public Texture2D backdrop;
	/// <summary>
	/// Variation sheet: 120x64 small cells 17 per row from the top, and 240x64 large cells 8 per
	/// row starting 512 pixels down.
	/// </summary>
	public Texture2D monsterOverlay;
	
	//List of Strings
	String[] races = {"Human", "Orc"};
	/// <summary>
	/// Indexed by cGender: 0 male, 1 female.
	/// </summary>
	String[] genders = {"Male", "Female"};
	/// <summary>
	/// Indexed by cCrime; the slider covers 0 to 28 and the index is saved as the first byte of the
	/// player record.
	/// </summary>
	String[] crimes = {
		"Murder",  //0
		"Thievery",//1
		"Heresy",  //2 
		"Apostasy",//3 
		"Extortion",//4 
		"Miscegenation",//5
		"Conspiracy",//6 
		"Treason",//7
		"Indecency",//8
		"Fraud",//9
		"Blackmail",//10
		"Abduction",//11
		"Arson",//12
		"Banditry",//13 
		"Assault",//14
		"Rioting",//15 
		"Blasphemy",//16 
		"Malediction",//17
		"Buggery",//18
		"Desertion",//19
		"Forgery",//20
		"Racketeering",//21 
		"Quackery",//22
		"Slavery",//23
		"Desecration",//24
		"Necromancy",//25
		"Vandalism",//26
		"Cannibalism",//27 
		"Profiteering"};//28
	/// <summary>
	/// Names of the skill values 65 to 98, filled in InitializeScene.
	/// </summary>
	String[] monsterSkills;//34
	/// <summary>
	/// Names of the skill values 100 to 115.
	/// </summary>
	String[] heroSkills;//16
	/// <summary>
	/// Monster names in rows 0 to 33 and then hero names in rows 34 to 49, shown as the developer
	/// skill list.
	/// </summary>
	String[]	uniqueSkills;
	/// <summary>
	/// Roster file names with the extension removed, sorted; PCFile indexes it.
	/// </summary>
	String[] availablePCs;
	String[] availableNPCs;
	/// <summary>
	/// Outfit piece n is labelled stamps[n + 1], so the 65 labels cover "Nothing" and then pieces 0
	/// to 63.
	/// </summary>
	String[] stamps = {"Nothing","Short Hair","Long Hair","Beard / Tail","Body / Bun","Circlet","Bandana","Hood","Cape",
		"Cowl","Collar","Scarf","Strap Left","Strap Right","Chest Buckle","Slim Tank","Tank","Half Cuirass","Vest","Jacket",
		"Gi","Trench","Breastplate","Gutplate","Tabard Top","Tabard Bottom","Cup","Brief","Loincloth","Mawashi",
		"Short Shorts","Tights","Chaps","Kilt","Sarong","Dress","Hakama","Robe Backing","Robe Front","Sash",
		"Belt","Waist Buckle","Knees","Legwarmer","Ankles","Anklesocks","Sandals","Shoulder Left","Shoulder Right","Bicep Left",
		"Bicep Right","Elbow Left","Elbow Right","Forearm Left","Forearm Right","Wrist Left","Wrist Right","Knuckleglove Left","Knuckleglove Right","Glove Left",
		"Glove Right","Halfsleeve Left","Halfsleeve Right","Sleeve Left","Sleeve Right"};
	/// <summary>
	/// 54 entries, six thresholds for each of the nine derived stats; each is a skill name followed
	/// by "\nLv ".
	/// </summary>
	String[] baseSkillNames = new String[54];
	/// <summary>
	/// Copy of baseSkillNames with the level appended at which the preview first crossed that
	/// threshold.
	/// </summary>
	String[] reportSkillNames = new String[54];
	String[] availableDialogues;
	
	//Menu Integers
	int customToolbar = 1;
	/// <summary>
	/// 0 Basics, 1 Progression, 2 Dialogue, 3 Appearance.
	/// </summary>
	int previewToolbar = 0;
	int PCFile = 0;
	int NPCFile = 0;
	/// <summary>
	/// Row in uniqueSkills; turned into a skill value in the developer skill panel.
	/// </summary>
	int selectedSkill = 0;

	//ProgressScreen Variables
	string cName = "Unnamed Bastard";
	/// <summary>
	/// Free-text race used only for NPCs.
	/// </summary>
	string sRace = "Human";
	/// <summary>
	/// 0 human, 1 orc; choosing orc forces male and choosing female forces human.
	/// </summary>
	int cRace = 0;
	int cGender = 0;
	/// <summary>
	/// Human bodies range 0 to 5 and orc bodies 0 to 11, so with gender adding 6 and race adding 12
	/// the body variant always falls in 0 to 23.
	/// </summary>
	int cBody = 0;
	int cCrime = 0;
	/// <summary>
	/// 0 innocent, 1 guilty; cPlea uses the same coding.
	/// </summary>
	int cGuilt = 0;
	int cPlea = 0;
	//Hero individuals
	int cBehaviour = 0;
	/// <summary>
	/// Selects the AnimateSprites case; player controls allow 1 to 8 and NPC controls allow 0 to 9.
	/// </summary>
	int cIdle = 1;
	string sCrime = "Criminal";
	/// <summary>
	/// Index into availableDialogues, saved in the player record and used by DialoguePackLoad.
	/// </summary>
	int cDialogue = 0;
	//Stats
	bool recalculateStats = true;
	/// <summary>
	/// 0 Intelligent, 1 Animal, 2 Mindless.
	/// </summary>
	int cIntelligence = 0;
	/// <summary>
	/// Slider from 0 (law) to 2 (chaos).
	/// </summary>
	int cAlignment = 1;
	Color cLightColor = new Color(.1f,.1f,.1f,1);
	int cLightRange = 4;
	/// <summary>
	/// 0 small and 1 large; it decides which skin grid, variation list and sprite collection the
	/// NPC uses.
	/// </summary>
	int cSize = 0;
	int cHP = 0;
	int cMovement = 6;
	int cReach = 1;
	/// <summary>
	/// The four skin and variation indices use -1 for none.
	/// </summary>
	int cSmallSkin = -1;
	int cLargeSkin = -1;
	int cSmallVariation = -1;
	int cLargeVariation = -1;
	/// <summary>
	/// Cast to the nameFlavor enum for its label; the slider covers 0 to 10.
	/// </summary>
	int cNameFlavor = 3;
	/// <summary>
	/// Level previewed on the Progression tab, 1 to 50.
	/// </summary>
	int previewLevel = 50;
	/// <summary>
	/// Each priority is a weight from 1 to 255 within its group of three; 255 on all three means an
	/// even split.
	/// </summary>
	byte cAttackPriority = 255;
	byte cDefensePriority = 255;
	byte cUtilityPriority = 255;
	byte cForcePriority = 255;
	byte cGuilePriority = 255;
	byte cMagicPriority = 255;
	/// <summary>
	/// The six stats start at 1 so their products and shares are never zero before the first step.
	/// </summary>
	int cAttack = 1;
	int cDefense = 1;
	int cUtility = 1;
	int cForce = 1;
	int cGuile = 1;
	int cMagic = 1;
	int cCarry = 2;
	/// <summary>
	/// 0 to 15: the value modulo 4 picks a tint and the value divided by 4 picks a block of 51 body
	/// cells.
	/// </summary>
	int cSkin = 0;
	/// <summary>
	/// Selected outfit slot, or -1 when no slot is selected.
	/// </summary>
	int cOutfitLayer = -1;
	/// <summary>
	/// Piece index per slot, or -1 for an empty slot; cColor, cOutfitPieceNames, cColorSwatch and
	/// outfitSprite are parallel arrays of the same 40 slots.
	/// </summary>
	int[] cOutfit = new int[40];
	/// <summary>
	/// Piece highlighted in the catalogue grid; it follows the selected slot.
	/// </summary>
	int cOutfitPiece = -1;
	/// <summary>
	/// 1536 icons, 64 pieces times 24 body variants, in the order piece * 24 + variant.
	/// </summary>
	Texture2D[] wholeCatalogue;
	/// <summary>
	/// The 64 icons of wholeCatalogue for the current body variant.
	/// </summary>
	Texture2D[] catalogueSet;
	Texture2D[] smallSkins;
	Texture2D[] largeSkins;
	Texture2D[] smallVariations;
	Texture2D[] largeVariations;
	string[] cOutfitPieceNames = new string[40];
	/// <summary>
	/// Slot tint; UpdateOutfitSwatches makes it clear for empty slots and white for filled slots
	/// that were clear.
	/// </summary>
	Color[] cColor = new Color[40];
	Texture2D[] cColorSwatch = new Texture2D[40];
	/// <summary>
	/// Skills of the NPC being edited, at most six and no duplicates.
	/// </summary>
	List<skill> cUniqueSkills = new List<skill>();

	//Placement/AI Skill Based
	string[] itemTypes;
	string[] itemNames;
	/// <summary>
	/// Clipboard for Copy Layer and Paste Layer; -1 means nothing is held.
	/// </summary>
	int heldLayer = -1;
	Color heldColor = Color.clear;

	//inspector coordinates
	Vector2 scrollPos = Vector2.zero;
	Vector2 dialogueScroll = Vector2.zero;
	Vector2 skillScroll = Vector2.zero;
	Vector2 variationScrollSmall = Vector2.zero;
	Vector2 variationScrollLarge = Vector2.zero;

	/// <summary>
	/// Preview body sprite; outfit sprites are parented to it so the idle animation moves them too.
	/// </summary>
	tk2dSprite actorBase;
	/// <summary>
	/// One child sprite per slot, created the first time a slot gets a piece.
	/// </summary>
	tk2dSprite[] outfitSprite = new tk2dSprite[40];

	//New stuff
	string dName = string.Empty;
	/// <summary>
	/// The d- and b- strings mirror the fields of a Dialogue pack one for one.
	/// </summary>
	string dHostileIntro = string.Empty;
	string dHostileRelease = string.Empty;
	string dHostileRansomFail = string.Empty;
	string dHostileRansomSuccess = string.Empty;
	string dHostileRecruitFail = string.Empty;
	string dHostileRecruitSuccess = string.Empty;
	string dNeutralIntro = string.Empty;
	string dNeutralChat = string.Empty;
	string dNeutralRecruit = string.Empty;
	string dNeutralRefuse = string.Empty;
	string dNeutralAccept = string.Empty;
	string dCivilIntro = string.Empty;
	string dCivilChat = string.Empty;
	string dCivilDismiss = string.Empty;
	string dCivilYes = string.Empty;
	string dCivilNo = string.Empty;
	string dTrustCampfire = string.Empty;
	string dTrustIntro = string.Empty;
	string dTrustChat = string.Empty;
	string dTrustDismiss = string.Empty;
	string dTrustYes = string.Empty;
	string dTrustNo = string.Empty;
	string bGeneral1 = string.Empty;
	string bGeneral2 = string.Empty;
	string bEvent1 = string.Empty;
	string bEvent2 = string.Empty;
	string bFightEasy1 = string.Empty;
	string bFightEasy2 = string.Empty;
	string bFightHard1 = string.Empty;
	string bFightHard2 = string.Empty;
	string bHardFriend1 = string.Empty;
	string bHardFriend2 = string.Empty;
	string bHardRival1 = string.Empty;
	string bHardRival2 = string.Empty;
	string bFriendDies1 = string.Empty;
	string bFriendDies2 = string.Empty;
	string bRivalDies1 = string.Empty;
	string bRivalDies2 = string.Empty;
	/// <summary>
	/// Catalogue index bound to each of the eight item slots; 0 is the blank entry.
	/// </summary>
	int[] boundItemIndeces = new int[8];
	string[] boundItemTypes = new string[8] {"Potion","Potion","Potion","Potion","Potion","Potion","Potion","Potion"};
	/// <summary>
	/// Item names per slot; this array is what EncodeNPC stores on the NPC.
	/// </summary>
	string[] boundItems = new string[8] {string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty};
	/// <summary>
	/// Row 0 to 7 of the slot list, shared by its four columns.
	/// </summary>
	int selectedItemSlot;
	int selectedItem;

	Vector2 itemScroll = Vector2.zero;
	Vector2 dialogueEntryScroll = Vector2.zero;
	const int HUD_LargeIcons = 7;

	const int backingCheckerboard = 258;

	/// <summary>
	/// Filled by CreateItemCatalogue; entry 0 is always the blank item it inserts.
	/// </summary>
	List<item> ItemCatalogue = new List<item>();

	// Use this for initialization
	void Start () {
		// These must be set before InitializeScene, which creates actorBase through sprite.
		sprite = Sprite.instance;
		PGUI = PixelGUI.instance;
		gaudio = GAudio.Instance;
		Screen.showCursor = true;

		InitializeScene();
		// AnimateSprites reads actorBase's position once when it starts, so it has to begin after
		// InitializeScene has made the sprite.
		StartCoroutine(AnimateSprites());
		// All slots are still -1 here, so every slot colour becomes clear and every swatch comes
		// out transparent.
		UpdateOutfitSwatches();
	}



	/// <summary>
	/// Unity calls this for each GUI event, layout and repaint included, so the whole screen is
	/// rebuilt on every pass. GUIElementY works as a running vertical cursor and h as the current
	/// control height. Each control's return value is written straight back to its field, and that
	/// is how edits reach the character state.
	/// </summary>
	void OnGUI () {
		GUI.skin = skin;

		int GUIElementY = 0;
		int h = 25;
		GUI.Label(new Rect(10, GUIElementY, 190, h), "Bastard Bonds Chargen v0.3");
		GUIElementY += 15;
		customToolbar = GUI.Toolbar(new Rect(10, GUIElementY, 190, h), customToolbar, new String[]{"Developer", "Player"});
		GUIElementY += h;
		// Entering the Progression tab forces a fresh stat preview.
		int oldToolbar = previewToolbar;
		previewToolbar = GUI.Toolbar (new Rect(210, 5, 300, h), previewToolbar, new String[]{"Basics","Progression","Dialogue", "Appearance"});
		if (oldToolbar != previewToolbar) {
			if (previewToolbar == 1) {
				recalculateStats = true;
			}
		}
		GUI.Label(new Rect(10, GUIElementY, 190, h), "Character Name");
		GUIElementY += 15;
		h = 20;
		cName = GUI.TextField(new Rect(10, GUIElementY, 190, h), cName);
		GUIElementY += h;

		switch (previewToolbar) {
		case 0: //Basics
			// Player-mode basics: crime, guilt and plea on the left, and the roster list with save
			// and load on the right.
			if (customToolbar == 1) {
				//Crime Stuff
				GUI.Label(new Rect(10, GUIElementY, 190, h), "Convicted of " + crimes[cCrime]);
				GUIElementY += 15;
				// The slider returns a float that is rounded to a valid crimes index from 0 to 28.
				cCrime = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(10, GUIElementY, 190, h), cCrime, 0, crimes.Length - 1));
				GUIElementY += h;
				String plea = "Innocent";
				if (cGuilt != 0) {
					plea = "Guilty";
				}
				GUI.Label(new Rect(10, GUIElementY, 90, h), "Guilt - " + plea);
				plea = "Innocent";
				if (cPlea != 0) {
					plea = "Guilty";
				}
				GUI.Label(new Rect(110, GUIElementY, 90, h), "Plea - " + plea);
				GUIElementY += 15;
				cGuilt = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(10, GUIElementY, 90, h), cGuilt, 0, 1));
				cPlea = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(110, GUIElementY, 90, h), cPlea, 0, 1));
				GUIElementY += h;

				
				// The cursor resets to draw the roster column from the top.
				GUIElementY = 40;
				h = Screen.height - 100;
				// Each roster row takes 20 pixels of scroll content.
				int hh = (availablePCs.Length * 20);
				GUI.Box(new Rect(270, GUIElementY, 240f, h), string.Empty);
				scrollPos = GUI.BeginScrollView(new Rect(270, GUIElementY, 270, h), scrollPos, new Rect(0, 0, 270-30, hh));
				PCFile = GUI.SelectionGrid(new Rect(0,0,270-30,hh), PCFile, availablePCs, 1);
				GUI.EndScrollView();
				GUIElementY += h;
				h = 30;
				// Saving is blocked while the default name is set, because cName becomes the file
				// name.
				if (cName == "Unnamed Bastard") {
					if (GUI.Button(new Rect(270, GUIElementY, 115, h), "Needs a Name")) {
					}
				}
				else {
					if (GUI.Button(new Rect(270, GUIElementY, 115, h), "Save Current")) {
						// EncodeToTexture writes Roster/<name>.png; the list is read again so the
						// new file shows up at once.
						EncodeToTexture();
						availablePCs = PopulateFilesList("/../Roster");
					}
				}
				if (GUI.Button (new Rect(395, GUIElementY, 115, h), "Load Selected")) {
					LoadPC();
				}
			}
			else {
				//Crime Stuff
				GUI.Label(new Rect(10, GUIElementY, 190, h), "Name Flavor - "+((nameFlavor)cNameFlavor).ToString());
				GUIElementY += 15;
				// The slider range matches the nameFlavor values used for the label.
				cNameFlavor = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(10, GUIElementY, 190, h), cNameFlavor, 0, 10));
				GUIElementY += 15;
				GUI.Label(new Rect(10, GUIElementY, 90, h), "Crime");
				GUIElementY += 15;
				sCrime = GUI.TextField(new Rect(10, GUIElementY, 190, h), sCrime);
				GUIElementY += h;
				String plea = "Innocent";
				if (cGuilt != 0) {
					plea = "Guilty";
				}
				GUI.Label(new Rect(10, GUIElementY, 90, h), "Guilt - " + plea);
				plea = "Innocent";
				if (cPlea != 0) {
					plea = "Guilty";
				}
				GUI.Label(new Rect(110, GUIElementY, 90, h), "Plea - " + plea);
				GUIElementY += 15;
				cGuilt = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(10, GUIElementY, 90, h), cGuilt, 0, 1));
				cPlea = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(110, GUIElementY, 90, h), cPlea, 0, 1));
				GUIElementY += h;
				GUI.Label(new Rect(10, GUIElementY, 90, h), "Behaviour");
				GUIElementY += 15;
				// Twelve behaviours in 4 columns; the chosen index is stored and saved as-is.
				cBehaviour = GUI.SelectionGrid(new Rect(10, GUIElementY, 210, h*3), cBehaviour, new String[] {"Neutral","Hostile","Lurk","Static","Merchant","Healer","Porter","Locksmith","QMaster","Blacksmith","Arbiter","Event"},4);
				GUIElementY += h*3;
				GUI.Label(new Rect(10, GUIElementY, 90, h), "Intelligence");
				GUIElementY += 15;
				cIntelligence = GUI.Toolbar(new Rect(10, GUIElementY, 190, h), cIntelligence, new String[]{"Intelligent","Animal","Mindless"});
				GUIElementY += h;
				GUI.Label(new Rect(10, GUIElementY, 90, h), "Law  -  Chaos");
				GUI.Label(new Rect(110, GUIElementY, 90, h), "Movement "+cMovement.ToString());
				GUIElementY += 15;
				cAlignment = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(10,GUIElementY, 90, h), cAlignment, 0, 2));
				cMovement = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(110,GUIElementY, 90, h), cMovement, 3, 10));
				GUIElementY += h;
				GUI.Label(new Rect(10, GUIElementY, 90, h), "Light Range "+cLightRange.ToString());
				GUI.Label(new Rect(110, GUIElementY, 90, h), "Reach "+cReach.ToString());
				GUIElementY += 15;
				cLightRange = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(10,GUIElementY, 90, h), cLightRange, 0, 10));
				cReach = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(110,GUIElementY, 90, h), cReach, 1, 3));
				GUIElementY += h;
				GUI.Label (new Rect(10, GUIElementY, 90, h), "Light Color");
				GUIElementY += 15;
				Rect pPos = new Rect(10, GUIElementY, palette.width*2, palette.height*2);
				GUI.DrawTexture(pPos, palette);
				pPos = new Rect(10, GUIElementY, palette.width*2, palette.height*2);
				GUI.DrawTexture(pPos, paletteGrid);
				GUI.DrawTexture(new Rect(10+palette.width*2+10, GUIElementY, 20, palette.height*2), lightSwatch);


				// Only a mouse-down inside the drawn palette picks a colour. GUI y grows downward
				// while texture v grows upward, so cY is flipped: a click on the top edge gives cY
				// = 1, the top row of the texture.
				if (Event.current.type == EventType.MouseDown) {
					Vector2 localPosition = Event.current.mousePosition;
					if (localPosition.x >= pPos.x && localPosition.x <= pPos.xMax && localPosition.y >= pPos.y && localPosition.y <= pPos.yMax) {
						float cX = (localPosition.x - pPos.x) / pPos.width;
						float cY = 1 - (localPosition.y - pPos.y) / pPos.height;
						Color32 m = (Color32)palette.GetPixelBilinear(cX, cY);
						// The picked colour sets the light colour and repaints the 20x20 swatch
						// beside the palette.
						cLightColor = m;
						ChangePickerSwatch(m);
					}
				}


				GUIElementY = 40;
				h = Screen.height - 100;
				GUI.Box(new Rect(270, GUIElementY, 240f, h), string.Empty);
				int hh = (availableNPCs.Length * 20);
				scrollPos = GUI.BeginScrollView(new Rect(270, GUIElementY, 270, h), scrollPos, new Rect(0, 0, 270-30, hh));
				NPCFile = GUI.SelectionGrid(new Rect(0,0,270-30,hh), NPCFile, availableNPCs, 1);
				GUI.EndScrollView();
				GUIElementY += h;
				h = 30;
				if (cName == "Unnamed Bastard") {
					if (GUI.Button(new Rect(270, GUIElementY, 115, h), "Needs a Name")) {
					}
				}
				else {
					if (GUI.Button(new Rect(270, GUIElementY, 115, h), "Save Current")) {
						EncodeNPC();
						availableNPCs = PopulateFilesList("/../NPCRoster");
					}
				}
				if (GUI.Button (new Rect(395, GUIElementY, 115, h), "Load Selected")) {
					LoadNPC();
				}

				// Item binding panel: eight slots at x = 920, with the catalogue list drawn at x =
				// 550.
				int offset = 920;
				//Boatloads of Loot
				hh = (itemNames.Length * 20);
				GUIElementY = 40;
				h = 70;
				String[] slotLabel = new String[8]{"Drop / Shop 1","Ransom / Shop 2", "Shop 3", "Shop 4", "Shop 5", "Shop 6", "Shop 7", "Shop 8"};
				String[] slotIndex = new String[8];
				for (int blah = 0; blah < 8; blah++) {
					slotIndex[blah] = boundItemIndeces[blah].ToString();
				}
				// The four grids share selectedItemSlot, so clicking a label, index, type or name
				// in a row selects that slot.
				selectedItemSlot = GUI.SelectionGrid(new Rect(offset, GUIElementY, 100f, 8*20), selectedItemSlot, slotLabel, 1);
				selectedItemSlot = GUI.SelectionGrid(new Rect(offset+100, GUIElementY, 20, 160), selectedItemSlot, slotIndex, 1);
				selectedItemSlot = GUI.SelectionGrid(new Rect(offset+120, GUIElementY, 60f, 160), selectedItemSlot, boundItemTypes, 1);
				if (boundItems != null){
					selectedItemSlot = GUI.SelectionGrid(new Rect(offset + 180, GUIElementY, 160f, 160), selectedItemSlot, boundItems, 1);
				}
				GUIElementY += h;
				offset = 550;
				GUIElementY = 40;
				// The content rect starts at the same offset as the view, so the grids inside use
				// the same coordinates.
				itemScroll = GUI.BeginScrollView(new Rect(offset, GUIElementY, 320+20f, Screen.height-100), itemScroll, new Rect(offset, GUIElementY, 320f, hh));
				// The grid is seeded with the slot's stored index, and afterwards the result is
				// written back together with its type and name. This runs on every pass, so the
				// selected slot always mirrors the catalogue entry at its index.
				selectedItem = boundItemIndeces[selectedItemSlot];
				selectedItem = GUI.SelectionGrid(new Rect(offset, GUIElementY, 80, hh), selectedItem, itemTypes, 1);
				selectedItem = GUI.SelectionGrid(new Rect(offset+80,GUIElementY, 320-80, hh), selectedItem, itemNames, 1);
				boundItemIndeces[selectedItemSlot] = selectedItem;
				boundItemTypes[selectedItemSlot] = itemTypes[selectedItem];
				if (boundItems != null) {
					boundItems[selectedItemSlot] = itemNames[selectedItem];
				}
				GUI.EndScrollView();
			}
			break;
		case 1:
			// Progression tab: priority sliders, the level control and the nine-stat skill grid.
			GUI.Label(new Rect(10, GUIElementY, 90, h), "Stat Priority");
			GUIElementY += h;
			// The old value is kept so a slider move can set recalculateStats.
			float old = (float)cAttackPriority;
			// The label shows the priority as a share of its group; with all three at 255 each
			// reads 33.3%.
			GUI.Label(new Rect(10, GUIElementY, 90, h), "Attack "+(PercentOf(cAttackPriority,cAttackPriority+cDefensePriority+cUtilityPriority)*100f).ToString("0.0")+"%");
			// The minimum of 1 keeps the group sum, and so the division in PercentOf, above zero.
			cAttackPriority = (byte)Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(100, GUIElementY+4, 100, h), cAttackPriority, 1, 255));
			GUIElementY += h;
			if (old != cAttackPriority) {
				recalculateStats = true;
			}

			old = (float)cDefensePriority;
			GUI.Label(new Rect(10, GUIElementY, 90, h), "Defense "+(PercentOf(cDefensePriority,cAttackPriority+cDefensePriority+cUtilityPriority)*100f).ToString("0.0")+"%");
			cDefensePriority = (byte)Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(100, GUIElementY+4, 100, h), cDefensePriority, 1, 255));
			GUIElementY += h;
			if (old != cDefensePriority) {
				recalculateStats = true;
			}

			old = cUtilityPriority;
			GUI.Label(new Rect(10, GUIElementY, 90, h), "Utility "+(PercentOf(cUtilityPriority,cAttackPriority+cDefensePriority+cUtilityPriority)*100f).ToString("0.0")+"%");
			cUtilityPriority = (byte)Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(100, GUIElementY+4, 100, h), cUtilityPriority, 1, 255));
			GUIElementY += h;
			if (old != cUtilityPriority) {
				recalculateStats = true;
			}

			// An extra gap separates the Force, Guile and Magic group.
			GUIElementY += h;
			old = cForcePriority;
			GUI.Label(new Rect(10, GUIElementY, 90, h), "Force "+(PercentOf(cForcePriority,cForcePriority+cGuilePriority+cMagicPriority)*100f).ToString("0.0")+"%");
			cForcePriority = (byte)Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(100, GUIElementY+4, 100, h), cForcePriority, 1, 255));
			GUIElementY += h;
			if (old != cForcePriority) {
				recalculateStats = true;
			}

			old = (float)cGuilePriority;
			GUI.Label(new Rect(10, GUIElementY, 90, h), "Guile "+(PercentOf(cGuilePriority,cForcePriority+cGuilePriority+cMagicPriority)*100f).ToString("0.0")+"%");
			cGuilePriority = (byte)Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(100, GUIElementY+4, 100, h), cGuilePriority, 1, 255));
			GUIElementY += h;
			if (old != cGuilePriority) {
				recalculateStats = true;
			}

			old = cMagicPriority;
			GUI.Label(new Rect(10, GUIElementY, 90, h), "Magic "+(PercentOf(cMagicPriority,cForcePriority+cGuilePriority+cMagicPriority)*100f).ToString("0.0")+"%");
			cMagicPriority = (byte)Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(100, GUIElementY+4, 100, h), cMagicPriority, 1, 255));
			GUIElementY += h;
			if (old != cMagicPriority) {
				recalculateStats = true;
			}
			GUIElementY+=5;
			// Puts all weights back to an even split and the level back to 50.
			if (GUI.Button (new Rect(10, GUIElementY, 190, h), "Reset Priorities")) {
				cAttackPriority = 255;
				cDefensePriority = 255;
				cUtilityPriority = 255;
				cForcePriority = 255;
				cGuilePriority = 255;
				cMagicPriority = 255;
				previewLevel = 50;
				recalculateStats = true;
			}

			old = previewLevel;
			// The buttons move the level one step inside 1 to 50; the vertical slider below runs
			// from 50 at the top to 1 at the bottom.
			if (GUI.Button(new Rect(236, 570, 80, 30), "Level Up")) {
				if (previewLevel < 50) {
					previewLevel++;
				}
			}
			if (GUI.Button(new Rect(236, 570+40, 80, 30), "Level Down")) {
				if (previewLevel > 1) {
					previewLevel--;
				}
			}
			previewLevel = Mathf.RoundToInt(GUI.VerticalSlider(new Rect(220, 40, 20, 600), previewLevel, 50, 1));
			if (old != previewLevel) {
				recalculateStats = true;
			}
			GUI.Label(new Rect(236, 570-40, 80, 20), "Carry " + cCarry.ToString());
			GUI.Label(new Rect(236, 570-20, 80, 20), "HP " + cHP.ToString());
			GUI.Label(new Rect(220, 570+74, 80, 20), "Level " + previewLevel.ToString());
			// Replays growth from all stats at 1, for 9 + previewLevel steps. Each step raises the
			// stat in each group whose share trails its priority share the most, and ties go to
			// the earlier stat. With equal priorities the first step picks Attack, because every
			// gap is 0; the second picks Defense, because Attack's share is then 0.5. So equal
			// weights take turns. At level 50 there are 59 steps, giving each group a total of 62.
			if (recalculateStats) {
				int preview = 9 + previewLevel;
				// The step counter reported as a level: clamped to 1 for the first nine steps, and
				// equal to previewLevel on the final step.
				int refPreview = -8;
				cAttack = 1;
				cDefense = 1;
				cUtility = 1;
				cForce = 1;
				cGuile = 1;
				cMagic = 1;
				while (preview > 0) {
					// Products of the nine stat pairs before this step's increases; yes holds them
					// after.
					int[] xes = new int[9];
					xes[0] = cAttack * cForce;
					xes[1] = cDefense * cForce;
					xes[2] = cUtility * cForce;
					xes[3] = cAttack * cGuile;
					xes[4] = cDefense * cGuile;
					xes[5] = cUtility * cGuile;
					xes[6] = cAttack * cMagic;
					xes[7] = cDefense * cMagic;
					xes[8] = cUtility * cMagic;
					float aPercent = PercentOf(cAttack, cAttack + cDefense + cUtility);
					float apPercent = PercentOf(cAttackPriority, cAttackPriority + cDefensePriority + cUtilityPriority);
					float aDif = apPercent - aPercent;
					float dPercent = PercentOf(cDefense, cAttack + cDefense + cUtility);
					float dpPercent = PercentOf(cDefensePriority, cAttackPriority + cDefensePriority + cUtilityPriority);
					float dDif = dpPercent - dPercent;
					float uPercent = PercentOf(cUtility, cAttack + cDefense + cUtility);
					float upPercent = PercentOf(cUtilityPriority, cAttackPriority + cDefensePriority + cUtilityPriority);
					float uDif = upPercent - uPercent;
					int statTrack = 0;
					if (dDif > aDif) {
						statTrack = 1;
					}
					if (uDif > aDif && uDif > dDif) {
						statTrack = 2;
					}
					switch (statTrack) {
					case 0:
						cAttack++;
						break;
					case 1:
						cDefense++;
						break;
					case 2:
						cUtility++;
						break;
					}
					float fPercent = PercentOf(cForce, cForce + cGuile + cMagic);
					float fpPercent = PercentOf(cForcePriority, cForcePriority + cGuilePriority + cMagicPriority);
					float fDif = fpPercent - fPercent;
					float gPercent = PercentOf(cGuile, cForce + cGuile + cMagic);
					float gpPercent = PercentOf(cGuilePriority, cForcePriority + cGuilePriority + cMagicPriority);
					float gDif = gpPercent - gPercent;
					float mPercent = PercentOf(cMagic, cForce + cGuile + cMagic);
					float mpPercent = PercentOf(cMagicPriority, cForcePriority + cGuilePriority + cMagicPriority);
					float mDif = mpPercent - mPercent;
					statTrack = 0;
					if (gDif > fDif) {
						statTrack = 1;
					}
					if (mDif > fDif && mDif > gDif) {
						statTrack = 2;
					}
					switch (statTrack) {
					case 0:
						cForce++;
						break;
					case 1:
						cGuile++;
						break;
					case 2:
						cMagic++;
						break;
					}
					int[] yes = new int[9];
					yes[0] = cAttack * cForce;
					yes[1] = cDefense * cForce;
					yes[2] = cUtility * cForce;
					yes[3] = cAttack * cGuile;
					yes[4] = cDefense * cGuile;
					yes[5] = cUtility * cGuile;
					yes[6] = cAttack * cMagic;
					yes[7] = cDefense * cMagic;
					yes[8] = cUtility * cMagic;
					int xCount = 6;
					// Derived stat iX owns reportSkillNames[6 * iX] up to [6 * iX + 5], one per
					// threshold (50, 120, 280, 600, 1200, 2600). An entry gets the level at which
					// the product first reached that threshold. For example, Attack 7 by Force 7 =
					// 49 rising to 8 by 7 = 56 marks the Fight 50 entry. Entries are never reset,
					// but every threshold the current values reach was crossed again during this
					// run.
					for (int iX = 0; iX < 9; iX++) {
						xCount = 6 * iX;
						int lvl;
						lvl = Mathf.Clamp(refPreview, 1, 50);
						statTrack = 50;
						//type of threshold
						if (xes[iX] < statTrack && yes[iX] >= statTrack) {
							int sk = 0 + xCount;
							reportSkillNames[sk] = baseSkillNames[sk] + lvl.ToString();
						}
						statTrack = 120;
						if (xes[iX] < statTrack && yes[iX] >= statTrack) {
							int sk = 1 + xCount;
							reportSkillNames[sk] = baseSkillNames[sk] + lvl.ToString();
						}
						statTrack = 280;
						if (xes[iX] < statTrack && yes[iX] >= statTrack) {
							int sk = 2 + xCount;
							reportSkillNames[sk] = baseSkillNames[sk] + lvl.ToString();
						}
						statTrack = 600;
						if (xes[iX] < statTrack && yes[iX] >= statTrack) {
							int sk = 3 + xCount;
							reportSkillNames[sk] = baseSkillNames[sk] + lvl.ToString();
						}
						statTrack = 1200;
						if (xes[iX] < statTrack && yes[iX] >= statTrack) {
							int sk = 4 + xCount;
							reportSkillNames[sk] = baseSkillNames[sk] + lvl.ToString();
						}
						statTrack = 2600;
						if (xes[iX] < statTrack && yes[iX] >= statTrack) {
							int sk = 5 + xCount;
							reportSkillNames[sk] = baseSkillNames[sk] + lvl.ToString();
						}
					}
					preview -= 1;
					refPreview +=1;
				}//while preview
				// Defense and Force count double; with all six stats at 10 this gives 10 + 20 + 10
				// + 20 + 10 + 10 = 80.
				cHP = cAttack + ((cDefense) * 2) + cUtility + ((cForce) * 2) + cGuile + cMagic;
			}//end recalaculte numbers 
			// Grid of Attack, Defense and Utility columns by Force, Guile and Magic rows. Each
			// cell is a group, so GUISkillReport draws in local coordinates.
			GUIElementY = 40;
			int slotWidth = 140;
			int slotwidths = 200;
			GUI.Box(new Rect(320 + slotwidths * 0, GUIElementY, slotWidth, h + 600), "Attack " + cAttack.ToString());
			GUI.Box(new Rect(320 + slotwidths * 1, GUIElementY, slotWidth, h + 600), "Defense " + cDefense.ToString());
			GUI.Box(new Rect(320 + slotwidths * 2, GUIElementY, slotWidth, h + 600), "Utility " + cUtility.ToString());
			GUIElementY += h;
			GUI.Box(new Rect(250, GUIElementY, slotwidths*2+slotWidth, h), "Force " + cForce.ToString());
			int skillCalc = cAttack* cForce;
			GUI.Box(new Rect(320 + slotwidths * 0, GUIElementY, slotwidths, 200), "Fight " + skillCalc.ToString());
			GUI.BeginGroup(new Rect(320+slotwidths*0, GUIElementY, slotwidths, 200));	
			GUISkillReport(Stat.Fight);
			GUI.EndGroup();
			skillCalc = cDefense * cForce;
			GUI.Box(new Rect(320 + slotwidths * 1, GUIElementY, slotwidths, 200), "Guard " + skillCalc.ToString());
			GUI.BeginGroup(new Rect(320+slotwidths*1, GUIElementY, slotwidths, 200));
			GUISkillReport(Stat.Guard);
			GUI.EndGroup();
			skillCalc = cUtility* cForce;
			GUI.Box(new Rect(320 + slotwidths * 2, GUIElementY, slotWidth, 200), "Labour " + skillCalc.ToString());
			GUI.BeginGroup(new Rect(320+slotwidths*2, GUIElementY, slotWidth, 200));
			GUISkillReport(Stat.Labour);
			GUI.EndGroup();
			GUIElementY += 200;
			GUI.Box(new Rect(250, GUIElementY, slotwidths*2+slotWidth, h), "Guile " + cGuile.ToString());
			skillCalc = cAttack * cGuile;
			GUI.Box(new Rect(320 + slotwidths * 0, GUIElementY, slotwidths, 200), "Hunt " + skillCalc.ToString());
			GUI.BeginGroup(new Rect(320+slotwidths*0, GUIElementY, slotwidths, 200));
			GUISkillReport(Stat.Hunt);
			GUI.EndGroup();
			skillCalc = cDefense * cGuile;
			GUI.Box(new Rect(320 + slotwidths * 1, GUIElementY, slotwidths, 200), "Dodge " + skillCalc.ToString());
			GUI.BeginGroup(new Rect(320+slotwidths*1, GUIElementY, slotwidths, 200));
			GUISkillReport(Stat.Dodge);
			GUI.EndGroup();
			skillCalc = cUtility * cGuile;
			GUI.Box(new Rect(320 + slotwidths * 2, GUIElementY, slotWidth, 200), "Thwart " + skillCalc.ToString());
			GUI.BeginGroup(new Rect(320+slotwidths*2, GUIElementY, slotWidth, 200));
			GUISkillReport(Stat.Thwart);
			GUI.EndGroup();
			GUIElementY += 200;
			GUI.Box(new Rect(250, GUIElementY, slotwidths*2+slotWidth, h), "Magic " + cMagic.ToString());
			skillCalc = cAttack * cMagic;
			GUI.Box(new Rect(320 + slotwidths * 0, GUIElementY, slotwidths, 200), "Blast " + skillCalc.ToString());
			GUI.BeginGroup(new Rect(320+slotwidths*0, GUIElementY, slotwidths, 200));
			GUISkillReport(Stat.Blast);
			GUI.EndGroup();
			skillCalc = cDefense * cMagic;
			GUI.Box(new Rect(320 + slotwidths * 1, GUIElementY, slotwidths, 200), "Ward " + skillCalc.ToString());
			GUI.BeginGroup(new Rect(320+slotwidths*1, GUIElementY, slotwidths, 200));
			GUISkillReport(Stat.Ward);
			GUI.EndGroup();
			skillCalc = cUtility * cMagic;
			GUI.Box(new Rect(320 + slotwidths * 2, GUIElementY, slotWidth, 200), "Weave " + skillCalc.ToString());
			GUI.BeginGroup(new Rect(320+slotwidths*2, GUIElementY, slotWidth, 200));
			GUISkillReport(Stat.Weave);
			GUI.EndGroup();
			// Developer-only editor for the NPC's unique skills.
			if (customToolbar == 0) {
				//NPC SKILL CODER BAY
				GUI.Box(new Rect(320 + slotwidths * 3, 40, slotWidth, h + 240), "Unique Skills");
				for (int uSkill = 0; uSkill < cUniqueSkills.Count; uSkill++) {
					GUI.Button(new Rect(320 + slotwidths * 3 + 2, 70 + uSkill * 30, slotWidth - 4, 28), cUniqueSkills[uSkill].ToString());
					if (GUI.Button(new Rect(320 + slotwidths * 3 + slotWidth + 12, 70 + uSkill * 30, slotWidth - 4, 28), "Remove Skill")) {
						cUniqueSkills.RemoveAt(uSkill);
					}
				}
				// Turns the list row into a skill value by adding 65, plus 1 more from row 34 on,
				// so the rows after Archer (98) skip HeroSkills (99). Row 0 gives 65, row 34 gives 100.
				int chosenSkill = selectedSkill + 64;
				if (chosenSkill >= 98) {
					chosenSkill++;
				}
				chosenSkill++;
				// Up to six skills, and Contains turns away a repeat of the same value.
				if (cUniqueSkills.Count < 6) {
					if (GUI.Button(new Rect(320 + slotwidths * 3, 40 + h + 240 + 6, slotWidth * 2 + 20, 30), "Assign Skill")) {
						if (!cUniqueSkills.Contains((skill)chosenSkill)) {
							cUniqueSkills.Add((skill)chosenSkill);
						}

					}
				}
				int listHeight = 260;
				GUI.Box(new Rect(320 + slotwidths * 3, 340, slotWidth * 2 + 20, listHeight + 20), "Skill List");
				// The scroll content is never shorter than the visible 260 pixels.
				int lstHeight = ((uniqueSkills.Length - 1) * 20);
				if (lstHeight < listHeight) {
					lstHeight = listHeight;
				}
				skillScroll = GUI.BeginScrollView(new Rect(320 + slotwidths * 3, 340 + 20, slotWidth * 2 + 20, listHeight), skillScroll, new Rect(320 + slotwidths * 3, 360, slotWidth * 2, lstHeight - 4));
				selectedSkill = GUI.SelectionGrid(new Rect(320 + slotwidths * 3, 360, slotWidth * 2, lstHeight), selectedSkill, uniqueSkills, 1);
				GUI.EndScrollView();
				// Shows the description of the highlighted list row, whether or not it is
				// assigned.
				GUI.Label(new Rect(280 + slotwidths * 3, 628, 380, 60), MapExplore.LookupSkillDescription((skill)chosenSkill));
			}
			break;
		case 2: //Dialogue
			GUIElementY += 10;
			GUI.Label(new Rect(10, GUIElementY, 90, h), "Dialogue Pack Name");
			GUIElementY += 15;
			// The pack name is also the file name used by Save Pack.
			dName = GUI.TextField(new Rect(10, GUIElementY, 190, h), dName);
			GUIElementY += h;
			if (GUI.Button(new Rect(10, GUIElementY, 90, h), "Save Pack")) {
				DialoguePackSave();
			}
			if (GUI.Button(new Rect(110, GUIElementY, 90, h), "Load Pack")) {
				// Loading uses the highlighted list entry, not the name typed above.
				DialoguePackLoad();
			}
			GUIElementY += h;
			GUI.Label(new Rect(10, GUIElementY, 190, h), "Selected Pack");
			GUIElementY += h + 5;
			// Each pack name row takes 17 pixels of scroll content.
			int count = (availableDialogues.Length * 17);
			dialogueScroll = GUI.BeginScrollView(new Rect(10,GUIElementY, 190, 400), dialogueScroll, new Rect(0,0,160,count));
			cDialogue = GUI.SelectionGrid(new Rect(0, 0, 160, count), cDialogue, availableDialogues, 1);
			GUI.EndScrollView();
			// Every dialogue field sits in one 2000-pixel-tall scroll area; each X button empties
			// the field beside it.
			dialogueEntryScroll = GUI.BeginScrollView(new Rect(215,35,1060,680), dialogueEntryScroll, new Rect(0,0,885,2000));
			GUIElementY = 0;
			// h rises from 20 to 23 for the text rows; chat fields are twice as tall.
			h += 3;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Hostile Intro");
			dHostileIntro = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dHostileIntro);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dHostileIntro = string.Empty;
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Hostile Release");
			dHostileRelease = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dHostileRelease);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dHostileRelease = string.Empty;
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Hostile Ransom Failure");
			dHostileRansomFail = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dHostileRansomFail);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dHostileRansomFail = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Hostile Ransom Success");
			dHostileRansomSuccess = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dHostileRansomSuccess);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dHostileRansomSuccess = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Hostile Recruit Failure");
			dHostileRecruitFail = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dHostileRecruitFail);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dHostileRecruitFail = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Hostile Recruit Success");
			dHostileRecruitSuccess = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dHostileRecruitSuccess);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dHostileRecruitSuccess = string.Empty;
				
			}
			GUIElementY += h;
			GUIElementY += 10;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Neutral Intro");
			dNeutralIntro = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dNeutralIntro);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dNeutralIntro = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Neutral Chat");
			dNeutralChat = GUI.TextArea(new Rect(145, GUIElementY, 860, h*2), dNeutralChat);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dNeutralChat = string.Empty;
				
			}
			GUIElementY += h*2;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Neutral Recruit");
			dNeutralRecruit = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dNeutralRecruit);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dNeutralRecruit = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Neutral Refuse");
			dNeutralRefuse = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dNeutralRefuse);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dNeutralRefuse = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Neutral Accept");
			dNeutralAccept = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dNeutralAccept);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dNeutralAccept = string.Empty;
				
			}
			GUIElementY += h;
			GUIElementY += 10;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Civil Intro");
			dCivilIntro = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dCivilIntro);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dCivilIntro = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Civil Chat");
			dCivilChat = GUI.TextArea(new Rect(145, GUIElementY, 860, h*2), dCivilChat);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dCivilChat = string.Empty;
				
			}
			GUIElementY += h*2;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Civil Dismiss");
			dCivilDismiss = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dCivilDismiss);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dCivilDismiss = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Civil Dismiss Yes");
			dCivilYes = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dCivilYes);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dCivilYes = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Civil Dismiss No");
			dCivilNo = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dCivilNo);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dCivilNo = string.Empty;

			}
			GUIElementY += h;
			GUIElementY += 10;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Trust Intro");
			dTrustIntro = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dTrustIntro);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dTrustIntro = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Trust Chat");
			dTrustChat = GUI.TextArea(new Rect(145, GUIElementY, 860, h*2), dTrustChat);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dTrustChat = string.Empty;
				
			}
			GUIElementY += h*2;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Trust Dismiss");
			dTrustDismiss = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dTrustDismiss);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dTrustDismiss = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Trust Dismiss Yes");
			dTrustYes = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dTrustYes);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dTrustYes = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Trust Dismiss No");
			dTrustNo = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dTrustNo);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				dTrustNo = string.Empty;
				
			}
			GUIElementY += h;
			GUIElementY += 10;
			// The campfire text gets a 700-pixel-tall box; h goes back to 25 for the banter rows.
			h = 700;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Trust Campfire");
			dTrustCampfire = GUI.TextArea(new Rect(145, GUIElementY, 860, h), dTrustCampfire);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, 25), "X")) {
				dTrustCampfire = string.Empty;
				
			}
			GUIElementY += h;
			h = 25;
			GUIElementY += 10;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter General 1");
			bGeneral1 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bGeneral1);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bGeneral1 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter General 2");
			bGeneral2 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bGeneral2);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bGeneral2 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter Event 1");
			bEvent1 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bEvent1);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bEvent1 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter Event 2");
			bEvent2 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bEvent2);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bEvent2 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter Easy Fight 1");
			bFightEasy1 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bFightEasy1);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bFightEasy1 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter Easy Fight 2");
			bFightEasy2 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bFightEasy2);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bFightEasy2 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter Hard Fight 1");
			bFightHard1 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bFightHard1);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bFightHard1 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter Hard Fight 2");
			bFightHard2 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bFightHard2);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bFightHard2 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter Hard Friend 1");
			bHardFriend1 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bHardFriend1);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bHardFriend1 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter Hard Friend 2");
			bHardFriend2 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bHardFriend2);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bHardFriend2 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter Hard Rival 1");
			bHardRival1 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bHardRival1);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bHardRival1 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter Hard Rival 2");
			bHardRival2 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bHardRival2);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bHardRival2 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter Friend Dies 1");
			bFriendDies1 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bFriendDies1);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bFriendDies1 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter Friend Dies 2");
			bFriendDies2 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bFriendDies2);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bFriendDies2 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter Rival Dies 1");
			bRivalDies1 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bRivalDies1);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bRivalDies1 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.Label(new Rect(0, GUIElementY, 140, h), "Banter Rival Dies 2");
			bRivalDies2 = GUI.TextArea(new Rect(145, GUIElementY, 860, h), bRivalDies2);
			if (GUI.Button(new Rect(1010, GUIElementY, 25, h), "X")) {
				bRivalDies2 = string.Empty;
				
			}
			GUIElementY += h;
			GUI.EndScrollView();
			break;//dialogues

		case 3: //Customization
			if (customToolbar == 1) {
				// Copies from before the controls, used to spot any change that needs a new
				// catalogue and sprite.
				int qBody = cBody;
				int qRace = cRace;
				int qGender = cGender;
				int qSkin = cSkin;

				GUI.Label(new Rect(10, GUIElementY, 90, h), "Gender " + genders[cGender]);
				GUI.Label(new Rect(110, GUIElementY, 90, h), "Race " + races[cRace]);
				GUIElementY += 15;
				cGender = GUI.Toolbar(new Rect(5, GUIElementY, 100, h), cGender, genders);
				// Gender is drawn first: picking Female forces Human before the race toolbar
				// draws, and picking Orc then forces Male, so there is never a female orc.
				if (cGender == 1) {
					cRace = 0;
				}
				cRace = GUI.Toolbar(new Rect(110, GUIElementY, 95, h), cRace, races);
				if (cRace == 1) {
					cGender = 0;
				}

				GUIElementY += h;
				GUI.Label(new Rect(10, GUIElementY, 90, h), "Body Type "+cBody.ToString());
				GUI.Label(new Rect(110, GUIElementY, 90, h), "Skin Tone "+cSkin.ToString());
				GUIElementY += 15;
				switch (cRace) {
				default:
					// If cBody still exceeds 5 after an orc body, it wraps modulo 6, so 8 becomes
					// 2.
					cBody = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(10, GUIElementY, 90, h), cBody, 0, 5));
					if (cBody > 5) {
						cBody = cBody % 6;
					}
					break;
				case 1:
					// Orc bodies use the full 0 to 11 range, the variants 12 to 23.
					cBody = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(10, GUIElementY, 90, h), cBody, 0, 11));
					break;
					
				}//end switch
				cSkin = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(110, GUIElementY, 90, h), cSkin, 0, 15));
				GUIElementY += h;
				// Any change to body, race, gender or skin re-slices the catalogue and rebuilds
				// the preview sprites.
				if (cBody != qBody || cRace != qRace || cGender != qGender || cSkin != qSkin) {
					UpdateCatalogueSet();
					UpdateActorSprites();
				}

				GUI.Label(new Rect (10, GUIElementY, 190, h), "Idle Animation "+cIdle.ToString());
				GUIElementY += h;
				cIdle = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(10, GUIElementY, 190, h), cIdle, 1, 8));
				GUIElementY += h+10;
				// Empties all 40 slots; their swatches turn transparent and their sprites are
				// destroyed.
				if (GUI.Button (new Rect(10,GUIElementY, 40, h), "New")) {
					for (int i = 0; i < 40; i++) {
						cOutfit[i] = -1;
						cOutfitPiece = -1;
						cOutfitPieceNames[i] = "---";
						cColor[i] = Color.clear;
					}
					UpdateOutfitSwatches();
					UpdateActorSprites();
				}
				if (GUI.Button (new Rect(60, GUIElementY, 140, h), "Clear Current Slot")) {
					if (cOutfitLayer >= 0) {
						cOutfit[cOutfitLayer] = -1;
						cOutfitPiece = -1;
						cOutfitPieceNames[cOutfitLayer] = "---";
						cColor[cOutfitLayer] = Color.clear;
						UpdateOutfitSwatches();
						UpdateActorSprites();						
					}
				}
				GUIElementY += h+10;
				// Copy and paste act only when a slot is selected. Pasting with nothing held
				// writes -1 and so empties the slot.
				if (GUI.Button (new Rect(10, GUIElementY, 90, h), "Copy Layer")) {
					if (cOutfitLayer >= 0) {
						heldLayer = cOutfit[cOutfitLayer];
						heldColor = cColor[cOutfitLayer];
					}
				}
				if (GUI.Button(new Rect(110, GUIElementY, 90, h), "Paste Layer")) {
					if (cOutfitLayer >= 0) {
						cOutfit[cOutfitLayer] = heldLayer;
						cColor[cOutfitLayer] = heldColor;
						cOutfitPiece = cOutfit[cOutfitLayer];
						UpdateOutfitSwatches();
						UpdateActorSprites();
					}
				}
				GUIElementY += h+10;
				GUI.Label(new Rect(10,GUIElementY, 90, h), "Held Layer");
				GUIElementY += h;
				if (heldLayer >= 0) {
					// Held pieces follow the same piece + 1 labelling as stamps.
					GUI.Label(new Rect(30,GUIElementY,90,h), stamps[heldLayer+1]);
				}
				else {
					GUI.Label(new Rect(30,GUIElementY,90,h), "---");
				}
				GUIElementY += h;
				// Same picking logic as the light colour. Here the sampled colour tints the
				// selected slot, and nothing happens when no slot is selected.
				Rect paletteHome = new Rect(11*2, GUIElementY, palette.width*2, palette.height*2);
				GUI.DrawTexture(paletteHome, palette);
				GUI.DrawTexture(new Rect(11*2, GUIElementY, palette.width*2, palette.height*2), paletteGrid);
				if (Event.current.type == EventType.MouseDown) {
					Vector2 localPosition = Event.current.mousePosition;
					if (localPosition.x >= paletteHome.x && localPosition.x <= paletteHome.xMax && localPosition.y >= paletteHome.y && localPosition.y <= paletteHome.yMax) {
						float cX = (localPosition.x - paletteHome.x) / paletteHome.width;
						float cY = 1 - (localPosition.y - paletteHome.y) / paletteHome.height;
						Color32 m = (Color32)palette.GetPixelBilinear(cX, cY);
						if (cOutfitLayer >= 0) {
							cColor[cOutfitLayer] = m;
							UpdateOutfitSwatches();
							UpdateActorSprites();
						}

					}
				}
				GUIElementY = 35;
				int newOutfitLayer = cOutfitLayer;
				// The name column and the swatch column share cOutfitLayer, so clicking either one
				// selects the slot.
				cOutfitLayer = GUI.SelectionGrid(new Rect(227, GUIElementY, 140, 680), cOutfitLayer, cOutfitPieceNames, 1);
				cOutfitLayer = GUI.SelectionGrid (new Rect(210, GUIElementY, 17, 680), cOutfitLayer, cColorSwatch, 1);
						
				// When the selected slot changes, the catalogue highlight jumps to that slot's
				// piece.
				if (newOutfitLayer != cOutfitLayer) {
					if (cOutfitLayer >= 0) {
						cOutfitPiece = cOutfit[cOutfitLayer];
					}
				}
				// 64 piece icons for the current body, in 8 columns.
				cOutfitPiece = GUI.SelectionGrid(new Rect(380, GUIElementY, 860, 680), cOutfitPiece, catalogueSet, 8);
								
				// The highlighted piece is written into the selected slot on every pass, and
				// swatches and sprites are rebuilt each time.
				if (cOutfitLayer >= 0) {
					cOutfit[cOutfitLayer] = cOutfitPiece;

					UpdateOutfitSwatches();
					UpdateActorSprites();
				}
			}
			else {
				GUI.Label(new Rect(10, GUIElementY, 90, h), "Gender " + genders[cGender]);
				GUI.Label(new Rect(110, GUIElementY, 90, h), "Race");
				GUIElementY += 15;
				cGender = GUI.Toolbar(new Rect(5, GUIElementY, 100, h), cGender, genders);
				sRace = GUI.TextField(new Rect(110, GUIElementY, 90, h), sRace);
				GUIElementY += h;
				GUI.Label(new Rect(110, GUIElementY, 90, h), "Size");
				GUIElementY += 15;
				cSize = GUI.Toolbar(new Rect(110, GUIElementY, 90, h), cSize, new String[] {"Small", "Large"});
				GUIElementY += h;
				GUI.Label (new Rect(10, GUIElementY, 190, h), "Idle Animation "+cIdle.ToString());
				GUIElementY += h;
				// NPCs may use all idle cases from 0 (still) to 9.
				cIdle = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(10, GUIElementY, 190, h), cIdle, 0, 9));
				GUIElementY += h;
				if (cSize == 0) {
					GUI.Label(new Rect(10, GUIElementY, 190, h), "Variation Skin " + cSmallVariation.ToString());
					// Resets the small and large variations together, whichever size is shown.
					if (GUI.Button (new Rect(100, GUIElementY, 100, h), "Make Nude")) {
						cSmallVariation = -1;
						cLargeVariation = -1;
					}
					GUIElementY += h;
					// Scroll content grows 64 pixels per variation; the view shows 256.
					variationScrollSmall = GUI.BeginScrollView(new Rect(10, GUIElementY, 240+20, 256), variationScrollSmall, new Rect(10,GUIElementY,240,smallVariations.Length*64));
					cSmallVariation = GUI.SelectionGrid(new Rect(10, GUIElementY, 240, smallVariations.Length*64), cSmallVariation, smallVariations, 1);
					GUI.EndScrollView();
				}
				else {
					GUI.Label(new Rect(10, GUIElementY, 190, h), "Variation Skin " + cLargeVariation.ToString());
					if (GUI.Button (new Rect(100, GUIElementY, 100, h), "Make Nude")) {
						cSmallVariation = -1;
						cLargeVariation = -1;
					}
					GUIElementY += h;
					variationScrollLarge = GUI.BeginScrollView(new Rect(10, GUIElementY, 240+20, 256), variationScrollLarge, new Rect(10,GUIElementY,240,largeVariations.Length*64));
					cLargeVariation = GUI.SelectionGrid(new Rect(10, GUIElementY, 240, largeVariations.Length*64), cLargeVariation, largeVariations, 1);
					GUI.EndScrollView();
				}
				GUIElementY = 40;
				// Picking a new skin calls UpdateActorDeveloper, which also clears every outfit
				// slot.
				switch (cSize) {
				default:
					int pervious = cSmallSkin;
					cSmallSkin = GUI.SelectionGrid(new Rect(290, GUIElementY, 960, 640), cSmallSkin, smallSkins, 24);
					if (pervious != cSmallSkin) {
						UpdateActorDeveloper();
					}
					break;
				case 1:
					int offset = cLargeSkin;
					cLargeSkin = GUI.SelectionGrid(new Rect(290, GUIElementY, 960, 640), cLargeSkin, largeSkins, 10);
					if (offset != cLargeSkin) {
						UpdateActorDeveloper();
					}
					break;
				}//end skin population
			}
			break;
		}//end sidebar
		// The flag is cleared after each pass, but it stays set while Attack + Defense + Utility
		// is below 10. A run at level 1 already gives 13, so this only holds before the first
		// preview, which makes sure the Progression tab computes once.
		recalculateStats = false;
		if ((cAttack + cDefense + cUtility) < 10) {
			recalculateStats = true;
		}
	}

	/// <summary>
	/// Fills a 20x20 block with one colour and uploads it to lightSwatch with Apply.
	/// </summary>
	void ChangePickerSwatch(Color32 col) {
		Color32[] cols = new Color32[20*20];
		for (int set = 0; set < 20; set++) {
			for (int i = 0; i < 20; i++) {
				cols[i+set*20] = col;
			}
		}
		lightSwatch.SetPixels32(cols);
		lightSwatch.Apply();
	}

	/// <summary>
	/// Loads the serialized list from CATALOGUE/cat.bbc when the folder exists; otherwise the list
	/// stays empty. A blank Potion entry is always put at index 0, so index 0 means no item and the
	/// zeroed boundItemIndeces point to it. itemTypes and itemNames are then rebuilt from the list
	/// in the same order.
	/// </summary>
	void CreateItemCatalogue(){
		if (Directory.Exists(Application.dataPath + "/../CATALOGUE")) {
			ItemCatalogue = (List<item>)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../CATALOGUE/cat.bbc");
		}
		item n = new item();
		n.name = string.Empty;
		n.index = 224;
		n.slot = itemSlot.Potion;
		ItemCatalogue.Insert(0, n);
		itemTypes = new string[ItemCatalogue.Count];
		itemNames = new string[ItemCatalogue.Count];
		for (int len = 0; len < ItemCatalogue.Count; len ++) {
			itemTypes[len] = ItemCatalogue[len].slot.ToString();
			itemNames[len] = ItemCatalogue[len].name;
		}
	}

	byte[] DecodePng (String file) {
		Texture2D body = new Texture2D(4,4);
		String path = Application.dataPath + "/../Roster/" + file + ".png";
		FileStream bits = new FileStream(path, FileMode.Open, FileAccess.Read);
		byte[] imgbytes = new byte[bits.Length];
		bits.Read(imgbytes, 0, (int)bits.Length);
		body.LoadImage(imgbytes);
		bits.Close();
		
		byte[] data = new byte[180];
		for (int x = 0; x < data.Length/3; x++) {
			Color32 dots = (Color32)body.GetPixel(63*(x%2),x/2);
			data[x*3+0] = (byte)dots.r;
			data[x*3+1] = (byte)dots.g;
			data[x*3+2] = (byte)dots.b;
		}
		return data;
	}

	/// <summary>
	/// Copies every dialogue field into a Dialogue object and writes it to
	/// Dialogue/&lt;dName&gt;.bbd, replacing any file of that name. The list is then reread so the
	/// pack shows up.
	/// </summary>
	void DialoguePackSave () {
		Dialogue dialoguePack = new Dialogue();
		dialoguePack.name = dName;
		dialoguePack.hostileIntro = dHostileIntro;
		dialoguePack.hostileRelease = dHostileRelease;
		dialoguePack.hostileRansomFailure = dHostileRansomFail;
		dialoguePack.hostileRansomSuccess = dHostileRansomSuccess;
		dialoguePack.hostileRecruitFailure = dHostileRecruitFail;
		dialoguePack.hostileRecruitSuccess = dHostileRecruitSuccess;
		dialoguePack.neutralIntro = dNeutralIntro;
		dialoguePack.neutralChat = dNeutralChat;
		dialoguePack.neutralRecruit = dNeutralRecruit;
		dialoguePack.neutralAccept = dNeutralAccept;
		dialoguePack.neutralRefuse = dNeutralRefuse;
		dialoguePack.civilIntro = dCivilIntro;
		dialoguePack.civilChat = dCivilChat;
		dialoguePack.civilDismiss = dCivilDismiss;
		dialoguePack.civilYes = dCivilYes;
		dialoguePack.civilNo = dCivilNo;
		dialoguePack.trustIntro = dTrustIntro;
		dialoguePack.trustChat = dTrustChat;
		dialoguePack.trustDismiss = dTrustDismiss;
		dialoguePack.trustYes = dTrustYes;
		dialoguePack.trustNo = dTrustNo;
		dialoguePack.trustCampfire = dTrustCampfire;
		dialoguePack.banterGeneral1 = bGeneral1;
		dialoguePack.banterGeneral2 = bGeneral2;
		dialoguePack.banterEvent1 = bEvent1;
		dialoguePack.banterEvent2 = bEvent2;
		dialoguePack.banterEasyfight1 = bFightEasy1;
		dialoguePack.banterEasyfight2 = bFightEasy2;
		dialoguePack.banterHardfight1 = bFightHard1;
		dialoguePack.banterHardfight2 = bFightHard2;
		dialoguePack.banterHardfriend1 = bHardFriend1;
		dialoguePack.banterHardfriend2 = bHardFriend2;
		dialoguePack.banterHardrival1 = bHardRival1;
		dialoguePack.banterHardrival2 = bHardRival2;
		dialoguePack.banterFrienddies1 = bFriendDies1;
		dialoguePack.banterFrienddies2 = bFriendDies2;
		dialoguePack.banterRivaldies1 = bRivalDies1;
		dialoguePack.banterRivaldies2 = bRivalDies2;
		String savedPath = Application.dataPath + "/../Dialogue/" + dName + ".bbd";
		EasySerializer.SerializeObjectToFile(dialoguePack, savedPath);
		availableDialogues = PopulateFilesList("/../Dialogue");
	}

	void DialoguePackLoad () {
		// An out-of-range selection, such as with an empty list, loads nothing.
		if (cDialogue < 0 || cDialogue >= availableDialogues.Length) {
			return;
		}
		String openedPath = Application.dataPath + "/../Dialogue/" + availableDialogues[cDialogue] + ".bbd";
		Dialogue dialoguePack = (Dialogue)EasySerializer.DeserializeObjectFromFile(openedPath);
		dName = dialoguePack.name;
		dHostileIntro = dialoguePack.hostileIntro;
		dHostileRelease = dialoguePack.hostileRelease;
		dHostileRansomFail = dialoguePack.hostileRansomFailure;
		dHostileRansomSuccess = dialoguePack.hostileRansomSuccess;
		dHostileRecruitFail = dialoguePack.hostileRecruitFailure;
		dHostileRecruitSuccess = dialoguePack.hostileRecruitSuccess;
		dNeutralIntro = dialoguePack.neutralIntro;
		dNeutralChat = dialoguePack.neutralChat;
		dNeutralRecruit = dialoguePack.neutralRecruit;
		dNeutralAccept = dialoguePack.neutralAccept;
		dNeutralRefuse = dialoguePack.neutralRefuse;
		dCivilIntro = dialoguePack.civilIntro;
		dCivilChat = dialoguePack.civilChat;
		dCivilDismiss = dialoguePack.civilDismiss;
		dCivilYes = dialoguePack.civilYes;
		dCivilNo = dialoguePack.civilNo;
		dTrustIntro = dialoguePack.trustIntro;
		dTrustChat = dialoguePack.trustChat;
		dTrustDismiss = dialoguePack.trustDismiss;
		dTrustYes = dialoguePack.trustYes;
		dTrustNo = dialoguePack.trustNo;
		dTrustCampfire = dialoguePack.trustCampfire;
		// Only banterGeneral1 is checked: when it is null, all sixteen banter fields are set to
		// empty strings rather than copied.
		if (dialoguePack.banterGeneral1 == null) {
			bGeneral1 = string.Empty;
			bGeneral2 = string.Empty;
			bEvent1 = string.Empty;
			bEvent2 = string.Empty;
			bFightEasy1 = string.Empty;
			bFightEasy2 = string.Empty;
			bFightHard1 = string.Empty;
			bFightHard2 = string.Empty;
			bHardFriend1 = string.Empty;
			bHardFriend2 = string.Empty;
			bHardRival1 = string.Empty;
			bHardRival2 = string.Empty;
			bFriendDies1 = string.Empty;
			bFriendDies2 = string.Empty;
			bRivalDies1 = string.Empty;
			bRivalDies2 = string.Empty;
		}
		else {
			bGeneral1 = dialoguePack.banterGeneral1;
			bGeneral2 = dialoguePack.banterGeneral2;
			bEvent1 = dialoguePack.banterEvent1;
			bEvent2 = dialoguePack.banterEvent2;
			bFightEasy1 = dialoguePack.banterEasyfight1;
			bFightEasy2 = dialoguePack.banterEasyfight2;
			bFightHard1 = dialoguePack.banterHardfight1;
			bFightHard2 = dialoguePack.banterHardfight2;
			bHardFriend1 = dialoguePack.banterHardfriend1;
			bHardFriend2 = dialoguePack.banterHardfriend2;
			bHardRival1 = dialoguePack.banterHardrival1;
			bHardRival2 = dialoguePack.banterHardrival2;
			bFriendDies1 = dialoguePack.banterFrienddies1;
			bFriendDies2 = dialoguePack.banterFrienddies2;
			bRivalDies1 = dialoguePack.banterRivaldies1;
			bRivalDies2 = dialoguePack.banterRivaldies2;
		}
	}

	/// <summary>
	/// Gathers the NPC fields into an NPC object and writes it to NPCRoster/&lt;cName&gt;.npc. Only
	/// the skin for the current size is stored, skills are stored as ints, and the light colour is
	/// stored as three floats without alpha.
	/// </summary>
	void EncodeNPC () {
		NPC enemyNPC = new NPC();
		enemyNPC.sCrime = sCrime;
		enemyNPC.cGuilt = cGuilt;
		enemyNPC.cPlea = cPlea;
		enemyNPC.cBehaviour = cBehaviour;
		enemyNPC.cIntelligence = cIntelligence;
		enemyNPC.cAlignment = cAlignment;
		enemyNPC.cMovement = cMovement;
		enemyNPC.cReach = cReach;
		enemyNPC.cCarry = cCarry;
		enemyNPC.cLightRange = cLightRange;
		enemyNPC.cLightColorR = cLightColor.r;
		enemyNPC.cLightColorG = cLightColor.g;
		enemyNPC.cLightColorB = cLightColor.b;
		enemyNPC.cAttackPriority = cAttackPriority;
		enemyNPC.cDefensePriority = cDefensePriority;
		enemyNPC.cUtilityPriority = cUtilityPriority;
		enemyNPC.cForcePriority = cForcePriority;
		enemyNPC.cGuilePriority = cGuilePriority;
		enemyNPC.cMagicPriority = cMagicPriority;
		enemyNPC.sDialogue = dName;
		enemyNPC.cGender = cGender;
		enemyNPC.sRace = sRace;
		enemyNPC.cSize = cSize;
		enemyNPC.cIdle = cIdle;
		enemyNPC.cVariationLarge = cLargeVariation;
		enemyNPC.cVariationSmall = cSmallVariation;
		enemyNPC.cNameFlavor = cNameFlavor;
		enemyNPC.boundItems = boundItems;
		switch (cSize) {
		default:
			enemyNPC.cSkin = cSmallSkin;
			break;
		case 1:
			enemyNPC.cSkin = cLargeSkin;
			break;
		}
		enemyNPC.cSkillList = new List<int>();
		foreach (skill z in cUniqueSkills) {
			enemyNPC.cSkillList.Add((int)z);
		}
		Debug.Log(cName + " saved with dialogue " + dName);
		String path = Application.dataPath + "/../NPCRoster/" + cName + ".npc";
		EasySerializer.SerializeObjectToFile(enemyNPC, path);
	}

	/// <summary>
	/// Builds the 64x64 roster image: the backdrop, the tinted body cell, outfit layers, and then
	/// the 180-byte record in the edge pixels. Body cells are 40x64 with 51 per row, counted from
	/// the top of 32 rows. For body 2, female (+6), human and skin 5 (5 / 4 = 1 block of 51), x =
	/// 59, so the cell starts at (320, 1920). The 12-pixel offset centres the 40-wide cell in 64.
	/// </summary>
	Texture2D EncodeToTexture () {
		Texture2D bits = new Texture2D(64,64);

		bits.SetPixels(backdrop.GetPixels());

		
		int x = cBody + (cGender*6) + cRace*12 + (cSkin/4)*51;
		int cX = 40*(x%51);
		int cY = 64*(31-x/51);
		int xOffset = 12;
		for (int yy = 0; yy < 64; yy++){
			for (int xx = 0; xx < 40; xx++) {
				Color c = base01.GetPixel(cX+xx,cY+yy);
				if (c.a != 0) {
					// Opaque body pixels get actorBase.color, the skin tint set by
					// UpdateActorSprites.
					bits.SetPixel(xx+xOffset,yy,c*actorBase.color);
				}
			}
		}
		// Slots are drawn from the last to the first, so lower-numbered slots end up on top. Slots
		// whose piece index is above zero are drawn.
		for (int iX = cOutfit.Length-1; iX >= 0; iX--) {
			if (cOutfit[iX] > 0) {
				// Outfit cells are 48 per row, numbered piece * 24 + body variant; body 2, female,
				// piece 3 gives 80, the cell at (1280, 1920).
				x = cBody + (cGender*6) + cRace*12 + (cOutfit[iX]*24);
				cX = 40*(x%48);
				cY = 64*(31-x/48);
				for (int yy = 0; yy < 64; yy++){
					for (int xx = 0; xx < 40; xx++) {
						Color c = outfitOverlay.GetPixel(cX+xx,cY+yy);
						if (c.a != 0) {
							bits.SetPixel(xx+xOffset,yy,c*cColor[iX]);
						}
					}
				}
			}
		}
		byte[] bytes = EncodeToBytes();
		// Record bytes fill rows 0 to 29 of columns 0 and 63, three per pixel, with alpha 0 so
		// they are invisible over the image.
		for (int i = 0; i < bytes.Length/3; i++) {
			byte a = 0;
			Color32 dot = new Color32(bytes[i*3],bytes[1+i*3],bytes[2+i*3],a);
			bits.SetPixel(63*(i%2),i/2, dot);
		}
		byte[] returnedbytes = bits.EncodeToPNG();
		// On any write failure, the Roster folder is created and the write is tried once more.
		try {
			File.WriteAllBytes(Application.dataPath + "/../Roster/" + cName+".png", returnedbytes);
		}
		catch {
			Directory.CreateDirectory(Application.dataPath + "/../Roster");
			File.WriteAllBytes(Application.dataPath + "/../Roster/" + cName+".png", returnedbytes);
		}
		return bits;
	}

	/// <summary>
	/// Packs the player character into 180 bytes: 20 single-byte fields, then four bytes per slot
	/// starting at 20 + 4 * slot (piece, r, g, b). Slot 2 is bytes 28 to 31. Note that bytes 8 to
	/// 10 hold Force, Magic and then Guile, and LoadPC reads them back in that order. An empty
	/// slot's -1 becomes 255, and colour channels are scaled to 0 to 255 with truncation.
	/// </summary>
	byte[] EncodeToBytes () {
		byte[] data = new byte[40*4+20];
		data[0] = (byte)cCrime;
		data[1] = (byte)cGuilt;
		data[2] = (byte)cPlea;
		data[3] = (byte)cBehaviour;
		data[4] = (byte)cIntelligence;
		data[5] = (byte)cAttackPriority;
		data[6] = (byte)cDefensePriority;
		data[7] = (byte)cUtilityPriority;
		data[8] = (byte)cForcePriority;
		data[9] = (byte)cMagicPriority;
		data[10] = (byte)cGuilePriority;
		data[11] = (byte)cGender;
		data[12] = (byte)cRace;
		data[13] = (byte)cSize;
		data[14] = (byte)cIdle;
		data[15] = (byte)cSkin;
		data[16] = (byte)cDialogue;
		data[17] = (byte)cBody;
		data[18] = (byte)cCarry;
		data[19] = (byte)cMovement;
		int cc = 19;
		for (int i = 0; i < 40; i++) {
			cc = 19 + i*4;
			data[cc+1] = (byte)cOutfit[i];
			data[cc+2] = (byte)(cColor[i].r*255f);
			data[cc+3] = (byte)(cColor[i].g*255f);
			data[cc+4] = (byte)(cColor[i].b*255f);
		}
		return data;
	}

	/// <summary>
	/// Draws, inside the group set up by OnGUI, one label button for each threshold the stat's
	/// product has reached, stacked from y = 21. offSet picks the stat's six entries in
	/// reportSkillNames, in the same order as the nine products in the preview loop. A product of
	/// 300 shows three buttons, for 50, 120 and 280.
	/// </summary>
	void GUISkillReport (Stat s) {
		//value at top, buttons below
		int btnHeight = 30;
		int level = 21;
		int statCheck;
		int offSet = 6;
		switch (s) {
		case Stat.Fight:
		default:
			statCheck = cAttack*cForce;
			offSet *= 0;
			break;
		case Stat.Guard:
			statCheck = cDefense*cForce;
			offSet *= 1;
			break;
		case Stat.Labour:
			statCheck = cUtility*cForce;
			offSet *= 2;
			break;
		case Stat.Hunt:
			statCheck = cAttack*cGuile;
			offSet *= 3;
			break;
		case Stat.Dodge:
			statCheck = cDefense*cGuile;
			offSet *= 4;
			break;
		case Stat.Thwart:
			statCheck = cUtility*cGuile;
			offSet *= 5;
			break;
		case Stat.Blast:
			statCheck = cAttack*cMagic;
			offSet *= 6;
			break;
		case Stat.Ward:
			statCheck = cDefense*cMagic;
			offSet *= 7;
			break;
		case Stat.Weave:
			statCheck = cUtility*cMagic;
			offSet *= 8;
			break;
		}
		int displayWidth = 136;
		if (statCheck >= 50) {
			GUI.Button(new Rect(2, level, displayWidth, btnHeight - 2), reportSkillNames[0+offSet]);
			level += btnHeight;
		}
		if (statCheck >= 120) {
			GUI.Button(new Rect(2, level, displayWidth, btnHeight - 2), reportSkillNames[1+offSet]);
			level += btnHeight;
		}

		if (statCheck >= 280) {
			GUI.Button(new Rect(2, level, displayWidth, btnHeight - 2), reportSkillNames[2+offSet]);
			level += btnHeight;
		}

		if (statCheck >= 600) {
			GUI.Button(new Rect(2, level, displayWidth, btnHeight - 2), reportSkillNames[3+offSet]);
			level += btnHeight;
		}
		if (statCheck >= 1200) {
			GUI.Button(new Rect(2, level, displayWidth, btnHeight - 2), reportSkillNames[4+offSet]);
			level += btnHeight;
		}
		if (statCheck >= 2600) {
			GUI.Button(new Rect(2, level, displayWidth, btnHeight - 2), reportSkillNames[5+offSet]);
			level += btnHeight;
		}
	}

	/// <summary>
	/// Runs once from Start, and the order matters: directories and file lists first, then names,
	/// slots and catalogues, with actorBase made before the item catalogue and background. Any
	/// method that uses catalogueSet, the skin arrays or actorBase depends on this having run.
	/// </summary>
	void InitializeScene () {
		availablePCs = PopulateFilesList("/../Roster");
		availableNPCs = PopulateFilesList("/../NPCRoster");
		availableDialogues = PopulateFilesList("/../Dialogue");
		//load up skill names for stats
		for (int v = 0; v < baseSkillNames.Length; v++) {
			// Maps the 54 entries to skill values, skipping one value after each group of six: v =
			// 0 gives 2, v = 5 gives 7, v = 6 gives 9, and v = 53 gives 63.
			skill q = (skill)(v+2+(v/6));
			baseSkillNames[v] = q.ToString() + "\nLv ";
			reportSkillNames[v] = baseSkillNames[v];
		}
		//Load up the skill listing
		int nextCount = 34;
		monsterSkills = new string[nextCount];
		for (int i = 0; i < nextCount; i++) {
			monsterSkills[i] = ((skill)(65+i)).ToString();
		}
		nextCount = 16;
		heroSkills = new string[nextCount];
		for (int i = 0; i < nextCount; i++) {
			heroSkills[i] = ((skill)(100 + i)).ToString();
		}
		nextCount = heroSkills.Length + monsterSkills.Length;
		uniqueSkills = new string[nextCount]; 
		for (int i = 0; i < nextCount; i++) {
			if (i < monsterSkills.Length) {
				uniqueSkills[i] = monsterSkills[i];
			}
			else {
				uniqueSkills[i] = heroSkills[i-monsterSkills.Length];
			}
		}
		// Every slot starts empty and white, with its own copy of the swatch template so it can be
		// tinted separately.
		for (int i = 0; i < cOutfit.Length; i++) {
			cOutfit[i] = -1;
			cColor[i] = Color.white;
			cOutfitPieceNames[i] = "---";
			Color[] pixels = new Color[paletteSwatch.width*paletteSwatch.height];
			pixels = paletteSwatch.GetPixels();
			cColorSwatch[i] = new Texture2D(paletteSwatch.width,paletteSwatch.height);
			cColorSwatch[i].SetPixels(pixels);
			cColorSwatch[i].Apply();
		}
		// Entry i takes the outfit cell at column i % 48 and row i / 48 of outfitOverlay, over
		// silhouette cell i % 24. That makes 32 rows of 48, which is 64 pieces times 24 variants.
		// GetPixels counts y from the bottom, so the row is flipped by subtracting from the
		// height.
		wholeCatalogue = new Texture2D[1536];
		for (int i = 0; i < wholeCatalogue.Length;i++){
			int width = 40;
			int height = 64;
			int demiX = i % 48 * width;
			int demiY = i / 48 * height;
			Color[] baseSkin = new Color[width*height];
			baseSkin = bodyBlackout.GetPixels((i%24)*width, 0, width,height);
			Color[] outfit = new Color[width*height];
			outfit = outfitOverlay.GetPixels(demiX, outfitOverlay.height - demiY - height, width, height);
			for (int pixnum = 0; pixnum < baseSkin.Length; pixnum++) {
				// Any outfit pixel with nonzero alpha covers the silhouette; the rest shows the
				// body shape.
				if (outfit[pixnum].a != 0) {
					baseSkin[pixnum] = outfit[pixnum];
				}
			}
			wholeCatalogue[i] = new Texture2D(width,height);
			wholeCatalogue[i].SetPixels(baseSkin);
			wholeCatalogue[i].Apply();
		}
		catalogueSet = new Texture2D[64];
		UpdateCatalogueSet();

		List<Texture2D> tempSkins = new List<Texture2D>();
		// Scans 306 cells, six rows of 51, and keeps columns 24 to 50 of rows 0 to 3 plus all of
		// rows 4 and 5. That is 4 * 27 + 2 * 51 = 210 small skins.
		nextCount = 306;
		for (int i = 0; i < nextCount; i++) {
			int catWidth = 40;
			int catHeight = 64;
			int catX = i %  51 * catWidth;
			int catY = i / 51 * catHeight;
			if ((i / 51) >= 4 || catX >= 40*24) {
				Color[] skin = new Color[catWidth*catHeight];
				skin = base01.GetPixels(catX, base01.height-catY-catHeight, catWidth, catHeight);
				Texture2D boo = new Texture2D(catWidth,catHeight);
				boo.SetPixels(skin);
				boo.Apply();
				tempSkins.Add(boo);
			}
		}//END AVAILABLE SMALL BODIES
		smallSkins = new Texture2D[tempSkins.Count];
		for (int i = 0; i < smallSkins.Length; i++) {
			smallSkins[i] = tempSkins[i];
		}
		nextCount = 50;
		// 50 large skins of 80x64, 25 per row, starting 6 * 64 = 384 pixels down base01.
		largeSkins = new Texture2D[50];
		for (int i = 0; i < nextCount; i++) {
			int catWidth = 80;
			int catHeight = 64;
			int catX = i %  25 * catWidth;
			int catY = i / 25 * catHeight + (6*64);
			Color[] skin = new Color[catWidth*catHeight];
			skin = base01.GetPixels(catX, base01.height-catY-catHeight, catWidth, catHeight);
			largeSkins[i] = new Texture2D(catWidth,catHeight);
			largeSkins[i].SetPixels(skin);
			largeSkins[i].Apply();
		}
		// 136 small variations are 8 rows of 17; the 48 large ones are 6 rows of 8 below y = 512.
		nextCount = 136;
		smallVariations = new Texture2D[nextCount];
		for (int i = 0; i < nextCount; i++) {
			
			int dWidth = 120;
			int dHeight = 64;
			int dX = i % 17 * dWidth;
			int dY = i / 17 * dHeight;
			Color[] skin = new Color[dWidth*dHeight];
			skin = monsterOverlay.GetPixels(dX, monsterOverlay.height-dY-dHeight, dWidth, dHeight);
			smallVariations[i] = new Texture2D(dWidth,dHeight);
			smallVariations[i].SetPixels(skin);
			smallVariations[i].Apply();
		}
		nextCount = 48;
		largeVariations = new Texture2D[nextCount];
		for (int i = 0; i < nextCount; i++) {
			
			int dWidth = 240;
			int dHeight = 64;
			int dX = i % 8 * dWidth;
			int dY = i / 8 * dHeight + 512;
			Color[] skin = new Color[dWidth*dHeight];
			skin = monsterOverlay.GetPixels(dX, monsterOverlay.height-dY-dHeight, dWidth, dHeight);
			largeVariations[i] = new Texture2D(dWidth,dHeight);
			largeVariations[i].SetPixels(skin);
			largeVariations[i].Apply();
		}
		// The preview body sprite; outfit sprites are later parented to it.
		actorBase = sprite.MakeSprite("NewSprite", new Vector3(140,640,100), 0, 0, Color.white, 1.5f);
		CreateItemCatalogue();
		StartCoroutine(UpdateCheckerboard());
	}

	/// <summary>
	/// Loads NPCRoster/&lt;selected&gt;.npc into the editor. The name comes from the file name, the
	/// light swatch is repainted, and bound items are copied into a fresh eight-slot array. The
	/// dialogue pack is matched by name, the skin index is copied into both size slots, and then
	/// the outfit is cleared and item names are turned back into catalogue indices.
	/// </summary>
	void LoadNPC () {
		String path = Application.dataPath + "/../NPCRoster/" + availableNPCs[NPCFile] + ".npc";
		NPC future = (NPC)EasySerializer.DeserializeObjectFromFile(path);
		cName = availableNPCs[NPCFile];
		sCrime = future.sCrime;
		cPlea = future.cPlea;
		cGuilt = future.cGuilt;
		cBehaviour = future.cBehaviour;
		cReach = future.cReach;
		cCarry = future.cCarry;
		cIntelligence = future.cIntelligence;
		cAlignment = future.cAlignment;
		cMovement = future.cMovement;
		cLightRange = future.cLightRange;
		cLightColor = new Color(future.cLightColorR,future.cLightColorG,future.cLightColorB,1f);
		ChangePickerSwatch((Color32)cLightColor);
		cAttackPriority = future.cAttackPriority;
		cDefensePriority = future.cDefensePriority;
		cUtilityPriority = future.cUtilityPriority;
		cForcePriority = future.cForcePriority;
		cGuilePriority = future.cGuilePriority;
		cMagicPriority = future.cMagicPriority;
		cNameFlavor = 3;
		cNameFlavor = future.cNameFlavor;
		boundItems = new string[] {string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty};
		// A missing item array, or one with more than eight entries, throws inside the loop, and
		// all eight slots go back to empty.
		try {
			for (int i = 0; i < future.boundItems.Length; i++) {
				boundItems[i] = future.boundItems[i];
			}
		}
		catch {
			boundItems = new string[] {string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty};
		}
		// The pack is loaded only when a file of that name is listed; otherwise the current
		// dialogue text stays.
		for (int i = 0; i < availableDialogues.Length; i++) {
			if (availableDialogues[i] == future.sDialogue) {
				cDialogue = i;
				DialoguePackLoad();
				break;
			}
		}
		cGender = future.cGender;
		sRace = future.sRace;
		cIdle = future.cIdle;
		cSmallSkin = future.cSkin;
		cLargeSkin = future.cSkin;
		cSize = future.cSize;
		cSmallVariation = -1;
		cLargeVariation = -1;
		cSmallVariation = future.cVariationSmall;
		cLargeVariation = future.cVariationLarge;
		cUniqueSkills = new List<skill>();
		if (future.cSkillList != null) {
			foreach (int k in future.cSkillList) {
				cUniqueSkills.Add((skill)k);
			}
		}
		cOutfitLayer = -1;
		UpdateCatalogueSet();
		UpdateOutfitSwatches();
		// UpdateActorDeveloper empties every outfit slot and shows the stored skin.
		UpdateActorDeveloper();

		selectedItem = 0;
		// Turns the loaded item names back into catalogue indices and types.
		SortOutItems();
	}

	/// <summary>
	/// Reads the roster PNG record back into the player fields in the same byte order EncodeToBytes
	/// wrote them. Byte 16 is used as an index into the current sorted dialogue list. Piece bytes
	/// above 64, the 255 written for an empty slot among them, become -1.
	/// </summary>
	void LoadPC () {
		for (int i = 0; i < 40; i++) {
			cOutfitPieceNames[i] = string.Empty;
		}
		byte[] any = DecodePng(availablePCs[PCFile]);
		cName = availablePCs[PCFile];
		cCrime = any[0];
		cGuilt = any[1];
		cPlea = any[2];
		cBehaviour = any[3];
		cIntelligence = any[4];
		cAttackPriority = any[5];
		cDefensePriority = any[6];
		cUtilityPriority = any[7];
		cForcePriority = any[8];
		cMagicPriority = any[9];
		cGuilePriority = any[10];
		cGender = any[11];
		cRace = any[12];
		cSize = any[13];
		cIdle = any[14];
		cSkin = any[15];
		cDialogue = any[16];
		DialoguePackLoad();
		cBody = any[17];
		cCarry = any[18];
		cMovement = any[19];
		int cc = 19;
		for (int i = 0; i < 40; i++) {
			cc = 19 + i*4;

			if (any[cc+1] > 64) {
				cOutfit[i] = -1;
			}
			else {
				cOutfit[i] = any[cc+1];
			}

			// Every channel byte is copied into cColor, including zero channels.
			cColor[i].r = any[cc+2]/255f;
			cColor[i].g = any[cc+3]/255f;
			cColor[i].b = any[cc+4]/255f;
			// A slot with any nonzero channel gets its alpha set; an all-black colour keeps the
			// alpha the slot already had.
			if (cColor[i].r + cColor[i].g + cColor[i].b > 0f) {
				cColor[i].a = 255f;
			}
		}
		// No slot is selected after a load, so the catalogue grid does not write into one.
		cOutfitLayer = -1;
		UpdateCatalogueSet();
		UpdateOutfitSwatches();
		//get sprite
		UpdateActorSprites();
	}

	/// <summary>
	/// Plain division with no guard. In OnGUI the slider minimum of 1 and the stats starting at 1
	/// keep the denominators above zero.
	/// </summary>
	float PercentOf (float a, float b) {
		return a/b;
	}

	/// <summary>
	/// Takes a folder relative to Application.dataPath, such as "/../Roster", and creates it if it
	/// is missing. The names come back without directory or extension. The last four characters are
	/// dropped, so "Bob.png" becomes "Bob". Names are then sorted with the default string
	/// comparison, which sets the indices that PCFile, NPCFile and cDialogue point at.
	/// </summary>
	String[] PopulateFilesList (string path) {
		if (!Directory.Exists(Application.dataPath + path)) {
			Directory.CreateDirectory(Application.dataPath + path);
		}
		String[] files = Directory.GetFiles(Application.dataPath + path);
		for (int i = 0; i < files.Length; i++) {
			string[] temp = files[i].Split(new char[] {'/', '\\'});
			files[i] = temp[temp.Length-1];
			files[i] = files[i].Substring(0,files[i].Length-4);
		}
		List<string> temps = new List<string>();
		foreach(string s in files) {
			temps.Add(s);
		}
		temps.Sort();
		files = new string[temps.Count];
		for (int i = 0; i < temps.Count; i++) {
			files[i] = temps[i];
		}
		return files;
	}

	//With this code we are adding them a slot at a time
	void SortOutItems () {
		// For each of the eight slots, the first catalogue entry with the same name supplies the
		// index and type, and slot 0 also becomes the highlighted item. An empty name matches the
		// blank entry at index 0. A name with no match leaves the slot's old index and type.
		if (boundItems == null) {
			boundItems = new string[8];
		}
		selectedItemSlot = 0;
		for (int i = 0; i < 8; i++) {
			if (boundItems != null) {
				if (boundItems[i] != null) {
					string searchFor = boundItems[i];
					for (int len = 0; len < ItemCatalogue.Count; len ++) {
						if (ItemCatalogue[len].name == searchFor) {
							boundItemIndeces[i] = len;
							boundItemTypes[i] = ItemCatalogue[len].slot.ToString();
							if (i == 0) {//set the selected item 
								selectedItem = boundItemIndeces[i];
							}
							break;
						}
					}
				}
			}
		}
	}//end Sort out items

	/// <summary>
	/// Clears all outfit slots and their sprites, then shows the NPC's skin. Small skin n maps back
	/// to its base01 cell number by adding 24 for each 27 skins, with that count clamped to 1 to 4.
	/// So 0 becomes 24, 27 becomes 75, and 108 becomes 204, the first cell of row 4. Large skins
	/// index sprite collection 2 directly.
	/// </summary>
	void UpdateActorDeveloper () {
		for (int i = 0; i < cOutfit.Length; i++) {
			if (outfitSprite[i] != null) {
				Destroy(outfitSprite[i].gameObject);
			}
			cOutfit[i] = -1;
			cOutfitPieceNames[i] = "---";
			cColor[i] = Color.white;
		}
		cOutfitPiece = -1;
		int offest;
		switch (cSize) {
		default:
			offest = (cSmallSkin/27)+1;
			int host = cSmallSkin;
			offest = Mathf.Clamp(offest, 1, 4);
			host += (offest*24);
			actorBase.SetSprite(sprite.spriteCollections[0],host);
			actorBase.color = Color.white;
			break;
		case 1:
			host = cLargeSkin;
			actorBase.SetSprite(sprite.spriteCollections[2],host);
			actorBase.color = Color.white;
			break;
		}
	}

	/// <summary>
	/// Shows the player body and outfit. The body frame is variant + 51 * (cSkin / 4) in collection
	/// 0, tinted by cSkin % 4. cSkin 6 gives block 1 and the (160,128,128) tint. This also resets
	/// the NPC skins to -1 and clamps cIdle into the player range 1 to 8.
	/// </summary>
	void UpdateActorSprites () {
		int x = cBody + (cGender*6) + (cRace*12) + ((cSkin/4)*51);
		cIdle = Mathf.Clamp(cIdle,1,8);
		cSmallSkin = -1;
		cLargeSkin = -1;
		Color ancientBlack;
		switch (cSkin%4) {
		default:
			ancientBlack = Color.white;
			break;
		case 1:
			ancientBlack = new Color32(160,160,128,255);
			break;
		case 2:
			ancientBlack = new Color32(160,128,128,255);
			break;
		case 3:
			ancientBlack = new Color32(128,128,160,255);
			break;
		}
		actorBase.SetSprite(sprite.spriteCollections[0], x);
		actorBase.color = ancientBlack;
		for (int i = 0; i < cOutfit.Length; i++) {
			// Empty slots lose their sprite. Filled slots reuse it or create one a step deeper in
			// z per slot index, as a child of actorBase, so it inherits its scale and animation.
			if (cOutfit[i] < 0 && outfitSprite[i] != null) {
				Destroy(outfitSprite[i].gameObject);
			}
			if (cOutfit[i] >= 0) {
				int outfitContainer = cBody + (cGender*6) + (cRace*12) + (cOutfit[i]*24);
				if (outfitSprite[i] == null) {
					outfitSprite[i] = sprite.MakeSprite("Outfit " + i.ToString(), actorBase.transform.position + new Vector3(0,0,i-40), 1, outfitContainer, cColor[i], 1.5f);
					outfitSprite[i].transform.localScale = actorBase.transform.localScale;
					outfitSprite[i].transform.rotation = actorBase.transform.rotation;
					outfitSprite[i].transform.parent = actorBase.transform;
				}
				else {
					outfitSprite[i].SetSprite(sprite.spriteCollections[1], outfitContainer);
					outfitSprite[i].color = cColor[i];
				}
			}
		}
	}

	/// <summary>
	/// Variant x runs 0 to 23, and piece i's icon is wholeCatalogue[i * 24 + x]. A human female
	/// with body 3 has x = 9, so piece 5 is entry 129.
	/// </summary>
	void UpdateCatalogueSet () {
		int x = cBody + (cGender*6) + (cRace*12);
		for (int i = 0; i < catalogueSet.Length; i++) {
			catalogueSet[i] = wholeCatalogue[i*24+x];
		}
	}

	/// <summary>
	/// Normalises slot colours, clear for empty slots and white for filled slots that were clear,
	/// and names filled slots from stamps. Each swatch is the template multiplied by the slot
	/// colour, alpha included, so empty slots get a transparent swatch.
	/// </summary>
	void UpdateOutfitSwatches () {
		Color[] swatches = new Color[paletteSwatch.width*paletteSwatch.height];
		Color[] thisswatch = new Color[paletteSwatch.width*paletteSwatch.height];
		swatches = paletteSwatch.GetPixels();
		for (int i = 0; i < cOutfit.Length; i++) {
			if (cOutfit[i] == -1) {
				cColor[i] = Color.clear;
			}
			else if (cColor[i] == Color.clear) {
				cColor[i] = Color.white;
			}
			if (cOutfit[i] >= 0) {
				cOutfitPieceNames[i] = stamps[cOutfit[i]+1];
			}
			for (int y = 0; y < paletteSwatch.height; y++) {
				for (int x = 0; x < paletteSwatch.width; x++) {
					int ourTruePosition = x + y*paletteSwatch.width;
					thisswatch[ourTruePosition] = swatches[ourTruePosition] * cColor[i];
				}
			}
			cColorSwatch[i].SetPixels(thisswatch);
			cColorSwatch[i].Apply();
		}

	}

	/// <summary>
	/// Every 0.05 seconds, moves, tilts and scales actorBase around the position it had at start,
	/// according to cIdle. Three timers grow at 8, 12 and 16 units per second, and each feeds a
	/// sine and a shifted sine. The y scale is negative in every case, and the result is doubled at
	/// the end, so a Still actor has scale (2, -2, 2).
	/// </summary>
	IEnumerator AnimateSprites () {

		float[] timers = new float[3];
		Vector3 loc = actorBase.transform.position;
		while (true) {
			timers[0] = (timers[0] + Time.deltaTime*8f) % 360;
			var slowSin = Mathf.Sin(timers[0]);
			var slowSinOff = Mathf.Sin((timers[0]+90)%360);
			timers[1] = (timers[1] + Time.deltaTime*12f) % 360;
			var midSin = Mathf.Sin(timers[1]);
			var midSinOff = Mathf.Sin((timers[1]+90)%360);
			timers[2] = (timers[2] + Time.deltaTime*16f) % 360;
			var fastSin = Mathf.Sin(timers[2]);
			var fastSinOff = Mathf.Sin((timers[2]+90)%360);
			switch (cIdle) {
			default: ///// Still
				actorBase.transform.position = loc + new Vector3(0.5f,0.5f,0);
				actorBase.transform.rotation = Quaternion.identity;
				actorBase.transform.localScale = new Vector3(1f,-1,1);				
				break;
			case 1: ///// Breathe "In Place" 
				actorBase.transform.rotation = Quaternion.identity * Quaternion.Euler(0,0,midSin*.5f);
				actorBase.transform.position = loc + new Vector3(midSinOff*1.5f,0,0);
				actorBase.transform.localScale = new Vector3(1.02f-Mathf.Abs(midSinOff)*0.02f,(1.02f+Mathf.Abs(midSinOff)*0.02f)*-1,1);
				break;
			case 2: ///// Gasp 
				actorBase.transform.position = loc;
				actorBase.transform.rotation = Quaternion.identity;
				actorBase.transform.localScale = new Vector3(1.03f+slowSinOff*0.03f,(1.03f-slowSin*0.03f)*-1,1);				
				break;
			case 3: ///// Tremble
				actorBase.transform.position = loc + new Vector3(fastSin*2,Mathf.Abs(fastSin)*2,0);
				actorBase.transform.rotation = Quaternion.identity;
				actorBase.transform.localScale = new Vector3(1.02f+Mathf.Abs(fastSin)*0.02f,(1.02f-Mathf.Abs(fastSin)*0.02f)*-1,1);
				break;
			case 4: ///// Lean Left
				actorBase.transform.position = loc;
				actorBase.transform.rotation = Quaternion.identity * Quaternion.Euler(0,0,fastSin*-1);
				actorBase.transform.localScale = new Vector3(1.02f-Mathf.Abs(fastSinOff)*0.02f,(1.03f+Mathf.Abs(fastSinOff)*0.03f)*-1,1);
				break;
			case 5: ////Shake
				// Jitter happens only when |rnd| exceeds 19, about 5% of draws; otherwise the
				// actor stays at rest.
				float rnd = UnityEngine.Random.Range(-20f,20f);
				if (Mathf.Abs(rnd) <= 19) {
					rnd = 0;
				}
				actorBase.transform.position = loc + new Vector3(rnd/10*fastSin, rnd/10*slowSin, 0);
				actorBase.transform.rotation = Quaternion.identity;
				actorBase.transform.localScale = new Vector3(1,-1,1);				
				break;
			case 6: ////Sway
				actorBase.transform.position = loc;
				actorBase.transform.rotation = Quaternion.identity;
				actorBase.transform.localScale = new Vector3(1.02f-Mathf.Abs(fastSin)*0.02f,(1.03f+Mathf.Abs(fastSin)*0.03f)*-1,1);
				break;
			case 7: ////Sag
				actorBase.transform.position = loc + new Vector3(slowSinOff*2,0,0);
				actorBase.transform.rotation = Quaternion.identity * Quaternion.Euler(0,0,slowSin);
				actorBase.transform.localScale = new Vector3(1.02f-fastSinOff*0.02f,(1.02f+fastSinOff*0.02f)*-1,1);
				break;
			case 8: ////Lean Right
				actorBase.transform.rotation = Quaternion.identity * Quaternion.Euler(0,0,slowSinOff);
				actorBase.transform.localScale = new Vector3(1.02f+slowSinOff*0.02f,(1.02f-slowSin*0.02f)*-1,1);
				break;
			case 9: ////Spasm
				actorBase.color = new Color(actorBase.color.r,actorBase.color.g,actorBase.color.b,1-midSin*0.2f);
				actorBase.transform.position = loc + new Vector3(fastSinOff*2,slowSin*-8-4,0);
				actorBase.transform.rotation = Quaternion.identity;
				actorBase.transform.localScale = new Vector3(1.05f+fastSin*0.1f,(0.98f-slowSin*0.06f)*-1,1);
				break;
			}
			actorBase.transform.localScale *= 2f;
			yield return new WaitForSeconds(.05f);
		}
	}

	/// <summary>
	/// Builds a screen-sized quad behind everything with the checkerboard material. The U
	/// coordinates are stretched by the aspect ratio so the tiles stay square, and the vertex
	/// colours fade toward the far corner. The loop then scrolls the UVs diagonally about 60 times
	/// a second, reassigning the array so the mesh picks up the change.
	/// </summary>
	IEnumerator UpdateCheckerboard () {
		bgCheckerboardMat.color = Color.white;
		
		Vector3[] meshVerts = new Vector3[4];
		meshVerts[0] = new Vector3(0,0,100);
		meshVerts[1] = new Vector3(Screen.width,0,100);
		meshVerts[2] = new Vector3(0,Screen.height,100);
		meshVerts[3] = new Vector3(Screen.width,Screen.height,100);
		
		int[] meshTris = new int[6];
		meshTris[0] = 0;
		meshTris[1] = 1;
		meshTris[2] = 2;
		meshTris[3] = 1;
		meshTris[4] = 3;
		meshTris[5] = 2;
		
		Vector3[] meshNorms = new Vector3[4];
		meshNorms[0] = Vector3.up;
		meshNorms[1] = Vector3.up;
		meshNorms[2] = Vector3.up;
		meshNorms[3] = Vector3.up;
		
		Vector2[] meshUVs = new Vector2[4];
		float ratio = (float)Screen.width/(float)Screen.height;
		meshUVs[0] = new Vector2(0,0);
		meshUVs[1] = new Vector2(ratio,0);
		meshUVs[2] = new Vector2(0,1);
		meshUVs[3] = new Vector2(ratio,1);
		
		Color32[] meshVCols = new Color32[4];
		meshVCols[0] = Color.white;
		meshVCols[1] = Color.gray;
		meshVCols[2] = Color.gray;
		meshVCols[3] = new Color32(40,40,40,40);
		
		Mesh mesh = new Mesh();
		mesh.vertices = meshVerts;
		mesh.triangles = meshTris;
		mesh.normals = meshNorms;
		mesh.uv = meshUVs;
		mesh.colors32 = meshVCols;
		GameObject go = new GameObject("BackgroundCheckerboard");
		MeshFilter backgroundMF = go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		go.renderer.material = bgCheckerboardMat;
		backgroundMF.mesh = mesh;
		go.transform.position = new Vector3(0,0,200);
		go.transform.localScale = new Vector3(1,1,-1);
		
		while (true) {
			
			for (int i = 0; i < meshUVs.Length; i++) {
				meshUVs[i] = new Vector2(meshUVs[i].x + 0.001f, meshUVs[i].y + 0.0005f);
			}
			backgroundMF.mesh.uv = meshUVs;
			yield return new WaitForSeconds(1f/60f);
		}//endwhile
	}
}
