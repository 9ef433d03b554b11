using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class controls the creation of labels, flipthroughs and buttons, primarily.
/// </summary>
public class PixelGUI : MonoBehaviour
{
	/// <summary>
	/// Static reference for global access.
	/// </summary>
	public static PixelGUI instance{get; private set;}
	
	/// <summary>
	/// A list of ActiveControl objects to track what controls are currently active and what type they are.
	/// </summary>
	public static List<ActiveControl> ActiveControlList = new List<ActiveControl>();
	public static ActiveControl PriorityControl = null;
	
	/// <summary>
	/// Variables
	/// </summary>
	public GameObject textField;
	public GameObject frame;
	public GameObject GUIButton;
	public GameObject GUITitlebar;
	public GameObject GUIMessage;
	public GameObject GUIMiniMap;
	public GameObject InventoryPanel;
	public GameObject DDIcon;
	public GameObject DDCarry;
	public GameObject GUISquarePanel;
	public GameObject GUIChallengeButton;
	public GameObject GUIFollowButton;
	public GameObject QuickPanel;
	public GameObject QueueArrow;
	public GameObject MainMenuButton;
	public GameObject MainMenuAdjust;
	public Vector3 Padding;
	private Icons icons;
	private Sprite sprite;
	/// <summary>
	/// Elements are pushed toward the camera by this step, or by multiples of it, so children draw
	/// in a stable order over their parent.
	/// </summary>
	private static Vector3 ZOffset = new Vector3(0, 0, 0.0001f);		//since we just added icons and sprites to get functionality, there arises the problem that everything exists on the same z plane
																		// - we need to use this every time we want to manually define elements since desired placement is normally in the middle of the coordinate we give it
	
	#region I N I T I A L I Z A T I O N
	
	/// <summary>
	/// Basic initialzation and check for static instances of this class.
	/// </summary>
	void Awake ()
	{
		// The first instance to wake becomes the global one; later ones only log and stay active.
		if(instance == null)
		{
			instance = this;
		}
		else
		{
			Debug.Log("There are multiple instances of the PixelGUI engine in the scene.");
		}
	}
	
	/// <summary>
	/// Initially setting up variables for use.
	/// </summary>
	void Start ()
	{
		// The lookups are done in Start, after every Awake has run, so the other singletons are
		// already set.
		icons = Icons.instance;
		sprite = Sprite.instance;
	}
	
	/// <summary>
	/// Releasing static instance to prevent conflicts for the next level.
	/// </summary>
	void OnDestroy ()
	{
		// Only the registered instance clears the static reference.
		if (instance == this)
		{
			instance = null;
		}
	}
	
	#endregion
	
	#region P U B L I C			F U N C T I O N S
	
	#region F L I P		T H R O U G H		C O N T R O L S
	
	/// <summary>
	/// Main initializer class for flipthroughs, is a subclass of PixelGUI.MakeFrame().
	/// </summary>
	public FlipThrough MakeFlipthrough(string name, Vector3 Coords, int width, string[] elements, int index = 0, bool AddToControlList = true)
	{
		//Create an inherently sliced sprite for our allotted width with default height and standard padding.
		var frame = MakeFrame(name, Coords, width, 18, false);												//since this is fixed height, we arbitrarily set it at 18 for now

		var frameScript = frame.gameObject.AddComponent<FlipThrough>();					// create a FlipThrough script for updating (scroll wheel) and returning (font effects should be done here)
		
		//Create the left and right icons, this gives the functionality through their onRelease calls.
		var leftIcon = icons.MakeIcon(Coords - new Vector3(Padding.x + 8, 0, 0) - ZOffset, 0, 65);	// display the characters left of the message
		leftIcon.transform.parent = frame.transform;
		var rightIcon = icons.MakeIcon(Coords + new Vector3(width + Padding.x - 8, 0, 0) - ZOffset, 0, 64);	// display the characters to the right
		rightIcon.transform.parent = frame.transform;												//this looks better in text blocks of a certain size, if they are short this looks strange
		
		//flipthrough script variables
		frameScript.element = elements;
		frameScript.currentIndex = index;
		// The label starts on the element at the given index. An empty array throws here.
		frameScript.label = MakeLabel("Label",Coords + Padding/2 - ZOffset*2, frameScript.element[frameScript.currentIndex],1,width,true,TextAnchor.UpperCenter);
		frameScript.label.transform.parent = frame.transform;
			
		
		if(AddToControlList)
		{
			ActiveControl entry = new ActiveControl();
			// The recorded point is the middle of the control, 26 units below its origin. Buttons
			// and text entries use the same offset.
			entry.Coords = Coords + new Vector3(width/2, 26,0);
			entry.type = ControlType.FlipThrough;
			entry.name = name;
			ActiveControlList.Add(entry);
		}
		
		return frameScript;
	}
	
	/// <summary>
	/// The main function that controls the class that is attached to the flipthrough. Flipthrough (up or down), returns the current index.
	/// </summary>
	public int FlipthroughFlip(string name, Flip direction)
	{
		// The frame's GameObject carries the given name, so lookup by name finds it. If two
		// objects share a name, Find returns only one of them.
		var flipThrough = GameObject.Find(name).GetComponent<FlipThrough>();											//we know the object the script is attached to, so we only need to ask for the flipthrough class
		switch(direction)
		{
		case Flip.Down:																				//if we scroll down, we decrement the index, otherwise we increment
			// RollNumber keeps the index inside the element range, so stepping down from 0 wraps
			// to the last element and stepping up from the last wraps to 0.
			flipThrough.currentIndex = Gmath.RollNumber(flipThrough.currentIndex-1,0,flipThrough.element.Length);		// circular array up and down
			break;
		case Flip.Up:
			flipThrough.currentIndex = Gmath.RollNumber(flipThrough.currentIndex+1,0,flipThrough.element.Length);
			break;
		}
		
		flipThrough.label.text = flipThrough.element[flipThrough.currentIndex];	//change the label to our current element
		
		return flipThrough.currentIndex;											//essentially, is just a function to return the index of array
	}
	
	/// <summary>
	/// Removes a flipthrough option completely, must call this or the script is still grabbing the mouse wheel which is unwanted.
	/// </summary>
	public void RemoveFlipthrough(GameObject instance)
	{
		// This walks backward so RemoveAt does not shift entries that have not been checked yet.
		// Every entry with the same name is removed.
		for(int i=ActiveControlList.Count-1; i>=0;i--)
		{
			if(ActiveControlList[i].name == instance.name)
				ActiveControlList.RemoveAt(i);
		}

		// Destroying the frame also destroys its child icons and label, because they were parented
		// to it.
		Destroy(instance);
	}
	#endregion
	
	#region B U T T O N		C O N T R O L S
	
	/// <summary>
	/// Main button class, is a subclass of PixelGUI.MakeFrame().
	/// </summary>
	public tk2dSlicedSprite MakeButton(string name, Vector3 coord, int width, string text, bool solid = false, bool AddToControlList = true)
	{
		if(AddToControlList)
		{
			ActiveControl entry = new ActiveControl();
			entry.Coords = coord + new Vector3(width/2, 26,0);
			entry.type = ControlType.Button;
			entry.name = name;
			ActiveControlList.Add(entry);
		}
		
		// The entry is added before the frame is built, using the same centre offset as the other
		// controls.
		var frame = MakeFrame(name,coord,width,text,solid,TextAnchor.UpperCenter);			//call the master frame class
		
		return frame;
	}
		
	#endregion
	
	#region F R A M E		C O N T R O L S
	
	public tk2dSlicedSprite MakeFrame(string name, Vector3 coord, int width, string text, bool solid = false, TextAnchor anchor = TextAnchor.UpperLeft)
	{
		// The frame is moved back by half the padding so its content, placed forward by the same
		// half, ends up at the given coordinates.
		var frame = (GameObject)Instantiate(this.frame,coord-Padding/2,Quaternion.identity);		//instantiate our prototyped frame at the given coords, making sure to offset for padding size (which should not get pumped too much, or we break our starting offsets)
		frame.name = name;
		
		var spriteFrame = frame.GetComponent<tk2dSlicedSprite>();
		if(solid)
		{
			spriteFrame.SetSprite(226);	//just sets to a solid frame per squares array
		}
		
		// The label is placed half the padding inside the frame and one ZOffset step in front of
		// it.
		var message = MakeLabel("Label", coord + Padding/2 - ZOffset, text,1,width,true, anchor);	// place the wrapped text inside the frame
		message.transform.parent = frame.transform;										// creates the child relationship
		
		// Height of the wrapped text after it is parented, truncated to whole units so the frame
		// height is computed on the integer grid.
		int dif = (int)(message.renderer.bounds.max.y-message.renderer.bounds.min.y);	//avoid a float to int conversion error, could prioritize frame vector size if needed
		
		// Dimensions are half of the pixel sizes plus padding, so a width of 200 with Padding.x of
		// 4 gives 104. Width comes from the argument, height from the rendered text.
		spriteFrame.dimensions = new Vector2(width/2 + Padding.x, (dif/2 + Padding.y));					//our dimensions for creating our button origin and keeping things on the grid, the first is created by the passed integer, the second is not

		return spriteFrame;
	}
		
	public tk2dSlicedSprite MakeFrame(string name, Vector3 coord, int width, int height, bool solid = false)
	{
		var frame = (GameObject)Instantiate(this.frame,coord-Padding/2,Quaternion.identity);		//instantiate our prototyped frame at the given coords, making sure to offset for padding size (which should not get pumped too much, or we break our starting offsets)
		frame.name = name;
		
		var spriteFrame = frame.GetComponent<tk2dSlicedSprite>();
		if(solid)
		{
			spriteFrame.SetSprite(226);	//just sets to a solid frame per squares array
		}
		
		spriteFrame.dimensions = new Vector2(width/2 + Padding.x, height/2 + Padding.y);					//our dimensions for creating our button origin and keeping things on the grid

		return frame.GetComponent<tk2dSlicedSprite>();
	}
	
	public tk2dSlicedSprite MakeQueueArrow(Vector3 coord, int width, int height)
	{
		var frame = (GameObject)Instantiate(QueueArrow,coord,Quaternion.identity);		//instantiate our prototyped arrow at the given coords
		frame.name = "QueueArrow";
		
		var spriteFrame = frame.GetComponent<tk2dSlicedSprite>();
		
		spriteFrame.dimensions = new Vector2(width,height);

		return spriteFrame;
	}
		
	#endregion
	
	#region M I S C E L L A N E O U S
	
	/// <summary>
	/// Main label creation function, flipthrough targets it due to label size creation with data table. Padding is applied, we just didn't account for padding until here.
	/// </summary>
	public TextMesh MakeLabel(string name, Vector3 coord, string txt, int size = 1, int width = 1280, bool frame = false, TextAnchor orientation = TextAnchor.UpperLeft)
	{
		var text = (GameObject)Instantiate(textField,coord,Quaternion.identity);
		text.name = name;
		text.transform.localScale = text.transform.localScale * size;				// make text scalable for differing uses
		
		var label = text.GetComponent<TextMesh>();
		
		if(frame)																	// if it is a block of text, we need to create multiple passes of the string to check for width breaks
		{
			var strings = txt.Split(' ');
			string temp = string.Empty;
			txt = string.Empty;
			
			// Greedy wrap: each word is added on a trial basis and measured by its rendered
			// bounds. If it is too wide, the word starts a new line instead. A single word wider
			// than the limit still gets a line of its own.
			for(int i=0; i<strings.Length; i++)										// iterate through each word in the string and wrap it if length has surpassed the standard block width
			{
				// Every line, including the first, starts with a space because the join always
				// prepends one.
				temp = txt + " " + strings[i];
				label.text = temp;
				
				int textWidth = (int)(label.renderer.bounds.max.x-label.renderer.bounds.min.x);
				
				// The bounds measure the whole text, including earlier lines, so this compares the
				// widest line so far with the limit, not only the last line.
				if(textWidth <= width)
				{
					txt = temp;
				}
				else
				{
					// The line break is not measured again, so later words keep being compared
					// against the full multi-line text.
					txt = txt + "\n" + strings[i];
				}
			}
			
			switch(orientation)															// if we have a frame, we need to check for the orientation to make sure it is not always left aligned
			{
			default: label.alignment = TextAlignment.Left; break;
			case TextAnchor.UpperCenter:
				// Centred text is anchored at its middle, so the label moves half the width right
				// to sit centred in the frame.
				label.transform.position = label.transform.position + new Vector3(width/2, 0 , 0);		// we need to move our label to the center of the frame
				label.alignment = TextAlignment.Center;
				break;
			case TextAnchor.UpperRight:
				// Right-aligned text is anchored at its right edge, so the label moves the full
				// width right.
				label.transform.position = label.transform.position + new Vector3(width, 0 , 0);		// move the label to the right of the frame
				label.alignment = TextAlignment.Right;
				break;
			}
		}
		
		label.text = txt;
		// The anchor is set even when frame is false; only framed labels get a shift and an
		// alignment.
		label.anchor = orientation;
		
		return label;
	}
	
	/// <summary>
	/// Creates a frame/ status box combo that allows for dynamic text input for UI control.
	/// </summary>
	public TextMesh MakeTextEntry(string name, Vector3 coord, int width, string txt, bool solid = false, TextAnchor anchor = TextAnchor.UpperLeft, bool AddToControlList = true)
	{
		var frame = MakeFrame(name, coord, width, txt, solid, anchor);																						// object that will have text on it for status update
		TextMesh status = frame.GetComponentInChildren<TextMesh>();
		if(AddToControlList)
		{
			ActiveControl entry = new ActiveControl();
			entry.Coords = coord + new Vector3(width/2, 26,0);
			entry.type = ControlType.TextEntry;
			entry.name = name;
			ActiveControlList.Add(entry);
		}
		
		return status;
	}
	
	/// <summary>
	/// Creates a list selector GUI element
	/// </summary>
	public ListSelector MakeListSelector(string name, Vector3 coord, int width, int height, string[] elements)
	{
		var frame = MakeFrame(name, coord, width, height, false);
		var listSelector = frame.gameObject.AddComponent<ListSelector>();
		
		int length = elements.Length;
		// Each row is 18 units tall, so a height of 100 shows 5 rows; the rest are reached through
		// offset.
		int maxDisplayable = height/(18);
		// The number of rows shown is the smaller of the element count and what fits in the
		// height.
		if(maxDisplayable < length){length = maxDisplayable;}
		
		listSelector.currentIndex = 0;
		listSelector.offset = 0;
		listSelector.element = elements;
		listSelector.maximum = length;
		listSelector.labels = new TextMesh[length];
		listSelector.coord = coord - ZOffset*2;
		
		for(int i = 0; i < length; i++)
		{
			// Rows start 10 units down and 20 units in, leaving room to the left for the cursor.
			listSelector.labels[i] = MakeLabel(name + i.ToString(), coord + new Vector3(20, 10 + i*18, 0) - ZOffset, elements[i], 1, width, false, TextAnchor.UpperLeft);
			listSelector.labels[i].transform.parent = frame.transform;
		}
		
		listSelector.cursor = sprite.MakeAnimatedSprite("LoadCursor", coord + new Vector3(-10, 10, 0) - ZOffset*2, "ArrowCursorS");
		listSelector.cursor.transform.parent = frame.transform;

		return listSelector;
	}
	#endregion
	
	#region P A L E T T E
	
	/// <summary>
	/// Displays a GridMenu object, which is a wrapped visual array selector with a helper class that assists in moving left to right.
	/// </summary>
	public GridMenu MakePaletteSelector(string name, Vector3 coord, Vector2 elementSpacing, int elementsAcross, int totalElements, int startIndex)
	{
		//Create jump-up pointer to object
		Vector3 temp = coord + new Vector3(elementSpacing.x*(startIndex % elementsAcross), elementSpacing.y*(startIndex / elementsAcross), 0);
		
		//Create the sprite and assign the class
		var sp = sprite.MakeAnimatedSprite(name, temp, "SquareCursor");
		var gridMenu = sp.gameObject.AddComponent<GridMenu>();
		
		//Set up the gridMenu
		gridMenu.currentIndex = startIndex;
		gridMenu.length = totalElements;
		gridMenu.elementsAcross = elementsAcross;
		gridMenu.origin = coord;
		gridMenu.elementSpacing = elementSpacing;
		
		//Ensure this is the priority control
		PriorityControl = new ActiveControl{type=ControlType.GridMenu,name="Palette",Coords = coord};
		
		return gridMenu;
	}
	#endregion
	
	#region S T A T B L O C K
	public StatBlock MakeStatBlock(string name, Vector3 coord)
	{
		var icon = icons.MakeIcon(coord, 0, 227);
		var statBlock = icon.gameObject.AddComponent<StatBlock>();
		
		statBlock.cName = MakeLabel(name, coord + new Vector3(52f, -40, 0), "New Hero \nConvicted of Murder", 1, 300, false, TextAnchor.UpperLeft);
		statBlock.alignment = icons.MakeIcon(coord + new Vector3(0, -40, 0), 0, 120);
		statBlock.profession = icons.MakeIcon(coord + new Vector3(16, -30, -1), 0, 35);
		
		statBlock.weapon = icons.MakeIcon(coord + new Vector3(56, -6, -1), 0, 8);
		statBlock.armour = icons.MakeIcon(coord + new Vector3(90, -6, -1), 0, 8);
		statBlock.accessory = icons.MakeIcon(coord + new Vector3(124, -6, -1), 0, 8);

		for(int i = 0; i < 9; i ++)
		{
			// The nine stats form a 3 by 3 grid, with columns 32 units apart and rows 22 apart.
			statBlock.stat[i] = MakeLabel(name + "_st" + i, coord + new Vector3(72f, 50, -2) + new Vector3(32*(i%3),22*(i/3),0), "1", 1, 40, false, TextAnchor.LowerCenter);
		}
		return statBlock;
	}
	#endregion
	
	#region G A M E P L A Y
	
	/// <summary>
	/// Spawns in a new sprite acts as a panel that covers the inventory window, in case more items are unlocked.
	/// </summary>
	public tk2dSprite MakeInventoryPanel(Camera cam, Vector3 coord, int index)
	{
		// The camera position minus half the screen is the screen's bottom-left corner in world
		// space, so coord is read in screen pixels from there.
		var temp = (GameObject)Instantiate(InventoryPanel,cam.transform.position - new Vector3(Screen.width/2,Screen.height/2,0) + coord,Quaternion.identity);
		temp.name = "InventoryPanel";
		
		var tempSprite = temp.GetComponent<tk2dSprite>();
		// The sprite id counts down as index rises: index 6 gives 253, index 0 gives 259.
		tempSprite.SetSprite((253 + (6-index)));
		return tempSprite;
	}
	
	/// <summary>
	/// Places a single icon in a drag and drop window, as well as makes it functional.
	/// </summary>
	public tk2dSprite MakeDDIcon(Vector3 coord, string name, int index, itemSlot slot = itemSlot.Potion)
	{
		var DD = (GameObject)Instantiate(DDIcon,coord,Quaternion.identity);
		ItemSlotScript itss = DD.GetComponent<ItemSlotScript>();
		itss.slot = slot;
		var tempSprite = DD.GetComponent<tk2dSprite>();
		tempSprite.SetSprite(index);
		return tempSprite;
	}
	
	/// <summary>
	/// Adds a visual and adjustable carry limit strip into the dragdrop window.
	/// </summary>
	public tk2dSprite MakeDDCarry(Vector3 coord, string name)
	{
		var DDCarry = (GameObject)Instantiate(this.DDCarry,coord,Quaternion.identity);
		var tempSprite = DDCarry.GetComponent<tk2dSprite>();
		tempSprite.SetSprite(224);
		return tempSprite;
	}
	#endregion
	
	#region G U I
	
	/// <summary>
	/// Make a GUI element button.
	/// </summary>
	public GameObject MakeGUIButton(Camera cam, Vector2 coord, string label)
	{		
		int width = 64;
		int height = 32;
		
		// The position is clamped so a 64 by 32 margin stays on screen on every side. z of 0.6
		// places it in front of the camera.
		var button = (GameObject)Instantiate(GUIButton, cam.transform.position - new Vector3(Screen.width/2,Screen.height/2,0) + new Vector3(Mathf.Clamp(coord.x, width, Screen.width-width),Mathf.Clamp(coord.y,height,Screen.height-height),0.6f), Quaternion.identity);
		button.name = "GUIButton";
		
		var text = button.GetComponentInChildren<TextMesh>();
		text.text = label;
		
		// Parenting to the camera keeps the element fixed on screen as the camera moves.
		button.transform.parent = cam.transform;

		return button;
	}
	
	/// <summary>
	/// Creates the challenge pvp button.
	/// </summary>
	public GameObject MakeGUIChallengeButton(Camera cam, Vector2 coord)
	{		
		int width = 64;
		int height = 32;
		
		var button = (GameObject)Instantiate(GUIChallengeButton, cam.transform.position - new Vector3(Screen.width/2,Screen.height/2,0) + new Vector3(Mathf.Clamp(coord.x, width, Screen.width-width),Mathf.Clamp(coord.y,height,Screen.height-height),0.6f), Quaternion.identity);
		button.name = "GUIChallengeButton";

		button.transform.parent = cam.transform;

		return button;
	}
	
	public GameObject MakeGUIFollowButton(Camera cam, Vector2 coord)
	{		
		// The -10 in the subtracted vector adds 10 to z, so with the 0.9 this button sits further
		// from the camera than the other GUI buttons.
		var button = (GameObject)Instantiate(GUIFollowButton, cam.transform.position - new Vector3(Screen.width/2,Screen.height/2,-10) + new Vector3(coord.x, coord.y,0.9f), Quaternion.identity);
		button.name = "GUIFollowButton";
		// The TextMesh is removed from this copy because the follow button shows no text.
		Destroy(button.GetComponent<TextMesh>());
		
		button.transform.parent = cam.transform;

		return button;
	}
	
	/// <summary>
	/// Make a GUI element title bar.
	/// </summary>
	public GameObject MakeGUITitlebar(Camera cam, Vector2 coord, string label)
	{
		int width = 64;
		int height = 32;
		
		var title = (GameObject)Instantiate(GUITitlebar, cam.transform.position - new Vector3(Screen.width/2,Screen.height/2,0) + new Vector3(Mathf.Clamp(coord.x,width,Screen.width-width),Mathf.Clamp(coord.y,height,Screen.height-height),0.6f), Quaternion.identity);
		title.name = "GUITitleBar";
		
		var text = title.GetComponentInChildren<TextMesh>();
		text.text = label;
		
		title.transform.parent = cam.transform;
		
		return title;
	}
	
	/// <summary>
	/// Make a GUI element message panel, the message is wrapped and shifted vertically by its line count.
	/// </summary>
	public GameObject MakeGUIMessagePanel(Camera cam, Vector2 coord, string title, string label)
	{
		int width = 64;
		int height = 32;
		
		var message = (GameObject)Instantiate(GUIMessage, cam.transform.position - new Vector3(Screen.width/2,Screen.height/2,0) + new Vector3(Mathf.Clamp(coord.x,width,Screen.width-width),Mathf.Clamp(coord.y,height,Screen.height-height),0.6f), Quaternion.identity);
		message.name = "GUIMessagePanel";
		
		// This depends on the child order of the message prefab: the first TextMesh is the body
		// and the second is the title.
		var text = message.GetComponentsInChildren<TextMesh>();
		text[0].text = label;
		text[1].text = title;
		
		var strings = label.Split(' ');
		string temp = string.Empty;
		label = string.Empty;
		
		int textWidth;
		// The wrap width for messages is fixed at 475 units instead of being passed in.
		int boundsWidth = 475;

		for(int i=0; i<strings.Length; i++)
		{
			temp = label + " " + strings[i];
			text[0].text = temp;
			
			textWidth = (int)(text[0].renderer.bounds.max.x-text[0].renderer.bounds.min.x);
			
			if(textWidth <= boundsWidth)
			{
				label = temp;
			}
			else
			{
				label = label + "\n" + strings[i];
			}
		}
		
		text[0].text = label;
		string[] tempString = label.Split('\n');
		int spacing = 10;
		// Five lines is the resting layout: each line short of five raises the message by 10
		// units, so a two-line message moves up 30 and a seven-line one moves down 20.
		int movement = (5-tempString.Length) * spacing;
		text[0].transform.position = text[0].transform.position + new Vector3(0, movement, 0);
		
		message.transform.parent = cam.transform;
		
		return message;
	}
	
	/// <summary>
	/// Make a GUI square panel, lets a player know what square they are going to mouse click on.
	/// </summary>
	public GameObject MakeGUISquarePanel(Camera cam, Vector2 coord, string title)
	{
		int width = 64;
		int height = 32;
		
		var square = (GameObject)Instantiate(GUISquarePanel, cam.transform.position - new Vector3(Screen.width/2,Screen.height/2,0) + new Vector3(Mathf.Clamp(coord.x,width,Screen.width-width),Mathf.Clamp(coord.y,height,Screen.height-height),0.7f), Quaternion.identity);
		square.name = "GUISquarePanel";
		
		var spriteSquare = square.GetComponent<tk2dSprite>();
		// The Y flip is toggled, so it inverts whatever flip the prefab already has.
		spriteSquare.FlipY = !spriteSquare.FlipY;
		
		var text = square.GetComponentInChildren<TextMesh>();
		text.text = title;
		
		square.transform.parent = cam.transform;
		return square;		
	}
	
	/// <summary>
	/// Make a MainMenu adjuster that allows flipthrough states like keep resolution, etc.
	/// </summary>
	public GameObject MakeMMAdjust(Camera cam, Vector2 coord, string label)
	{
		// Main menu pieces use coord as a world position, not a screen offset from the camera, and
		// hide their own renderer so only the child text shows.
		var MM = (GameObject)Instantiate(MainMenuAdjust, new Vector3(coord.x, coord.y, 1f), Quaternion.identity);
		MM.name = "MMAdjust";
		MM.renderer.enabled = false;
		
		TextMesh tm = MM.GetComponentInChildren<TextMesh>();
		tm.text = label;
		
		MM.transform.parent = cam.transform;
		return MM;
	}

	/// <summary>
	/// Tiny button that is connected to the MainMenu adjuster, can form a flipthrough.
	/// </summary>
	public GameObject MakeMMButton(Camera cam, Vector2 coord, string label)
	{
		var MM = (GameObject)Instantiate(MainMenuButton, new Vector3(coord.x, coord.y, 1f), Quaternion.identity);
		MM.name = "MMButton";
		MM.renderer.enabled = false;
		
		TextMesh tm = MM.GetComponentInChildren<TextMesh>();
		tm.text = label;
		
		MM.transform.parent = cam.transform;
		return MM;
	}
	
	/// <summary>
	/// Functions the exact same way as MakeLabel, but adds an alignment parameter for the scrollbox
	/// </summary>		
	public TextMesh MakeScrollLabel(string gameObjectName, Vector3 coord, string txt, int size = 1, int width = 1280, bool frame = false, TextAnchor orientation = TextAnchor.UpperLeft, TextAlignment alignment = TextAlignment.Center)
	{
		var text = (GameObject)Instantiate(textField,coord,Quaternion.identity);
		text.name = gameObjectName;
		text.transform.localScale = text.transform.localScale * size;
		
		var label = text.GetComponent<TextMesh>();
		
		if(frame)
		{
			var strings = txt.Split(' ');
			string temp = string.Empty;
			txt = string.Empty;
			
			for(int i=0; i<strings.Length; i++)
			{
				temp = txt + " " + strings[i];
				label.text = temp;
				
				int textWidth = (int)(label.renderer.bounds.max.x-label.renderer.bounds.min.x);
				
				if(textWidth <= width)
				{
					txt = temp;
				}
				else
				{
					txt = txt + "\n" + strings[i];
				}
			}
			
			switch(orientation)
			{
			default: label.alignment = TextAlignment.Left; break;
			case TextAnchor.UpperCenter:
				label.transform.position = label.transform.position + new Vector3(width/2, 0 , 0);
				label.alignment = TextAlignment.Center;
				break;
			case TextAnchor.UpperRight:
				label.transform.position = label.transform.position + new Vector3(width, 0 , 0);
				label.alignment = TextAlignment.Right;
				break;
			}
		}
		
		label.text = txt;
		label.anchor = orientation;
		
		return label;
	}
		
	public GameObject MakeMiniMap(Camera cam, Vector2 coord)
	{
		// z of 2 puts the minimap behind the other camera-attached panels.
		var title = (GameObject)Instantiate(GUIMiniMap, cam.transform.position - new Vector3(Screen.width/2,Screen.height/2,0) + new Vector3(coord.x, coord.y,2), Quaternion.identity);
		title.name = "GUIMiniMap";
		
		title.transform.parent = cam.transform;
		
		return title;
	}
	
	public QuickPanel MakeGUIQuickPanel(Vector3 coord, string title, string lClick, string rClick, float health, float risk)
	{
		// QuickPanel is used here as a holder built with new; its fields point to the children of
		// the instantiated panel.
		QuickPanel temp = new QuickPanel();
			
		temp.panel = (GameObject)Instantiate(this.QuickPanel,coord, Quaternion.identity);
		temp.panel.transform.parent = Camera.main.transform;
		temp.panel.GetComponent<LOC>().animated = true;
		temp.panel.name = "QuickPanel";
		
		var sprite = temp.panel.GetComponentsInChildren<TextMesh>();
		// The indexes below depend on the child order of the QuickPanel prefab. Index 0 of the
		// sprites is not used here.
		var tk2d = temp.panel.GetComponentsInChildren<tk2dSprite>();
		
		sprite[0].text = title;
		temp.title = sprite[0];
		
		sprite[1].text = rClick;
		temp.rClick = sprite[1];
		
		sprite[2].text = lClick;
		temp.lClick = sprite[2];
		
		// Health maps to one of eight sprites in steps of 0.125: 0.5 gives 4 and 1.0 gives 8,
		// which the clamp turns into 7, so full health shares the last sprite with 0.875.
		int heartSprite = (int)(health / 0.125f);
		heartSprite = Mathf.Clamp(heartSprite,0,7);
		tk2d[2].SetSprite((787 + heartSprite));
		temp.hearts = tk2d[2];
		
		// The front gauge scales linearly with risk, so a risk of 0.5 gives an x scale of 6.
		tk2d[1].scale = new Vector3(12.0f * risk,0.5f,1f);
		temp.frontGauge = tk2d[1];
		
		// The back gauge is always 0.5 wider than the front one, so it shows as a border around
		// it.
		tk2d[3].scale = new Vector3(12.0f * risk + 0.5f,0.5f,1f);
		temp.backGauge = tk2d[3];
		
		// These sprites start fully transparent, so they exist but cannot be seen until their
		// colour is set.
		tk2d[4].color = Color.clear;
		temp.endTurn = tk2d[4];
		
		tk2d[5].color = Color.clear;
		temp.lWing = tk2d[5];
		
		tk2d[6].color = Color.clear;
		temp.rWing = tk2d[6];
		
		return temp;
	}
	#endregion
	
	#endregion
	
	/// <summary>
	/// Because we are limited to certain keywords in the engine for controls, we have switched it over to pseudos
	/// </summary>
	public enum Flip
	{
		Down,
		Up,
	}
	
	/// <summary>
	/// Types of controls that the engine now supports.
	/// </summary>
	public enum ControlType
	{
		FlipThrough,
		Button,
		GridMenu,
		TextEntry,
		ListSelect,
	}
}

/// <summary>
/// Used to return a control's type enum as well as knowing what the object resides at.
/// </summary>
public class ActiveControl
{
	public Vector3 Coords;
	public string name;
	public PixelGUI.ControlType type;
}

/// <summary>
/// A helper class for flipthrough functions, holds the index, the array of strings to cycle through, and the formatted text mesh label.
/// </summary>
public class FlipThrough : MonoBehaviour
{
	public int currentIndex;
	public string[] element;
	public TextMesh label;
}

/// <summary>
/// A helper class for the list selector function, it runs with a driver script in the Inventory script to do it's updating.
/// </summary>
public class ListSelector : MonoBehaviour
{
	public int currentIndex;			//where the cursor is at in regards to the selectable options
	public int offset;					//if the amount of options is greater than the maximum permitted, use it to offset the pointer
	public int maximum;					//maximum displayable options on the box
	public string[] element;			//these are the displayable options
	public TextMesh[] labels;			//our gui test label
	public Vector3 coord;				//offset selector to
	public tk2dSprite cursor;			//visual cursor
}

/// <summary>
/// Helps with the pallete selector
/// </summary>
public class GridMenu : MonoBehaviour
{
	public int currentIndex;
	public int length;
	public int elementsAcross;
	public Vector3 origin;
	public Vector2 elementSpacing;
}

public class StatBlock : MonoBehaviour
{
	/// <summary>
	/// The component fields get their real values from MakeStatBlock; HP is never set there.
	/// </summary>
	public TextMesh cName = new TextMesh();
	public TextMesh HP = new TextMesh();
	public TextMesh[] stat = new TextMesh[9];
	public tk2dSprite alignment =  new tk2dSprite();
	public tk2dSprite profession = new tk2dSprite();
	public tk2dSprite weapon = new tk2dSprite();
	public tk2dSprite armour = new tk2dSprite();
	public tk2dSprite accessory = new tk2dSprite();
}

public class Button
{
	public Vector2 Coords;
	public TextMesh label;
}
