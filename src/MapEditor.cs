/*
 * Runs an in-game editor for 160×160 isometric dungeon maps. Start loads the hero roster, the item
 * catalogue and the last edited map. Each frame Update turns mouse and keys into grid edits and
 * actor placement, while OnGUI draws the top bar, a tabbed sidebar and modal popups whose buttons
 * only set flags for Update to act on. Every tool reads and writes the shared SaveData in
 * activeFile, whose floorData, solidData, specialData and attendee grids are indexed [x,y]. After
 * a change, EditMap runs DisposeOfOrphans to keep floors enclosed by walls, then UpdateSprites to
 * bring the sprite grids in line, then UpdateAllTransparency. SaveMap first reruns the
 * sleeping-arrangement flood fill, then writes the map as a .bbm file plus a codex entry holding
 * its description and capacity.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;


/// <summary>
/// Holds all editor state in the private fields declared at the bottom. The public fields are
/// serialized, so they can be set in the Unity inspector. The code reads mainImage, iconImage,
/// palette, cam, MenuSkin and sleepLineMaterial without null checks.
/// </summary>
public class MapEditor : MonoBehaviour
{
	//life cycle scripts after this point
	private void Awake()
	{
		// Caps rendering at 60 frames per second, so Update's tick counter, which wraps at 60,
		// cycles about once a second.
		Application.targetFrameRate = 60;
	}

	/// <summary>
	/// Order matters here. The three singletons are fetched before SetupWorkspace and InitializeMap
	/// build sprites and read the music list. The swatch textures are created before
	/// ChangePickerSwatch and LoadMapData fill them.
	/// </summary>
	private void Start()
	{
		Screen.showCursor=true;
		// These cached instances are used later by sprite building and audio calls without null
		// checks.
		sprite = Sprite.instance;
		icons = Icons.instance;
		gaudio = GAudio.Instance;
		
		//setup some initial values
		hSbarValue += thumbsize/2;
		
		//Load a party
		try
		{
			// Reads the party handed over by the previous scene. If the page or its party is
			// missing or empty, the access throws and the catch keeps the four default names. The
			// page is then replaced with a fresh Progress, so this hand-over is read once per
			// editor start.
			if(!Gmath.StringIsEmpty(Paging.page.party[0]))partyMembers = Paging.page.party;
		}
		catch
		{
			Debug.Log("Party was not defined. Using default party.");
		}
		Paging.page = new Progress();

		//generate a list of the available maps and heroes to highlight
		PopulateFilesList();
		// Loads every roster file into Hero, so that UpdateSprites can give placed actors their
		// portrait by name.
		AddHeroes();
		
		SetupWorkspace();
		// Starts from a blank map named New Map, so the GUI and Update always have grids to read,
		// even when no file is loaded.
		InitializeMap();
		InitializeWorkingItem();
		// Reads cat.bbc only if the catalogue folder exists, then fills the listing arrays that
		// the Items tab draws.
		LoadItemCatalogue();
		
		// A level name left by the explore scene is loaded below. LoadMapData also records that
		// name as the most recent edit.
		LevelToLoad = MapExplore.LevelToLoad;
		// Both swatches are 20×20 to match the 400-entry colour arrays that ChangePickerSwatch and
		// ChangeEventSwatch fill. The white call also sets activeFile's ambient light to 1,1,1
		// until a map is loaded.
		swatch = new Texture2D(20,20);
		eventSwatch = new Texture2D(20,20);
		ChangePickerSwatch(Color.white);
	
		// Lists the roster folder. Each full path is cut down below to its bare name for the
		// Actors tab and for attendee keys.
		availableNPCs = System.IO.Directory.GetFiles(Application.dataPath+"/../NPCRoster");
		availableNPCShort = new string[availableNPCs.Length];
		// Four placeholder PC entries. UpdateSprites draws any attendee keyed PCRandom with the
		// generic actor icon instead of a portrait.
		availablePCs = new string[]{"PCRandom","PCRandom","PCRandom","PCRandom"};
		
		for(int i=0;i<availableNPCs.Length;i++)
		{
			// Splits on both separator characters so that the last segment is the file name
			// whichever separator the path uses.
			string[] splitString = availableNPCs[i].Split(new char[] {'/', '\\'}); 
			string preProcessString = splitString[splitString.Length-1];
			// The name drops the 4-character suffix from each roster file name.
			preProcessString = preProcessString.Substring(0,preProcessString.Length-4);
			// This short name must equal the actor name that AddHeroes builds from the same file,
			// because UpdateSprites matches attendee strings against Hero names to find portraits.
			availableNPCShort[i] = preProcessString;
		}
		
		if(!Gmath.StringIsEmpty(LevelToLoad))LoadMapData(LevelToLoad);

		//visual helpers
		InitializeLayoutTexture();
		// UpdateSprites reads activeFile.attendee. Both CreateSaveData and LoadMapData allocate
		// that grid, so this works for a blank map or a loaded one.
		UpdateSprites();
		
		gaudio.PlayMusic(6,1f,0f);
		
		//load the last opened file
		
		try
		{
			// Reopens the map that LoadMapData last recorded. When LevelToLoad was loaded just
			// above, that call already rewrote RecentEdit.tmp with the same name, so the same map
			// loads again. A missing or unreadable temp file is swallowed by the empty catch.
			string savedFile = (string)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../Temp/RecentEdit.tmp");
			LoadMapData(savedFile);
		}
		catch{}
	}


	// Update is called once per frame
	private void Update ()
	{
		//increase timer
		timer = (timer+Time.deltaTime)%2;
		// timer cycles through 0 to 2 seconds, and tick through 0 to 59 frames, about one second
		// at the Awake frame cap.
		tick = (tick+1)%60;
		
		//Update values
		mouseDelta = new Vector2(Input.GetAxisRaw("Mouse X"),Input.GetAxisRaw("Mouse Y"));
		// The mouse counts as over the map only when x lies between the 280-pixel sidebar and 20
		// pixels short of the right edge, and y lies between 20 pixels above the bottom and the
		// 50-pixel top bar. This keeps clicks on the sidebar, toolbar and scrollbars from editing
		// tiles.
		MouseInRange = Gmath.CheckRange((int)Input.mousePosition.x, sideBarWidth, Screen.width-20, true)
					   & Gmath.CheckRange((int)Input.mousePosition.y, 20f, Screen.height-topBarHeight, true);
		
		// Panning needs the Pan button and the left mouse button held together, and only over the
		// map area.
		PanActive = Input.GetButton("Pan")&Input.GetButton("LClick")&MouseInRange;
		// Converts the bottom-left-origin mouse position into map-view pixels measured from the
		// top-left corner below the top bar. For example, on a 1000-pixel-high screen a mouse y of
		// 900 gives 1000-50-900 = 50.
		mouseVpos = new Vector2(Input.mousePosition.x-sideBarWidth, Screen.height-topBarHeight-Input.mousePosition.y);
		anyPrompt = newMapPrompt&loadMapPrompt&saveMapPrompt&deleteMapPrompt&normalizeWPrompt&normalizeFPrompt&normalizeBPrompt&unifyWPrompt&unifyFPrompt&unifyBPrompt;
		anyPrompt = !anyPrompt;
		
		//transform singleton objects
		cameraOffset = new Vector3((int)(2800f*hSbarValue+2800f),(int)(1400f*vSbarValue+1400f),0);
		cam.transform.position = cameraOrigin+cameraOffset;
		// The background moves by the same offset as the camera, so it stays fixed on screen.
		BG.transform.position = bgPos+cameraOffset;
		
		//Plot mouse position
		Vector2 floatCursorOffset = new Vector2(cameraOffset.x,cameraOffset.y);
		// Each map tile spans 40×20 screen pixels, matching the 20 and 10 multipliers in
		// GetCoordsFromPoint.
		Vector2 tileSize = new Vector2(40f,20f);
		Vector2 mousePositionReal = new Vector2(mouseVpos.x+floatCursorOffset.x, mouseVpos.y+ floatCursorOffset.y);
		oldCursorPos = cursorPos;
		// Inverts the isometric projection: y/20 + x/40 gives the tile x and y/20 - x/40 gives the
		// tile y, shifted by -90 and +75 to line up with the camera origin. For example, a real
		// position of (2800,1800) gives ceil(90+70)-90 = 70 and ceil(90-70)+75 = 95. While the
		// context menu is open the cursor stays frozen, so the popup keeps acting on the
		// right-clicked tile.
		if(!contextMenu)cursorPos = new Vector2(Mathf.CeilToInt(mousePositionReal.y/tileSize.y+mousePositionReal.x/tileSize.x)-90,Mathf.CeilToInt(mousePositionReal.y/tileSize.y-mousePositionReal.x/tileSize.x)+75);
		
		mousePositionReal = new Vector2((Screen.width-sideBarWidth)/2+floatCursorOffset.x, (Screen.height-topBarHeight)/2+floatCursorOffset.y);
		// Only tiles 0..159 on both axes are on the grid. Only then is the hover cursor shown and
		// onGrid set, and onGrid gates every edit, the D-key drop point and actor placement.
		if(Gmath.CheckRange((int)cursorPos.x,0,159,true)&&Gmath.CheckRange((int)cursorPos.y, 0, 159, true))
		{
			// Places the cursor at the tile's isometric centre, 10 pixels up. For example, tile
			// (70,95) lands at ((70-95)*20, 10+165*10) = (-500, 1660).
			editCursorIcon.transform.position = new Vector3((cursorPos.x-cursorPos.y)*(tileSize.x/2), 10f+(cursorPos.x+cursorPos.y)*(tileSize.y/2), 1);
			editCursorIcon.color = Color.white;
			onGrid = true;
		}
		else 
		{
			// Off the grid the cursor is hidden with a clear colour. Its transform keeps the last
			// on-grid position, which UpdateLineRenderer still outlines.
			editCursorIcon.color=Color.clear;
			onGrid = false;
		}
		
		
		
		
		
		//handle working flags
		if(newMap)newMapPrompt = true;
		// The button flags set in OnGUI become sticky prompt flags here. Only the popups' own
		// buttons clear them again.
		if(loadMap)loadMapPrompt = true;
		// Saving prompts only when a .bbm with the map's current name already exists; otherwise it
		// writes straight away.
		if(saveMap)
		{
			// For example, a properName of Crypt gives Application.dataPath + /../MAPS/Crypt.bbm.
			string whereTo = Application.dataPath + filePath + "/" + activeFile.properName + ".bbm";
			if(File.Exists(whereTo))saveMapPrompt = true;
			else SaveMap();
		}
		if(deleteMap)deleteMapPrompt = true;
		
		// Normalize and unify rewrite whole-map themes, so each one waits for confirmation through
		// its own prompt flag.
		if(normalizeW)normalizeWPrompt = true;
		if(normalizeF)normalizeFPrompt = true;
		if(normalizeB)normalizeBPrompt = true;
		if(unifyW)unifyWPrompt = true;
		if(unifyF)unifyFPrompt = true;
		if(unifyB)unifyBPrompt = true;

		// Shuffling is applied at once with no prompt. The argument picks which layer ShuffleMap
		// varies.
		if(shuffleW){ShuffleMap("walls"); }
		if(shuffleF){ShuffleMap("floors");}
		if(shuffleB){ShuffleMap("both");  }
		
		
		//floorplan mode
		if(MouseInRange&&!Input.GetButton("Pan")&&onGrid&&toolbarInt==2&&!contextMenu)
		{
			
			//mousedrops
			if(Input.GetMouseButtonDown(0))
			{
				//process single button down
				gaudio.PlaySFX(2,0.3f,1.2f,0.2f,0f,0);
				// A left press only stores the drag start; painting happens on release.
				clickDown = cursorPos;
			}
			if(Input.GetMouseButtonUp(0))
			{
				//process both button drop
				gaudio.PlaySFX(2,0.3f,0.5f,0.2f,0f,0);
				// On release, the stored start and this tile bound the rectangle passed to
				// EditMap. Both ends are then reset to the (-1,-1) sentinel, which
				// UpdateLineRenderer also reads as no drag in progress. A release without a
				// recorded press edits nothing.
				clickUp = cursorPos;
				if(clickDown!=new Vector2(-1,-1)) 
				{
					EditMap(clickDown,clickUp);
					clickUp=new Vector2(-1,-1);
					clickDown=new Vector2(-1,-1);
				}
			}
			//bring on a context menu
			if(Input.GetMouseButtonUp(1))
			{	
				// A right-click opens the tile popup. The binding list is created first because
				// doContextPopup iterates it. If a mechanism binding exists at this tile, its
				// event index is loaded into DoorBinding so the popup shows the current choice.
				// Otherwise DoorBinding keeps its previous value.
				gaudio.PlaySFX(2,0.3f,1.5f,0.2f,0f,0);
				if(activeFile.doorSwitchList==null)activeFile.doorSwitchList = new List<EventBinding>();
				foreach(EventBinding db in activeFile.doorSwitchList)
				{
					if(db.position.x==(int)cursorPos.x && db.position.y==(int)cursorPos.y)
					{
						DoorBinding = db.boundEvent;
						break;
					}
				}
				
				contextMenu = true;
			}
		
			
			//quick pick with scroll wheel
			if(Input.GetAxisRaw("Mouse ScrollWheel")>0)
			{
				// Scrolling up selects the previous swatch in the active picker and scrolls its
				// grid to that row. The grids show six per row with row heights of 31 (floors), 71
				// (walls) and 41 (props) pixels. For example, selectedWall 13 is row 2 and scrolls
				// to 142.
				switch(floorplanToolbar)
				{
					case 0: 
					selectedFloor = Gmath.RollNumber(selectedFloor-1, 0, floors.Length);
					floorScrollPos.y = (selectedFloor/6)*31;
					
					break;
					case 1:
					selectedWall = Gmath.RollNumber(selectedWall-1, 0, walls.Length);
					wallScrollPos.y = (selectedWall/6)*71;
					break;
					case 2:
					selectedProp = Gmath.RollNumber(selectedProp-1, 0, props.Length);
					propScrollPos.y = (selectedProp/6)*41;
					break;
				}
			}
			else if(Input.GetAxisRaw("Mouse ScrollWheel")<0)
			{
				// Scrolling down steps to the next swatch, with the same row scrolling.
				switch(floorplanToolbar)
				{
					case 0: 
					selectedFloor = Gmath.RollNumber(selectedFloor+1, 0, floors.Length);
					floorScrollPos.y = (selectedFloor/6)*31;
					
					break;
					case 1:
					selectedWall = Gmath.RollNumber(selectedWall+1, 0, walls.Length);
					wallScrollPos.y = (selectedWall/6)*71;
					break;
					case 2:
					selectedProp = Gmath.RollNumber(selectedProp+ 1, 0, props.Length);
					propScrollPos.y = (selectedProp/6)*41;
					break;
				}
			}
		}


		//actor mode
		if(MouseInRange&&!Input.GetButton("Pan")&&onGrid&&toolbarInt==4&&!contextMenu&&activeFile.floorData[(int)cursorPos.x,(int)cursorPos.y]>0&&activeFile.solidData[(int)cursorPos.x,(int)cursorPos.y]==0)
		{
			
			//Add an actor with left click
			if(Input.GetMouseButtonDown(0))
			{
				//process single button down
				gaudio.PlaySFX(2,0.3f,1.2f,0.2f,0f,0);
				
				// The condition above already limits actor placement to tiles that have floor and
				// no solid.
				int X = (int)cursorPos.x;
				int Y = (int)cursorPos.y;
				
				
				// Holding Control removes the tile's attendee instead of placing one.
				bool bypass = Input.GetKey(KeyCode.LeftControl)||Input.GetKey(KeyCode.RightControl);
				// At most one of selectedNPC and selectedPC is 0 or more, because the Actors tab
				// resets the other to -1. An NPC stores its roster short name and a PC stores its
				// placeholder key.
				if(selectedNPC>=0)
				{
					// Allocates the attendee grid on demand before the first write.
					if(activeFile.attendee==null)activeFile.attendee = new string[160,160];
					if(!bypass)activeFile.attendee[X,Y] = availableNPCShort[selectedNPC];
				}
				else if(selectedPC>=0)
				{
					if(activeFile.attendee==null)activeFile.attendee = new string[160,160];
					if(!bypass)activeFile.attendee[X,Y] = availablePCs[selectedPC];
				}
				
				if(bypass)activeFile.attendee[X,Y] = null;
				
				
				
				
				// UpdateSprites creates or destroys the actor sprite to match the new attendee
				// value.
				UpdateSprites();
			}
			if(Input.GetMouseButtonUp(0))
			{
				//process both button drop
				gaudio.PlaySFX(2,0.3f,0.5f,0.2f,0f,0);
			}
		}
		
		
		
		
		
		// Redraws the cursor outline every frame. While a drag is in progress the outline
		// stretches back to the start tile.
		UpdateLineRenderer();
		
		//manage peek effects here
		if(cursorPos!=oldCursorPos&&peekMode!=0)UpdateAllTransparency();
		
		//update square footage for map data, update sleeping calcs if relevant
		if(toolbarInt!=oldToolbarInt)
		{
			// Square footage is recomputed on each tab change. Entering the sleeping tab (6) also
			// refreshes the minimap texture drawn there.
			SquareFeet = CalculateSquareFootage();
			if(toolbarInt==6)
			{
				UpdateMapLayout();
			}
		}
		oldToolbarInt = toolbarInt;
		
		//floorplan mode quick change
		if(Input.GetKeyDown(KeyCode.W))floorplanToolbar = 1;
		// W, F and R switch the floor-plan picker between walls, floors and props. The check is
		// not limited to any tab.
		if(Input.GetKeyDown(KeyCode.F))floorplanToolbar = 0;
		if(Input.GetKeyDown(KeyCode.R))floorplanToolbar = 2;
	}
	
	
	
	//pause standalone text
	private void OnApplicationFocus(bool focusStatus) { paused = !focusStatus; }
	
	
	/// <summary>
	/// Runs for every GUI event. Controls use fixed pixel rectangles, and most sidebar tabs stack
	/// rows by advancing layoutHeight by layoutSpace after each row.
	/// </summary>
	private void OnGUI()
	{
		GUI.skin = MenuSkin;
		
		//DRAW MAIN BAR AT TOP
		GUI.Box(new Rect(0,0,Screen.width,topBarHeight), "Bastard Bonds Editor Utility v0.01");
		// Controls up to EndGroup are positioned relative to the top bar.
		GUI.BeginGroup(new Rect(0,0,Screen.width,topBarHeight));
		int topBarX = 600;
		// toolbarInt indexes toolbarStrings. Update and the sidebar switch both branch on its
		// values 0..6.
		toolbarInt = GUI.Toolbar(new Rect(5,5,topBarX,40), toolbarInt, toolbarStrings);
		
		GUI.Label(new Rect(topBarX+50,0,100,20), "FX Preview");
		VFXTog = GUI.Toggle(new Rect(topBarX+20,15,80,20), VFXTog, "Visual");
		SFXTog = GUI.Toggle(new Rect(topBarX+100,15,80,20), SFXTog, "Audio");
		
		// The zoom buttons record the current scroll values as ZoomTo's starting point before
		// starting the coroutine.
		if(GUI.Button(new Rect(topBarX+180,5,60,40),"Zoom to Exit"))
		{
			initialLocation = new Vector2(hSbarValue,vSbarValue);
			StartCoroutine (ZoomTo(exitLocation));
		}
		
		string frm = "(tab) Peek";
		switch(peekMode)
		{
			case 0: frm += "\nNone"; break;
			case 1: frm += "\nNear"; break;
			case 2: frm += "\nAll"; break;
		}
		// The Peek button or the Tab key cycles 0 none, 1 near, 2 all. Wall transparency is
		// reapplied at once rather than waiting for the cursor to move.
		if(GUI.Button(new Rect(topBarX+245,5,70,40),frm)||Input.GetKeyUp(KeyCode.Tab))
		{
			peekMode = (peekMode+1)%3;
			UpdateAllTransparency();
		}
		topBarX+=70;
		
		if(GUI.Button(new Rect(topBarX+245,5,70,40),"Zoom to Dropoff"))
		{
			initialLocation = new Vector2(hSbarValue,vSbarValue);
			// Converts the drop tile to scroll values with the same formula used for the exit. For
			// example, start (80,40) gives h = 0.5-0.25 = 0.25 and v = 0.25+0.5-1 = -0.25.
			Vector2 dropoffLocation = new Vector2(activeFile.startX/160f-activeFile.startY/160f, activeFile.startY/160f+activeFile.startX/160f-1);
			StartCoroutine (ZoomTo(dropoffLocation));
		}
		GUI.Label(new Rect(topBarX+330,15,200,40), "Dropoff Point "+activeFile.startX+","+activeFile.startY+"\nPress D Key");
		// D sets the drop point to the hovered tile. The byte cast is exact because onGrid limits
		// the cursor to 0..159. A drop point on row or column 0 reads as unset to the sleep and
		// explore checks.
		if(Input.GetKeyUp(KeyCode.D)&&onGrid)
		{
			activeFile.startX = (byte)(cursorPos.x);
			activeFile.startY = (byte)(cursorPos.y);
		}
		
		GUI.EndGroup();
		
		
		//DRAW THE SIDE BAR NOW

		//set title for sidebar
		string sidebarString = toolbarStrings[toolbarInt];
		
		if(toolbarInt==0)
		{
			// The File tab title shows the number of map files found instead of the tab name.
			sidebarString = availableMaps.Length+" files";
		}
		
		GUI.Box(new Rect(0,topBarHeight,sideBarWidth,Screen.height-topBarHeight),sidebarString);
		GUI.BeginGroup(new Rect(0,topBarHeight,sideBarWidth,Screen.height-topBarHeight));
		switch(toolbarInt)
		{
			default:  break;
			case 0:
				#region map files
				int sidebarHeight = 0;
				// The map file list and the PNG list share this tab; showPNGs switches between
				// them.
				if(!showPNGs)
				{
					// These buttons only store their result in flags. Update turns the flags into
					// prompts or a direct save.
					newMap = GUI.Button(new Rect(5,5,40,20),"New");  
					loadMap = GUI.Button(new Rect(50,5,50,20),"Load");
					saveMap = GUI.Button(new Rect(105,5,50,20),"Save");
					deleteMap = GUI.Button(new Rect(160,5,60,20),"Delete");

					// Rows are 20 pixels high, one per map file, so the scroll content height is
					// the file count times 20.
					sidebarHeight = availableMaps.Length*20;
					scrollPos = GUI.BeginScrollView(new Rect(5,30,270,Screen.height-topBarHeight-300), scrollPos, new Rect(0, 0, 240, sidebarHeight));
					// fileSelectInt indexes availableMaps, and both the Load and Delete popups
					// read it.
					fileSelectInt = GUI.SelectionGrid(new Rect(0,0,240,sidebarHeight), fileSelectInt, availableMaps,1);
					GUI.EndScrollView ();
					if(GUI.Button(new Rect(5,Screen.height-topBarHeight-260,270,30),"Load Random Dungeon Creator"))
					{
						Application.LoadLevel("MapCreation");
					}
					
					// Needs a drop point with both coordinates above 0. It saves the map, copies
					// the four test party names into the fresh Progress page, adds each to
					// playedHeroes, and then switches scene.
					if(GUI.Button(new Rect(5,Screen.height-topBarHeight-225,270,30),"Save and Explore this Map"))
					{
						if(activeFile.startX>0&&activeFile.startY>0)
						{
							SaveMap();
							Paging.page.party=new string[4];
							for(int j=0;j<4;j++)
							{
								Paging.page.party[j] = partyMembers[j];
								Paging.page.playedHeroes.Add(partyMembers[j]);
							}
							Application.LoadLevel("MapExplore");
						}
						else
						{
							Debug.Log("Add an exit before exploring this map.");
						}
					}
					
					if(GUI.Button(new Rect(5,Screen.height-topBarHeight-190,270,30),"Interpret a PNG"))
					{
						try
						{
							// Both arrays start as the same full paths. The short list is trimmed
							// to names for display, while PNGList keeps the paths for loading.
							PNGList = System.IO.Directory.GetFiles(Application.dataPath+"/../Interpreter");
							PNGShortList = System.IO.Directory.GetFiles(Application.dataPath+"/../Interpreter");
							
							for(int k=0;k<PNGShortList.Length;k++)
							{
								string long_file = PNGShortList[k];
								
								long_file = Path.GetFileName(long_file);
								
								// Keeps only the text before the first dot, so a file named
								// cave.v2.png is listed as cave.
								long_file = long_file.Split(new char[]{'.'})[0];
								
								PNGShortList[k] = long_file;
								
								
							}
						}
						catch
						{
							// A missing Interpreter folder throws and is only logged; the tab
							// still switches to the PNG view.
							Debug.Log ("There are no PNGs to interpret");
						}
						showPNGs = true;
					}
					
					
					int startHeight = Screen.height-topBarHeight-150;
					
					GUI.Label(new Rect(5,startHeight,270,30),"Test Party Members");
					for(int i=0;i<4;i++)
					{
						partyMembers[i] = GUI.TextField(new Rect(5,startHeight+30+i*20,270,20),partyMembers[i]);
					}
					GUI.Label(new Rect(5,startHeight+110,100,20),"Level "+partyLevel);
					partyLevel = (int)GUI.HorizontalSlider(new Rect(105,startHeight+110,170,20),partyLevel,1,50);
				}
				else
				{
					
					GUI.Label(new Rect(5,5,180,20),"PNGs for interpretation");
					if(GUI.Button(new Rect(190,5,20,20),"X"))
					{
						showPNGs=false;
					}
					sidebarHeight = PNGShortList.Length*20;
					PNGScroll = GUI.BeginScrollView(new Rect(5,30,270,Screen.height-topBarHeight-300), PNGScroll, new Rect(0, 0, 240, sidebarHeight));
					PNGSelect = GUI.SelectionGrid(new Rect(0,0,240,sidebarHeight), PNGSelect, PNGShortList,1);
					GUI.EndScrollView ();
					if(GUI.Button(new Rect(5,Screen.height-topBarHeight-260,270,30),"Discard current map and interpret"))
					{

						
						try
						{
							Texture2D imageMap = new Texture2D(2,2);
				            byte[] FileData;
				            FileData = File.ReadAllBytes(PNGList[PNGSelect]);
				            imageMap.LoadImage(FileData); //..this will auto-resize the texture dimensions.
				            Debug.Log ("Image Successfully loaded with dimensions of "+imageMap.width+","+imageMap.height+"\nCommencing interpretation");
							
							for(int j=0;j<160;j++)
							{
								// Texture rows count from the bottom and map rows from the top, so
								// map row j reads image row 159-j. Only the first 160×160 pixels
								// are read.
								int y = 159-j;
								
								for(int i=0;i<160;i++)
								{
									
									Color get = imageMap.GetPixel(i,y);
									
									// Only exactly black or exactly white pixels change tiles.
									// Black becomes solid value 1 with no floor, white becomes
									// floor value 1 with no solid, and any other colour leaves
									// that tile as it was.
									if(get==Color.black)
									{
										activeFile.solidData[i,j] = 1;
										activeFile.floorData[i,j] = 0;
										activeFile.specialData[i,j] = 0;
									}
									else if(get==Color.white)
									{
										activeFile.solidData[i,j] = 0;
										activeFile.floorData[i,j] = 1;
										activeFile.specialData[i,j] = 0;
									}
								}
							}
							
							// Cleanup then walls in floors that lack full neighbours and drops
							// walls with no floor, before the sprites are rebuilt.
							DisposeOfOrphans();
							UpdateSprites();
						}
						catch
						{
							// Any failure here, such as an unreadable file, is only logged. The
							// PNG list closes either way.
							Debug.Log("PNG interpretation was not successful");
						}
						
						showPNGs = false;
					}
					
				}	
				#endregion map files
			break;
			case 1:
				#region map info
				// Rows are stacked top-down: each label or control uses layoutSpace pixels and
				// then advances layoutHeight by that amount.
				int layoutHeight = 0;
				int layoutSpace = 0;
				layoutSpace = 20;
				GUI.Label(new Rect(0,layoutHeight,200,layoutSpace), "Map Name");
				layoutHeight+=layoutSpace;
				layoutSpace=25;
				activeFile.properName = GUI.TextField(new Rect(10,layoutHeight,260,layoutSpace),activeFile.properName);
				layoutHeight+=layoutSpace;
				layoutSpace=20;
				GUI.Label(new Rect(10,layoutHeight,270,layoutSpace), "Themes will be used when normalizing");
				layoutHeight+=layoutSpace;
				GUI.Label(new Rect(10,layoutHeight,200,layoutSpace), "Floor Theme "+selectedFloorStyle);
				layoutHeight+=layoutSpace;
				
				// An open theme list replaces the theme button with a scroll list, and picking a
				// different theme or pressing x closes it. Opening one list closes the other, so
				// only one takes up the panel.
				if(floorStyleTB)
				{
					// The x button sits on the label row just above, hence
					// layoutHeight-layoutSpace.
					bool closeTB = GUI.Button(new Rect(240,layoutHeight-layoutSpace,20,layoutSpace),"x");
					if(closeTB) floorStyleTB = !closeTB;
					layoutSpace = 231;
					floorStyleScroll = GUI.BeginScrollView(new Rect(10,layoutHeight,270,layoutSpace),floorStyleScroll,new Rect(0,0,250,floorSamples.Length*36));
					int mem = selectedFloorStyle;
					selectedFloorStyle = GUI.SelectionGrid(new Rect(0,0,250,floorSamples.Length*36), selectedFloorStyle,floorSamples,1);
					if(selectedFloorStyle!=mem)floorStyleTB = false;
					GUI.EndScrollView();
				}
				else
				{
					layoutSpace = 36;
					bool openTB = GUI.Button(new Rect(10,layoutHeight,250,layoutSpace),floorSamples[selectedFloorStyle]);
					if(openTB)
					{
						floorStyleTB = openTB;
						wallStyleTB = false;
					}                    
				}
				layoutHeight+=layoutSpace;
				layoutSpace = 20;
				
				GUI.Label(new Rect(10,layoutHeight,200,layoutSpace), "Wall Theme "+selectedWallStyle);
				layoutHeight+=layoutSpace;
				
				if(wallStyleTB)
				{
					bool closeTB = GUI.Button(new Rect(240,layoutHeight-layoutSpace,20,layoutSpace),"x");
					if(closeTB) wallStyleTB = !closeTB;
					layoutSpace = 271;
					wallStyleScroll = GUI.BeginScrollView(new Rect(10,layoutHeight,270,layoutSpace),wallStyleScroll,new Rect(0,0,250,wallSamples.Length*76));
					int mem = selectedWallStyle;
					selectedWallStyle = GUI.SelectionGrid(new Rect(0,0,250,wallSamples.Length*76), selectedWallStyle,wallSamples,1);
					if(selectedWallStyle!=mem)wallStyleTB = false;
					GUI.EndScrollView();
				}
				else
				{
					layoutSpace = 76;
					bool openTB = GUI.Button(new Rect(10,layoutHeight,250,layoutSpace),wallSamples[selectedWallStyle]);
					if(openTB)
					{
						wallStyleTB = openTB;
						floorStyleTB = false;
					}
				}
				layoutHeight+=layoutSpace+10;
				layoutSpace = 20;
				GUI.Label(new Rect(20,layoutHeight,55,layoutSpace), "Walls");
				// Each row's three buttons only set flags. Update opens the matching confirm
				// popup, or shuffles directly.
				normalizeW = GUI.Button(new Rect(70,layoutHeight,70,layoutSpace),"Normalize");
				unifyW = GUI.Button(new Rect(145,layoutHeight,45,layoutSpace),"Unify");
				shuffleW = GUI.Button(new Rect(195,layoutHeight,55,layoutSpace),"Shuffle");
				layoutHeight+=layoutSpace;
				GUI.Label(new Rect(20,layoutHeight,55,layoutSpace), "Floors");
				normalizeF = GUI.Button(new Rect(70,layoutHeight,70,layoutSpace),"Normalize");
				unifyF = GUI.Button(new Rect(145,layoutHeight,45,layoutSpace),"Unify");
				shuffleF = GUI.Button(new Rect(195,layoutHeight,55,layoutSpace),"Shuffle");
				layoutHeight+=layoutSpace;
				GUI.Label(new Rect(20,layoutHeight,55,layoutSpace), "Both");
				normalizeB = GUI.Button(new Rect(70,layoutHeight,70,layoutSpace),"Normalize");
				unifyB = GUI.Button(new Rect(145,layoutHeight,45,layoutSpace),"Unify");
				shuffleB = GUI.Button(new Rect(195,layoutHeight,55,layoutSpace),"Shuffle");
				layoutHeight+=layoutSpace+2;
				layoutSpace = 20;
				GUI.Label (new Rect(10,layoutHeight,60,layoutSpace), "Music");
				// Choosing a different song closes the list. SaveMap stores selectedSong in the
				// map's music field.
				if(showMusicList)
				{
					layoutSpace = 200;
					MusicScrollPos = GUI.BeginScrollView(new Rect(70,layoutHeight,200,layoutSpace),MusicScrollPos,new Rect(70,layoutHeight,180,listOfSongs.Length*20));
					oldSelectedSong = selectedSong;
					selectedSong = GUI.SelectionGrid(new Rect(70,layoutHeight,180,listOfSongs.Length*20), selectedSong, listOfSongs, 1);
					if(selectedSong != oldSelectedSong)showMusicList = false;
					GUI.EndScrollView();
					if(GUI.Button(new Rect(10,layoutHeight+20,50,20), "Cancel"))showMusicList = false;
					layoutHeight+=layoutSpace;
				}
				else
				{
					if(GUI.Button(new Rect(70,layoutHeight,200,layoutSpace), listOfSongs[selectedSong]))showMusicList = true;
					layoutHeight+=layoutSpace;
				}
				
				
				layoutSpace = 20;
				GUI.Label(new Rect(10,layoutHeight,200,layoutSpace), "Ambient Sound Effects");
				layoutHeight+=layoutSpace;
				GUI.Label(new Rect(10,layoutHeight,200,layoutSpace), "Ambient Light");

				// Clicks on this 140×20 palette strip pick the ambient light colour.
				Rect columnTwo = new Rect(130, layoutHeight, 140, 20);
				GUI.DrawTexture(columnTwo, palette);
				GUI.DrawTexture(new Rect(105, layoutHeight, 20, 20), swatch);
				
				// Picking reads the raw MouseUp event. u is the fraction across the strip, and v
				// is flipped because GUI y grows downward while texture v grows upward. For
				// example, a click 35 pixels into the strip gives u = 0.25.
				if(Event.current.type == EventType.MouseUp)
				{
					
					Vector2 localMouse = Event.current.mousePosition;
					if (!(localMouse.x < columnTwo.x || localMouse.x > columnTwo.xMax || localMouse.y < columnTwo.y || localMouse.y > columnTwo.yMax))
					{
						float u = (localMouse.x - columnTwo.x) / columnTwo.width;
						float v = 1 - (localMouse.y - columnTwo.y) / columnTwo.height;
						
						// ChangePickerSwatch repaints the swatch and also stores the colour as
						// 0..1 floats in activeFile.
						Color32 col = palette.GetPixelBilinear(u, v);
						ChangePickerSwatch(col);
					}
				}
				
				layoutHeight+=layoutSpace;
				GUI.Label(new Rect(10,layoutHeight,200,layoutSpace), "Ambient Visuals");
				layoutHeight+=layoutSpace;
				// Each open tile counts as 16 square feet, so dividing by 16 gives back the tile
				// count; 400 sqft is 25 tiles.
				GUI.Label(new Rect(10,layoutHeight,280,layoutSpace), "Square Footage - "+SquareFeet+"sqft / "+(SquareFeet/16)+" tiles");
				layoutHeight+=layoutSpace;
				GUI.Label(new Rect(10,layoutHeight,200,layoutSpace), "Supports ");
				layoutHeight+=layoutSpace;
				GUI.Label(new Rect(10,layoutHeight,280,layoutSpace), "Description");
				layoutHeight+=layoutSpace;
				// SaveMap writes this text into the map's codex entry, not into the .bbm file.
				description = GUI.TextArea(new Rect(10,layoutHeight,260,160),description);
				#endregion map info
			break;
			case 2:
				#region floor plan	
				layoutHeight = 5;
				layoutSpace = 20;
				// floorplanToolbar selects the layer a drag paints: 0 floors, 1 walls, 2 props.
				floorplanToolbar = GUI.Toolbar(new Rect(5,layoutHeight,210,layoutSpace), floorplanToolbar, new string[]{"Edit Floors","Edit Walls","Edit Props"});
				
				layoutHeight+=layoutSpace+2;
				
				//floorplan mode
				bool shift = Input.GetKey(KeyCode.LeftShift)||Input.GetKey(KeyCode.RightShift);
				bool ctrl = Input.GetKey(KeyCode.LeftControl)||Input.GetKey(KeyCode.RightControl);
				bool spc = Input.GetKey(KeyCode.Space);
				// Modifier keys choose EditMap's mode. Control gives 1 (delete), Shift gives 2
				// (pick the tile under the cursor), and Space gives 3, which matches no EditMap
				// case, so only cleanup runs. No modifier gives 0 (paint). The mode is refreshed
				// only while this tab is drawn, which is also the only tab where Update calls
				// EditMap.
				if(ctrl)floorplanMode = 1;
				else if(shift)floorplanMode = 2;
				else if(spc)floorplanMode = 3;
				else floorplanMode = 0;
				
				//Parse floor selection area
				layoutSpace = 20;
				GUI.Label(new Rect(5,layoutHeight,270,layoutSpace),"Selected Floor "+selectedFloor);
				layoutHeight+=layoutSpace;
				layoutSpace = 4*31;
				// The content height is the number of full rows times the row height: 288 floor
				// tiles / 6 × 31 = 1488 pixels.
				sidebarHeight = floors.Length/6*31;
				floorScrollPos = GUI.BeginScrollView(new Rect(5,layoutHeight,270,layoutSpace),floorScrollPos,new Rect(0,0,250,sidebarHeight));
				int memF = selectedFloor;
				selectedFloor = GUI.SelectionGrid(new Rect(0,0,250,sidebarHeight), selectedFloor,floors,6);
				// Picking from a grid also switches the painting layer to that grid.
				if(memF!=selectedFloor)floorplanToolbar = 0;
				GUI.EndScrollView();
				layoutHeight+=layoutSpace;
				
				//Parse wall selection area
				layoutSpace = 20;
				// The picker shows 6 walls per theme, but stored solid values reserve 8 slots per
				// theme. The label therefore shows the sprite id: selectedWall 7 (theme 1, second
				// wall) shows as 9, and EditMap stores it as 10.
				GUI.Label(new Rect(5,layoutHeight,270,layoutSpace),"Selected Wall "+(selectedWall+(selectedWall/6)*2));
				layoutHeight+=layoutSpace;
				layoutSpace = 4*71;
				// 216 wall tiles / 6 × 71 = 2556 pixels of scroll content.
				sidebarHeight = walls.Length/6*71;
				wallScrollPos = GUI.BeginScrollView(new Rect(5,layoutHeight,270,layoutSpace),wallScrollPos,new Rect(0,0,250,sidebarHeight));
				int memW = selectedWall;
				selectedWall = GUI.SelectionGrid(new Rect(0,0,250,sidebarHeight), selectedWall,walls,6);
				if(memW!=selectedWall)floorplanToolbar = 1;
				GUI.EndScrollView();
				layoutHeight+=layoutSpace;
				
				
				
				//Parse prop selection area
				layoutSpace = 20;
				GUI.Label(new Rect(5,layoutHeight,270,layoutSpace),"Selected Prop "+selectedProp);
				layoutHeight+=layoutSpace;
				layoutSpace = 4*41;
				// 612 prop tiles / 6 × 41 = 4182 pixels of scroll content.
				sidebarHeight = props.Length/6*41;
				propScrollPos = GUI.BeginScrollView(new Rect(5,layoutHeight,270,layoutSpace),propScrollPos,new Rect(0,0,250,sidebarHeight));
				int memP = selectedProp;
				selectedProp = GUI.SelectionGrid(new Rect(0,0,250,sidebarHeight), selectedProp,props,6);
				if(memP!=selectedProp)floorplanToolbar = 2;
				GUI.EndScrollView();
				layoutHeight+=layoutSpace;
				#endregion floor plan

			break;
			case 3:
				#region map events
				
				// Nothing is drawn when the events list is null; an empty list shows only a hint
				// line.
				bool check = activeFile.eventsList!=null;
				if(check)
				{
					if(activeFile.eventsList.Count>0)
					{
					
					
					//Generate a list of events
					layoutHeight = 5;
					layoutSpace = 20;
					GUI.Label(new Rect(5,layoutHeight,270,layoutSpace),"Event List");
					layoutHeight+=layoutSpace;
					// An out-of-range selection, such as one left after events were removed, is
					// reset to 0. For this pass workingEvent then stays a blank object that is not
					// in the list.
					EventData workingEvent = new EventData();
					try{ workingEvent = activeFile.eventsList[eventSelectInt];}
					catch { eventSelectInt = 0;}
					
					
					//generate descriptive names for the list
					string[] listOfEvents = new string[activeFile.eventsList.Count];					
					for(int i=0;i<activeFile.eventsList.Count;i++)
					{
						// Labels read like 003: 012,045: Brazier, that is, list index, then tile
						// x,y, then name.
						Point gp = activeFile.eventsList[i].position;
						listOfEvents[i] = i.ToString("000")+": "+gp.x.ToString("000")+","+gp.y.ToString("000")+": "+activeFile.eventsList[i].name;
					}
					sidebarHeight = listOfEvents.Length*20;
					layoutSpace = 140;
					scrollPos = GUI.BeginScrollView(new Rect(5,layoutHeight,270,layoutSpace), scrollPos, new Rect(0, 0, 240, sidebarHeight));
					eventSelectInt = GUI.SelectionGrid(new Rect(0,0,240,sidebarHeight), eventSelectInt, listOfEvents,1);
					GUI.EndScrollView ();
					layoutHeight+=layoutSpace;
					
					//Manage details of selected event
					layoutSpace = 20;
					GUI.Label(new Rect(5,layoutHeight,270,layoutSpace),"Event Name");
					// Editing through workingEvent changes the list entry itself. EventData must
					// be a reference type, because the lines below assign fields through the list
					// indexer, which C# rejects for struct elements.
					workingEvent.name = GUI.TextField(new Rect(100,layoutHeight,170,layoutSpace),workingEvent.name);
					layoutHeight+=layoutSpace;
					
					GUI.Label(new Rect(5,layoutHeight,270,layoutSpace),"Light Color");
					Rect columnThree = new Rect(127, layoutHeight, 140, 20);
					GUI.DrawTexture(columnThree, palette);
					GUI.DrawTexture(new Rect(102, layoutHeight, 20, 20), eventSwatch);
					
					if(Event.current.type == EventType.MouseUp)
					{
						
						Vector2 localMouse = Event.current.mousePosition;
						// Uses the same picking maths as the ambient palette. The chosen colour is
						// written straight to the selected event as bytes.
						if (!(localMouse.x < columnThree.x || localMouse.x > columnThree.xMax || localMouse.y < columnThree.y || localMouse.y > columnThree.yMax))
						{
							float nu = (localMouse.x - columnThree.x) / columnThree.width;
							float nv = 1 - (localMouse.y - columnThree.y) / columnThree.height;
							
							Color32 col = palette.GetPixelBilinear(nu, nv);
							activeFile.eventsList[eventSelectInt].lightR=col.r;
							activeFile.eventsList[eventSelectInt].lightG=col.g;
							activeFile.eventsList[eventSelectInt].lightB=col.b;
						}
						
					}
					// The event swatch is repainted from the stored bytes on every GUI event, so
					// it always shows the selected event's light.
					Color32 workCol = new Color32(activeFile.eventsList[eventSelectInt].lightR,activeFile.eventsList[eventSelectInt].lightG,activeFile.eventsList[eventSelectInt].lightB,255);
					ChangeEventSwatch(workCol);
					
					
					layoutHeight+=layoutSpace;
					GUI.Label(new Rect(5,layoutHeight,270,layoutSpace),"Light Range "+workingEvent.lightRange.ToString());
					// Light range runs 0..12, cast to int so it only takes whole values.
					workingEvent.lightRange = (int)GUI.HorizontalSlider(new Rect(105,layoutHeight+5,60,layoutSpace),workingEvent.lightRange,0,12);

					//Toggles
					workingEvent.stepOn = GUI.Toggle(new Rect(190,layoutHeight,walkableWidth,20),workingEvent.stepOn,"StepTrigger");
					layoutHeight+=layoutSpace;
					workingEvent.enabled = GUI.Toggle(new Rect(enablePos,layoutHeight-3,enableWidth,20),workingEvent.enabled,"Enabled");
					workingEvent.walkable = GUI.Toggle(new Rect(walkablePos,layoutHeight-3,walkableWidth,20),workingEvent.walkable,"Walkable");
					workingEvent.on = GUI.Toggle(new Rect(onPos,layoutHeight-3,onWidth,20),workingEvent.on,"On");
					layoutHeight+=layoutSpace;
					workingEvent.mustTouch = GUI.Toggle(new Rect(walkablePos+20,layoutHeight-3,telecapWidth,20),workingEvent.mustTouch,"MustTouch");
					workingEvent.invisible = GUI.Toggle(new Rect(walkablePos+110,layoutHeight-3,80,20),workingEvent.invisible,"Invisible");
					
					
					
					// Converts the event's tile to scroll values with the same formula used for
					// the exit and the drop point.
					if(GUI.Button(new Rect(5,layoutHeight,90,layoutSpace),"Zoom to Event"))
					{
						initialLocation = new Vector2(hSbarValue,vSbarValue);
						int x = activeFile.eventsList[eventSelectInt].position.x;
						int y = activeFile.eventsList[eventSelectInt].position.y;
						Vector2 distination = new Vector2(x/160f-y/160f, y/160f+x/160f-1);
						StartCoroutine (ZoomTo(distination));
					}
					layoutHeight+=layoutSpace;
					//Value index
					GUI.Label(new Rect(5,layoutHeight,60,50),"Value "+workingEvent.val);
					// Value is limited to 0..128 and stored as a byte.
					workingEvent.val = (byte)GUI.HorizontalSlider(new Rect(70,layoutHeight+5,205,layoutSpace),(int)workingEvent.val,0,128);
					layoutHeight+=layoutSpace;
					
					//Script management
					layoutSpace = 350;
					workingEvent.script = GUI.TextArea(new Rect(5,layoutHeight,270,layoutSpace),workingEvent.script);
					layoutHeight+=layoutSpace;
					layoutSpace = 20;
					
					
					// Writes the script to temp/scriptText.txt, creating the folder if needed, and
					// opens the file with the system's default handler. Refresh reads the file
					// back into the event.
					if(GUI.Button(new Rect(5,layoutHeight,120,layoutSpace),"Edit Externally"))
					{
						if(!Directory.Exists(Application.dataPath+"/../temp"))Directory.CreateDirectory(Application.dataPath+"/../temp");
						File.WriteAllText(Application.dataPath+"/../temp/scriptText.txt", workingEvent.script);
						System.Diagnostics.Process.Start(Application.dataPath+"/../temp/scriptText.txt");
						editingExternally = true;
					}
					if(GUI.Button(new Rect(130,layoutHeight,120,layoutSpace),"Refresh"))
					{
						workingEvent.script = File.ReadAllText(Application.dataPath+"/../temp/scriptText.txt");
					}
					// editingExternally is cleared as soon as the editor has focus again.
					if(!paused&&editingExternally)
					{
						 editingExternally = false;
					}
					
					
					}
					else
					{
						layoutHeight = 5;
						layoutSpace = 20;
						GUI.Label(new Rect(5,layoutHeight,270,layoutSpace),"Convert Props into events");
					}
				}

				#endregion map events
			break;
			
			case 4:
				#region actors
				
				// Picking a PC clears the NPC choice and the reverse, so Update places only one
				// kind of actor at a time.
				int poolPC = selectedPC;
				selectedPC = GUI.SelectionGrid(new Rect(5,5,120,69), selectedPC,availablePCs,1);
				if(poolPC!=selectedPC)selectedNPC = -1;
				
				int poolNPC = selectedNPC;
				// NPC names are laid out in two columns; a content height of 8 pixels per name
				// gives 16 pixels per two-name row.
				NPCScrollPos = GUI.BeginScrollView(new Rect(5,80,285,560),NPCScrollPos,new Rect(5,80,265,availableNPCShort.Length*8));
				selectedNPC = GUI.SelectionGrid(new Rect(5,80,265,availableNPCShort.Length*8),selectedNPC,availableNPCShort,2);
				GUI.EndScrollView();
				if(poolNPC!=selectedNPC)selectedPC = -1;
				
				#endregion actors
			break;
			case 5:
				#region items & equipment
				if(GUI.Button(new Rect(5,15,60,24),"New"))
				{
					InitializeWorkingItem();
				}
				// Load copies the selected catalogue entry into workingItem and needs a non-empty
				// catalogue.
				if(GUI.Button(new Rect(70,15,60,24),"Load")&&itemCatalogue.Count>0)
				{
					ItemLoadFromList();	
				}
				if(GUI.Button(new Rect(135,15,60,24),"Save"))
				{
					// Save replaces any entry with the same name, writes cat.bbc and re-sorts the
					// catalogue.
					ItemSaveToList();
					SortItemCatalogue();
				}
				// Delete needs a valid selection. The catalogue file is rewritten at once, and the
				// selection is clamped to the shorter list: deleting the last of 5 items moves the
				// selection to index 3.
				if(GUI.Button(new Rect(200,15,60,24),"Delete")&&itemCatalogue.Count>0&&selectedItem<itemCatalogue.Count)
				{
					itemCatalogue.RemoveAt(selectedItem);
					selectedItem = Mathf.Clamp(selectedItem,0,itemCatalogue.Count-1);
					// The clamp gives -1 when the list is now empty, so the selection is raised to
					// 0. An emptied catalogue then resets the working item to a blank one.
					if(selectedItem<0)selectedItem = 0;
					if(itemCatalogue.Count>0)
					{
						ItemLoadFromList();
					}
					else InitializeWorkingItem();
					
					if(!Directory.Exists(Application.dataPath+cataloguePath))
					{
						Directory.CreateDirectory(Application.dataPath+cataloguePath);
					}
					
					EasySerializer.SerializeObjectToFile(itemCatalogue,Application.dataPath+cataloguePath+"/cat.bbc");
					SortItemCatalogue();
				}
				
				itemPane = GUI.BeginScrollView(new Rect(5,45,272,600), itemPane, new Rect(5,45,250,itemCatalogue.Count*20));
				
					// The three parallel grids share selectedItem, so clicking a slot, name or
					// price cell selects the same row.
					selectedItem = GUI.SelectionGrid(new Rect(5,45,80,itemCatalogue.Count*20),selectedItem,itemCatalogueSlots,1);
					selectedItem = GUI.SelectionGrid(new Rect(85,45,120,itemCatalogue.Count*20),selectedItem,itemCatalogueListing,1);
					selectedItem = GUI.SelectionGrid(new Rect(205,45,50,itemCatalogue.Count*20),selectedItem,itemCataloguePrices,1);
				
				GUI.EndScrollView();
				
				// Ends the sidebar group early so the item details box is placed in screen space.
				// The group begun below is the one closed by the EndGroup after the switch.
				GUI.EndGroup();
				
				
				
				Vector2 itemWindowSize = new Vector2(30,20);
				GUI.Box(new Rect(sideBarWidth+itemWindowSize.x,topBarHeight+itemWindowSize.y,Screen.width-sideBarWidth-itemWindowSize.x*2,Screen.height-topBarHeight-itemWindowSize.y*2),"Item Details");
				GUI.BeginGroup(new Rect(sideBarWidth+itemWindowSize.x,topBarHeight+itemWindowSize.y,Screen.width-sideBarWidth-itemWindowSize.x*2,Screen.height-topBarHeight-itemWindowSize.y*2));
				
				int layout_height = 5;
				int layout_width = 20;
				GUI.Label(new Rect(5,layout_height,100,layout_width),"Name");
				workingItem.name = GUI.TextField(new Rect(80,layout_height,200,layout_width),workingItem.name);
				layout_height+=layout_width;
				GUI.Label(new Rect(5,layout_height,100,layout_width),"Slot");
				// The toolbar index maps straight to the itemSlot value, whose names fill
				// itemSlotsListing in enum order.
				workingItem.slot = (itemSlot)GUI.Toolbar(new Rect(40,layout_height,540,layout_width),(int)workingItem.slot,itemSlotsListing);
				layout_height+=layout_width;
				
				layout_height+=5;
				
				
				// Both grids choose which of the five effect slots the power grid below edits.
				selectedEffect = GUI.SelectionGrid(new Rect(5,layout_height,30,220),selectedEffect, new string[]{"1","2","3","4","5"},1);
				selectedEffect = GUI.SelectionGrid(new Rect(35,layout_height,80,220),selectedEffect, new string[]
					                                  {
					    workingItem.effects[0].Power.ToString(),
					    workingItem.effects[1].Power.ToString(),
					    workingItem.effects[2].Power.ToString(),
					    workingItem.effects[3].Power.ToString(),
					    workingItem.effects[4].Power.ToString()
				},1);
				
				for(int iter=0;iter<5;iter++)
				{
					// Magnitude is offered only for a real power, clamped to GetPowerRange. Powers
					// without a range get (0,0) and so stay at 0, and clearing a power resets its
					// magnitude to 0.
					if(workingItem.effects[iter].Power>ItPow.None)
					{
						Point powRange = GetPowerRange(workingItem.effects[iter].Power);
						workingItem.effects[iter].magnitude = Mathf.Clamp((int)GUI.HorizontalSlider(new Rect(120,layout_height+iter*44+30,540,30),(int)workingItem.effects[iter].magnitude,powRange.x,powRange.y),powRange.x,powRange.y);
					}
					else workingItem.effects[iter].magnitude=0;
					string magnStr = workingItem.effects[iter].magnitude.ToString();
					if(workingItem.effects[iter].magnitude==0)magnStr = "No Magnitude";
					GUI.Label(new Rect(120,layout_height+iter*44+16,100,30),magnStr);
					GUI.Label(new Rect(120,layout_height+iter*44,600,30),GetPowerDescription(workingItem.effects[iter].Power));
						
				}
				
				
				// The power grid has 10 columns. Its index is cast straight back to ItPow,
				// matching the enum-ordered names built in SetupWorkspace.
				int hte = 10;
				workingItem.effects[selectedEffect].Power = (ItPow)GUI.SelectionGrid(new Rect(5,280,920,itemEffectsListing.Length/hte*24),(int)workingItem.effects[selectedEffect].Power,itemEffectsListing,hte);
				
				
				
				// Shows the chosen icon at 64 pixels. The grid below picks among the 225 icons, 15
				// per row.
				GUI.DrawTexture(new Rect(590, 5, 64, 64),largeIcons[workingItem.index]);
				workingItem.index = GUI.SelectionGrid(new Rect(680,20,255,255),workingItem.index,largeIcons,15);
				#endregion items & equipment
			break;
			
			case 6:
				#region sleeping assignments
				layoutHeight = 15;
				layoutSpace = 30;
				if(GUI.Button(new Rect(5,layoutHeight,200,layoutSpace),"Calculate Sleeping Arrangements"))
				{
					// Runs the coroutine version with a 5 ms pause per flood wave, so the minimap
					// shows the fill spreading.
					StartCoroutine(CSA(0.005f));
				}
				layoutHeight += layoutSpace;
				// Toggles whether props, solids of 300 and up, may sit inside a tent's footprint.
				if(GUI.Button(new Rect(5,layoutHeight,200,layoutSpace),"Ignore props "+sleepIgnoreProps))
				{
					sleepIgnoreProps = !sleepIgnoreProps;
				}
				layoutHeight+=layoutSpace+10;
				layoutSpace = 20;
				GUI.Label(new Rect(5,layoutHeight,200,layoutSpace),"Sleeping Capacity "+numberOfSpots);
				layoutHeight+=layoutSpace;
				GUI.Label(new Rect(5,layoutHeight,200,layoutSpace),"Average Tent Distance "+averageDistanceToDoor);
				layoutHeight+=layoutSpace;
				GUI.Label(new Rect(5,layoutHeight,200,layoutSpace),"Closest Tent "+closestTent);
				layoutHeight+=layoutSpace;
				GUI.Label(new Rect(5,layoutHeight,200,layoutSpace),"Furthest Tent "+furthestTent);
				layoutHeight+=layoutSpace;
				#endregion sleeping assignments
			break;
		
		}
		GUI.EndGroup();

		//handle right panning
		int barSize = 20;
		// The values from before panning and the scrollbars are kept, so the checks below can tell
		// which axis the user moved.
		storeHSBar = hSbarValue;
		storeVSBar = vSbarValue;
		if(PanActive&&!contextMenu)
		{
			// Dragging right lowers hSbarValue and dragging up raises vSbarValue, so the map
			// follows the mouse. The two factors set the pan speed per unit of mouse movement.
			hSbarValue -= mouseDelta.x*0.0015f;
			vSbarValue += mouseDelta.y*0.0025f;
		}
		//draw and update horizontal bar
		hSbarValue = GUI.HorizontalScrollbar(new Rect(sideBarWidth+10,Screen.height-barSize,Screen.width-(sideBarWidth+barSize*1.5f),barSize),hSbarValue,thumbsize,-1f,1f+thumbsize);
		//draw and update vertical bar
		vSbarValue = GUI.VerticalScrollbar(new Rect(Screen.width-barSize,topBarHeight+5,barSize,Screen.height-(topBarHeight+barSize*1.25f)),vSbarValue,thumbsize,-1f,1f+thumbsize);
		
		//check for envelope infraction
		if(storeHSBar!=hSbarValue)
		{
			// Keeps |h|+|v| ≤ 1, a diamond matching the isometric map's outline. When h moves past
			// the edge, v shrinks toward zero and keeps its sign: h 0.7 with v 0.5 becomes v 0.3.
			// The vertical check below does the same the other way round.
			if(Mathf.Abs(vSbarValue)+Mathf.Abs(hSbarValue)>1)
			{
				vSbarValue = (1-Mathf.Abs(hSbarValue))*(vSbarValue/Mathf.Abs(vSbarValue));
			}
			// Updating storeVSBar keeps the second check from treating this correction as a
			// vertical move.
			storeVSBar = vSbarValue;
		}
		if(storeVSBar!=vSbarValue)
		{
			if(Mathf.Abs(vSbarValue)+Mathf.Abs(hSbarValue)>1)
			{
				hSbarValue = (1-Mathf.Abs(vSbarValue))*(hSbarValue/Mathf.Abs(hSbarValue));
			}
			storeHSBar = hSbarValue;
		}
		
		string str;
		if(toolbarInt==6)
		{
			//draw the terrain minimap
			int layoutWidth = 640;
			// The 160×160 layout texture is drawn at 640 pixels, 4 screen pixels per tile, kept
			// sharp by its point filtering.
			GUI.DrawTexture (new Rect(Screen.width/2-layoutWidth/2+100,Screen.height-layoutWidth-20,layoutWidth,layoutWidth),mapLayout);
			str = "Sleeping quarters will be positioned mindful of existing props.";
			if(sleepIgnoreProps)
				str = "Sleeping quarters will remove props when stronghold is in use.";
			GUI.Label(new Rect(420,64,800,20),str);

		}
		str = "Cursor "+(int)cursorPos.x+","+(int)cursorPos.y;
		
		if(toolbarInt==2)
		{
			// On the floor-plan tab the hint also shows how many mechanism door bindings exist.
			string doors = string.Empty;
			if(activeFile.doorSwitchList!=null)doors = activeFile.doorSwitchList.Count.ToString();
			str += "\nClick and drag to paint\nHold Control and drag to delete\nShift Click to pick up tiles\nSpace Bar and drag to pan view\n"+doors;
		}
		else if(toolbarInt==4)str += "\nHold Control and click to delete";
		
		GUI.Label(new Rect(300,52,400,400), str);
		
		if(paused)GUI.Label(new Rect(600,300,300,300), "PAUSED");
		
		//Window scripts
		#region WindowScripts
		if(newMapPrompt)
		{
			// Every popup uses window ID 0 and a centred 400×170 rectangle. Each stays open while
			// its prompt flag is set.
			Vector2 popSize = new Vector2(400,170);
			Rect windowRect = new Rect(Screen.width/2-popSize.x/2,(int)(Screen.height/2-popSize.y/2),(int)popSize.x,(int)popSize.y);
			windowRect = GUI.Window(0,windowRect,doNewMapPopup,"New Map");
		}
		if(loadMapPrompt)
		{
			Vector2 popSize = new Vector2(400,170);
			Rect windowRect = new Rect(Screen.width/2-popSize.x/2,(int)(Screen.height/2-popSize.y/2),(int)popSize.x,(int)popSize.y);
			windowRect = GUI.Window(0,windowRect,doLoadMapPopup,"Load Map");
		}
		if(deleteMapPrompt)
		{
			Vector2 popSize = new Vector2(400,170);
			Rect windowRect = new Rect(Screen.width/2-popSize.x/2,(int)(Screen.height/2-popSize.y/2),(int)popSize.x,(int)popSize.y);
			windowRect = GUI.Window(0,windowRect,doDeleteMapPopup,"Delete Map");
		}
		if(saveMapPrompt)
		{
			Vector2 popSize = new Vector2(400,170);
			Rect windowRect = new Rect(Screen.width/2-popSize.x/2,(int)(Screen.height/2-popSize.y/2),(int)popSize.x,(int)popSize.y);
			windowRect = GUI.Window(0,windowRect,doSaveMapPopup,"Save Map");
		}
		if(normalizeWPrompt)
		{
			Vector2 popSize = new Vector2(400,170);
			Rect windowRect = new Rect(Screen.width/2-popSize.x/2,(int)(Screen.height/2-popSize.y/2),(int)popSize.x,(int)popSize.y);
			windowRect = GUI.Window(0,windowRect,doNormalizeMapPopup,"Normalize Map");
		}
		if(normalizeFPrompt)
		{
			Vector2 popSize = new Vector2(400,170);
			Rect windowRect = new Rect(Screen.width/2-popSize.x/2,(int)(Screen.height/2-popSize.y/2),(int)popSize.x,(int)popSize.y);
			windowRect = GUI.Window(0,windowRect,doNormalizeMapPopup,"Normalize Map");
		}
		if(normalizeBPrompt)
		{
			Vector2 popSize = new Vector2(400,170);
			Rect windowRect = new Rect(Screen.width/2-popSize.x/2,(int)(Screen.height/2-popSize.y/2),(int)popSize.x,(int)popSize.y);
			windowRect = GUI.Window(0,windowRect,doNormalizeMapPopup,"Normalize Map");
		}
		if(unifyWPrompt)
		{
			Vector2 popSize = new Vector2(400,170);
			Rect windowRect = new Rect(Screen.width/2-popSize.x/2,(int)(Screen.height/2-popSize.y/2),(int)popSize.x,(int)popSize.y);
			windowRect = GUI.Window(0,windowRect,doUnifyMapPopup,"Unify Map");
		}
		if(unifyFPrompt)
		{
			Vector2 popSize = new Vector2(400,170);
			Rect windowRect = new Rect(Screen.width/2-popSize.x/2,(int)(Screen.height/2-popSize.y/2),(int)popSize.x,(int)popSize.y);
			windowRect = GUI.Window(0,windowRect,doUnifyMapPopup,"Unify Map");
		}
		if(unifyBPrompt)
		{
			Vector2 popSize = new Vector2(400,170);
			Rect windowRect = new Rect(Screen.width/2-popSize.x/2,(int)(Screen.height/2-popSize.y/2),(int)popSize.x,(int)popSize.y);
			windowRect = GUI.Window(0,windowRect,doUnifyMapPopup,"Unify Map");
		}
		// The tile popup is 400×220. While contextMenu is set, Update also keeps cursorPos frozen
		// on the right-clicked tile.
		if(contextMenu)
		{
			Vector2 basicPopup = new Vector2(400,420-200);
			Rect windowRect = new Rect(Screen.width/2-basicPopup.x/2,(int)(Screen.height/2-basicPopup.y/2),(int)basicPopup.x,(int)basicPopup.y);
			windowRect = GUI.Window(0,windowRect,doContextPopup,"Tile Options");
		}
		#endregion WindowScripts
	}
	
	//MAIN functions after here
	
	private void AddHeroes()
	{
			// Builds one actor per roster file by copying the stored NPC sheet's fields into an
			// actor, which UpdateSprites uses for portraits.
			string[] availableHeroes = System.IO.Directory.GetFiles(Application.dataPath+"/../NPCRoster");
			
			foreach(string loadFile in availableHeroes)
			{
				NPC workSheet  = (NPC)EasySerializer.DeserializeObjectFromFile(loadFile);
				actor convSheet  = new actor();
				
				string source = loadFile.ToString();
				string[] splitString = source.Split(new char[] {'/', '\\'}); 
				string preProcessString = splitString[splitString.Length-1];
				// The name is the file name minus its 4-character suffix, the same key the Actors
				// tab stores in attendee.
				convSheet.name = preProcessString.Substring(0,preProcessString.Length-4);

				convSheet.crime = workSheet.sCrime;
				// Guilt and plea values of zero mean false; any other value means true.
				if(workSheet.cGuilt==0)
					convSheet.guilt =false;
				else convSheet.guilt = true;
				
				if(workSheet.cPlea==0)
					convSheet.plea=false;
				else convSheet.plea = true;
				
				// Behaviour is shifted up by 5 when copied.
				convSheet.behavior = workSheet.cBehaviour+5;
				convSheet.intelligence = workSheet.cIntelligence;
				convSheet.pAttack = workSheet.cAttackPriority;
				convSheet.pDefense = workSheet.cDefensePriority;
				convSheet.pUtility = workSheet.cUtilityPriority;
				convSheet.pForce = workSheet.cForcePriority;
				convSheet.pGuile = workSheet.cGuilePriority;
				convSheet.pMagic = workSheet.cMagicPriority;
				convSheet.gender = workSheet.cGender;
				convSheet.race = workSheet.sRace;
				convSheet.size = workSheet.cSize;
				convSheet.idleLoop = workSheet.cIdle;
				// The portrait collection is twice the size value, so size 1 uses collection 2.
				convSheet.portraitCollection = 0+workSheet.cSize*2;
				// For size 0, the skin index is offset by 24 per band of 27 skins, with the band
				// kept to 1..4. Skin 5 gives 5+24 = 29, skin 30 gives 30+48 = 78, and every skin
				// from 81 up adds 96.
				if(convSheet.size==0)
				{
					int mod = workSheet.cSkin/27+1;
					int index = workSheet.cSkin;
					mod = Mathf.Clamp(mod,1,4);
					index += mod*24;
					convSheet.portraitIndex = index;
				}
				else convSheet.portraitIndex = workSheet.cSkin;
				convSheet.baseCarry = workSheet.cCarry;
				convSheet.baseMove = workSheet.cMovement;
				// Reach is clamped to 1..6.
				convSheet.baseReach = Mathf.Clamp(workSheet.cReach,1,6);
				// Light colour floats in 0..1 become bytes, so 0.2 becomes 51.
				convSheet.lightColor = new Color32((byte)(workSheet.cLightColorR*255),(byte)(workSheet.cLightColorG*255),(byte)(workSheet.cLightColorB*255),255);
				convSheet.lightRange = workSheet.cLightRange;
				Hero.Add(convSheet);
				
			}
	}
	
	/// <summary>
	/// Creates a light-source event on the hovered prop, taking its name, on state, preset light
	/// colour and script from the prop's index.
	/// </summary>
	private void AssignAutolight()
	{
		EventData newEvent = new EventData();
		newEvent.position = new Point((int)cursorPos.x,(int)cursorPos.y);
		// The prop index is the solid value minus 301, the inverse of EditMap's selectedProp+301.
		int ind = activeFile.solidData[newEvent.position.x,newEvent.position.y]-301;
		// Only indices from 12 up to 48 are handled. The cases come in off/on pairs, and the on
		// variants also get a preset RGB light. An index that passes this check but matches no
		// case still adds an event with only its position set.
		if(Gmath.CheckRange(ind, 12,48,true))
		{
			switch(ind)
			{default: break;
				case 12: // brazier off
					newEvent.name = "Brazier";
					newEvent.on = false;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \ndestroyeffecthere(); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nspawneffecthere(66); \nsetlightcolor(-1|1|0.2|0); \nstepskin(-1|1); \nplaysfx(19| 1.00| 0.76| 0.00| 0.00| 1); \n}";
					break;
				case 13: // brazier on
					newEvent.name = "Brazier";
					newEvent.on = true;
					newEvent.lightR = 255;
					newEvent.lightG = 51;
					newEvent.lightB = 0;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \ndestroyeffecthere(); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nspawneffecthere(66); \nsetlightcolor(-1|1|0.2|0); \nstepskin(-1|1); \nplaysfx(19| 1.00| 0.76| 0.00| 0.00| 1); \n}";
					break;
				case 14:case 42: // Furnace off
					newEvent.name = "Furnace";
					newEvent.on = false;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nsetlightcolor(-1|1|0.2|0); \nstepskin(-1|1); \nplaysfx(19| 1.00| 0.76| 0.00| 0.00| 1); \n}";
					break;
				case 15:case 43: // Furnace on
					newEvent.name = "Furnace";
					newEvent.on = true;
					newEvent.lightR = 255;
					newEvent.lightG = 51;
					newEvent.lightB = 0;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nsetlightcolor(-1|1|0.2|0); \nstepskin(-1|1); \nplaysfx(19| 1.00| 0.76| 0.00| 0.00| 1); \n}";
					break;
				case 16: // Firepit off
					newEvent.name = "Firepit";
					newEvent.on = false;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \ndestroyeffecthere(); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nspawneffecthere(1); \nsetlightcolor(-1|1|0.2|0); \nstepskin(-1|1); \nplaysfx(19| 1.00| 0.76| 0.00| 0.00| 1); \n}";
					break;
				case 17: // Firepit on
					newEvent.name = "Firepit";
					newEvent.on = true;
					newEvent.lightR = 255;
					newEvent.lightG = 51;
					newEvent.lightB = 0;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \ndestroyeffecthere(); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nspawneffecthere(1); \nsetlightcolor(-1|1|0.2|0); \nstepskin(-1|1); \nplaysfx(19| 1.00| 0.76| 0.00| 0.00| 1); \n}";
					break;
				case 18: // Pyre off
					newEvent.name = "Pyre";
					newEvent.on = false;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \ndestroyeffecthere(); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nspawneffecthere(66); \nsetlightcolor(-1|1|0.2|0); \nstepskin(-1|1); \nplaysfx(19| 1.00| 0.76| 0.00| 0.00| 1); \n}";
					break;
				case 19: // Pyre on
					newEvent.name = "Pyre";
					newEvent.on = true;
					newEvent.lightR = 255;
					newEvent.lightG = 51;
					newEvent.lightB = 0;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \ndestroyeffecthere(); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nspawneffecthere(66); \nsetlightcolor(-1|1|0.2|0); \nstepskin(-1|1); \nplaysfx(19| 1.00| 0.76| 0.00| 0.00| 1); \n}";
					break;
				case 20: // Pedestal off
					newEvent.name = "Pedestal";
					newEvent.on = false;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \ndestroyeffecthere(); \nstepskin(-1|-1); \nplaysfx(16| 1.00| 0.52| 0.00| 0.00| 1); \n} \nifcheckon(-1|true){ \nspawneffecthere(67); \nsetlightcolor(-1|1|0.8|0); \nstepskin(-1|1); \nplaysfx(23| 1.00| 0.52| 0.00| 0.00| 1); \n}";
					break;
				case 21: // Pedestal on
					newEvent.name = "Pedestal";
					newEvent.on = true;
					newEvent.lightR = 255;
					newEvent.lightG = 204;
					newEvent.lightB = 0;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \ndestroyeffecthere(); \nstepskin(-1|-1); \nplaysfx(16| 1.00| 0.52| 0.00| 0.00| 1); \n} \nifcheckon(-1|true){ \nspawneffecthere(67); \nsetlightcolor(-1|1|0.8|0); \nstepskin(-1|1); \nplaysfx(23| 1.00| 0.52| 0.00| 0.00| 1); \n}";
					break;
				case 22: // Balefire off
					newEvent.name = "Balefire Sconce";
					newEvent.on = false;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \ndestroyeffecthere(); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nspawneffecthere(56); \nsetlightcolor(-1|0.2|1|0); \nstepskin(-1|1); \nplaysfx(19| 1.00| 0.76| 0.00| 0.00| 1); \n}";
					break;
				case 23: // Balefire on
					newEvent.name = "Balefire Sconce";
					newEvent.on = true;
					newEvent.lightR = 51;
					newEvent.lightG = 255;
					newEvent.lightB = 0;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \ndestroyeffecthere(); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nspawneffecthere(56); \nsetlightcolor(-1|0.2|1|0); \nstepskin(-1|1); \nplaysfx(19| 1.00| 0.76| 0.00| 0.00| 1); \n}";
					break;
				case 24: // Glowcube off
					newEvent.name = "Glowcube";
					newEvent.on = false;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \nstepskin(-1|-1); \nplaysfx(24| 1.00| 2.00| 0.00| 0.00| 1); \n} \nifcheckon(-1|true){ \nsetlightcolor(-1|0|0.2|1); \nstepskin(-1|1); \nplaysfx(21| 1.00| 1.42| 0.00| 0.00| 1); \n}";
					break;
				case 25: // Glowcube on
					newEvent.name = "Glowcube";
					newEvent.on = true;
					newEvent.lightR = 0;
					newEvent.lightG = 51;
					newEvent.lightB = 255;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \nstepskin(-1|-1); \nplaysfx(24| 1.00| 2.00| 0.00| 0.00| 1); \n} \nifcheckon(-1|true){ \nsetlightcolor(-1|0|0.2|1); \nstepskin(-1|1); \nplaysfx(21| 1.00| 1.42| 0.00| 0.00| 1); \n}";
					break;
				case 26: // sconce off
					newEvent.name = "Sconce";
					newEvent.on = false;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \ndestroyeffecthere(); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nspawneffecthere(66); \nsetlightcolor(-1|1|0.2|0); \nstepskin(-1|1); \nplaysfx(19| 1.00| 0.76| 0.00| 0.00| 1); \n}";
					break;
				case 27: // sconce on
					newEvent.name = "Sconce";
					newEvent.on = true;
					newEvent.lightR = 255;
					newEvent.lightG = 51;
					newEvent.lightB = 0;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \ndestroyeffecthere(); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nspawneffecthere(66); \nsetlightcolor(-1|1|0.2|0); \nstepskin(-1|1); \nplaysfx(19| 1.00| 0.76| 0.00| 0.00| 1); \n}";
					break;
				case 28: // Fire Drum off
					newEvent.name = "Fire Drum";
					newEvent.on = false;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nsetlightcolor(-1|1|0.2|0); \nstepskin(-1|1); \nplaysfx(19| 1.00| 0.76| 0.00| 0.00| 1); \n}";
					break;
				case 29: // Fire Drum on
					newEvent.name = "Fire Drum";
					newEvent.on = true;
					newEvent.lightR = 255;
					newEvent.lightG = 51;
					newEvent.lightB = 0;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nsetlightcolor(-1|1|0.2|0); \nstepskin(-1|1); \nplaysfx(19| 1.00| 0.76| 0.00| 0.00| 1); \n}";
					break;
				case 30:case 32:case 34:case 36:case 38:case 40: // Lantern off
					newEvent.name = "Lantern";
					newEvent.on = false;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nsetlightcolor(-1|1|0.2|0); \nstepskin(-1|1); \nplaysfx(4| 1.00| 1.66| 0.00| 0.00| 1); \n}";
					break;
				case 31:case 33:case 35:case 37:case 39:case 41: // Lantern on
					newEvent.name = "Lantern";
					newEvent.on = true;
					newEvent.lightR = 255;
					newEvent.lightG = 51;
					newEvent.lightB = 0;
					newEvent.script = "toggle(-1); \nifcheckon(-1|false){ \nsetlightcolor(-1|0|0|0); \nstepskin(-1|-1); \n} \nifcheckon(-1|true){ \nsetlightcolor(-1|1|0.2|0); \nstepskin(-1|1); \nplaysfx(4| 1.00| 1.66| 0.00| 0.00| 1); \n}";
					break;
			}
			// The events list is created on demand, so this works on maps saved without one.
			if(activeFile.eventsList==null)activeFile.eventsList = new List<EventData>();
			activeFile.eventsList.Add(newEvent);
			Debug.Log ("A "+newEvent.name+" with prop index "+ind+" has been successfully created.");
		}
		else
		{
			Debug.Log ("The indicated prop is not a default light source. Proceed manually.");
		}
	}
	
	//context menu popups below
	#region popupMenus
	void doContextPopup(int windowID)
	{
		// Chooses the options by what the frozen cursor tile holds: door settings, prop
		// conversion, or none.
		int layout_height = 20;
		int layout_width = 20;
		
		if(activeFile.solidData[(int)cursorPos.x,(int)cursorPos.y]>0)
		{
			// A door is a solid below 300 whose slot within its 8-slot theme group is 5..7. For
			// example, value 14 gives 13%8 = 5, a door.
			if((activeFile.solidData[(int)cursorPos.x,(int)cursorPos.y]-1)%8>=5&&activeFile.solidData[(int)cursorPos.x,(int)cursorPos.y]<300)
			{
				GUI.Label(new Rect(10,layout_height,120,layout_width),"Door options");
				layout_height += layout_width;
			
				// Only the last decimal digit of the tile's special value is treated as the
				// selected option (0..6).
				int memory = activeFile.specialData[(int)cursorPos.x,(int)cursorPos.y]%10;
				int memory2 = memory;
				layout_width = 140;
				memory = GUI.SelectionGrid(new Rect(10,layout_height,120,layout_width),memory,new string[]
				{
					"Nothing",
					"Locked (Ordinary)",
					"Locked (Rare)",
					"Locked (Precious)",
					"Locked (Mechanism)",
					"Dungeon Exit",
					"Auxilliary Exit",
				},1);
				
				// A mechanism door needs an event to bind to. When events exist and this tile has
				// no binding yet, one pointing at event 0 is added.
				if(memory==4)
				{
					//first need to create new empty mechanism binding if one doesn't already exist
					
					if(activeFile.eventsList.Count>0)
					{
						
						bool create = false;
						// create becomes true when a binding already exists at this tile.
						foreach(EventBinding b in activeFile.doorSwitchList){if(b.position.x==(int)cursorPos.x && b.position.y==(int)cursorPos.y)create = true;}
						if(!create)
						{
							EventBinding workingBinding = new EventBinding(new Point((int)cursorPos.x,(int)cursorPos.y),0);
							activeFile.doorSwitchList.Add(workingBinding);
						}
					}
					
					//then we need to parse selectable events
					string[] listOfEvents = new string[activeFile.eventsList.Count];					
					for(int i=0;i<activeFile.eventsList.Count;i++)
					{
						Point gp = activeFile.eventsList[i].position;
						listOfEvents[i] = i.ToString("000")+": "+gp.x.ToString("000")+","+gp.y.ToString("000")+": "+activeFile.eventsList[i].name;
					}
					
					mechanismScrollPos = GUI.BeginScrollView(new Rect(140,layout_height,210,120), mechanismScrollPos, new Rect(140, layout_height, 210, listOfEvents.Length*20));
					int memory4 = DoorBinding;
					// Selecting another event replaces this tile's binding with a new one holding
					// that event's index.
					DoorBinding = GUI.SelectionGrid(new Rect(140,layout_height,210,listOfEvents.Length*20),DoorBinding, listOfEvents,1);
					if(memory4!=DoorBinding)
					{
						foreach(EventBinding b in activeFile.doorSwitchList)
						{
							if(b.position.x==(int)cursorPos.x && b.position.y==(int)cursorPos.y)
							{
								activeFile.doorSwitchList.Remove(b);
								break;
							}
						}
						EventBinding workingBinding = new EventBinding(new Point((int)cursorPos.x,(int)cursorPos.y),DoorBinding);
						activeFile.doorSwitchList.Add(workingBinding);
					}
					GUI.EndScrollView();
					// With no events to bind, the mechanism choice falls back to Nothing.
					if(listOfEvents.Length==0)memory = 0;
				}
				
				layout_height += layout_width;
				
				// On a change, this tile's binding is dropped, unless mechanism is still chosen,
				// in which case its event index is loaded into DoorBinding.
				if(memory!=memory2)
				{
					foreach(EventBinding b in activeFile.doorSwitchList)
					{
						if(b.position.x==(int)cursorPos.x && b.position.y==(int)cursorPos.y)
						{
							if(memory==4)
							{
								DoorBinding = b.boundEvent;
							}
							else activeFile.doorSwitchList.Remove(b);
							break;
						}
					}
						
					// Choosing Dungeon Exit turns every other main exit (5) on the map into an
					// auxiliary exit (6), so the map keeps one main exit.
					if(memory==5)
						{
							//search through and destroy other dungeon exits in this map
							for(int i=0;i<160;i++)
							{
								for(int j=0;j<160;j++)
								{
									if(activeFile.specialData[j,i]==5)activeFile.specialData[j,i] = 6;	
								}
							}
						}
					activeFile.specialData[(int)cursorPos.x,(int)cursorPos.y] = (ushort)memory;
					// Mechanism keeps the popup open so an event can be chosen; any other choice
					// closes it.
					if(memory!=4)contextMenu = false;
					UpdateSprites();
					UpdateAllTransparency();
				}
			}
			else if(activeFile.solidData[(int)cursorPos.x,(int)cursorPos.y]>=192)
			{
			
				// Solids of 192 and up, props included, may become events. workme is false when an
				// event already sits here, which replaces the options with Edit Event.
				bool workme = true;
				if(activeFile.eventsList!=null&&activeFile.eventsList.Count>0)foreach(EventData ed in activeFile.eventsList){if(ed.position.Equals(new Point((int)cursorPos.x,(int)cursorPos.y)))workme = false;}
				if(workme)
				{
					GUI.Label(new Rect(10,layout_height,120,layout_width),"Prop options");
					layout_height += layout_width;
					if(GUI.Button(new Rect(10,layout_height,120,layout_width),"Convert to Event"))
					{
						EventData newEvent = new EventData();
						newEvent.position = new Point((int)cursorPos.x,(int)cursorPos.y);
						if(activeFile.eventsList==null)activeFile.eventsList = new List<EventData>();
						activeFile.eventsList.Add(newEvent);
						// The new event is appended, selected, and opened in the Events tab.
						toolbarInt = 3;
						eventSelectInt = activeFile.eventsList.Count-1;
						contextMenu = false;
						UpdateSprites();
					}
					layout_height += layout_width;
					if(GUI.Button(new Rect(10,layout_height,120,layout_width),"Auto Light"))
					{
						AssignAutolight();
						contextMenu = false;
						UpdateSprites();
					}
					layout_height += layout_width;
					
				}
				else if(activeFile.eventsList.Count>0)
				{
					if(GUI.Button(new Rect(10,layout_height,120,layout_width),"Edit Event"))
					{
						toolbarInt = 3;
						// If several events share the tile, the last one in the list ends up
						// selected.
						for(int i=0;i<activeFile.eventsList.Count;i++)
						{
							if(activeFile.eventsList[i].position.Equals(new Point((int)cursorPos.x,(int)cursorPos.y)))
							{
								eventSelectInt = i;
							}
						}
						contextMenu = false;
					}
					
					layout_height += layout_width;
				}
			}
			else
			{
				GUI.Label(new Rect(10,layout_height,380,layout_width),"No options for selected solid");
				layout_height += layout_width;
			}
			
			
			layout_width = 20;
			if(GUI.Button(new Rect(10,layout_height,380,layout_width),"Cancel"))
			{
				contextMenu = false;
			}
		}
		else if(activeFile.floorData[(int)cursorPos.x,(int)cursorPos.y]>0)
		{	
			GUI.Label(new Rect(10,layout_height,380,layout_width),"No options for selected floor");
			layout_height += layout_width;
			layout_width = 20;
			if(GUI.Button(new Rect(10,layout_height,380,layout_width),"Cancel"))
			{
				contextMenu = false;
			}
		}
		else
		{
			GUI.Label(new Rect(10,layout_height,380,layout_width),"No options");
			layout_height += layout_width;
			layout_width = 20;
			if(GUI.Button(new Rect(10,layout_height,380,layout_width),"Cancel"))
			{
				contextMenu = false;
			}
		}
	}
	
	void doNewMapPopup(int windowID)
	{
		GUI.Label(new Rect(10,20,380,40),"Creating a new map will discard current map!");
		if(GUI.Button(new Rect(10,50,380,30),"Proceed without saving"))
		{
			// Starting fresh only resets the working map; nothing is written to disk.
			InitializeMap();
			newMapPrompt = false;
		}
		if(GUI.Button(new Rect(10,90,380,30),"Save "+activeFile.properName+" first"))
		{
			SaveMap();
			InitializeMap();
			newMapPrompt = false;
		}
		if(GUI.Button(new Rect(10,130,380,30),"Cancel"))
		{
			newMapPrompt = false;
		}
	}
	
	void doLoadMapPopup(int windowID)
	{
		GUI.Label(new Rect(10,20,380,40),"Loading a map will discard current map!");
		if(GUI.Button(new Rect(10,50,380,30),"Proceed without saving"))
		{
			// Load uses the short name from the file list and then opens the Floor Plan tab.
			LoadMapData(availableMaps[fileSelectInt]);
			toolbarInt = 2;
			loadMapPrompt = false;
		}
		if(GUI.Button(new Rect(10,90,380,30),"Save "+activeFile.properName+" first"))
		{
			SaveMap();
			LoadMapData(availableMaps[fileSelectInt]);
			toolbarInt = 2;
			loadMapPrompt = false;
		}
		if(GUI.Button(new Rect(10,130,380,30),"Cancel"))
		{
			loadMapPrompt = false;
		}
	}
	
	void doDeleteMapPopup(int windowID)
	{
		GUI.Label(new Rect(10,20,380,40),"Deleted map will not be recoverable!");
		if(GUI.Button(new Rect(10,50,380,30),"Delete selected map"))
		{
			// The short list name is turned back into a full path by adding the folder and .bbm.
			string whereTo = Application.dataPath + filePath + "/" + availableMaps[fileSelectInt] + ".bbm";
			File.Delete(whereTo);
			PopulateFilesList();
			deleteMapPrompt = false;
		}
		if(GUI.Button(new Rect(10,90,380,30),"Cancel"))
		{
			deleteMapPrompt = false;
		}
	}
	
	void doNormalizeMapPopup(int windowID)
	{
		GUI.Label(new Rect(10,20,380,40),"Normalizing will revert all variations and convert to selected theme.");
		if(GUI.Button(new Rect(10,50,380,30),"Normalize map"))
		{
			// One popup serves all three normalize prompts; each flag that is set is handled and
			// cleared.
			if(normalizeWPrompt){NormalizeMap("walls");normalizeWPrompt = false;}
			if(normalizeFPrompt){NormalizeMap("floors");normalizeFPrompt = false;}
			if(normalizeBPrompt){NormalizeMap("both");normalizeBPrompt = false;}
		}
		if(GUI.Button(new Rect(10,90,380,30),"Cancel"))
		{
			normalizeWPrompt = false;
			normalizeFPrompt = false;
			normalizeBPrompt = false;
		}
	}
	
	void doSaveMapPopup(int windowID)
	{
		GUI.Label(new Rect(10,20,380,40),activeFile.properName+" will be overwritten.");
		if(GUI.Button(new Rect(10,50,380,30),"Save map"))
		{
			SaveMap();
			saveMapPrompt = false;
		}
		if(GUI.Button(new Rect(10,90,380,30),"Cancel"))
		{
			saveMapPrompt = false;
		}
	}
	
	void doUnifyMapPopup(int windowID)
	{
		GUI.Label(new Rect(10,20,380,40),"Unification will preserve variations and convert to selected theme.");
		if(GUI.Button(new Rect(10,50,380,30),"Unify map"))
		{
			if(unifyWPrompt){UnifyMap("walls");unifyWPrompt = false;}
			if(unifyFPrompt){UnifyMap("floors");unifyFPrompt = false;}
			if(unifyBPrompt){UnifyMap("both");unifyBPrompt = false;}
		}
		if(GUI.Button(new Rect(10,90,380,30),"Cancel"))
		{
			unifyWPrompt = false;
			unifyFPrompt = false;
			unifyBPrompt = false;
		}
	}
	#endregion popupMenus
	
	//Functions for later this point
	private Vector3 GetCoordsFromPoint(Point p, float zOffset=0)
	{
		// Projects tile (x,y) to world space: x-y sets the screen x in 20-pixel steps, and x+y
		// sets the height in 10-pixel steps. z falls as x+y grows, so tiles lower on screen sit
		// nearer the camera at z -1. A zOffset of 10 or 20 puts walls and helpers ahead of the
		// floor on the same tile. For example, (10,5) with offset 0 gives (100,150,485).
		int iso = 20*(p.x-p.y);
		int yal = 10*(p.x+p.y);
		Vector3 r = new Vector3(iso, yal,500-(p.x+p.y+zOffset));
		return r;
	}
	
	private Point GetPowerRange(ItPow p)
	{
		// Any power not listed keeps (0,0), which the item panel treats as having no magnitude.
		Point r = new Point(0,0);
		
		switch(p)
		{
			//100 scales
			case ItPow.Riskbreak:
			case ItPow.Evasion:
			case ItPow.Illumination:
			case ItPow.Regeneration:
			case ItPow.Risk:
			case ItPow.RiskSpell:
			case ItPow.RiskStrike:
			case ItPow.Threat:
			case ItPow.Wasting:
				r = new Point(1,100);
			break;
			case ItPow.Luxalign:
			case ItPow.Maxalign:
			case ItPow.Nixalign:
			case ItPow.Poxalign:
			case ItPow.Rexalign:
				r = new Point(1,100);
			break;
			
			//500 scales
			case ItPow.Critical:
			case ItPow.Healing:
			case ItPow.Magical:
			case ItPow.Physical:
			case ItPow.Protection:
			case ItPow.Valuable:
			case ItPow.Warding:
				r = new Point(1,500);
			break;
			
			case ItPow.Load:
			case ItPow.Movement:
				r = new Point(1,3);
			break;
			case ItPow.Reach:
				r = new Point(1,5);
			break;
		}
		
		return r;
	}
	
	private string GetPowerDescription(ItPow p)
	{
		// Powers without a case, None included, show No Power.
		string str = "No Power";
		switch(p)
			{
			case ItPow.Cursed:
				str = "Adds the 'cursed' status. May become disfigured upon death.";
			break;
			case ItPow.Lucky:
				str = "Adds 'lucky' status. Rolls higher values within ranges more often.";
			break;
			case ItPow.Unlucky:
				str = "Adds 'unlucky' status. Rolls lower numbers within ranges more often.";
			break;
			case ItPow.Luxblade:
				str = "Physical attacks gain Lux.";
			break;
			case ItPow.Maxblade:
				str = "Physical attacks gain Max.";
			break;
			case ItPow.Nixblade:
				str = "Physical attacks gain Nix.";
			break;
			case ItPow.Poxblade:
				str = "Physical attacks gain Pox.";
			break;
			case ItPow.Rexblade:
				str = "Physical attacks gain Rex.";
			break;
			case ItPow.Luxmana:
				str = "Magical attacks gain Lux.";
			break;
			case ItPow.Maxmana:
				str = "Magical attacks gain Max.";
			break;
			case ItPow.Nixmana:
				str = "Magical attacks gain Nix.";
			break;
			case ItPow.Poxmana:
				str = "Magical attacks gain Pox.";
			break;
			case ItPow.Rexmana:
				str = "Magical attacks gain Rex.";
			break;
			case ItPow.Luxalign:
				str = "Percentage. Reduces Lux Damage. Half extra damage from Pox and Max.";
			break;
			case ItPow.Maxalign:
				str = "Percentage. Reduces Max Damage. Half extra damage from Lux and Nix.";
			break;
			case ItPow.Nixalign:
				str = "Percentage. Reduces Nix Damage. Half extra damage from Max and Rex.";
			break;
			case ItPow.Poxalign:
				str = "Percentage. Reduces Pox Damage. Half extra damage from Rex and Lux.";
			break;
			case ItPow.Rexalign:
				str = "Percentage. Reduces Rex Damage. Half extra damage from Nix and Pox.";
			break;
			
			//generic buffs below
			case ItPow.Normalize:
				str = "Clears all temporary status effects. Effects caused by equipment are ignored.";
			break;
			case ItPow.Threat:
				str = "Percentage. Increased chance of scoring a critical hit.";
			break;
			case ItPow.Critical:
				str = "Percentage. Increased damage when scoring a critical hit.";
			break;
			case ItPow.Evasion:
				str = "Percentage. Increased chance of evading enemy attack.";
			break;
			case ItPow.Protection:
				str = "Percentage. Reduces physical damage received.";
			break;
			case ItPow.Regeneration:
				str = "Percentage. Restores HP per-turn when ending a turn. For equipment.";
			break;
			case ItPow.Risk:
				str = "Percentage. Increases user's per-turn risk.";
			break;
			case ItPow.Riskbreak:
				str = "Eliminates the user's risk.";
			break;
			case ItPow.RiskSpell:
				str = "Percentage. Increases target's risk when struck with magic.";
			break;
			case ItPow.RiskStrike:
				str = "Percentage. Increases target's risk when struck with weapon.";
			break;
			case ItPow.Wasting:
				str = "Percentage. Saps the user's strength at the end of each turn. For equipment.";
			break;
			case ItPow.Warding:
				str = "Percentage. Reduces magical damage received.";
			break;
			case ItPow.Healing:
				str = "Value. Restores HP immediately. For consumables.";
			break;
			case ItPow.Magical:
				str = "Percentage. Adds to the user's magical damage multiplier.";
			break;
			case ItPow.Physical:
				str = "Percentage. Adds to the user's physical damage multiplier.";
			break;
			case ItPow.Valuable:
				str = "Percentage. Increases the gold value for selling or transmuting the item.";
			break;
			case ItPow.Illumination:
				str = "Percentage. Adds to the intensity of the user's light emission.";
			break;
			case ItPow.Load:
				str = "Value. Adds to the user's carrying capacity.";
			break;
			case ItPow.Movement:
				str = "Value. Adds to the user's per-turn movement range.";
			break;
			case ItPow.Reach:
				str = "Value. Adds to the reach of physical attacks.";
			break;
		}
		return str;
	}
	
	private int CalculateSquareFootage()
	{
		// Counts tiles with floor and no solid at 16 square feet each, so a 5×5 open room gives
		// 400.
		int response = 0;
		for(int i=0;i<160;i++)
		{
			for(int j=0;j<160;j++)
			{
				if(activeFile.floorData[j,i]>0&&activeFile.solidData[j,i]==0)
				{
					response += 16;
				}
			}
		}
		return response;
	}
	
	/// <summary>
	/// Synchronous twin of CSA. SaveMap calls it so that capacity and average distance are current
	/// before the codex entry is written.
	/// </summary>
	private void CalculateSleepingArrangements(float delay = 0f)
	{
		// A coordinate of 0 means no drop point, so nothing is computed and the previous tent data
		// stays.
		if(activeFile.startX==0||activeFile.startY==0)
		{
			Debug.Log ("Establish Drop Point");
			return;
		}
		
		numberOfSpots=0;
		// Marks tiles holding an event, which must not fall inside a tent.
		bool[,] eventArray = new bool[160,160];
		bool ignoreProps = sleepIgnoreProps;
		
		//record positions of events
		if(activeFile.eventsList!=null)
		{
			foreach(EventData ed in activeFile.eventsList)
			{
				eventArray[ed.position.x,ed.position.y]=true;
			}
		}
		
		//clear old sleep data
		for(int i=0;i<160;i++)
		{
			for(int j=0;j<160;j++)
			{
				// Special values of 200 and up are tents from an earlier run. Locks and exits
				// (1..6) are kept.
				if(activeFile.specialData[j,i]>=200)activeFile.specialData[j,i] = 0;
			}
		}
		
		//setup a flood fill
		List<Point> floodYet = new List<Point>();
		List<Point> floodDone = new List<Point>();
		List<Point> waveYet = new List<Point>();
		int[,] floodData = new int[160,160];
		int passes = 0;
		// Breadth-first fill from the drop point. Each outer pass copies the pending tiles into
		// waveYet and adds 9999 to each so UpdateMapLayout paints the wave yellow. Tiles found
		// while a wave is processed go into floodYet and form the next wave.
		floodYet.Add(new Point(activeFile.startX,activeFile.startY)); // add the drop off point
		
		while(floodYet.Count>0)
		{
		foreach(Point p in floodYet){waveYet.Add(p);activeFile.specialData[p.x,p.y] += 9999;}
		
		//turn on visualizer here
		UpdateMapLayout();
		while(waveYet.Count>0)
		{
			//list all adjacent squares on lists
			for(int y=-1;y<=1;y++)
			{
				for(int x=-1;x<=1;x++)
				{
					if(Mathf.Abs(x)+Mathf.Abs(y)<2)
					{
						// Only the four edge neighbours are taken, since |x|+|y| < 2 excludes the
						// diagonals. Floor values of 240 and up stop the fill. The indices stay
						// within 0..159 because DisposeOfOrphans keeps floor off row and column 0
						// and 159.
						Point tp = new Point(waveYet[0].x+x,waveYet[0].y+y);
						//if we find a walkable area, and it is not either already called or finished, add it to the yet list (and pass index)
						if(activeFile.floorData[tp.x,tp.y]>0&&activeFile.floorData[tp.x,tp.y]<240&&!floodYet.Contains(tp)&&!floodDone.Contains(tp))floodYet.Add(tp);
					}
				}
			}
			//remove the wave marker and record the pass
			activeFile.specialData[waveYet[0].x,waveYet[0].y] -= 9999;
			// floodData holds the wave number, the step distance from the drop point. The drop
			// point itself and unreached tiles both read 0.
			floodData[waveYet[0].x,waveYet[0].y] = passes;
			floodDone.Add(waveYet[0]);
			floodYet.Remove(waveYet[0]);
			waveYet.Remove(waveYet[0]);
		}passes++;
		
		}
		
		//now find all spaces we can put a tent in
		// Check Radius 1 for events
		for(int j=0;j<160;j++)
		{
			for(int i=0;i<160;i++)
			{
				bool legalSpace = true;
				
				// Tent test for each tile: the 4×4 block from (i-1,j-1) to (i+2,j+2) must be
				// reached floor with no event and no blocking solid. The wider window from
				// (i-3,j-3) must hold no tent yet, which spaces tents apart. Only tents placed
				// earlier in the scan can block.
				int narrowRange = 2;
				int wideRange = 3;
				
				int fxl = Mathf.Clamp(i-wideRange, 0, 159);
				int fxh = Mathf.Clamp(i+narrowRange, 0, 159);
				int fyl = Mathf.Clamp(j-wideRange, 0, 159);
				int fyh = Mathf.Clamp(j+narrowRange, 0, 159);
				for(int y=fyl;y<=fyh;y++)
				for(int x=fxl;x<=fxh;x++)
				{
					// wide marks the outer band on the low-x or low-y side, where only existing
					// tents count.
					bool wide = (y<j-1||x<i-1);
					//stop if it falls off the floor or overlaps with an event, solid, or existing sleep tile and false was passed as reserveall flag
					if((activeFile.floorData[x,y]<=0&&!wide)||(Gmath.CheckRange(activeFile.solidData[x,y],1,299,true)&&!wide&&ignoreProps)||(activeFile.solidData[x,y]>=1&&!ignoreProps&&!wide)||(eventArray[x,y]&&!wide)||(activeFile.specialData[x,y]>=200)||(floodData[x,y]==0&&!wide))
					{
						// With ignoreProps, solid values 1..299 block and props may stay under a
						// tent; without it, any solid blocks. The break only leaves the x loop,
						// but legalSpace stays false.
						legalSpace = false;
						break;
					}
				}
				//if we made it through the search, make a tent here
				if(legalSpace)
				{
					// A tent is marked by the value 200 at its (i,j) corner.
					activeFile.specialData[i,j] = 200;
					numberOfSpots++;
				}
			}
		}

		int totalValue = 0;
		int totalNumber = 0;
		closestTent = 10000;
		furthestTent = 0;
		for(int j=0;j<160;j++)
		{
			for(int i=0;i<160;i++)
			{
				// Each tent's special value becomes 200 plus its distance, so a tent 7 steps from
				// the drop point reads 207. UpdateMapLayout colours any value in 200..999 as tent.
				if(activeFile.specialData[i,j]==200)
				{
					//add the approximated distance value on at this point
					activeFile.specialData[i,j]+=(ushort)floodData[i,j];
					totalValue+=floodData[i,j];
					if(floodData[i,j]>0)totalNumber++;
					if(floodData[i,j]<closestTent)closestTent=floodData[i,j];
					if(floodData[i,j]>furthestTent)furthestTent=floodData[i,j];
				}
			}
		}
		try
		{
		// Integer average of the tents' distances. If no tent has a distance above 0, the division
		// by zero throws and 9999 is stored instead.
		averageDistanceToDoor = totalValue/totalNumber;
		}
		catch
		{
			averageDistanceToDoor = 9999;
		}
		// Tells UpdateLineRenderer to rebuild the tent outlines on the next frame.
		updateSleepPos = true;
		UpdateMapLayout();
	}
	
	private void ChangePickerSwatch(Color32 col)
	{
		Color32[] pic = new Color32[20*20];
		for(int i=0;i<20;i++)
		{
			for(int j=0;j<20;j++)
			{
				// Fills all 400 pixels with the one colour.
				pic[j+i*20] = col;
			}
		}
		swatch.SetPixels32(pic);
		swatch.Apply();
		// Ambient light is stored as 0..1 floats, so a byte of 51 becomes 0.2.
		activeFile.lightR = col.r/255f;
		activeFile.lightG = col.g/255f;
		activeFile.lightB = col.b/255f;
	}
	
	private void ChangeEventSwatch(Color32 col)
	{
		// Unlike the ambient swatch, this only repaints; the caller writes the event's light
		// bytes.
		Color32[] pic = new Color32[20*20];
		for(int i=0;i<20;i++)
		{
			for(int j=0;j<20;j++)
			{
				pic[j+i*20] = col;
			}
		}
		eventSwatch.SetPixels32(pic);
		eventSwatch.Apply();
	}
	
	private void CreateMapSprites()
	{
		// Builds sprites for a freshly loaded map and parents each one to mapScale, so destroying
		// that root in SetupWorkspace removes them all.
		for(int j=0;j<160;j++)
		{
			for(int i=0;i<160;i++)
			{
				if(activeFile.floorData[i,j]>0)
				{
				// A floor uses collection 4 with sprite id equal to the stored value minus 1.
				floorSprites[i,j] = sprite.MakeSprite("Floor", GetCoordsFromPoint(new Point(i,j),0f), 4, (activeFile.floorData[i,j]-1), Color.white, 0.5f);
				floorSprites[i,j].transform.parent = mapScale.transform;
				}
				
				// Values above 300 are props (collection 5, id value-301). Values 1..300 are walls
				// and doors (collection 3, id value-1).
				if(activeFile.solidData[i,j]>300)
				{
				solidSprites[i,j] = sprite.MakeSprite("Prop", GetCoordsFromPoint(new Point(i,j),10f)+wallOffset, 5, activeFile.solidData[i,j]-301, Color.white, 0.5f);
				solidSprites[i,j].transform.parent = mapScale.transform;
				}
				else if(activeFile.solidData[i,j]>0)
				{
					
					//darken solids with no floor around them
					Color checkFull = Color.white;
					// A wall is drawn black on the last row or column, or when its own tile and
					// the three tiles at +1 all lack floor. The +1 lookups stay in range because
					// row and column 159 are tested first.
					if(i==159||j==159)
					{
						checkFull = Color.black;
					}
					else if(activeFile.floorData[i,j]==0&&activeFile.floorData[i+1,j+1]==0&&activeFile.floorData[i+1,j]==0&&activeFile.floorData[i,j+1]==0)
					checkFull = Color.black;
					solidSprites[i,j] = sprite.MakeSprite("Solid", GetCoordsFromPoint(new Point(i,j),10f)+wallOffset, 3, (activeFile.solidData[i,j]-1), checkFull, 0.5f);
					solidSprites[i,j].transform.parent = mapScale.transform;
					
				}
				
				
				//check for helpers
				switch(activeFile.specialData[i,j])
				{
					case 1:
						helperSprites[i,j] = sprite.MakeAnimatedSprite("HelperLock", GetCoordsFromPoint(new Point(i,j),20f)+wallOffset, "IconLock",0.5f);
						helperSprites[i,j].transform.parent = mapScale.transform;
					break;
					case 2:
						helperSprites[i,j] = sprite.MakeAnimatedSprite("HelperRare", GetCoordsFromPoint(new Point(i,j),20f)+wallOffset, "IconLockRare",0.5f);
						helperSprites[i,j].transform.parent = mapScale.transform;
					break;
					case 3:
						helperSprites[i,j] = sprite.MakeAnimatedSprite("HelperPrecious", GetCoordsFromPoint(new Point(i,j),20f)+wallOffset, "IconLockPrecious",0.5f);
						helperSprites[i,j].transform.parent = mapScale.transform;
					break;
					case 4:
						helperSprites[i,j] = sprite.MakeAnimatedSprite("HelperMechanism", GetCoordsFromPoint(new Point(i,j),20f)+wallOffset, "IconLockMechanism",0.5f);
						helperSprites[i,j].transform.parent = mapScale.transform;
					break;
					case 5:
						helperSprites[i,j] = sprite.MakeAnimatedSprite("HelperExit", GetCoordsFromPoint(new Point(i,j),20f)+wallOffset, "IconExit",0.5f);
						helperSprites[i,j].transform.parent = mapScale.transform;
						// The exit's tile becomes scroll values h = (i-j)/160 and v = (i+j)/160 -
						// 1, so an exit at (80,80) gives (0,0), the view centre.
						exitLocation = new Vector2(i/160f-j/160f, j/160f+i/160f-1);
						initialLocation = new Vector2(hSbarValue,vSbarValue);
					break;
					case 6:
						helperSprites[i,j] = sprite.MakeAnimatedSprite("HelperAuxExit", GetCoordsFromPoint(new Point(i,j),20f)+wallOffset, "IconAuxilliaryExit",0.5f);
						helperSprites[i,j].transform.parent = mapScale.transform;
					break;
				}
				
			}
		}
		
		//setup event markers
		if(activeFile.eventsList!=null)
		{
			for(int i=0;i<activeFile.eventsList.Count;i++)
			{
				EventData e = activeFile.eventsList[i];
				int y = e.position.y;
				int x = e.position.x;
				helperSprites[x,y] = sprite.MakeAnimatedSprite("EventHelper", GetCoordsFromPoint(new Point(x,y),20f)+wallOffset, "EventHelper",0.5f);
				helperSprites[x,y].transform.parent = mapScale.transform;
			}
		}
		// The view opens on the scroll position held in exitLocation.
		hSbarValue = exitLocation.x;
		vSbarValue = exitLocation.y;
	}
	
	private void DefaultDropoff()
	{
		// Fills in a drop point only when either coordinate is 0, copying exitLocation's
		// components truncated to bytes.
		if(activeFile.startX==0||activeFile.startY==0)
		{
			activeFile.startX = (byte)(exitLocation.x);
			activeFile.startY = (byte)(exitLocation.y);
		}
	}
	
	private void DisposeOfOrphans()
	{
		//floors need all eight neighbours to be floors or solids to stand
		for(int j=0;j<160;j++)
		{
			for(int i=0;i<160;i++)
			{
				// Border tiles cannot hold floor, so any floor there becomes a wall of the
				// selected theme. Clearing floorData first also stops the neighbour check below
				// from indexing outside 0..159.
				if((j==0||j==159||i==0||i==159)&&activeFile.floorData[i,j]>0)
				{
					activeFile.floorData[i,j] = 0;
					// Converts the picker index to a stored wall value: selectedWall 7 gives 7+1+2
					// = 10.
					activeFile.solidData[i,j] = (ushort)(selectedWall+1+2*(selectedWall/6));
				}
				
				
				// Checks plain floors only, not floors under a door solid. For an empty solid,
				// (0-1)%8 is -1 in C#, so the test passes. A floor with even one empty diagonal
				// neighbour becomes a wall.
				if(activeFile.floorData[i,j]>0&&(activeFile.solidData[i,j]-1)%8<5)
				{
					int lookFor = 0;
					if(activeFile.floorData[i+1,j]>0||activeFile.solidData[i+1,j]>0)lookFor++;
					if(activeFile.floorData[i+1,j+1]>0||activeFile.solidData[i+1,j+1]>0)lookFor++;
					if(activeFile.floorData[i,j+1]>0||activeFile.solidData[i,j+1]>0)lookFor++;
					if(activeFile.floorData[i-1,j]>0||activeFile.solidData[i-1,j]>0)lookFor++;
					if(activeFile.floorData[i-1,j-1]>0||activeFile.solidData[i-1,j-1]>0)lookFor++;
					if(activeFile.floorData[i,j-1]>0||activeFile.solidData[i,j-1]>0)lookFor++;
					if(activeFile.floorData[i+1,j-1]>0||activeFile.solidData[i+1,j-1]>0)lookFor++;
					if(activeFile.floorData[i-1,j+1]>0||activeFile.solidData[i-1,j+1]>0)lookFor++;
					
					if(lookFor<8)
					{
						
						activeFile.floorData[i,j] = 0;
						activeFile.solidData[i,j] = (ushort)(selectedWall+1+2*(selectedWall/6));
					}
				}
			}
		}
		
		//walls need at least one adjacent floor to stand
		for(int j=0;j<160;j++)
		{
			for(int i=0;i<160;i++)
			{
				if(activeFile.solidData[i,j]>0)
				{	int lookFor = 0;
					// Unlike the floor pass, every lookup here is bounds-checked, because walls
					// may lie on the border rows and columns.
					if(i<159&&activeFile.floorData[i+1,j]>0)lookFor++;
					if(i<159&&j<159&&activeFile.floorData[i+1,j+1]>0)lookFor++;
					if(j<159&&activeFile.floorData[i,j+1]>0)lookFor++;
					if(i>0&&activeFile.floorData[i-1,j]>0)lookFor++;
					if(i>0&&j>0&&activeFile.floorData[i-1,j-1]>0)lookFor++;
					if(j>0&&activeFile.floorData[i,j-1]>0)lookFor++;
					if(i<159&&j>0&&activeFile.floorData[i+1,j-1]>0)lookFor++;
					if(i>0&&j<159&&activeFile.floorData[i-1,j+1]>0)lookFor++;
					
					if(lookFor==0)
					{
						activeFile.solidData[i,j] = 0;
					}
					
					
				}
				
			}
		}
		
		
		//manage events too while we're here
		if(activeFile.eventsList!=null&&activeFile.eventsList.Count>0)
		{
			// Walks backwards so RemoveAt does not shift entries that have not been visited yet.
			// Events survive only on solids of 192 or more.
			for(int i=activeFile.eventsList.Count-1;i>=0;i--)
			{
				Point p = activeFile.eventsList[i].position;
				if(activeFile.solidData[p.x,p.y]<192)
				{
					activeFile.eventsList.RemoveAt(i);
				}
			}
		}
		
		//then manage door bindings
		if(activeFile.doorSwitchList!=null&&activeFile.doorSwitchList.Count>0)
		{
			for(int i=activeFile.doorSwitchList.Count-1;i>=0;i--)
			{
				Point p = activeFile.doorSwitchList[i].position;
				// A binding survives only while its tile is still a door. An emptied tile gives
				// (0-1)%8 = -1 and is dropped.
				if((activeFile.solidData[p.x,p.y]-1)%8<5)
				{
					activeFile.doorSwitchList.RemoveAt(i);
				}
			}
		}
	}
	
	private void EditMap(Vector2 start, Vector2 end)
	{
		// Orders the corners so S is the low bound and E the high bound on each axis, whatever the
		// drag direction.
		int Sx = (int)start.x;
		int Sy = (int)start.y;
		int Ex = (int)end.x;
		int Ey = (int)end.y;
		if(start.x>end.x)
		{
			//switch x start and ends
			Sx=(int)end.x;
			Ex =(int)start.x;
		}
		if(start.y>end.y)
		{
			//switch y start and ends
			Sy=(int)end.y;
			Ey =(int)start.y;
		}
		
		//manage exterior edit mode by adding exterior tiles
		if(floorplanToolbar==0&&floorplanMode==0)
		{
			// Floor painting grows the box by one tile on each side, so its ring becomes walls
			// around the painted floor. A drag from (10,10) to (12,12) floors 10..12 and puts
			// walls on rows and columns 9 and 13.
			Sx--;
			Sy--;
			Ex++;
			Ey++;
		}
		
		// Clamping after the growth keeps the ring on the map.
		Sx = Mathf.Clamp(Sx,0,159);
		Sy = Mathf.Clamp(Sy,0,159);
		Ex = Mathf.Clamp(Ex,0,159);
		Ey = Mathf.Clamp(Ey,0,159);
		
		switch(floorplanMode)
		{
			//painting mode
			case 0:
			switch(floorplanToolbar)
			{
				case 0:
					for(int j=Sy;j<=Ey;j++)
					{
						for(int i=Sx;i<=Ex;i++)
						{
							// Ring tiles become walls only where the tile is empty. Floors and
							// walls already on the ring are kept, so adjoining rooms merge.
							if(i==Sx||i==Ex||j==Sy||j==Ey)
							{
								//make this an exterior tile
								if(activeFile.solidData[i,j]==0&&activeFile.floorData[i,j]==0)
								{
									
								// Picking a door (picker slot 5) would put doors on the ring, so
								// the value is stored one lower as the theme's last plain wall:
								// selectedWall 5 stores 5 (slot 4) instead of 6.
								if(selectedWall%6<5)
									activeFile.solidData[i,j] = (ushort)(selectedWall+1+2*(selectedWall/6));
								else
									activeFile.solidData[i,j] = (ushort)(selectedWall+2*(selectedWall/6));
								
								activeFile.specialData[i,j] = 0;
								}
							}
							else
							{
							// Interior tiles become floor selectedFloor+1, with solid and special
							// cleared.
							activeFile.solidData[i,j] = 0;
							activeFile.floorData[i,j] = (ushort)(selectedFloor+1);
							activeFile.specialData[i,j] = 0;
							}
						}
					}
					
				break;
				case 1:
					for(int j=Sy;j<=Ey;j++)
					{
						for(int i=Sx;i<=Ex;i++)
						{
							if(i==Sx||i==Ex||j==Sy||j==Ey)
							{
								// Wall painting overwrites the whole ring. Door slots and stored
								// ids 192..279 keep a floor under them; other walls clear it.
								activeFile.solidData[i,j] = (ushort)(selectedWall+1+2*(selectedWall/6));
								activeFile.specialData[i,j] = 0;
								
								int sw = selectedWall+2*(selectedWall/6);
								
								if(selectedWall%6==5||Gmath.CheckRange(sw,192,279,true))
								{
									activeFile.floorData[i,j] = (ushort)(selectedFloor+1);
								}
								else
								{
									activeFile.floorData[i,j] = 0;
								}
							}
							else if(activeFile.floorData[i,j]==0&&activeFile.solidData[i,j]==0)
							{
							// Interior tiles are floored only if completely empty.
							activeFile.floorData[i,j] = (ushort)(selectedFloor+1);
							activeFile.specialData[i,j] = 0;
							activeFile.attendee[i,j] = null;
							}
						}
					}
				break;
				case 2:
					// Props go only on the release tile, with floor added beneath if it is
					// missing.
					activeFile.solidData[Ex,Ey] = (ushort)(selectedProp+301);
					if(activeFile.floorData[Ex,Ey]==0)
					{
						activeFile.floorData[Ex,Ey] = (ushort)(selectedFloor+1);
						activeFile.specialData[Ex,Ey] = 0;
					}
				break;
			}
			break;
			
			//Mass delete mode
			case 1:
				Sx = Mathf.Clamp(Sx,0,159);
				Sy = Mathf.Clamp(Sy,0,159);
				Ex = Mathf.Clamp(Ex,0,159);
				Ey = Mathf.Clamp(Ey,0,159);
				for(int j=Sy;j<=Ey;j++)
				{
					for(int i=Sx;i<=Ex;i++)
					{
						if(i==Sx||i==Ex||j==Sy||j==Ey)
						{
							// Deleting keeps an enclosure: ring tiles that had floor become walls,
							// while interior tiles are fully cleared, actors included.
							if(activeFile.floorData[i,j]>0)
							{
							//break down the interior floors as special solid squares 
							activeFile.floorData[i,j] = 0;
							activeFile.solidData[i,j] = (ushort)(selectedWall+1+2*(selectedWall/6));
							activeFile.specialData[i,j] = 0;
							activeFile.attendee[i,j] = null;
							}
						}
						else
						{
						activeFile.floorData[i,j] = 0;
						activeFile.solidData[i,j] = 0;
						activeFile.specialData[i,j] = 0;
						activeFile.attendee[i,j] = null;
						}
					}
				}
			break;
			
			//Picker mode
			case 2:
			
				// Picker mode reads the tile under the cursor. The stored wall value is turned
				// back into a picker index, so 10 gives 10/8×6 + 10%8 - 1 = 7, and the floor value
				// minus 1 becomes selectedFloor. Both grids scroll to the picked row.
				if(activeFile.solidData[(int)cursorPos.x,(int)cursorPos.y]>0)
				{
					selectedWall = activeFile.solidData[(int)cursorPos.x,(int)cursorPos.y]/8*6+activeFile.solidData[(int)cursorPos.x,(int)cursorPos.y]%8-1;
					wallScrollPos.y = (selectedWall/6)*71;
				}
				if(activeFile.floorData[(int)cursorPos.x,(int)cursorPos.y]>0)
				{
					selectedFloor = activeFile.floorData[(int)cursorPos.x,(int)cursorPos.y]-1;
					floorScrollPos.y = (selectedFloor/6)*31;
				}
				
			break;
		}
		// Every edit ends with cleanup, then sprite sync, then peek transparency, so the sprites
		// reflect the cleaned data.
		DisposeOfOrphans();
		UpdateSprites();
		UpdateAllTransparency();
	}
	
	public static int GetItemPrice(item it)
	{
		// Price = (slot base + effect additions) × multiplier, truncated; the multiplier starts at
		// 1. A weapon (30) with Physical 50 gives 80 × 6 = 480. A potion of Healing 100 gives 200
		// × 1.1 = 220. Two Cursed effects bring the multiplier, and so the price, to 0.
		int r = 0;
		float delusional = 1;
		
		//figure in slot value
		switch(it.slot)
		{
			//default small value
			default: r+=10;break;
			
			//pay for the food type
			case itemSlot.Food: r+=20;break;
			
			//pay extra for potions
			case itemSlot.Potion: r+=100; delusional += 0.1f; break;
			
			//don't pay for ruined things, supplies
			case itemSlot.Junk:r+=10;break;
			case itemSlot.Supplies:r+=20;break;
			
			//pay to own armor
			case itemSlot.Weapon:r+=30;break;
			case itemSlot.Armour:r+=30;break;
			case itemSlot.Accessory:r+=50;break;
			case itemSlot.Artifact:r+=100;break;
		}
		
		//factor in effect values
		foreach(itemEffect ie in it.effects)
		{
			switch(ie.Power)
			{
				//most negatives won't make much difference, with effects you don't care about
				case ItPow.Cursed: delusional -= 0.5f; break;
				case ItPow.Lucky: delusional += 1f; break;
				
				//major multipliers
				case ItPow.Critical: case ItPow.Evasion:
					r += ie.magnitude; delusional += ie.magnitude*0.05f;
				break;
				
				//specialize healing potions
				case ItPow.Healing: r += ie.magnitude; break;
				
				//reward for being a flashlight, terrible if you choose a torch for your extra bonus item
				case ItPow.Illumination: r+=50; break;
				
				//Pack animal item
				case ItPow.Load: r += ie.magnitude*10; delusional += ie.magnitude*0.1f; break;
				
				//most basic multipliers
				case ItPow.Magical: case ItPow.Protection:
					r += ie.magnitude; delusional += ie.magnitude*0.1f;
				break;
				
				case ItPow.Physical: case ItPow.Warding:
					r += ie.magnitude; delusional += ie.magnitude*0.1f;
				break;
				
				//reward for +align effects
				case ItPow.Luxblade: case ItPow.Maxblade: case ItPow.Nixblade: case ItPow.Poxblade: case ItPow.Rexblade:
				case ItPow.Luxalign: case ItPow.Maxalign: case ItPow.Nixalign: case ItPow.Poxalign: case ItPow.Rexalign:
				r +=200;delusional += 0.1f; break;
				
				//reward for mana aligns
				case ItPow.Luxmana: case ItPow.Maxmana: case ItPow.Nixmana: case ItPow.Poxmana: case ItPow.Rexmana:
				r +=300;delusional += 0.1f;break;
				
				
				//watch out for a combatant's weird weapon
				case ItPow.Movement: r+=ie.magnitude*100; break;
				
				//reward for a normalize
				case ItPow.Normalize: r+=20; delusional += 0.1f;break;
				
				//reward for a weapon range
				case ItPow.Reach: r+=ie.magnitude*50;break;
				
				//major reward for an item that will heal stuff
				case ItPow.Regeneration: r+=ie.magnitude*100;delusional += ie.magnitude*0.01f;break;
				
				//specialize minor value for self damage, best value on increase to spell and strike risk
				case ItPow.Risk: delusional /=2; break;
				case ItPow.Riskbreak: r+=100; break;
				case ItPow.RiskSpell: r+=200; delusional += ie.magnitude*0.05f;break;
				case ItPow.RiskStrike: delusional += ie.magnitude*0.02f;break;
				
				//rewards for making your target more valuable
				case ItPow.Threat: r += ie.magnitude; break;
				case ItPow.Valuable: delusional += ie.magnitude*0.01f;break;
				
				//punish for passive self damage
				case ItPow.Wasting: delusional /=2; break;
			}
		}
		r = (int)(r*delusional);
		return r;
		
	}
	
	private void InitializeMap()
	{
		SetupWorkspace();
		// Fresh all-zero 160×160 grids: no floor, solid or special anywhere.
		activeFile = CreateSaveData("New Map",new ushort[160,160],new ushort[160,160],new ushort[160,160]);
		exitLocation = new Vector2(0,0);
		
		selectedFloorStyle = activeFile.floorTheme;
		selectedWallStyle = activeFile.wallTheme;
		
		// Resets all four sprite grids. The old sprites went with the previous mapScale root.
		floorSprites = new tk2dSprite[160,160];
		solidSprites = new tk2dSprite[160,160];
		helperSprites = new tk2dSprite[160,160];
		actorSprites = new tk2dSprite[160,160];
		
		//setup music
		listOfSongs = new string[gaudio.MUSIC.Length];
		// Song names come from GAudio's music list, so selectedSong indexes that list.
		for(int i=0;i<listOfSongs.Length;i++)
		{
			listOfSongs[i] = gaudio.MUSIC[i].name;
		}
		
		//establish a Worlds of Discord Codex:Dungeon file if one doesn't exist already
		if(!System.IO.File.Exists(Application.dataPath+"/../Core/WDCodex.bbw"))
		{
			// Creates an empty codex list file, so later loads and saves find one.
			List<DungeonDescription> ls = new List<DungeonDescription>();
			EasySerializer.SerializeObjectToFile(ls,Application.dataPath+"/../Core/WDCodex.bbw");
		}
	}
	
	private void InitializeLayoutTexture()
	{
		// One texel per tile, filled with the dark red UpdateMapLayout uses for empty tiles. Point
		// filtering keeps the tiles as hard squares when drawn at 640 pixels.
		mapLayout = new Texture2D(160,160);
		Color[] blank = new Color[160*160];
		for(int i=0;i<blank.Length;i++){blank[i] = new Color(0.4f,0,0,1);}
		mapLayout.SetPixels(blank);
		mapLayout.filterMode = FilterMode.Point;
		mapLayout.Apply();
	}
	
	private void InitializeWorkingItem()
	{
		workingItem.name = "New Item";
		workingItem.slot = itemSlot.Potion;
		workingItem.index = 0;
		// Always five effect slots, each None with magnitude 0, because the Items panel and the
		// load and save copies index slots 0..4.
		workingItem.effects = new List<itemEffect>();
		for(int i=0;i<5;i++)
		{
			workingItem.effects.Add(new itemEffect(ItPow.None,0));
		}
	}
	
	private void ItemLoadFromList()
	{
		item sor = itemCatalogue[selectedItem];
		// Fresh effect objects are created first, so edits to workingItem never write into the
		// catalogue entry before Save.
		InitializeWorkingItem();
		workingItem.name = sor.name;
		workingItem.slot = sor.slot;
		workingItem.index = sor.index;
		for(int i=0;i<5;i++)
		{
			workingItem.effects[i].Power = sor.effects[i].Power;
			workingItem.effects[i].magnitude = sor.effects[i].magnitude;
		}
	}
	
	private void ItemSaveToList()
	{
		// Copies into a new item with new effect objects, so later edits to workingItem leave the
		// stored entry alone.
		item itm = new item();
		itm.name = workingItem.name;
		itm.slot = workingItem.slot;
		itm.index = workingItem.index;
		itm.effects = new List<itemEffect>();
		for(int i=0;i<5;i++)
		{
			itemEffect ie = new itemEffect();
			ie.Power = workingItem.effects[i].Power;
			ie.magnitude = workingItem.effects[i].magnitude;
			itm.effects.Add(ie);
		}
		//dispose of an item with the same name
		foreach(item fi in itemCatalogue)
		{
			if(fi.name == itm.name)
			{
				itemCatalogue.Remove(fi);
				break;
			}
		}
		itemCatalogue.Add(itm);
		// Sorted before writing, so cat.bbc is stored in slot order.
		SortItemCatalogue();
		if(!Directory.Exists(Application.dataPath+cataloguePath))
		{
			Directory.CreateDirectory(Application.dataPath+cataloguePath);
		}
		EasySerializer.SerializeObjectToFile(itemCatalogue,Application.dataPath+cataloguePath+"/cat.bbc");
	}
	
	private void LoadItemCatalogue()
	{
		// Without the catalogue folder the list stays as it was, empty at start.
		if(Directory.Exists(Application.dataPath+cataloguePath))
		{
			itemCatalogue = (List<item>)EasySerializer.DeserializeObjectFromFile(Application.dataPath+cataloguePath+"/cat.bbc");
		}
		UpdateCatalogueList();
	}
	
	private void LoadMapData(string file)
	{
		// Rebuilds the workspace before deserializing, so the old map's sprites go with the old
		// mapScale.
		SetupWorkspace();
		LevelToLoad = file;
		
		// Records this name as the most recent edit, which the next Start reopens.
		EasySerializer.SerializeObjectToFile(file,Application.dataPath + "/../Temp/RecentEdit.tmp");
		
		loadMap = false;
		string whereTo = Application.dataPath + filePath + "/" + file + ".bbm";
		activeFile = (SaveData)EasySerializer.DeserializeObjectFromFile(whereTo);
		selectedFloorStyle = activeFile.floorTheme;
		selectedWallStyle = activeFile.wallTheme;
		selectedSong = activeFile.music;
		// Sprites are built before the null guards below. CreateMapSprites checks the events list
		// for null itself.
		CreateMapSprites();
		ChangePickerSwatch(new Color32((byte)(activeFile.lightR*255),(byte)(activeFile.lightG*255),(byte)(activeFile.lightB*255),255));
		if(activeFile.eventsList==null)activeFile.eventsList = new List<EventData>();
		if(activeFile.doorSwitchList==null)activeFile.doorSwitchList = new List<EventBinding>();
		// These guards run before UpdateMapLayout and UpdateSprites, both of which read attendee
		// without a null check.
		if(activeFile.attendee==null)activeFile.attendee = new string[160,160];
		SquareFeet = CalculateSquareFootage();
		
		//load the dungeon description from the codex file
		List<DungeonDescription> ls = new List<DungeonDescription>();
		if(System.IO.File.Exists(Application.dataPath+"/../Core/WDCodex.bbw"))
		{
			ls = (List<DungeonDescription>)EasySerializer.DeserializeObjectFromFile(Application.dataPath+"/../Core/WDCodex.bbw");
			foreach(DungeonDescription dd in ls)
			{
				// Codex entries are matched by map name; if several match, the last one wins.
				if(dd.name==LevelToLoad)
				{
					description = dd.description;
					averageDistanceToDoor = dd.averageDistance;
					numberOfSpots = dd.capacity;
				}
			}
		}
		else EasySerializer.SerializeObjectToFile(ls,Application.dataPath+"/../Core/WDCodex.bbw");
		UpdateMapLayout();
		UpdateSprites();
		// Runs after UpdateSprites, which sets exitLocation from this map's exit or zeroes it.
		DefaultDropoff();
	}
	
	private void NormalizeMap(string affect)
	{
		// Floors use 6 variants per theme and walls 8 slots per theme.
		int maxWT = 6;
		int maxST = 8;
		for(int j=0;j<160;j++)
		{
			for(int i=0;i<160;i++)
			{
				if(activeFile.floorData[i,j]>0&&affect!="walls")
				{
					// Every floor becomes variant 0 of the selected floor theme; theme 3 stores
					// 19. The sprite id is set directly on the existing sprite.
					int newF = (int)(selectedFloorStyle*maxWT);
					floorSprites[i,j].spriteId = newF;
					activeFile.floorData[i,j] = (ushort)(newF+1);
				}
				if(activeFile.solidData[i,j]>0&&affect!="floors")
				{
					// Wall slots 0..4 become slot 0 of the wall theme, and slots 5..7 become slot
					// 5; with theme 2, walls store 17 and doors 22. The second test sees the new
					// value, whose slot is 0, so it does not fire again.
					if((activeFile.solidData[i,j]-1)%maxST<=4)
					{
						int newS = (int)(selectedWallStyle*maxST);
						solidSprites[i,j].spriteId = newS;
						activeFile.solidData[i,j] = (ushort)(newS+1);
					}
					if((activeFile.solidData[i,j]-1)%maxST>4)
					{
						int newS = 5+(int)(selectedWallStyle*maxST);
						solidSprites[i,j].spriteId = newS;
						activeFile.solidData[i,j] = (ushort)(newS+1);
					}
				}
			}
		}
	}
	
	private void PopulateFilesList()
	{
		// Lists every file in the MAPS folder, whatever its extension.
		availableMaps = System.IO.Directory.GetFiles(Application.dataPath+filePath);
		// Drops the 4-character extension from each map file name. These short names are what
		// LoadMapData and delete re-expand with ".bbm".
		for(int i=0;i<availableMaps.Length;i++){string[] destring = availableMaps[i].Split(new char[] {'/', '\\'}); availableMaps[i] = destring[destring.Length-1]; availableMaps[i]=availableMaps[i].Substring(0,availableMaps[i].Length-4);};
	}
	
	
	private void SaveMap()
	{
		//saving useful map data
		CalculateSleepingArrangements();
		// The file is named after properName, so renaming a map in the Theme tab saves it to a new
		// file.
		string whereTo = Application.dataPath + filePath + "/" + activeFile.properName + ".bbm";
		// LevelToLoad takes the saved name, which is also the key for the codex entry below.
		LevelToLoad = activeFile.properName;
		activeFile.floorTheme = selectedFloorStyle;
		activeFile.wallTheme = selectedWallStyle;
		activeFile.music = selectedSong;
		EasySerializer.SerializeObjectToFile(activeFile,whereTo);
		PopulateFilesList();
		
		//saving useful worlds of discord codex:dungeon data, such as description
		List<DungeonDescription> ls = new List<DungeonDescription>();
		if(System.IO.File.Exists(Application.dataPath+"/../Core/WDCodex.bbw"))
		{
			ls = (List<DungeonDescription>)EasySerializer.DeserializeObjectFromFile(Application.dataPath+"/../Core/WDCodex.bbw");
			bool active = false;
			// A codex entry with this name is updated in place; if none exists, a new entry is
			// appended.
			for(int i=0;i<ls.Count;i++)
			{
				if(ls[i].name == LevelToLoad)
				{
					//edit this
					ls[i].description = description;
					ls[i].capacity = numberOfSpots;
					ls[i].averageDistance = averageDistanceToDoor;
					active=true;
				}
			}
			if(!active)
			{
				//create a new one
				DungeonDescription newDen = new DungeonDescription();
				newDen.name = LevelToLoad;
				newDen.description = description;
				newDen.capacity = numberOfSpots;
				newDen.averageDistance = averageDistanceToDoor;
				ls.Add(newDen);
			}
			System.IO.File.Delete(Application.dataPath+"/../Core.WDCodex.bbw");
		}
		
		
		EasySerializer.SerializeObjectToFile(ls,Application.dataPath+"/../Core/WDCodex.bbw");
	}
	
	
	private void SetupWorkspace()
	{
		// Destroying the mapScale root removes every sprite, grid icon, cursor and line parented
		// to it.
		Destroy(mapScale);
		cam.transform.position = cameraOrigin;
		floorSprites = new tk2dSprite[160,160];
		solidSprites = new tk2dSprite[160,160];
		actorSprites = new tk2dSprite[160,160];
		mapScale = new GameObject();
		mapScale.transform.position = new Vector3(0,0,0);


		//background
		BG = sprite.MakeAnimatedSprite( "BG", bgPos, "FullScreenBoil", 1f);										//instantiate background sprite
		// The background is dimmed to 20% grey.
		BG.color = new Color(0.2f,0.2f,0.2f,1);
		BG.transform.parent = mapScale.transform;
		
		mapPosition = new GameObject();
		mapPosition.transform.position = mapScale.transform.position;
		mapPosition.transform.parent = mapScale.transform;
		//ground grid
		Vector3 mapCenter = mapPosition.transform.position-new Vector3(0,0,0);
		for(int v=0;v<20;v++)
		{
			for(int w=0;w<20;w++)
			{
				// Lays out a 20×20 grid of icons 160×80 pixels apart. Each covers 8×8 map tiles (8
				// × 20 = 160 and 8 × 10 = 80), so together they span all 160×160 tiles.
				Vector3 tile = mapCenter+new Vector3(160*w-160*v, 80*w+80*v, 20);
				tk2dSprite ti = icons.MakeIcon(tile,2,1024,Color.white*0.3f,0.5f);									//instantiate grid
				ti.transform.parent = mapPosition.transform;																			//childate grid
			}
		}
		
		editCursorIcon = sprite.MakeAnimatedSprite("MapEditCursor", new Vector3(0,10f,1), "MapEditCursor",0.5f);							//instantiate HOVERCURSOR
		editCursorIcon.transform.parent = mapScale.transform;
		
		//Create floor tile sample sprites
		floorSamples = new Texture2D[8*6];
		Color[] sampleBuffer = new Color[240*31];
		for(int j=0;j<6;j++)
		{
			for(int i=0;i<8;i++)
			{
				// Slices the theme previews out of mainImage as 8 × 6 strips of 240×31, read from
				// y = 581 downward because texture rows count from the bottom. Each preview spans
				// 6 floor tiles of 40 pixels.
				sampleBuffer = mainImage.GetPixels(i*240,6+575-j*31, 240,31);
				floorSamples[i+j*8] = new Texture2D(240,31);
				floorSamples[i+j*8].SetPixels(0,0,240,31,sampleBuffer);
				floorSamples[i+j*8].Apply();
			}
		}
		//Create wall tile sample sprites
		wallSamples = new Texture2D[6*6];
		sampleBuffer = new Color[240*71];
		for(int j=0;j<6;j++)
		{
			for(int i=0;i<6;i++)
			{
				// Wall previews are 6 × 6 strips of 240×71, placed 320 pixels apart: 8 cells of
				// 40, of which the first 6 are shown.
				sampleBuffer = mainImage.GetPixels(i*320,355-j*71, 240,71);
				wallSamples[i+j*6] = new Texture2D(240,71);
				wallSamples[i+j*6].SetPixels(0,0,240,71,sampleBuffer);
				wallSamples[i+j*6].Apply();
			}
		}
		
		//Create floor tile sprites
		floors = new Texture2D[48*6];
		sampleBuffer = new Color[40*31];
		for(int j=0;j<6;j++)
		{
			for(int i=0;i<48;i++)
			{
				// Index i + 48j equals theme × 6 + variant, which matches a stored floor value
				// minus 1.
				sampleBuffer = mainImage.GetPixels(i*40,581-j*31, 40,31);
				floors[i+j*48] = new Texture2D(40,31);
				floors[i+j*48].SetPixels(0,0,40,31,sampleBuffer);
				floors[i+j*48].Apply();
			}
		}
		//Create wall tile sprites
		walls = new Texture2D[36*6];
		sampleBuffer = new Color[40*71];
		for(int j=0;j<6;j++)
		{
			int offset = -80;
			for(int i=0;i<36;i++)
			{
				// offset grows by 80 at the start of each 6-wall group, skipping the two cells the
				// picker leaves out, so each row holds 36 pickable walls.
				if(i%6==0)offset+=80;
				sampleBuffer = mainImage.GetPixels(i*40+offset,355-j*71, 40,71);
				walls[i+j*36] = new Texture2D(40,71);
				walls[i+j*36].SetPixels(0,0,40,71,sampleBuffer);
				walls[i+j*36].Apply();
			}
		}
		
		//Create prop image sprites
		props = new Texture2D[51*12];
		sampleBuffer = new Color[40*41];
		for(int j=0;j<12;j++)
		{
			for(int i=0;i<51;i++)
			{
				// Props are cut as 51 × 12 cells of 40×41 pixels.
				sampleBuffer = mainImage.GetPixels(i*40,1063-j*41, 40,41);
				props[i+j*51] = new Texture2D(40,41);
				props[i+j*51].SetPixels(0,0,40,41,sampleBuffer);
				props[i+j*51].Apply();
			}
		}
		
		//Create icon sprites
		largeIcons = new Texture2D[15*15];
		sampleBuffer = new Color[17*17];
		for(int j=0;j<15;j++)
		{
			for(int i=0;i<15;i++)
			{
				// Icons are 15 × 15 cells of 17 pixels from iconImage, row 0 at the top of the
				// image.
				sampleBuffer = iconImage.GetPixels(i*17,239-j*17, 17,17);
				largeIcons[i+j*15] = new Texture2D(17,17);
				largeIcons[i+j*15].SetPixels(0,0,17,17,sampleBuffer);
				largeIcons[i+j*15].filterMode = FilterMode.Point;
				largeIcons[i+j*15].Apply();
			}
		}
		
		
		//Generate listing of Effect Powers
		itemEffectsListing = new string[56];
		// Effect names are listed in enum order for values 0..55; the Items power grid casts its
		// index back to ItPow.
		for(int i=0;i<itemEffectsListing.Length;i++)
		{
			itemEffectsListing[i] = ((ItPow)i).ToString();
		}
		itemSlotsListing = new string[8];
		for(int i=0;i<itemSlotsListing.Length;i++)
		{
			itemSlotsListing[i] = ((itemSlot)i).ToString();
		}
		
		cursorOutline = new GameObject();
		// The cursor outline uses 5 vertices; the fifth repeats the first to close the diamond.
		LR = cursorOutline.AddComponent<LineRenderer>();
		cursorOutline.transform.parent = mapScale.transform;
		LR.castShadows = false;
		LR.receiveShadows = false;
		LR.SetColors(Color.white,Color.green);
		LR.SetWidth(2,2);
		LR.SetVertexCount(5);
		
		// Resets the event selection for the new workspace.
		eventSelectInt = 0;
	}
	
	private void ShuffleMap(string affect)
	{
		for(int j=0;j<160;j++)
		{
			for(int i=0;i<160;i++)
			{
				// Only base-variant floors ((v-1)%6 == 0) and base-slot walls in 1..191 are
				// candidates. Each has a 1-in-20 chance to move to a random variant: 1..5 for
				// floors and 1..4 for walls, since Random.Range's int maximum is exclusive. Walls
				// therefore never become door slots.
				if((activeFile.floorData[i,j]-1)%6==0&&activeFile.floorData[i,j]>0&&affect!="walls")
				if(Random.Range(0,20)==0)
				{
					activeFile.floorData[i,j] += (ushort)Random.Range(1,6);
					floorSprites[i,j].spriteId = activeFile.floorData[i,j]-1;
				}
				if((activeFile.solidData[i,j]-1)%8==0&&Gmath.CheckRange(activeFile.solidData[i,j],1,191,true)&&affect!="floors")
				if(Random.Range(0,20)==0)
				{
					activeFile.solidData[i,j] += (ushort)Random.Range(1,5);
					solidSprites[i,j].spriteId = activeFile.solidData[i,j]-1;
				}
			}
		}
	}
	
	private void SortItemCatalogue()
	{
		//figure out the order to list the items in the catalogue, 
		//items are ordered by slot accessory armour artifact food junk potion supplies weapon
		List<item> accessory = new List<item>();
		List<item> armour = new List<item>();
		List<item> artifact = new List<item>();
		List<item> food = new List<item>();
		List<item> potion = new List<item>();
		List<item> supplies = new List<item>();
		List<item> weapon = new List<item>();
		List<item> junk = new List<item>();
		// Each bucket keeps its items' existing order, and the buckets are then joined in the
		// fixed order above. An item whose slot matches no case is left out of the rebuilt list.
		foreach(item i in itemCatalogue)
		{
			switch(i.slot)
			{
				case itemSlot.Accessory: accessory.Add(i); break;
				case itemSlot.Armour: armour.Add(i); break;
				case itemSlot.Artifact: artifact.Add(i); break;
				case itemSlot.Food: food.Add(i); break;
				case itemSlot.Junk: junk.Add(i); break;
				case itemSlot.Potion: potion.Add(i); break;
				case itemSlot.Supplies: supplies.Add(i); break;
				case itemSlot.Weapon: weapon.Add(i); break;
			}
		}
		itemCatalogue = new List<item>();
		foreach(item i in accessory){itemCatalogue.Add(i);}
		foreach(item i in armour){itemCatalogue.Add(i);}
		foreach(item i in artifact){itemCatalogue.Add(i);}
		foreach(item i in food){itemCatalogue.Add(i);}
		foreach(item i in junk){itemCatalogue.Add(i);}
		foreach(item i in potion){itemCatalogue.Add(i);}
		foreach(item i in supplies){itemCatalogue.Add(i);}
		foreach(item i in weapon){itemCatalogue.Add(i);}
		
		// Rebuilds the display arrays to match the new order.
		UpdateCatalogueList();
	}
	
	private void UnifyMap(string affect)
	{
		int maxWT = 6;
		int maxST = 8;
		for(int j=0;j<160;j++)
		{
			for(int i=0;i<160;i++)
			{
				if(activeFile.floorData[i,j]>0&&affect!="walls")
				{
					// Keeps each tile's variant and moves it to the selected theme. Floor 9 (theme
					// 1, variant 2) with floor theme 3 becomes 3×6+2+1 = 21. Walls in the 1 to 289
					// range likewise keep their slot within 8.
					int newF = (int)(selectedFloorStyle*maxWT+(activeFile.floorData[i,j]-1)%6);
					floorSprites[i,j].spriteId = newF;
					activeFile.floorData[i,j] = (ushort)(newF+1);
				}
				if(Gmath.CheckRange(activeFile.solidData[i,j],1,289,true)&&affect!="floors")
				{
					int newS = (int)(selectedWallStyle*maxST+(activeFile.solidData[i,j]-1)%8);
					solidSprites[i,j].spriteId = newS;
					activeFile.solidData[i,j] = (ushort)(newS+1);
				}
			}
		}
	}
	
	private void UpdateCatalogueList()
	{
		// Three parallel string arrays, one per grid column, are rebuilt from itemCatalogue; the
		// prices come from GetItemPrice.
		itemCatalogueListing = new string[itemCatalogue.Count];
		itemCatalogueSlots = new string[itemCatalogue.Count];
		itemCataloguePrices = new string[itemCatalogue.Count];
		for(int i=0;i<itemCatalogue.Count;i++)
		{
			itemCatalogueListing[i] = itemCatalogue[i].name;
			itemCatalogueSlots[i] = itemCatalogue[i].slot.ToString();
			itemCataloguePrices[i] = GetItemPrice(itemCatalogue[i]).ToString();
		}
	}
	
	private void UpdateLineRenderer()
	{
		//update cursor selection
		Vector3[] cP = new Vector3[9];
		
		// Diamond around the hovered tile, in the order bottom, right, top, left, pushed 10 along
		// z.
		cP[0] = new Vector3(0,-10,10)+editCursorIcon.transform.position;
		cP[1] = new Vector3(20,0,10)+editCursorIcon.transform.position;
		cP[2] = new Vector3(0,10,10)+editCursorIcon.transform.position;
		cP[3] = new Vector3(-20,0,10)+editCursorIcon.transform.position;
		// During a floor or wall drag, the corners facing the start tile shift by whole tiles: one
		// tile in x moves (20,10) and one in y moves (-20,10). With the start at (10,10) and the
		// cursor on (12,10), the x difference is -2, so corners 0 and 3 move by (-40,-20) and the
		// outline stretches back over the start.
		if(clickDown!=new Vector2(-1,-1)&&floorplanToolbar!=2)
		{
			Vector2 controlStyle = new Vector2(clickDown.x-cursorPos.x, clickDown.y-cursorPos.y);
			if(controlStyle.y<0)
			{
				cP[0]+= new Vector3(controlStyle.y*-20, controlStyle.y*10,0);
				cP[1]+= new Vector3(controlStyle.y*-20, controlStyle.y*10,0);
			}
			if(controlStyle.y>0)
			{
				cP[2]+= new Vector3(controlStyle.y*-20, controlStyle.y*10,0);
				cP[3]+= new Vector3(controlStyle.y*-20, controlStyle.y*10,0);
			}
			if(controlStyle.x<0)
			{
				cP[0]+= new Vector3(controlStyle.x*20, controlStyle.x*10,0);
				cP[3]+= new Vector3(controlStyle.x*20, controlStyle.x*10,0);
			}
			if(controlStyle.x>0)
			{
				cP[1]+= new Vector3(controlStyle.x*20, controlStyle.x*10,0);
				cP[2]+= new Vector3(controlStyle.x*20, controlStyle.x*10,0);
			}
			
		}
		LR.SetPosition(0,cP[0]);
		LR.SetPosition(1,cP[1]);
		LR.SetPosition(2,cP[2]);
		LR.SetPosition(3,cP[3]);
		LR.SetPosition(4,cP[0]);
		
		//update sleeping point lines
		if(updateSleepPos)
		{
			
			
			// Tent outlines are rebuilt from scratch when flagged. The old holder and its children
			// are destroyed, and one closed diamond is made per tile with a special value of 200
			// or more.
			if(SleepPosHolder!=null)Destroy(SleepPosHolder.gameObject);
			SleepPosHolder = new GameObject();
			for(int j=0;j<160;j++)
			{
				for(int i=0;i<160;i++)
				{
					if(activeFile.specialData[i,j]>=200)
					{
						GameObject GO = new GameObject();
						LineRenderer LRi = GO.AddComponent<LineRenderer>();
						LRi.material = sleepLineMaterial;
						LRi.castShadows = false;
						LRi.receiveShadows = false;
						LRi.SetColors(Color.white,Color.white);
						LRi.SetWidth(2,2);
						LRi.SetVertexCount(5);
						cP = new Vector3[5];
			
						// Each tent diamond is 80×40 pixels, twice a tile's size, placed from the
						// tent's corner tile.
						cP[0] = new Vector3(0,0,10)+new Vector3((i*20-j*20), (j*10+i*10),0);
						cP[1] = new Vector3(40,20,10)+new Vector3((i*20-j*20), (j*10+i*10),0);
						cP[2] = new Vector3(0,40,10)+new Vector3((i*20-j*20), (j*10+i*10),0);
						cP[3] = new Vector3(-40,20,10)+new Vector3((i*20-j*20), (j*10+i*10),0);
						LRi.SetPosition(0,cP[0]);
						LRi.SetPosition(1,cP[1]);
						LRi.SetPosition(2,cP[2]);
						LRi.SetPosition(3,cP[3]);
						LRi.SetPosition(4,cP[0]);
						GO.transform.parent = SleepPosHolder.transform;
					}
				}
			}
			updateSleepPos = false;
		}
		// Scrolling the material's texture offset every frame animates the tent lines.
		sleepLineMaterial.mainTextureOffset += new Vector2(0.01f,0);
	}
	
	private void UpdateAllTransparency()
	{
		for(int j=0;j<160;j++)
		{
			for(int i=0;i<160;i++)
			{
				int xm = Mathf.Abs(i-(int)cursorPos.x);
				int ym = Mathf.Abs(j-(int)cursorPos.y);
				// Near mode fades walls up to 10 tiles away at equal or larger x and y, the tiles
				// drawn in front of the cursor, but not the cursor tile itself. All mode fades
				// every wall except the cursor tile. Doors drop to 0.5 alpha, other walls to 0.1,
				// and props stay opaque.
				if((i>=(int)cursorPos.x&&j>=(int)cursorPos.y&&xm<=10&&ym<=10&&xm+ym>0&&peekMode==1)||(peekMode==2&&(i!=(int)cursorPos.x||j!=(int)cursorPos.y)))
				{
					if(solidSprites[i,j]!=null)
					{
						Color newTransparency = solidSprites[i,j].color;
						if(activeFile.solidData[i,j]>300){}
						else if((activeFile.solidData[i,j]-1)%8>=5)newTransparency.a=0.5f;
						else newTransparency.a=0.1f;
						solidSprites[i,j].color = newTransparency;
					}
				}
				else if(solidSprites[i,j]!=null)
				{
					Color newTransparency = solidSprites[i,j].color;
					// Restores full alpha only on sprites that were faded, so untouched sprites
					// are not rewritten.
					if(newTransparency.a<1f)
					{
						newTransparency.a=1f;
						solidSprites[i,j].color = newTransparency;
					}
				}
			}
		}
	}
	
	private void UpdateMapLayout()
	{
		//create a sample of the map based on terrain values
		Color[] workTex = new Color[160*160];
		// Reseeding with 0 makes the grey floor speckle identical on every redraw. It also resets
		// Unity's shared random sequence for later Random calls.
		Random.seed = 0;
		for(int j=0;j<160;j++)
		{
			for(int i=0;i<160;i++)
			{
				int y = 159-j;
				int yy = 160*y;
				// Texture rows run bottom-up, so tile (i,j) goes to pixel i + 160×(159-j); tile
				// (3,0) is pixel 25443, in the top row.
				int flipper = i+yy;
				// Later checks overwrite earlier ones, so the colour priority from highest is
				// prop, actor, special, then the floor, solid or empty base colour.
				if(activeFile.floorData[i,j]>=240)
				{
					workTex[flipper] = Color.blue;
				}
				else if(activeFile.floorData[i,j]>0)
				{
					
					workTex[flipper] = Color.Lerp(new Color(0.4f,0.4f,0.4f,1),
					                              new Color(0.6f,0.6f,0.6f,1)
					                              ,Random.value);
				}
				else if(activeFile.solidData[i,j]>0)
				{
					workTex[flipper] = Color.black;
				}
				else
				{
					workTex[flipper] = new Color(0.4f,0,0,1);
				}
				if(activeFile.specialData[i,j]>0)
				{
					workTex[flipper] = new Color(0,0.9f,0,1);
				}
				if(!Gmath.StringIsEmpty(activeFile.attendee[i,j]))
				{
					workTex[flipper] = new Color(1,0,1,1);
				}
				
				if(activeFile.solidData[i,j]>=300)
				{
					workTex[flipper] = new Color(0.28f,0.28f,0.28f,1);
				}
			}
		}
		
		// This pass starts at 1 so the i-1 and j-1 lookups stay in range. A tent value of 200..999
		// colours its own tile and the tiles at +1 in x, y and both, a 2×2 block. Flood-wave tiles
		// holding exactly 9999 show yellow.
		for(int j=1;j<160;j++)
		{
			for(int i=1;i<160;i++)
			{
				int y = 159-j;
				int yy = 160*y;
				int flipper = i+yy;
				
				if(Gmath.CheckRange(activeFile.specialData[i,j],200,999,true)||
				   Gmath.CheckRange(activeFile.specialData[i-1,j],200,999,true)||
				   Gmath.CheckRange(activeFile.specialData[i,j-1],200,999,true)||
				   Gmath.CheckRange(activeFile.specialData[i-1,j-1],200,999,true))
				{
					workTex[flipper] = new Color(1,0.7f,0,1);
				}
				if(activeFile.specialData[i,j]==9999)
				{
					workTex[flipper] = new Color(1,1,0,1);
				}
			}
		}
		
		if(activeFile.eventsList!=null)
		{
			foreach(EventData ed in activeFile.eventsList)
			{
				int y = 159-ed.position.y;
				int yy = 160*y;
				int flipper = ed.position.x+yy;
				// Events are painted last, on top of everything else.
				workTex[flipper] = new Color(0,0.2f,1f,1);
			}
		}
		
		try
		{
		mapLayout.SetPixels(workTex);
		mapLayout.Apply();
		}
		catch
		{
			if(mapLayout==null)Debug.Log("mapLayout is null");
			if(workTex==null)Debug.Log("workTex is null");
		}
	}
	
	private void UpdateSprites()
	{
		// Brings the sprite grids in line with activeFile tile by tile. It destroys sprites whose
		// data was cleared, updates the ids and colours of kept ones, and creates missing ones.
		// dropCheck records whether an exit was seen.
		bool dropCheck = false;
		//only cares about a change
		for(int j=0;j<160;j++)
		{
			for(int i=0;i<160;i++)
			{
				//dispose of isolated sprites before
				if(floorSprites[i,j]!=null&&activeFile.floorData[i,j]==0)
				{
					// Unity defers Destroy to the end of the frame, so the array slots still hold
					// these objects during this pass.
					Destroy(floorSprites[i,j].gameObject);
				}
				if(solidSprites[i,j]!=null&&activeFile.solidData[i,j]==0)
				{
					Destroy(solidSprites[i,j].gameObject);
				}
				if(actorSprites[i,j]!=null&&activeFile.attendee[i,j]==null)
				{
					Destroy(actorSprites[i,j].gameObject);
				}

				//update indices of edited sprites //floors
				if(floorSprites[i,j]!=null&&activeFile.floorData[i,j]>0)
				{
					floorSprites[i,j].spriteId = activeFile.floorData[i,j]-1;
				}
				{ //update indices of edited sprites //solids
					
					if(solidSprites[i,j]!=null)
					{
						// Swapping the collection lets one sprite switch between prop art and wall
						// art when a tile changes type.
						if(activeFile.solidData[i,j]>300)
						{
							solidSprites[i,j].Collection = sprite.spriteCollections[5];
							solidSprites[i,j].spriteId = activeFile.solidData[i,j]-301;
						}
						else if(activeFile.solidData[i,j]>0)
						{
							solidSprites[i,j].Collection = sprite.spriteCollections[3];
							solidSprites[i,j].spriteId = activeFile.solidData[i,j]-1;
							Color change = Color.white;
							if(i==159||j==159)
							{
								change = Color.black;
							}
							else if(activeFile.floorData[i,j]==0&&activeFile.floorData[i+1,j+1]==0&&activeFile.floorData[i+1,j]==0&&activeFile.floorData[i,j+1]==0)
							change = Color.black;
							
							solidSprites[i,j].color = change;
						}
					}
				}
				
				if(floorSprites[i,j]==null&&activeFile.floorData[i,j]>0)
				{
					floorSprites[i,j] = sprite.MakeSprite("Floor", GetCoordsFromPoint(new Point(i,j),0f), 4, (activeFile.floorData[i,j]-1), Color.white, 0.5f);
					floorSprites[i,j].transform.parent = mapScale.transform;
				}
				
				if(solidSprites[i,j]==null&&activeFile.solidData[i,j]>0)
				{
					if(activeFile.solidData[i,j]>300)
					{
						Color change = Color.white;
						
						solidSprites[i,j] = sprite.MakeSprite("Prop", GetCoordsFromPoint(new Point(i,j),10f)+wallOffset, 5, activeFile.solidData[i,j]-301, change, 0.5f);
						solidSprites[i,j].transform.parent = mapScale.transform;
					}
					else
					{		
						
							//darken solids with no floor around them
							Color change = Color.white;
							if(i==159||j==159)
							{
								change = Color.black;
							}
							else if(activeFile.floorData[i,j]==0&&activeFile.floorData[i+1,j+1]==0&&activeFile.floorData[i+1,j]==0&&activeFile.floorData[i,j+1]==0)
							change = Color.black;
							
						solidSprites[i,j] = sprite.MakeSprite("Solid", GetCoordsFromPoint(new Point(i,j),10f)+wallOffset, 3, activeFile.solidData[i,j]-1, change, 0.5f);
						solidSprites[i,j].transform.parent = mapScale.transform;
					}
				}
				
				//process event helpers
				if(helperSprites[i,j]!=null&&activeFile.eventsList!=null)
				{
					bool eventfound = false;
					foreach(EventData ed in activeFile.eventsList)
					{
						if(ed.position.x==i&&ed.position.y==j)eventfound = true;
					}
					// A helper whose sprite id no longer equals special-1 is destroyed, unless an
					// event sits on the tile.
					if(helperSprites[i,j].spriteId!=activeFile.specialData[i,j]-1&&!eventfound)Destroy(helperSprites[i,j].gameObject);
				}
				// Helpers for specials 1..6 are created on every call. Tent values from 200 up
				// match no case and get no helper.
				if(activeFile.specialData[i,j]>0) //update event sprite icons, and exit line
				{
					
					switch(activeFile.specialData[i,j])
					{
						case 1:
							helperSprites[i,j] = sprite.MakeAnimatedSprite("HelperLock", GetCoordsFromPoint(new Point(i,j),20f)+wallOffset, "IconLock",0.5f);
							helperSprites[i,j].transform.parent = mapScale.transform;
						break;
						case 2:
							helperSprites[i,j] = sprite.MakeAnimatedSprite("HelperRare", GetCoordsFromPoint(new Point(i,j),20f)+wallOffset, "IconLockRare",0.5f);
							helperSprites[i,j].transform.parent = mapScale.transform;
						break;
						case 3:
							helperSprites[i,j] = sprite.MakeAnimatedSprite("HelperPrecious", GetCoordsFromPoint(new Point(i,j),20f)+wallOffset, "IconLockPrecious",0.5f);
							helperSprites[i,j].transform.parent = mapScale.transform;
						break;
						case 4:
							helperSprites[i,j] = sprite.MakeAnimatedSprite("HelperMechanism", GetCoordsFromPoint(new Point(i,j),20f)+wallOffset, "IconLockMechanism",0.5f);
							helperSprites[i,j].transform.parent = mapScale.transform;
						break;
						case 5:
							helperSprites[i,j] = sprite.MakeAnimatedSprite("HelperExit", GetCoordsFromPoint(new Point(i,j),20f)+wallOffset, "IconExit",0.5f);
							helperSprites[i,j].transform.parent = mapScale.transform;
							exitLocation = new Vector2(i/160f-j/160f, j/160f+i/160f-1);
							dropCheck = true;
						break;
						case 6:
							helperSprites[i,j] = sprite.MakeAnimatedSprite("HelperAuxExit", GetCoordsFromPoint(new Point(i,j),20f)+wallOffset, "IconAuxilliaryExit",0.5f);
							helperSprites[i,j].transform.parent = mapScale.transform;
						break;
					}
				}
				if(activeFile.attendee[i,j]!=null&&actorSprites[i,j]==null)
				{
					switch(activeFile.attendee[i,j])
					{
						// A named actor takes its portrait from the matching Hero entry; with no
						// match, collection 0 and index 0 are used.
						default:
						//check for an actor named the same as this key
						int portraitFound = 0;
						int portraitIndex = 0;
						foreach(actor a in Hero)
						{
							if(a.name==activeFile.attendee[i,j])
							{
								portraitFound = a.portraitIndex;
								portraitIndex = a.portraitCollection;
								break;
							}
						}
						// The actor sprite is lifted by the wall offset and then lowered 18
						// pixels.
						actorSprites[i,j] = sprite.MakeSprite("ActorSprite", GetCoordsFromPoint(new Point(i,j),10f)+wallOffset+new Vector3(0,-18,0), portraitIndex, portraitFound, Color.white, 0.5f);
						actorSprites[i,j].transform.parent = mapScale.transform;
						break;
						
						// All PC placeholder keys share one animated actor icon.
						case "PCRandom":
						case "PCHigh":
						case "PCEven":
						case "PCLow":
						actorSprites[i,j] = sprite.MakeAnimatedSprite("ActorSprite", GetCoordsFromPoint(new Point(i,j),10f)+wallOffset+new Vector3(0,-8,0), "ActorIcon",0.5f);
						actorSprites[i,j].transform.parent = mapScale.transform;
						break;

					}
				}
			}
		}
		
		//setup event markers, and exit line outside loop
		if(activeFile.eventsList!=null&&activeFile.eventsList.Count>0)
		{
			for(int i=0;i<activeFile.eventsList.Count;i++)
			{
				EventData e = activeFile.eventsList[i];
				int y = e.position.y;
				int x = e.position.x;
				// Event markers are added only where no helper sprite exists yet.
				if(helperSprites[x,y]==null)
				{
					helperSprites[x,y] = sprite.MakeAnimatedSprite("EventHelper", GetCoordsFromPoint(new Point(x,y),20f)+wallOffset, "EventHelper",0.5f);
					helperSprites[x,y].transform.parent = mapScale.transform;
				}
			}
		}
		// With no main exit on the map, exitLocation falls back to the view centre (0,0).
		if(!dropCheck)exitLocation = Vector2.zero;
	}
	
	private IEnumerator ZoomTo(Vector2 destination) 
	{
		// Eases the scroll values from initialLocation to destination with SmoothStep. jumpTimer
		// gains half the frame time, so the move takes about two seconds, reaching the halfway
		// point at jumpTimer 0.5. Update turns the scroll values into the camera position each
		// frame.
		float jumpTimer = 0;
		Vector2 origin = initialLocation;
		while(jumpTimer<1) 
		{
			Vector2 progress = new Vector2(Mathf.SmoothStep(origin.x, destination.x, jumpTimer+Time.deltaTime),Mathf.SmoothStep(origin.y,destination.y,jumpTimer+Time.deltaTime));
		//now lerp the position
		hSbarValue = progress.x;
		vSbarValue = progress.y;
		jumpTimer+=Time.deltaTime*0.5f;
		// A zero-second wait resumes the loop on a later frame.
		yield return new WaitForSeconds(0f);
		}
	}
	
	/// <summary>
	/// Coroutine copy of CalculateSleepingArrangements, started from the sleeping tab. After
	/// marking each wave it redraws the minimap and waits delay seconds, so the fill can be
	/// watched.
	/// </summary>
	private IEnumerator CSA(float delay=0f)
	{
		if(activeFile.startX==0||activeFile.startY==0)
		{
			Debug.Log ("Establish Drop Point");
			yield break;
		}
		
		numberOfSpots=0;
		bool[,] eventArray = new bool[160,160];
		bool ignoreProps = sleepIgnoreProps;
		
		//record positions of events
		if(activeFile.eventsList!=null)
		{
			foreach(EventData ed in activeFile.eventsList)
			{
				eventArray[ed.position.x,ed.position.y]=true;
			}
		}
		
		//clear old sleep data
		for(int i=0;i<160;i++)
		{
			for(int j=0;j<160;j++)
			{
				if(activeFile.specialData[j,i]>=200)activeFile.specialData[j,i] = 0;
			}
		}
		
		//setup a flood fill
		List<Point> floodYet = new List<Point>();
		List<Point> floodDone = new List<Point>();
		List<Point> waveYet = new List<Point>();
		int[,] floodData = new int[160,160];
		int passes = 0;
		floodYet.Add(new Point(activeFile.startX,activeFile.startY)); // add the drop off point
		while(floodYet.Count>0)
		{
		foreach(Point p in floodYet){waveYet.Add(p);activeFile.specialData[p.x,p.y] += 9999;}
		
		//turn on visualizer here
		UpdateMapLayout();
		if(delay>0)yield return new WaitForSeconds(delay);
		while(waveYet.Count>0)
		{
			//list all adjacent squares on lists
			for(int y=-1;y<=1;y++)
			{
				for(int x=-1;x<=1;x++)
				{
					if(Mathf.Abs(x)+Mathf.Abs(y)<2)
					{
						Point tp = new Point(waveYet[0].x+x,waveYet[0].y+y);
						//if we find a walkable area, and it is not either already called or finished, add it to the yet list (and pass index)
						if(activeFile.floorData[tp.x,tp.y]>0&&activeFile.floorData[tp.x,tp.y]<240&&!floodYet.Contains(tp)&&!floodDone.Contains(tp))floodYet.Add(tp);
					}
				}
			}
			//remove the wave marker and record the pass
			activeFile.specialData[waveYet[0].x,waveYet[0].y] -= 9999;
			floodData[waveYet[0].x,waveYet[0].y] = passes;
			floodDone.Add(waveYet[0]);
			floodYet.Remove(waveYet[0]);
			waveYet.Remove(waveYet[0]);
		}passes++;
		
		}
		
		// Logs the number of waves, which is one more than the furthest distance reached.
		Debug.Log (passes);
		
		//now find all spaces we can put a tent in
		// Check Radius 1 for events
		for(int j=0;j<160;j++)
		{
			for(int i=0;i<160;i++)
			{
				bool legalSpace = true;
				
				int narrowRange = 2;
				int wideRange = 3;
				
				int fxl = Mathf.Clamp(i-wideRange, 0, 159);
				int fxh = Mathf.Clamp(i+narrowRange, 0, 159);
				int fyl = Mathf.Clamp(j-wideRange, 0, 159);
				int fyh = Mathf.Clamp(j+narrowRange, 0, 159);
				for(int y=fyl;y<=fyh;y++)
				for(int x=fxl;x<=fxh;x++)
				{
					bool wide = (y<j-1||x<i-1);
					//stop if it falls off the floor or overlaps with an event, solid, or existing sleep tile and false was passed as reserveall flag
					if((activeFile.floorData[x,y]<=0&&!wide)||(Gmath.CheckRange(activeFile.solidData[x,y],1,299,true)&&!wide&&ignoreProps)||(activeFile.solidData[x,y]>=1&&!ignoreProps&&!wide)||(eventArray[x,y]&&!wide)||(activeFile.specialData[x,y]>=200)||(floodData[x,y]==0&&!wide))
					{
						legalSpace = false;
						break;
					}
				}
				//if we made it through the search, make a tent here
				if(legalSpace)
				{
					activeFile.specialData[i,j] = 200;
					numberOfSpots++;
				}
			}
		}

		int totalValue = 0;
		int totalNumber = 0;
		closestTent = 10000;
		furthestTent = 0;
		for(int j=0;j<160;j++)
		{
			for(int i=0;i<160;i++)
			{
				if(activeFile.specialData[i,j]==200)
				{
					//add the approximated distance value on at this point
					activeFile.specialData[i,j]+=(ushort)floodData[i,j];
					totalValue+=floodData[i,j];
					if(floodData[i,j]>0)totalNumber++;
					if(floodData[i,j]<closestTent)closestTent=floodData[i,j];
					if(floodData[i,j]>furthestTent)furthestTent=floodData[i,j];
				}
			}
		}
		try
		{
		averageDistanceToDoor = totalValue/totalNumber;
		}
		catch
		{
			averageDistanceToDoor = 9999;
		}
		updateSleepPos = true;
		UpdateMapLayout();
	}
	
	
	
	
	private SaveData CreateSaveData(string name, ushort[,] floor, ushort[,] solid, ushort[,] special)
	{
		// A new map takes the current theme choices, music and SFX 0, visuals 0 and white ambient
		// light (1,1,1), and always gets an attendee grid.
		SaveData data = new SaveData();
		data.properName = name;
		data.floorData = floor;
		data.solidData = solid;
		data.specialData = special;
		data.attendee = new string[160,160];
		
		data.floorTheme = selectedFloorStyle;
		data.wallTheme = selectedWallStyle;
		data.music = 0;
		data.SFX = 0;
		data.lightR = 1;
		data.lightG = 1;
		data.lightB = 1;
		data.visuals = 0;
		return data;
	}
	
	//static objects below
	private const int gridOverlay = 1632;
	private const int editCursor = 784;
	private const string HelperDoorLock = "IconLock";
	private const string HelperDoorLockRare = "IconLockRare";
	private const string HelperDoorLockPrecious = "IconLockPrecious";
	private const string HelperDoorLockMechanism = "IconLockMechanism";
	private const string HelperExit = "IconExit";
	private const string HelperAuxExit = "IconAuxilliaryExit";
	private const float oneFrame = (1f/60f);
	
	
	private Sprite sprite;
	private Icons icons;
	private GAudio gaudio;
	/// <summary>
	/// Tab labels; their order defines the toolbarInt values 0..6 used throughout.
	/// </summary>
	private string[] toolbarStrings= new string[]{"File","Theme and Info","Floor Plan","Events","Actors, Monsters", "Items and Gear", "Sleeping Arrangement"};
	
	/// <summary>
	/// Static, so its value outlives scene changes. Start reads MapExplore's field, while
	/// LoadMapData and SaveMap set this one.
	/// </summary>
	public static string LevelToLoad;
	/// <summary>
	/// Both paths are relative to Application.dataPath. Map files end in .bbm, and the catalogue
	/// file is cat.bbc.
	/// </summary>
	private string filePath = "/../MAPS";
	private string cataloguePath = "/../CATALOGUE";
	
	
	public GUISkin MenuSkin;
	public Camera cam;
	private bool VFXTog = false;
	private bool SFXTog = false;
	
	/// <summary>
	/// The editor opens on the Floor Plan tab.
	/// </summary>
	private int toolbarInt = 2;
	/// <summary>
	/// Pixel sizes of the top bar and the sidebar, used for drawing and for the mouse hit tests in
	/// Update.
	/// </summary>
	private int topBarHeight = 50;
	private int sideBarWidth = 280;
	/// <summary>
	/// 0 none, 1 near, 2 all; the editor starts on near.
	/// </summary>
	private int peekMode = 1;
	
	private bool MouseInRange;
	private bool PanActive;
	private bool onGrid;
	private bool floorStyleTB = false;
	private bool wallStyleTB = false;
	/// <summary>
	/// Each operation has a button flag that OnGUI rewrites and a sticky Prompt flag that keeps its
	/// popup open.
	/// </summary>
	private bool newMap = false;
	private bool loadMap = false;
	private bool saveMap = false;
	private bool newMapPrompt = false;
	private bool loadMapPrompt = false;
	private bool saveMapPrompt = false;
	private bool deleteMap = false;
	private bool deleteMapPrompt = false;
	private bool normalizeW = false;
	private bool normalizeWPrompt = false;
	private bool shuffleW = false;
	private bool unifyW = false;
	private bool unifyWPrompt = false;
	private bool normalizeF = false;
	private bool normalizeFPrompt = false;
	private bool shuffleF = false;
	private bool unifyF = false;
	private bool unifyFPrompt = false;
	private bool normalizeB = false;
	private bool normalizeBPrompt = false;
	private bool shuffleB = false;
	private bool unifyB = false;
	private bool unifyBPrompt = false;
	private bool anyPrompt = false;
	/// <summary>
	/// While true, the tile popup shows and cursorPos stops following the mouse.
	/// </summary>
	private bool contextMenu = false;
	private bool showMusicList = false;
	private string[] availableMaps;
	
	
	/// <summary>
	/// Index into eventsList of the event bound to the door being edited.
	/// </summary>
	private int DoorBinding = 0;
	
	private int fileSelectInt = 0;
	private int eventSelectInt = 0;
	private int oldToolbarInt = 0;
	private int selectedFloorStyle = 0;
	private int selectedWallStyle = 0;
	private int selectedFloor = 0;
	/// <summary>
	/// Picker index with 6 walls per theme; stored solid values use 8 slots per theme.
	/// </summary>
	private int selectedWall = 0;
	private int selectedProp = 0;
	private int floorplanToolbar = 0;
	private int tick = 0;
	/// <summary>
	/// 0 paint, 1 delete, 2 pick, 3 no edit; set from the modifier keys on the Floor Plan tab.
	/// </summary>
	private int floorplanMode = 0;
	private int selectedSong = 0;
	private int oldSelectedSong = 0;
	private int SquareFeet = 0;
	
	public Texture2D mainImage;
	public Texture2D iconImage;
	private Texture2D[] floors;
	private Texture2D[] floorSamples;
	private Texture2D[] walls;
	private Texture2D[] wallSamples;
	private Texture2D[] props;
	private Texture2D[] largeIcons;
	
	
	private Vector2 scrollPos = Vector2.zero;
	private Vector2 floorScrollPos = Vector2.zero;
	private Vector2 wallScrollPos = Vector2.zero;
	private Vector2 propScrollPos = Vector2.zero;
	private Vector2 floorStyleScroll = Vector2.zero;
	private Vector2 wallStyleScroll = Vector2.zero;
	private Vector2 mouseDelta = Vector2.zero;
	private Vector2 mouseVpos = Vector2.zero;
	private Vector2 cursorPos = Vector2.zero;
	private Vector2 oldCursorPos = Vector2.zero;
	private Vector2 exitLocation = Vector2.zero;
	private Vector2 initialLocation = Vector2.zero;
	/// <summary>
	/// (-1,-1) means no drag is in progress.
	/// </summary>
	private Vector2 clickDown = new Vector2(-1,-1);
	private Vector2 clickUp = new Vector2(-1,-1);
	
	private Vector2 mechanismScrollPos = Vector2.zero;
	private Vector2 NPCScrollPos = Vector2.zero;
	private Vector2 MusicScrollPos = Vector2.zero;
	
	
	/// <summary>
	/// Scroll values range over about -1..1 and are kept inside |h|+|v| ≤ 1 by OnGUI.
	/// </summary>
	private float vSbarValue = 0;
	private float timer = 0;
	private float storeHSBar;
	private float storeVSBar;
	/// <summary>
	/// Scrollbar thumb size. Start adds half of it to hSbarValue, moving it from -0.05 to 0.
	/// </summary>
	private float thumbsize = 0.1f;
	private float hSbarValue = -0.05f;
	

	/// <summary>
	/// Camera start position; the scroll offsets are added to it.
	/// </summary>
	private Vector3 cameraOrigin = new Vector3(-2935,180,-1);
	/// <summary>
	/// The background sits half a screen left of and below the camera origin, at z 500 behind the
	/// map.
	/// </summary>
	private Vector3 bgPos = new Vector3((float)(-2935-Screen.width/2), 180f-Screen.height/2, 500f);

	private Vector3 cameraOffset = Vector3.zero;
	/// <summary>
	/// Lifts walls, props, helpers and actors 20 pixels so they stand on their tile.
	/// </summary>
	private Vector3 wallOffset = new Vector3(0,20,0);
	
	private GameObject mapPosition, mapScale,cursorOutline;
	
	private tk2dSprite editCursorIcon;
	private tk2dSprite BG;
	private tk2dSprite[,] floorSprites;
	private tk2dSprite[,] solidSprites;
	private tk2dSprite[,] actorSprites;
	private tk2dSprite[,] helperSprites;
	
	private LineRenderer LR;
	
	public Texture2D palette;
	private Texture2D swatch;
	private Texture2D eventSwatch;
	
	/// <summary>
	/// The map being edited; every tool reads and writes its grids.
	/// </summary>
	SaveData activeFile = new SaveData();
	private string description = string.Empty;
	
	private string[] itemEffectsListing;
	private string[] itemSlotsListing;
	private string[] itemCatalogueListing;
	private string[] itemCatalogueSlots;
	private string[] listOfSongs;
	private string[] itemCataloguePrices;
	
	private int selectedEffect = 0;
	private int selectedItem = 0;
	private bool editingExternally = false;
	private Vector2 itemPane = Vector2.zero;
	
	/// <summary>
	/// Set while the application lacks focus; it shows the PAUSED label and ends external script
	/// editing.
	/// </summary>
	private bool paused = false;
	
	item workingItem = new item();
	List<item> itemCatalogue = new List<item>();
	
	private Texture2D mapLayout;
	
	//Sleeping Arrangements
	private bool sleepIgnoreProps = false;
	/// <summary>
	/// Results of the last sleeping pass. Capacity and average distance are loaded from and saved
	/// to the codex entry.
	/// </summary>
	private int numberOfSpots = 0;
	private int averageDistanceToDoor = 0;
	private int closestTent = 0;
	private int furthestTent = 0;
	
	/// <summary>
	/// Layout widths and positions for the event toggles, set in the inspector; they default to 0.
	/// </summary>
	public int enableWidth = 0;
	public int enablePos = 0;
	public int walkableWidth = 0;
	public int walkablePos = 0;
	public int telecapWidth = 0;
	public int onWidth = 0;
	public int onPos = 0;
	
	//party selection data
	private bool showPNGs;
	private string[] PNGList;
	private string[] PNGShortList;
	private int PNGSelect;
	private Vector2 PNGScroll = Vector2.zero;
	
	/// <summary>
	/// Default test party, replaced in Start if the previous scene passed one.
	/// </summary>
	private string[] partyMembers = new string[]{"Barrod","Ciz","Hup","Boulder"};
	private int partyLevel = 50;
	/// <summary>
	/// -1 means nothing is selected; the Actors tab keeps at most one of the two at 0 or above.
	/// </summary>
	private int selectedPC = -1;
	private int selectedNPC = -1;
	
	//lines for sleep
	private GameObject SleepPosHolder;
	/// <summary>
	/// Set after a sleeping pass; UpdateLineRenderer rebuilds the tent outlines and clears it.
	/// </summary>
	private bool updateSleepPos = false;
	public Material sleepLineMaterial;
	
	//Heroes and Actors database
	private List<actor> Hero = new List<actor>();
	private string[] availableNPCs;
	private string[] availableNPCShort;
	private string[] availablePCs;
}
