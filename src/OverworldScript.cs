/*
 * Runs the overworld map: it loads the world layout and the save's location states, draws the map,
 * icons and link lines, and lets the player zoom and pan, walk a hero marker between linked
 * locations, claim a stronghold, or leave for other scenes. Start sets the order: party and
 * manpower, then the marker sprite, the location lists, the permanent link lines that also fill
 * validLocations, then the long-running coroutines. Update and those coroutines cooperate only
 * through shared fields such as selectedUsedMap, CameraZoomed, CameraIsMoving, IndicatorIsMoving,
 * moveallowed and killd. With editMode set, clicks place, link and remove locations instead.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class OverworldScript : MonoBehaviour 
{
	/// <summary>
	/// The four service references are static and are refreshed from each service's instance in
	/// Start, so every coroutine here can use them directly; PrepareEditTools already relies on
	/// sprite being set by then.
	/// </summary>
	public static Sprite sprite;
	public static PixelGUI PGUI;
	public static GAudio gaudio;
	public static Effects effects;
	public Material[] mats;
	/// <summary>
	/// Screen area in which clicks count, tested by ValidMouse. Update rebuilds it every frame: the
	/// full screen normally, or in edit mode a rectangle inset 160 pixels left and right and 52 top
	/// and bottom, so clicks on the side list and toolbar don't reach the map.
	/// </summary>
	private Rect mouseRegion = new Rect(0, 0, Screen.width, Screen.height);
	public Camera cam;
	public GUISkin skin;
	/// <summary>
	/// Half the screen size, captured when the component is constructed; ZoomIn and ZoomTo subtract
	/// it to turn a screen point into an offset from the centre, so a later resolution change is
	/// not picked up here.
	/// </summary>
	private Vector2 screenHalf = new Vector2(Screen.width / 2, Screen.height / 2);
	/// <summary>
	/// Camera pan bounds: x is clamped to ±320 and y to ±180 by panning, ZoomTo and ZoomToCoords,
	/// and ZoomIn clamps its offset to the same values, half of the ±640 by ±360 map plane built in
	/// CreateMap.
	/// </summary>
	private Vector2 camLimit = new Vector2(320, 180);
	private bool CameraIsMoving = false;
	private bool CameraZoomed = false;
	public Texture2D largeIcons;
	/// <summary>
	/// Edit palette; PrepareEditTools replaces this with one enlarged texture per icon, and the
	/// icon number stored on each location indexes it in RefreshLists.
	/// </summary>
	private Texture2D[] paletteIcons = new Texture2D[10];
	private int selectedIcon = 0;
	private bool editMode = false;
	/// <summary>
	/// unusedMaps and usedMaps are array snapshots of the two working lists, rebuilt only by
	/// RefreshLists; the GUI grid and the Array.IndexOf lookups read the arrays, so every change to
	/// a working list must be followed by RefreshLists to keep the indices aligned.
	/// </summary>
	private string[] unusedMaps;
	private List<string> unusedMapsWorking = new List<string>();
	/// <summary>
	/// Locations placed on the map. selectedUsedMap indexes it, and many methods index it without
	/// checking, so it is expected to be non-empty during play. Each entry's link list holds
	/// neighbour coordinates, not indices, and is resolved back to indices by coordinate comparison
	/// wherever it is used.
	/// </summary>
	private List<LocationData> usedMapsWorking = new List<LocationData>();
	private Texture2D[] usedIcons;
	private string[] usedMaps;
	private int selectedUnusedMap = 0;
	private int selectedUsedMap = 0;
	/// <summary>
	/// Starts at -1 so the first Update sees a changed selection and draws the highlighted links
	/// for the starting location.
	/// </summary>
	private int oldSelectedUsedMap = -1;
	private Vector2 unusedMapScroll = Vector2.zero;
	private Vector2 usedMapScroll = Vector2.zero;
	public Material LRMat;
	public Material cameraTransition;
	public Material helpScreen;
	private GameObject transitionGel;
	/// <summary>
	/// World layout; replaced by the deserialised world file in LoadCoreFiles when that file
	/// exists, and read by ProcessRepopulation to place its effects.
	/// </summary>
	private WorldData WDBase = new WorldData();
	/// <summary>
	/// Shared factor: the extra share of cloud drift given to the shadow layer, the vertical scale
	/// of the transition quad, how far the info panel slides away, and the seconds per 365 units of
	/// the distance-based pans.
	/// </summary>
	private const float timeFactor = 0.6f;
	/// <summary>
	/// Hero marker on the map; this placeholder is replaced by an animated sprite in
	/// PrepareEditTools. Update pins it onto the selected location whenever IndicatorIsMoving is
	/// false.
	/// </summary>
	private tk2dSprite indicator = new tk2dSprite();
	/// <summary>
	/// IndicatorIsMoving is true while MoveTo animates; Update then ignores the hotspot buttons and
	/// play-mode map clicks and stops pinning the marker. CameraIsPanning is set from keyboard axes
	/// on each zoomed frame and makes the info panel slide away.
	/// </summary>
	private bool IndicatorIsMoving = false;
	private bool CameraIsPanning = false;
	/// <summary>
	/// LR holds the permanent network lines from LayoutLineRenderer, cleared only by
	/// ClearLineRenderer; TLR holds the highlighted lines of the selected location, which
	/// UpdateLineRenderer destroys and rebuilds on each call.
	/// </summary>
	private List<LineRenderer> LR = new List<LineRenderer>();
	private List<LineRenderer> TLR = new List<LineRenderer>();// temporary Line Renderers
	public Material baseMat;
	/// <summary>
	/// Descriptions loaded from the codex file; UpdateInfoPanel matches entries to locations by
	/// name for text, capacity and average distance.
	/// </summary>
	private List<DungeonDescription> codex = new List<DungeonDescription>();
	/// <summary>
	/// Parent of all location icon sprites, so edit mode can re-enable every icon in one pass.
	/// </summary>
	private GameObject mapIcons;
	/// <summary>
	/// Sum from CalculateManpower, computed once in Start and compared with upkeep in the info
	/// panel.
	/// </summary>
	private int manpower = 0;
	private int capacity = 0;
	private TextMesh strongholdButton;
	private TextMesh quitButton;
	/// <summary>
	/// False while CameraTransition runs; it blocks panning, F5/Escape, EnterLevel and single-hop
	/// MoveTo until the fade finishes.
	/// </summary>
	private bool moveallowed = true;

	// Use this for initialization
	private void Start () 
	{
		// The services must be fetched before PrepareEditTools, which creates the marker through
		// sprite.
		sprite = Sprite.instance;
		PGUI = PixelGUI.instance;
		gaudio = GAudio.Instance;
		effects = Effects.instance;
		
		// Created before LoadCoreFiles, which parents the icon sprites to it.
		mapIcons = new GameObject();
		
		SortParty();
		CalculateManpower();
		
		PrepareEditTools();
		
		// LoadCoreFiles must run before LayoutLineRenderer, which walks usedMapsWorking and fills
		// validLocations; UpdateLineRenderer and UpdateInfoPanel depend on both.
		LoadCoreFiles();
		
		LayoutLineRenderer();
		
		// CreateMap, UpdateHelpPage and UpdateInfoPanel loop for the rest of the scene,
		// QuitToTitlePage loops until the player holds the quit button, and CameraTransition
		// starts by clearing moveallowed so input waits for the fade-in.
		StartCoroutine(CreateMap());
		
		StartCoroutine(CameraTransition());
		
		StartCoroutine(UpdateHelpPage());
		
		StartCoroutine(UpdateInfoPanel());
		
		StartCoroutine(ProcessRepopulation());
		
		StartCoroutine(QuitToTitlePage());
	}
	
	// Update is called once per frame
	private bool killd = false;
	/// <summary>
	/// Handles all per-frame input. The killd flag just above is set once the scene is being left
	/// (by EnterLevel or an outgoing CameraTransition); it shuts off the hotspot buttons and
	/// panning, and EnterLevel checks it so it runs once. Map clicks are converted to tile
	/// coordinates once per frame and reused by the edit-mode and play-mode branches.
	/// </summary>
	private void Update () 
	{
		if(Input.GetKeyDown(KeyCode.P))
		{
			if(!Directory.Exists(Application.dataPath + "/../Screenshots"))
			{
				Directory.CreateDirectory(Application.dataPath + "/../Screenshots");
			}
			// Screenshot named from the first party slot and the page's play time; the folder sits
			// beside the data folder and is created on first use.
			Application.CaptureScreenshot(Application.dataPath + "/../Screenshots/" + Paging.page.party[0] + "_" + Paging.page.time + ".png");
		}
	
		// Hotspots are fixed pixel rectangles in mouse coordinates, so they don't move with
		// resolution. Some overlap: the area with x above 1126 and y below 63 covers the exit
		// rectangle and part of the party-page one. The else-if chain below settles that by order:
		// save screen, party page, entering the location, walking to a stronghold, then claiming
		// one.
		bool isOverExit = Gmath.ClickRect(Input.mousePosition, new Rect(1200, 0, 66, 32));
		bool isOverStatus = false;
		bool isOverParty = false;
		bool isOverStronghold = Gmath.ClickRect(Input.mousePosition, new Rect(1100, 0, 78, 32));
		bool isOverEnter = Gmath.ClickRect(Input.mousePosition, new Rect(500, 0, 280, 32));
		if(Input.mousePosition.x > 1126)
		{
			if(Input.mousePosition.y < 63)
			{
				isOverStatus = true;
			}
		}
		if(Input.mousePosition.x > 1110 && Input.mousePosition.x < 1254 && Input.mousePosition.y > 80 && Input.mousePosition.y < 132)
		{
			isOverParty = true;
		}
		if(!this.killd && !this.IndicatorIsMoving)
		{
			if(isOverExit)
			{
				if(Input.GetMouseButtonDown(0))
				{
					// The started transition sets killd before its first wait, so from the next
					// frame this whole block stops responding and no second exit can start.
					StartCoroutine("QuitToSavePage");
				}
			}
			else if(isOverStronghold)
			{
				if(Input.GetMouseButtonDown(0))
				{
					StartCoroutine("QuitToPartyPage");
				}
			}
			else if(isOverStatus)
			{
				// Entering needs the Enter Location label visible, which UpdateInfoPanel hides for
				// the status it labels Dangerous, and the camera zoomed in.
				if(Input.GetMouseButtonDown(0) && GameObject.Find("EnterLocation").GetComponent<TextMesh>().renderer.enabled)
				{
					if(this.CameraZoomed)
					{
						StartCoroutine("EnterLevel");
					}
				}
			}
			else if(isOverEnter && Input.GetMouseButtonDown(0))
			{
				// look for a stronghold
				bool foundStronghold = false;
				string strongholdLocation = string.Empty;
				// Only the first entry with status 3 is used; the claim branch demotes every
				// status 3 entry before promoting the new one, so claims made here leave a single
				// one.
				foreach(LocationPagingData lpd in Paging.page.locationState)
				{
					if(lpd.status == 3)
					{
						foundStronghold = true;
						strongholdLocation = lpd.name;
						break;
					}
				}
				// choose to enter the stronghold
				if(foundStronghold)
				{
					// already there
					// enter level
					if(this.usedMapsWorking[this.selectedUsedMap].name == strongholdLocation)
					{
						StartCoroutine("EnterLevel");
					}
					// move to and enter the stronghold
					else
					{
						for(int i=0; i<this.usedMapsWorking.Count; i++)
						{
							LocationData ld = this.usedMapsWorking[i];
							if(ld.name == strongholdLocation)
							{
								// The path comes back destination first and current location last,
								// and MoveTo consumes it from the back. Paging.page.location is
								// set before the walk finishes, and the whole path length, start
								// and end included, is added to stepsTaken.
								List<int> steps = this.CalculateSteps(this.selectedUsedMap, i);
								this.stepsTaken += steps.Count;
								StartCoroutine(MoveTo(ld.coordinates, i, steps));
								Paging.page.location = ld.name;
								break;
							}
						}
					}
				}
			}
			else if(isOverParty)
			{
				// The claim button is only visible when UpdateInfoPanel found enough capacity and
				// manpower for the selected location.
				if(Input.GetMouseButtonDown(0) && this.strongholdButton.renderer.enabled)
				{
					// revert stronghold status
					for(int i=0; i<Paging.page.locationState.Count; i++)
					{
						// Status 3 is cleared to 2 in both the page state and the working location
						// list, keeping the two in step before the new location is promoted.
						if(Paging.page.locationState[i].status == 3)
						{
							Paging.page.locationState[i].status = 2;
						}
					}
					for(int i=0; i<this.usedMapsWorking.Count; i++)
					{
						if(this.usedMapsWorking[i].status == 3)
						{
							this.usedMapsWorking[i].status = 2;
						}
					}
					// destroy clear stronghold billboard
					UnityEngine.GameObject.Destroy(GameObject.Find("House"));
					UnityEngine.GameObject.Destroy(GameObject.Find("Flag"));
					
					// play sounds
					Vector3 target;
					gaudio.PlaySFX(42, 0.8f, 0.8f, 0.0f, 0.0f, 1);
					// The new house and flag are placed relative to the marker, which sits on the
					// selected location; BlinkIndicator then hides the hero for 1.5 seconds before
					// fading it back.
					target = this.indicator.transform.position + new Vector3(0.0f, 0.0f, -1.0f) + new Vector3(0.0f, 4, 0.0f);
					sprite.MakeAnimatedSprite("House", new Vector3(target.x-1, target.y + 0, 618.0f), "BuildAHouse", 0.5f);
					Vector3 fp = sprite.MakeAnimatedSprite("Flag", new Vector3(target.x - 8, target.y - 16, 617.9f), "StrongholdFlag", 0.5f).transform.position;
					effects.spawnEffect(0, fp + new Vector3(8, 8), false, false);
					StartCoroutine("BlinkIndicator");
					this.usedMapsWorking[this.selectedUsedMap].status = 3;
					for(int i=0; i<Paging.page.locationState.Count; i++)
					{
						if(Paging.page.locationState[i].name == this.usedMapsWorking[this.selectedUsedMap].name)
						{
							Paging.page.locationState[i].status = 3;
						}
					}
					// strongholdsHeld counts claims; it is not lowered when the previous
					// stronghold is demoted above.
					Paging.page.strongholdsHeld += 1;
				}
			}
			else 
			{
				// Zoom toggles apply only when no zoom is running and the mouse is inside
				// mouseRegion. CameraZoomed changes only when a zoom finishes, so the zoom-out and
				// zoom-in checks can't both fire in one frame.
				if(!this.CameraIsMoving && this.ValidMouse())
				{
					if(this.CameraZoomed)
					{
						if(Input.GetKeyDown(KeyCode.Z) || Input.GetAxis("Mouse ScrollWheel") < 0.0f || Input.GetKeyDown(KeyCode.PageDown) || Input.GetMouseButtonDown(1))
						{
							StartCoroutine("ZoomOut", 0.7f);
						}
					}
					if(!this.CameraZoomed)
					{
						if(Input.GetKeyDown(KeyCode.Z) || Input.GetMouseButtonDown(0) || Input.GetAxis("Mouse ScrollWheel") > 0.0f || Input.GetKeyDown(KeyCode.PageUp))
						{
							// This rectangle is the quit-to-title button, which QuitToTitlePage
							// watches while zoomed out; excluding it keeps a held click there from
							// zooming in.
							Rect exceptRect = new Rect(16, 0, 168, 32);
							if(!Gmath.ClickRect(Input.mousePosition, exceptRect))
							{
								StartCoroutine("ZoomIn", 0.7f);
							}
						}
					}
				}
			}
			// Panning moves 4 units per frame at full axis input with y inverted, then clamps x
			// and y to camLimit and z to 0–310. It is suspended while the mouse is over the claim
			// or return buttons.
			if(!this.CameraIsMoving && this.CameraZoomed && this.moveallowed && !isOverParty && !isOverEnter)
			{
				Vector2 camOffset = new Vector2(Input.GetAxis("Horizontal") * 4, Input.GetAxis("Vertical") * -4);
				if(camOffset == Vector2.zero)
				{
					this.CameraIsPanning = false;
				}
				else 
				{
					this.CameraIsPanning = true;
				}
				this.cam.transform.Translate(new Vector3(camOffset.x, camOffset.y, 0.0f));
				this.cam.transform.position = new Vector3(Mathf.Clamp(this.cam.transform.position.x, this.camLimit.x * -1.0f, this.camLimit.x), Mathf.Clamp(this.cam.transform.position.y, this.camLimit.y * -1.0f, this.camLimit.y), Mathf.Clamp(this.cam.transform.position.z, 0.0f, 310.0f));
			}
		}
		if(!this.editMode)
		{
			this.mouseRegion = new Rect(0, 0, Screen.width, Screen.height);
		}
		else 
		{
			this.mouseRegion = new Rect(160, 52, Screen.width - 320, Screen.height - 104);
		}
		
		
		// Back-quote in edit mode reveals every icon, gives each placed location lacking a page
		// state entry one with status 0, turns every status 2 into 5, and redraws the highlighted
		// links; demo builds skip it.
		if(Input.GetKeyDown(KeyCode.BackQuote) && !Paging.isDemo && this.editMode)
		{
			tk2dSprite[] icons = this.mapIcons.GetComponentsInChildren<tk2dSprite>();
			foreach(tk2dSprite icon in icons)
			{
				icon.renderer.enabled = true;
			}
			foreach(LocationData ld in this.usedMapsWorking)
			{
				bool foundValidStatus = false;
				foreach(LocationPagingData lpd in Paging.page.locationState)
				{
					if(lpd.name == ld.name)
					{
						foundValidStatus = true;
						break;
					}
				}
				if(!foundValidStatus)
				{
					LocationPagingData lpd = new LocationPagingData();
					lpd.name = ld.name;
					lpd.status = 0;
					Paging.page.locationState.Add(lpd);
				}
			}
			for(int i=0; i<Paging.page.locationState.Count; i++)
			{
				if(Paging.page.locationState[i].status == 2)
				{
					Paging.page.locationState[i].status = 5;
				}
			}
			this.UpdateLineRenderer(this.usedMapsWorking[selectedUsedMap]);
		}
		// F5 and Escape leave for the save screen even while zoomed, walking or after killd is
		// set, but only once the fade-in has finished.
		if((Input.GetKeyDown(KeyCode.F5) || Input.GetKeyDown(KeyCode.Escape)) && this.moveallowed)
		{
			StartCoroutine("QuitToSavePage");
		}
		// (-1, -1) means no map tile was clicked this frame; edit-mode placement checks for it.
		Vector2 newMap = new Vector2(-1, -1);
		if(Input.GetMouseButtonDown(0) && this.ValidMouse())
		{
			RaycastHit hit = new RaycastHit();
			Ray ray = this.cam.ScreenPointToRay(Input.mousePosition);
			// A miss, or a hit on anything but a textured mesh collider, returns from Update at
			// once, which also skips the marker pinning, link refresh and page time increment for
			// that frame.
			if(!Physics.Raycast(ray, out hit))
			{
				return;
			}
			Renderer rend = hit.collider.renderer;
			MeshCollider meshCollider = hit.collider as MeshCollider;
			if (rend == null || rend.sharedMaterial == null || rend.sharedMaterial.mainTexture == null || meshCollider == null)
			{
				return;
			}
			Texture2D tex = (Texture2D)rend.material.mainTexture;
			Vector2 rayTexcoord = hit.textureCoord;
			// Texture coordinates become 16-pixel tile indices, with y counted from the top of the
			// texture. For a 1280×720 texture and a hit at (0.5, 0.5): x = 640 / 16 = 40 and y =
			// (720 − 360) / 16 = 22, integer division dropping the remainder.
			rayTexcoord.x = Mathf.RoundToInt(rayTexcoord.x * tex.width)/16;
			rayTexcoord.y = Mathf.RoundToInt(tex.height - (rayTexcoord.y * tex.height))/16;
			newMap = rayTexcoord;
		}
		if(editMode)
		{
			bool addNew = true;
			// In edit mode a click on an existing location's tile links, removes or selects it
			// depending on the modifier held; a click on an empty tile falls through to placement
			// below.
			if(Input.GetMouseButtonDown(0) && this.ValidMouse() && this.usedMaps != null && this.usedMaps.Length > 0 && this.usedMapsWorking != null && this.usedMapsWorking.Count > 0)
			{
				Vec2 hitCoord = new Vec2();
				hitCoord.x = (int)newMap.x;
				hitCoord.y = (int)newMap.y;
				for(int i=0; i<this.usedMapsWorking.Count; i++)
				{
					LocationData ld = this.usedMapsWorking[i];
					if(ld.coordinates != null)
					{
						if(ld.coordinates.x == hitCoord.x && ld.coordinates.y == hitCoord.y)
						{
							addNew = false;
							if(Input.GetKey(KeyCode.LeftShift))
							{
								// Links are stored on both locations as coordinates; the duplicate
								// check only looks at the selected side, relying on links always
								// being added in pairs here.
								bool alreadyLinked = false;
								foreach(Vec2 v in this.usedMapsWorking[this.selectedUsedMap].link)
								{
									if(v.x == ld.coordinates.x && v.y == ld.coordinates.y)
									{
										alreadyLinked = true;
									}
								}
								if(!alreadyLinked)
								{
									this.usedMapsWorking[this.selectedUsedMap].link.Add(ld.coordinates);
									ld.link.Add(this.usedMapsWorking[selectedUsedMap].coordinates);
									Debug.Log("Established a link between " + this.usedMapsWorking[this.selectedUsedMap].name + " and " + ld.name);
									ClearLineRenderer();
									this.RefreshLists();
									UpdateLineRenderer(this.usedMapsWorking[selectedUsedMap]);
								}
							}
							else if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
							{
								// The removal index comes from the usedMaps snapshot, which
								// matches usedMapsWorking only if RefreshLists ran after the last
								// change. Every link pointing at the removed coordinates is
								// stripped from all locations before removal, and the selection is
								// clamped to the new count.
								int temp = Array.IndexOf(this.usedMaps, ld.name);
								UnityEngine.GameObject.Destroy(GameObject.Find(this.usedMapsWorking[temp].name));
								this.unusedMapsWorking.Add(this.usedMapsWorking[temp].name);
								Vec2 cv = this.usedMapsWorking[temp].coordinates;
								foreach(LocationData xld in this.usedMapsWorking)
								{
									for(int i1=xld.link.Count-1;i1>=0;i1--)
									{
										Vec2 lv = xld.link[i1];
										if(lv.x == cv.x && lv.y == cv.y)
										{
											xld.link.RemoveAt(i1);
										}
									}
								}
								this.selectedUnusedMap = Mathf.Clamp(this.unusedMaps.Length - 1, 0, 999);
								this.usedMapsWorking.RemoveAt(temp);
								ClearLineRenderer();
								this.RefreshLists();
								this.selectedUsedMap = Mathf.Clamp(this.selectedUsedMap, 0, this.usedMaps.Length - 1);
								UpdateLineRenderer(this.usedMapsWorking[selectedUsedMap]);
							}
							else
							{
								// A plain click only changes the selection and page location; no
								// path check or walking animation happens in edit mode.
								this.selectedUsedMap = Array.IndexOf(this.usedMaps, ld.name);
								Paging.page.location = this.usedMapsWorking[selectedUsedMap].name;
								Debug.Log("Moving to " + ld.name);
							}
						}
					}
				}
			}
			
			// S forces the selected location's state to 2, the value ProcessRepopulation counts
			// down from and the claim check in UpdateInfoPanel requires.
			if(Input.GetKeyDown(KeyCode.S))
			{
				// Clear the location
				for(int i=0; i<Paging.page.locationState.Count; i++)
				{
					LocationPagingData lpd = Paging.page.locationState[i];
					if(lpd.name == this.usedMapsWorking[this.selectedUsedMap].name)
					{
						Paging.page.locationState[i].status = 2;
					}
				}
			}
			
			// Placement needs no existing location on that tile and at least one unused map. The
			// selected unused name, reset to index 0 if out of range, moves into usedMapsWorking
			// with the current palette icon and gets a sprite at its tile, given 210 plus the icon
			// index as LoadCoreFiles does.
			if(addNew && newMap != new Vector2(-1, -1) && this.unusedMaps.Length > 0)
			{
				LocationData nld = new LocationData();
				if(!Gmath.CheckRange(this.selectedUnusedMap, 0.0f, this.unusedMaps.Length, false))
				{
					this.selectedUnusedMap = 0;
				}
				nld.name = this.unusedMaps[this.selectedUnusedMap];
				nld.icon = this.selectedIcon;
				nld.coordinates.x = (int)newMap.x;
				nld.coordinates.y = (int)newMap.y;
				this.usedMapsWorking.Add(nld);
				this.unusedMapsWorking.RemoveAt(this.selectedUnusedMap);
				sprite.MakeSprite(nld.name, new Vector3((newMap.x * 16) - 640, (newMap.y * 16) - 360, 619.0f), 7, 210 + nld.icon, Color.white, 0.5f).transform.parent = this.mapIcons.transform;
				this.RefreshLists();
			}
			// Keeps the selection inside the list after removals.
			if(this.selectedUsedMap >= this.usedMapsWorking.Count)
			{
				this.selectedUsedMap = 0;
			}
		}
		
		// Outside edit mode, a click moves the hero only when zoomed in and not already walking.
		// The target is matched by tile coordinates, CalculateSteps finds a route over known
		// locations, and an empty result means no route, so nothing moves.
		if(!editMode && Input.GetMouseButtonDown(0) && this.CameraZoomed && !this.IndicatorIsMoving)
		{
			if(this.ValidMouse() && this.usedMaps != null && this.usedMaps.Length > 0 && this.usedMapsWorking != null && this.usedMapsWorking.Count > 0)
			{
				Vec2 hitCoord = new Vec2();
				hitCoord.x = (int)newMap.x;
				hitCoord.y = (int)newMap.y;
				LocationData start = this.usedMapsWorking[this.selectedUsedMap];
				for(int i=0; i<this.usedMapsWorking.Count; i++)
				{
					LocationData ld = this.usedMapsWorking[i];
					if(ld.coordinates != null)
					{
						if(ld.coordinates.x == hitCoord.x && ld.coordinates.y == hitCoord.y)
						{
							List<int> steps = this.CalculateSteps(this.selectedUsedMap, i);
							this.stepsTaken += steps.Count;
							if(steps.Count > 0)
							{
								StartCoroutine(MoveTo(ld.coordinates, i, steps));
								Paging.page.location = ld.name;
							}
							break;
						}
					}
				}
			}
		}
		// While not walking, the marker is pinned to the selected tile: tile (x, y) maps to world
		// (16x − 640, 16y − 360), plus a (10, 4) nudge, at z 617. Tile (40, 22) lands at (10, −4).
		if(this.usedMapsWorking.Count > 0 && this.selectedUsedMap >= 0 && !this.IndicatorIsMoving)
		{
			Vec2 target = this.usedMapsWorking[this.selectedUsedMap].coordinates;
			this.indicator.transform.position = new Vector3((target.x * 16) - 640 + 10, (target.y * 16) - 360 + 4, 617.0f);
		}
		// Highlighted links are redrawn only when the selection changed since last frame, which
		// covers changes made by MoveTo and by edit-mode clicks.
		if(this.usedMapsWorking.Count > 0 && selectedUsedMap != this.oldSelectedUsedMap)
		{
			this.UpdateLineRenderer(this.usedMapsWorking[this.selectedUsedMap]);
		}
		this.oldSelectedUsedMap = this.selectedUsedMap;
		// Play time accumulates in seconds and also names screenshots; it only advances on frames
		// that reach this point.
		Paging.page.time += Time.deltaTime;
	}
	/// <summary>
	/// Lists map files in the folder under the data path and returns bare names. The directory is
	/// cut at '/' or '\\', and a 4-character extension is removed.
	/// </summary>
	private string[] PopulateFilesList(string path)
	{
		if(!Directory.Exists(Application.dataPath + path))
		{
			Directory.CreateDirectory(Application.dataPath + path);
		}
		string[] files = Directory.GetFiles(Application.dataPath + path);
		for(int i=0; i<files.Length; i++)
		{
			string[] temp = files[i].Split('/', '\\');
			files[i] = temp[temp.Length - 1];
			// For example "cave.map" becomes "cave".
			files[i] = files[i].Substring(0, files[i].Length - 4);
		}
		return files;
	}
	private void OnGUI()
	{
		// Immediate-mode GUI used only in edit mode: the palette toolbar sets selectedIcon for the
		// next placed location, and the button writes the layout with SaveWorldData.
		GUI.skin = this.skin;
		int offsetY = 10;
		int lineHeight = 20;
		int offsetX = 10;
		
		string debug = string.Empty;
		if(editMode)
		{
			this.selectedIcon = GUI.Toolbar(new Rect(offsetX, offsetY, this.paletteIcons.Length * 32, 32), this.selectedIcon, this.paletteIcons);
			if(GUI.Button(new Rect(340, offsetY, 120, 32), "Save World Data"))
			{
				this.SaveWorldData();
			}
			offsetY += 40;
			bool linkMode = false;
			if(Input.GetKey(KeyCode.LeftShift))
			{
				linkMode = true;
			}
			string temp = string.Empty;
			if(linkMode)
			{
				temp = "PLACING CONNECTIONS TO " + this.usedMapsWorking[this.selectedUsedMap].name;
			}
			GUI.Label(new Rect(offsetX, offsetY, 1280, lineHeight), "Edit Mode On " + temp);
			offsetY += lineHeight;
			// The left list is a one-column selection grid over the unusedMaps snapshot, 16 pixels
			// per row; its index feeds placement in Update.
			this.unusedMapScroll = GUI.BeginScrollView(new Rect(offsetX, offsetY, 160, 700 - offsetY), this.unusedMapScroll, new Rect(offsetX, offsetY, 140, this.unusedMaps.Length * 16));
			this.selectedUnusedMap = GUI.SelectionGrid(new Rect(offsetX, offsetY, 140, this.unusedMaps.Length * 16), this.selectedUnusedMap, this.unusedMaps, 1);
			GUI.EndScrollView();
			if(this.CameraZoomed && !this.CameraIsMoving)
			{
				foreach(LocationData ld in this.usedMapsWorking)
				{
					string temp1 = ld.name;
					Vec2 temp2 = ld.coordinates;
					// Labels each placed location by converting its tile position to GUI pixels:
					// 16 world units per tile scaled by 2.015 and shifted by the camera position
					// plus (320, 180), drawn only while zoomed and still.
					float ratio = 2.015f;
					float tX = (temp2.x * 16 * ratio) - ((this.cam.transform.position.x + 320) * ratio) + 32;
					float tY = (temp2.y * 16 * ratio);
					GUI.Label(new Rect(tX, tY - ((this.cam.transform.position.y + 180) * ratio) + 16, 120, 20), temp1);
				}
			}
			// Debug text listing each hero's trust to two decimals, followed by the page's
			// conversation field.
			if(Paging.page.heroes != null)
			{
				debug = string.Empty;
				foreach(SavedHero h in Paging.page.heroes)
				{
					debug = debug + h.name + " trust " + h.trust.ToString("0.00") + "\n";
				}
				debug = debug + "\n" + Paging.page.conversationWith;
				GUI.Label(new Rect(400, 20, 200, 700), debug);
			}
		}
	}
	/// <summary>
	/// Cuts ten 16×16 icons from a row of largeIcons separated by one-pixel gutters (icon i starts
	/// at x = 17i + 1, y = 1, so icon 2 starts at x = 35) and copies each pixel into a 2×2 block of
	/// a 32×32 texture.
	/// </summary>
	private void PrepareEditTools()
	{
		List<Texture2D> temp = new List<Texture2D>();
		for(int i=0, j=10; i<j; i++)
		{
			int width = 16;
			int height = 16;
			
			int offsetX = i * (width + 1) + 1;
			int offsetY = height + 1;
			
			Color[] colors = new Color[width * height];
			colors = this.largeIcons.GetPixels(offsetX, offsetY - height, width, height);
			Texture2D t2 = new Texture2D(width * 2, height * 2);
			for(int k=0; k<16; k++)
			{
				for(int l=0; l<16; l++)
				{
					Color target = colors[(l + k * 16)];
					t2.SetPixel(l * 2, k * 2, target);
					t2.SetPixel(l * 2 + 1, k * 2, target);
					t2.SetPixel(l * 2 , k * 2 + 1, target);
					t2.SetPixel(l * 2 + 1, k * 2 + 1, target);
				}
			}
			// Apply uploads the SetPixel changes so the toolbar shows them.
			t2.Apply();
			temp.Add(t2);
		}
		
		this.paletteIcons = new Texture2D[temp.Count];
		for(int i=0; i<this.paletteIcons.Length; i++)
		{
			this.paletteIcons[i] = temp[i];
		}
		// The marker is created here, so this must run after the static sprite reference is set
		// and before anything positions the marker.
		this.indicator = sprite.MakeAnimatedSprite("indicator", new Vector3(0, 0, 617.0f), "OverworldHero", 0.5f);
	}
	/// <summary>
	/// Rebuilds the three snapshot arrays from the working lists. usedIcons picks the palette
	/// texture by each location's icon value, which therefore must be below the palette count of
	/// ten.
	/// </summary>
	private void RefreshLists()
	{
		this.unusedMaps = new string[this.unusedMapsWorking.Count];
		this.usedMaps = new string[this.usedMapsWorking.Count];
		this.usedIcons = new Texture2D[this.usedMapsWorking.Count];
		for(int i=0; i<this.unusedMaps.Length; i++)
		{
			this.unusedMaps[i] = this.unusedMapsWorking[i];
		}
		for(int i=0; i<this.usedMaps.Length; i++)
		{
			this.usedMaps[i] = this.usedMapsWorking[i].name;
			this.usedIcons[i] = paletteIcons[this.usedMapsWorking[i].icon];
		}
	}
	/// <summary>
	/// Appends every hero name not yet listed to the bnl name file, keeping existing lines and
	/// their order, then replaces the autosave with a serialised copy of the whole page. The name
	/// file must already exist for ReadAllLines to succeed.
	/// </summary>
	private void SavePagingFile()
	{
		string[] temp = File.ReadAllLines(Application.dataPath + "/../Save/bnl");
		List<string> holder = new List<string>();
		foreach(string s in temp)
		{
			holder.Add(s);
		}
		foreach(SavedHero h in Paging.page.heroes)
		{
			if(!holder.Contains(h.name))
			{
				holder.Add(h.name);
			}
		}
		temp = new string[holder.Count];
		for(int i=0; i < holder.Count; i++)
		{
			temp[i] = holder[i];
		}
		File.WriteAllLines(Application.dataPath + "/../Save/bnl", temp);
		// The delete is attempted first with any failure ignored, so a missing autosave doesn't
		// stop the new one from being written.
		try {File.Delete(Application.dataPath + "/../Save/autosave");} catch {}
		EasySerializer.SerializeObjectToFile(Paging.page, Application.dataPath + "/../Save/autosave");
	}
	/// <summary>
	/// Replaces WDBase with every placed location and writes it to the core world file; locations
	/// without links are only logged and are still saved.
	/// </summary>
	private void SaveWorldData()
	{
		WDBase = new WorldData();
		foreach(LocationData l in this.usedMapsWorking)
		{
			if(l.link == null || l.link.Count == 0)
			{
				Debug.Log("The location " + l.name + " is inaccessible.");
			}
			WDBase.Locations.Add(l);
		}
		string path = Application.dataPath + "/../Core/WDBase.bbw";
		EasySerializer.SerializeObjectToFile(WDBase, path);
	}
	
	/// <summary>
	/// Compacts the four party slots: empty names are dropped, the rest shift forward and the tail
	/// is padded with empty strings, so ["A", "", "B", ""] becomes ["A", "B", "", ""]. Reading past
	/// the surviving names throws and the catch leaves the slot empty; names beyond the fourth are
	/// dropped.
	/// </summary>
	private void SortParty()
	{
		List<string> fp = new List<string>();
		foreach(string s in Paging.page.party)
		{
			fp.Add(s);
		}
		Paging.page.party = new string[4];
		for(int i=fp.Count-1; i>=0; i--)
		{
			if(Gmath.StringIsEmpty(fp[i]))
			{
				fp.RemoveAt(i);
			}
		}
		for(int i=0; i<4; i++)
		{
			Paging.page.party[i] = string.Empty;
			try 
			{
				Paging.page.party[i] = fp[i];
			}
			catch{}
		}
	}
	
	/// <summary>
	/// Sums one contribution per hero by alignment: 0 takes the largest of force, guile and magic
	/// times utility; 1 takes utility squared; 2 takes the second-largest of nine products of
	/// force, guile or magic with attack, defense or utility; any other value starts at 0. Bonuses
	/// follow in order: +1000 if guile×utility ≥ 1200, +level×band size if magic×utility ≥ 1200,
	/// then doubling if force×utility ≥ 120.
	/// </summary>
	private void CalculateManpower()
	{
		this.manpower = 0;
		foreach(SavedHero h in Paging.page.heroes)
		{
			int val = 0;
			switch(h.alignment)
			{
				// lawful
				case 0:
					List<int> law = new List<int>();
					law.Add(h.force * h.utility);
					law.Add(h.guile * h.utility);
					law.Add(h.magic * h.utility);
					foreach(int k in law)
					{
						if(k > val)
						{
							val = k;
						}
					}
					break;
				// neutral
				case 1:
					val = (int)Mathf.Pow(h.utility, 2.0f);
					break;
				// chaotic
				case 2:
					List<int> hold = new List<int>();
					hold.Add(h.force * h.attack);
					hold.Add(h.guile * h.attack);
					hold.Add(h.magic * h.attack);
					hold.Add(h.force * h.defense);
					hold.Add(h.guile * h.defense);
					hold.Add(h.magic * h.defense);
					hold.Add(h.force * h.utility);
					hold.Add(h.guile * h.utility);
					hold.Add(h.magic * h.utility);
					hold.Sort();
					// Index 7 of the nine values sorted ascending is the second largest; when the
					// top two are equal it equals the maximum.
					val = hold[7];
					break;
			}
			if(h.guile * h.utility >= 1200)
			{
				val += 1000;
			}
			if(h.magic * h.utility >= 1200)
			{
				val += (int)h.level * Paging.page.heroes.Count;
			}
			// Doubling comes last, so it also doubles the bonuses. Example: alignment 1 with
			// utility 10 and force 15 gives 100, and force × utility = 150 ≥ 120 doubles it to
			// 200.
			if(h.force * h.utility >= 120)
			{
				val *= 2;
			}
			this.manpower += val;
		}
	}
	/// <summary>
	/// Breadth-first search over placed locations by index, expanding every open node each round. A
	/// link is usable when either end passes mapTraversible, and a newly reached node stays open
	/// only if its name has a page state entry. On reaching end it walks cameFrom back through
	/// finished nodes and returns indices end first, start last: S linked to A linked to E gives
	/// [E, A, S]. An exhausted search returns an empty list.
	/// </summary>
	private List<int> CalculateSteps(int start, int end)
	{
		// open nodes and finished nodes (id, came from node id)
		List<pfnode> cnodes = new List<pfnode>();
		List<pfnode> fnodes = new List<pfnode>();
		
		// start evaluation
		pfnode workingNode = new pfnode();
		workingNode.id = start;
		workingNode.cameFrom = -1;
		workingNode.link = new List<int>();
		bool traversible = mapTraversible(workingNode.id);
		// Link coordinates are resolved to indices by scanning usedMapsWorking; the first location
		// found at a coordinate is taken.
		foreach(Vec2 v in this.usedMapsWorking[start].link)
		{
			for(int j=0; j<this.usedMapsWorking.Count; j++)
			{
				if(this.usedMapsWorking[j].coordinates.x == v.x && this.usedMapsWorking[j].coordinates.y == v.y)
				{
					if(traversible || mapTraversible(j))
					{
						workingNode.link.Add(j);
					}
					break;
				}
			}
		}
		cnodes.Add(workingNode);
		bool hasFound = false;
		int edgeCounter = 1;
		while(!hasFound)
		{
			List<pfnode> newWorkingNodes = new List<pfnode>();
			// for every open node, take an unchecked one
			for(int i=cnodes.Count-1; i>=0; i--)
			{
				// Open nodes are processed from the back, and each moves to the finished list once
				// its links are checked, so its id can be found later when tracing back.
				workingNode = cnodes[i];
				// for every link in the workingNode
				foreach(int ti in workingNode.link)
				{
					// if there is a node that leads to the end point, end.
					if(ti == end)
					{
						// walk back through the nodes it came from
						List<int> pathToFollow = new List<int>();
						int workingId = workingNode.id;
						pathToFollow.Add(end);
						
						// Tracing starts at the node whose link reached end and follows cameFrom
						// until the start index has been added. If start links to end directly the
						// loop never runs, giving [end], and start is appended below: [E, S].
						while(workingId != start)
						{
							workingId = workingNode.id;
							pathToFollow.Add(workingId);
							foreach(pfnode p in fnodes)
							{
								if(p.id == workingNode.cameFrom)
								{
									workingNode = p;
									break;
								}
							}
						}
						
						if(pathToFollow.Count < 2)
						{
							pathToFollow.Add(start);
						}
						return pathToFollow;
					}
					// else if we have checked the node, do not include it.
					
					// else mark it checked and note where it came from.
					bool isValid = true;
					// A neighbour already finished is skipped; each new node records the current
					// node as cameFrom and resolves its own links the same way as the start node.
					if(isValid)
					{
						foreach(pfnode pf in fnodes)
						{
							if(pf.id == ti)
							{
								isValid = false;
								break;
							}
						}
					}
					if(isValid)
					{
						pfnode newWorkingNode = new pfnode();
						newWorkingNode.id = ti;
						newWorkingNode.cameFrom = workingNode.id;
						newWorkingNode.link = new List<int>();
						traversible = mapTraversible(newWorkingNode.id);
						foreach(Vec2 v in this.usedMapsWorking[ti].link)
						{
							for(int k=0; k<this.usedMapsWorking.Count; k++)
							{
								if(this.usedMapsWorking[k].coordinates.x == v.x && this.usedMapsWorking[k].coordinates.y == v.y)
								{
									if(traversible || mapTraversible(k))
									{
										newWorkingNode.link.Add(k);
									}
									break;
								}
							}
						}
						newWorkingNodes.Add(newWorkingNode);
					}
				}
				fnodes.Add(cnodes[i]);
				cnodes.RemoveAt(i);
			}
			
			// Only newly reached locations with a page state entry stay open, but end can still be
			// reached without one, because the end test happens on links before this filter.
			foreach(pfnode p in newWorkingNodes)
			{
				LocationData ld = this.usedMapsWorking[p.id];
				foreach(LocationPagingData lpd in Paging.page.locationState)
				{
					if(lpd.name == ld.name)
					{
						cnodes.Add(p);
						break;
					}
				}
			}
			edgeCounter += 1;
			
			if(cnodes.Count == 0)
			{
				return new List<int>();
			}
		}
		return new List<int>();
	}
	
	/// <summary>
	/// True when the first page state entry with this location's name has status 2, 3, 4, 5 or 6;
	/// false for any other status or when the location has no entry.
	/// </summary>
	private bool mapTraversible(int id)
	{
		LocationData ld = this.usedMapsWorking[id];
		string temp = ld.name;
		foreach(LocationPagingData lpd in Paging.page.locationState)
		{
			if(lpd.name == temp)
			{
				if(lpd.status == 2 || lpd.status == 5 || lpd.status == 6 || lpd.status == 3 || lpd.status == 4)
				{
					return true;
				}
				else 
				{
					break;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Builds the three map quads, the camera-attached cursor and HUD labels, prunes the party and
	/// starts the overworld music, then loops forever scrolling the clouds and link-line texture
	/// and moving the cursor.
	/// </summary>
	private IEnumerator CreateMap()
	{
		// Base map quad spanning ±640 by ±360 at z 620; it alone gets a MeshCollider, which is
		// what Update's raycast hits to find the clicked tile. Its v coordinates run opposite to
		// those of the two cloud quads.
		Vector3[] vtemp = new Vector3[4];
		vtemp[0] = new Vector3(-640.0f, -360.0f, 620.0f);
		vtemp[1] = new Vector3(640.0f, -360.0f, 620.0f);
		vtemp[2] = new Vector3(-640.0f, 360.0f, 620.0f);
		vtemp[3] = new Vector3(640.0f, 360.0f, 620.0f);
		// Vertices go bottom-left, bottom-right, top-left, top-right, and the triangles (0, 2, 1)
		// and (1, 2, 3) split the quad along its diagonal; every quad in this class uses the same
		// layout.
		int[] ttemp = new int[6];
		ttemp[0] = 0;
		ttemp[1] = 2;
		ttemp[2] = 1;
		ttemp[3] = 1;
		ttemp[4] = 2;
		ttemp[5] = 3;
		Vector3[] ntemp = new Vector3[4];
		ntemp[0] = Vector3.up;
		ntemp[1] = Vector3.up;
		ntemp[2] = Vector3.up;
		ntemp[3] = Vector3.up;
		Vector2[] uvtemp = new Vector2[4];
		uvtemp[0] = new Vector2(0.0f, 1.0f);
		uvtemp[1] = new Vector2(1.0f, 1.0f);
		uvtemp[2] = new Vector2(0.0f, 0.0f);
		uvtemp[3] = new Vector2(1.0f, 0.0f);
		Color32[] vctemp = new Color32[4];
		vctemp[0] = Color.white;
		vctemp[1] = Color.white;
		vctemp[2] = Color.white;
		vctemp[3] = Color.white;
		Mesh mesh = new Mesh();
		mesh.vertices = vtemp;
		mesh.triangles = ttemp;
		mesh.normals = ntemp;
		mesh.uv = uvtemp;
		mesh.colors32 = vctemp;
		
		GameObject plane = new GameObject("OverworldMapBase");
		MeshFilter gel = plane.AddComponent<MeshFilter>();
		plane.AddComponent<MeshRenderer>();
		plane.AddComponent<MeshCollider>();
		plane.renderer.material = this.mats[0];
		gel.mesh = mesh;
		plane.GetComponent<MeshCollider>().sharedMesh = plane.GetComponent<MeshFilter>().sharedMesh;
		
		vtemp = new Vector3[4];
		vtemp[0] = new Vector3(-640.0f, -360.0f, 618.0f);
		vtemp[1] = new Vector3(640.0f, -360.0f, 618.0f);
		vtemp[2] = new Vector3(-640.0f, 360.0f, 618.0f);
		vtemp[3] = new Vector3(640.0f, 360.0f, 618.0f);
		ttemp = new int[6];
		ttemp[0] = 0;
		ttemp[1] = 2;
		ttemp[2] = 1;
		ttemp[3] = 1;
		ttemp[4] = 2;
		ttemp[5] = 3;
		ntemp = new Vector3[4];
		ntemp[0] = Vector3.up;
		ntemp[1] = Vector3.up;
		ntemp[2] = Vector3.up;
		ntemp[3] = Vector3.up;
		uvtemp = new Vector2[4];
		uvtemp[0] = new Vector2(0.0f, 0.0f);
		uvtemp[1] = new Vector2(1.0f, 0.0f);
		uvtemp[2] = new Vector2(0.0f, 1.0f);
		uvtemp[3] = new Vector2(1.0f, 1.0f);
		vctemp = new Color32[4];
		vctemp[0] = Color.white;
		vctemp[1] = Color.white;
		vctemp[2] = Color.white;
		vctemp[3] = Color.white;
		mesh = new Mesh();
		mesh.vertices = vtemp;
		mesh.triangles = ttemp;
		mesh.normals = ntemp;
		mesh.uv = uvtemp;
		mesh.colors32 = vctemp;
		
		// The cloud shadow covers the same ±640 by ±360 area at z 618, between the base map and
		// the upper clouds, which are 764 × 408 units centred 160 to the right at z 200.
		plane = new GameObject("OverworldCloudsShadow");
		MeshFilter OWCloudShadow = plane.AddComponent<MeshFilter>();
		plane.AddComponent<MeshRenderer>();
		plane.renderer.material = this.mats[1];
		OWCloudShadow.mesh = mesh;
		
		vtemp = new Vector3[4];
		float offset = 160.0f;
		vtemp[0] = new Vector3(-382.0f * 1 + offset, -204.0f, 200.0f);
		vtemp[1] = new Vector3(382.0f * 1 + offset, -204.0f, 200.0f);
		vtemp[2] = new Vector3(-382.0f * 1 + offset, 204.0f, 200.0f);
		vtemp[3] = new Vector3(382.0f * 1 + offset, 204.0f, 200.0f);
		ttemp = new int[6];
		ttemp[0] = 0;
		ttemp[1] = 2;
		ttemp[2] = 1;
		ttemp[3] = 1;
		ttemp[4] = 2;
		ttemp[5] = 3;
		ntemp = new Vector3[4];
		ntemp[0] = Vector3.up;
		ntemp[1] = Vector3.up;
		ntemp[2] = Vector3.up;
		ntemp[3] = Vector3.up;
		uvtemp = new Vector2[4];
		uvtemp[0] = new Vector2(0.0f, 0.0f);
		uvtemp[1] = new Vector2(1.0f, 0.0f);
		uvtemp[2] = new Vector2(0.0f, 1.0f);
		uvtemp[3] = new Vector2(1.0f, 1.0f);
		vctemp = new Color32[4];
		vctemp[0] = Color.white;
		vctemp[1] = Color.white;
		vctemp[2] = Color.white;
		vctemp[3] = Color.white;
		mesh = new Mesh();
		mesh.vertices = vtemp;
		mesh.triangles = ttemp;
		mesh.normals = ntemp;
		mesh.uv = uvtemp;
		mesh.colors32 = vctemp;
		
		plane = new GameObject("OverworldCloudsUpper");
		MeshFilter OWCloudsUpper = plane.AddComponent<MeshFilter>();
		plane.AddComponent<MeshRenderer>();
		plane.renderer.material = this.mats[2];
		OWCloudsUpper.mesh = mesh;
		
		// Mouse cursor indicator
		tk2dSprite mouseCursor = sprite.MakeAnimatedSprite("MouseCursor", this.cam.transform.position + new Vector3(Input.mousePosition.x, Input.mousePosition.y, 1.0f), "ArrowCursorL", 1.0f);
		// The cursor's y scale is negative like the other camera-attached labels, and the loop
		// below repositions it every frame.
		mouseCursor.transform.localScale = new Vector3(0.0016f, -0.0016f, 1.0f);
		mouseCursor.transform.parent = this.cam.transform;
		
		// Save interface
		TextMesh tm = PGUI.MakeLabel("Save", this.cam.transform.position + new Vector3(1.9f, -1.15f, 2.0f), "Save", 1, 100, false, TextAnchor.UpperCenter);
		GameObject.Destroy(tm.gameObject.GetComponent<LOC>());
		tm.transform.localScale = new Vector3(0.0064f * 1, -0.0064f * 1, 1.0f);
		tm.transform.parent = this.cam.transform;
		
		// drop party members who are no longer in the band
		for(int i=0; i<4; i++)
		{
			// A party slot is cleared when no hero at all has that name, incapacitated or not.
			string member = Paging.page.party[i];
			bool found = false;
			foreach(SavedHero h in Paging.page.heroes)
			{
				if(member == h.name)
				{
					found = true;
					break;
				}
			}
			if(!found)
			{
				Paging.page.party[i] = string.Empty;
			}
		}
		
		// The shorthanded warning appears when fewer than four slots are filled and at least one
		// hero outside the party is not incapacitated.
		int partySize = 0;
		List<string> partyList = new List<string>();
		foreach(string s in Paging.page.party)
		{
			if(!Gmath.StringIsEmpty(s))
			{
				partySize++;
				partyList.Add(s);
			}
		}
		int availableHealthy = 0;
		foreach(SavedHero s in Paging.page.heroes)
		{
			if(!partyList.Contains(s.name) && !s.incapacitated)
			{
				availableHealthy++;
			}
		}
		if(partySize < 4 && availableHealthy > 0)
		{
			float scale = 1.0f;
			tm = PGUI.MakeLabel("PartyWarning", this.cam.transform.position + new Vector3(1.17f, -1.13f, 2.0f), "Party is Shorthanded", 1, 100, false, TextAnchor.UpperCenter);
			tm.color = new Color(1, 0.8f, 0.5f);
			GameObject.Destroy(tm.gameObject.GetComponent<LOC>());
			tm.transform.localScale = new Vector3(0.0032f * scale, -0.0032f * scale, 1.0f);
			tm.transform.parent = this.cam.transform;
		}
		tm = PGUI.MakeLabel("Party", this.cam.transform.position + new Vector3(1.6f, -1.15f, 2.0f), "Party", 1, 100, false, TextAnchor.UpperCenter);
		GameObject.Destroy(tm.gameObject.GetComponent<LOC>());
		tm.transform.localScale = new Vector3(0.0064f * 1, -0.0064f * 1, 1.0f);
		tm.transform.parent = this.cam.transform;
		bool hasStronghold = false;
		foreach(LocationPagingData lpd in Paging.page.locationState)
		{
			if(lpd.status == 3)
			{
				hasStronghold = true;
				break;
			}
		}
		// The Return to Stronghold label is shown only if some location has status 3, matching the
		// hotspot Update uses to walk there.
		if(hasStronghold)
		{
			tm = PGUI.MakeLabel("Return", this.cam.transform.position + new Vector3(0.0f, -1.15f, 2.0f), "Return to Stronghold", 1, 100, false, TextAnchor.UpperCenter);
			GameObject.Destroy(tm.gameObject.GetComponent<LOC>());
			tm.transform.localScale = new Vector3(0.0064f * 1, -0.0064f * 1, 1.0f);
			tm.transform.parent = this.cam.transform;
		}
		// The quit label's position and scale are multiplied by 32 and it is not parented to the
		// camera, unlike the other labels; QuitToTitlePage rewrites its text every tick.
		int multiplier = 32;
		this.quitButton = PGUI.MakeLabel("Title", this.cam.transform.position + new Vector3(-2.0f, -1.15f, 2.0f) * multiplier, "Quit to Title", 1, 100, false, TextAnchor.UpperLeft);
		GameObject.Destroy(this.quitButton.gameObject.GetComponent<LOC>());
		this.quitButton.transform.localScale = new Vector3(0.0064f * 1, -0.0064f * 1, 1.0f) * multiplier;
		
		if(gaudio != null)
		{
			gaudio.PlayMusic(7, 1.0f, 1.0f);
		}
		while(true)
		{
			// Both cloud layers scroll from one shared uvtemp array, shifted by uf and then by 0.6
			// × uf and assigned in turn, so each frame both move 1.6 × uf with the shadow kept 0.6
			// × uf further along. At 60 frames per second uf is 0.0005.
			float uf = 0.03f * Time.deltaTime;
			for(int i=0; i<uvtemp.Length; i++)
			{
				uvtemp[i] = new Vector2(uvtemp[i].x - uf, uvtemp[i].y);
			}
			OWCloudsUpper.mesh.uv = uvtemp;
			for(int i=0; i<uvtemp.Length; i++)
			{
				uvtemp[i] = new Vector2(uvtemp[i].x - uf * timeFactor, uvtemp[i].y);
			}
			OWCloudShadow.mesh.uv = uvtemp;
			
			// Scrolling the shared line material's offset animates every link line drawn with
			// LRMat.
			LRMat.mainTextureOffset = LRMat.mainTextureOffset - new Vector2(0.01f, 0.0f);
			
			// The mouse is mapped to −1…1 on each axis with y flipped, then scaled by 1.03 and
			// 0.58 and placed one unit ahead of the camera; the screen centre puts the cursor on
			// the camera axis.
			Vector3 norMouse = new Vector3(Input.mousePosition.x / Screen.width * 2.0f - 1.0f, (Input.mousePosition.y / Screen.height * 2.0f - 1.0f) * -1.0f, 0.0f);
			Vector3 calMouse = new Vector3(norMouse.x * 1.03f, norMouse.y * 0.58f, 0.0f);
			mouseCursor.transform.position = this.cam.transform.position + new Vector3(0.0f, 0.0f, 1.0f) + calMouse;
			
			yield return new WaitForSeconds(1.0f / 60.0f);
		}
	}
	
	/// <summary>
	/// Leaves for the exploration scene once, with killd blocking repeats. Entries for the selected
	/// location still at status 0 get the band's average level, integer-divided: levels 3, 4 and 4
	/// give 11 / 3 = 3.
	/// </summary>
	private IEnumerator EnterLevel()
	{
		if(this.moveallowed)
		{
			if(!this.killd)
			{
				this.killd = true;
				int averagePartyLevel = 0;
				foreach(SavedHero h in Paging.page.heroes)
				{
					averagePartyLevel += (int)h.level;
				}
				averagePartyLevel /= Paging.page.heroes.Count;
				for(int i=0; i<Paging.page.locationState.Count; i++)
				{
					if(this.usedMapsWorking[this.selectedUsedMap].name == Paging.page.locationState[i].name)
					{
						if(Paging.page.locationState[i].status == 0)
						{
							Paging.page.locationState[i].level = averagePartyLevel;
						}
					}
				}
				// The outgoing transition runs alongside; after 1.2 seconds the page is autosaved
				// and a loading label with a random tip is shown, and a second later the scene
				// changes.
				StartCoroutine("CameraTransition", false);
				if(gaudio != null)
				{
					gaudio.PlaySFX(4, 1.0f, 1.0f, 0.2f, 0.0f, 1);
				}
				yield return new WaitForSeconds(1.2f);
				this.SavePagingFile();
				TextMesh tm = PGUI.MakeLabel("Return", this.cam.transform.position + new Vector3(0.0f, 0.0f, 0.5f), "LOADING\n\n" + GetHelpText(), 1, 1000, true, TextAnchor.MiddleCenter);
				tm.alignment = TextAlignment.Center;
				GameObject.Destroy(tm.gameObject.GetComponent<LOC>());
				tm.transform.localScale = new Vector3(0.0016f, -0.0016f, 1.0f);
				tm.transform.parent = this.cam.transform;
				yield return new WaitForSeconds(1.0f);
				// Time served grows by the accumulated path length divided by four, integer
				// division, plus one: 7 steps add 2. This happens after the autosave was written,
				// so that file holds the earlier value.
				Paging.page.timeServed += this.stepsTaken/4 + 1;
				Application.LoadLevel("MapExplore");
			}
		}
	}
	
	/// <summary>
	/// Returns a tip picked with Random.Range for the loading label shown by EnterLevel.
	/// </summary>
	private string GetHelpText()
	{
		string[] tips = new string[] {
			"Cycle through party members with TAB, or press 1-4 to select them directly!",
			"You can safely use a reckless attack with the SHIFT key when you have no risk!",
			"If you share alignment with party members,\nyour reckless actions are less likely to fumble!",
			"Food is plentiful and cheap, so use it when you need it.",
			"Did you know you can customize your characters' sprites completely?\nCheck the Readme.txt for details.",
			"Negative effects like poison disappear after combat.",
			"You can try to conscript enemy creatures into your party when they hesitate in combat.",
			"You need special skills in order to negotiate with animals or mindless creatures.",
			"Some enemies will never hesitate.",
			"Utility skills can improve the success rate of ransom and recruit attempts.",
			"Skills that improve negotiations only apply for the person who has the skill!",
			"Successful ransom attempts can grant many rare and high quality items.",
			"Keep a blacksmith in your stronghold in order to improve your equipment.",
			"Gems can used to improve grimoires, staves, and rings, \nor equipped as accessories on their own.",
			"Appraisers improve prices in your stronghold and help unwanted items to sell faster.",
			"If you lost your quartermaster, your items are not gone! Just hire another one.",
			"A porter's extra inventory space is available even while exploring!\nYou can hire up to three of them at once.",
			"Can't find a key? Hire a locksmith, and you can buy whatever keys you need.",
			"There is no way to force recovery for incapacitated band members, \nbut hiring healers at your stronghold will help.",
			"Merchants come and go, so check back at your stronghold regularly \nto see if the selection has changed.",
			"Don't stand close to someone with the Unsettling, Nightmarish, or Alluring qualities,\neven if they are allies.",
			"Most nonhuman creatures are vulnerable to a particular magic vein.",
			"The BLAST skill \"Imarcus\" allows you to heal allies from a great distance.",
			"The WARD skill \"Healing Aura\" offers basic, short-range healing for all nearby allies.",
			"Equipment with the Wasting trait will slowly erode your hit points in combat.",
			"All risk is eliminated when a new combat round starts.",
			"Invulnerability can be triggered once per combat.",
			"Manpower is important! \nKeep improving it in order to take larger strongholds and recruit more people.",
			"If you leave a secured map alone long enough,\nit may not still be empty when you return.",
			"Any character you have created previously can turn up at random.",
			"Lawful people contribute their highest utility skill as manpower.",
			"Neutral people contribute their utility score squared as manpower.",
			"Chaotic people contribute their second-highest skill as manpower.",
			"Certain high-level utility skills will significantly boost manpower contributions.",
			"Incapacitated party members still take up space at your stronghold!",
			"You can have conversations with your bandmates at your stronghold.",
			"Bandmates won't trust you if you don't talk to them on occasion.",
			"You have to level up bandmates if you expect them to trust you.",
			"You have a chance to heal incapacitated bandmates\nand sell items after gaining any amount of experience.",
			"Some characters hate each other, and cannot be in your band together.",
			"The \"physical\" and \"magical\" equipment traits \nimprove damage dealt in combat.",
			"The \"threat\" and \"critical\" equipment traits \nimprove the frequency and severity of critical hits.",
			"\"Mana\" changes your magical output, and \"align\" changes your magical resistances.\n\"Soul\" does both.",
			"Dismissed bandmates will not appear again in your current playthrough.",
			"Press \"F\" or use the side button to toggle whether or not \nyour bandmates try to follow the active character.",
			"Press \"C\" or use the side button to call your bandmates to your side.",
			"Out-of-combat movement speed and inventory positioning \ncan be adjusted in the options menu.",
			"Disable follow mode to move and position party members individually.",
			"You can attack neutral and hesitating creatures by using a reckless action.",
			"Crest and Tsarath both count humans and orcs among their citizens.\nBefore your incarceration, you were a citizen of Crest.",
			"Some bandmates can only be found by making specific character creation choices.",
			"You will begin with a different personal skill depending on your crime and your guilt.",
			"Press \"B\" or use the side button to view your list of learned skills.",
			"Some special scenarios can only be found if the people involved trust you.",
			"You need to gain some experience before your stronghold service providers will appear.",
			"Stronghold service providers need a place to sleep too!\nYou won't be able to recruit more allies if you have no vacancies in your stronghold!",
			"Not all strongholds are created equal!\nEven areas with the same capacity often have different upkeep costs.",
			"Equipment with the Wasting trait will slowly erode your hit points in combat."
		};
		return tips[UnityEngine.Random.Range(0, tips.Length - 1)];
	}
	
	/// <summary>
	/// Sum of path lengths walked in this scene, start and end entries included; EnterLevel turns
	/// it into time served.
	/// </summary>
	private int stepsTaken = 0;
	/// <summary>
	/// Animates the marker. With no steps it makes one hop of about 0.25 seconds straight to target
	/// and then selects newSelected; with steps it walks the list from its last entry, the current
	/// location, toward its first at 0.4 seconds per hop, updating the selection and highlighted
	/// links after each hop and panning the camera when zoomed. IndicatorIsMoving holds off clicks
	/// until it ends.
	/// </summary>
	private IEnumerator MoveTo(Vec2 target, int newSelected, List<int> steps = null)
	{
		if(steps == null)
		{
			if(!this.IndicatorIsMoving && this.moveallowed && !this.killd)
			{
				Vector3 start = this.indicator.transform.position;
				Vector3 end = new Vector3((target.x * 16) - 640 + 10, (target.y * 16) - 360 + 4, 617.9f);
				this.IndicatorIsMoving = true;
				float count = 0.0f;
				gaudio.PlaySFX(4, 1.0f, 1.3f, 0.0f, 0.0f, 1);
				yield return new WaitForSeconds(0.1f);
				while(count < 1.0f)
				{
					Vector3 interm = Vector3.Lerp(start, end, count);
					// The y offset is −20 + 20|2c − 1|: 0 at both ends and −20 at the midpoint c =
					// 0.5, giving an arc between tiles.
					Vector3 bounce = new Vector3(0, -20 - Mathf.Abs(count * 2 - 1) * -20, 0);
					this.indicator.transform.position = interm + bounce;
					yield return new WaitForSeconds(0.0f);
					count += Time.deltaTime * 4.0f;
				}
				this.selectedUsedMap = newSelected;
				this.indicator.transform.position = end;
				gaudio.PlaySFX(2, 1.0f, 1.0f, 0.0f, 0.0f, 1);
				this.IndicatorIsMoving = false;
				yield return new WaitForSeconds(0.0f);
			}
		}
		else 
		{
			// Each pass hops from the last entry to the second-last and then removes the last, so
			// [E, A, S] hops S→A, then A→E, and stops when only E remains.
			while(steps.Count > 1)
			{
				target = this.usedMapsWorking[steps[steps.Count - 1]].coordinates;
				Vector3 start = new Vector3(target.x * 16 - 640 + 10, (target.y * 16) - 360 + 4, 617.9f);
				target = this.usedMapsWorking[steps[steps.Count - 2]].coordinates;
				Vector3 end = new Vector3((target.x * 16) - 640 + 10, (target.y * 16) - 360 + 4, 617.9f);
				this.IndicatorIsMoving = true;
				float count = 0.0f;
				gaudio.PlaySFX(4, 1.0f, 1.3f, 0.0f, 0.0f, 1);
				yield return new WaitForSeconds(0.0f);
				float timeLength = 0.4f;
				if(this.CameraZoomed)
				{
					// ZoomToCoords recomputes its duration from the pan distance, replacing the
					// 0.4 seconds passed here.
					StartCoroutine(this.ZoomToCoords(this.usedMapsWorking[steps[steps.Count - 2]].coordinates, timeLength));
				}
				while(count < timeLength)
				{
					Vector3 interm = Vector3.Lerp(start, end, count / timeLength);
					Vector3 bounce = new Vector3(0, -20 - Mathf.Abs(count / timeLength * 2 - 1) * -20, 0);
					this.indicator.transform.position = interm + bounce;
					yield return new WaitForSeconds(0.0f);
					count += Time.deltaTime;
				}
				this.selectedUsedMap = steps[steps.Count - 2];
				this.UpdateLineRenderer(this.usedMapsWorking[selectedUsedMap]);
				this.indicator.transform.position = end;
				gaudio.PlaySFX(2, 1.0f, 1.0f, 0.2f, 0.0f, 1);
				steps.RemoveAt(steps.Count - 1);
				yield return new WaitForSeconds(0.0f);
			}
		}
		this.IndicatorIsMoving = false;
	}
	
	/// <summary>
	/// Rebuilds the permanent link network. Every location with a page state entry counts as known,
	/// and validLocations collects the names whose status is neither Discovered nor Visited. A link
	/// is drawn when both ends are known and at least one is valid, and each pair is drawn once by
	/// checking both orderings of its endpoint Vector4.
	/// </summary>
	private void LayoutLineRenderer()
	{
		if(this.LR == null)
		{
			this.LR = new List<LineRenderer>();
		}
		ClearLineRenderer();
		List<Vector4> test = new List<Vector4>();
		List<string> statuses = new List<string>();
		this.validLocations = new List<string>();
		foreach(LocationPagingData lpd in Paging.page.locationState)
		{
			statuses.Add(lpd.name);
			switch((DungeonStatus)lpd.status)
			{
				case DungeonStatus.Discovered:
				case DungeonStatus.Visited:
					break;
				default:
					this.validLocations.Add(lpd.name);
					break;
			}
		}
		foreach(LocationData ld in this.usedMapsWorking)
		{
			bool isValid = false;
			bool linkHasOK = false;
			bool workingOK = false;
			if(statuses.Contains(ld.name))
			{
				if(this.validLocations.Contains(ld.name))
				{
					linkHasOK = true;
				}
				foreach(Vec2 v in ld.link)
				{
					isValid = false;
					foreach(LocationData ld2 in this.usedMapsWorking)
					{
						workingOK = false;
						if(ld2.coordinates.x == v.x && ld2.coordinates.y == v.y && statuses.Contains(ld2.name))
						{
							isValid = true;
							if(this.validLocations.Contains(ld2.name))
							{
								workingOK = true;
							}
							break;
						}
					}
					// Edit mode sets both flags, so every link between known locations is drawn.
					if(this.editMode)
					{
						linkHasOK = true;
						workingOK = true;
					}
					if(isValid)
					{
						if(linkHasOK || workingOK)
						{
							Vector4 vtemp = new Vector4(ld.coordinates.x, ld.coordinates.y, v.x, v.y);
							if(!test.Contains(vtemp) && !test.Contains(new Vector4(vtemp.z, vtemp.w, vtemp.x, vtemp.y)))
							{
								test.Add(vtemp);
							}
						}
					}
				}
			}
		}
		foreach(Vector4 v in test)
		{
			GameObject gel = new GameObject("maplink");
			LineRenderer lr = gel.AddComponent<LineRenderer>();
			lr.SetVertexCount(2);
			lr.SetWidth(2.0f, 2.0f);
			lr.SetColors(new Color(0.4f, 0.4f, 0.4f), new Color(0.4f, 0.4f, 0.4f));
			lr.material = this.LRMat;
			// The +8 offset puts line ends at tile centres, tiles being 16 units wide; z 619.5
			// sits between the base map at 620 and the icons at 619.
			Vector2 offset = new Vector2(8.0f, 8.0f);
			lr.SetPosition(0, new Vector3(v.x * 16 - 640 + offset.x, v.y * 16 - 360 + offset.y, 619.5f));
			lr.SetPosition(1, new Vector3(v.z * 16 - 640 + offset.x, v.w * 16 - 360 + offset.y, 619.5f));
			LR.Add(lr);
		}
	}

	/// <summary>
	/// Replaces the highlighted lines with one per link of ld, drawn when ld is valid or the linked
	/// location has a valid page state entry. Lines taper from width 9 at ld to 2 at the neighbour
	/// and use the scrolling LRMat. validLocations must already exist, so LayoutLineRenderer has to
	/// run first.
	/// </summary>
	private void UpdateLineRenderer(LocationData ld)
	{
		// undraw the temporary lines
		foreach(LineRenderer lr0 in TLR)
		{
			GameObject.Destroy(lr0.gameObject);
		}
		TLR = new List<LineRenderer>();
		
		if(ld.link.Count > 0)
		{
			for(int i=0; i<ld.link.Count; i++)
			{
				bool linkIsVisible = false;
				bool locationIsValid = false;
				bool linkIsValid = false;
				if(this.validLocations.Contains(ld.name))
				{
					locationIsValid = true;
				}
				foreach(LocationData ld2 in this.usedMapsWorking)
				{
					if(ld2.coordinates.x == ld.link[i].x && ld2.coordinates.y == ld.link[i].y)
					{
						foreach(LocationPagingData lpd in Paging.page.locationState)
						{
							if(ld2.name == lpd.name)
							{
								linkIsVisible = true;
								if(this.validLocations.Contains(lpd.name))
								{
									linkIsValid = true;
								}
								break;
							}
						}
						break;
					}
				}
				if(locationIsValid || linkIsValid)
				{
					GameObject gel = new GameObject(ld.name + "_link_" + i.ToString());
					LineRenderer lr = gel.AddComponent<LineRenderer>();
					lr.SetVertexCount(2);
					lr.SetWidth(9.0f, 2.0f);
					lr.material = this.LRMat;
					Vector2 offset = new Vector2(8.0f, 8.0f);
					lr.SetPosition(0, new Vector3(ld.coordinates.x * 16 - 640 + offset.x, ld.coordinates.y * 16 - 360 + offset.y, 619.5f));
					lr.SetPosition(1, new Vector3(ld.link[i].x * 16 - 640 + offset.x, ld.link[i].y * 16 - 360 + offset.y, 619.5f));
					TLR.Add(lr);
				}
			}
		}
	}
	
	/// <summary>
	/// Destroys only the permanent network; the highlighted lines in TLR are handled by
	/// UpdateLineRenderer.
	/// </summary>
	private void ClearLineRenderer()
	{
		foreach(LineRenderer lr in LR)
		{
			GameObject.Destroy(lr.gameObject);
		}
		LR = new List<LineRenderer>();
	}
	
	/// <summary>
	/// Slides the texture window of a camera-attached quad across the view, opening it when
	/// TransitionIn is true and closing it otherwise, keeping moveallowed false until done. An
	/// outgoing call also sets killd, which stops Update's buttons for good. The quad is created on
	/// first use and reused.
	/// </summary>
	private IEnumerator CameraTransition(bool TransitionIn = true)
	{
		if(!TransitionIn)
		{
			this.killd = true;
		}
		this.moveallowed = false;
		if(this.transitionGel == null)
		{
			Vector3[] vtemp = new Vector3[4];
			Vector3 hold = this.cam.transform.position;
			vtemp[0] = hold + new Vector3(-1.0f, -1.0f, 1.0f);
			vtemp[1] = hold + new Vector3(1.0f, -1.0f, 1.0f);
			vtemp[2] = hold + new Vector3(-1.0f, 1.0f, 1.0f);
			vtemp[3] = hold + new Vector3(1.0f, 1.0f, 1.0f);
			int[] ttemp = new int[6];
			ttemp[0] = 0;
			ttemp[1] = 2;
			ttemp[2] = 1;
			ttemp[3] = 1;
			ttemp[4] = 2;
			ttemp[5] = 3;
			Vector3[] ntemp = new Vector3[4];
			ntemp[0] = Vector3.up;
			ntemp[1] = Vector3.up;
			ntemp[2] = Vector3.up;
			ntemp[3] = Vector3.up;
			Vector2[] uvtemp = new Vector2[4];
			// The visible window is 0.5 wide in u; shifting it by count slides the image across,
			// and at the end all four vertices share one u value.
			uvtemp[0] = new Vector2(0.0f, 1.0f);
			uvtemp[1] = new Vector2(0.5f, 1.0f);
			uvtemp[2] = new Vector2(0.0f, 0.0f);
			uvtemp[3] = new Vector2(0.5f, 0.0f);
			Color32[] vctemp = new Color32[4];
			vctemp[0] = Color.white;
			vctemp[1] = Color.white;
			vctemp[2] = Color.white;
			vctemp[3] = Color.white;
			Mesh mesh = new Mesh();
			mesh.vertices = vtemp;
			mesh.triangles = ttemp;
			mesh.normals = ntemp;
			mesh.uv = uvtemp;
			mesh.colors32 = vctemp;
			
			this.transitionGel = new GameObject("TransitionGel");
			MeshFilter gel = this.transitionGel.AddComponent<MeshFilter>();
			this.transitionGel.AddComponent<MeshRenderer>();
			transitionGel.renderer.material = this.cameraTransition;
			gel.mesh = mesh;
			transitionGel.transform.localScale = new Vector3(1.03f, timeFactor, 1.0f);
			transitionGel.transform.parent = this.cam.transform;
		}
		if(TransitionIn)
		{
			MeshFilter gel = this.transitionGel.GetComponent<MeshFilter>();
			Vector2[] uvtemp = new Vector2[4];
			uvtemp[0] = new Vector2(0.0f, 1.0f);
			uvtemp[1] = new Vector2(0.5f, 1.0f);
			uvtemp[2] = new Vector2(0.0f, 0.0f);
			uvtemp[3] = new Vector2(0.5f, 0.0f);
			gel.mesh.uv = uvtemp;
			yield return new WaitForSeconds(1.0f / 60.0f);
			float count = 0.0f;
			// count rises by twice deltaTime per wait, so the slide lasts about half a second;
			// once the loop exits the final UVs are set exactly.
			while(count < 1.0f)
			{
				uvtemp[0] = new Vector2(0.0f + count, 1.0f);
				uvtemp[1] = new Vector2(0.5f + count, 1.0f);
				uvtemp[2] = new Vector2(0.0f + count, 0.0f);
				uvtemp[3] = new Vector2(0.5f + count, 0.0f);
				gel.mesh.uv = uvtemp;
				yield return new WaitForSeconds (1.0f / 60.0f);
				count += Time.deltaTime * 2.0f;
			}
			uvtemp[0] = new Vector2(1.0f, 1.0f);
			uvtemp[1] = new Vector2(1.0f, 1.0f);
			uvtemp[2] = new Vector2(1.0f, 0.0f);
			uvtemp[3] = new Vector2(1.0f, 0.0f);
			gel.mesh.uv = uvtemp;
		}
		else 
		{
			MeshFilter gel = this.transitionGel.GetComponent<MeshFilter>();
			Vector2[] uvtemp = new Vector2[4];
			uvtemp[0] = new Vector2(1.0f, 1.0f);
			uvtemp[1] = new Vector2(1.5f, 1.0f);
			uvtemp[2] = new Vector2(1.0f, 0.0f);
			uvtemp[3] = new Vector2(1.5f, 0.0f);
			gel.mesh.uv = uvtemp;
			yield return new WaitForSeconds(1.0f / 60.0f);
			float count = 1.0f;
			while(count > 0.0f)
			{
				uvtemp[0] = new Vector2(0.0f + count, 1.0f);
				uvtemp[1] = new Vector2(0.5f + count, 1.0f);
				uvtemp[2] = new Vector2(0.0f + count, 0.0f);
				uvtemp[3] = new Vector2(0.5f + count, 0.0f);
				gel.mesh.uv = uvtemp;
				yield return new WaitForSeconds (1.0f / 60.0f);
				count -= Time.deltaTime * 2.0f;
			}
			uvtemp[0] = new Vector2(0.0f, 1.0f);
			uvtemp[1] = new Vector2(0.0f, 1.0f);
			uvtemp[2] = new Vector2(0.0f, 0.0f);
			uvtemp[3] = new Vector2(0.0f, 0.0f);
			gel.mesh.uv = uvtemp;
		}
		// moveallowed comes back on at the end; the outgoing calls are followed by a scene load,
		// so in practice only the opening fade returns control.
		this.moveallowed = true;
	}
	
	/// <summary>
	/// Strict bounds test: a pointer exactly on an edge of mouseRegion counts as outside.
	/// </summary>
	private bool ValidMouse()
	{
		if(Input.mousePosition.x > this.mouseRegion.xMin)
		{
			if(Input.mousePosition.x < this.mouseRegion.xMax)
			{
				if(Input.mousePosition.y > this.mouseRegion.yMin)
				{
					if(Input.mousePosition.y < this.mouseRegion.yMax)
					{
						return true;
					}
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Hides the hero for 1.5 seconds, then fades it back in over about half a second, ending fully
	/// white.
	/// </summary>
	private IEnumerator BlinkIndicator()
	{
		indicator.color = Color.clear;
		yield return new WaitForSeconds(1.5f);
		float phase = 0.0f;
		while(phase < 1.0f)
		{
			indicator.color = Color.Lerp(Color.clear, Color.white, phase);
			yield return new WaitForSeconds(1.0f/60.0f);
			phase += Time.deltaTime * 2.0f;
		}
		indicator.color = Color.white;
	}
	
	/// <summary>
	/// Builds the side panel on the camera (title, minimap, description, metrics and two pulsing
	/// buttons), then each tick slides it in when the camera is zoomed, still and not panning,
	/// slides it out otherwise, and rebuilds its contents when the selection changes. Update reads
	/// the two buttons' visibility to allow entering a location or claiming a stronghold.
	/// </summary>
	private IEnumerator UpdateInfoPanel()
	{
		tk2dSprite panel = sprite.MakeSprite("InfoPanel", new Vector3(1.45f, -1.0f, 2.0f), 7, 301, Color.white, 1.0f);
		panel.transform.localScale = new Vector3(0.0032f, -0.0032f, 1.0f);
		panel.transform.parent = this.cam.transform;
		GameObject.Destroy(panel.gameObject.GetComponent<LOC>());
		Vector3 panelPosition = new Vector3(1.45f, -1.0f, 2.0f);
		// movingPhase 1 places the panel 0.6 units to the right of its resting spot; 0 places it
		// at rest.
		Vector3 panelOffset = new Vector3(timeFactor, 0.0f, 0.0f);
		float movingPhase = 1.0f;
		
		TextMesh panelTitle = PGUI.MakeLabel("Title", panel.transform.position + new Vector3(0.0f, 0.0f, -0.001f), "The title for the panel", 1, 500, false, TextAnchor.UpperCenter);
		panelTitle.transform.localScale = new Vector3(0.0032f, -0.0032f, 1.0f);
		GameObject.Destroy(panelTitle.gameObject.GetComponent<LOC>());
		panelTitle.transform.parent = panel.transform;
		panelTitle.transform.localPosition = new Vector3(90, -6.0f, -0.001f);
		
		// create a panel minimap
		GameObject panelMap = new GameObject("PanelMinimap");
		Vector3[] vtemp = new Vector3[4];
		vtemp[0] = panel.transform.position + new Vector3(-1.0f, -1.0f, -0.001f);
		vtemp[1] = panel.transform.position + new Vector3(1.0f, -1.0f, -0.001f);
		vtemp[2] = panel.transform.position + new Vector3(-1.0f, 1.0f, -0.001f);
		vtemp[3] = panel.transform.position + new Vector3(1.0f, 1.0f, -0.001f);
		int[] ttemp = new int[6];
		ttemp[0] = 0;
		ttemp[1] = 2;
		ttemp[2] = 1;
		ttemp[3] = 1;
		ttemp[4] = 2;
		ttemp[5] = 3;
		Vector3[] ntemp = new Vector3[4];
		ntemp[0] = Vector3.up;
		ntemp[1] = Vector3.up;
		ntemp[2] = Vector3.up;
		ntemp[3] = Vector3.up;
		Vector2[] uvtemp = new Vector2[4];
		uvtemp[0] = new Vector2(0.0f, 1.0f);
		uvtemp[1] = new Vector2(1.0f, 1.0f);
		uvtemp[2] = new Vector2(0.0f, 0.0f);
		uvtemp[3] = new Vector2(1.0f, 0.0f);
		Color32[] vctemp = new Color32[4];
		vctemp[0] = Color.white;
		vctemp[1] = Color.white;
		vctemp[2] = Color.white;
		vctemp[3] = Color.white;
		Mesh mesh = new Mesh();
		mesh.vertices = vtemp;
		mesh.triangles = ttemp;
		mesh.normals = ntemp;
		mesh.uv = uvtemp;
		mesh.colors32 = vctemp;
		MeshFilter mapFilter = panelMap.AddComponent<MeshFilter>();
		panelMap.AddComponent<MeshRenderer>();
		panelMap.renderer.material = new Material(this.baseMat);
		mapFilter.mesh = mesh;
		
		panelMap.transform.parent = panel.transform;
		panelMap.transform.localPosition = new Vector3(-26.01f, -188.0f, -2.0f);
		panelMap.transform.localScale = new Vector3(80.0f, -80.0f, 1.0f);
		
		
		
		TextMesh panelDescription = PGUI.MakeLabel("Description", panel.transform.position + new Vector3(0.0f, 0.0f, 0.0f), "The description of the location. Make this a little bit longer.", 1, 172, true, TextAnchor.UpperLeft);
		panelDescription.transform.localScale = new Vector3(0.0032f, -0.0032f, 1.0f);
		GameObject.Destroy(panelDescription.gameObject.GetComponent<LOC>());
		panelDescription.transform.parent = panel.transform;
		panelDescription.transform.localPosition = new Vector3(5.0f, -194.0f, -0.001f);
		
		TextMesh panelMetrics = PGUI.MakeLabel("Metrics", panel.transform.position + new Vector3(0.0f, 0.0f, 0.0f), "No Data", 1, 172, true, TextAnchor.UpperLeft);
		panelMetrics.transform.localScale = new Vector3(0.0032f, -0.0032f, 1.0f);
		GameObject.Destroy(panelMetrics.gameObject.GetComponent<LOC>());
		panelMetrics.transform.parent = panel.transform;
		panelMetrics.transform.localPosition = new Vector3(5.0f, -364.0f, -0.001f);
		
		
		TextMesh panelEnter = PGUI.MakeLabel("EnterLocation", panel.transform.position + new Vector3(0.0f, 2.1f, 0.0f), "Enter\nLocation", 2, 200, false, TextAnchor.UpperCenter);
		panelEnter.alignment = TextAlignment.Center;
		panelEnter.lineSpacing = 120.0f;
		panelEnter.transform.localScale = new Vector3(0.0064f, -0.0064f, 1.0f);
		GameObject.Destroy(panelEnter.gameObject.GetComponent<LOC>());
		panelEnter.transform.parent = panel.transform;
		panelEnter.transform.localPosition = new Vector3(90, -608f, -0.001f);
		
		
		this.strongholdButton = PGUI.MakeLabel("ClaimStronghold", panel.transform.position + new Vector3(0.0f, 3.0f, 0.0f), "Claim\nStronghold", 2, 200, false, TextAnchor.UpperCenter);
		this.strongholdButton.alignment = TextAlignment.Center;
		this.strongholdButton.lineSpacing = 120.0f;
		this.strongholdButton.transform.localScale = new Vector3(0.0064f, -0.0064f, 1.0f);
		GameObject.Destroy(this.strongholdButton.gameObject.GetComponent<LOC>());
		this.strongholdButton.transform.parent = panel.transform;
		this.strongholdButton.transform.localPosition = new Vector3(90, -538f, -0.001f);
		DungeonDescription DDesc = new DungeonDescription();
		// delay must reach 0.3 seconds of zoomed, non-moving time before sliding in starts at 8
		// per second, about 0.125 seconds in all; sliding out runs at 30 per second, about 0.03
		// seconds.
		float timePhase = 0.0f;
		float delay = 0.0f;
		while(true)
		{
			if(delay < 0.3f)
			{
				delay += Time.deltaTime;
			}
			if(!this.CameraIsMoving && this.CameraZoomed && !this.CameraIsPanning)
			{
				if(delay >= 0.3f)
				{
					movingPhase = Mathf.Clamp(movingPhase - Time.deltaTime*8.0f, 0.0f, 1.0f);
				}
			}
			else 
			{
				movingPhase = Mathf.Clamp(movingPhase + Time.deltaTime*30.0f, 0.0f, 1.0f);
			}
			if(this.CameraIsMoving || !this.CameraZoomed)
			{
				delay = 0.0f;
			}
			// Contents refresh when the title no longer matches the selected name, or when the
			// location is status 3 while the claim button is still shown, which hides the button
			// right after a claim.
			if(this.usedMapsWorking[this.selectedUsedMap].name != panelTitle.text || (this.usedMapsWorking[this.selectedUsedMap].status == 3 && this.strongholdButton.renderer.enabled))
			{
				panelTitle.text = this.usedMapsWorking[this.selectedUsedMap].name;
				// DDesc keeps the last matching codex entry; with no match it keeps the entry of
				// the previously shown location, and that feeds the capacity figures below.
				foreach(DungeonDescription dd in this.codex)
				{
					if(dd.name == this.usedMapsWorking[this.selectedUsedMap].name)
					{
						DDesc = dd;
						UnityEngine.GameObject.Destroy(panelDescription.gameObject);
						panelDescription = PGUI.MakeLabel("Description", panel.transform.position + new Vector3(0.0f, 0.0f, 0.0f), dd.description, 1, 172, true, TextAnchor.UpperLeft);
						panelDescription.transform.localScale = new Vector3(0.0032f, -0.0032f, 1.0f);
						GameObject.Destroy(panelDescription.gameObject.GetComponent<LOC>());
						panelDescription.transform.parent = panel.transform;
						panelDescription.transform.localPosition = new Vector3(5.0f, -194.0f, -0.001f);
					}
				}
				
				string textValue = "No data available";
				int workingMap = -1;
				for(int i=0; i<Paging.page.locationState.Count; i++)
				{
					LocationPagingData lpd = Paging.page.locationState[i];
					if(lpd.name == this.usedMapsWorking[this.selectedUsedMap].name)
					{
						workingMap = i;
						textValue = "Level " + lpd.level.ToString() + "\n";
						// Labels come from the DungeonStatus cast; Visited hides Enter Location,
						// which disables Update's entry hotspot for that location.
						switch((DungeonStatus)lpd.status)
						{
							case DungeonStatus.Unexplored:
								textValue = "Unexplored Location";
								panelEnter.renderer.enabled = true;
								break;
							case DungeonStatus.Discovered:
							case DungeonStatus.Reclaimed:
							case DungeonStatus.PlayerDead:
								textValue = textValue + "Unsecured Location";
								panelEnter.renderer.enabled = true;
								break;
							case DungeonStatus.Secured:
								textValue = textValue + "Secured Location";
								panelEnter.renderer.enabled = true;
								break;
							case DungeonStatus.Stronghold:
								textValue = Paging.page.heroes[0].name + "'s Stronghold";
								panelEnter.renderer.enabled = true;
								break;
							case DungeonStatus.Visited:
								textValue = textValue + "Dangerous Location";
								panelEnter.renderer.enabled = false;
								break;
						}
						
						
						
						float partySizeFactor = 13;
						float intensityFactor = 0.8f;
						// Upkeep = ceil(capacity × 13 × (1 + (capacity − 5) × 0.8 +
						// averageDistance / 200)). Capacity 6 and distance 100 give 6 × 13 × 2.3 =
						// 179.4, shown as 180.
						int maintainCost = Mathf.CeilToInt(DDesc.capacity * partySizeFactor * (1 + (DDesc.capacity - 5) * intensityFactor + DDesc.averageDistance / 200.0f));
						// The claim button appears only at status 2 with capacity above 4,
						// capacity at least the band size and upkeep within manpower; status 5 or
						// 6 shows the same figures with the button hidden.
						if(DDesc.capacity > 4 && lpd.status == 2)
						{
							textValue = "Level " + lpd.level.ToString() + "\nDefensible Location\n\nSupports " + DDesc.capacity.ToString() + "\nBand of " + Paging.page.heroes.Count + "\n\nUpkeep " + maintainCost + "\nManpower " + this.manpower + "\n";
							if(DDesc.capacity < Paging.page.heroes.Count)
							{
								textValue = textValue + "\nInsufficient Capacity\n";
							}
							if(maintainCost > this.manpower)
							{
								textValue = textValue + "\nInsufficient Manpower";
							}
							
							if(maintainCost > this.manpower || DDesc.capacity < Paging.page.heroes.Count)
							{
								this.strongholdButton.renderer.enabled = false;
							}
							else
							{
								this.strongholdButton.renderer.enabled = true;
							}
							
							
						}
						else
						{
							if(DDesc.capacity > 4 && (lpd.status == 5 || lpd.status == 6))
							{
								textValue = "Level " + lpd.level.ToString() + "\nUnsecured Location\n\nSupports " + 
								DDesc.capacity.ToString() + 
								"\nBand of " + 
								Paging.page.heroes.Count + 
								"\n\nUpkeep " + 
								maintainCost + 
								"\nManpower " + 
								this.manpower + 
								"\n";
								if(DDesc.capacity < Paging.page.heroes.Count)
								{
									textValue = textValue + "\nInsufficient Capacity\n";
								}
								if(maintainCost > this.manpower)
								{
									textValue = textValue + "\nInsufficient Manpower";
								}
								this.strongholdButton.renderer.enabled = false;
							}
							else
							{
								if(lpd.status == 3)
								{
									textValue = textValue + "\n\n\nSupports " + DDesc.capacity.ToString() + "\nBand of " + Paging.page.heroes.Count + "\n\nUpkeep " + maintainCost + "\nManpower " + this.manpower + "\n";
									this.strongholdButton.renderer.enabled = false;
								}
								else
								{
									this.strongholdButton.renderer.enabled = false;
								}
							}
						}
						break;
					}
				}
				
				// Each refresh builds a new 160×160 texture from the location's minimap flags,
				// white where set and clear elsewhere, while tracking the bounding box of set
				// cells.
				Texture2D mapTex = new Texture2D(160, 160);
				Color[] holdColor = new Color[160 * 160];
				if(workingMap >= 0)
				{
					int minX = 160;
					int maxX = 0;
					int minY = 160;
					int maxY = 0;
					for(int i=0; i<160*160; i++)
					{
						int x = i % 160;
						int y = i / 160;
						if(Paging.page.locationState[workingMap].minimap[i])
						{
							if(x < minX)
							{
								minX = x;
							}	
							if(x > maxX)
							{
								maxX = x;
							}	
							if(y < minY)
							{
								minY = y;
							}	
							if(y > maxY)
							{
								maxY = y;
							}
							holdColor[i] = Color.white;
						}
						else 
						{
							holdColor[i] = Color.clear;
						}
					}
					bool xWider = false;
					if(maxX - minX > maxY - minY)
					{
						xWider = true;
					}
					float ratio = 1.0f;
					if(xWider)
					{
						ratio = (maxX - minX) / 160.0f;
					}
					else 
					{
						ratio = (maxY - minY) / 160.0f;
					}
					ratio = Mathf.Clamp(ratio, 0.0f, 1.0f);
					// The texture is offset so the bounding box centre sits at the panel centre: a
					// box from x 40 to 100 centres at 70, giving offX = (70 − 80) / 160 = −0.0625.
					// Scale (1, −1) flips it vertically and point filtering keeps cells sharp.
					float meanX = (maxX + minX) / 2.0f;
					float meanY = (maxY + minY) / 2.0f;
					float offX = (meanX - 80.0f) / 160.0f;
					float offY = (meanY - 80.0f) / 160.0f;
					mapTex.SetPixels(holdColor);
					mapTex.filterMode = FilterMode.Point;
					mapTex.Apply();
					panelMap.renderer.material.mainTexture = mapTex;
					panelMap.renderer.material.mainTextureOffset = new Vector2(offX, offY);
					panelMap.renderer.material.mainTextureScale = new Vector2(1.0f, -1.0f);
				}
				else 
				{
					// With no state entry the minimap gets a fresh material copy, clearing any
					// earlier texture.
					panelMap.renderer.material = new Material(this.baseMat);
				}
				
				// The metrics label, like the description, is destroyed and recreated rather than
				// edited, reapplying the same scale, parent and local position.
				GameObject.Destroy(panelMetrics.gameObject);
				panelMetrics = PGUI.MakeLabel("Metrics", panel.transform.position + new Vector3(0.0f, 0.0f, 0.0f), textValue, 1, 172, true, TextAnchor.UpperLeft);
				panelMetrics.transform.localScale = new Vector3(0.0032f, -0.0032f, 1.0f);
				GameObject.Destroy(panelMetrics.gameObject.GetComponent<LOC>());
				panelMetrics.transform.parent = panel.transform;
				panelMetrics.transform.localPosition = new Vector3(5.0f, -364.0f, -0.001f);
			}
			
			// SmoothStep eases the slide. timePhase runs 0–2 at 8 per second, so usePhase falls
			// from 1 to 0 and back every quarter second, pulsing both button colours.
			panel.transform.position = this.cam.transform.position + panelPosition + panelOffset * Mathf.SmoothStep(0.0f, 1.0f, movingPhase);
			timePhase = (timePhase + Time.deltaTime * 8.0f) % 2.0f;
			float usePhase = Mathf.Abs(timePhase - 1.0f);
			panelEnter.color = new Color(0.5f + 0.5f * usePhase, 
				0.5f + 0.5f * usePhase, 
				1.0f, 1.0f);
			this.strongholdButton.color = new Color(0.8f + 0.2f * usePhase, 
				0.6f + 0.4f * usePhase, 
				0.4f + 0.6f * usePhase, 1.0f);
			yield return new WaitForSeconds(1.0f/60.0f);
		}
	}
	
	/// <summary>
	/// Zooms from the origin, where ZoomOut leaves the camera, toward the hero: the marker's screen
	/// offset from centre, with y flipped, is halved and clamped to camLimit, and z moves to 310. A
	/// marker at screen (900, 200) on a 1280×720 screen gives (130, 80, 310). CameraZoomed is set
	/// only at the end.
	/// </summary>
	private IEnumerator ZoomIn(float seconds = 1.0f)
	{
		this.CameraIsMoving = true;
		// calculate x,y to move based on the indicator position
		float ratio = 0.5f;
		Vector3 startPos = Vector3.zero;
		Vector3 hit = Input.mousePosition;
		// The marker is projected through the object named Main Camera rather than through cam.
		Camera mainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
		hit = mainCamera.WorldToScreenPoint(this.indicator.transform.position);
		Vector3 endPos = this.cam.transform.position + new Vector3(Mathf.Clamp((hit.x - this.screenHalf.x) * ratio, this.camLimit.x * -1.0f, this.camLimit.x), 
																   Mathf.Clamp((Screen.height - hit.y - this.screenHalf.y) * ratio, this.camLimit.y * -1.0f, this.camLimit.y), 
																   310.0f);
		float timer = 0.0f;
		while(timer < seconds)
		{
			this.cam.transform.position = new Vector3(Mathf.SmoothStep(startPos.x, endPos.x, timer / seconds), 
													  Mathf.SmoothStep(startPos.y, endPos.y, timer / seconds), 
													  Mathf.SmoothStep(startPos.z, endPos.z, timer / seconds));
			timer += Time.deltaTime;
			yield return new WaitForSeconds(1.0f/60.0f);
		}
		this.CameraZoomed = true;
		this.CameraIsMoving = false;
	}
	
	/// <summary>
	/// Eases the camera back to the origin over the given seconds, then clears CameraZoomed;
	/// UpdateInfoPanel slides the panel out as soon as CameraIsMoving is set.
	/// </summary>
	private IEnumerator ZoomOut(float seconds = 1.0f)
	{
		this.CameraIsMoving = true;
		Vector3 endPos = Vector3.zero;
		Vector3 startPos = this.cam.transform.position;
		float timer = 0.0f;
		while(timer < seconds)
		{
			this.cam.transform.position = new Vector3(Mathf.SmoothStep(startPos.x, endPos.x, timer / seconds), 
													  Mathf.SmoothStep(startPos.y, endPos.y, timer / seconds), 
													  Mathf.SmoothStep(startPos.z, endPos.z, timer / seconds));
			timer += Time.deltaTime;
			yield return new WaitForSeconds(1.0f/60.0f);
		}
		this.CameraZoomed = false;
		this.CameraIsMoving = false;
	}
	
	/// <summary>
	/// Pans toward the mouse's offset from screen centre, halved, keeping z, over distance / 365 ×
	/// 0.6 seconds, so a 365-unit pan takes 0.6 seconds; the seconds argument is replaced by that
	/// value.
	/// </summary>
	private IEnumerator ZoomTo(float seconds = 1.0f)
	{
		this.CameraIsMoving = true;
		float ratio = 0.5f;
		Vector3 startPos = this.cam.transform.position;
		Vector3 endPos = this.cam.transform.position + new Vector3((Input.mousePosition.x - this.screenHalf.x) * ratio, 
																(Screen.height - Input.mousePosition.y - this.screenHalf.y) * ratio, 
																0.0f);
		float hyp = Mathf.Sqrt((float)(Math.Pow(startPos.x - endPos.x, 2) + Math.Pow (startPos.y - endPos.y, 2)));
		seconds = hyp / 365.0f * timeFactor;
		float timer = 0.0f;
		while(timer < seconds)
		{
			this.cam.transform.position = new Vector3(Mathf.Clamp(
															Mathf.SmoothStep(startPos.x, endPos.x, timer / seconds), 
															this.camLimit.x * -1.0f, this.camLimit.x), 
													  Mathf.Clamp(
															Mathf.SmoothStep(startPos.y, endPos.y, timer / seconds), 
															this.camLimit.y * -1.0f, this.camLimit.y), 
													  Mathf.SmoothStep(startPos.z, endPos.z, timer / seconds));
			timer += Time.deltaTime;
			yield return new WaitForSeconds(1.0f/60.0f);
		}
		this.CameraIsMoving = false;
	}
	/// <summary>
	/// Pans the camera over a tile at (16x − 640, 16y − 360) with the same distance-based duration
	/// as ZoomTo, then snaps to the clamped end. A zero distance gives zero seconds, so only the
	/// snap happens.
	/// </summary>
	private IEnumerator ZoomToCoords(Vec2 targetCoords, float seconds = 1.0f)
	{
		this.CameraIsMoving = true;
		Vector3 startPos = this.cam.transform.position;
		Vector3 endPos = new Vector3((targetCoords.x * 16) - 640, (targetCoords.y * 16) - 360, this.cam.transform.position.z);
		float hyp = Mathf.Sqrt((float)(Math.Pow(startPos.x - endPos.x, 2) + Math.Pow (startPos.y - endPos.y, 2)));
		seconds = hyp / 365.0f * timeFactor;
		float timer = 0.0f;
		while(timer < seconds)
		{
			this.cam.transform.position = new Vector3(Mathf.Clamp(
			                                                Mathf.SmoothStep(startPos.x, endPos.x, timer / seconds), 
			                                                this.camLimit.x * -1.0f, this.camLimit.x), 
			                                          Mathf.Clamp(
			                                                Mathf.SmoothStep(startPos.y, endPos.y, timer / seconds), 
			                                                this.camLimit.y * -1.0f, this.camLimit.y), 
			                                          Mathf.SmoothStep(startPos.z, endPos.z, timer / seconds));
			timer += Time.deltaTime;
			yield return new WaitForSeconds(0.0f);
		}
		this.cam.transform.position = new Vector3(Mathf.Clamp(endPos.x, this.camLimit.x * -1.0f, this.camLimit.x),
		                                          Mathf.Clamp(endPos.y, this.camLimit.y * -1.0f, this.camLimit.y),
		                                          endPos.z);
		this.CameraIsMoving = false;
	}
	/// <summary>
	/// Creates a help quad just ahead of the camera and each tick sets its vertex alpha to 255
	/// while H or F1 is held and to 0 otherwise.
	/// </summary>
	private IEnumerator UpdateHelpPage()
	{
		Vector3[] vtemp = new Vector3[4];
		Vector3 hold = this.cam.transform.position;
		float zdepth = 0.518f;
		vtemp[0] = hold + new Vector3(-1.0f, -1.0f, zdepth);
		vtemp[1] = hold + new Vector3(1.0f, -1.0f, zdepth);
		vtemp[2] = hold + new Vector3(-1.0f, 1.0f, zdepth);
		vtemp[3] = hold + new Vector3(1.0f, 1.0f, zdepth);
		int[] ttemp = new int[6];
		ttemp[0] = 0;
		ttemp[1] = 2;
		ttemp[2] = 1;
		ttemp[3] = 1;
		ttemp[4] = 2;
		ttemp[5] = 3;
		Vector3[] ntemp = new Vector3[4];
		ntemp[0] = Vector3.up;
		ntemp[1] = Vector3.up;
		ntemp[2] = Vector3.up;
		ntemp[3] = Vector3.up;
		Vector2[] uvtemp = new Vector2[4];
		uvtemp[0] = new Vector2(0.0f, 1.0f);
		uvtemp[1] = new Vector2(1.0f, 1.0f);
		uvtemp[2] = new Vector2(0.0f, 0.0f);
		uvtemp[3] = new Vector2(1.0f, 0.0f);
		Color32[] vctemp = new Color32[4];
		Color32 colr = new Color32(255, 255, 255, 255);
		vctemp[0] = colr;
		vctemp[1] = colr;
		vctemp[2] = colr;
		vctemp[3] = colr;
		Mesh mesh = new Mesh();
		mesh.vertices = vtemp;
		mesh.triangles = ttemp;
		mesh.normals = ntemp;
		mesh.uv = uvtemp;
		mesh.colors32 = vctemp;
		
		GameObject help = new GameObject("Help");
		MeshFilter gel = help.AddComponent<MeshFilter>();
		help.AddComponent<MeshRenderer>();
		help.renderer.material = this.helpScreen;
		gel.mesh = mesh;
		help.transform.localScale = new Vector3(0.54f, 0.3f, 1.0f);
		help.transform.parent = this.cam.transform;
		
		while(true)
		{
			if(Input.GetKey(KeyCode.H) || Input.GetKey(KeyCode.F1))
			{
				colr = new Color32(255, 255, 255, 255);
				vctemp[0] = colr;
				vctemp[1] = colr;
				vctemp[2] = colr;
				vctemp[3] = colr;
			}
			else 
			{
				colr = new Color32(255, 255, 255, 0);
				vctemp[0] = colr;
				vctemp[1] = colr;
				vctemp[2] = colr;
				vctemp[3] = colr;
			}
			gel.mesh.colors32 = vctemp;
			yield return new WaitForSeconds(1.0f/60.0f);
		}
	}
	/// <summary>
	/// One second after load, if the page's spawn flag is set, each status 2 location's countdown
	/// drops by one and every other location's resets to 10; at zero or below the location turns to
	/// status 5, its attendee list is cleared and a spawn effect plays. The flag is then cleared,
	/// and every remaining status 2 location gets a marker effect.
	/// </summary>
	private IEnumerator ProcessRepopulation()
	{
		yield return new WaitForSeconds (1.0f);
		bool anyRespawn = false;
		if(Paging.page.spawn)
		{
			for(int i=0; i<Paging.page.locationState.Count; i++)
			{
				// A location held at status 2 with its counter last reset to 10 reaches zero on
				// the tenth pass with spawn set.
				if(Paging.page.locationState[i].status == 2)
				{
					Paging.page.locationState[i].countDown -= 1;
				}
				else 
				{
					Paging.page.locationState[i].countDown = 10;
				}
				if(Paging.page.locationState[i].countDown <= 0)
				{
					Vector3 location = Vector3.zero;
					
					// Effects take WDBase coordinates by name; a location missing from the world
					// file stays at the origin.
					foreach(LocationData ld in this.WDBase.Locations)
					{
						if(Paging.page.locationState[i].name == ld.name)
						{
							location = new Vector3(ld.coordinates.x * 16 - 640 + 8, ld.coordinates.y * 16 - 360 + 8, 619.0f);
						}
					}
					effects.spawnEffect(1, new Vector3(location.x, location.y - 11, 617), false, false);
					
					Paging.page.locationState[i].attendeeList = null;
					Paging.page.locationState[i].status = 5;
					
					anyRespawn = true;
				}
			}
		}
		if(anyRespawn)
		{
			gaudio.PlaySFX(19, 1, 1, 0, 0, 1);
		}
		Paging.page.spawn = false;
		foreach(LocationPagingData lpd in Paging.page.locationState)
		{
			if(lpd.status == 2)
			{
				Vector3 location = new Vector3();
				foreach(LocationData ld in this.WDBase.Locations)
				{
					if(lpd.name == ld.name)
					{
						location = new Vector3(ld.coordinates.x * 16 - 640 + 8, ld.coordinates.y * 16 - 360 + 8, 619.0f);
						break;
					}
				}
				effects.spawnEffect(2, new Vector3(location.x, location.y - 11, 617), false, false);
			}
		}
	}
	/// <summary>
	/// Loads the world file and splits map file names into unused and used lists, where a world
	/// location becomes usable only if its map file exists. It then restores the selection from the
	/// page, adds status 0 entries for neighbours of status 2 and 4 locations, spawns icons (hidden
	/// until a state entry exists, with house and flag for status 3), and loads the codex.
	/// </summary>
	private void LoadCoreFiles()
	{
		string folderPath = Application.dataPath + "/../Core";
		if(!Directory.Exists(folderPath))
		{
			Directory.CreateDirectory(folderPath);
		}
		if(File.Exists(folderPath + "/WDBase.bbw"))
		{
			this.WDBase = (WorldData)EasySerializer.DeserializeObjectFromFile(folderPath + "/WDBase.bbw");
		}
		this.unusedMaps = this.PopulateFilesList("/../MAPS");
		
		foreach(string s in this.unusedMaps)
		{
			this.unusedMapsWorking.Add(s);
		}
		// Walking the world locations backwards appends them to usedMapsWorking in reverse order,
		// so indices there don't match the world file.
		for(int i=this.WDBase.Locations.Count-1; i>=0; i--)
		{
			if(this.unusedMapsWorking.Contains(this.WDBase.Locations[i].name))
			{
				this.unusedMapsWorking.Remove(this.WDBase.Locations[i].name);
				this.usedMapsWorking.Add(this.WDBase.Locations[i]);
			}
		}
		this.RefreshLists();
		
		// If the saved location name isn't found, selectedUsedMap keeps its current value, 0 in a
		// fresh scene.
		if(Paging.page.location != null)
		{
			for(int i=0; i<this.usedMapsWorking.Count; i++)
			{
				if(this.usedMapsWorking[i].name == Paging.page.location)
				{
					this.selectedUsedMap = i;
				}
			}
			// Neighbours of status 2 or 4 locations get new status 0 entries, which makes their
			// icons visible, their links drawable and them reachable by CalculateSteps.
			List<string> possibleLocations = new List<string>();
			for(int i=0; i<Paging.page.locationState.Count; i++)
			{
				if(Paging.page.locationState[i].status == 2 || Paging.page.locationState[i].status == 4)
				{
					for(int j=0; j<this.usedMapsWorking.Count; j++)
					{
						if(this.usedMapsWorking[j].name == Paging.page.locationState[i].name)
						{
							foreach(Vec2 v in this.usedMapsWorking[j].link)
							{
								foreach(LocationData ld in this.usedMapsWorking)
								{
									if(ld.coordinates.x == v.x && ld.coordinates.y == v.y && !possibleLocations.Contains(ld.name))
									{
										possibleLocations.Add(ld.name);
										break;
									}
								}
							}
						}
					}
				}
			}
			foreach(string s in possibleLocations)
			{
				bool alreadyPresent = false;
				foreach(LocationPagingData lpd in Paging.page.locationState)
				{
					if(lpd.name == s)
					{
						alreadyPresent = true;
						break;
					}
				}
				if(!alreadyPresent)
				{
					LocationPagingData nlpd = new LocationPagingData();
					nlpd.name = s;
					nlpd.status = 0;
					Paging.page.locationState.Add(nlpd);
				}
			}
		}
		
		// Icons are made for every world location, including those whose map file is missing and
		// so were left out of usedMapsWorking.
		foreach(LocationData ld in this.WDBase.Locations)
		{
			tk2dSprite ntk = sprite.MakeSprite(ld.name, new Vector3((ld.coordinates.x * 16) - 640, (ld.coordinates.y * 16) - 360, 619.0f), 7, 210 + ld.icon, Color.white, 0.5f);
			ntk.transform.parent = this.mapIcons.transform;
			ntk.renderer.enabled = false;
			foreach(LocationPagingData lpd in Paging.page.locationState)
			{
				if(lpd.name == ld.name)
				{
					ntk.renderer.enabled = true;
					if(lpd.status == 3)
					{
						sprite.MakeSprite("House", new Vector3((ld.coordinates.x * 16) - 640 + 8, (ld.coordinates.y * 16) - 360 + 8, 618.0f), 7, 44, Color.white, 0.5f).transform.parent = this.mapIcons.transform;
						sprite.MakeAnimatedSprite("Flag", new Vector3(
							ld.coordinates.x * 16 - 640 + 4, 
							ld.coordinates.y * 16 - 360 + 12 - 20, 
							617.9f), "StrongholdFlag", 0.5f);
					}
				}
			}
		}
		
		this.codex = (List<DungeonDescription>)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../Core/WDCodex.bbw");
	}
	
	private GameObject tempLines;
	
	/// <summary>
	/// Names whose status is neither Discovered nor Visited, rebuilt by LayoutLineRenderer and read
	/// by UpdateLineRenderer; null until LayoutLineRenderer runs.
	/// </summary>
	private List<string> validLocations;
	
	/// <summary>
	/// QuitToSavePage and QuitToPartyPage start the outgoing transition, which sets killd, play a
	/// sound and load their scene a second later.
	/// </summary>
	private IEnumerator QuitToSavePage()
	{
		StartCoroutine("CameraTransition", false);
		if(gaudio != null)
		{
			gaudio.PlaySFX(4, 1.0f, 1.0f, 0.2f, 0.0f, 1);
		}
		yield return new WaitForSeconds(1.0f);
		Application.LoadLevel("SaveFiles");
	}
	private IEnumerator QuitToPartyPage()
	{
		StartCoroutine("CameraTransition", false);
		if(gaudio != null)
		{
			gaudio.PlaySFX(4, 1.0f, 1.0f, 0.2f, 0.0f, 1);
		}
		yield return new WaitForSeconds(1.0f);
		Application.LoadLevel("PartyOrganization");
	}
	/// <summary>
	/// Hold-to-quit: while the mouse button is held over the quit rectangle with the camera zoomed
	/// out, the timer falls at three per second, so a full hold takes one second; letting go resets
	/// it to 3. The label shows the rounded-up remainder, "in 2" at 1.4.
	/// </summary>
	private IEnumerator QuitToTitlePage()
	{
		float timer = 3.0f;
		while(timer > 0.0f)
		{
			bool isOverQuit = Gmath.ClickRect(Input.mousePosition, new Rect(16, 0, 168, 32));
			if(isOverQuit && !this.CameraZoomed && Input.GetMouseButton(0))
			{
				timer -= Time.deltaTime * 3.0f;
			}
			else 
			{
				timer = 3.0f;
			}
			this.quitButton.text = "Quit to Title";
			if(timer < 3.0f)
			{
				this.quitButton.text = this.quitButton.text + " in " + Mathf.CeilToInt(timer);
			}
			yield return new WaitForSeconds(1.0f/60.0f);
		}
		StartCoroutine("CameraTransition", false);
		if(gaudio != null)
		{
			gaudio.PlaySFX(4, 1.0f, 1.0f, 0.2f, 0.0f, 1);
		}
		yield return new WaitForSeconds(1.0f);
		Application.LoadLevel("TitlePage");
	}
}
