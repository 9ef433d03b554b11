using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class SaveFiles : MonoBehaviour {
	// for convenience, a static Sprite variable
	public static Sprite sprite;				// to store a reference to a Singleton GameObject with the Sprite script attached
	public static PixelGUI PGUI;				// to store a reference to a Singleton GameObject with the PixelGUI script attached
	public static GAudio gaudio;				// to store a reference to a Singleton GameObject with the GAudio script attached
	public static Effects effects;
	
	public Camera cam;
	// textures, materials and prefabs to be set up in the Unity Editor

	private tk2dSprite cursor;				// to store a reference to the sprite to be used as the mouse cursor
	private bool devMode;					// to enable/disable developer output to screen
	private SavePanel[] panels;
	private 	Vector3 screenhalf = new Vector3(Screen.width/2, Screen.height/2, 0f);
	public Material LRMat;

	public Material cameraTransition;		// material used for scene transitions
	public Material basicMat;
	public Texture2D CharacterTemplate;		// placed on a 3D plane to use as the portraits above members' names
	private Material[] portraitMats = new Material[8];
							// one material for each portraitImage
	
	private bool validInput = true;			// used to control toggling between states (make/break/controller)
	private GameObject transitionGel;		// stores the GameObject made to act as a scene transition
	private TextMesh SaveWarning;
	private float SaveCountdown = 0f;

	// Texture handling
	public Texture2D backdropOverlay;
	public List<Texture2D> backdrop;
	public Texture2D charBase;
	public Texture2D charOL;

	// Use this for initialization
	void Start () {
		sprite = Sprite.instance;									// to find the singleton gameobject with the Sprite script attached and store the sprite script into the static
		PGUI = PixelGUI.instance;								// to find the singleton gameobject with the PixelGUI script attached and store the script into the static
		gaudio = GAudio.Instance;								// to find the singleton gameobject with the GAudio script attached and store the script into the static
		effects = Effects.instance;
		Screen.showCursor = false;									// disable the visibility of the OS' mouse cursor
		cursor = sprite.MakeAnimatedSprite("cursor", cam.transform.position - screenhalf + Input.mousePosition, "ArrowCursorL", 1f);

		StartCoroutine(CameraTransition(true));
							// entry into this scene ends with a sideways transition into screenview
		StartCoroutine(SetupGUI());									// setting up everything else interactive on the screen is stored in its own coroutine
		// With no heroes, one placeholder hero is added so the save code can read heroes[0].
		if(Paging.page.heroes.Count == 0){
			SavedHero testHero = new SavedHero();
			testHero.name = "Testing Save File";
			testHero.crime = "Criminal";
			Paging.page.heroes.Add(testHero);
			Paging.page.location = "Nowhere in particular";
		}
	}

	void Update () {
		// user controls for this state
		if(Input.GetKeyDown(KeyCode.P)){
			if (!Directory.Exists(Application.dataPath + "/../Screenshots"))
			{
				Directory.CreateDirectory(Application.dataPath + "/../Screenshots");
			}
			// The screenshot name uses party[0] and the running time. This needs at least one
			// party entry.
			Application.CaptureScreenshot(Application.dataPath + "/../Screenshots/" + Paging.page.party[0] + "_" + Paging.page.time + ".png");
		}
		if(Input.GetKeyDown(KeyCode.BackQuote)){
			devMode = !devMode;
		}
		if(Input.GetKeyDown(KeyCode.F5) || Input.GetKeyDown(KeyCode.Escape)){
			if(validInput){
				StartCoroutine(QuitToWorldMap());
			}
		}
		Screen.showCursor = false;
		Vector3 CurPos = cam.transform.position - screenhalf + new Vector3(Input.mousePosition.x,Screen.height - Input.mousePosition.y,0.5f);
		cursor.transform.position = CurPos;

		// update the time in the Paging object
		Paging.page.time += Time.deltaTime;

		// The label is destroyed one second after SAVE COMPLETE appears. The countdown only runs
		// while that text is showing.
		if(SaveWarning != null && SaveWarning.text == "SAVE COMPLETE!"){
			SaveCountdown += Time.deltaTime;
			if(SaveCountdown >= 1f){
				// disable the warning label
				Destroy(SaveWarning.gameObject);
				SaveCountdown = 0f;

			}
		}
	}

	void OnGUI(){
		if(devMode)
		{
			GUI.Label(new Rect(900, 10, 400, 40), "Developer Menu - Save Files");
		}
	}

	public void ButtonHandler_QuitToOverworld(tk2dUIItem u)
	{
		// called when the user makes a press on the Return button on screen
		u.gameObject.collider.enabled = false;		// disable secondary presses before handling over to secondary coroutine below
		StartCoroutine(QuitToWorldMap());
	}

	private GameObject CreatePortraitPanel(Vector3 coordinates,int width,int height,Texture2D skin)
	{
		//create a parent game object, under which portraits get organized
		GameObject thisPanel = new GameObject("PortraitPanel");
		// create vertex, triangle, normals and uv arrays to communicate our vision to the graphics card
		//bottom left, bottom right, top left, top right
		Vector3[] verts = new Vector3[4];
		verts[0] = new Vector3(coordinates.x,coordinates.y,coordinates.z);
		verts[1] = new Vector3(coordinates.x + width,coordinates.y,coordinates.z);
		verts[2] = new Vector3(coordinates.x,coordinates.y + height,coordinates.z);
		verts[3] = new Vector3(coordinates.x + width,coordinates.y + height,coordinates.z);
		int[] tris = new int[6];
		tris[0] = 0;
		tris[1] = 2;
		tris[2] = 1;
		tris[3] = 1;
		tris[4] = 2;
		tris[5] = 3;
		Vector3[] norms = new Vector3[4];
		norms[0] = Vector3.up;
		norms[1] = Vector3.up;
		norms[2] = Vector3.up;
		norms[3] = Vector3.up;
		Vector2[] uvs = new Vector2[4];
		uvs[0] = new Vector2(0f,1f);
		uvs[1] = new Vector2(1f,1f);
		uvs[2] = new Vector2(0f,0f);
		uvs[3] = new Vector2(1f,0f);
		Color32[] vcols = new Color32[4];
		vcols[0] = Color.white;
		vcols[1] = Color.white;
		vcols[2] = Color.white;
		vcols[3] = Color.white;
		Mesh mesh = new Mesh();
		mesh.vertices = verts;
		mesh.triangles = tris;
		mesh.normals = norms;
		mesh.uv = uvs;
		mesh.colors32 = vcols;
		// allow for MeshFilter, MeshRenderer components to be defined, and define a new CubeMesh for the newly instantiated GameObject
		MeshFilter thisMF = thisPanel.AddComponent<MeshFilter>();
		thisPanel.AddComponent<MeshRenderer>();
		// to adorn the parent game object with a material
		Material portraitMat = new Material(basicMat);
		portraitMat.mainTexture = skin;
		thisPanel.renderer.material = portraitMat;																
		// pass the new mesh to the MeshFilter component
		thisMF.mesh = mesh;
		return thisPanel;
	}

	Texture2D DecodePngToTexture(string file) {
		Texture2D t = new Texture2D(4, 4);
		string path = file;
		FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
		byte[] buffer = new byte[fs.Length];
		fs.Read(buffer, 0, (int)fs.Length);
		t.LoadImage(buffer);
		fs.Close();
		return t;
	}

	Texture2D Pick(List<Texture2D> list) {
		return list[Random.Range(0, list.Count)];
	}

	/// <summary>
	/// With all set, slots index to 7 are refreshed. Otherwise only slot index is refreshed.
	/// </summary>
	void PopulateSaveSlots(bool all = true, int index = 0){
		string info = string.Empty;
		int start = index;
		int finish = index + 1;

		if(all){
			finish = 8;
		}
		for(int i = start;i < finish;i++){
			Texture2D src = CharacterTemplate;
			if(File.Exists(Application.dataPath + "/../Save/save" + i.ToString())){
				info = "File " + i.ToString() + " exists.";
				try{
					Progress currentProgress = (Progress) EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../Save/save" + i.ToString());
					// Each save shows hero 0 with play time in hours, minutes and seconds; 3725
					// seconds reads 01:02:05. An empty hero list or a missing png falls to the
					// catch below.
					info = currentProgress.heroes[0].name + "   " 
						+ ((int)(currentProgress.time / 3600)).ToString("00") + ":" 
						+ ((int)((currentProgress.time % 3600)/60)).ToString("00") + ":" 
						+ ((int)(currentProgress.time % 60)).ToString("00");
					info += "\nLevel " + ((int)currentProgress.heroes[0].level).ToString() + " " + currentProgress.heroes[0].crime;
					info += "\nBand of " + currentProgress.heroes.Count.ToString();
					info += "\n" + currentProgress.location;
					src = DecodePngToTexture(Application.dataPath + "/../Save/" + i.ToString() + ".png");
				}catch{
					info = "\nIncomplete Data.\nUnable to load.";
					src = CharacterTemplate;
				}
			}else{
				info = "\nNew Save\nPress and Hold";
			}
			panels[i].info.text = info;
			
			portraitMats[i] = new Material(basicMat);
			// Point filtering keeps the 64-pixel portraits sharp when drawn at 128 units.
			src.filterMode = FilterMode.Point;
			portraitMats[i].mainTexture = src;
			panels[i].portrait.renderer.material = portraitMats[i];
		}
	}
	void SavePagingFile(int slot){
		// Load the portrait and its skins
		int index = 0;
		Texture2D tiledBackdrop = Pick(backdrop);

		Texture2D totalImage = new Texture2D(64,64);
		// The picked backdrop must be exactly 64 by 64 pixels, because SetPixels copies a flat
		// array into the 64 by 64 canvas.
		totalImage.SetPixels(tiledBackdrop.GetPixels());

		if(File.Exists(Application.dataPath + "/../PCCustom/" + Paging.page.heroes[0].name + ".png")){
			// load and apply the image from the hard drive
			Texture2D tempImage = DecodePngToTexture(Application.dataPath + "/../PCCustom/" + Paging.page.heroes[0].name + ".png");
			
			for(int i = 0;i < 64;i++){
				for(int j = 0;j < 80;j++){
					// The custom image is read 80 pixels wide and shifted left by 8, so only
					// columns 8 to 71 land on the 64-wide canvas.
					int x_pos = j-8;
					int y_pos = i;
					if(Gmath.CheckRange(x_pos,0,64,false)){
						Color pix = tempImage.GetPixel(j,i);
						if(pix.a > 0f){
							totalImage.SetPixel(x_pos,y_pos,pix);
						}
					}
				}
			}

			Color[] overlay = backdropOverlay.GetPixels();
			for(int i = 0; i < overlay.Length;i++){
				if(overlay[i].a > 0f){
					// The overlay must be 64 pixels wide for i % 64 and i / 64 to map its pixels
					// back to x and y.
					totalImage.SetPixel(i % 64, i / 64, overlay[i]);
				}
			}
			// do an alpha scan - if src is transparent, leave repsective custom.setPixels alone
			// else, change this to the new pixel
		}else if(File.Exists(Application.dataPath + "/../Roster/"+Paging.page.heroes[0].name + ".png")){
			int[] layers = new int[40];
			Color[] recolor = new Color[40];

			byte[] imageBuffer = DecodePng(Application.dataPath + "/../Roster/"+Paging.page.heroes[0].name + ".png");
			// first byte(11) = gender, second byte(12) = race
			actor char1 = new actor();
			char1.gender = imageBuffer[11];
			if(imageBuffer[12] == 0){
				char1.race = "Human";
			}else if(imageBuffer[12] == 1){
				char1.race = "Orc";
			}
			// 3rd byte = skin variant, 4th byte = body shape
			char1.skin = imageBuffer[15];
			char1.body = imageBuffer[17];
			for(int i = 0;i < 40;i++){
				// starting at position 19, four bytes make up a RawPortraitAPModule2 item:
				// style, which top layer, red, green, and blue hair colour
				index = 19 + i * 4;
				// layers are toggles right now, so determine here and format as toggle
				if(imageBuffer[index + 1] > 64){
					layers[i] = -1;
				}else{
					layers[i] = imageBuffer[index + 1];
				}
				// copy recolor
				// if any layers to have recolour formatted, it will override this default
				if(imageBuffer[index + 2] > 0){
					recolor[i].r = imageBuffer[index+2]/255f;
				}
				if(imageBuffer[index + 3] > 0){
					recolor[i].g = imageBuffer[index+3]/255f;
				}
				if(imageBuffer[index + 4] > 0){
					recolor[i].b = imageBuffer[index+4]/255f;
				}
				// A channel left at 0 stays 0, and alpha is set only when some channel is nonzero.
				// So a layer with no colour bytes multiplies to fully transparent and is skipped
				// by the alpha test below.
				if(recolor[i].r+recolor[i].g+recolor[i].b>0){
					// Color alpha is a float, so 255 is far above the usual 0 to 1 range and it
					// multiplies the sheet's alpha.
					recolor[i].a = 255;
				}
			}

			Texture2D image = new Texture2D(40,64);
			// make image transparent
			for(int i = 0;i < 64;i++){
				for(int j = 0;j < 40;j++){
					image.SetPixel(j,i,Color.clear);
				}
			}

			// what offset to use
			index = char1.body + char1.gender * 6 + imageBuffer[12] * 12 + char1.skin / 4 * 51;
			// Cells are 40 by 64 pixels and rows count down from row 31, so index 0 is the
			// top-left cell when the texture origin is at the bottom.
			int pointX = 40 * (index % 51);
			int pointY = 64 * (31 - (index / 51));

			Color blendColor = Color.white;
			// skin % 4 picks the tint and skin / 4 picks the sheet row group. Values 0 and
			// anything else fall back to white.
			switch(char1.skin % 4){
			default:
				blendColor = Color.white;
				break;
			case 1:
				blendColor = new Color32(160,160,128,255);
				break;
			case 2:
				blendColor = new Color32(160,128,128,255);
				break;
			case 3:
				blendColor = new Color32(128,128,160,255);
				break;
			}
			for(int i = 0;i < 64;i++){
				for(int j = 0;j < 40;j++){
					Color src = charBase.GetPixel(pointX + j,pointY + i);
					if(src.a != 0){
						image.SetPixel(j,i,src * blendColor);
					}
				}
			}
			
			// Layers are drawn from last to first, so lower-numbered layers end up on top.
			for(int i = layers.Length-1;i >= 0;i--){
				if(layers[i] >= 0){
					// Overlay sheets use 48 cells per row and 24 cells per layer value, not the 51
					// of the base sheet. For body 0, gender 0, race 0, layer 3: index 72, column
					// 24, row 30.
					index = char1.body + char1.gender * 6 + imageBuffer[12] * 12 + layers[i] * 24;
					pointX = 40 * (index % 48);
					pointY = 64 * (31 - (index / 48));
					
					for(int j = 0;j < 64;j++){
						for(int k = 0;k < 40;k++){
							Color src = charOL.GetPixel(pointX + k,pointY + j) * recolor[i];
							if(src.a != 0){
								image.SetPixel(k,j,src);
							}
						}
					}
				}
			}
			image.Apply();

			for(int i = 0;i < 64;i++){
				for(int j = 0;j < 40;j++){
					Color src = image.GetPixel(j,i);
					if(src.a > 0f){
						// Placing the 40-wide figure at x + 12 keeps it inside the 64-wide canvas
						// (columns 12 to 51).
						totalImage.SetPixel(j + 12,i,src);
					}
				}
			}

			// copy everything onto the background texture and save the custom image
			totalImage.Apply();
		}

		byte[] bytes = totalImage.EncodeToPNG();
		File.WriteAllBytes(Application.dataPath + "/../Save/"+slot.ToString()+".png",bytes);

		string[] lines = new string[0];
		if(File.Exists(Application.dataPath + "/../Save/bnl")){
			lines = File.ReadAllLines(Application.dataPath + "/../Save/bnl");
		}
		List<string> names = new List<string>();
		foreach(string l in lines){
			names.Add(l);
		}
		// Names already in the bnl file keep their order and new hero names go at the end, without
		// duplicates.
		foreach(SavedHero p in Paging.page.heroes){
			if(!names.Contains(p.name)){
				names.Add(p.name);
			}
		}

		lines = new string[names.Count];
		for(int i = 0;i < names.Count;i++){
			lines[i] = names[i];
		}

		File.WriteAllLines(Application.dataPath + "/../Save/bnl", lines);

		// The old save is deleted before serializing. If serializing fails, the slot is left empty
		// and SAVE COMPLETE is never shown.
		File.Delete(Application.dataPath + "/../Save/save" + slot.ToString());
		EasySerializer.SerializeObjectToFile(Paging.page,Application.dataPath + "/../Save/save" + slot.ToString());
		SaveWarning.text = "SAVE COMPLETE!";
	}

	byte[] DecodePng(string file) {
		Texture2D t = new Texture2D(4, 4);
		FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
		byte[] buffer = new byte[fs.Length];
		fs.Read(buffer, 0, (int)fs.Length);
		t.LoadImage(buffer);
		fs.Close();

		// read the entire image into a byte array, top left origin and then each row left to right until bottom right corner
		byte[] img = new byte[180];
		
		for(int i = 0;i<img.Length / 3;i++){
			// The image must be at least 64 pixels wide and 30 tall for these samples to fall
			// inside it.
			Color32 px = t.GetPixel(63*(i%2),i/2);
			img[i*3] = px.r;
			img[1+i*3] = px.g;
			img[2+i*3] = px.b;
		}
		return img;
	}
	/// <summary>
	/// Clears validInput for the whole animation, which blocks F5 and Escape until it ends.
	/// </summary>
	IEnumerator CameraTransition(bool TransitionIn = true){
		validInput = false;
		if(transitionGel == null){
			// create the transition gel, if one doesn't already exist
	
			// create vertex, triangle, normals and uv arrays to communicate our vision to the graphics card
			//bottom left, bottom right, top left, top right
			Vector3[] meshVerts = new Vector3[4];
			Vector3 cameraposition = cam.transform.position;
			// The quad is 1280 by 720 centred on the camera and shows half the texture at a time.
			meshVerts[0] = cameraposition + new Vector3(-640,-360,0.5f);
			meshVerts[1] = cameraposition + new Vector3(640,-360,0.5f);
			meshVerts[2] = cameraposition + new Vector3(-640,360,0.5f);
			meshVerts[3] = cameraposition + new Vector3(640,360,0.5f);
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
			meshUVs[1] = new Vector2(0.5f,1);
			meshUVs[2] = new Vector2(0,0);
			meshUVs[3] = new Vector2(0.5f,0);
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

			// Instantiate a new empty GameObject, to which to add Mesh, MeshFilter and MeshRenderer components
			transitionGel = new GameObject("TransitionGel");
			MeshFilter gel = transitionGel.AddComponent<MeshFilter>();
			transitionGel.AddComponent<MeshRenderer>();
			transitionGel.renderer.material = cameraTransition;
			// pass the new mesh to the MeshFilter component
			gel.mesh = mesh;
			transitionGel.transform.localScale = new Vector3(1,1,1);
			transitionGel.transform.parent = cam.transform;
		}
		if(TransitionIn){
			// set up for animating
			MeshFilter gel = transitionGel.GetComponent<MeshFilter>();
			Vector2[] meshUVs = new Vector2[4];
			meshUVs[0] = new Vector2(0 ,1);
			meshUVs[1] = new Vector2(0.5f ,1);
			meshUVs[2] = new Vector2(0 ,0);
			meshUVs[3] = new Vector2(0.5f,0);
			gel.mesh.uv = meshUVs;
			// wait one frame to setup
			yield return new WaitForSeconds(1/60f);
			// gradually reveal the second half of the image file
			for(float i = 0;i < 1;i += Time.deltaTime * 2f){
				meshUVs[0] = new Vector2(0 + i ,1);
				meshUVs[1] = new Vector2(0.5f + i ,1);
				meshUVs[2] = new Vector2(0 + i ,0);
				meshUVs[3] = new Vector2(0.5f + i,0);
				gel.mesh.uv = meshUVs;
				// wait one frame
				yield return new WaitForSeconds(1/60f);
			}
			meshUVs[0] = new Vector2(1 ,1);
			meshUVs[1] = new Vector2(1 ,1);
			meshUVs[2] = new Vector2(1 ,0);
			meshUVs[3] = new Vector2(1 ,0);
			gel.mesh.uv = meshUVs;
		}else{
			// set up for animating
			MeshFilter gel = transitionGel.GetComponent<MeshFilter>();
			Vector2[] meshUVs = new Vector2[4];
			meshUVs[0] = new Vector2(1 ,1);
			meshUVs[1] = new Vector2(1.5f ,1);
			meshUVs[2] = new Vector2(1 ,0);
			meshUVs[3] = new Vector2(1.5f,0);
			gel.mesh.uv = meshUVs;
			// wait one frame to setup
			yield return new WaitForSeconds(1/60f);
			// gradually cover the screen with the first half of the image file
			for(float i = 1;i > 0;i -= Time.deltaTime * 2f){
				meshUVs[0] = new Vector2(0 + i ,1);
				meshUVs[1] = new Vector2(0.5f + i ,1);
				meshUVs[2] = new Vector2(0 + i ,0);
				meshUVs[3] = new Vector2(0.5f + i,0);
				gel.mesh.uv = meshUVs;
				// wait one frame
				yield return new WaitForSeconds(1/60f);
			}
			meshUVs[0] = new Vector2(0 ,1);
			meshUVs[1] = new Vector2(0 ,1);
			meshUVs[2] = new Vector2(0 ,0);
			meshUVs[3] = new Vector2(0 ,0);
			gel.mesh.uv = meshUVs;
		}
		validInput = true;
	}
	private IEnumerator SetupGUI(bool SaveMode = true){
		string labelText = "Load File";
		if(SaveMode){
			labelText = "Save File";
		}
		if (!Directory.Exists(Application.dataPath + "/../Save"))
		{
			Directory.CreateDirectory(Application.dataPath + "/../Save");
		}
		PGUI.MakeLabel("Title", new Vector3(40, 1, 9), labelText, 2, 500, false, TextAnchor.UpperLeft);
		PGUI.MakeLabel("Press and Hold to Save File", new Vector3(640, 10, 9), "Press and Hold to Save File", 1, 500, false, TextAnchor.UpperCenter);
		GameObject returnBut = PGUI.MakeMMButton(cam, new Vector2(1260, 17), "Return");
		returnBut.gameObject.GetComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_QuitToOverworld;
		panels = new SavePanel[8];
		for(int i = 0;i < 8;i++){
			// Two columns 620 apart and four rows 170 apart. Slot 5 sits at (650, 250).
			Vector3 offset = new Vector3((i % 2) * 620,(i / 2) * 170,0f);
			Vector3 origin = new Vector3(30,40,10);
			panels[i] = new SavePanel();
			panels[i].panel = sprite.MakeSprite("SaveFile" + i.ToString(),origin + offset, 7, 299, Color.white, 1f);
			panels[i].portrait = CreatePortraitPanel(origin + offset + new Vector3(16,16,-1), 128, 128, this.CharacterTemplate);
			panels[i].portrait.transform.parent = panels[i].panel.transform;

			TextMesh slotnum = PGUI.MakeLabel("slot" + i.ToString(),origin + offset - new Vector3(4,8,1), i.ToString(), 2, 20, false, TextAnchor.UpperLeft);
			panels[i].panel.gameObject.AddComponent<MeshCollider>();
			string slotLabel = string.Empty;
			if(File.Exists(Application.dataPath + "/../Save/save" + i.ToString())){
				slotLabel = "Save File " + i.ToString();
			}else{
				slotLabel = "New Save File\n-\nPress and Hold to Save\n-";
			}
			panels[i].info = PGUI.MakeLabel("Panel" + i.ToString() + "info",origin + offset + new Vector3(70, 10, -1), slotLabel, 2, 600, true, TextAnchor.UpperCenter);

		}
		PopulateSaveSlots();

		GameObject LRHolder = new GameObject("LineRenderer");
		LineRenderer LR = LRHolder.AddComponent<LineRenderer>();
		LR.transform.parent = cam.transform;
		LR.SetVertexCount(9);
		LR.SetWidth(10, 10);
		LR.material = LRMat;

		float cycleSpeed = 0f;
		int selectedSlot = -1;
		int oldSlot = -1;
		float oldspeed = 0f;
		// Runs for the whole life of the scene, polling the hover and hold every frame.
		while(true){
			RaycastHit hit = new RaycastHit();
			Ray ray = cam.ScreenPointToRay(Input.mousePosition);
			bool isAHit = false;
			if(Physics.Raycast(ray, out hit,100)) {
				if(hit.transform.gameObject.name.Substring(0,4).ToLower() == "save"){
					// Slot index is the ninth character of names built as "SaveFile" + i, so only
					// single-digit slots 0 to 9 parse. The "save" prefix test assumes every hit
					// object name has at least four characters.
					selectedSlot = int.Parse(hit.transform.gameObject.name.Substring(8,1));
					isAHit = true;
				}else{
					selectedSlot = -1;
				}
			}
			if(selectedSlot >= 0 && isAHit){
				// set up line renderer positions
				float tick = 5f;
				// Points 0, 5, 6, 7 and 8 sit at 600 * cycleSpeed, so the outline's right edge
				// grows with the hold; at 0.5 it reaches x + 300. tick cuts the corners by 5
				// units.
				LR.SetPosition(0,hit.transform.position + new Vector3(600 * cycleSpeed,0,2));
				LR.SetPosition(1,hit.transform.position + new Vector3(0 + tick,0,2));
				LR.SetPosition(2,hit.transform.position + new Vector3(0,0 + tick,2));
				LR.SetPosition(3,hit.transform.position + new Vector3(0,160 - tick,2));
				LR.SetPosition(4,hit.transform.position + new Vector3(0 + tick,160,2));
				LR.SetPosition(5,hit.transform.position + new Vector3(600 * cycleSpeed - tick,160,2));
				LR.SetPosition(6,hit.transform.position + new Vector3(600 * cycleSpeed,160 - tick,2));
				LR.SetPosition(7,hit.transform.position + new Vector3(600 * cycleSpeed,0 + tick,2));
				LR.SetPosition(8,hit.transform.position + new Vector3(600 * cycleSpeed - tick,0,2));
				// turn on line renderer if not adready on
				if(LR.renderer.enabled == false && cycleSpeed > 0){
					LR.renderer.enabled = true;
				}
				// turn off line renderer if it is on and cycle speed is set to zero
				if(cycleSpeed == 0){
					LR.renderer.enabled = false;
				}
			
				// increase time held down if a mouse button is down
				if(Input.GetMouseButton(0)){
					if(cycleSpeed == 0 && gaudio != null){
						// start the hold timer
						gaudio.PlaySFX(21,1f,0.5f,0,0,1);
					}
					// Filling at twice per second means a full hold takes half a second; releasing
					// drains four times per second, so a full bar empties in a quarter second.
					cycleSpeed = Mathf.Clamp(cycleSpeed + Time.deltaTime * 2f,0f,1f);
				}else{
					// reset the timer if it is not
					cycleSpeed = Mathf.Clamp(cycleSpeed - Time.deltaTime * 4f,0f,1f);
				}
			}else{
				// turn off hold timer
				LR.renderer.enabled = false;
				cycleSpeed = 0f;
				selectedSlot = -1;
			}
			// Moving to another slot restarts the hold, so a save needs a full hold on one slot.
			if(selectedSlot != oldSlot){
				// always reset the timer when moused over a new save slot
				cycleSpeed = 0f;
			}
			oldSlot = selectedSlot;

			// thicken the line when done
			if(cycleSpeed < 1f){
				LR.SetWidth(10,10);
			}else{
				LR.SetWidth(20,20);
			}
			// save game and 'refresh' screen
			if(oldspeed != cycleSpeed){	// only do this on the first frame of a complete cycle
				// cycleSpeed is clamped to exactly 1f, so together with the oldspeed check the
				// save runs once per completed hold; holding on afterwards keeps it at 1 and does
				// not save again.
				if(cycleSpeed == 1f){
					if(gaudio != null){
						gaudio.PlaySFX(21,1f,1f,0,0,1);
						SaveWarning = PGUI.MakeLabel("SAVEWARNING",((Vector3)cursor.transform.position) + new Vector3(20f,0,0), "SAVING", 2, 200, false, TextAnchor.MiddleLeft);
						// Waiting a tenth of a second lets the "SAVING" label render before the
						// blocking pixel work and file writes in SavePagingFile.
						yield return new WaitForSeconds(0.1f);
						// The save and label only happen when gaudio is present, because they sit
						// inside the audio null check.
						SavePagingFile(selectedSlot);
						PopulateSaveSlots(false,selectedSlot);
					}
				}
			}
			oldspeed = cycleSpeed;
			yield return new WaitForSeconds(1/60f);
		}
	}

	private IEnumerator QuitToWorldMap()
	{
		StartCoroutine(CameraTransition(false));
		if(gaudio!=null){
			gaudio.PlaySFX(4,1f,1f,0.2f,0,1);
		}
		// The one-second wait lets the half-second cover finish before the scene changes.
		yield return new WaitForSeconds(1f);
		Application.LoadLevel("Overworld");
	}
}
