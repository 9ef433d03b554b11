/*
 * Runs the level-up screen: it fades in a scrolling background, builds a panel of stat labels, a 3
 * by 3 grid of combined-stat cells with skill pips, and invisible click targets, then lets the
 * player spend points on the first hero in Paging.HOHero. Start loads the slot coordinates and
 * sprite atlases, copies the queued hero into the CC fields and launches SetupScene, which
 * hit-tests the mouse every step until nextStep is set. Each click on a cell runs StatCascade,
 * which raises one row stat and one column stat, and UpdateLevelUpPanel redraws every label, gauge
 * and derived value from the CC fields. Proceeding writes the stats back to the matching hero,
 * drops the queue head and flips in the next hero; when the queue is empty the scene fades to
 * black and loads the next level. Helpers also pack a character into 180 bytes hidden in a roster
 * PNG and read them back, check names and animate text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;

public class LevelUp : MonoBehaviour {

	/// <summary>
	/// Frame time at sixty frames per second, in seconds, used as the wait between coroutine steps.
	/// </summary>
	const float oneFrame = 0.016666668f;
	
	public Camera cam;
	/// <summary>
	/// Static handles to shared singletons, assigned in Start.
	/// </summary>
	public static Sprite sprite;
	public static PixelGUI PGUI;
	public static GAudio gaudio;
	
	public Texture2D clothingSwatch, swatchGrid, pip;
	public Texture2D backdrop, base01, outfitOverlay;
	
	Texture2D[] skintones, orctones, skinhues, outfitPips;
	
	tk2dSprite cursor;
	/// <summary>
	/// Half the screen size, computed when the component is created; subtracting it from the camera
	/// position offsets screen pixel coordinates for the cursor and the panel slides.
	/// </summary>
	Vector3 screenhalf = new Vector3(Screen.width/2, Screen.height/2, 0);
	
	int musicIndex = 16;
	
	public Material bgMat, olMat, boMat;
	public Shader customCharShader;
	
	/// <summary>
	/// Setting this makes ScrollText stop typing and show its full text at once; ScrollText clears
	/// it on entry and on exit.
	/// </summary>
	bool breakout = false;
	
	tk2dSprite spotLight;
	/// <summary>
	/// Gates every input handler and the X flip; it is cleared while the panel slides or a
	/// StatCascade runs, so clicks cannot overlap an animation.
	/// </summary>
	bool ready = false;
	
	/// <summary>
	/// Appearance fields read and written by EncodeToBytes and DisseminateData; CCBody spans three
	/// groups of six values, and CCSkin with CCHue share one byte as skin*4+hue.
	/// </summary>
	int CCAnim = 1;
	int CCBody = 0;
	int CCSkin = 0;
	int CCHue = 0;
	string[] existingCharacterList;
	TextMesh[] CharacterListLabels;
	
	/// <summary>
	/// Parallel lists of outfit piece ids and their colours; EncodeToBytes reads colour i for piece
	/// i, so outfitColors needs at least as many entries as outfitPieces.
	/// </summary>
	List<int> outfitPieces = new List<int>();
	List<Color> outfitColors = new List<Color>();
	
	/// <summary>
	/// Set by naming or by FlipPanel running out of heroes; SetupScene's hit-test loop ends on it
	/// and the scene fades out.
	/// </summary>
	bool nextStep = false;
	/// <summary>
	/// While true, OnGUI keeps an off-screen text field focused so keystrokes edit CCName.
	/// </summary>
	bool inputName = false;
	bool badname = false;
	string CCName = "Defendant";
	
	TextMesh[] crimeList;
	string CCCrime = string.Empty;
	/// <summary>
	/// Plea and guilt flags taken from the hero; they pick the trait text and the header suffix in
	/// UpdateLevelUpPanel and the starting alignment sprite in SetupScene.
	/// </summary>
	bool CCPlea = false;
	bool CCGuilt = false;
	
	//selection
	GameObject[] LevelUpGameObject;
	/// <summary>
	/// Panel-relative positions read from LUCO.bbd by LoadLUCO. LevelUpGameObject follows a fixed
	/// slot layout built in SetupScene: 0 header, 1 alignment, 2 trait, 8 to 10 HP, move and carry,
	/// 13 unspent, 14 refund, 15 to 20 base stats, then a block of ten per grid cell from 21
	/// (label, next-skill text, gauge mask, six pips, feedback), 120 to 128 click targets and 130
	/// the readout.
	/// </summary>
	Vector3[] LevelUpCoordinates;
	public GameObject panelHighlight, panelFlashH, panelFlashV, smallSpark;
	Vector3 highlightDefaultPosition;
	/// <summary>
	/// Particle system moved over the hovered grid cell by UpdatePanelHitTest; emission is switched
	/// off whenever the mouse is not over a cell.
	/// </summary>
	ParticleSystem highlight;
	
	/// <summary>
	/// Current allocation; each base stat starts at 1, and a grid cell's value is the product of
	/// its row stat and its column stat.
	/// </summary>
	int CCForce = 1;
	int CCGuile = 1;
	int CCMagic = 1;
	int CCAttack = 1;
	int CCDefense = 1;
	int CCUtility = 1;
	/// <summary>
	/// Unspent points; each click on a grid cell spends one, and Continue is accepted only when
	/// this reaches 0.
	/// </summary>
	int CCPoints = 10;
	/// <summary>
	/// Snapshot of the stats and points as loaded; Refund restores from it, so it must be taken
	/// before any point is spent.
	/// </summary>
	int BUForce, BUGuile, BUMagic, BUAttack, BUDefense, BUUtility, BUPoints;
	int CCDialogue = 0;
	
	/// <summary>
	/// Level taken from the hero's preXP; UpdateLevelUpPanel adds it to HP once for each qualifying
	/// bonus.
	/// </summary>
	float CCLevel = 1;
	/// <summary>
	/// Recomputed in UpdateLevelUpPanel from fixed bases of 6 and 2 plus tier bonuses, and packed
	/// into bytes 19 and 18 by EncodeToBytes.
	/// </summary>
	int CCMove = 6;
	int CCCarry = 2;
	/// <summary>
	/// Offset added to 120 to choose the alignment sprite.
	/// </summary>
	int CCAlignment = 0;
	
	/// <summary>
	/// The mini portrait switches to the mod atlas when the hero's name matches a loaded mod file.
	/// </summary>
	tk2dSprite mini, tile, xpGaugeBack, xpGaugeFront;
	/// <summary>
	/// Root object the whole panel hangs from; FlipPanel and the intro slide move only this
	/// transform.
	/// </summary>
	GameObject CCPanel;
	/// <summary>
	/// The hero being levelled: the head of Paging.HOHero, or a built-in default when the queue is
	/// empty.
	/// </summary>
	holdoverHero ho;
	/// <summary>
	/// True only while the panel rests in place; UpdateLevelUpPanel spawns unlock sparks only then,
	/// so redraws during slides stay silent.
	/// </summary>
	bool inPosition;
	/// <summary>
	/// Half-pixel offset added to the positions of spawned effects.
	/// </summary>
	Vector3 halfpixel = new Vector3(0.5f, 0.5f, 0f);
	
	// Use this for initialization
	void Start () {
		// Order matters: the coordinates must be loaded before SetupScene fills the slots, and
		// UpdateCurrentHero must set ho and the CC fields before SetupScene's first
		// UpdateLevelUpPanel call.
		sprite = Sprite.instance;
		PGUI = PixelGUI.instance;
		gaudio = GAudio.Instance;
		
		Screen.showCursor = false;
		cursor = sprite.MakeAnimatedSprite("cursor", cam.transform.position - screenhalf + Input.mousePosition, "ArrowCursorL", 1f);
		
		LoadLUCO();
		InitializeSpriteCollections();
		
		UpdateCurrentHero();
		
		StartCoroutine(SetupScene());
	}
	
	// Update is called once per frame
	void Update () {
		
		// P saves a screenshot into a Screenshots folder beside the data folder, creating it
		// first; the file name joins the first party name with the running play time.
		if (Input.GetKeyDown(KeyCode.P)) {
			if (!Directory.Exists(Application.dataPath+"/../Screenshots")) {
				Directory.CreateDirectory(Application.dataPath+"/../Screenshots");
			}
			Application.CaptureScreenshot(Application.dataPath+"/../Screenshots/"+Paging.page.party[0]+"_"+Paging.page.time+".png");
		}
		
		Screen.showCursor = false;
		// Mouse y is measured from the bottom of the screen, so it is flipped against
		// Screen.height before being placed relative to the camera.
		Vector3 p = cam.transform.position - screenhalf + new Vector3(Input.mousePosition.x, Screen.height-Input.mousePosition.y, 0.5f);
		cursor.transform.position = p;
		
		// X flips the panel without the Continue step; the queue head is not removed, so FlipPanel
		// reloads the same hero and any unsaved allocation is discarded.
		if (Input.GetKeyDown(KeyCode.X) && ready) {
			StartCoroutine(FlipPanel());
		}
		
		// Play time keeps running while this screen is open.
		Paging.page.time += Time.deltaTime;
	}
	
	/// <summary>
	/// Handles a click on one of the nine invisible grid targets by spending one point on that
	/// cell.
	/// </summary>
	public void ButtonHandler_ClickStat(tk2dUIItem u) {
		if (ready) {
			// The targets occupy slots 120 to 128, so subtracting 120 gives the cell index 0 to 8
			// that StatCascade expects.
			int ind = System.Array.IndexOf(LevelUpGameObject, u.gameObject)-120;
			
			// The point is taken here, before the cascade starts; StatCascade then clears ready,
			// so further clicks wait until it finishes.
			if (CCPoints > 0) {
				CCPoints -= 1;
				StartCoroutine(StatCascade(ind));
			}
		}
	}
	
	/// <summary>
	/// Accepted only once every point is spent; copies the six stats onto each entry in
	/// Paging.page.heroes whose name matches, then drops the head of the holdover queue.
	/// </summary>
	public void ButtonHandler_ProceedAptitude(tk2dUIItem u) {
		if (ready && CCPoints == 0) {
			for (int i = 0; i < Paging.page.heroes.Count; i++) {
				if (Paging.page.heroes[i].name == ho.name) {
					Paging.page.heroes[i].attack = CCAttack;
					Paging.page.heroes[i].defense = CCDefense;
					Paging.page.heroes[i].utility = CCUtility;
					Paging.page.heroes[i].force = CCForce;
					Paging.page.heroes[i].guile = CCGuile;
					Paging.page.heroes[i].magic = CCMagic;
				}
			}
			// The head is removed before FlipPanel runs so that FlipPanel's count check sees only
			// heroes still waiting; with none left it ends the scene.
			Paging.HOHero.RemoveAt(0);
			
			StartCoroutine(FlipPanel());
			
			gaudio.PlaySFX(4, 1.0f, 1.0f);
		}
	}
	
	/// <summary>
	/// Only acts after at least one point has been spent; restores every stat and the point count
	/// from the snapshot and redraws.
	/// </summary>
	public void ButtonHandler_RefundPoints(tk2dUIItem u) {
		if (ready && CCPoints < BUPoints) {
			CCPoints = BUPoints;
			CCAttack = BUAttack;
			CCDefense = BUDefense;
			CCUtility = BUUtility;
			CCForce = BUForce;
			CCGuile = BUGuile;
			CCMagic = BUMagic;
			
			UpdateLevelUpPanel();
			
			gaudio.PlaySFX(6, 1.0f, 1.0f);
		}
	}
	
	/// <summary>
	/// Same check as FinishedNaming, driven by a button click and guarded by ready.
	/// </summary>
	public void ButtonHandler_FinishedNaming(tk2dUIItem u) {
		if (ready) {
			badname = CheckForBadName(CCName);
			if (!badname) {
				nextStep = true;
				gaudio.PlaySFX(4, 1.0f, 1.0f);
			}
		}
	}
	
	/// <summary>
	/// The text field sits at -200,-200, off screen, and focus is forced back onto it on every GUI
	/// event so typing always edits CCName; Return commits through FinishedNaming.
	/// </summary>
	void OnGUI() {
		if (inputName) {
			
			Event e = Event.current;			
			if (e.keyCode == KeyCode.Return) { FinishedNaming(); }
			
			GUI.SetNextControlName ("INPTXT");
			CCName = GUI.TextField(new Rect(-200, -200, 400, 30), CCName);
			if (GUI.GetNameOfFocusedControl () != "INPTXT") { GUI.FocusControl ("INPTXT"); }
		}
	}
	
	/// <summary>
	/// Chooses the article by the first letter only, so "Orc" gives "an Orc" and "Bandit" gives "a
	/// Bandit"; the noun needs at least one character for Substring.
	/// </summary>
	string an(string noun) {
		string ret = noun.Substring(0, 1).ToLower();
		switch (ret) {
		case "a":
		case "e":
		case "i":
		case "o":
		case "u":
			return "an "+noun;
		default:
			return "a "+noun;
		}
	}
	
	/// <summary>
	/// A name is rejected when it matches a file in NPCRoster with its extension dropped, the
	/// reserved name PCRandom, or the first hero of any save slot 0 to 7; comparisons are exact and
	/// case-sensitive.
	/// </summary>
	bool CheckForBadName(string name) {
		string[] subnames = new string[0];
		string[] subname = new string[0];
		List<string> names = new List<string>();
		
		string foldername = "NPCRoster";
		
		// A missing roster folder is created and contributes no names.
		if (!Directory.Exists(Application.dataPath+"/../"+foldername)) { Directory.CreateDirectory(Application.dataPath+"/../"+foldername); }
		else { subnames = System.IO.Directory.GetFiles(Application.dataPath+"/../"+foldername); }
		
		foreach (string subn in subnames) {
			// Splitting on both slash kinds takes the last path part whichever separator the
			// platform returns.
			subname = subn.Split('/', '\\');
			// This strips a four-character extension from the file name.
			names.Add(subname[subname.Length-1].Substring(0, subname[subname.Length-1].Length-4));
		}
		
		foreach (string n in names) {
			if (n == name) { return true; }
		}
		
		switch (name) {
		case "PCRandom":
			return true;
		default:
			for (int i = 0; i < 8; i++) {
				try {
					// Save slots that are missing or fail to deserialise are skipped by the empty
					// catch, so they never block a name.
					Progress p = (Progress)EasySerializer.DeserializeObjectFromFile(Application.dataPath+"/../Save/"+"save"+i);
					if (name == p.heroes[0].name) { return true; }
				} catch {
					
				}
			}
			return false;
		}
	}
	
	/// <summary>
	/// Reads the 180 character bytes back out of a roster PNG; they sit in 60 pixels at the left
	/// and right edges of the lowest 30 rows, three colour channels per pixel, and alpha is not
	/// read.
	/// </summary>
	byte[] DecodePng (string file) {
		Texture2D Source = new Texture2D (4, 4);
		string filePath = file;       
		FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
		byte[] readBinary = new byte[fileStream.Length];
		fileStream.Read(readBinary, 0, (int)fileStream.Length);
		Source.LoadImage(readBinary);
		fileStream.Close();
		
		byte[] charData = new byte[180];
		for (int i  = 0; i < charData.Length/3; i++) {
			// Even i reads column 0 and odd i column 63, both on row i/2; for example i = 5 reads
			// pixel (63, 2) into bytes 15 to 17.
			Color32 loc = (Color32)Source.GetPixel(63*(i%2), i/2);
			charData[i*3] = loc.r;
			charData[1+i*3] = loc.g;
			charData[2+i*3] = loc.b;
		}
		
		return charData;
	}
	
	/// <summary>
	/// Rebuilds the appearance fields and outfit lists from bytes laid out as in EncodeToBytes;
	/// stats, guilt and plea are not read here.
	/// </summary>
	void DisseminateData(byte[] data) {
		outfitPieces = new List<int>();
		outfitColors = new List<Color>();
		
		// Byte 15 holds skin*4+hue, so 11 gives skin 2 and hue 3.
		CCSkin = data[15] / 4;
		CCHue = data[15] % 4;
		// Reverses the body split: byte 17 is the position within a group of six and bytes 11 and
		// 12 flag the second and third groups, so 2 with byte 11 set gives 8.
		CCBody = data[17] + (data[11]*6) + (data[12]*12);
		CCAnim = data[14];
		
		int baseInd = 19;
		for (int i = 0; i < 40; i++) {
			// Slot i occupies bytes 20+4i to 23+4i: piece id, then red, green and blue.
			baseInd = 19+i*4;
			
			// Piece ids above 64 are skipped, which drops the 128 written for empty slots.
			if (data[baseInd+1] <= 64) { outfitPieces.Add(data[baseInd+1]); }
			
			Color newCol = Color.clear;
			if (data[baseInd+2] > 0) { newCol.r = ((float)data[baseInd+2])/255.0f; }
			if (data[baseInd+3] > 0) { newCol.g = ((float)data[baseInd+3])/255.0f; }
			if (data[baseInd+4] > 0) { newCol.b = ((float)data[baseInd+4])/255.0f; }
			
			// Only colours with some non-zero channel are kept, so an all-black slot adds no
			// colour.
			if (newCol.r+newCol.g+newCol.b > 0) {
				newCol.a = 255.0f;
				outfitColors.Add(newCol);
			}
		}
	}
	
	/// <summary>
	/// Writes the current slot coordinates and the slot array length to Core/LUCO.bbd in the form
	/// LoadLUCO reads.
	/// </summary>
	void DumpLUCO() {
		levelUpInfo luco = new levelUpInfo();
		luco.LUCO = new Vec3[LevelUpCoordinates.Length];
		
		for (int i = 0; i < LevelUpCoordinates.Length; i++) {
			luco.LUCO[i] = new Vec3();
			luco.LUCO[i].x = LevelUpCoordinates[i].x;
			luco.LUCO[i].y = LevelUpCoordinates[i].y;
			luco.LUCO[i].z = LevelUpCoordinates[i].z;
		}
		
		luco.LUGOLength = LevelUpGameObject.Length;
		
		EasySerializer.SerializeObjectToFile(luco, Application.dataPath+"/../Core/"+"LUCO.bbd");
		
		Debug.Log("Luco has been successfully dumped");
	}
	
	/// <summary>
	/// Hides the packed bytes in the hero's roster PNG: loads Roster/&lt;hero name&gt;.png,
	/// overwrites the 60 edge pixels DecodePng reads with the bytes as colour and alpha 0, and
	/// writes the PNG back.
	/// </summary>
	Texture2D EncodeToTexture(byte[] charData) {
		Texture2D Storage = new Texture2D (64, 64);
		
		// Side effect: CCName becomes the hero's name, which UpdateLevelUpPanel later compares
		// with the first party name.
		CCName = ho.name;
		
		// The roster file must already exist, since it is opened for reading before anything is
		// written.
		FileStream fileStream = new FileStream(Application.dataPath+"/../Roster/"+CCName+".png", FileMode.Open, FileAccess.Read);
		byte[] readBinary = new byte[fileStream.Length];
		fileStream.Read(readBinary, 0, (int)fileStream.Length);
		Storage.LoadImage(readBinary);
		fileStream.Close();
		
		for (int i  = 0; i < charData.Length/3; i++) {
			byte byt = 0;
			Color32 loc = new Color32(charData[i*3], charData[1+i*3], charData[2+i*3], byt);
			Storage.SetPixel(63*(i%2), i/2, loc);
		}
		
		byte[] charBytes = Storage.EncodeToPNG();
		
		try {
			System.IO.File.WriteAllBytes(Application.dataPath+"/../Roster/"+CCName+".png", charBytes);
			Debug.Log (CCName+"successfully written");
		} catch {
			// If the first write throws, a Roster folder is created relative to the working
			// directory and the write is tried once more; a second failure is not caught.
			Directory.CreateDirectory("Roster");
			System.IO.File.WriteAllBytes(Application.dataPath+"/../Roster/"+CCName+".png", charBytes);
		}
		
		return Storage;
	}
	
	/// <summary>
	/// Packs the hero into 180 bytes: 1 guilt, 2 plea, 5 to 10 the six stats, 11 to 13 body group
	/// flags, 14 animation, 15 skin and hue, 16 dialogue, 17 body within group, 18 carry, 19 move,
	/// and 20 to 179 forty outfit slots of four bytes; byte 0 stays 0.
	/// </summary>
	byte[] EncodeToBytes() {
		byte[] charData = new byte[180];
		
		charData[1] = Convert.ToByte(CCGuilt);
		charData[2] = Convert.ToByte(CCPlea);
		charData[3] = 0;
		charData[4] = 0;
		// Stats are 1-based and stored 0-based, so a stat of 1 becomes 0; the byte cast keeps only
		// the low eight bits, so stats above 256 wrap.
		charData[5] = (byte)(CCAttack-1);
		charData[6] = (byte)(CCDefense-1);
		charData[7] = (byte)(CCUtility-1);
		charData[8] = (byte)(CCForce-1);
		charData[9] = (byte)(CCMagic-1);
		charData[10] = (byte)(CCGuile-1);
		
		// CCBody 0 to 5 sets neither flag, 6 to 11 sets byte 11, and 12 or more sets byte 12.
		if (CCBody >= 6 && CCBody < 12) { charData[11] = 1; }
		else { charData[11] = 0; }
		if (CCBody >= 12) { charData[12] = 1; }
		else { charData[12] = 0; }
		charData[13] = 0;
		
		charData[14] = (byte)CCAnim;
		// DisseminateData recovers both values only while hue stays below 4, and skin*4+hue must
		// stay under 256.
		charData[15] = (byte)(CCSkin*4 + CCHue); //skin tone the fuck up
		charData[16] = (byte)CCDialogue;
		
		int bod = 0;
		// Position within the group: CCBody 8 gives 2; from 12 upward the remainder is taken by
		// 12, so 14 gives 2.
		if (CCBody < 12) { bod = CCBody % 6; } else { bod = CCBody % 12; }
		charData[17] = (byte)bod; //body type
		charData[18] = (byte)CCCarry;
		charData[19] = (byte)CCMove; //move style
		
		int baseInd = 19;
		for (int i = 0; i < 40; i++) {
			baseInd = 19+i*4;
			
			// Unused slots get piece 128 and black, which DisseminateData skips; colour channels
			// are scaled from 0..1 to 0..255 and truncated.
			if (i < outfitPieces.Count) {
				charData[baseInd+1] = (byte)outfitPieces[i];
				charData[baseInd+2] = (byte)(outfitColors[i].r*255);
				charData[baseInd+3] = (byte)(outfitColors[i].g*255);
				charData[baseInd+4] = (byte)(outfitColors[i].b*255);
			} else {
				charData[baseInd+1] = 128;
				charData[baseInd+2] = 0;
				charData[baseInd+3] = 0;
				charData[baseInd+4] = 0;
			}
		}
		
		return charData;
	}
	
	/// <summary>
	/// Commits the typed name only if CheckForBadName accepts it; nextStep then ends the scene's
	/// hit-test loop.
	/// </summary>
	void FinishedNaming() {
		badname = CheckForBadName(CCName);
		if (!badname) {
			nextStep = true;
			gaudio.PlaySFX(4, 1.0f, 1.0f);
		}
	}
	
	/// <summary>
	/// Builds three sprite collections, from the AA-CustomSprites atlas, from AA-CustomMonsters,
	/// and from mod PNGs in PCCustom packed into a new atlas, each with point filtering and the
	/// custom character shader.
	/// </summary>
	void InitializeSpriteCollections() {
		//project characters are 40(w)x64(h), so 25 fit horizontally and 16 verticalyl
		//monster characters are 80x64, so 12 fit horizontally and 16 verticyally
		
		//manufactory 1, project characters (25x16, 400 total)
		string[] customVisuals = new string[400];
		Rect[] customCoordinates = new Rect[400];
		Vector2[] customColliders = new Vector2[400];
		
		for (int i = 0; i < 400; i++) {
			customVisuals[i] = "CustomSprite";
			// Cells run left to right and are counted from the top of a 1024-pixel-high atlas;
			// cell 26 is column 1, row 1, giving x 40 and y 1024-64-64 = 896.
			customCoordinates[i] = new Rect((i%25)*40, 1024 - ((i/25)*64) - 64, 40, 64);
			customColliders[i] = new Vector2(20, 52);
		}
		
		sprite.spriteCollections[10] = tk2dSpriteCollectionData.CreateFromTexture(GFile.LoadPNGToTexture("AA-CustomSprites"), tk2dSpriteCollectionSize.PixelsPerMeter(0.5f), customVisuals, customCoordinates, customColliders);
		sprite.spriteCollections[10].textures[0].filterMode = FilterMode.Point;
		sprite.spriteCollections[10].material.shader = customCharShader;
		
		//manufactory 2, monster characters (12x16, 192 total)
		customVisuals = new string[200];
		customCoordinates = new Rect[200];
		customColliders = new Vector2[200];
		
		for (int i = 0; i < 200; i++) {
			customVisuals[i] = "CustomSprite";
			// 80-pixel cells, twelve to a row; cell 13 sits at x 80, y 896.
			customCoordinates[i] = new Rect((i%12)*80, 1024 - ((i/12)*64) - 64, 80, 64);
			customColliders[i] = new Vector2(40, 52);
		}
		
		sprite.spriteCollections[11] = tk2dSpriteCollectionData.CreateFromTexture(GFile.LoadPNGToTexture("AA-CustomMonsters"), tk2dSpriteCollectionSize.PixelsPerMeter(0.5f), customVisuals, customCoordinates, customColliders);
		sprite.spriteCollections[11].textures[0].filterMode = FilterMode.Point;
		sprite.spriteCollections[11].material.shader = customCharShader;
		
		//manufactory 3, mod sprite collection (12wx16h, up to 400)
		Paging.modlist = new List<string>();
		// The mod list and collection are reset on every run; the collection stays a fresh empty
		// instance when PCCustom has no files.
		Paging.modsprites = new tk2dSpriteCollectionData();
		
		string srcfol = Application.dataPath+"/../PCCustom";
		string[] tfiles = Directory.GetFiles(srcfol);
		List<string> modnames = new List<string>();
				
		if (tfiles.Length > 0) {
			// The mod atlas is filled with transparent pixels first so unused cells show nothing.
			Texture2D modTile = new Texture2D(1024, 1024);
			for (int i = 0; i < 1024; i++) {
				for (int j = 0; j < 1024; j++) {
					modTile.SetPixel(j, i, Color.clear);
				}
			}
			
			foreach (string s in tfiles) {
				// Only files whose last three characters are png, in any case, are read, and only
				// images of exactly 80 by 64 pixels are used; others are ignored.
				if (s.Substring(s.Length-3, 3).ToLower() == "png") {
					Texture2D workTex = new Texture2D(4, 4);
					FileStream fileStream = new FileStream(s, FileMode.Open, FileAccess.Read);
					byte[] readBinary = new byte[fileStream.Length];
					fileStream.Read(readBinary, 0, (int)fileStream.Length);
					workTex.LoadImage(readBinary);
					fileStream.Close();
					
					if (workTex.width == 80 && workTex.height == 64) {
						// The mod name is the file name up to its first dot.
						string temp = Path.GetFileName(s).Split('.')[0];
						
						Debug.Log("Found a mod file for "+temp);
						
						for (int h = 0; h < 64; h++) {
							for (int w = 0; w < 80; w++) {
								// The n-th accepted mod is copied into cell n, twelve to a row, by
								// the count of mods accepted so far; n = 13 lands at x 80, y 64 in
								// texture coordinates.
								modTile.SetPixel(((Paging.modlist.Count%12)*80)+w, ((Paging.modlist.Count/12)*64)+h, workTex.GetPixel(w, h));
							}
						}
						
						// A mod's position in Paging.modlist is its sprite index in
						// Paging.modsprites, which UpdateLevelUpPanel relies on to match a hero
						// name to its sprite.
						Paging.modlist.Add(temp);
					}
				}
			}
			
			// Apply uploads the pixel edits before the atlas is encoded and handed to tk2d.
			modTile.Apply();
			
			byte[] tempBytes = modTile.EncodeToPNG();
			File.WriteAllBytes(Application.dataPath+"/../CustomSprites/AA-ModSprites.png", tempBytes);
			
			//make new tk2d
			customVisuals = new string[200];
			customCoordinates = new Rect[200];
			customColliders = new Vector2[200];
			
			for (int i = 0; i < customVisuals.Length; i++) {
				customVisuals[i] = "CustomSprite";
				customCoordinates[i] = new Rect((i%12)*80, 1024 - ((i/12)*64) - 64, 80, 64);
				customColliders[i] = new Vector2(40, 52);
			}
			
			Paging.modsprites = tk2dSpriteCollectionData.CreateFromTexture(modTile, tk2dSpriteCollectionSize.PixelsPerMeter(0.5f), customVisuals, customCoordinates, customColliders);
			Paging.modsprites.textures[0].filterMode = FilterMode.Point;
			Paging.modsprites.material.shader = customCharShader;
		}
	}
	
	/// <summary>
	/// Makes a sprite from collection 7 under the given parent and turns it into a tk2d button; all
	/// three states use one sprite name, so pressing shows no sprite change, and the returned UI
	/// item is for click wiring.
	/// </summary>
	tk2dUIItem MakeButton(Vector3 coords, string spriteName, int ind, GameObject parent) {
		//the little arrows to the sides of the panel to change page or hero
		int col = 7;
		tk2dSprite button = sprite.MakeSprite("button", coords, col, ind, Color.white, 0.5f);
		button.transform.parent = parent.transform;
		
		tk2dButton b = button.gameObject.AddComponent<tk2dButton>();
		b.buttonDownSprite = spriteName;
		b.buttonUpSprite = spriteName;
		b.buttonPressedSprite = spriteName;
		b.targetScale = 1.0f;
		return button.gameObject.AddComponent<tk2dUIItem>();
	}
	
	/// <summary>
	/// Makes a grey label that works as a button; the caller subscribes to the returned item's
	/// click event.
	/// </summary>
	tk2dUIItem MakeTextButton(Vector3 coords, string label, float scale, GameObject parent) {
		
		TextMesh button = PGUI.MakeLabel(label, coords, label, (int)scale, 80, false, TextAnchor.UpperLeft);
		button.color = Color.gray;
		button.transform.parent = parent.transform;
		
		tk2dButton b = button.gameObject.AddComponent<tk2dButton>();
		b.targetScale = 1.0f;
		return button.gameObject.AddComponent<tk2dUIItem>();
	}
	
	/// <summary>
	/// Reads LUCO.bbd; the stored length must cover every slot SetupScene fills, up to 130, and the
	/// coordinates at least the first 21 entries, or setup goes out of range.
	/// </summary>
	void LoadLUCO() {
		levelUpInfo luco = (levelUpInfo)EasySerializer.DeserializeObjectFromFile(Application.dataPath+"/../Core/"+"LUCO.bbd");
		LevelUpGameObject = new GameObject[luco.LUGOLength];
		
		LevelUpCoordinates = new Vector3[luco.LUCO.Length];
		for (int i = 0; i < luco.LUCO.Length; i++) {
			LevelUpCoordinates[i] = new Vector3(luco.LUCO[i].x, luco.LUCO[i].y, luco.LUCO[i].z);
		}
	}
	
	/// <summary>
	/// Returns a uniformly random element; integer Range excludes its upper bound, so every index
	/// is reachable and an empty array throws.
	/// </summary>
	string Pick(string[] array) {
		return array[UnityEngine.Random.Range(0, array.Length)];
	}
	
	/// <summary>
	/// Loads the queue head into the CC fields and takes the refund snapshot; with an empty queue a
	/// fixed default hero is used, whose preXP 1 and postXP 5 give 4 points.
	/// </summary>
	void UpdateCurrentHero() {
		if (Paging.HOHero.Count == 0) {
			ho = new holdoverHero();
			ho.name = "Bob";
			ho.crime = "Buttmuncher";
			ho.portraitCollection = 0;
			ho.portraitIndex = 5;
			ho.preXP = 1;
			ho.postXP = 5;
			ho.attack = 11;
			ho.defense = 1;
			ho.utility = 1;
			ho.force = 11;
			ho.guile = 1;
			ho.magic = 1;
		} else {
			ho = Paging.HOHero[0];
			ho.skills = Paging.HOHero[0].skills;
		}
		
		CCLevel = (int)ho.preXP;
		// Points are postXP minus preXP, each truncated to an integer; a gain of 0 is treated as
		// 10 points.
		CCPoints = (int)ho.postXP-(int)ho.preXP;
		
		if (CCPoints == 0) { CCPoints = 10; }
		
		CCCrime = ho.crime;
		CCAttack = ho.attack;
		CCDefense = ho.defense;
		CCUtility = ho.utility;
		CCForce = ho.force;
		CCGuile = ho.guile;
		CCMagic = ho.magic;
		
		CCGuilt = ho.guilt;
		CCPlea = ho.plea;
		
		CCAlignment = ho.alignment;
		
		BUAttack = ho.attack;
		BUDefense = ho.defense;
		BUUtility = ho.utility;
		BUForce = ho.force;
		BUGuile = ho.guile;
		BUMagic = ho.magic;
		
		BUPoints = CCPoints;
	}
	
	/// <summary>
	/// Redraws the whole panel from the CC fields and ho and recomputes CCMove and CCCarry; it runs
	/// after setup and after every flip, cascade and refund.
	/// </summary>
	void UpdateLevelUpPanel() {
		// The header is rebuilt from scratch, so the crime suffix appended further down does not
		// pile up across calls.
		LevelUpGameObject[0].GetComponent<TextMesh>().text = ho.name+" Level "+((int)ho.postXP)+" ";
		
		int alignment = 120+CCAlignment;
		
		LevelUpGameObject[1].GetComponent<tk2dSprite>().SetSprite(alignment);
		
		LevelUpGameObject[13].GetComponent<TextMesh>().text = "Unspent : "+(CCPoints);
		// Unspent text is white and Continue grey while points remain, the reverse when none
		// remain; Refund turns white only once something has been spent.
		if (CCPoints > 0) {
			LevelUpGameObject[13].GetComponent<TextMesh>().color = Color.white;
			GameObject.Find("Proceed").GetComponent<TextMesh>().color = Color.gray;
		} else {
			LevelUpGameObject[13].GetComponent<TextMesh>().color = Color.gray;
			GameObject.Find("Proceed").GetComponent<TextMesh>().color = Color.white;
		}
		
		if (CCPoints < BUPoints) {
			LevelUpGameObject[14].GetComponent<TextMesh>().color = Color.white;
		} else {
			LevelUpGameObject[14].GetComponent<TextMesh>().color = Color.gray;
		}
		
		// Thresholds on a cell's product value; each cell's gauge and pips advance through these
		// seven steps.
		int[] tierReq = {0, 50, 120, 280, 600, 1200, 2600};
		
		bool beep = false;
		for (int col = 0; col < 9; col++) {
			// Each grid cell owns the ten slots from 21+10*col; slot 23+10*col is the gauge mask
			// scaled here.
			int LUCOind = 23+col*10;
			int tier = 0;
			int req = 0;
			
			switch (col) {
			case 0: //force attack
				req = CCForce * CCAttack;
				break;
			case 1: //force defense
				req = CCForce * CCDefense;
				break;
			case 2://force utility
				req = CCForce * CCUtility;
				break;
			case 3://guile attack
				req = CCGuile * CCAttack;
				break;
			case 4: //guile defense
				req = CCGuile * CCDefense;
				break;
			case 5: //guile utility
				req = CCGuile * CCUtility;
				break;
			case 6: //magic attack
				req = CCMagic * CCAttack;
				break;
			case 7: //magic defense
				req = CCMagic * CCDefense;
				break;
			case 8: //magic utility
				req = CCMagic * CCUtility;
				break;
			}
			
			// Tier is the first threshold the value is still below: 55 is below 120 but not 50, so
			// tier 2; values of 2600 or more match none and leave tier at 0.
			for (int T = 0; T < tierReq.Length; T++) {
				if (req < tierReq[T]) {
					tier = T;
					break;
				}
			}
						
			// Above the last threshold the cell reads Mastered and the mask is greyed at full
			// width.
			if (req > tierReq[6]) {
				//maxed
				LevelUpGameObject[LUCOind].GetComponent<tk2dSprite>().color = new Color(0.3f, 0.3f, 0.3f);
				LevelUpGameObject[23+col*10].GetComponent<tk2dSprite>().transform.localScale = new Vector3(0.5f, 0.5f, 1);
				LevelUpGameObject[22+col*10].GetComponent<TextMesh>().text = "Mastered";
			} else {
				if (tier > 0) {
					// The mask shrinks as the value moves through its tier: for 55,
					// (55-50)/(120-50) is about 0.07, so the mask scale is about 0.46 of a full
					// 0.5.
					float tierSpan = tierReq[tier] - tierReq[tier-1];
					float entryPoSpan = req - tierReq[tier-1];
					
					float fillPercent = entryPoSpan/tierSpan;
					
					LevelUpGameObject[23+col*10].GetComponent<tk2dSprite>().transform.localScale = new Vector3((1-fillPercent)*0.5f, 0.5f, 1);
					LevelUpGameObject[23+col*10].GetComponent<tk2dSprite>().color = Color.black;
					
					LevelUpGameObject[22+col*10].GetComponent<TextMesh>().text = "Next Skill";
				} else {
					LevelUpGameObject[23+col*10].GetComponent<tk2dSprite>().transform.localScale = new Vector3(0.5f, 0.5f, 1);
					LevelUpGameObject[23+col*10].GetComponent<tk2dSprite>().color = Color.black;
					
					LevelUpGameObject[22+col*10].GetComponent<TextMesh>().text = "Next Skill";
				}
			}
			
			for (int i = 0; i < 6; i++) {
				int LUCOind2 = 24+(col*10)+i;
				tk2dSprite tempSprite = LevelUpGameObject[LUCOind2].GetComponent<tk2dSprite>();
				
				int currentSprite = tempSprite.spriteId;
				
				// Pips below tier-1 are unlocked, so tier 2 unlocks only the first pip and tier 1
				// none; at or above the last threshold every pip is unlocked.
				if ((tier > 0 && (i < tier-1)) || req >= tierReq[6]) {
					//skill is unlocked
					tempSprite.SetSprite(109);
					tempSprite.color = Color.white;
				} else {
					//the current tier
					tempSprite.SetSprite(97);
					tempSprite.color = Color.gray;
				}
				
				// Comparing the sprite id before and after finds pips that just unlocked; each
				// gets a spark and they share one sound, only while the panel is at rest.
				if (tempSprite.spriteId == 109 && currentSprite == 97 && inPosition) {
					GameObject.Instantiate(smallSpark, tempSprite.transform.position + new Vector3(0, 0, -1), Quaternion.identity);
					beep = true;
				}
			}
		}
		
		if (beep) {
			gaudio.PlaySFX(13, 0.6f, 1.0f, 0f, 0f, 1);
		}
		
		// A guilty hero's trait word is chosen by crime name and written to slot 2, and a crime
		// not listed leaves slot 2 as it was; an innocent hero gets Innocent.
		string work = CCCrime;
		
		if (CCGuilt) {
			switch (work) {
			case "Murderer":
			case "Assaulter":
			case "Rioter":
				LevelUpGameObject[2].GetComponent<TextMesh>().text = "Violent";
				break;
			case "Thief":
			case "Bandit":
			case "Racketeer":
			case "Profiteer":
			case "Extortionist": 
				LevelUpGameObject[2].GetComponent<TextMesh>().text = "Frugal";
				break;
			case "Heretic":
			case "Apostate":
			case "Blasphemer":
			case "Desecrator":
				LevelUpGameObject[2].GetComponent<TextMesh>().text = "Godless";
				break;
			case "Miscegenator":
			case "Indecent":
			case "Buggerer":
				LevelUpGameObject[2].GetComponent<TextMesh>().text = "Impassioned";
				break;
			case "Conspirator":
			case "Traitor":
			case "Deserter":
			case "Vandal":
				LevelUpGameObject[2].GetComponent<TextMesh>().text = "Detached";
				break;
			case "Fraudster":
			case "Blackmailer":
			case "Forger":
			case "Quack":
				LevelUpGameObject[2].GetComponent<TextMesh>().text = "Opportunist";
				break;
			case "Rapist":
			case "Kidnapper":
			case "Slaver":
			case "Abductor":
				LevelUpGameObject[2].GetComponent<TextMesh>().text = "Heartless";
				break;
			case "Arsonist":
			case "Maledicus":
			case "Necromancer":
			case "Cannibal":
				LevelUpGameObject[2].GetComponent<TextMesh>().text = "Touched";
				break;
			}
		} else {
			LevelUpGameObject[2].GetComponent<TextMesh>().text = "Innocent";
		}
		
		// The trait text only decides the header suffix: a guilty hero shows the crime, an
		// innocent one shows it as alleged only when CCName equals the first party name, and the
		// slot is blanked straight after.
		if (LevelUpGameObject[2].GetComponent<TextMesh>().text == "Innocent") {
			if (CCName == Paging.page.party[0]) {
				LevelUpGameObject[0].GetComponent<TextMesh>().text += "Alleged "+work;
			}
		} else {
			LevelUpGameObject[0].GetComponent<TextMesh>().text += work;
		}
		
		LevelUpGameObject[2].GetComponent<TextMesh>().text = string.Empty;
		
		//update top statbars
		LevelUpGameObject[15].GetComponent<TextMesh>().text = "Force\n"+CCForce;
		LevelUpGameObject[16].GetComponent<TextMesh>().text = "Guile\n"+CCGuile;
		LevelUpGameObject[17].GetComponent<TextMesh>().text = "Magic\n"+CCMagic;
		LevelUpGameObject[18].GetComponent<TextMesh>().text = "Attack\n"+CCAttack;
		LevelUpGameObject[19].GetComponent<TextMesh>().text = "Defense\n"+CCDefense;
		LevelUpGameObject[20].GetComponent<TextMesh>().text = "Utility\n"+CCUtility;
		
		// Each combined value is the product of its row and column stats, so Force 5 and Attack 11
		// show Fight 55.
		LevelUpGameObject[21].GetComponent<TextMesh>().text = "Fight\n"+(CCForce * CCAttack);
		LevelUpGameObject[31].GetComponent<TextMesh>().text = "Guard\n"+(CCForce * CCDefense);
		LevelUpGameObject[41].GetComponent<TextMesh>().text = "Labour\n"+(CCForce * CCUtility);
		LevelUpGameObject[51].GetComponent<TextMesh>().text = "Hunt\n"+(CCGuile * CCAttack);
		LevelUpGameObject[61].GetComponent<TextMesh>().text = "Dodge\n"+(CCGuile * CCDefense);
		LevelUpGameObject[71].GetComponent<TextMesh>().text = "Thwart\n"+(CCGuile * CCUtility);
		LevelUpGameObject[81].GetComponent<TextMesh>().text = "Blast\n"+(CCMagic * CCAttack);
		LevelUpGameObject[91].GetComponent<TextMesh>().text = "Ward\n"+(CCMagic * CCDefense);
		LevelUpGameObject[101].GetComponent<TextMesh>().text = "Weave\n"+(CCMagic * CCUtility);
		
		//update bottom alpha bars
		
		int workHP = (CCAttack) + (CCDefense*2) + (CCUtility) + (CCForce*2) + (CCGuile) + CCMagic;
		// HP weights Defense and Force twice, giving 8 with every stat at 1; level is added for
		// Guard reaching 120, Labour reaching 1200 and the Enduring skill, HeroicPower then adds
		// half rounded down, and the first hero gets 15 more.
		if (CCDefense*CCForce >= tierReq[2]) { workHP += (int)CCLevel; }
		if (CCUtility*CCForce >= tierReq[5]) { workHP += (int)CCLevel; }
		if (ho.skills.Contains((int)skill.Enduring)) { workHP += (int)CCLevel; }
		if (ho.skills.Contains((int)skill.HeroicPower)) { workHP += (int)(workHP*0.5f); }
		if (ho.name == Paging.page.heroes[0].name) { workHP += 15; }
		
		LevelUpGameObject[8].GetComponent<TextMesh>().text = "HP : "+workHP;
		
		// Move is 6, plus 1 once Hunt reaches 280.
		CCMove = 6;
		if (CCGuile * CCAttack >= tierReq[3]) { CCMove += 1; }
		
		LevelUpGameObject[9].GetComponent<TextMesh>().text = "Move : "+CCMove;
		
		// Carry starts at 2 and gains 1 each for Labour at 280, Thwart at 120 and Weave at 600;
		// PackMule sets it to 5 outright.
		CCCarry = 2;
		if (CCForce * CCUtility >= tierReq[3]) { CCCarry += 1; }
		if (CCGuile * CCUtility >= tierReq[2]) { CCCarry += 1; }
		if (CCMagic * CCUtility >= tierReq[4]) { CCCarry += 1; }
		if (ho.skills.Contains((int)skill.PackMule)) { CCCarry = 5; }
		
		LevelUpGameObject[10].GetComponent<TextMesh>().text = "Carry : "+CCCarry;
		
		// The portrait comes from the hero's own collection unless a mod file has the same name,
		// in which case the mod sprite at the matching index replaces it.
		mini.SetSprite(sprite.spriteCollections[ho.portraitCollection], ho.portraitIndex);
		
		if (Paging.modlist != null) {
			for (int i = 0; i < Paging.modlist.Count; i++) {
				if (ho.name == Paging.modlist[i]) {
					mini.SetSprite(Paging.modsprites, i);
				}
			}
		}
	}
	
	/// <summary>
	/// Casts a ray through the mouse and fills the readout in slot 130 with help for what it hits,
	/// checking grid cell, skill pip, trait and alignment in that order, else a default message.
	/// </summary>
	void UpdatePanelHitTest() {
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit = new RaycastHit();
		
		// Grid targets are named hit_0 to hit_8; the highlight moves to the hovered target with a
		// fixed offset.
		if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.name.Substring(0, 3) == "hit") {
			highlight.enableEmission = true;
			
			int ind = System.Array.IndexOf(LevelUpGameObject, hit.collider.gameObject)-120;
			highlight.transform.position = LevelUpGameObject[120+ind].transform.position + new Vector3(18, -90, 0);
			
			// The default branch also serves hit_0, the Fight cell.
			switch(hit.collider.gameObject.name) {
			default:
				LevelUpGameObject[130].GetComponent<TextMesh>().text = "FIGHT improves your melee damage, and helps you cripple and kill your enemies faster.\nImproving FIGHT grants 3hp.";
				break;
			case "hit_1":
				LevelUpGameObject[130].GetComponent<TextMesh>().text = "GUARD reduces incoming damage, and makes enemy attacks less effective.\nImproving GUARD grants 4hp.";
				break;
			case "hit_2":
				LevelUpGameObject[130].GetComponent<TextMesh>().text = "LABOUR is used to perform strength or endurance-based tasks.\nRequires skill \"HARDWORKING\" to attempt. Improving LABOUR grants 3hp.";
				break;
			case "hit_3":
				LevelUpGameObject[130].GetComponent<TextMesh>().text = "HUNT improves the frequency and power of critical hits with both weapons and magic,\nas well as improving your combat initiative. Improving HUNT grants 2hp.";
				break;
			case "hit_4":
				LevelUpGameObject[130].GetComponent<TextMesh>().text = "DODGE is used to entirely avoid damage from both weapons and magic, and improves combat initiative. \nImproving DODGE grants 3hp.";
				break;
			case "hit_5":
				LevelUpGameObject[130].GetComponent<TextMesh>().text = "THWART is used to perform tasks requiring dexterity and improvisation, and improves combat initiative. \nRequires skill \"CRAFTY\" to attempt. Improving THWART grants 2hp.";
				break;
			case "hit_6":
				LevelUpGameObject[130].GetComponent<TextMesh>().text = "BLAST spells attack from a range and apply status effects to both enemies and allies.\nImproving BLAST grants 2hp.";
				break;
			case "hit_7":
				LevelUpGameObject[130].GetComponent<TextMesh>().text = "WARD is used to resist and counter offensive magic, and WARD spells heal and invigorate allies.\nImproving WARD grants 3hp.";
				break;
			case "hit_8":
				LevelUpGameObject[130].GetComponent<TextMesh>().text = "WEAVE is used to perform magical or academic tasks. \nRequires skill \"RITUALIST\" to attempt. Improving WEAVE grants 2hp.";
				break;
			}
		} else if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.name.Substring(0, 3) == "Ski") {
			highlight.enableEmission = false;
			// Pips are named "Skill n", so the text after the six-character prefix is n, 0 to 53;
			// n is taken as a skillname value and its name looked up case-insensitively in skill.
			int ind = int.Parse(hit.collider.gameObject.name.Substring(6, hit.collider.gameObject.name.Length-6));
			
			string workname = ((skillname)ind).ToString();
			skill lookup = (skill)System.Enum.Parse(typeof(skill), workname, true);
			
			LevelUpGameObject[130].GetComponent<TextMesh>().text = MapExplore.LookupSkillDescription(lookup);
		} else if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.name == "PersonalSkill") {
			highlight.enableEmission = false;
			
			// This reads the trait label, which UpdateLevelUpPanel always blanks, so an empty
			// text is skipped rather than handed to Enum.Parse.
			string workname = LevelUpGameObject[2].GetComponent<TextMesh>().text.Split('\n')[0];
			if (workname != string.Empty) {
				skill lookup = (skill)System.Enum.Parse(typeof(skill), workname, true);
				
				LevelUpGameObject[130].GetComponent<TextMesh>().text = MapExplore.LookupSkillDescription(lookup);
			}
		} else if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.name == "Alignment") {
			highlight.enableEmission = false;
			
			string work = string.Empty;
			// Alignment help is chosen by the sprite shown: 121 and 122 have their own texts and
			// any other id reads as Lawful.
			switch(LevelUpGameObject[1].GetComponent<tk2dSprite>().spriteId) {
			default: work = "Lawful\nYou understand the value of rules, and actively follow and respect them.\nYou are not comfortable in close company with lawless criminals."; break;
			case 121: work = "Neutral\nYou understand that rules are subject to interpretation, and not necessarily iron-clad.\nYou can get along with just about anybody, with a little effort."; break;
			case 122: work = "Chaotic\nYou understand the meaninglessness of rules, and act on your own conscience.\nYou are not comfortable in close company with law-abiding sheep."; break;
			}
			
			LevelUpGameObject[130].GetComponent<TextMesh>().text = work;
		} else {
			// Also reached when the ray hits nothing.
			highlight.enableEmission = false;
			LevelUpGameObject[130].GetComponent<TextMesh>().text = "Your level has increased!\nSpend available skill points before moving on.";
		}
	}
	
	/// <summary>
	/// Slides the panel 1280 units left, loads the next queued hero while it is off screen, then
	/// slides it in from the right back to where it started; ready and inPosition stay false
	/// throughout, blocking input and sparks.
	/// </summary>
	IEnumerator FlipPanel() {
		ready = false;
		inPosition = false;
		int mid = (int)CCPanel.transform.position.x;
		int left = (int)CCPanel.transform.position.x-1280;
		int right = (int)CCPanel.transform.position.x+1280;
		float phase = 0f;
		// Phase grows by twice the frame time, so each slide takes about half a second; the
		// assignment after the loop removes any overshoot.
		while (phase < 1) {
			CCPanel.transform.position = new Vector3(Mathf.SmoothStep(mid, left, phase), CCPanel.transform.position.y, CCPanel.transform.position.z);
			phase += 2f*Time.deltaTime;
			yield return new WaitForSeconds(oneFrame);
		}
		CCPanel.transform.position = new Vector3(left, CCPanel.transform.position.y, CCPanel.transform.position.z);
		yield return new WaitForSeconds(oneFrame);
		
		// With heroes left the panel is refreshed before it returns; otherwise nextStep ends
		// SetupScene's loop and ready stays false.
		if (Paging.HOHero.Count > 0) {
			UpdateCurrentHero();
			UpdateLevelUpPanel();
			
			phase = 0f;
			while (phase < 1) {
				CCPanel.transform.position = new Vector3(Mathf.SmoothStep(right, mid, phase), CCPanel.transform.position.y, CCPanel.transform.position.z);
				phase += 2f*Time.deltaTime;
				yield return new WaitForSeconds(oneFrame);
			}
			CCPanel.transform.position = new Vector3(mid, CCPanel.transform.position.y, CCPanel.transform.position.z);
			yield return new WaitForSeconds(oneFrame);
			ready = true;
			inPosition = true;
		} else {
			nextStep = true;
		}
	}
	
	/// <summary>
	/// Drives the scene: builds the scrolling background and a black overlay, fades the overlay
	/// out, builds and slides in the panel, runs the hit-test loop until nextStep, then fades to
	/// black and loads the next level.
	/// </summary>
	IEnumerator SetupScene() {
		#region blankbackground/title art
		// Both full-screen quads share this layout: corners at the screen edges, two triangles and
		// vertically flipped UVs; the background sits at depth 100 and the overlay at depth 1, in
		// front of it.
		Vector3[] meshVerts = new Vector3[4];
		meshVerts[0] = new Vector3(0, -1, 100);
		meshVerts[1] = new Vector3(Screen.width, -1, 100);
		meshVerts[2] = new Vector3(0, Screen.height, 100);
		meshVerts[3] = new Vector3(Screen.width, Screen.height, 100);
		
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
		meshUVs[0] = new Vector2(0,1);
		meshUVs[1] = new Vector2(1,1);
		meshUVs[2] = new Vector2(0,0);
		meshUVs[3] = new Vector2(1,0);
		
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
		MeshRenderer backgroundMR = go.AddComponent<MeshRenderer>();
		go.renderer.material = bgMat;
		
		backgroundMF.mesh = mesh;
		StartCoroutine(UpdatePhaser(backgroundMF));
		
		meshVerts = new Vector3[4];
		meshVerts[0] = new Vector3(0, -1, 1);
		meshVerts[1] = new Vector3(Screen.width, -1, 1);
		meshVerts[2] = new Vector3(0, Screen.height, 1);
		meshVerts[3] = new Vector3(Screen.width, Screen.height, 1);
		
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
		meshUVs[0] = new Vector2(0,1);
		meshUVs[1] = new Vector2(1,1);
		meshUVs[2] = new Vector2(0,0);
		meshUVs[3] = new Vector2(1,0);
		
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
		MeshRenderer blackoutMR = go.AddComponent<MeshRenderer>();
		go.renderer.material = boMat;
		
		blackoutMF.mesh = mesh;
		// The overlay starts opaque black so the scene opens dark.
		boMat.color = Color.black;
		#endregion
		
		float fadeSpeed = 0.025f;
		Color workCol = Color.black;
		yield return new WaitForSeconds(1f);
		
		// After a one-second hold, alpha drops by 0.025 per step, about 40 steps from black to
		// clear, and the assignment after the loop sets it fully clear.
		while (boMat.color != Color.clear) {
			workCol = boMat.color;
			workCol = new Color(0, 0, 0, workCol.a-fadeSpeed);
			boMat.color = workCol;
			yield return new WaitForSeconds(oneFrame);
		}
		
		boMat.color = Color.clear;
		#region level up
		CCPanel = new GameObject();
		TextMesh tm = new TextMesh();
		CCPanel.transform.position += new Vector3(0, 0, 40);
		// Continue commits the allocation through ButtonHandler_ProceedAptitude.
		tm = PGUI.MakeLabel("Proceed", CCPanel.transform.position + new Vector3(500, 10, 0), "Continue", 2, 150, false, TextAnchor.UpperLeft);
		tm.gameObject.AddComponent<tk2dButton>().targetScale = 1f;
		tm.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += this.ButtonHandler_ProceedAptitude;
		tm.transform.parent = CCPanel.transform;
		
		// Every slot is placed relative to this pane's position using the coordinates loaded from
		// LUCO.bbd.
		tk2dSprite backpane = sprite.MakeSprite("LevelUpPane", CCPanel.transform.position + new Vector3(-430, 50, 0), 7, 296, Color.white, 1f);
		backpane.transform.parent = CCPanel.transform;
		
		Vector3 bpp = backpane.transform.position;
		
		int index = 0;
		
		LevelUpGameObject[index] = PGUI.MakeLabel("Level", bpp+LevelUpCoordinates[index], "Name Level 1 "+CCCrime, 2, 100, false, TextAnchor.UpperLeft).gameObject;
		
		// Starting alignment sprite: 121 with a plea, 122 when guilty without a plea, else 120;
		// UpdateLevelUpPanel replaces it with 120+CCAlignment.
		int alignment = 120;
		if (CCPlea) { alignment = 121; }
		if (!CCPlea && CCGuilt) { alignment = 122; }
		
		index = 1;
		
		LevelUpGameObject[index] = sprite.MakeSprite("Alignment", bpp+LevelUpCoordinates[index], 7, alignment, Color.white, 2).gameObject;
		LevelUpGameObject[index].AddComponent<tk2dButton>().targetScale = 1.0f;
		
		Vector3 adjust = new Vector3(44, -32, 0);
		
		index = 2;
		
		// Placed at slot 1's coordinate plus a fixed offset rather than at its own entry.
		LevelUpGameObject[index] = PGUI.MakeLabel("PersonalSkill", bpp+LevelUpCoordinates[1]+adjust, "Personal Skill", 2, 100, false, TextAnchor.UpperLeft).gameObject;
		LevelUpGameObject[index].AddComponent<tk2dButton>().targetScale = 1.0f;
		
		index = 8;
		
		LevelUpGameObject[index] = PGUI.MakeLabel("HPMax", bpp+LevelUpCoordinates[index], "HP : 999", 2, 100, false, TextAnchor.UpperLeft).gameObject;
		
		index = 9;
		
		LevelUpGameObject[index] = PGUI.MakeLabel("Move", bpp+LevelUpCoordinates[index], "Move : 6", 2, 100, false, TextAnchor.UpperLeft).gameObject;
		
		index = 10;
		
		LevelUpGameObject[index] = PGUI.MakeLabel("Carry", bpp+LevelUpCoordinates[index], "Carry : 2", 2, 100, false, TextAnchor.UpperLeft).gameObject;
		
		index = 13;
		
		LevelUpGameObject[index] = PGUI.MakeLabel("Unspent", bpp+LevelUpCoordinates[index], "Unspent : 10", 2, 100, false, TextAnchor.UpperLeft).gameObject;
		
		index = 14;
		
		LevelUpGameObject[index] = PGUI.MakeLabel("Refund", bpp+LevelUpCoordinates[index], "Refund", 2, 100, false, TextAnchor.UpperLeft).gameObject;
		LevelUpGameObject[14].AddComponent<tk2dButton>().targetScale = 1.0f;
		LevelUpGameObject[14].AddComponent<tk2dUIItem>().OnClickUIItem += this.ButtonHandler_RefundPoints;
		
		index = 15;
		
		LevelUpGameObject[index] = PGUI.MakeLabel("Force", bpp+LevelUpCoordinates[index], "Force\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
		LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right; //wtf
		
		index = 16;
		LevelUpGameObject[index] = PGUI.MakeLabel("Guile", bpp+LevelUpCoordinates[index], "Guile\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
		LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right; //wtf
		index = 17;
		
		LevelUpGameObject[index] = PGUI.MakeLabel("Magic", bpp+LevelUpCoordinates[index], "Magic\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
		LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
		index = 18;
		
		LevelUpGameObject[index] = PGUI.MakeLabel("Attack", bpp+LevelUpCoordinates[index], "Attack\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
		LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
		index = 19;
		
		LevelUpGameObject[index] = PGUI.MakeLabel("Defense", bpp+LevelUpCoordinates[index], "Defense\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
		LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
		index = 20;
		LevelUpGameObject[index] = PGUI.MakeLabel("Utility", bpp+LevelUpCoordinates[index], "Utility\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
		LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
		
		// Grid origin takes x from coordinate 18 and y from coordinate 15, the Attack and Force
		// label positions.
		Vector3 position = new Vector3(LevelUpCoordinates[18].x, LevelUpCoordinates[15].y, -1);
		Vector3 offset;
		
		//go through 9 iterations to make the rows, each with the exact same offset
		for (int offer = 0; offer < 9; offer++) {
			// Cell k sits at column k%3 and row k/3, 238 units apart across and 174 down; cell 4
			// is offset by 238, 174.
			offset = new Vector3((offer%3)*238, (offer/3)*174, 0);
			
			//"fight", "Guard", etc label
			adjust = new Vector3(0, 0, 0);
			
			index = 21+offer*10;
			LevelUpGameObject[index] = PGUI.MakeLabel("Fight", bpp+position+adjust+offset, "Fight\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
			LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right; //wtf
			
			//next skill label
			adjust = new Vector3(-140, 72, 0);
			
			index = 22+offer*10;
			LevelUpGameObject[index] = PGUI.MakeLabel("Next", bpp+position+adjust+offset, "Next Skill", 1, 100, false, TextAnchor.UpperRight).gameObject;
			LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
			
			adjust = new Vector3(-70, 79, -1);
			
			// This slot first holds the gauge bar, parented to the pane, and is then overwritten
			// by the black mask drawn over it, so only the mask is kept for scaling.
			index = 23+offer*10;
			LevelUpGameObject[index] = sprite.MakeAnimatedSprite("Skillgauge", bpp+position+adjust+offset, "Gauge_Experience", 0.5f).gameObject;
			LevelUpGameObject[index].transform.parent = backpane.transform;
			adjust += new Vector3(66, -5, -1);
			LevelUpGameObject[index] = sprite.MakeSprite("gaugeBlackout", bpp+position+adjust+offset, 7, 297, Color.white, 0.5f).gameObject;
			
			//hit markers
			for (int i = 0; i < 6; i++) {
				adjust = new Vector3((i*32)-186, 108, 0);
				index = 24+i+offer*10;
				// Pip names carry the skill number offer*6+i, which UpdatePanelHitTest parses
				// back.
				LevelUpGameObject[index] = sprite.MakeSprite("Skill "+(offer*6+i), bpp+position+adjust+offset, 7, 97, Color.white, 1f).gameObject;
				
				LevelUpGameObject[index].AddComponent<tk2dButton>().targetScale = 1.0f;
			}
			
			adjust = new Vector3(-108, 128, 0);
			
			index = 30+offer*10;
			LevelUpGameObject[index] = PGUI.MakeLabel("Feedback", bpp+position+adjust+offset, string.Empty, 1, 100, false, TextAnchor.UpperCenter).gameObject;
			LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Center;
		}
		
		for (int i = 0; i < 9; i++) {
			offset = new Vector3((i%3)*238, (i/3)*174, -2);
			adjust = new Vector3(-106, 32, 0);
			
			// The renderer is disabled, but the collider still takes raycasts and clicks; the
			// negative y scale mirrors the sprite.
			LevelUpGameObject[120+i] = sprite.MakeSprite("hit_"+i, bpp+position+adjust+offset, 7, 120, Color.white, 1f).gameObject;
			LevelUpGameObject[120+i].transform.localScale = new Vector3(6.5f, -2.0f, 1f);
			LevelUpGameObject[120+i].GetComponent<MeshRenderer>().renderer.enabled = false;
			
			LevelUpGameObject[120+i].AddComponent<tk2dButton>().targetScale = 1.0f;
			LevelUpGameObject[120+i].AddComponent<tk2dUIItem>().OnClickUIItem += this.ButtonHandler_ClickStat;
		}
		
		
		//readout text box
		index = 130;
		LevelUpGameObject[index] = PGUI.MakeLabel("readout", CCPanel.transform.position + new Vector3(0, 660, -1), string.Empty, 1, 800, false, TextAnchor.UpperCenter).gameObject;
		LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Center;
		
		// Parenting everything under the pane lets the panel move as one when CCPanel slides.
		foreach (GameObject g in LevelUpGameObject) {
			if (g != null) {
				g.transform.parent = backpane.transform;
			}
		}
		
		mini = sprite.MakeSprite("mini", CCPanel.transform.position + new Vector3(-520, 610, -1), 0, 0, Color.white, 2f);
		mini.transform.parent = backpane.transform;
		
		spotLight = sprite.MakeSprite("Spotlight", CCPanel.transform.position + new Vector3(-520, 642, 1), 7, 298, new Color(1, 1, 1, 0.5f), 1f);
		spotLight.transform.parent = backpane.transform;
		
		// First draw happens with inPosition false, so no sparks play before the panel arrives.
		UpdateLevelUpPanel();
		
		// Slides in from one screen width right of its resting x; phase advances by frame time, so
		// the slide lasts about one second.
		int start = (int)(Screen.width+screenhalf.x);
		int end = (int)(screenhalf.x);
		
		float phase = 0;
		ready = false;
		while (phase < 1) {
			int pos = (int)Mathf.SmoothStep(start, end, phase);
			CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0f);
		}
		
		bpp = backpane.transform.position;
		
		highlightDefaultPosition = new Vector3(694, 90, 40);
		highlight = ((GameObject)GameObject.Instantiate(panelHighlight, highlightDefaultPosition+halfpixel, Quaternion.identity)).GetComponent<ParticleSystem>();
		highlight.gameObject.name = "PanelHighlight";
		#endregion
		#region hit panel mechanics
		// Snapshot taken again after setup, with the same values UpdateCurrentHero stored.
		BUAttack = CCAttack;
		BUDefense = CCDefense;
		BUUtility = CCUtility;
		BUForce = CCForce;
		BUGuile = CCGuile;
		BUMagic = CCMagic;
		BUPoints = CCPoints;
		
		ready = true;
		inPosition = true;
		
		// Hovering is polled every step here, while clicks arrive through the UI item events.
		while (!nextStep) {
			UpdatePanelHitTest();
			yield return new WaitForSeconds(oneFrame);
		}
		#endregion
		
		gaudio.PlayMusic(6, 0.0f, 2);
		
		phase = 0;
		ready = false;
		// Fades the overlay from clear to black over two seconds before changing level.
		while (phase < 2) {
			boMat.color = new Color(0, 0, 0, phase*0.5f);
			
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0f);
		}
		
		// A pending cutscene takes priority over returning to the overworld.
		if (Paging.LoadScene != cutscene.None) {
			Application.LoadLevel("Cutscene");
		} else {
			Application.LoadLevel("Overworld");
		}
		
		yield return new WaitForSeconds(0f);
	}
	
	/// <summary>
	/// Types the mesh's text one character per step, line by line, with a blip whenever no sound is
	/// playing; breakout stops typing, and the full text is restored at the end and any playing
	/// sound stopped.
	/// </summary>
	IEnumerator ScrollText(TextMesh textmesh) {
		string fullText = textmesh.text;
		string[] digest = textmesh.text.Split('\n');
		string working = string.Empty;
		
		breakout = false;
		
		foreach (string sentence in digest) {
			for (int i = 0; i < sentence.Length; i++) {
				working += sentence.Substring(i, 1);
				textmesh.text = working;
				
				
				if (!gaudio.SoundIsPlaying()) {
					gaudio.PlaySFX(39, 0.1f);
				}
				
				if (breakout) { break; }
				
				yield return new WaitForSeconds(oneFrame);
			}
			
			working += "\n";
			
			if (breakout) { break; }
		}
		
		textmesh.text = fullText;
		
		breakout = false;
		
		if (gaudio.SoundIsPlaying()) {
			gaudio.StopAllSounds();
		}
	}
	
	/// <summary>
	/// Moves the object between two points with smoothstep easing over the given seconds, then
	/// snaps to the end; a time of 0 or less snaps at once.
	/// </summary>
	IEnumerator SlideGameObject(GameObject obj, Vector3 start, Vector3 end, float time) {
		float phase = 0f;
		while (phase < time) {
			phase += Time.deltaTime;
			
			obj.transform.position = new Vector3(Mathf.SmoothStep(start.x, end.x, phase/time), Mathf.SmoothStep(start.y, end.y, phase/time), Mathf.SmoothStep(start.z, end.z, phase/time));
			yield return new WaitForSeconds(oneFrame);
		}
		obj.transform.position = end;
	}
	
	/// <summary>
	/// Spends the clicked cell on its row and column stats: index%3 picks Attack, Defense or
	/// Utility and index/3 picks Force, Guile or Magic, so cell 4 raises Defense and Guile; ready
	/// is off for about 0.6 seconds while flashes play.
	/// </summary>
	IEnumerator StatCascade(int index) {
		ready = false;
		
		int targetMod = index % 3;
		int targetQuot = index / 3;
		
		List<int> affectedStats = new List<int>();
		
		affectedStats.Add(index);
		// Affected cells share the clicked cell's row or column, five in all including itself.
		for (int i = 0; i < 9; i++) {
			if (i%3 == targetMod || i/3 == targetQuot) {
				if (!affectedStats.Contains(i)) { affectedStats.Add(i); }
			}
		}
		
		List<int> primary = new List<int>();
		List<int> secondary = new List<int>();
		List<int> tertiary = new List<int>();
		
		// Cells one or three indices away are direct grid neighbours and the rest are further out:
		// for cell 0, cells 1 and 3 are secondary and 2 and 6 tertiary; for cell 4 all four are
		// secondary.
		foreach (int i in affectedStats) {
			if (i == index) {
				primary.Add(i);
			} else if (Mathf.Abs(i-index) == 1 || Mathf.Abs(i-index) == 3) {
				secondary.Add(i);
			} else {
				tertiary.Add(i);
			}
		}
		
		for (int i = 0; i < primary.Count; i++) {
			// Flash position for a cell: x 478+238*column, y 222+174*row, plus a small offset
			// toward the camera.
			Vector3 loc = new Vector3(478+((primary[i]%3)*238), 222+((primary[i]/3)*174), 40) + new Vector3(80, -40, -10);
			((GameObject)GameObject.Instantiate(panelFlashV, loc+halfpixel, Quaternion.identity)).name = "flashH";
		}
		gaudio.PlaySFX(16, 0.6f, 0.43f, 0f, 0f, 1);
		
		yield return new WaitForSeconds(0.3f);
		
		for (int i = 0; i < secondary.Count; i++) {
			Vector3 loc = new Vector3(478+((secondary[i]%3)*238), 222+((secondary[i]/3)*174), 40) + new Vector3(80, -40, -10);
			((GameObject)GameObject.Instantiate(panelFlashH, loc+halfpixel, Quaternion.identity)).name = "flashH";
		}
		gaudio.PlaySFX(16, 0.6f, 0.6f, 0f, 0f, 1);
		
		if (tertiary.Count > 0) {
			for (int i = 0; i < tertiary.Count; i++) {
				Vector3 loc = new Vector3(478+((tertiary[i]%3)*238), 222+((tertiary[i]/3)*174), 40) + new Vector3(80, -40, -10);
				((GameObject)GameObject.Instantiate(panelFlashH, loc+halfpixel, Quaternion.identity)).name = "flashH";
			}
		}
		
		// The stat change lands between the first and second flash waves, then the redraw runs
		// with inPosition true, so newly unlocked pips spark.
		switch(index % 3) {
		case 0: CCAttack += 1; break;
		case 1: CCDefense += 1; break;
		case 2: CCUtility += 1; break;
		}
		
		switch(index / 3) {
		case 0: CCForce += 1; break;
		case 1: CCGuile += 1; break;
		case 2: CCMagic += 1; break;
		}
		
		UpdateLevelUpPanel();
		
		yield return new WaitForSeconds(0.3f);
		
		ready = true;
	}
	
	/// <summary>
	/// Scrolls the background texture by 0.01 of its height every step, forever, editing a local UV
	/// array and assigning it back to the mesh.
	/// </summary>
	IEnumerator UpdatePhaser(MeshFilter mf) {
		Vector2[] uvs = mf.mesh.uv;
		
		
		while (true) {
			for (int i = 0; i < uvs.Length; i++) {
				uvs[i] = uvs[i] + new Vector2(0, 0.01f);
			}
			mf.mesh.uv = uvs;
			
			yield return new WaitForSeconds(oneFrame);
		}
	}
	
	/// <summary>
	/// Crime names in the same order as criminal, so one index maps a crime to its offender noun;
	/// Length is the count, 30.
	/// </summary>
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
	/// Offender nouns matching crime by position, plus Innocent at 30, so Length is 31;
	/// UpdateLevelUpPanel matches these names as strings when picking a trait.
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
}
