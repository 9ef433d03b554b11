/*
 * Runs the game-over screen: Start caches the shared singletons, swaps the system cursor for a
 * sprite cursor and starts SetupTitleImage, which builds a full-screen background quad, fades its
 * tint, slides in two buttons and types out the game-over text before setting ready. The Start and
 * Load button handlers act only once ready is true; they leave through CloseScene, which slides
 * the buttons off, darkens background and text, then loads a scene picked by an action string,
 * except the location branch of ButtonHandler_Load. Update handles screenshots, the developer-menu
 * toggle drawn by OnGUI, and cursor tracking.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class GameOverScript : MonoBehaviour {
	public static Sprite sprite;
	public static PixelGUI PGUI;
	public static GAudio gaudio;
	public static Effects effects;
	
	public Material titleBGMat;
	
	public Camera cam;
	public int titleSongIndex;

	private Material workingMat;
	private TextMesh versionNumberLabel;
	private tk2dSprite cursor;
	private bool devMode;
	
	/// <summary>
	/// Half the screen in pixels; subtracting it from the camera position maps screen pixels to
	/// world positions centered on the camera, e.g. on 1280x720 a mouse at (640,360) lands at the
	/// camera's x and y.
	/// </summary>
	private Vector3 screenhalf = new Vector3((float)(Screen.width/2), (float)(Screen.height/2), 0f);
	/// <summary>
	/// Index 0 is Return to Title, index 1 is Continue; both slide loops move these.
	/// </summary>
	private GameObject[] mmb = new GameObject[2];
	/// <summary>
	/// Becomes true only at the end of SetupTitleImage, so clicks during the intro animation do
	/// nothing.
	/// </summary>
	private bool ready = false;
	private string debugMessage = string.Empty;
	private TextMesh gameOverText;
	
	private void Start(){
		sprite = Sprite.instance;
		PGUI = PixelGUI.instance;
		gaudio = GAudio.Instance;
		effects = Effects.instance;
		
		Screen.showCursor = false;
		
		cursor = sprite.MakeAnimatedSprite("cursor", cam.transform.position - screenhalf + Input.mousePosition, "ArrowCursorL", 1.0f);

		StartCoroutine(SetupTitleImage());
	}
	
	private void Update(){
		if( Input.GetKeyDown(KeyCode.P) ){
			if(!Directory.Exists(Application.dataPath+"/../Screenshots")){
				Directory.CreateDirectory(Application.dataPath+"/../Screenshots");
			}
			// The next index is the current file count, e.g. three files already present gives
			// GameOver_3.png.
			int count = Directory.GetFiles(Application.dataPath+"/../Screenshots").Length;
			Application.CaptureScreenshot(Application.dataPath+"/../Screenshots/GameOver_"+count+".png");
		}
		if(Input.GetKeyDown(KeyCode.BackQuote)){
			devMode = !devMode;
		}
		
		Screen.showCursor = false;
		
		// Mouse y is measured from the bottom, so it is flipped to Screen.height - y to match this
		// scene's downward-growing world y.
		Vector3 cursorPos = cam.transform.position - screenhalf + new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0.5f);
		cursor.transform.position = cursorPos;
	}
	
	private void OnGUI(){
		if(devMode){
			GUI.Label(new Rect(900,10,400,40), "Developer Menu");
			// Shows whether the intro sequence has finished and the buttons accept clicks.
			GUI.Label(new Rect(900,30,400,40), ready.ToString());
			if(GUI.Button(new Rect(900, 50,300,40), "Map Generator")){
				Application.LoadLevel("MapCreation");
			}
			if(GUI.Button(new Rect(900,100,300,40), "Map Editor")){
				Application.LoadLevel("MapEditor");
			}
			if(GUI.Button(new Rect(900,150,300,40), "Map Explorer")){
				Application.LoadLevel("MapExplore");
			}
			if(GUI.Button(new Rect(900,200,300,40), "Character Creation Ptype")){
				Application.LoadLevel("CharacterCreation2");
			}
			if(GUI.Button(new Rect(900,250,300,40), "Overworld")){
				Application.LoadLevel("Overworld");
			}
		}
	}
	
	public void ButtonHandler(tk2dUIItem u){
		Debug.Log("Button Click");
	}
	
	public void ButtonHandler_Load(tk2dUIItem u){
		if(ready){
			// At this location the current progress is kept and the heroes are revived instead of
			// reloading the autosave.
			if( Paging.page.location == "The Stocks of Lukatt"){
				// The player was sent back to the overworld, but they weren't allowed to leave,
				//	so they were sent back to the MapExplore scene to replay that area.
				Paging.page.heroes[0].incapacitated = false;
				Paging.page.heroes[1].incapacitated = false;
				if(gaudio != null)
					gaudio.PlaySFX(4, 1f,1f, 0f, 0f, 0);
				Application.LoadLevel("MapExplore");
			}
			else{
				// Replaces the whole in-memory progress with the autosave file before heading to
				// the overworld.
				Paging.page = (Progress)EasySerializer.DeserializeObjectFromFile(Application.dataPath+"/../Save/autosave");
				if(gaudio != null)
					gaudio.PlaySFX(4, 1f,1f, 0f, 0f, 0);
				StartCoroutine(CloseScene("overworld"));
			}
		}
	}
	public void ButtonHandler_Start(tk2dUIItem u){
		if(ready){
			if(gaudio != null)
				gaudio.PlaySFX(4, 1f,1f, 0f, 0f, 0);
			StartCoroutine(CloseScene("title"));
			Debug.Log("Start New Game");
		}
	}
	
	
	private IEnumerator CloseScene(string nextAction){
		int[] start = new int[2];
		int[] end = new int[2];
		// Each button's phase starts 0.1 lower than the previous one, so button 1 starts moving
		// 0.1 seconds after button 0; SmoothStep clamps negative phases, holding a button in place
		// until its turn.
		float[] phase = new float[]{0f,-0.1f,-0.2f,-0.3f,-0.4f,-0.5f};
		
		GameObject go = GameObject.Find("TitleBackground");
		Color startCol = go.renderer.material.color;
		
		Color textCol = gameOverText.color;
		
		ParticleSystem DUST = GameObject.Find("DUST").GetComponent<ParticleSystem>();
		// Stronger gravity and no new emission make the existing dust fall away during the exit.
		DUST.gravityModifier = 20f;
		DUST.enableEmission = false;
		
		for(int i=0; i<2; i++){
			// Buttons leave from wherever they currently are, normally x=150 after the intro
			// slide.
			start[i] = (int)mmb[i].transform.position.x;
			end[i] = -300;
		}
		
		// Ends when the later button's phase reaches 1, after roughly 1.1 seconds of frame time.
		while(phase[1] < 1f){
			for(int i=0; i<2; i++){
				int pos = (int)Mathf.SmoothStep(start[i], end[i], phase[i]);
				mmb[i].transform.position = new Vector3(pos, mmb[i].transform.position.y, mmb[i].transform.position.z);
				phase[i] += Time.deltaTime;
			}
			// Background and text are scaled toward black by the first button's phase, keeping
			// full opacity.
			go.renderer.material.color = new Color(startCol.r*(1f-phase[0]),startCol.g*(1f-phase[0]),startCol.b*(1f-phase[0]),1f);
			
			gameOverText.color = new Color(textCol.r*(1f-phase[0]), textCol.g*(1f-phase[0]), textCol.b*(1f-phase[0]),1f);

			yield return new WaitForSeconds(0f);
		}
		yield return new WaitForSeconds(1f);
		
		// Matching ignores case; an action with no match loads nothing after the wait.
		if(nextAction.ToLower() == "quit"){
			Application.Quit();
		}
		if(nextAction.ToLower() == "start"){
			Application.LoadLevel("CharacterCreation3");
		}
		if(nextAction.ToLower() == "create"){
			Application.LoadLevel("CharacterCreationLight");
		}
		if(nextAction.ToLower() == "load"){
			Application.LoadLevel("LoadFiles");
		}
		if(nextAction.ToLower() == "title"){
			Application.LoadLevel("TitlePage");
		}
		if(nextAction.ToLower() == "overworld"){
			Application.LoadLevel("Overworld");
		}
	}

	private IEnumerator SetupTitleImage(){
		debugMessage = "Setting up mesh";
		
		//setup the mesh manually. Note the manual UV mapping and vertex coloring.
		Vector3[] meshVerts = new Vector3[4];
        // A quad in pixel units spanning the whole screen, set back at z=100.
        meshVerts[0] = new Vector3(0,-1,100);
        meshVerts[1] = new Vector3(Screen.width,-1,100);
        meshVerts[2] = new Vector3(0,Screen.height,100);
        meshVerts[3] = new Vector3(Screen.width,Screen.height,100);

		int[] meshTris = new int[6];
       	// Two triangles sharing the 1-2 diagonal cover the quad.
       	meshTris[0] = 0; meshTris[1] = 2; meshTris[2] = 1;
        meshTris[3] = 1; meshTris[4] = 2; meshTris[5] = 3;

        Vector3[] meshNorms = new Vector3[4];
        meshNorms[0] = Vector3.up;
        meshNorms[1] = Vector3.up;
        meshNorms[2] = Vector3.up;
        meshNorms[3] = Vector3.up;
        
        Vector2[] meshUVs = new Vector2[4];
        // V is flipped relative to y because world y grows downward here, keeping the image
        // upright.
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
		go.AddComponent<MeshRenderer>();

		// A copy, so tinting it below leaves the titleBGMat asset untouched.
		workingMat = new Material(titleBGMat);
		string path = Application.dataPath + "/../Temp/GOS.png";
		Texture2D tex = null;
		if(File.Exists(path)){
			byte[] filedata = File.ReadAllBytes(path);
			// The 2x2 size is a placeholder; LoadImage resizes the texture to the PNG's
			// dimensions. If the file is missing, the material keeps its own texture.
			tex = new Texture2D(2, 2);
			tex.LoadImage(filedata);
		}
		if(tex != null){
			workingMat.mainTexture = tex;
		}
		go.renderer.material = workingMat;
		backgroundMF.mesh = mesh;

		debugMessage += "\nMesh setup complete. Fading in the title image.";

		float fadeSpeed = 0.025f;
		Color startCol = Color.white;
		Color endCol = new Color(0.5f, 0.25f, 0.25f, 1f);
		Color workCol = Color.black;

		if(gaudio != null){
			gaudio.PlayMusic(titleSongIndex, 1f, 0.5f);
		}

		float amt = 0f;
		// Steps of 0.025 every 1/60 second give about 40 steps, roughly two thirds of a second,
		// from white to the dark red tint.
		while(amt < 1f){
			workCol = Color.Lerp(startCol, endCol, amt);
			workingMat.color = workCol;
			amt += fadeSpeed;
			yield return new WaitForSeconds(1f/60f);
		}
		
		// The loop stops just short of 1, so the final tint is set exactly.
		workingMat.color = endCol;

		debugMessage += "\nTitle image fade complete. Creating buttons.";
		
		int left = -300;
		int top = 650;
		int height = 40;

		mmb = new GameObject[2];
		// Buttons are created off-screen at x=-300, 40 pixels apart vertically.
		mmb[0] = PGUI.MakeMMButton(cam, new Vector2(left, top), "Return to Title");
		tk2dUIItem u = mmb[0].GetComponent<tk2dUIItem>();
		u.OnClickUIItem += ButtonHandler_Start;
		top += height;
		mmb[1] = PGUI.MakeMMButton(cam, new Vector2(left, top), "Continue");
		u = mmb[1].GetComponent<tk2dUIItem>();
		u.OnClickUIItem += ButtonHandler_Load;
		top += height;

		debugMessage += "\nButton creation complete. Sliding buttons into frame.";

		int pos = left;
		float[] phase = new float[]{0f,-0.1f,-0.2f,-0.3f,-0.4f,-0.5f};
		// Same staggered timing as in CloseScene, sliding each button from -300 to 150.
		while(phase[1] < 1f){
			for(int i=0; i<2; i++){
				pos = (int)Mathf.SmoothStep(left, 150, phase[i]);
				mmb[i].transform.position = new Vector3(pos, mmb[i].transform.position.y, mmb[i].transform.position.z);
				phase[i] += Time.deltaTime;
			}
			yield return new WaitForSeconds(0f);
		}

		string str = string.Empty;
		try{
			// If the progress or its first hero is unavailable, the fallback text is used instead.
			str = Paging.page.heroes[0].name+" is dead.\nJustice has been served.";
		}catch{
			str = "Game\nOver";
		}
		gameOverText = PGUI.MakeLabel("GOtext", new Vector3(640f,360f,10f), str, 3, 800, true, TextAnchor.MiddleCenter);
		gameOverText.alignment = TextAlignment.Center;
		gameOverText.color = new Color(0.8f,0.5f,0.5f,1f);
		string subst = string.Empty;
		bool carriage = false;
		// Reveals one more character every 0.05 seconds; until the first newline appears, a
		// newline and a space are appended so the label already spans two lines.
		for(int i=1; i<=str.Length; i++){
			subst = str.Substring(0,i);
			if(subst.Substring(subst.Length-1,1) == "\n"){
				carriage = true;
			}
			if(!carriage){
				subst += "\n ";
			}
			gameOverText.text = subst;
			yield return new WaitForSeconds(0.05f);
		}
		
		debugMessage += "\nButton sliding complete. Game Over screen successfully created.";

		// Set only after the text is fully typed, which is when the buttons start responding.
		ready = true;
	}
}
