/*
 * Runs the save-file selection screen: on start it fetches shared singletons, draws a sprite
 * cursor that follows the mouse, fades the view in with a UV-scrolled overlay, and builds eight
 * save panels in a coroutine. That coroutine fills each panel from the slot's saved progress and
 * portrait PNG. It then polls a mouse raycast about every 1/60 s. Holding the left button over a
 * loadable panel grows a line-drawn bar, and when the bar is full the slot is deserialized into
 * Paging.page and the Overworld scene is loaded. Escape, F5 or the Return button fades out and
 * loads TitlePage instead. validInput is cleared while a fade runs and gates the keyboard quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public class LoadFiles : MonoBehaviour
{
	public static Sprite sprite;
	public static PixelGUI PGUI;
	public static GAudio gaudio;
	public static Effects effects;
	/// <summary>
	/// Half the screen size in pixels, captured once when the component is created; camera position
	/// minus this plus a mouse pixel coordinate gives the cursor position relative to the camera.
	/// </summary>
	Vector3 screenhalf = new Vector3(Screen.width / 2, Screen.height / 2, 0);
	
	// For the Camera having the images render
	public Camera cam;
	tk2dSprite cursor;
	bool devMode = false;

	/// <summary>
	/// Eight entries, created in SetupGUI; PopulateSaveSlots indexes them, so it must run after
	/// they exist.
	/// </summary>
	SavePanel[] panels;
	
	/// <summary>
	/// One material per slot, rebuilt by PopulateSaveSlots so each portrait can carry its own
	/// texture.
	/// </summary>
	Material[] portraitMats = new Material[8];
	public Material LRMat;
	public Material cameraTransition;
	public Material basicMat;
	public Texture2D CharacterTemplate;
	
	private GameObject transitionGel;

	//Overworldfile construction
	string currentFile = string.Empty;
	/// <summary>
	/// False while CameraTransition runs; Update only accepts the quit keys when it is true.
	/// </summary>
	bool validInput = true;
	
	/// <summary>
	/// Created when a hold completes and destroyed again in LoadPagingFile.
	/// </summary>
	TextMesh LoadWarning;

	void Start()
	{
		sprite = Sprite.instance;
		PGUI = PixelGUI.instance;
		
		gaudio = GAudio.Instance;
		effects = Effects.instance;

		Screen.showCursor = false;
		cursor = sprite.MakeAnimatedSprite("cursor", cam.transform.position - screenhalf + Input.mousePosition, "ArrowCursorL", 1);
		// The fade runs alongside SetupGUI, which starts next, so the panels are built while the
		// overlay is still animating.
		StartCoroutine(CameraTransition(true));
		
		StartCoroutine(SetupGUI());
		
		// When the shared progress holds no heroes, a placeholder hero and location are added so
		// it holds at least one hero.
		if(Paging.page.heroes.Count == 0)
		{
			SavedHero sh = new SavedHero();
			sh.name = "Defendant";
			sh.crime = "Criminal";
			Paging.page.heroes.Add(sh);
			Paging.page.location = "Nowhere in particular";
		}
	}
	
	void Update()
	{
		//Some temporary key codes for things
		if(Input.GetKeyDown(KeyCode.P))
		{
			// screenshot
			if(!Directory.Exists(Application.dataPath + "/../Screenshots"))
					Directory.CreateDirectory(Application.dataPath + "/../Screenshots");
			// The index is the count of files already in the folder, so with three files present
			// the capture is named Loadfiles_3.png.
			int currFiles = Directory.GetFiles(Application.dataPath + "/../Screenshots").Length;
			Application.CaptureScreenshot(Application.dataPath + "/../Screenshots/Loadfiles_" + currFiles.ToString()+ ".png");
		}
		if(Input.GetKeyDown(KeyCode.BackQuote))
		{
			// dev menu
			devMode = !devMode;
		}
		// Starting a quit runs CameraTransition, which clears validInput before its first yield,
		// so further presses during the fade are ignored.
		if(Input.GetKeyDown(KeyCode.F5) || Input.GetKeyDown(KeyCode.Escape))
		{
			if(validInput)
				StartCoroutine(QuitToTitlePage());
		}

		Screen.showCursor = false;
		// Mouse y counts from the bottom of the screen, so it is flipped against Screen.height; on
		// a 720-pixel screen a mouse at y 700 gives 20.
		Vector3 cursorSwitch = cam.transform.position - screenhalf + new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, .5f);
		cursor.transform.position = cursorSwitch;
	}

	void OnGUI()
	{
		if(devMode)
			GUI.Label(new Rect(900, 10, 400, 40), "Developer Menu - Save Files");
	}
	
	public void ButtonHandler_QuitToOverworld(tk2dUIItem u)
	{
		// Disabling the collider stops the button from being clicked again while the quit runs.
		u.gameObject.collider.enabled = false;
		
		StartCoroutine(QuitToTitlePage());
	}
	
	/// <summary>
	/// Removes duplicate names and sorts the rest, e.g. ["b", "a", "b"] becomes ["a", "b"]; the
	/// list is replaced by a new instance rather than edited in place.
	/// </summary>
	private void CleanupTagList()
	{
		List<string> trimmedList = new List<string>();
		foreach(string s in Paging.page.playedHeroes)
		{
			if(!trimmedList.Contains(s))
				trimmedList.Add(s);
		}
		Paging.page.playedHeroes = new List<string>();
		foreach(string s in trimmedList)
		{
			Paging.page.playedHeroes.Add(s);
		}
		Paging.page.playedHeroes.Sort();
	}
	
	/// <summary>
	/// Builds a flat quad from two triangles (0,2,1 and 1,2,3). Vertex 0 at the smaller y gets v =
	/// 1 and vertex 2 at y + height gets v = 0, so the texture's top row is drawn at the smaller y.
	/// Each panel gets its own copy of basicMat.
	/// </summary>
	private GameObject CreatePortraitPanel(Vector3 coordinates, int width, int height, Texture2D skin)
	{
		GameObject panel = new GameObject("PortraitPanel");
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
		
		MeshFilter filter = panel.AddComponent<MeshFilter>();
		panel.AddComponent<MeshRenderer>();
		Material mat = new Material(basicMat);
		mat.mainTexture = skin;
		panel.renderer.material = mat;
		
		filter.mesh = mesh;
		return panel;
	}
	
	/// <summary>
	/// Reads the whole file into one buffer; LoadImage then replaces the 4x4 placeholder with the
	/// image at its own size.
	/// </summary>
	private Texture2D DecodePngToTexture(string file)
	{
		Texture2D resultingTex = new Texture2D(4,4);
		
		string filename = file;
		FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
		byte[] buffer = new byte[fs.Length];
		fs.Read(buffer, 0, (int)fs.Length);
		resultingTex.LoadImage(buffer);
		fs.Close();
				
		return resultingTex;
	}
	
	/// <summary>
	/// For each of the eight slots, builds the panel text and portrait. A readable save gives a
	/// label such as a time of 3725 seconds shown as 01:02:05 (3725/3600 = 1, 125/60 = 2, 3725%60 =
	/// 5). Any exception from deserializing, an empty hero list or decoding the portrait falls into
	/// the catch. Labels for new or unreadable slots start with a newline, which SetupGUI treats as
	/// not loadable.
	/// </summary>
	private void PopulateSaveSlots()
	{
		string label = string.Empty;
		for(int i = 0;i < 8;i++)
		{
			// Temporary way to use the template skins for now.	  
			Texture2D skin = CharacterTemplate;
			
			if(File.Exists(Application.dataPath + "/../Save/save" + i.ToString()))
			{
				label = "File " + i.ToString() + " exists.";
				try
				{
					Progress progress = (Progress)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../Save/save" + i.ToString());
					label = progress.heroes[0].name + "   " + ((int)(progress.time / 3600)).ToString("00") + ":" + ((int)((progress.time % 3600) / 60)).ToString("00") + ":" + ((int)((progress.time % 60))).ToString("00");
					label += "\n" + "Level " + ((int)progress.heroes[0].level).ToString() + " " + progress.heroes[0].crime;
					label += "\n" + "Band of " + progress.heroes.Count.ToString();
					label += "\n" + progress.location;
					// check to see if a portrait exists
					if(File.Exists(Application.dataPath + "/../Save/" + i.ToString() + ".png"))
						skin = DecodePngToTexture(Application.dataPath + "/../Save/" + i.ToString() + ".png");
				}
				catch
				{
					label = "\nIncomplete Data." + "\n" + "Unable to load.";
					skin = CharacterTemplate;
				}
			}
			else
			{
				label = "\nNew Save";
			}
			// setup save panel information
			panels[i].info.text = label;
			// setup save portrait
			portraitMats[i] = new Material(basicMat);
			// When skin is CharacterTemplate, this sets the filter mode on the shared template
			// texture itself.
			skin.filterMode = FilterMode.Point;
			portraitMats[i].mainTexture = skin;
			panels[i].portrait.renderer.material = portraitMats[i];
		}	
	}
	
	/// <summary>
	/// Replaces the shared progress with the slot's data, then removes the LOADING label, which
	/// SetupGUI creates just before calling here. Exceptions from deserializing are not caught in
	/// this method.
	/// </summary>
	private void LoadPagingFile(int slot)
	{
		// deserialize an overworld Paging object and set it to the current
		Paging.page = (Progress)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../Save/save" + slot.ToString());
		
		Destroy(LoadWarning.gameObject);
		
		CleanupTagList();
		
		StartCoroutine(QuitToOverworld());
	}
	
	/// <summary>
	/// Builds a 1280 by 720 overlay quad once and reuses it afterwards. It animates by sliding a
	/// half-texture-wide UV window across the cameraTransition material at 2 units per second, so
	/// each direction takes about half a second. Fading in moves u from 0 to 1; fading out moves it
	/// from 1 back to 0. At the end all four UVs collapse onto one texture column (u = 1 after
	/// fading in, u = 0 after fading out).
	/// </summary>
	IEnumerator CameraTransition(bool TransitionIn = true)
	{
		validInput = false;
		// mesh setup for the camera transition
		if(transitionGel == null)
		{
			// Mesh setup to cover the gui system
			Vector3[] meshVerts = new Vector3[4];
			Vector3 centerScreen = cam.transform.position;
			// Offsets of ±640 and ±360 around the camera position, at z 0.5, cover the screen
			// area.
			meshVerts[0] = centerScreen + new Vector3(-640, -360, 0.5f);
			meshVerts[1] = centerScreen + new Vector3(640, -360, 0.5f);
			meshVerts[2] = centerScreen + new Vector3(-640, 360, 0.5f);
			meshVerts[3] = centerScreen + new Vector3(640, 360, 0.5f);
			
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
			meshUVs[0] = new Vector2(0, 1);
			meshUVs[1] = new Vector2(.5f, 1);
			meshUVs[2] = new Vector2(0, 0);
			meshUVs[3] = new Vector2(.5f, 0);
			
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
			transitionGel.AddComponent<MeshRenderer>();
			transitionGel.renderer.material = cameraTransition;
			gel.mesh = mesh;
			transitionGel.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			// Setting the parent keeps the quad's world placement, and from then on it moves with
			// the camera.
			transitionGel.transform.parent = cam.transform;
		}
		
		if(TransitionIn)
		{
			// fade out a fade-in
			MeshFilter gel = transitionGel.GetComponent<MeshFilter>();
			Vector2[] meshUVs = new Vector2[4];
			meshUVs[0] = new Vector2(0, 1);
			meshUVs[1] = new Vector2(.5f, 1);
			meshUVs[2] = new Vector2(0, 0);
			meshUVs[3] = new Vector2(.5f, 0);
			gel.mesh.uv = meshUVs;
			yield return new WaitForSeconds(1.0f / 60.0f);
			
			float count = 0f;
			while(count < 1f)
			{
				meshUVs[0] = new Vector2(0 + count, 1);
				meshUVs[1] = new Vector2(.5f + count, 1);
				meshUVs[2] = new Vector2(0 + count, 0);
				meshUVs[3] = new Vector2(.5f + count, 0);
				gel.mesh.uv = meshUVs;
				yield return new WaitForSeconds(1.0f / 60.0f);
				
				// The coroutine waits about 1/60 s per step, but the step size uses
				// Time.deltaTime, so the fade length follows frame time.
				count += Time.deltaTime * 2;
			}
			meshUVs[0] = new Vector2(1, 1);
			meshUVs[1] = new Vector2(1, 1);
			meshUVs[2] = new Vector2(1, 0);
			meshUVs[3] = new Vector2(1, 0);
			gel.mesh.uv = meshUVs;
		}
		else
		{
			// fade in a fade-out
			MeshFilter gel = transitionGel.GetComponent<MeshFilter>();
			Vector2[] meshUVs = new Vector2[4];
			meshUVs[0] = new Vector2(1, 1);
			meshUVs[1] = new Vector2(1.5f, 1);
			meshUVs[2] = new Vector2(1, 0);
			meshUVs[3] = new Vector2(1.5f, 0);
			gel.mesh.uv = meshUVs;
			yield return new WaitForSeconds(1.0f / 60.0f);
			
			float count = 1f;
			while(count > 0f)
			{
				meshUVs[0] = new Vector2(0 + count, 1);
				meshUVs[1] = new Vector2(.5f + count, 1);
				meshUVs[2] = new Vector2(0 + count, 0);
				meshUVs[3] = new Vector2(.5f + count, 0);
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
		validInput = true;
	}
	
	/// <summary>
	/// Creates the Save folder, title, return button and eight panels. It then fills them through
	/// PopulateSaveSlots and loops until a slot finishes loading. The SaveMode argument gives the
	/// same title text either way.
	/// </summary>
	IEnumerator SetupGUI(bool SaveMode = true)
	{
		string labelText = "Load File";
		if(SaveMode)
			labelText = "Load File";
		
		if(!Directory.Exists(Application.dataPath + "/../Save"))
			Directory.CreateDirectory(Application.dataPath + "/../Save");
		
		TextMesh title = PGUI.MakeLabel("Title", new Vector3(40, 1, 9), labelText, 2, 500, false, TextAnchor.UpperLeft);
		TextMesh tipsPrompt = PGUI.MakeLabel("Press and Hold to Load File", new Vector3(640, 10, 9), "Press and Hold to Load File", 1, 500, false, TextAnchor.UpperCenter);
		
		GameObject returnBut = PGUI.MakeMMButton(cam, new Vector2(1260, 17), "Return");
		returnBut.gameObject.GetComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_QuitToOverworld;
		
		panels = new SavePanel[8];
		
		for(int i=0;i < 8;i++)
		{
			// Place the panels in two columns.
			Vector3 offset = new Vector3((i % 2) * 620, (i / 2) * 170, 0);
			Vector3 origin = new Vector3(30, 40, 10);
			panels[i] = new SavePanel();
			// Make the panel of sorts
			panels[i].panel = sprite.MakeSprite("SaveFile" + i.ToString(), (origin + offset), 7, 299, Color.white, 1f);
			// No, this is behind the sprite (255, 255, 255, 255) if the sprite doesn't fully render
			panels[i].portrait = CreatePortraitPanel((origin + offset) + new Vector3(16, 16, -1), 128, 128, CharacterTemplate);
			panels[i].portrait.transform.parent = panels[i].panel.transform;
			panels[i].panel.gameObject.AddComponent<MeshCollider>();
			// Make any labels to go with it
			TextMesh slotnum = PGUI.MakeLabel("slot" + i.ToString(), (origin + offset) - new Vector3(4, 8, 1), i.ToString(), 2, 20, false, TextAnchor.UpperLeft);
			
			string label = string.Empty;
			// If it's for saving, then we build the labels differently. Since saving IS adding onto a preexisting file
			if(File.Exists(Application.dataPath + "/../Save/save" + i.ToString()))
			{
				label = "Save File " + i.ToString();
			}
			else
			{
				label = "\nNew Save";
			}
			panels[i].info = PGUI.MakeLabel("Panel" + i.ToString() + "info", (origin + offset) + new Vector3(70, 10, -1), label, 2, 600, true, TextAnchor.UpperCenter);
		}
		
		PopulateSaveSlots();
		
		GameObject LRHolder = new GameObject("LineRenderer");
		LineRenderer LR = LRHolder.AddComponent<LineRenderer>();
		LR.transform.parent = cam.transform;
		// Nine points trace a closed outline 160 high whose width is 600 × cycleSpeed, with
		// corners cut by tick, so the bar grows rightward as the hold fills.
		LR.SetVertexCount(9);
		LR.SetWidth(10.0f, 10.0f);
		LR.material = LRMat;
		
		float cycleSpeed = 0.0f;
		int selectedSlot = -1;
		int oldSlot = -1;
		float oldspeed = 0.0f;
		bool loaded = false;
		// 0 - 1 is the length of time to fill up the LoadPaging button.
		while(!loaded)
		{
			// check the hits
			Ray ray = cam.ScreenPointToRay(Input.mousePosition);
			bool isAHit = false;
			RaycastHit hit;
			// On a miss, isAHit stays false, so the else branch below resets the selection.
			if(Physics.Raycast(ray, out hit, 100))
			{
				if(hit.transform.gameObject.name.Substring(0, 4).ToLower() == "save")
				{
					selectedSlot = int.Parse(hit.transform.gameObject.name.Substring(8, 1));
					// The first character of the label; "\n" marks a new or unreadable slot, which
					// cannot be loaded.
					currentFile = panels[selectedSlot].info.text.Substring(0, 1);
					isAHit = true;
				}
				else
				{
					currentFile = "\n";
					selectedSlot = -1;
				}
			}
			
			// button setup to see if we are going to actually load anything.
			if(selectedSlot >= 0 && isAHit)
			{
				// do something about the button "heat"/holder|Very primal
				float tick = 5.0f;
				
				LR.SetPosition(0, hit.transform.position + new Vector3(600.0f * cycleSpeed, 0.0f, 2));
				LR.SetPosition(1, hit.transform.position + new Vector3(0.0f + tick, 0.0f, 2));
				LR.SetPosition(2, hit.transform.position + new Vector3(0.0f, 0.0f + tick, 2));
				LR.SetPosition(3, hit.transform.position + new Vector3(0.0f, 160.0f - tick, 2));
				LR.SetPosition(4, hit.transform.position + new Vector3(0.0f + tick, 160.0f, 2));
				LR.SetPosition(5, hit.transform.position + new Vector3(600.0f * cycleSpeed - tick, 160.0f, 2));
				LR.SetPosition(6, hit.transform.position + new Vector3(600.0f * cycleSpeed, 160.0f - tick, 2));
				LR.SetPosition(7, hit.transform.position + new Vector3(600.0f * cycleSpeed, 0.0f + tick, 2));
				LR.SetPosition(8, hit.transform.position + new Vector3(600.0f * cycleSpeed - tick, 0.0f, 2));
				
				// render the line when you select a file
				if(!LR.renderer.enabled && cycleSpeed > 0.0f)
				{
					if(gaudio != null)
					{
						// sound for when you enter a new one
					}
					LR.renderer.enabled = true;
				}
				// not rendering the line when you are not
				if(cycleSpeed == 0.0f)
				{
					LR.renderer.enabled = false;
				}
				
				// if you click and there is a valid file
				if(Input.GetMouseButton(0) && currentFile != "\n")
				{
					// The sound plays only on the first frame of a hold, while the bar is still
					// empty.
					if(cycleSpeed == 0.0f)
					{
						if(gaudio != null)
						{
							gaudio.PlaySFX(21, 1.0f, 0.5f, 0.0f);
						}
					}
					// Holding fills at 2 per second, so a full bar takes about half a second;
					// releasing drains it at 4 per second. Both are clamped to 0..1.
					cycleSpeed = Mathf.Clamp(cycleSpeed + Time.deltaTime * 2, 0.0f, 1.0f);
				}
				else
				{
					cycleSpeed = Mathf.Clamp(cycleSpeed - Time.deltaTime * 4, 0.0f, 1.0f);
				}
				
			}
			else
			{
				LR.renderer.enabled = false;
				cycleSpeed = 0.0f;
				selectedSlot = -1;
				currentFile = "\n";
			}
			
			//if the hovered slot changed, reset the hold
			if(selectedSlot != oldSlot)
			{
				cycleSpeed = 0.0f;
			}

			oldSlot = selectedSlot;
			
			//change the width to better represent the state of the button
			if(cycleSpeed < 1.0f)
			{
				LR.SetWidth(10.0f, 10.0f);
			}
			else
			{
				LR.SetWidth(20.0f, 20.0f);
			}
			
			//Time was up! Do the action (load the file)
			if(oldspeed != cycleSpeed && cycleSpeed == 1.0f && gaudio != null)
			{
				// Sound effect for when you time complete
				gaudio.PlaySFX(21, 1.0f, 1.0f, 0.0f);
				LoadWarning = PGUI.MakeLabel("LOADWARNING", cursor.transform.position + new Vector3(30, 0, 0), "LOADING", 2, 500, false, TextAnchor.MiddleLeft);
				// The short wait lets the LOADING label appear before the file is read.
				yield return new WaitForSeconds(0.1f);
				LoadPagingFile(selectedSlot);
				loaded = true;
			}
			
			oldspeed = cycleSpeed;
			yield return new WaitForSeconds(1.0f / 60.0f);
		}
	}
	
	IEnumerator QuitToOverworld()
	{
		StartCoroutine(CameraTransition(false));

		if(gaudio != null)
		{
			gaudio.PlaySFX(4, 1.0f, 1.0f, 0.2f);
		}
		// The one-second wait outlasts the roughly half-second fade started above before the scene
		// changes.
		yield return new WaitForSeconds(1.0f);
		Application.LoadLevel("Overworld");
	}
	
	IEnumerator QuitToTitlePage()
	{
		StartCoroutine(CameraTransition(false));

		if(gaudio != null)
		{
			gaudio.PlaySFX(4, 1.0f, 1.0f, 0.2f);
		}
		yield return new WaitForSeconds(1.0f);
		Application.LoadLevel("TitlePage");
	}
}

/// <summary>
/// Per-slot holder filled by SetupGUI: panel is the clickable sprite, portrait the textured quad
/// parented to it, and info the text that PopulateSaveSlots fills.
/// </summary>
public class SavePanel
{
	public tk2dSprite panel = null;
	public TextMesh info;
	public TextMesh action;
	public TextMesh clear;
	
	public GameObject portrait;
	
	public SavePanel()
	{
		panel = new tk2dSprite();
		info = new TextMesh();
		action = new TextMesh();
		clear = new TextMesh();
		portrait = new GameObject();
	}
}
