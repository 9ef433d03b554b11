/*
 * Runs a character-creation scene as one long coroutine, SetupScene, which steps through several
 * panels in turn: appearance, name, allegation, plea, guilt, aptitude points and personality. It
 * then saves the character as a PNG and returns to the title scene. Each panel is built off-screen
 * to the right, slid in, and then `ready` is set. The coroutine waits until a click handler sets
 * `nextStep`, and then slides the panel out again. The handlers talk to the coroutine only through
 * shared fields, and they ignore clicks while `ready` is false. The saved PNG carries a 180-byte
 * record in its two edge pixel columns. EncodeToBytes and EncodeToTexture write this record, and
 * DecodePng and DisseminateData read it back when an outfit is loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

public class CharacterCreationLight : MonoBehaviour 
{
		private int musicIndex = 5;
		/// <summary>
		/// Half the screen size, taken once when the component is created. Example: a 1280x720
		/// screen gives (640, 360, 0). It turns mouse positions into camera-relative coordinates
		/// and gives the x position where every panel comes to rest.
		/// </summary>
		private Vector3 screenhalf = new Vector3(Screen.width/2, Screen.height/2, 0);
		/// <summary>
		/// Display names indexed by outfit piece id. There are 64 entries, one per mannequin and
		/// catalogue slot, and UpdateCharacterCreation looks up outfitNames[outfitPieces[i]] for
		/// each row of the layer list.
		/// </summary>
		private string[] outfitNames = new string[]{"Short Hair", "Long Hair", "Beard / Tail", "Body / Bun", // Hair
										   "Circlet", "Bandana", "Hood", "Cape", "Cowl", "Collar", "Scarf", "Strap Left", "Strap Right", "Chest Buckle", // Head / Neck / Arms
										   "Slim Tank", "Tank", "Half Cuirass", "Vest", "Jacket", "Gi", "Trench", "Breastplate", "Gutplate", "Tabard Top", "Tabard Bottom", "Cup", // Torso
										   "Brief", "Loincloth", "Mawashi", "Short Shorts", "Tights", "Chaps", "Kilt", "Sarong", "Dress", "Hakama", "Robe Backing", "Robe Front", "Sash", "Belt", "Waist Buckle", // Waist
										   "Knees", "Legwarmer", "Ankles", "Anklesocks", "Sandals", "Shoulder Left", "Shoulder Right", "Bicep Left", "Bicep Right", "Elbow Left", "Elbow Right", "Forearm Left", "Forearm Right", // Lower Body
										   "Wrist Left", "Wrist Right", "Knuckleglove Left", "Knuckleglove Right", "Glove Left", "Glove Right", "Halfsleeve Left", "Halfsleeve Right", "Sleeve Left", "Sleeve Right"}; // Limbs
		/// <summary>
		/// One label per body type, 0-23. SetupScene fills slots 0-5 from the "Man" buttons, 6-11
		/// from the "Wom" buttons and 12-23 from the "Orc" buttons, and the label matching CCBody
		/// is drawn white.
		/// </summary>
		private TextMesh[] bodyButtonList = new TextMesh[24];
		/// <summary>
		/// Skin-tone pips. The one whose index equals CCSkin is drawn at full scale and the others
		/// at 0.8.
		/// </summary>
		private tk2dSprite[] skinButtonList = new tk2dSprite[4];
		private tk2dSprite[] hueButtonList = new tk2dSprite[4];
		/// <summary>
		/// Idle-animation labels. Button i stores CCAnim = i + 1, so CCAnim runs from 1 to 9 while
		/// this array runs from 0 to 8.
		/// </summary>
		private TextMesh[] animButtonList = new TextMesh[9];
		private int CCAnim = 1;
		/// <summary>
		/// The next five arrays hold the 40 rows of the outfit layer list, with row r showing list
		/// entry r - (20 - Count/2). That keeps the filled rows centred on row 20.
		/// </summary>
		private tk2dSprite[] listSwatches = new tk2dSprite[40];
		private TextMesh[] listLabels = new TextMesh[40];
		private tk2dSprite[] listUp = new tk2dSprite[40];
		private tk2dSprite[] listDown = new tk2dSprite[40];
		private tk2dSprite[] listDelete = new tk2dSprite[40];
		/// <summary>
		/// The 80 clickable palette swatches, paired by index with colorDefinitions, which
		/// SetupPalettes fills.
		/// </summary>
		private tk2dSprite[] paletteSwatches = new tk2dSprite[80];
		private Color[] colorDefinitions = new Color[80];
		private Color currentColor = Color.white;
		/// <summary>
		/// Mannequin slot i adds piece 63 - i, while catalogue slot i shows piece i drawn over
		/// mannequins[63 - i]. Both arrays are hidden for pieces already worn.
		/// </summary>
		private tk2dSprite[] mannequins = new tk2dSprite[64];
		private tk2dSprite[] catalogue = new tk2dSprite[64];
		/// <summary>
		/// A pulsing grey that UpdatePhaser recomputes each frame and subtracts from the mannequin
		/// tint.
		/// </summary>
		private Color phaseColor = new Color(0.1f, 0.1f, 0.1f, 1f);
		/// <summary>
		/// outfitPieces and outfitColors are parallel lists, so entry i of one always pairs with
		/// entry i of the other. Every insert, removal and swap touches both. Index 0 is the top
		/// layer: it is painted last in EncodeToTexture, and new pieces are inserted there.
		/// </summary>
		private List<int> outfitPieces = new List<int>();
		private List<Color> outfitColors = new List<Color>();
		/// <summary>
		/// The overlay sprites that currently draw the outfit on actorBase. UpdateCharacterCreation
		/// destroys and rebuilds them on every redraw.
		/// </summary>
		private List<tk2dSprite> outfitStack = new List<tk2dSprite>();
		private string CCName = "Defendant";
		/// <summary>
		/// The six base stats start at 1. EncodeToBytes stores each as value - 1, so an unraised
		/// stat saves as 0.
		/// </summary>
		private int CCForce = 1;
		private int CCGuile = 1;
		private int CCMagic = 1;
		private int CCAttack = 1;
		private int CCDefense = 1;
		private int CCUtility = 1;
		private Vector3 halfpixel = new Vector3(0.5f, 0.5f, 0f);
		/// <summary>
		/// Points still to spend on the aptitude panel. ClickStat spends one per click, and the
		/// panel's proceed button only works at 0.
		/// </summary>
		private int CCPoints = 10;
		private float CCLevel = 1;
		/// <summary>
		/// Move and carry are not set directly. UpdateLevelUpPanel recomputes them from the stats
		/// each time it runs, and EncodeToBytes saves them into bytes 18 and 19.
		/// </summary>
		private int CCMove = 6;
		private int CCCarry = 2;
		private string CCRescuer = string.Empty;
		/// <summary>
		/// Three phase accumulators that AnimateSprites advances at different rates.
		/// ButtonHandler_ReturnSelfMannequin zeroes them.
		/// </summary>
		private float[] timer = new float[3];
		/// <summary>
		/// Holding Escape drains this from 3 at 1.5 per second, so the title screen loads after
		/// about 2 seconds.
		/// </summary>
		private float escapeTimer = 3f;
		private TextMesh escapeAlert = new TextMesh();
		
	 	public static Sprite sprite;
		public static PixelGUI PGUI;
		public static GAudio gaudio;
		public Camera cam;
		public Texture2D clothingSwatch;
		public Texture2D swatchGrid;
		public Texture2D pip;
		public Texture2D backdropOverlay;
		public Texture2D base01;
		public Texture2D outfitOverlay;
		public List<Texture2D> backdrop;
		private Texture2D[] skintones;
		private Texture2D[] orctones;
		private Texture2D[] skinhues;
		private Texture2D[] outfitPips;
		private tk2dSprite cursor;
		public Material bgMat;
		public Material olMat;
		public Material boMat;
		/// <summary>
		/// True while a ScrollText coroutine is revealing text. SetupScene spins on it before
		/// showing the next panel.
		/// </summary>
		private bool textScrolling = false;
		/// <summary>
		/// Set by Update on Return or a left click. ScrollText then jumps to the full text, and it
		/// clears the flag both when it starts and when it ends.
		/// </summary>
		private bool breakout = false;
		private tk2dSprite actorBase;
		private tk2dSprite spotLight;
		/// <summary>
		/// Gate checked by every click handler. SetupScene clears it during slides, and StatCascade
		/// clears it during its flash, so clicks made then are ignored.
		/// </summary>
		private bool ready = false;
		/// <summary>
		/// Index of the body sprite within a skin row, 0-23. Values from 12 up take the orc skin
		/// pips, the orc branches in crime text and rescuer choice, and the orc encoding in bytes
		/// 11, 12 and 17.
		/// </summary>
		private int CCBody = 0;
		private int CCSkin = 0;
		private int CCHue = 0;
		private tk2dSprite paletteCursor;
		/// <summary>
		/// When this changes, the appearance loop in SetupScene slides the whole panel up 720 units
		/// to uncover the roster list, and back down again.
		/// </summary>
		private bool showFileList = false;
		/// <summary>
		/// Paths of the .png files found in the Roster folder. Label i in CharacterListLabels
		/// refers to entry i here.
		/// </summary>
		private string[] existingCharacterList;
		private TextMesh[] CharacterListLabels;
		/// <summary>
		/// Handshake flag. A handler sets it to end the current panel, and SetupScene resets it
		/// before waiting again.
		/// </summary>
		private bool nextStep = false;
		/// <summary>
		/// True only during name entry. It turns on the hidden text field in OnGUI and stops P from
		/// taking a screenshot while typing.
		/// </summary>
		private bool inputName = false;
		private TextMesh inputTextField;
		private bool badname = false;
		/// <summary>
		/// One label per crime, followed by an extra "Random" label at index crime.Length.
		/// </summary>
		private TextMesh[] crimeList;
		/// <summary>
		/// One index serves both enums. Cast to crime it names the act, and cast to criminal it
		/// names the person, since the two enums list entries in the same order.
		/// </summary>
		private int CCCrime = 0;
		/// <summary>
		/// Length is a count sentinel, equal to 30, used for array sizes, loop bounds and the
		/// random reroll in DescribeCrime.
		/// </summary>
		public enum crime {Murder, Thievery, Heresy, Apostasy, Extortion, Miscegenation, Conspiracy, Treason, Indecency, Fraud,
							Rape, Blackmail, Abduction, Arson, Banditry, Assault, Rioting, Blasphemy, Malediction, Buggery,
							Desertion, Forgery, Racketeering, Quackery, Slavery, Desecration, Necromancy, Vandalism, Cannibalism, Profiteering, Length};
		private TextMesh[] Plea;
		/// <summary>
		/// CCPlea is true when the player told the court they committed the crime. CCGuilt is true
		/// when they admit it is actually true. Together they pick the alignment sprite and the
		/// rescuer.
		/// </summary>
		private bool CCPlea = false;
		private bool CCGuilt = false;
		/// <summary>
		/// Matches crime entry by entry, with an extra Innocent before Length.
		/// </summary>
		public enum criminal {Murderer, Thief, Heretic, Apostate, Extortionist, Miscegenator, Conspirator, Traitor, Indecent, Fraudster,
							Rapist, Blackmailer, Abductor, Arsonist, Bandit, Assaulter, Rioter, Blasphemer, Maledicus, Buggerer,
							Deserter, Forger, Racketeer, Quack, Slaver, Desecrator, Necromancer, Vandal, Cannibal, Profiteer, Innocent, Length};
		/// <summary>
		/// Every element of the aptitude panel is stored here at a fixed slot, so the array must
		/// have at least 131 slots. Slot 0 is the level and 1 the alignment. Slot 2 is the personal
		/// skill, 8-10 are HP, move and carry, 13 is unspent points and 14 is refund. Slots 15-20
		/// are the six stats. Each of the nine skill blocks i uses 21+10i to 30+10i. Slots 120-128
		/// are the invisible click areas and 130 is the description readout.
		/// </summary>
		public GameObject[] LevelUpGameObject;
		/// <summary>
		/// Panel-relative positions loaded by LoadLUCO and indexed like LevelUpGameObject.
		/// </summary>
		private Vector3[] LevelUpCoordinates;
		public GameObject panelHighlight;
		public GameObject panelFlashH;
		public GameObject panelFlashV;
		public GameObject smallSpark;
		private Vector3 highlightDefaultPosition;
		private ParticleSystem highlight;
		/// <summary>
		/// A snapshot taken when the aptitude panel opens. Refund restores every stat and the point
		/// total from it in one step.
		/// </summary>
		private int BUForce, BUGuile, BUMagic, BUAttack, BUDefense, BUUtility, BUPoints;
		/// <summary>
		/// Index of the chosen personality, 0-11, saved into byte 16.
		/// </summary>
		private int CCDialogue = 0;
		private GameObject[] PersonalityResponse;
		
		/// <summary>
		/// Order matters here. The singletons must be set before anything calls them.
		/// CompileBadNames writes the bnl file that CheckForBadName reads later. LoadLUCO and
		/// SetupPalettes must finish before SetupScene builds the palette and the level panel.
		/// </summary>
		private void Start ()
		{
				sprite = Sprite.instance;
				PGUI = PixelGUI.instance;
				gaudio = GAudio.Instance;
			
				// The system cursor stays hidden, and a sprite cursor is drawn instead and moved
				// in Update.
				Screen.showCursor = false;
				cursor = sprite.MakeAnimatedSprite("cursor", cam.transform.position - screenhalf + Input.mousePosition, "ArrowCursorL", 1f);
			
				CompileBadNames();
			
				LoadLUCO();
				SetupPalettes();
				StartCoroutine(UpdatePhaser());
				StartCoroutine(SetupScene());
			
				escapeAlert = PGUI.MakeLabel("escapealert", cam.transform.position - screenhalf + new Vector3(0, 0, 1f), string.Empty, 3, 400, false);
				escapeAlert.transform.parent = cam.transform;
		}
		
		private void Update()
		{
				// Screenshots are numbered by how many files the folder already holds. Example:
				// with 3 files present the next one is Template_3.png.
				if (Input.GetKeyDown(KeyCode.P) && !inputName)
				{
						if (!Directory.Exists(Application.dataPath + "/../Screenshots"))
						{
								Directory.CreateDirectory(Application.dataPath + "/../Screenshots");
						}
						int amount = Directory.GetFiles(Application.dataPath + "/../Screenshots").Length;
						Application.CaptureScreenshot(Application.dataPath + "/../Screenshots/Template_"+amount+".png");
				}
			
				// The label shows the countdown rounded up, so it reads 3, 2, 1 as the timer
				// drains.
				if (Input.GetKey(KeyCode.Escape))
				{
					escapeTimer -= Time.deltaTime*1.5f;
					escapeAlert.text = "Quit to Title in "+Mathf.CeilToInt(escapeTimer).ToString();
				}
				else if (escapeTimer < 3f)
				{
					// Letting go of Escape before it reaches zero resets the countdown and clears
					// the label.
					escapeTimer = 3f;
					escapeAlert.text = string.Empty;
				}
			
				if (escapeTimer <= 0f)
				{
					Application.LoadLevel("TitlePage");
				}
			
				Screen.showCursor = false;
				// Mouse y is flipped because Input.mousePosition has its origin at the bottom
				// left, while the scene lays things out with y growing downward from the camera's
				// top-left corner.
				Vector3 cursorpos = cam.transform.position - screenhalf + new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0.5f);
				cursor.transform.position = cursorpos;
			
				// This fires on every click, including clicks on buttons. Only a running
				// ScrollText reads the flag, and ScrollText clears it before it starts, so a stray
				// click only shortens the next text scroll.
				if (Input.GetKeyDown(KeyCode.Return) || Input.GetMouseButtonDown(0))
				{
						breakout = true;
				}
		}
		
		/// <summary>
		/// The clicked label's position in PersonalityResponse becomes CCDialogue, and nextStep
		/// ends the personality panel.
		/// </summary>
		public void ButtonHandler_Personality(tk2dUIItem u)
		{
				if (ready)
				{
						CCDialogue = System.Array.IndexOf(PersonalityResponse, u.gameObject);
						nextStep = true;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
				}
		}
	
		/// <summary>
		/// The click areas live at LevelUpGameObject slots 120-128, so subtracting 120 gives skill
		/// block 0-8. Example: hit_4 at slot 124 gives 4, which raises Guile and Defense.
		/// StatCascade clears ready for about 0.6 s, so further clicks are ignored until it has
		/// updated the panel.
		/// </summary>
		public void ButtonHandler_ClickStat(tk2dUIItem u)
		{
				if (ready && CCPoints > 0)
				{
						int index = System.Array.IndexOf(LevelUpGameObject, u.gameObject) - 120;
						CCPoints--;
						StartCoroutine(StatCascade(index));
				}
		}
	
		/// <summary>
		/// Leaving the aptitude panel is allowed only once every point is spent.
		/// </summary>
		public void ButtonHandler_ProceedAptitude(tk2dUIItem u)
		{
				if (ready && CCPoints == 0)
				{
						nextStep = true;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
				}
		}
	
		/// <summary>
		/// Works only after at least one point was spent. It puts every stat back to the snapshot
		/// taken when the panel opened, not just the last click.
		/// </summary>
		public void ButtonHandler_RefundPoints(tk2dUIItem u)
		{
				if (ready && CCPoints < BUPoints)
				{
						CCPoints = BUPoints;
						CCAttack = BUAttack;
						CCDefense = BUDefense;
						CCUtility = BUUtility;
						CCForce = BUForce;
						CCGuile = BUGuile;
						CCMagic = BUMagic;
						UpdateLevelUpPanel();
						gaudio.PlaySFX(6, 1, 1, 0, 0, 0);
				}
		}
	
		/// <summary>
		/// Plea holds the two labels of the guilt panel at this point, so index 0, "It is true",
		/// sets CCGuilt. Any other label clears it.
		/// </summary>
		public void ButtonHandler_Guilt(tk2dUIItem u)
		{
				if (ready)
				{
						int index = System.Array.IndexOf(Plea, u.gameObject.GetComponent<TextMesh>());
						if (index == 0) { CCGuilt = true; }
						else { CCGuilt = false; }
						nextStep = true;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
				}
		}
		
		public void ButtonHandler_Plea(tk2dUIItem u)
		{
				if (ready)
				{
						int index = System.Array.IndexOf(Plea, u.gameObject.GetComponent<TextMesh>());
						if (index == 0) { CCPlea = true; }
						else { CCPlea = false; }
						nextStep = true;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
				}
		}
		
		
		/// <summary>
		/// The bad-name check reads the bnl file again on every click. A rejected name only sets
		/// badname, which SetupScene's naming loop picks up to show the warning.
		/// </summary>
		public void ButtonHandler_FinishedNaming(tk2dUIItem u)
		{
				if (ready)
				{
						badname = CheckForBadName(CCName);
						if (!badname)
						{
								nextStep = true;
								gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						}
				}
		}
	
		/// <summary>
		/// A click on the trailing "Random" label gives index crime.Length. DescribeCrime later
		/// replaces that with a random real crime.
		/// </summary>
		public void ButtonHandler_IdentifyCrime(tk2dUIItem u)
		{
				if (ready)
				{
						CCCrime = System.Array.IndexOf(crimeList, u.gameObject.GetComponent<TextMesh>());
						nextStep = true;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
				}
		}
		
	 	/// <summary>
	 	/// Replaces both parallel lists together, so their lengths stay equal.
	 	/// </summary>
	 	public void ButtonHandler_ClearOutfit(tk2dUIItem u)
		{
				if (ready)
				{
						outfitPieces = new List<int>();
						outfitColors = new List<Color>();
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		/// <summary>
		/// Only flips showFileList. SetupScene's appearance loop notices the change and slides the
		/// panel.
		/// </summary>
		public void ButtonHandler_LoadOutfit(tk2dUIItem u)
		{
				if (ready)
				{
						showFileList = true;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_LoadOutfitCancel(tk2dUIItem u)
		{
				if (ready)
				{
						showFileList = false;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		/// <summary>
		/// Labels and file paths were created in the same order, so the label index also picks the
		/// file. The label text, which is the file name without .png, becomes the character name.
		/// </summary>
		public void ButtonHandler_LoadThisOutfit(tk2dUIItem u)
		{
				if (ready)
				{
						int index = System.Array.IndexOf(CharacterListLabels, u.gameObject.GetComponent<TextMesh>());
						CCName = CharacterListLabels[index].text;
						var data = DecodePng(existingCharacterList[index]);
						DisseminateData(data);
						showFileList = false;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
	 	/// <summary>
	 	/// Ends the appearance panel. The panel slides away after SetupScene sees nextStep.
	 	/// </summary>
	 	public void ButtonHandler_Proceed(tk2dUIItem u)
		{
				if (ready)
				{
						StopCoroutine("AnimateSprites");
						nextStep = true;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		/// <summary>
		/// Turns a row index into a list index by undoing the centring offset. Example: with 5
		/// pieces the rows start at 20 - 2 = 18, so row 19 gives 19 + 2 - 20 = 1.
		/// </summary>
		public void ButtonHandler_ClearSlot(tk2dUIItem u)
		{
				if (ready)
				{
						int index = System.Array.IndexOf(listDelete, u.gameObject.GetComponent<tk2dSprite>());
						int overflow = index + (outfitPieces.Count / 2 - 20);
						outfitPieces.RemoveAt(overflow);
						outfitColors.RemoveAt(overflow);
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		/// <summary>
		/// Uses the same row-to-index mapping as ClearSlot, then paints that layer with the colour
		/// currently picked in the palette.
		/// </summary>
		public void ButtonHandler_RecolorSlot(tk2dUIItem u)
		{
				if (ready)
				{
						int index = System.Array.IndexOf(listSwatches, u.gameObject.GetComponent<tk2dSprite>());
						int overflow = index + (outfitPieces.Count / 2 - 20);
						outfitColors[overflow] = currentColor;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		/// <summary>
		/// The swatch index selects the colour, and the palette cursor moves to sit one unit in
		/// front of that swatch.
		/// </summary>
		public void ButtonHandler_ReturnSelf(tk2dUIItem u)
		{
				if (ready)
				{
						int index = System.Array.IndexOf(paletteSwatches, u.gameObject.GetComponent<tk2dSprite>());
						currentColor = colorDefinitions[index];
						paletteCursor.transform.position = paletteSwatches[index].transform.position + new Vector3(0f, 0f, -1f);
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
	 	/// <summary>
	 	/// Mannequin slot i stands for piece 63 - i. Example: slot 0 adds piece 63. The new piece
	 	/// goes to the front of both lists, which makes it the top layer. Nothing is added once 40
	 	/// layers exist, the number of rows in the list. The animation timers are zeroed even when
	 	/// ready is false.
	 	/// </summary>
	 	public void ButtonHandler_ReturnSelfMannequin(tk2dUIItem u)
		{
				if (ready)
				{
						int index = 63 - System.Array.IndexOf(mannequins, u.gameObject.GetComponent<tk2dSprite>());
						if (outfitPieces.Count < 40)
						{
								outfitPieces.Insert(0, index);
								outfitColors.Insert(0, currentColor);
						}
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
				timer[0] = 0;
				timer[1] = 0;
				timer[2] = 0;
		}
	
		/// <summary>
		/// Same row mapping as ClearSlot. The last layer has nothing below it, so the swap is
		/// skipped for it.
		/// </summary>
		public void ButtonHandler_SwapWithNext(tk2dUIItem u)
		{
				if (ready)
				{
						var index = System.Array.IndexOf(listDown, u.gameObject.GetComponent<tk2dSprite>());
						int ind = index + (outfitPieces.Count / 2 - 20);
						if (ind < outfitPieces.Count - 1 && outfitPieces.Count > 1)
						{
								int tempPiece = outfitPieces[ind];
								Color tempColor = outfitColors[ind];
								outfitPieces[ind] = outfitPieces[ind + 1];
								outfitColors[ind] = outfitColors[ind + 1];
								outfitPieces[ind + 1] = tempPiece;
								outfitColors[ind + 1] = tempColor;
								gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
								UpdateCharacterCreation();
						}
				}
		}
		
	 	/// <summary>
	 	/// Layer 0 is already on top, so only later layers can move up.
	 	/// </summary>
	 	public void ButtonHandler_SwapWithPrevious(tk2dUIItem u)
		{
				if (ready)
				{
						var index = System.Array.IndexOf(listUp, u.gameObject.GetComponent<tk2dSprite>());
						index = index + (outfitPieces.Count / 2 - 20);
						if (index > 0 && outfitPieces.Count > 1)
						{
							int tempPiece = outfitPieces[index];
							Color tempColor = outfitColors[index];
							outfitPieces[index] = outfitPieces[index - 1];
							outfitColors[index] = outfitColors[index - 1];
							outfitPieces[index - 1] = tempPiece;
							outfitColors[index - 1] = tempColor;
							gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
							UpdateCharacterCreation();
						}
				}
		}
		
 		/// <summary>
 		/// The 24 body handlers differ only in the CCBody value they store. SetupScene wires
 		/// buttons 0-5, 6-11 and 12-23 to them in order.
 		/// </summary>
 		public void ButtonHandler_bodyButton0(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 0;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
	 	public void ButtonHandler_bodyButton1(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 1;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		public void ButtonHandler_bodyButton2(tk2dUIItem u)
		{
				if (ready)
				{
					CCBody = 2;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton3(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 3;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton4(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 4;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton5(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 5;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton6(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 6;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton7(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 7;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton8(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 8;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton9(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 9;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton10(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 10;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton11(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 11;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton12(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 12;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton13(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 13;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton14(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 14;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton15(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 15;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton16(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 16;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton17(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 17;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton18(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 18;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton19(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 19;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton20(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 20;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton21(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 21;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton22(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 22;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_bodyButton23(tk2dUIItem u)
		{
				if (ready)
				{
						CCBody = 23;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		/// <summary>
		/// The nine animation handlers store the button number plus one. AnimateSprites treats
		/// values outside 1-9 as a still pose.
		/// </summary>
		public void ButtonHandler_animButton0(tk2dUIItem u)
		{
				if (ready)
				{
						CCAnim = 1;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		public void ButtonHandler_animButton1(tk2dUIItem u)
		{
				if (ready)
				{
						CCAnim = 2;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		public void ButtonHandler_animButton2(tk2dUIItem u)
		{
				if (ready)
				{
						CCAnim = 3;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		public void ButtonHandler_animButton3(tk2dUIItem u)
		{
				if (ready)
				{
						CCAnim = 4;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		public void ButtonHandler_animButton4(tk2dUIItem u)
		{
				if (ready)
				{
						CCAnim = 5;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		public void ButtonHandler_animButton5(tk2dUIItem u)
		{
				if (ready)
				{
						CCAnim = 6;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		public void ButtonHandler_animButton6(tk2dUIItem u)
		{
				if (ready)
				{
						CCAnim = 7;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		public void ButtonHandler_animButton7(tk2dUIItem u)
		{
				if (ready)
				{
						CCAnim = 8;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
	 	public void ButtonHandler_animButton8(tk2dUIItem u)
		{
				if (ready)
				{
						CCAnim = 9;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
	 	/// <summary>
	 	/// Skin handlers 0-3 set CCSkin, which picks the skin row of the base sprite: sprite id
	 	/// CCBody + CCSkin*51.
	 	/// </summary>
	 	public void ButtonHandler_skinButton0(tk2dUIItem u)
		{
				if (ready)
				{
						CCSkin = 0;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_skinButton1(tk2dUIItem u)
		{
				if (ready)
				{
						CCSkin = 1;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		public void ButtonHandler_skinButton2(tk2dUIItem u)
		{
				if (ready)
				{
						CCSkin = 2;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		public void ButtonHandler_skinButton3(tk2dUIItem u)
		{
				if (ready)
				{
						CCSkin = 3;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
			public void ButtonHandler_skinButton4(tk2dUIItem u)
		{
				if (ready)
				{
						CCSkin = 0;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_skinButton5(tk2dUIItem u)
		{
				if (ready)
				{
						CCSkin = 1;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		public void ButtonHandler_skinButton6(tk2dUIItem u)
		{
				if (ready)
				{
						CCSkin = 2;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		public void ButtonHandler_skinButton7(tk2dUIItem u)
		{
				if (ready)
				{
						CCSkin = 3;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
			/// <summary>
			/// Handlers 8-11 are wired to the hue pips and set CCHue, which picks the tint applied
			/// to actorBase.
			/// </summary>
			public void ButtonHandler_skinButton8(tk2dUIItem u)
		{
				if (ready)
				{
						CCHue = 0;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
	
		public void ButtonHandler_skinButton9(tk2dUIItem u)
		{
				if (ready)
				{
						CCHue = 1;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		public void ButtonHandler_skinButton10(tk2dUIItem u)
		{
				if (ready)
				{
						CCHue = 2;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		public void ButtonHandler_skinButton11(tk2dUIItem u)
		{
				if (ready)
				{
						CCHue = 3;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 0);
						UpdateCharacterCreation();
				}
		}
		
		/// <summary>
		/// During name entry, an IMGUI text field placed off-screen at (-200, -200) catches the
		/// keystrokes. Its text is copied into the visible TextMesh every GUI pass.
		/// </summary>
		void OnGUI()
		{
			if (inputName)
			{
				Event e = Event.current;
				// Return submits the name through the same check as the Submit button.
				if (e.keyCode == KeyCode.Return && e.type == EventType.KeyDown) { FinishedNaming(); }
				GUI.SetNextControlName("INPTXT");
				CCName = GUI.TextField(new Rect(-200, -200, 400, 30), CCName);
				inputTextField.text = CCName;
				// Focus is taken back on every pass, so typing always lands in the hidden field
				// even after a click elsewhere.
				if (GUI.GetNameOfFocusedControl() != "INPTXT") { GUI.FocusControl("INPTXT"); }
			}
		}
		
		/// <summary>
		/// Chooses the article from the first letter only. Example: "arsonist" gives "an arsonist"
		/// and "murderer" gives "a murderer". The noun must not be empty, or Substring throws.
		/// </summary>
		private string an(string noun)
		{
				string first = noun.Substring(0, 1).ToLower();
				switch(first)
				{
						case "a": case "e": case "i": case "o": case "u": return "an "+noun;
						default: return "a "+noun;
				}
		}
		
		/// <summary>
		/// The match against the bnl list ignores case, but the extra reserved name PCRandom is
		/// compared case-sensitively.
		/// </summary>
		private bool CheckForBadName(string name)
		{
				string[] hit = File.ReadAllLines(Application.dataPath + "/../Save/bnl");
				List<string> hitList = new List<string>();
				foreach(string s in hit) { hitList.Add(s.ToLower()); }
				if (hitList.Contains(name.ToLower())) { return true; }
				if (name == "PCRandom") { return true; }
				return false;
		}

		/// <summary>
		/// Builds the list of forbidden names: each file name in NPCRoster up to its first dot,
		/// plus the hero names found in save slots save0 to save7. A slot that is missing or fails
		/// to deserialize is skipped by the empty catch. The list is written one name per line to
		/// Save/bnl.
		/// </summary>
		private void CompileBadNames()
		{
				List<string> namelist = new List<string>();
				string[] npclist = Directory.GetFiles(Application.dataPath + "/../NPCRoster");
			
				for (int p = 0; p < npclist.Length; p++)
				{
						// Splitting on '/' only handles forward slashes. The GetFileName call
						// below also strips backslash paths.
						string[] piecetemp = npclist[p].Split('/');
						string tempname = piecetemp[piecetemp.Length-1];
						// Takes the file name up to the first dot.
						tempname = Path.GetFileName(tempname).Split('.')[0];
						namelist.Add(tempname);
				}
			
				// Eight save slots are checked. A hero name that appears in more than one slot is
				// added only once.
				for (int s = 0; s < 8; s++)
				{
						try
						{
								Progress prog = (Progress)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../Save/save" + s.ToString());
								foreach(SavedHero hero in prog.heroes)
								{
										if (!namelist.Contains(hero.name))
										{
												namelist.Add(hero.name);
										}
								}
						}
						catch {}
				}
			
				string savepath = Application.dataPath + "/../Save/bnl";
				string[] lines = new string[namelist.Count];
				for (int l = 0; l < namelist.Count; l++) { lines[l] = namelist[l]; }
				File.WriteAllLines(savepath, lines);
		}
	
		/// <summary>
		/// Works in two stages. First CCRescuer is chosen from the plea, the guilt and, when
		/// guilty, the crime. Then the second switch writes the scene for that rescuer. Cases that
		/// use += append to the quoted opening line picked in stage one. Cases that use = replace
		/// it.
		/// </summary>
		private string DecideRescuer()
		{
				string dialogue = "The person who rescues you reveals themselves here.";
				string[] mainNPCs = {"Borgnina", "Peregrine", "Shapiro", "Moria", "Rosaline", "Nazar", "Kirilo", "Vankan"};
				string[] noncombatants = {"Borgnina", "Peregrine", "Shapiro", "Moria", "Rosaline"};
				string[] orcs = {"Nazar", "Kirilo", "Vankan"};
				string[] mainDialogues = {"\"Alright, I just needed to know what I'm getting myself into.\"\n\n",
									  "\"Well, I've tried this key in all the other doors so that means it must be yours.\"\n\n",
									  "\"I see. Well, now really isn't the time to worry about it.\"\n\n",
									  "\"That's mild compared to what some are here for.\"\n\n",
									  "\"Strange that they would send you here, then.\"\n\n",
									  "\"Seriously? You must've really angered the wrong person to get sent here.\"\n\n",
									  "\"Well they've gone to great lengths to ensure you are quietly forgotten.\"\n\n",
									  "\"You and everybody else. Welcome to Lukatt.\"\n\n",
									  "\"I'm not in a position to be choosy here. You'll have to do.\"\n\n",
									  "\"Did you get a trial and everything? That's generous of them.\"\n\n",
									  "\"Hardly a glorious alliance, but we'll have to manage.\"\n\n",
									  "\"Well, can I assume you'd rather escape than starve to death?\"\n\n"};
				// if you plead innocent to the charges, have also pleaded innocent to being guilty, you get out with Greave
				if (!CCGuilt && !CCPlea) { CCRescuer = "Greave"; }
				// if you plead guilty but innocent to the charges
				else if (!CCGuilt) { CCRescuer = Pick(mainNPCs); dialogue = Pick(mainDialogues); }
				else // committed the crime
				{
						// Crimes not listed in the cases below get a random rescuer and a random
						// opening line, the same as an innocent who pleaded guilty.
						switch((crime)CCCrime)
						{
								default: CCRescuer = Pick(mainNPCs); dialogue = Pick(mainDialogues); break;
								case crime.Rape: case crime.Abduction: case crime.Cannibalism: case crime.Murder: CCRescuer = "Leftie"; break;
								case crime.Miscegenation:
										// A non-orc body gets an orc rescuer, and an orc body (12
										// or more) gets a rescuer from the noncombatant list.
										// Example: CCBody 3 draws from the orc list.
										if (CCBody < 12) { CCRescuer = orcs[Random.Range(0, orcs.Length)]; }
										else { CCRescuer = noncombatants[Random.Range(0, noncombatants.Length)]; }
										string[] miscDialogues = {"\"Well, I guess it's your lucky day.\"\n\n",
																  "\"So you were convicted of having good taste.\"\n\n",
																  "\"Ugh, I can't even believe they still jail people for that.\"\n\n",
																  "\"Sounds to me like someone set you up.\"\n\n",
																  "\"I still haven't figured out why that one's a crime.\"\n\n",
																  "\"Well, I'll take you over a cold-blooded killer.\"\n\n"};
										dialogue = Pick(miscDialogues);
										break;
								case crime.Malediction: CCRescuer = "Zantanak"; break;
								case crime.Necromancy: CCRescuer = "Reanimated Guard"; break;
						}
				}
				// The default case handles the rescuer named for the innocent plea in stage one,
				// because every other name that stage one can set has its own case here.
				switch(CCRescuer)
				{
						default: dialogue = "\"You've maintained your innocence from the beginning. I believe you.\"\n\n "+
									   "A young man in a guard's uniform steps up to the bars and begins fumbling with a keyring.\n\n "+
									   "\"My name is Greave. I thought I was coming here to keep people safe, but the other guards are thugs. "+
									   "They don't care who deserves to be here and who doesn't. I'm getting out of here, but there's no way "+
									   "I'm leaving an innocent person in this pit.\"\n\n "+
									   "The door clicks open, and Greave looks straight at you.\n\n "+
									   "\"This might be a bit rough. You got any experience with a weapon or anything?\"";
																											break;
						case "Borgnina": dialogue += "A woman in a brown hooded robe steps up to the bars and begins working with the lock. \n\n"+
									   "\"I'm Sister Borgnina. I heard whispers of this place being cruel, but I never imagined it was really"+
									   " this bad. Nobody deserves to be treated like this, even if you are "+an(((criminal)CCCrime).ToString().ToLower())+".\"\n\n"+
									   "The door clicks open, and you can see that under her robe, she is fitted in the gear of a crusader.\n\n"+
									   "\"They are not going to let us leave without a fight. Can you handle yourself?\"";
																											break;
						case "Kirilo": dialogue += "Peering into the bars through a wild shock of hair is the wry face of a young orc. He begins to work the lock open quietly.\n\n"+
									   "\"Name's Kirilo. I escaped a while back, but I saw the boat come in, and... well I remember sitting in one "+
									   "of these cells myself, just wishing someone would come and help.\"\n\n"+
									   "The lock quietly snaps open and the door goes slack. Kirilo, barefoot and dressed in scant more than tatters and a "+
									   "ragged cloak, pushes it open and motions you out into the hall.\n\n"+
									   "\"Now the fun starts. You got any tricks up your sleeve I should know about?\"";
																											break;
						case "Leftie": dialogue = "\"Well at least you're smart enough not to shit me.\"\n\n"+
									   "A man the size of an ox steps up to the bars and begins to struggle with the lock.\n\n"+
									   "\"Some of the guards thought it'd be fun to take me out of the cell for a little sport, but now they're "+
									   "fuckin' dead, and I got their boots. And the key to your cell, 'parently.\"\n\n"+
									   "The lock clicks open, and he wastes no time throwing the door wide. He's been stripped, but has a hastily-gathered"+
									   " pack of things, presumably scavenged from the guards he killed.\n\n"+
									   "\"Call me Leftie. And tell me you can fight, cuz I ain't fucking carrying you.\"";
																											break;
						case "Moria": dialogue += "A dark-skinned woman with wild hair steps up to the bars and struggles to open the lock.\n\n"+
									   "\"Moria is my name, "+((criminal)CCCrime).ToString().ToLower()+". I have slain a guard and taken this key, but before long, more will come. "+
									   "I aim to escape, but two have better odds than one.\"\n\n"+
									   "The door pops open, and she ushers you into the hall. She is athletic and travel-worn, and she seems calm, like "+
									   "someone accustomed to violence.\n\n"+
									   "\"Are you able to fight, if the need arises?\"";
																											break;
						case "Nazar": dialogue += "A mountainous orc with a bald head and a neatly-trimmed beard steps up to the bars and begins quietly undoing "+
									   "the lock.\n\n"+
									   "\"I am called Nazar, friend. I broke into this place looking for someone, but all I found was this key, and "+
									   "I don't like leaving empty-handed. Lucky for you!\"\n\n"+
									   "The door clicks open, and Nazar stands before you, olive-skinned, barrel-chested, and fur-clad.\n\n"+
									   "\"You can thank me later. For now, we have to get out of here, and I can't promise it'll be easy. Can you fight if we need to?\"";
																											break;
						case "Peregrine": dialogue += "An athletic man with a bandana tied over his forehead steps up to the bars and begins silently working the "+
									   "lock open. He has a broad grin, but his eyebrows are covered so his expression is difficult to read.\n\n"+
									   "\"I broke in to raid their supplies, but they ain't got shit right now. Saw this key on the desk though, and "+
									   "thought a prison break sounded like fun. You agree, of course.\"\n\n"+
									   "Quiet as a whisper, the door swings open. The man is clearly an accomplished burglar, and seems dressed for the occasion.\n\n"+
									   "\"I'm Peregrine, by the way. Ready to roll?\"";
																											break;
						case "Reanimated Guard": dialogue = "\"Wait, an actual necromancer? I didn't think-\"\n\n"+
									   "The man's voice is cut off in a strangled cry, as he is slammed against the bars by a gigantic, nearly naked man "+
									   "the size of an ox. In the space of just a few moments, the large man breaks the smaller one's neck, then searches "+
									   "his body. Finding nothing to his liking, he takes the dead man's boots and leaves.\n\n"+
									   "You stand and peer through the bars and see the key, presumably to your cell, on the floor just a few feet away.\n\n"+
									   "The opportunity could not be better. With a simple incantation, you sieze on the moment of the guard's death to push his "+
									   "corpse into unlife and bind it to your will, unlocking the door and releasing you.\n\n"+
									   "You gather yourself and set forth.";
																											break;
							case "Rosaline": dialogue += "A sprightly young woman with a full head of auburn curls steps up to the bars and begins to work the lock.\n\n"+
									   "\"You know, I've broken out of a few prisons in my time, but I've got a good feeling about this one. The guards "+
									   "are all morons, as far as I can tell. Also, hi. I'm Rosaline. Come with?\"\n\n"+
									   "She pushes the door open as the lock clicks, and motions you out into the hallway. She has the look of a dancer, but "+
									   "it's clear that right now, she isn't fooling around.\n\n"+
									   "\"Well, ready to go? Oh wait, please don't tell me that I rescued a baker or something. "+
									   "You can fight or at least hide or something, yeah?\"";
																											break;
							case "Shapiro": dialogue += "A man with grizzled hair and a dour expression steps up to the bars and begins to unlock the door.\n\n"+
									   "\"I'm Shapiro, a sorcerer. I managed to snag a few keys from guard as he passed by my cell, but there's no "+
									   "telling how long it'll be before they discover something is amiss.\"\n\nThe door swings open gently as the lock is "+
									   "undone. Shapiro is dressed in what must have once have been a grand magister's robe, now soiled and tattered, and he "+
									   "looks very tired.\n\n"+
									   "\"We don't have much time, and we'll need some kind of strategy. I can cast some simple spells, but I know nothing of what you can do.\"";
																											break;
							case "Vankan": dialogue += "A very tall orc with a long and well-kept beard steps up to the bars and gets to work unlocking your cell.\n\n"+
									   "\"I am Vankan, stranger. I've been here quite some time, but I took advantage of the commotion of the new "+
									   "arrivals to steal some keys. I got the one for my cell, and apparently the one for yours.\"\n\n"+
									   "The lock clicks and the door swings open, and you can see that Vankan has made an attempt to make himself presentable, "+
									   "despite being clothed in tattered furs.\n\n"+
									   "\"And now, we're both free. Comparitively, anyway. We've still got to get out of the compound. "+
									   "I can cast a few spells if you... what do you do, exactly?\"";
																											break;
							case "Zantanak": dialogue = "\"You, then, are the one I have been seeking!\"\n\n"+
									   "A clawed hand reaches into the bars, and, grasping the edge of the door's small window tightly, rips the door from its"+
									   " hinges with a thunderous crash, tossing it aside as if it were nothing. \n\nOn the other side stands a creature that can"+
									   " only be a demon from the pit of hell. He is the size of lean man, but his skin has the color and sheen of an open wound, "+
									   "and his grinning face is crowned with sharp horns.\n\n\"Your call has been answered, and I, Zantanak, have come to serve you, "+
									   "to honor your contract. Let us quit this place, as you have commanded.\"\n\n"+
									   "He bows and presents the hallway to you as any gracious host might, before standing straight and brandishing a horribly jagged spear.\n\n"+
									   "\"There yet remain fools blocking the way. Are you well enough to fight?\"";
																											break;
				}
				return dialogue;
		}
	
		/// <summary>
		/// Loads the PNG into a texture, which LoadImage resizes from its 4x4 placeholder. It then
		/// reads 60 pixels as RGB triples, giving 180 bytes. Pixel i sits at x = 63*(i%2), y = i/2,
		/// so the data alternates between the left and right edge columns over rows 0-29. Example:
		/// i = 5 reads (63, 2) into bytes 15-17. This must mirror the write loop in
		/// EncodeToTexture.
		/// </summary>
		private byte[] DecodePng(string file)
		{
				Texture2D source = new Texture2D(4, 4);
				string filepath = file;
				FileStream filestr = new FileStream(filepath, FileMode.Open, FileAccess.Read);
				byte[] filedata = new byte[filestr.Length];
				filestr.Read(filedata,0, (int)filestr.Length);
				source.LoadImage(filedata);
				filestr.Close();
			
				byte[] data = new byte[180];
				for (int i = 0; i < data.Length/3; i++)
				{
						Color32 pix =  source.GetPixel(63 * (i%2), i/2);
						data[i*3] = pix.r;
						data[1+(i*3)] = pix.g;
						data[2+(i*3)] = pix.b;
				}
				return data;
		}
		
		/// <summary>
		/// Any index of crime.Length or more, such as 30 from the "Random" label, is rerolled.
		/// Random.Range with int bounds never returns the upper bound, so one reroll always lands
		/// in 0-29. CCCrime is overwritten with the final index, and SetupScene calls this method
		/// only for that side effect.
		/// </summary>
		private string DescribeCrime(int index)
		{
				string result = string.Empty;
				while(index >= (int)crime.Length)
				{
						index = Random.Range(0, (int)crime.Length);
				}
				CCCrime = index;
				switch((crime)index)
				{
						case crime.Abduction: result = "You have been accused of abducting your countrymen. \n\nWhat say you to these charges?";
								break;
						case crime.Apostasy: result = "You have been accused of turning your eyes away from your Holy Lord. \n\nWhat say you to these charges?";
								break;
						case crime.Arson: result = "You have been accused of lighting aflame your countrymen's property. \n\nWhat say you to these charges?";
								break;
						case crime.Assault: result = "You have been accused of violently attacking your countrymen. \n\nWhat say you to these charges?";
								break;
						case crime.Banditry: result = "You have been accused of attacking and robbing your countrymen. \n\nWhat say you to these charges?";
								break;
						case crime.Blackmail: result = "You have been accused of unerhandedly manipulating your countrymen. \n\nWhat say you to these charges?";
								break;
						case crime.Blasphemy: result = "You have been accused of speaking in defiance of your Holy Lord. \n\nWhat say you to these charges?";
								break;
						case crime.Buggery: result = "You have been accused of unclean copulation with your countrymen. \n\nWhat say you to these charges?";
								break;
						case crime.Cannibalism: result = "You have been accused of devouring your own kind. \n\nWhat say you to these charges?";
								break;
						case crime.Conspiracy: result = "You have been accused of conspiring against your sovereign. \n\nWhat say you to these charges?";
								break;
						case crime.Desecration: result = "You have been accused of violating sacred ground. \n\nWhat say you to these charges?";
								break;
						case crime.Desertion: result = "You have been accused of vacating your shield upon the frontier. \n\nWhat say you to these charges?";
								break;
						case crime.Extortion: result = "You have been accused of threatening your countrymen for coin. \n\nWhat say you to these charges?";
								break;
						case crime.Forgery: result = "You have been accused of producing false documents. \n\nWhat say you to these charges?";
								break;
						case crime.Fraud: result = "You have been accused of plying false coin upon your countrymen. \n\nWhat say you to these charges?";
								break;
						case crime.Heresy: result = "You have been accused of unholy worship. \n\nWhat say you to these charges?";
								break;
						case crime.Indecency: result = "You have been accused of gracelessly offending your dignity and that of your kin. \n\nWhat say you to these charges?";
								break;
						case crime.Malediction: result = "You have been accused of invoking unholy arcana. \n\nWhat say you to these charges?";
								break;
						case crime.Miscegenation:
								// The orc wording is chosen when the body index is 12 or more.
								if (CCBody >= 12) { result = "You, Orc, have been accused of polluting the race of man with your own flesh. \n\nWhat say you to these charges?"; }
								else { result = "You have been accused of consorting with unclean orcfolk. \n\nWhat say you to these charges?"; }
								break;
						case crime.Murder: result = "You have been accused of killing your countrymen in cold blood. \n\nWhat say you to these charges?";
								break;
						case crime.Necromancy: result = "You have been accused of magicking the restful dead to your will. \n\nWhat say you to these charges?";
								break;
						case crime.Profiteering: result = "You have been accused of advantaging your countrymen in their time of need. \n\nWhat say you to these charges?";
								break;
						case crime.Quackery: result = "You have been accused of peddling false the healer's trade. \n\nWhat say you to these charges?";
								break;
						case crime.Racketeering: result = "You have been accused of cheating your countrymen out of their hard-earned coin. \n\nWhat say you to these charges?";
								break;
						case crime.Rape: result = "You have been accused of forcing yourself upon your countrymen. \n\nWhat say you to these charges?";
								break;
						case crime.Rioting: result = "You have been accused of inciting chaos and public mayhem. \n\nWhat say you to these charges?";
								break;
						case crime.Slavery: result = "You have been accused of trafficking your countrymen as fodder. \n\nWhat say you to these charges?";
								break;
						case crime.Thievery: result = "You have been accused of burgling your countrymen's possessions and coin. \n\nWhat say you to these charges?";
								break;
						case crime.Treason: result = "You have been accused of treachery against the Sovereign Crown. \n\nWhat say you to these charges?";
								break;
						case crime.Vandalism: result = "You have been accused of damaging the property of your Sovereign Lord. \n\nWhat say you to these charges?";
								break;
				}
				return result;
		}
	
		/// <summary>
		/// Crimes not grouped below get the five-year default sentence.
		/// </summary>
		private string DescribeSentence(crime c)
		{
				string result = string.Empty;
				switch(c)
				{
						default: result = "Your crime shall afford you much time to consider your actions. Five years of your life shall be paid in penance."; break;
						case crime.Murder: case crime.Conspiracy: case crime.Treason: case crime.Desertion: case crime.Cannibalism:
								result = "You are a threat to your kin and country, and death shall be your sentence.";
								break;
						case crime.Apostasy: case crime.Blasphemy: case crime.Desecration:
								result = "You must repent, and pray that God forgives your sin. You shall be sequestered for five years' time.";
								break;
						case crime.Miscegenation: case crime.Indecency: case crime.Rape: case crime.Buggery:
								result = "You are unclean, and cannot be left to infect the rest of your countrymen with your filth. You shall be sequestered for ten years' time.";
								break;
						case crime.Heresy: case crime.Malediction: case crime.Necromancy:
								result = "There is no salvation for you in this world. You shall be blinded, your tongue cut, and your sin purged in Holy flame.";
								break;
				}
				return result;
		}
	
		/// <summary>
		/// Inverse of EncodeToBytes. It rebuilds skin, hue, body and animation from the header
		/// bytes and the outfit layers from the 40 four-byte records.
		/// </summary>
		private void DisseminateData(byte[] data)
		{
				outfitPieces = new List<int>();
				outfitColors = new List<Color>();
			
				// Byte 15 packs skin*4 + hue. Example: 14 gives skin 3, hue 2.
				CCSkin = data[15]/4;
				CCHue = data[15]%4;
				// Rebuilds the body index from the in-family index and the two family flags.
				// Example: CCBody 8 was saved as flag11 = 1 and byte17 = 2, so 2 + 6 = 8. Orc body
				// 20 was saved as flag12 = 1 and byte17 = 8, so 8 + 12 = 20.
				CCBody = data[17] + (data[11]*6) + (data[12]*12);
				CCAnim = data[14];
			
				// Record i takes bytes 20+4i to 23+4i: piece id, then red, green and blue. Empty
				// records were written with id 128, and the <= 64 test skips them.
				int index = 19;
				for (int i = 0; i < 40; i++)
				{
						index = 19 + i*4;
						if (data[index+1] <= 64) { outfitPieces.Add(data[index+1]); }
							// Color.clear starts every channel at 0, so a zero byte leaves that
							// channel dark.
							Color col = Color.clear;
								if (data[index+2] > 0) { col.r = data[index+2] / 255f; }
								if (data[index+3] > 0) { col.g = data[index+3] / 255f; }
								if (data[index+4] > 0) { col.b = data[index+4] / 255f; }
								// A colour is added whenever a piece is added, black included, so
								// pieces and colours pair up.
								if (data[index+1] <= 64) {col.a = 255f; outfitColors.Add(col);}
				}
		}
		/// <summary>
		/// Paints a 64x64 portrait: a random backdrop, then the body cell from base01 tinted by the
		/// hue colour, then each outfit cell tinted by its layer colour. It then writes the
		/// 180-byte record into the edge columns and saves the result as Roster/&lt;CCName&gt;.png.
		/// An existing file with that name is overwritten.
		/// </summary>
		private Texture2D EncodeToTexture()
		{
				Texture2D result = new Texture2D(64, 64);
				result.SetPixels(Pick(backdrop).GetPixels());
				// The base sheet has 51 cells of 40x64 per row, and the row number is counted down
				// from the top because texture y grows upward. Example: CCBody 5, CCSkin 2 gives
				// num 107, so x = 200 and y = 64*(31-2) = 1856. UpdateCharacterCreation uses the
				// same numbering for actorBase.
				int num = CCBody+(CCSkin*51);
				int x = 40*(num%51);
				int y = 64 * (31- num / 51);
				// A 12-pixel margin centres the 40-wide cell in the 64-wide image (12+40+12).
				// Columns 0 and 63 are never drawn on, which leaves them free for the data record.
				int boost = 12;
			
				for (int i = 0; i < 64; i++)
				{
						for (int j = 0; j < 40; j++)
						{
								Color col = base01.GetPixel(x+j, y+i);
								// Transparent pixels are skipped so the backdrop shows through
								// around the figure.
								if (col.a != 0)
								{
										result.SetPixel(j+boost, i, col*actorBase.color);
								}
						}
				}
			
				// Layers are painted from the last one to the first, so layer 0 is drawn last and
				// ends up on top.
				for (int l = outfitPieces.Count-1; l >= 0; l--)
				{
						// The outfit sheet has 48 cells per row, and a piece's cell is piece*24 +
						// CCBody, the same id the catalogue sprites use. Example: piece 3 on body
						// 5 gives 77, so x = 40*29 = 1160 and y = 64*30 = 1920.
						num = CCBody+(outfitPieces[l]*24);
						x = 40*(num%48);
						y = 64* (31-(num/48));
					
						for (int i = 0; i < 64; i++)
						{
								for (int j = 0; j < 40; j++)
								{
										Color col = outfitOverlay.GetPixel(x+j, y+i);
										if (col.a != 0)
										{
												result.SetPixel(j+boost, i, col*outfitColors[l]);
										}
								}
						}
				}
			
				// Each triple of the record becomes one pixel with alpha 0, at the same (x, y)
				// positions that DecodePng reads.
				byte[] filekey = EncodeToBytes();
				for (int k = 0; k < filekey.Length/3; k++)
				{
						byte a = 0;
						Color32 pix = new Color32(filekey[k*3], filekey[1+(k*3)], filekey[2+(k*3)], a);
						result.SetPixel(63 * (k%2), k/2, pix);
				}
			
				byte[] bytes = result.EncodeToPNG();

				// Writing the file throws if the Roster folder is missing, and the catch then
				// creates a folder and writes again.
				try
				{
						File.WriteAllBytes(Application.dataPath + "/../Roster/" + CCName + ".png", bytes);
				}
				catch
				{
						// if the player has somehow gotten good enough at the game to risk the loss of their heroes, and yet doesn't have a Roster folder with PNGs, the gods should save PCs anyway
						Directory.CreateDirectory("Roster");
						File.WriteAllBytes(Application.dataPath + "/../Roster/" + CCName + ".png", bytes);
				}
			
				return result;
		}
		
		/// <summary>
		/// Record layout. Bytes 0-2 hold crime, guilt and plea. Bytes 3 and 4 are zero. Bytes 5-10
		/// hold the stats minus 1. Bytes 11-12 are body-family flags. Byte 13 is zero, 14 is the
		/// animation, 15 packs skin and hue, and 16 is the personality. Byte 17 is the in-family
		/// body index, 18 is carry and 19 is move. Bytes 20-179 hold 40 four-byte layer records,
		/// which fills the 180 bytes exactly.
		/// </summary>
		private byte[] EncodeToBytes()
		{
				byte[] filekey = new byte[180];
			
				filekey[0] = (byte)CCCrime;
				filekey[1] = System.Convert.ToByte(CCGuilt);
				filekey[2] = System.Convert.ToByte(CCPlea);
				filekey[3] = 0; // level of the character
				filekey[4] = 0; // The character's experience, always zero as well and ready for being played with
				filekey[5] = (byte)(CCAttack - 1);
				filekey[6] = (byte)(CCDefense - 1);
				filekey[7] = (byte)(CCUtility - 1);
				filekey[8] = (byte)(CCForce - 1);
				filekey[9] = (byte)(CCMagic - 1);
				filekey[10] = (byte)(CCGuile - 1);
				// Byte 11 marks bodies 6-11 and byte 12 marks bodies 12 and up. Bodies 0-5 leave
				// both flags at 0.
				if (CCBody >= 6 && CCBody < 12) { filekey[11] = 1; } else { filekey[11] = 0; }
				if (CCBody >= 12) { filekey[12] = 1; } else { filekey[12] = 0; }
				filekey[13] = 0; // skill count is always reset to 0, set by level, recalculated on load
				filekey[14] = (byte)CCAnim;
				filekey[15] = (byte)((CCSkin * 4) + CCHue);
				filekey[16] = (byte)CCDialogue;
				int body = 0;
				// Human families hold 6 bodies and the orc family holds 12, so the remainder uses
				// different divisors. Example: CCBody 14 stores 2 and CCBody 9 stores 3.
				if (CCBody < 12) { body = CCBody % 6; } else { body = CCBody % 12; }
				filekey[17] = (byte)body;
				filekey[18] = (byte)CCCarry;
				filekey[19] = (byte)CCMove;
			
				int pos = 19;
				// Records start at pos + 1, so the first one begins at byte 20 and byte 19 keeps
				// the move value.
				for (int i = 0; i < 40; i++)
				{
						pos = 19 + i*4;
						if (i < outfitPieces.Count)
						{
								filekey[pos+1] = (byte)outfitPieces[i];
								// Colour channels are scaled to 0-255 and truncated. Example: 0.5
								// becomes 127.
								filekey[pos+2] = (byte)(outfitColors[i].r*255);
								filekey[pos+3] = (byte)(outfitColors[i].g*255);
								filekey[pos+4] = (byte)(outfitColors[i].b*255);
						}
						else
						{
								// Id 128 marks an unused layer slot, which DisseminateData drops
								// because it is above 64.
								filekey[pos+1] = 128;
								filekey[pos+2] = 0;
								filekey[pos+3] = 0;
								filekey[pos+4] = 0;
						}
				}
			
				return filekey;
		}
		
		/// <summary>
		/// Called from OnGUI on Return. The nextStep test keeps a second Return from replaying the
		/// sound once the step is already done.
		/// </summary>
		private void FinishedNaming()
		{
				badname = CheckForBadName(CCName);
				if (!badname && !nextStep)
				{
						nextStep = true;
						gaudio.PlaySFX(4, 1, 1, 0, 0, 1);
				}
		}
	
		/// <summary>
		/// Tries the Core copy of the coordinate file first and the Temp copy if that fails. If the
		/// second read also throws, the exception is not caught here. Each entry's x, y and z are
		/// copied into LevelUpCoordinates.
		/// </summary>
		private void LoadLUCO()
		{
				LUCO luco = new LUCO();
				try { luco =  (LUCO)EasySerializer.DeserializeObjectFromFile (Application.dataPath + "/../Core/tempLUCO.bbd"); Debug.Log(File.Exists(Application.dataPath+"/../Core/tempLUCO.bbd")); }
				catch { luco =  (LUCO)EasySerializer.DeserializeObjectFromFile (Application.dataPath + "/../Temp/tempLUCO.bbd"); Debug.Log(File.Exists(Application.dataPath+"/../Temp/tempLUCO.bbd")); }
				LevelUpCoordinates = new Vector3[luco.dat.Length];
				for(int i = 0; i < luco.dat.Length; i++)
				{
						LevelUpCoordinates[i].x = luco.dat[i].x;
						LevelUpCoordinates[i].y = luco.dat[i].y;
						LevelUpCoordinates[i].z = luco.dat[i].z;
				}
		}
		
		/// <summary>
		/// Sets the up, down and pressed states to the same sprite name, so a press does not change
		/// the picture. The returned tk2dUIItem is where callers attach their click handler.
		/// </summary>
		private tk2dUIItem MakeButton(Vector3 coords, string spriteName, int ind, GameObject parent)
		{
				int walkNum = 7;
				tk2dSprite sprix = sprite.MakeSprite("button", coords, walkNum, ind, Color.white, 0.5f);
				sprix.transform.parent = parent.transform;
				tk2dButton button = sprix.gameObject.AddComponent<tk2dButton>();
				button.buttonDownSprite = spriteName;
				button.buttonUpSprite = spriteName;
				button.buttonPressedSprite = spriteName;
				button.targetScale = 1f;
				return sprix.gameObject.AddComponent<tk2dUIItem>();
		}
		
		/// <summary>
		/// Text buttons start grey. UpdateCharacterCreation turns the selected one white.
		/// </summary>
		private tk2dUIItem MakeTextButton(Vector3 coords, string label, float scale, GameObject parent)
		{
				TextMesh tm = PGUI.MakeLabel(label, coords, label, (int)scale, 80, false, TextAnchor.UpperLeft);
				tm.color = Color.gray;
				tm.transform.parent = parent.transform;
				tk2dButton button = tm.gameObject.AddComponent<tk2dButton>();
				button.targetScale = 1f;
				return tm.gameObject.AddComponent<tk2dUIItem>();
		}
		
		/// <summary>
		/// Random.Range with int bounds excludes the upper bound, so every element can be picked
		/// and no index runs past the end. The array must not be empty.
		/// </summary>
		private string Pick(string[] array)
		{
				return array[Random.Range(0, array.Length)];
		}
	
		private Texture2D Pick(List<Texture2D> list)
		{
				return list[Random.Range(0, list.Count)];
		}
	
		/// <summary>
		/// The returned texture is not used. Writing the PNG inside EncodeToTexture is what saves
		/// the character.
		/// </summary>
		private void SaveCreatedCharacter()
		{
				EncodeToTexture();
		}
	
		/// <summary>
		/// Collects the distinct colours of clothingSwatch in pixel order, then fills an 8x10 grid.
		/// Row i takes the ten colours of block 7 - i, so the blocks appear in reverse order.
		/// Example: i = 0, j = 3 takes availableColors[73]. The swatch texture must yield at least
		/// 80 distinct colours.
		/// </summary>
		void SetupPalettes()
		{
				Color[] swatch = clothingSwatch.GetPixels();
				List<Color> availableColors = new List<Color>();
				foreach(Color c in swatch) { if (!availableColors.Contains(c)) { availableColors.Add(c); } }
			
				for (int i = 0; i < 8; i++) // height
				{
						for (int j = 0; j < 10; j++) // width
						{
								int jSquared = 7 - i;
								colorDefinitions[i*10+j] = availableColors[(jSquared*10)+j];
						}
				}
			}
		
	/// <summary>
	/// Redraws the whole appearance panel from the current state: selection highlights, skin pips,
	/// mannequins and catalogue, the layer list, the base sprite with its tint, and a fresh stack
	/// of outfit overlays. Every handler that changes appearance calls it afterwards.
	/// </summary>
	private void UpdateCharacterCreation()
	{
			for (int i = 0; i < bodyButtonList.Length; i++)
			{
					if (CCBody == i) { bodyButtonList[i].color = Color.white; } else { bodyButtonList[i].color = Color.gray; }
			}
		
			for (int i = 0; i < animButtonList.Length; i++)
			{
					if (CCAnim == i+1) { animButtonList[i].color = Color.white; } else { animButtonList[i].color = Color.gray; }
			}
		
		string spriteString;
		for (int i = 0; i < skinButtonList.Length; i++)
		{
			// Orc bodies use pips 4-7 instead of 0-3, while the stored CCSkin stays in 0-3.
			if (CCBody >= 12) { spriteString = "SwatchPips/" + (i+4).ToString(); skinButtonList[i].SetSprite(spriteString); } else { spriteString = "SwatchPips/" + i.ToString(); skinButtonList[i].SetSprite(spriteString); }
			
			if (CCSkin == i) { skinButtonList[i].scale = Vector3.one; } else { skinButtonList[i].scale = new Vector3(0.8f, 0.8f, 1f); }
			if (CCHue == i) { hueButtonList[i].scale = Vector3.one; } else { hueButtonList[i].scale = new Vector3(0.8f, 0.8f, 1f); }
		}
			
		// A piece that is already worn hides both its catalogue picture and its mannequin at 63 -
		// i, and turns off that mannequin's click, so each piece can be added only once.
		for (int i = 0; i < 64; i++)
		{
			mannequins[i].SetSprite(CCBody+306);
			catalogue[i].SetSprite(i*24+CCBody);
			catalogue[i].color = currentColor;
			if (outfitPieces.Contains(i))
			{
				mannequins[63-i].renderer.enabled = false;
				mannequins[63-i].GetComponent<tk2dUIItem>().enabled = false;
				catalogue[i].renderer.enabled = false;
			}
			else
			{
				mannequins[63-i].renderer.enabled = true;
				mannequins[63-i].GetComponent<tk2dUIItem>().enabled = true;
				catalogue[i].renderer.enabled = true;
			}
		}
		
		// All 40 rows are blanked and their buttons turned off first, so rows left over from a
		// longer list disappear.
		for (int i = 0; i < 40; i++)
		{
			listLabels[i].text = string.Empty;
			listLabels[i].renderer.enabled = false;
			listSwatches[i].color = Color.white;
			listSwatches[i].renderer.enabled = false;
			listSwatches[i].GetComponent<tk2dUIItem>().enabled = false;
			listUp[i].renderer.enabled = false;
			listUp[i].GetComponent<tk2dUIItem>().enabled = false;
			listDown[i].renderer.enabled = false;
			listDown[i].GetComponent<tk2dUIItem>().enabled = false;
			listDelete[i].renderer.enabled = false;
			listDelete[i].GetComponent<tk2dUIItem>().enabled = false;
		}
			
		foreach (TextMesh i in listLabels)
		{
			i.text = string.Empty;
			i.renderer.enabled = false;
		}
		
		foreach(tk2dSprite i in listSwatches)
		{
			i.color = Color.white;
			i.renderer.enabled = false;
		}
			
		if (outfitPieces.Count > 0)
		{
				// Centres the filled rows around row 20. Example: 6 pieces start at row 17 and
				// fill rows 17-22, while 40 pieces fill rows 0-39.
				int start = 20 - outfitPieces.Count/2;
				for (int i = 0; i < outfitPieces.Count; i++)
				{
						listLabels[start+i].text = outfitNames[outfitPieces[i]];
						listLabels[start+i].renderer.enabled = true;
					
						listSwatches[start+i].color = outfitColors[i];
						listSwatches[start+i].renderer.enabled = true;
						listSwatches[start+i].GetComponent<tk2dUIItem>().enabled = true;
					
						// The top row gets no up button and the bottom row no down button,
						// matching the bounds the swap handlers check.
						if (i > 0)
						{
								listUp[start+i].renderer.enabled = true;
								listUp[start+i].GetComponent<tk2dUIItem>().enabled = true;
						}
						else { listUp[start+i].renderer.enabled = false; }
						if (i < outfitPieces.Count-1)
						{
								listDown[start+i].renderer.enabled = true;
								listDown[start+i].GetComponent<tk2dUIItem>().enabled = true;
						}
						else { listDown[start+i].renderer.enabled = false; }
					
						listDelete[start+i].renderer.enabled = true;
						listDelete[start+i].GetComponent<tk2dUIItem>().enabled = true;
				}
		}
			
			// Same sprite id scheme as the base cell in EncodeToTexture. Hue 0 leaves the body
			// white, and hues 1-3 tint it.
			int num = CCBody+(CCSkin*51);
			actorBase.SetSprite(num);
			switch(CCHue)
			{
					default: actorBase.color = Color.white; break;
					case 1: actorBase.color = new Color(0.66f, 0.66f, 0.5f); break;
					case 2: actorBase.color = new Color(0.66f, 0.5f, 0.5f); break;
					case 3: actorBase.color = new Color(0.5f, 0.5f, 0.66f); break;
			}
			
			// Overlays are rebuilt from scratch. Each one gets a z of -40 + d and the same scale
			// and rotation as actorBase, and is parented to it so it follows the idle animation.
			foreach (tk2dSprite hat in outfitStack)
			{
					Destroy(hat.gameObject);
			}
			outfitStack = new List<tk2dSprite>();
			for (int d = 0; d < outfitPieces.Count; d++)
			{
					tk2dSprite overlay = sprite.MakeSprite("outfitStack"+d.ToString(), actorBase.transform.position + new Vector3(0f, 0f, -40+d), 1, outfitPieces[d]*24+CCBody, outfitColors[d], 1f);
					overlay.transform.localScale = actorBase.transform.localScale;
					overlay.transform.rotation = actorBase.transform.rotation;
					overlay.transform.parent = actorBase.transform;
					outfitStack.Add(overlay);
			}
	}
	
	/// <summary>
	/// Refreshes every text and gauge on the aptitude panel from the current stats. It also
	/// recomputes CCMove and CCCarry, which is why it runs after every stat change.
	/// </summary>
	private void UpdateLevelUpPanel()
	{
			LevelUpGameObject[0].GetComponent<TextMesh>().text = "Level " + (int) CCLevel;
		
			LevelUpGameObject[13].GetComponent<TextMesh>().text = "Unspent Points : " + CCPoints;
			// The proceed label brightens only at 0 points, the same condition
			// ButtonHandler_ProceedAptitude checks.
			if (CCPoints > 0)
			{
					LevelUpGameObject[13].GetComponent<TextMesh>().color = Color.white;
					GameObject.Find("Proceed").GetComponent<TextMesh>().color = Color.gray;
			}
			else
			{
					LevelUpGameObject[13].GetComponent<TextMesh>().color = Color.gray;
					GameObject.Find("Proceed").GetComponent<TextMesh>().color = Color.white;
			}
			
			// The refund label is white only while some points have been spent.
			if (CCPoints < BUPoints) { LevelUpGameObject[14].GetComponent<TextMesh>().color = Color.white; }
			else { LevelUpGameObject[14].GetComponent<TextMesh>().color = Color.gray; }
		
		// Skill tiers: a skill value's level is the first k where the value is below
		// refinedExpChart[k]. Example: 1 gives level 1, and 60 gives level 2. A value of 2600 or
		// more never breaks the loop and leaves level at 0.
		int[] refinedExpChart = {0, 50, 120, 280, 600, 1200, 2600};
		bool soundPlayed = false;
		
		for (int i = 0; i < 9; i++)
		{
			int j = 23 + (i*10);
			int level = 0;
			int expUntil = 0;
			// Block i multiplies a source (Force, Guile or Magic, chosen by i/3) by an approach
			// (Attack, Defense or Utility, chosen by i%3). This is the same 3x3 grid StatCascade
			// increments and the same pairs the labels at 21 + 10i show.
			switch(i)
			{
				case 0: expUntil = CCForce * CCAttack; break;
				case 1: expUntil = CCForce * CCDefense; break;
				case 2: expUntil = CCForce * CCUtility; break;
				case 3: expUntil = CCGuile * CCAttack; break;
				case 4: expUntil = CCGuile * CCDefense; break;
				case 5: expUntil = CCGuile * CCUtility; break;
				case 6: expUntil = CCMagic * CCAttack; break;
				case 7: expUntil = CCMagic * CCDefense; break;
				case 8: expUntil = CCMagic * CCUtility; break;
			}
			
			for (int k = 0; k < refinedExpChart.Length; k++)
			{
					if (expUntil < refinedExpChart[k])
					{
							level = k;
							break;
					}
			}
			
			if (level > 0)
			{
				// Shows progress through the current tier by shrinking the black cover over the
				// gauge. Example: value 85 is in tier 2 (70 wide), 35 in, so 50 percent, and the
				// cover's x scale becomes 0.25. Slot 23 + 10i holds the blackout sprite, which
				// SetupScene stores in that slot last.
				float lengthOfRange = refinedExpChart[level] - refinedExpChart[level-1];
				float lengthOfContext = expUntil - refinedExpChart[level-1];
				float expPercentage = lengthOfContext / lengthOfRange;
				LevelUpGameObject[j].GetComponent<tk2dSprite>().transform.localScale = new Vector3((1-expPercentage) * 0.5f, 0.5f, 1f);
				LevelUpGameObject[j].GetComponent<tk2dSprite>().color = Color.black;
			}
			else
			{
				LevelUpGameObject[j].GetComponent<tk2dSprite>().transform.localScale = new Vector3(0.5f, 0.5f, 1f);
				LevelUpGameObject[j].GetComponent<tk2dSprite>().color = Color.black;
			}
			
			// A tier of L lights pips 0 to L-2. Example: tier 3 lights two pips. A spark spawns
			// wherever a pip changes from sprite 97 to 109 in this pass, and the sound plays once
			// for all of them.
			for (int k = 0; k < 6; k++)
			{
					int ind = 24 + (i * 10) + k;
					tk2dSprite spr = LevelUpGameObject[ind].GetComponent<tk2dSprite>();
					int lastState = spr.spriteId;
					if (level > 0 && k < level-1) { spr.SetSprite(109); spr.color = Color.white; }
					else { spr.SetSprite(97); spr.color = Color.gray; }
					if (spr.spriteId == 109 && lastState == 97)
					{
							Instantiate(smallSpark, spr.transform.position + new Vector3(0f, 0f, -1f), Quaternion.identity);
							soundPlayed = true;
					}
			}
		}
		if (soundPlayed) { gaudio.PlaySFX(13, 0.6f, 1, 0, 0, 1); }
		
		// When guilty, the crime picks a personal-skill word. Otherwise the word is Innocent. The
		// criminal name is then added on a second line.
		string critname = ((criminal)CCCrime).ToString();
		if (CCGuilt)
		{
				switch(critname)
				{
						case "Murderer": case "Assaulter": case "Rioter": LevelUpGameObject[2].GetComponent<TextMesh>().text = "Violent"; break;
						case "Thief": case "Bandit": case "Racketeer": case "Profiteer": case "Extortionist": LevelUpGameObject[2].GetComponent<TextMesh>().text = "Frugal"; break;
						case "Heretic": case "Apostate": case "Blasphemer": case "Desecrator": LevelUpGameObject[2].GetComponent<TextMesh>().text = "Godless"; break;
						case "Miscegenator": case "Indecent": case "Buggerer": LevelUpGameObject[2].GetComponent<TextMesh>().text = "Impassioned"; break;
						case "Conspirator": case "Traitor": case "Deserter": case "Vandal": LevelUpGameObject[2].GetComponent<TextMesh>().text = "Detached"; break;
						case "Fraudster": case "Blackmailer": case "Forger": case "Quack": LevelUpGameObject[2].GetComponent<TextMesh>().text = "Opportunist"; break;
						case "Rapist": case "Kidnapper": case "Slaver": case "Abductor": LevelUpGameObject[2].GetComponent<TextMesh>().text = "Heartless"; break;
						case "Arsonist": case "Maledicus": case "Necromancer": case "Cannibal": LevelUpGameObject[2].GetComponent<TextMesh>().text = "Touched"; break;
				}
		}
		else { LevelUpGameObject[2].GetComponent<TextMesh>().text = "Innocent"; }

		// UpdatePanelHitTest parses the first line of this label as a skill enum name, ignoring
		// case, so every word written above must exist in that enum.
		if (LevelUpGameObject[2].GetComponent<TextMesh>().text == "Innocent")
				LevelUpGameObject[2].GetComponent<TextMesh>().text += "\nAlleged " + critname;
		else LevelUpGameObject[2].GetComponent<TextMesh>().text += "\n" + critname;

		LevelUpGameObject[15].GetComponent<TextMesh>().text = "Force" + "\n" + CCForce;
		LevelUpGameObject[16].GetComponent<TextMesh>().text = "Guile" + "\n" + CCGuile;
		LevelUpGameObject[17].GetComponent<TextMesh>().text = "Magic" + "\n" + CCMagic;
		LevelUpGameObject[18].GetComponent<TextMesh>().text = "Attack" + "\n" + CCAttack;
		LevelUpGameObject[19].GetComponent<TextMesh>().text = "Defense" + "\n" + CCDefense;
		LevelUpGameObject[20].GetComponent<TextMesh>().text = "Utility" + "\n" + CCUtility;
		
		LevelUpGameObject[21].GetComponent<TextMesh>().text = "Fight" + "\n" + CCForce * CCAttack;
		LevelUpGameObject[31].GetComponent<TextMesh>().text = "Guard" + "\n" + CCForce * CCDefense;
		LevelUpGameObject[41].GetComponent<TextMesh>().text = "Labour" + "\n" + CCForce * CCUtility;
		LevelUpGameObject[51].GetComponent<TextMesh>().text = "Hunt" + "\n" + CCGuile * CCAttack;
		LevelUpGameObject[61].GetComponent<TextMesh>().text = "Dodge" + "\n" + CCGuile * CCDefense;
		LevelUpGameObject[71].GetComponent<TextMesh>().text = "Thwart" + "\n" + CCGuile * CCUtility;
		LevelUpGameObject[81].GetComponent<TextMesh>().text = "Blast" + "\n" + CCMagic * CCAttack;
		LevelUpGameObject[91].GetComponent<TextMesh>().text = "Ward" + "\n" + CCMagic * CCDefense;
		LevelUpGameObject[101].GetComponent<TextMesh>().text = "Weave" + "\n" + CCMagic * CCUtility;
		
		// Example: with every stat at 1 the weighted sum is 1+2+1+2+1+1 = 8. No threshold is
		// reached, so HP is 8 + 15 = 23.
		int afterHPMax = CCAttack + (2*CCDefense) + CCUtility + (2*CCForce) + CCGuile + CCMagic;
		if (CCDefense * CCForce >= refinedExpChart[2]) { afterHPMax += (int)CCLevel; }
		if (CCUtility * CCForce >= refinedExpChart[5]) { afterHPMax += (int)CCLevel; }
		afterHPMax += 15;
		LevelUpGameObject[8].GetComponent<TextMesh>().text = "HP Maximum : " + afterHPMax;
		
		// Both values are reset before the bonuses are added, so repeated refreshes never stack
		// them. Example: Guile*Attack of 280 or more gives move 7.
		CCMove = 6;
		if (CCGuile * CCAttack >= refinedExpChart[3]) { CCMove++; }
		LevelUpGameObject[9].GetComponent<TextMesh>().text = "Move Rate : " + CCMove;
		
		CCCarry = 2;
		if (CCForce * CCUtility >= refinedExpChart[3]) { CCCarry++; }
		if (CCGuile * CCUtility >= refinedExpChart[2]) { CCCarry++; }
		if (CCMagic * CCUtility >= refinedExpChart[5]) { CCCarry++; }
		LevelUpGameObject[10].GetComponent<TextMesh>().text = "Carry Load : " + CCCarry;
	}
	
	/// <summary>
	/// Casts a ray from the main camera under the mouse and fills the readout according to the name
	/// of the object hit. hit_N click areas get the highlight and their skill text. "Skill N" pips,
	/// the personal-skill label and the alignment sprite each have their own text. Anything else
	/// shows the default hint.
	/// </summary>
	private void UpdatePanelHitTest()
	{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.name.Substring(0,3) == "hit")
			{
				highlight.enableEmission = true;
					int ind = System.Array.IndexOf(LevelUpGameObject, hit.collider.gameObject) - 120;
					// The highlight is placed at a fixed offset from the click area the mouse is
					// over.
					highlight.transform.position = LevelUpGameObject[120+ind].transform.position + new Vector3(18, -90f, 0f);
					switch(hit.collider.gameObject.name)
					{
						// The default branch covers hit_0.
						default: LevelUpGameObject[130].GetComponent<TextMesh>().text =
									"FIGHT improves your melee damage, and helps you cripple and kill your enemies faster.\n"+
									"Improving FIGHT grants 3hp.";
								break;
						case "hit_1": LevelUpGameObject[130].GetComponent<TextMesh>().text =
									"GUARD reduces incoming damage, and makes enemy attacks less effective.\n"+
									"Improving GUARD grants 4hp.";
								break;
						case "hit_2": LevelUpGameObject[130].GetComponent<TextMesh>().text =
									"LABOUR is used to perform strength or endurance-based tasks.\nRequires skill \"HARDWORKING\" to attempt. "+
									"Improving LABOUR grants 3hp."; break;
						case "hit_3": LevelUpGameObject[130].GetComponent<TextMesh>().text =
									"HUNT improves the frequency and power of critical hits with both weapons and magic,\n"+
									"as well as improving your combat initiative. Improving HUNT grants 2hp."; break;
						case "hit_4": LevelUpGameObject[130].GetComponent<TextMesh>().text =
									"DODGE is used to entirely avoid damage from both weapons and magic, and improves combat initiative. \n"+
									"Improving DODGE grants 3hp."; break;
						case "hit_5": LevelUpGameObject[130].GetComponent<TextMesh>().text =
									"THWART is used to perform tasks requiring dexterity and improvisation, and improves combat initiative. \n"+
									"Requires skill \"CRAFTY\" to attempt. Improving THWART grants 2hp."; break;
						case "hit_6": LevelUpGameObject[130].GetComponent<TextMesh>().text =
									"BLAST spells attack from a range and apply status effects to both enemies and allies.\nImproving BLAST grants 2hp."; break;
						case "hit_7": LevelUpGameObject[130].GetComponent<TextMesh>().text =
									"WARD is used to resist and counter offensive magic, and WARD spells heal and invigorate allies.\nImproving WARD grants 3hp."; break;
						case "hit_8": LevelUpGameObject[130].GetComponent<TextMesh>().text =
									"WEAVE is used to perform magical or academic tasks. \nRequires skill \"RITUALIST\" to attempt. "+
									"Improving WEAVE grants 2hp."; break;
					}
			}
			else if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.name.Substring(0,3) == "Ski")
			{
				// Pip objects are named "Skill N", so the text from character 6 onward is the
				// number. Example: "Skill 13" gives 13, which is turned into a skill through the
				// two enums' names.
				highlight.enableEmission = false;
					int ind = int.Parse(hit.collider.gameObject.name.Substring(6, hit.collider.gameObject.name.Length - 6));
					string skillString = ((skillname)ind).ToString();
					skill skillThing = (skill)System.Enum.Parse(typeof(skill), skillString, true);
					LevelUpGameObject[130].GetComponent<TextMesh>().text = MapExplore.LookupSkillDescription(skillThing);
			}
			else if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.name == "PersonalSkill")
			{
					// Uses the first line of the personal-skill label, for example "Violent", as
					// the skill name.
					highlight.enableEmission = false;
					string skillString = LevelUpGameObject[2].GetComponent<TextMesh>().text.Split('\n')[0];
					skill skillThing = (skill)System.Enum.Parse(typeof(skill), skillString, true);
					LevelUpGameObject[130].GetComponent<TextMesh>().text = MapExplore.LookupSkillDescription(skillThing);
			}
			else if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.name == "Alignment")
			{
					// The alignment sprite id set in SetupScene is 120 by default, 121 when CCPlea
					// is set, and 122 when guilty but not pleading guilty. Id 120 falls to the
					// default text here.
					highlight.enableEmission = false;
					string dat = string.Empty;
					switch(LevelUpGameObject[1].GetComponent<tk2dSprite>().spriteId)
					{
						default: dat = "Lawful\nYou understand the value of rules, and actively follow and respect them.\nYou are not comfortable in close company with lawless criminals."; break;
						case 121: dat = "Neutral\nYou understand that rules are subject to interpretation, and not necessarily iron-clad.\nYou can get along with just about anybody, with a little effort."; break;
						case 122: dat = "Chaotic\nYou understand the meaninglessness of rules, and act on your own conscience.\nYou are not comfortable in close company with law-abiding sheep."; break;
					}
					LevelUpGameObject[130].GetComponent<TextMesh>().text = dat;
			}
			else
			{
				highlight.enableEmission = false;
					LevelUpGameObject[130].GetComponent<TextMesh>().text = "You can gain up to two skills at first level, either in the same trait, or in two traits that share an axis.\n"+
						"You will have more points to spend each time you gain a level.";
			}
	}
	
	#region Coroutines
        /// <summary>
        /// Runs until it is stopped, posing actorBase every 0.05 s according to CCAnim. The pose is
        /// worked out from the resting offset to the parent, captured once at the start, plus three
        /// sine phases. It pauses while the roster list is shown.
        /// </summary>
        IEnumerator AnimateSprites()
		{
				Vector3 origLoc = actorBase.transform.position - actorBase.transform.parent.transform.position;
				while (true)
				{
						if (!showFileList)
						{
								Vector3 loc;
								// Once SetupScene unparents actorBase after the appearance step,
								// the pose is anchored at the screen's half-width instead of the
								// panel.
								if (actorBase.transform.parent == null) { loc = new Vector3(screenhalf.x, 0, 50) + origLoc; }
								else { loc = actorBase.transform.parent.transform.position + origLoc; }
							
								// The three timers advance at 8, 12 and 16 units per second,
								// giving slow, mid and fast waves, each with a companion offset by
								// 90.
								timer[0] = (timer[0] + Time.deltaTime * 8f) % 360;
								float slowSin = Mathf.Sin(timer[0]);
								float slowSinOff = Mathf.Sin((timer[0] + 90f) % 360);
							
								timer[1] = (timer[1] + Time.deltaTime * 12f) % 360;
								float midSin = Mathf.Sin(timer[1]);
								float midSinOff = Mathf.Sin((timer[1] + 90f) % 360);
							
								timer[2] = (timer[2] + Time.deltaTime * 16f) % 360;
								float fastSin = Mathf.Sin(timer[2]);
								float fastSinOff = Mathf.Sin((timer[2] + 90f) % 360);
							
								// Every case keeps a negative y scale, which mirrors the sprite
								// vertically to suit the scene's downward y.
								switch(CCAnim)
								{
									default:
											actorBase.transform.position = loc + new Vector3(0.5f, 0.5f, 0f);
											actorBase.transform.rotation = Quaternion.identity;
											actorBase.transform.localScale = new Vector3(1f, -1f, 1f);
											break;
									case 1: // sway
											actorBase.transform.rotation = Quaternion.identity * Quaternion.Euler(0, 0, midSin*0.5f);
											actorBase.transform.position = loc + new Vector3(midSinOff*1.5f, 0, 0);
											actorBase.transform.localScale = new Vector3(1.02f-Mathf.Abs(midSinOff)*0.02f, (1.02f+Mathf.Abs(midSinOff)*0.02f)*-1f, 1);
										break;
									case 2: // breathe
											actorBase.transform.position = loc;
											actorBase.transform.rotation = Quaternion.identity;
											actorBase.transform.localScale = new Vector3(1.03f+slowSinOff*0.03f, (1.03f-slowSin*0.03f)*-1f, 1);
										break;
									case 3: // shiver
											actorBase.transform.position = loc + new Vector3(fastSin*2, Mathf.Abs(fastSin)*2, 0);
											actorBase.transform.rotation = Quaternion.identity;
											actorBase.transform.localScale = new Vector3(1.02f+Mathf.Abs(fastSin)*0.02f, (1.02f-Mathf.Abs(fastSin)*0.02f)*-1f, 1);
										break;
									case 4: // hyperventilate
											actorBase.transform.position = loc;
											actorBase.transform.rotation = Quaternion.identity * Quaternion.Euler(0, 0, fastSin*-1f);
											actorBase.transform.localScale = new Vector3(1.02f-Mathf.Abs(fastSinOff)*0.02f, (1.03f+Mathf.Abs(fastSinOff)*0.03f)*-1f, 1);
										break;
									case 5: // tremble
											// Only values beyond ±18 of the uniform ±20 range
											// survive. That is about one frame in ten, so the
											// figure twitches now and then instead of jittering
											// all the time.
											float rnd = Random.Range(-20f, 20f);
											if (Mathf.Abs(rnd) <= 18f) { rnd = 0; }
											actorBase.transform.position = loc + new Vector3(rnd/10*fastSin, rnd/10*slowSin, 0);
											actorBase.transform.rotation = Quaternion.identity;
											actorBase.transform.localScale = new Vector3(1f, -1f, 1);
										break;
									case 6: // hover
											actorBase.transform.position = loc;
											actorBase.transform.rotation = Quaternion.identity;
											actorBase.transform.localScale = new Vector3(1.02f-Mathf.Abs(fastSin)*0.02f, (1.03f+Mathf.Abs(fastSin)*0.03f)*-1f, 1);
										break;
									case 7: // wobble
											actorBase.transform.position = loc + new Vector3(slowSinOff*2, 0f, 0);
											actorBase.transform.rotation = Quaternion.identity * Quaternion.Euler(0, 0, slowSin);
											actorBase.transform.localScale = new Vector3(1.02f-fastSinOff*0.02f, (1.02f+fastSinOff*0.02f)*-1, 1);
										break;
									case 8: // grow
											actorBase.transform.rotation = Quaternion.identity * Quaternion.Euler(0, 0, slowSinOff);
											actorBase.transform.localScale = new Vector3(1.02f+slowSinOff*0.02f, (1.02f-slowSin*0.02f)*-1f, 1);
										break;
									case 9: // reel
											// Alpha swings between 0.8 and 1.2 with the mid wave.
											actorBase.color = new Color(actorBase.color.r, actorBase.color.g, actorBase.color.b, 1-(midSin*0.2f));
											actorBase.transform.position = loc + new Vector3(fastSinOff*2, slowSin*-8-4, 0);
											actorBase.transform.rotation = Quaternion.identity;
											actorBase.transform.localScale = new Vector3(1.05f+fastSin*0.1f, (0.98f-slowSin*0.06f)*-1f, 1f);
										break;
								}
								// The chosen scale is doubled at the end, so every pose is drawn
								// at twice its size.
								actorBase.transform.localScale = actorBase.transform.localScale * 2;
						}
						yield return new WaitForSeconds(0.05f);
				}
		}
	
	/// <summary>
	/// The whole creation flow in order: fade in, then appearance, name, allegation, plea, guilt,
	/// aptitude and personality, then save and fade out. Each panel follows the same pattern. It is
	/// built off-screen at x = width + half and slid in with SmoothStep over about one second. Then
	/// ready is set, the coroutine waits for nextStep, clears ready, slides the panel out and
	/// destroys it.
	/// </summary>
	IEnumerator SetupScene()
	{
			gaudio.PlayMusic(musicIndex);
		
			// Builds a screen-sized quad, two triangles over four corners. The same quad is made
			// three times at z 100, 90 and 1, for the background, overlay and blackout materials.
			Vector3[] meshVerts = new Vector3[4];
			meshVerts[0] = new Vector3(0, -1, 100); // top-left vertex
			meshVerts[1] = new Vector3(Screen.width, -1, 100); // top-right vertex
			meshVerts[2] = new Vector3(0, Screen.height, 100); // bottom-left vertex
			meshVerts[3] = new Vector3(Screen.width, Screen.height, 100); // bottom-right vertex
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
			meshUVs[0] = new Vector2(0f, 1f);
			meshUVs[1] = new Vector2(1f, 1f);
			meshUVs[2] = new Vector2(0f, 0f);
			meshUVs[3] = new Vector2(1f, 0f);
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
			go.renderer.material = bgMat;
			backgroundMF.mesh = mesh; 
		
			meshVerts = new Vector3[4];
			meshVerts[0] = new Vector3(0, -1, 90); // top-left vertex
			meshVerts[1] = new Vector3(Screen.width, -1, 90); // top-right vertex
			meshVerts[2] = new Vector3(0, Screen.height, 90); // bottom-left vertex
			meshVerts[3] = new Vector3(Screen.width, Screen.height, 90); // bottom-right vertex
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
			meshUVs[0] = new Vector2(0f, 1f);
			meshUVs[1] = new Vector2(1f, 1f);
			meshUVs[2] = new Vector2(0f, 0f);
			meshUVs[3] = new Vector2(1f, 0f);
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
		
			go = new GameObject("TitleOverlay");
			MeshFilter overlayMF = go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			go.renderer.material = olMat;
			overlayMF.mesh = mesh;
		
			meshVerts = new Vector3[4];
			meshVerts[0] = new Vector3(0, -1, 1); // top-left vertex
			meshVerts[1] = new Vector3(Screen.width, -1, 1); // top-right vertex
			meshVerts[2] = new Vector3(0, Screen.height, 1); // bottom-left vertex
			meshVerts[3] = new Vector3(Screen.width, Screen.height, 1); // bottom-right vertex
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
			meshUVs[0] = new Vector2(0f, 1f);
			meshUVs[1] = new Vector2(1f, 1f);
			meshUVs[2] = new Vector2(0f, 0f);
			meshUVs[3] = new Vector2(1f, 0f);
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
			go.AddComponent<MeshRenderer>();
			go.renderer.material = boMat;
			blackoutMF.mesh = mesh;
		
			// The blackout starts opaque and, after one second, loses 0.1 alpha per step of about
			// 1/60 s, so it clears in ten steps.
			boMat.color = Color.black;
			float fadeSpeed = 0.1f;
			Color workCol = Color.black;
		
			yield return new WaitForSeconds(1f);
		
			while (boMat.color != Color.clear)
			{
					workCol = boMat.color;
					workCol = new Color(0, 0, 0, workCol.a-fadeSpeed);
					boMat.color = workCol;
					yield return new WaitForSeconds(0.0166666666666667f);
			}
			boMat.color = Color.clear;
			
			string str = string.Empty;
			
			int scrollTextWidth = 1000;
			Vector3 scrollTextPosition = new Vector3(250, 20, 80);
			
			TextMesh scrollText = new TextMesh();
			GameObject CCPanel = new GameObject();
			// Panels start one full screen width to the right of their resting x, so they slide in
			// from off-screen.
			CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
			scrollText = PGUI.MakeLabel(string.Empty, Vector3.zero, string.Empty, 1, 1, false);
			scrollText.transform.parent = CCPanel.transform;
		
			TextMesh tm = PGUI.MakeLabel("label", CCPanel.transform.position + new Vector3(0f, 10f, -40f), "Create your appearance", 2, 500, false, TextAnchor.UpperCenter);
			tm.color = Color.gray;
			tm.transform.parent = CCPanel.transform;
		
			// actorBase and the spotlight are parented to the panel so they slide with it.
			// actorBase is unparented after this step so it stays on screen.
			actorBase = sprite.MakeSprite("spriteBase", CCPanel.transform.position + new Vector3(-520f, 610f, 0f), 0, 0, Color.white, 2);
			actorBase.transform.parent = CCPanel.transform;
			spotLight = sprite.MakeSprite("Spotlight", CCPanel.transform.position + new Vector3(-520f, 642f, 1), 7, 298, new Color(1f, 1f, 1f, 0.5f), 1);
			spotLight.transform.parent = CCPanel.transform;
					
			tm = PGUI.MakeLabel("ClearOutfit", CCPanel.transform.position + new Vector3(-610f, 680f, 0f), "Clear Outfit", 2, 120, false);
			tm.gameObject.AddComponent<tk2dButton>().targetScale = 1f;
			tm.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_ClearOutfit;
			tm.transform.parent = CCPanel.transform;
			
			tm = PGUI.MakeLabel("LoadOutfit", CCPanel.transform.position + new Vector3(-380f, 680f, 0f), "Load Outfit", 2, 120, false);
			tm.gameObject.AddComponent<tk2dButton>().targetScale = 1f;
			tm.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_LoadOutfit;
			tm.transform.parent = CCPanel.transform;
		
			tm = PGUI.MakeLabel("Proceed", CCPanel.transform.position + new Vector3(450f, 10f, 0f), "Next Step", 2, 150, false);
			tm.gameObject.AddComponent<tk2dButton>().targetScale = 1f;
			tm.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_Proceed;
			tm.transform.parent = CCPanel.transform;
		
			tm = PGUI.MakeLabel("label", CCPanel.transform.position + new Vector3(-630f, 10f, 0f), "Body Type", 2, 500, false, TextAnchor.UpperLeft);
			tm.color = Color.gray;
			tm.transform.parent = CCPanel.transform;
			
			// Text buttons are laid out three per line, 80 units apart and 20 units between lines.
			int perLine = 3;
			int width = 80;
			int height = 20;
		
			tk2dUIItem[] gps = new tk2dUIItem[6];
			
			for (int i = 0; i < 6; i++)
			{
				gps[i] = MakeTextButton(CCPanel.transform.position + new Vector3(-610f+(i%perLine)*width, 40f+(i/perLine)*height, 0f), "Man"+i.ToString(), 1f, CCPanel);
				bodyButtonList[i] = gps[i].GetComponent<TextMesh>();
			}
			
			gps[0].OnClickUIItem += ButtonHandler_bodyButton0;
			gps[1].OnClickUIItem += ButtonHandler_bodyButton1;
			gps[2].OnClickUIItem += ButtonHandler_bodyButton2;
			gps[3].OnClickUIItem += ButtonHandler_bodyButton3;
			gps[4].OnClickUIItem += ButtonHandler_bodyButton4;
			gps[5].OnClickUIItem += ButtonHandler_bodyButton5;
			
			gps = new tk2dUIItem[6];
			for (int i = 0; i < 6; i++)
			{
				gps[i] = MakeTextButton(CCPanel.transform.position + new Vector3(-610f+(i%perLine)*width, 80f+(i/perLine)*height, 0f), "Wom"+i.ToString(), 1f, CCPanel);
				bodyButtonList[i+6] = gps[i].GetComponent<TextMesh>();
			}
					
			gps[0].OnClickUIItem += ButtonHandler_bodyButton6;
			gps[1].OnClickUIItem += ButtonHandler_bodyButton7;
			gps[2].OnClickUIItem += ButtonHandler_bodyButton8;
			gps[3].OnClickUIItem += ButtonHandler_bodyButton9;
			gps[4].OnClickUIItem += ButtonHandler_bodyButton10;
			gps[5].OnClickUIItem += ButtonHandler_bodyButton11;
			
			gps = new tk2dUIItem[12];
			for (int i = 0; i < 12; i++)
			{
				gps[i] = MakeTextButton(CCPanel.transform.position + new Vector3(-610f+(i%perLine)*width, 120f+(i/perLine)*height, 0f), "Orc"+i.ToString(), 1f, CCPanel);
				bodyButtonList[i+12] = gps[i].GetComponent<TextMesh>();
			}
					
			gps[0].OnClickUIItem += ButtonHandler_bodyButton12;
			gps[1].OnClickUIItem += ButtonHandler_bodyButton13;
			gps[2].OnClickUIItem += ButtonHandler_bodyButton14;
			gps[3].OnClickUIItem += ButtonHandler_bodyButton15;
			gps[4].OnClickUIItem += ButtonHandler_bodyButton16;
			gps[5].OnClickUIItem += ButtonHandler_bodyButton17;
			gps[6].OnClickUIItem += ButtonHandler_bodyButton18;
			gps[7].OnClickUIItem += ButtonHandler_bodyButton19;
			gps[8].OnClickUIItem += ButtonHandler_bodyButton20;
			gps[9].OnClickUIItem += ButtonHandler_bodyButton21;
			gps[10].OnClickUIItem += ButtonHandler_bodyButton22;
			gps[11].OnClickUIItem += ButtonHandler_bodyButton23;
			
			tm = PGUI.MakeLabel("label", CCPanel.transform.position + new Vector3(-630f, 200f, 0f), "Skintone", 2, 500, false, TextAnchor.UpperLeft);
			tm.color = Color.gray;
			tm.transform.parent = CCPanel.transform;
			skinButtonList[0] = MakeButton(CCPanel.transform.position + new Vector3(-585f, 243f, 0f), "SwatchPips/0", 284, CCPanel).GetComponent<tk2dSprite>();
			skinButtonList[0].GetComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_skinButton0;
			skinButtonList[1] = MakeButton(CCPanel.transform.position + new Vector3(-535f, 243f, 0f), "SwatchPips/1", 285, CCPanel).GetComponent<tk2dSprite>();
			skinButtonList[1].GetComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_skinButton1;
			skinButtonList[2] = MakeButton(CCPanel.transform.position + new Vector3(-485f, 243f, 0f), "SwatchPips/2", 286, CCPanel).GetComponent<tk2dSprite>();
			skinButtonList[2].GetComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_skinButton2;
			skinButtonList[3] = MakeButton(CCPanel.transform.position + new Vector3(-435f, 243f, 0f), "SwatchPips/3", 287, CCPanel).GetComponent<tk2dSprite>();
			skinButtonList[3].GetComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_skinButton3;
			
			tm = PGUI.MakeLabel("label", CCPanel.transform.position + new Vector3(-630f, 260f, 0f), "Skin Hue", 2, 500, false, TextAnchor.UpperLeft);
			tm.color = Color.gray;
			tm.transform.parent = CCPanel.transform;
			hueButtonList[0] = MakeButton(CCPanel.transform.position + new Vector3(-585f, 303f, 0f), "SwatchPips/8", 292, CCPanel).GetComponent<tk2dSprite>();
			hueButtonList[0].GetComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_skinButton8;
			hueButtonList[1] = MakeButton(CCPanel.transform.position + new Vector3(-535f, 303f, 0f), "SwatchPips/9", 293, CCPanel).GetComponent<tk2dSprite>();
			hueButtonList[1].GetComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_skinButton9;
			hueButtonList[2] = MakeButton(CCPanel.transform.position + new Vector3(-485f, 303f, 0f), "SwatchPips/10", 294, CCPanel).GetComponent<tk2dSprite>();
			hueButtonList[2].GetComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_skinButton10;
			hueButtonList[3] = MakeButton(CCPanel.transform.position + new Vector3(-435f, 303f, 0f), "SwatchPips/11", 295, CCPanel).GetComponent<tk2dSprite>();
			hueButtonList[3].GetComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_skinButton11;
			
			tm = PGUI.MakeLabel("label", CCPanel.transform.position + new Vector3(-630f, 320f, 0f), "Idle Animation", 2, 500, false, TextAnchor.UpperLeft);
			tm.color = Color.gray;
			tm.transform.parent = CCPanel.transform;

			gps = new tk2dUIItem[9];
			for (int i = 0; i < 9; i++)
			{
				gps[i] = MakeTextButton(CCPanel.transform.position + new Vector3(-610f+(i%perLine)*width, 350f+(i/perLine)*height, 0f), "Anim"+i.ToString(), 1f, CCPanel);
				animButtonList[i] = gps[i].GetComponent<TextMesh>();
			}
					
			gps[0].OnClickUIItem += ButtonHandler_animButton0;
			gps[1].OnClickUIItem += ButtonHandler_animButton1;
			gps[2].OnClickUIItem += ButtonHandler_animButton2;
			gps[3].OnClickUIItem += ButtonHandler_animButton3;
			gps[4].OnClickUIItem += ButtonHandler_animButton4;
			gps[5].OnClickUIItem += ButtonHandler_animButton5;
			gps[6].OnClickUIItem += ButtonHandler_animButton6;
			gps[7].OnClickUIItem += ButtonHandler_animButton7;
			gps[8].OnClickUIItem += ButtonHandler_animButton8;
			
			// The 40 layer rows are 16 units apart. Each row has a label, a colour swatch, up and
			// down buttons and a delete button, and each button is wired to the handler that maps
			// its row back to a list index.
			for (int i = 0; i < 40; i++)
			{
					int next = 8;
					listLabels[i] = PGUI.MakeLabel("layer"+i.ToString(), CCPanel.transform.position + new Vector3(-360f, next+16*i, 0f), "KnuckleGlove Right", 1, 100, false);
					listLabels[i].transform.parent = CCPanel.transform;
					listSwatches[i] = sprite.MakeSprite("swatch", CCPanel.transform.position + new Vector3(-380f, next+16*i, 0f), 9, 225, Color.white, 1f);
					listSwatches[i].gameObject.AddComponent<tk2dButton>().targetScale = 1f;
					listSwatches[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_RecolorSlot;
					listSwatches[i].transform.parent = CCPanel.transform;
					listUp[i] = sprite.MakeSprite("upButton", CCPanel.transform.position + new Vector3(-232f, next+16*i, 0f), 9, 281, Color.white, 1f);
					listUp[i].gameObject.AddComponent<tk2dButton>().targetScale = 1f;
					listUp[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_SwapWithPrevious;
					listUp[i].transform.parent = CCPanel.transform;
					listDown[i] = sprite.MakeSprite("downButton", CCPanel.transform.position + new Vector3(-216f, next+16*i, 0f), 9, 309, Color.white, 1f);
					listDown[i].gameObject.AddComponent<tk2dButton>().targetScale = 1f;
					listDown[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_SwapWithNext;
					listDown[i].transform.parent = CCPanel.transform;
					listDelete[i] = sprite.MakeSprite("deleteButton", CCPanel.transform.position + new Vector3(-200f, next+16*i, 0f), 9, 337, Color.white, 1f);
					listDelete[i].gameObject.AddComponent<tk2dButton>().targetScale = 1f;
					listDelete[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_ClearSlot;
					listDelete[i].transform.parent = CCPanel.transform;
			}
		
		// Swatches 0-39 form a 10x4 block. Swatches 40-79 are shifted 240 right and 96 up, so they
		// sit beside it on the same rows. Example: i = 45 lands at x 480, y 70.
		for(int i = 0; i < 80; i++)
		{
					paletteSwatches[i] = sprite.MakeSprite("palette", CCPanel.transform.position + new Vector3(120+(i%10)*24+((i/40)*240), 70+(i/10)*24+((i/40)*-96), 0), 9, 796+i, Color.white, 1f);
					paletteSwatches[i].scale = new Vector3(1.5f, 1.5f, 1f);
					paletteSwatches[i].transform.parent = CCPanel.transform;
					tk2dButton workbut = paletteSwatches[i].gameObject.AddComponent<tk2dButton>();
					workbut.targetScale = 1f;
					paletteSwatches[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_ReturnSelf;
		}
			
			paletteCursor = sprite.MakeAnimatedSprite("paletteCursor", paletteSwatches[0].transform.position + new Vector3(0, 0, -1), "SquareCursor", 1.5f);
			paletteCursor.transform.parent = CCPanel.transform;
		
			// Mannequins run right to left, 12 per row, 68 wide and 112 tall. The last four,
			// 60-63, are pulled 544 further left. Example: i = 60 sits at x 16, y 20.
			for (int i = 0; i < 64; i++)
			{
				int boost = 544;
				if (i < 60) { boost = 0; }
					mannequins[i] = sprite.MakeSprite("mannequin", CCPanel.transform.position + new Vector3(560-68*(i%12)-boost, 580-112*(i/12), 0), 0, 306+CCBody, Color.white, 1);
					mannequins[i].transform.parent = CCPanel.transform;
					mannequins[i].gameObject.AddComponent<tk2dButton>().targetScale = 1f;
					mannequins[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_ReturnSelfMannequin;
			}
			
			for (int i = 0; i < 64; i++)
			{
					// Catalogue picture i is drawn over mannequin 63 - i, the slot that adds piece
					// i.
					catalogue[i] = sprite.MakeSprite("catalogue", mannequins[63-i].transform.position + new Vector3(40f, 106f, -10f), 1, i*24+CCBody, currentColor, 1);
					catalogue[i].transform.parent = CCPanel.transform;
			}
		
			if(Directory.Exists(Application.dataPath + "/../Roster"))
			{
					existingCharacterList = Directory.GetFiles(Application.dataPath + "/../Roster");
			}
			else
			{
					Directory.CreateDirectory(Application.dataPath + "/../Roster");
					existingCharacterList = new string[0];
			}
		
			CharacterListLabels = new TextMesh[existingCharacterList.Length];
			List<string> hold = new List<string>();
			// Only files ending in png, in any case, are kept for the roster list.
			foreach(string s in existingCharacterList) { if (s.Substring(s.Length-3, 3).ToLower() == "png") { hold.Add(s); } }
			existingCharacterList = new string[hold.Count];
			for (int i = 0; i < hold.Count; i++) { existingCharacterList[i] = hold[i]; }
		
			int perColumn = 40;
			int columnWidth = 240;
			int goUntil = existingCharacterList.Length;
			// At most 200 saved characters get a label, in five columns of 40. The labels sit from
			// y 730 down, below the visible panel, and come into view when the panel slides up
			// 720.
			if (existingCharacterList.Length > 200) { goUntil = 200; }
			for (int i = 0; i < goUntil; i++)
			{
				string[] words = existingCharacterList[i].Split('/', '\\');
				// Strips the 4-character ".png".
				string writename = words[words.Length-1].Substring(0, words[words.Length-1].Length-4);
				CharacterListLabels[i] = PGUI.MakeLabel("charlist", CCPanel.transform.position + new Vector3(-630f+((i/perColumn)*columnWidth), 730+((i%perColumn)*16), 0f), writename, 1, 100, false);
				CharacterListLabels[i].gameObject.AddComponent<tk2dButton>().targetScale = 1f;
				CharacterListLabels[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_LoadThisOutfit;
				CharacterListLabels[i].transform.parent = CCPanel.transform;
			}
			
			tm = PGUI.MakeLabel("cancel", CCPanel.transform.position + new Vector3(-630f, 1400f, 0f), "Cancel", 2, 100, false);
			tm.gameObject.AddComponent<tk2dButton>().targetScale = 1f;
			tm.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_LoadOutfitCancel;
			tm.transform.parent = CCPanel.transform;
			
			tm = PGUI.MakeLabel("warning", CCPanel.transform.position + new Vector3(630f, 1416f, 0f), "Roster limit is 200", 1, 100, false, TextAnchor.UpperRight);
			tm.transform.parent = CCPanel.transform;
		
			UpdateCharacterCreation();
			
			// slide panel out
			int start = (int)(Screen.width + screenhalf.x);
			// Slides the panel in. Phase grows by frame time until it reaches 1, so the move takes
			// about a second whatever the frame rate.
			int end = (int)screenhalf.x;
			float phase = 0f;
			ready = false;
			while (phase < 1f)
			{
				int pos = (int)Mathf.SmoothStep(start, end, phase);
				CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
				phase += Time.deltaTime;
				yield return new WaitForSeconds(0);
			}
		
		// The idle animation starts only once the panel has stopped, and input opens after that.
		StartCoroutine(AnimateSprites());
		Destroy(scrollText.gameObject);
		ready = true;
		bool oldShowFileList = showFileList;
		Vector3 originalPosition = CCPanel.transform.position;
		// Watches for changes to showFileList and starts a quarter-second slide each time. Showing
		// the list moves the panel up 720, and hiding it returns the panel to where it rested.
		while (!nextStep)
		{
				if (oldShowFileList != showFileList)
				{
						if (showFileList)
						{
								Vector3 target = CCPanel.transform.position + new Vector3(0f, -720f, 0f);
								StartCoroutine(SlideGameObject(CCPanel, CCPanel.transform.position, target, 0.25f));
						}
						else
						{
								StartCoroutine(SlideGameObject(CCPanel, CCPanel.transform.position, originalPosition, 0.25f));
						}
				}
				oldShowFileList = showFileList;
				yield return new WaitForSeconds(0.0166666666666667f);
		}
		nextStep = false;
		
		start = (int)(screenhalf.x);
		end = (int)(Screen.width + screenhalf.x);
		// Unparented so the figure and spotlight stay behind while the panel slides off.
		actorBase.transform.parent = null;
		spotLight.transform.parent = null;
		ready = false;
		phase = 0;
		while (phase < 1f)
		{
				int pos = (int)Mathf.SmoothStep(start, end, phase);
				CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
				phase += Time.deltaTime;
				yield return new WaitForSeconds(0);
		}
		
		str = "State your name.";
		scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, str, 2, scrollTextWidth, true);
		StartCoroutine(ScrollText(scrollText));
		while (textScrolling) { yield return new WaitForSeconds(0); }
		Destroy(CCPanel);
		// CLOSE PANEL
		CCPanel = new GameObject("CCPANEL");
		// A new panel object is made for the naming step, since the previous one has just been
		// destroyed.
		CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
		
		inputTextField = PGUI.MakeLabel("NameLabel", CCPanel.transform.position + new Vector3(0f, 300f, 0f), CCName, 2, 500, false, TextAnchor.UpperCenter);
		inputTextField.alignment = TextAlignment.Center;
		inputTextField.transform.parent = CCPanel.transform;
		// Two bracket sprites sit just outside the name's rendered width. The loop below moves
		// them as the name changes.
		tk2dSprite left = sprite.MakeSprite("left", inputTextField.transform.position + new Vector3((inputTextField.renderer.bounds.size.x+16f)*-0.5f, 16f, 0f), 7, 64, Color.white, 1f);
		left.transform.parent = CCPanel.transform;
		tk2dSprite right = sprite.MakeSprite("left", inputTextField.transform.position + new Vector3((inputTextField.renderer.bounds.size.x+16f)*0.5f, 16f, 0f), 7, 65, Color.white, 1f);
		right.transform.parent = CCPanel.transform;
		
		tm = PGUI.MakeLabel("Proceed", CCPanel.transform.position + new Vector3(300f, 10f, 0f), "Submit this Name", 2, 150, false);
		tm.gameObject.AddComponent<tk2dButton>().targetScale = 1f;
		tm.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_FinishedNaming;
		tm.transform.parent = CCPanel.transform;
			
		// slide panel out
		start = (int)(Screen.width + screenhalf.x);
		end = (int)screenhalf.x;
		ready = false;
		phase = 0f;
		while (phase < 1f)
		{
			int pos = (int)Mathf.SmoothStep(start, end, phase);
			CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0);
		}
		ready = true;
		inputName = true;
		
		while (!nextStep)
		{
			// A rejected name shows the warning text and lets it finish scrolling. badname is then
			// cleared so the warning runs once per rejection.
			if (badname)
			{
				Destroy(scrollText.gameObject);
				str = "\"There is a notorious bastard by that name. Add a surname or choose another.\"\n\n"+
						"This name may be in use by an important character, or may be the name of someone "+
						"already involved in one of your save files.";
				scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition+new Vector3(0f, 30f, 0f), str, 2, 500, true);
				StartCoroutine(ScrollText(scrollText));
				while (textScrolling)
				{
						yield return new WaitForSeconds(0f);
				}
				badname = false;
			}
			
			left.transform.position = inputTextField.transform.position + new Vector3((inputTextField.renderer.bounds.size.x+16f)*-0.5f, 16f, 0f);
			right.transform.position = inputTextField.transform.position + new Vector3((inputTextField.renderer.bounds.size.x+16f)*0.5f, 16f, 0f);
			// Removes everything but ASCII letters, then drops trailing letters until the rendered
			// name is at most 300 units wide.
			CCName = Regex.Replace(CCName, "[^a-zA-Z]", string.Empty);
			while (inputTextField.renderer.bounds.size.x > 300f)
			{
					CCName = CCName.Substring(0, CCName.Length-1);
					inputTextField.text = CCName;
			}
			yield return new WaitForSeconds(0.0166666666666667f);
		}
		inputName = false;
		
		ready = false;
		nextStep = false;
		scrollText.transform.parent = CCPanel.transform;
		// The name label moves to the camera beside the figure, so it stays visible when the
		// naming panel is destroyed.
		inputTextField.transform.parent = cam.transform;
		inputTextField.transform.position = actorBase.transform.position + new Vector3(30f, 60f, 0f);
		
		// scroll panel off
		end = (int)(Screen.width + screenhalf.x);
		// Slides the naming panel off. This one starts at half-width and ends off-screen, the
		// reverse of a slide in.
		start = (int)screenhalf.x;
		phase = 0f;
		while (phase < 1f)
		{
			int pos = (int)Mathf.SmoothStep(start, end, phase);
			CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0);
		}
		Destroy(CCPanel);
		str = "Choose the allegation.";
		scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, str, 2, scrollTextWidth, true);
		StartCoroutine(ScrollText(scrollText));
		while (textScrolling) { yield return new WaitForSeconds(0); }
		Destroy(CCPanel);

		CCPanel = new GameObject("CCPANEL");
		CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
		// One extra slot holds the "Random" choice after the 30 crimes.
		crimeList = new TextMesh[(int)crime.Length+1];
		for (int i = 0; i < (int)crime.Length; i++)
		{
				// Crimes are laid out in columns of ten, 240 apart, with rows 36 apart.
				crimeList[i] = PGUI.MakeLabel("crime", CCPanel.transform.position + new Vector3(-340f+((i/10)*240), 160+(36*(i%10)), 0f), ((crime)i).ToString(), 2, 200, false);
				crimeList[i].gameObject.AddComponent<tk2dButton>().targetScale = 1f;
				crimeList[i].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_IdentifyCrime;
				crimeList[i].transform.parent = CCPanel.transform;
		}
		int cl = crimeList.Length-1;
		crimeList[cl] = PGUI.MakeLabel("crime", CCPanel.transform.position + new Vector3(-100f, 520f, 0f), "Random", 2, 200, false);
		crimeList[cl].gameObject.AddComponent<tk2dButton>().targetScale = 1f;
		crimeList[cl].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_IdentifyCrime;
		crimeList[cl].transform.parent = CCPanel.transform;
		// slide panel out
		start = (int)(Screen.width + screenhalf.x);
		// Slides the allegation panel in.
		end = (int)screenhalf.x;
		ready = false;
		phase = 0f;
		while (phase < 1f)
		{
			int pos = (int)Mathf.SmoothStep(start, end, phase);
			CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0);
		}
		ready = true;
		
		while (!nextStep) { yield return new WaitForSeconds(0.0166666666666667f); }
		// Cleared straight away so the plea panel starts with a fresh flag.
		nextStep = false;
		
		// close panel
		end = (int)(Screen.width + screenhalf.x);
		start = (int)screenhalf.x;
		scrollText.transform.parent = CCPanel.transform;
		phase = 0f;
		ready = false;
		while (phase < 1f)
		{
			int pos = (int)Mathf.SmoothStep(start, end, phase);
			CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0);
		}
		// The return value is not used. The call only settles CCCrime, rerolling "Random" into a
		// real crime before the text below names it.
		DescribeCrime(CCCrime);
		str = "How do you plea to the charge of "+((crime)CCCrime).ToString().ToLower()+"?";
		scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, str, 2, scrollTextWidth, true);
		StartCoroutine(ScrollText(scrollText));
		while (textScrolling) { yield return new WaitForSeconds(0); }
		Destroy(CCPanel);
		
		CCPanel = new GameObject("CCPANEL");
		CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
		// Both plea labels share one handler, which tells them apart by their index in Plea.
		Plea = new TextMesh[2];
		Plea[0] = PGUI.MakeLabel("guilty", CCPanel.transform.position + new Vector3(0f, 400f, 0f), "Tell the court I have committed "+((crime)CCCrime).ToString().ToLower()+".", 2, 100, false, TextAnchor.UpperCenter);
		Plea[0].transform.parent = CCPanel.transform;
		Plea[0].gameObject.AddComponent<tk2dButton>().targetScale = 1f;
		Plea[0].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_Plea;
		Plea[1] = PGUI.MakeLabel("guilty", CCPanel.transform.position + new Vector3(0f, 448f, 0f), "Tell the court I have not committed "+((crime)CCCrime).ToString().ToLower()+".", 2, 100, false, TextAnchor.UpperCenter);
		Plea[1].transform.parent = CCPanel.transform;
		Plea[1].gameObject.AddComponent<tk2dButton>().targetScale = 1f;
		Plea[1].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_Plea;
		
		// slide panel out
		start = (int)(Screen.width + screenhalf.x);
		// Slides the plea panel in.
		end = (int)screenhalf.x;
		phase = 0f;
		ready = false;
		while (phase < 1f)
		{
			int pos = (int)Mathf.SmoothStep(start, end, phase);
			CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0);
		}
		ready = true;
		
		while (!nextStep) { yield return new WaitForSeconds(0.0166666666666667f); }
		
		// close panel
		end = (int)(Screen.width + screenhalf.x);
		// nextStep is still set from the plea click at this point. It is cleared further down,
		// after the guilt panel has slid in.
		start = (int)screenhalf.x;
		scrollText.transform.parent = CCPanel.transform;
		phase = 0f;
		ready = false;
		while (phase < 1f)
		{
			int pos = (int)Mathf.SmoothStep(start, end, phase);
			CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0);
		}
		
		Destroy(CCPanel);
		CCPanel = new GameObject("CCPANEL");
		CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
		Destroy(CCPanel);
		CCPanel = new GameObject("CCPANEL");
		CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
		
		str = "What is the truth of your guilt?";
		scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, str, 2, scrollTextWidth, true);
		StartCoroutine(ScrollText(scrollText));
		while (textScrolling) { yield return new WaitForSeconds(0); }
		Destroy(CCPanel);

		CCPanel = new GameObject("CCPANEL");
		CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
		Plea = new TextMesh[2];
		Plea[0] = PGUI.MakeLabel("guilty", CCPanel.transform.position + new Vector3(0f, 400f, 0f), "It is true. I am "+an(((criminal)CCCrime).ToString().ToLower())+".", 2, 100, false, TextAnchor.UpperCenter);
		Plea[0].transform.parent = CCPanel.transform;
		Plea[0].gameObject.AddComponent<tk2dButton>().targetScale = 1f;
		Plea[0].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_Guilt;
		Plea[1] = PGUI.MakeLabel("guilty", CCPanel.transform.position + new Vector3(0f, 448f, 0f), "No, I am not "+an(((criminal)CCCrime).ToString().ToLower())+".", 2, 100, false, TextAnchor.UpperCenter);
		Plea[1].transform.parent = CCPanel.transform;
		Plea[1].gameObject.AddComponent<tk2dButton>().targetScale = 1f;
		Plea[1].gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_Guilt;
		
		// slide panel out
		start = (int)(Screen.width + screenhalf.x);
		// Slides the guilt panel in.
		end = (int)screenhalf.x;
		phase = 0f;
		ready = false;
		while (phase < 1f)
		{
			int pos = (int)Mathf.SmoothStep(start, end, phase);
			CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0);
		}
		ready = true;
		// Clears the flag left by the plea click. Without this, the guilt wait loop would end at
		// once.
		nextStep = false;
		
		while (!nextStep) { yield return new WaitForSeconds(0.0166666666666667f); }
		nextStep = false;
		
		// close panel
		end = (int)(Screen.width + screenhalf.x);
		// Slides the guilt panel out.
		start = (int)screenhalf.x;
		scrollText.transform.parent = CCPanel.transform;
		phase = 0f;
		ready = false;
		while (phase < 1f)
		{
			int pos = (int)Mathf.SmoothStep(start, end, phase);
			CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0);
		}
		Destroy(CCPanel);
		CCPanel = new GameObject("CCPANEL");
		CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
		
		Destroy(scrollText);
		tm = PGUI.MakeLabel("label", CCPanel.transform.position + new Vector3(0f, 10f, -40f), "Record your aptitude", 2, 500, false, TextAnchor.UpperCenter);
		tm.color = Color.gray;
		tm.transform.parent = CCPanel.transform;
		scrollText.transform.parent = CCPanel.transform;
		
		tm = PGUI.MakeLabel("Proceed", CCPanel.transform.position + new Vector3(300f, 10f, 0f), "Escape from your cell", 2, 150, false);
		tm.gameObject.AddComponent<tk2dButton>().targetScale = 1f;
		tm.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_ProceedAptitude;
		tm.transform.parent = CCPanel.transform;
		
		tk2dSprite backpane = sprite.MakeSprite("LevelUpPane", CCPanel.transform.position + new Vector3(-240f, 50f, 0f), 7, 296, Color.white, 1f);
		backpane.transform.parent = CCPanel.transform;
		Vector3 bpp = backpane.transform.position;

        #region level panel
        int index = 0;
        LevelUpGameObject[index] = PGUI.MakeLabel("Level", bpp + LevelUpCoordinates[index], "Level 1", 2, 100, false).gameObject;
			
			int alignment = 120;
			// The alignment sprite is 121 for a guilty plea, 122 for guilty without a guilty plea,
			// and 120 otherwise. UpdatePanelHitTest reads this sprite id back to choose the
			// alignment text.
			if (CCPlea) { alignment = 121; }
			if (!CCPlea && CCGuilt) { alignment = 122; }
		index = 1;
        LevelUpGameObject[index] = sprite.MakeSprite("Alignment", bpp + LevelUpCoordinates[index], 7, alignment, Color.white, 2f).gameObject;
			LevelUpGameObject[index].AddComponent<tk2dButton>().targetScale = 1f;
		Vector3 adjust = new Vector3(44f, -32f, 0f);
		index = 2;
        // Positioned from the alignment's coordinates plus a fixed offset, not from its own entry
        // in LevelUpCoordinates.
        LevelUpGameObject[index] = PGUI.MakeLabel("PersonalSkill", bpp + LevelUpCoordinates[1] + adjust, "Personal Skill", 2, 100, false).gameObject;
			LevelUpGameObject[index].AddComponent<tk2dButton>().targetScale = 1f;
		index = 8;
        LevelUpGameObject[index] = PGUI.MakeLabel("HPMax", bpp + LevelUpCoordinates[index], "HP Maximum : 999", 2, 100, false).gameObject;
		index = 9;
        LevelUpGameObject[index] = PGUI.MakeLabel("Move", bpp + LevelUpCoordinates[index], "Move Rate : 6", 2, 100, false).gameObject;
		index = 10;
        LevelUpGameObject[index] = PGUI.MakeLabel("Carry", bpp + LevelUpCoordinates[index], "Carry Load : 2", 2, 100, false).gameObject;
		index = 13;
        LevelUpGameObject[index] = PGUI.MakeLabel("Unspent", bpp + LevelUpCoordinates[index], "Unspent Points : 10", 2, 100, false).gameObject;
		index = 14;
        LevelUpGameObject[index] = PGUI.MakeLabel("Refund", bpp + LevelUpCoordinates[index], "Refund Points", 2, 100, false).gameObject;
			LevelUpGameObject[14].AddComponent<tk2dButton>().targetScale = 1f;
			LevelUpGameObject[14].AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_RefundPoints;
		
		index = 15;
        LevelUpGameObject[index] = PGUI.MakeLabel("Force", bpp + LevelUpCoordinates[index], "Force\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
			LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
		index = 16;
        LevelUpGameObject[index] = PGUI.MakeLabel("Guile", bpp + LevelUpCoordinates[index], "Guile\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
			LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
		index = 17;
        LevelUpGameObject[index] = PGUI.MakeLabel("Magic", bpp + LevelUpCoordinates[index], "Magic\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
			LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
		index = 18;
        LevelUpGameObject[index] = PGUI.MakeLabel("Attack", bpp + LevelUpCoordinates[index], "Attack\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
			LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
		index = 19;
        LevelUpGameObject[index] = PGUI.MakeLabel("Defense", bpp + LevelUpCoordinates[index], "Defense\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
			LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
		index = 20;
        LevelUpGameObject[index] = PGUI.MakeLabel("Utility", bpp + LevelUpCoordinates[index], "Utility\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
			LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
		
		// The nine skill blocks form a 3x3 grid, 238 apart across and 174 down, anchored at the
		// Attack label's x and the Force label's y.
		Vector3 position = new Vector3(LevelUpCoordinates[18].x, LevelUpCoordinates[15].y, -1f);
		for (int i = 0; i < 9; i++)
		{
				Vector3 offset = new Vector3(238*(i%3), 174*(i/3), 0f);
				adjust = new Vector3(0f, 0f, 0f);
				index = 21 + (i * 10);
				LevelUpGameObject[index] = PGUI.MakeLabel("Fight", bpp + position + adjust + offset, "Fight\n1", 2, 100, false, TextAnchor.UpperRight).gameObject;
				LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
			
				adjust = new Vector3(-140f, 72f, 0f);
				index = 22 + (i * 10);
				LevelUpGameObject[index] = PGUI.MakeLabel("Next", bpp + position + adjust + offset, "Next Skill", 1, 100, false, TextAnchor.UpperRight).gameObject;
				LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Right;
			
				adjust = new Vector3(-70, 79, -1);
				index = 23 + (i * 10);
				LevelUpGameObject[index] = sprite.MakeAnimatedSprite("gauge", bpp + position + adjust + offset, "Gauge_Experience", 0.5f).gameObject;
				LevelUpGameObject[index].transform.parent = backpane.transform;
			
				adjust += new Vector3(66, -5, -1);
				// This sprite is written over the gauge in slot 23 + 10i, so that slot holds the
				// blackout sprite UpdateLevelUpPanel scales.
				LevelUpGameObject[index] = sprite.MakeSprite("gaugeBlackout", bpp + position + adjust + offset, 7, 297, Color.white, 0.5f).gameObject;
			
				for (int s = 0; s < 6; s++)
				{
						adjust = new Vector3(-186+s*32, 108f, 0f);
						index = 24 + s + (i * 10);
						// The "Skill N" name, with N = block*6 + pip, is what UpdatePanelHitTest
						// parses to look up a pip's description.
						LevelUpGameObject[index] = sprite.MakeSprite("Skill "+((i*6)+s), bpp + position + adjust + offset, 7, 97, Color.white, 1).gameObject;
						LevelUpGameObject[index].AddComponent<tk2dButton>().targetScale = 1f;
				}
			
				adjust = new Vector3(-108f, 128f, 0f);
			index = 30 + (i * 10);
			LevelUpGameObject[index] = PGUI.MakeLabel("Feedback", bpp + position + adjust + offset, string.Empty, 1, 100, false, TextAnchor.UpperCenter).gameObject;
			LevelUpGameObject[index].GetComponent<TextMesh>().alignment = TextAlignment.Center;
		}
		
			for (int i = 0; i < 9; i++)
			{
					Vector3 offset = new Vector3(238*(i%3), 174*(i/3), -2f);
					adjust = new Vector3(-106f, 32f, 0f);
					// The click areas are hidden, stretched sprites named hit_0 to hit_8 in slots
					// 120-128. Their names drive the hover text, and their slots drive
					// ButtonHandler_ClickStat.
					LevelUpGameObject[120+i] = sprite.MakeSprite("hit_"+i, bpp + position + adjust + offset, 7, 120, Color.white, 1).gameObject;
				
				LevelUpGameObject[120+i].transform.localScale = new Vector3(6.5f, -2, 1);
					LevelUpGameObject[120+i].renderer.enabled = false;
					LevelUpGameObject[120+i].AddComponent<tk2dButton>().targetScale = 1f;
					LevelUpGameObject[120+i].AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_ClickStat;
			}
			
			LevelUpGameObject[130] = PGUI.MakeLabel("readout", CCPanel.transform.position + new Vector3(0, 660f, -1), string.Empty, 1, 800, false, TextAnchor.UpperCenter).gameObject;
			LevelUpGameObject[130].GetComponent<TextMesh>().alignment = TextAlignment.Center;
		
		
		#endregion
		
			// Everything is parented to the backing pane, so the panel slide moves the whole set.
			foreach(GameObject g in LevelUpGameObject) { if (g != null) { g.transform.parent = backpane.transform; } }
		
		UpdateLevelUpPanel();

				// slide panel out
		start = (int)(Screen.width + screenhalf.x);
		// Slides the aptitude panel in.
		end = (int)screenhalf.x;
		phase = 0f;
		ready = false;
		while (phase < 1f)
		{
			int pos = (int)Mathf.SmoothStep(start, end, phase);
			CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0);
		}
			
			bpp = backpane.transform.position;
			highlightDefaultPosition = new Vector3(694, 90f, 40f);
			highlight = ((GameObject)Instantiate(panelHighlight, highlightDefaultPosition+halfpixel, Quaternion.identity)).GetComponent<ParticleSystem>();
			highlight.gameObject.name = "PanelHighlight";
			// The refund snapshot is taken once, after the panel is built and before any point can
			// be spent.
			BUAttack = CCAttack; BUDefense = CCDefense; BUUtility = CCUtility; BUForce = CCForce; BUGuile = CCGuile; BUMagic = CCMagic; BUPoints = CCPoints;
			ready = true;
			// Hover text and the highlight are updated about 60 times a second until the player
			// proceeds.
			while (!nextStep)
			{
					UpdatePanelHitTest();
					yield return new WaitForSeconds(0.0166666666666667f);
			}
			Destroy(highlight.gameObject);
			if (scrollText != null) { Destroy(scrollText.gameObject); }
		
		// slide panel out
		end = (int)(Screen.width + screenhalf.x);
		// Slides the aptitude panel out.
		start = (int)screenhalf.x;
		phase = 0f;
		ready = false;
		while (phase < 1f)
		{
			int pos = (int)Mathf.SmoothStep(start, end, phase);
			CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0);
		}
		
		// close window
		Destroy(CCPanel);
		CCPanel = new GameObject("CCPANEL");
		CCPanel.transform.position = new Vector3(Screen.width + screenhalf.x, 0, 50);
		
		str = "Choose your personality.";
		scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, str, 2, scrollTextWidth, true);
		StartCoroutine(ScrollText(scrollText));
		while (textScrolling) { yield return new WaitForSeconds(0); }
		// The order of these twelve labels fixes the CCDialogue value stored in byte 16.
		string[] personalityChoice = new string[12];
		personalityChoice[0] = "Adventurous";
		personalityChoice[1] = "Angry";
		personalityChoice[2] = "Arrogant";
		personalityChoice[3] = "Heroic";
		personalityChoice[4] = "Insane";
		personalityChoice[5] = "Lewd";
		personalityChoice[6] = "Miserable";
		personalityChoice[7] = "Pathetic";
		personalityChoice[8] = "Revelrous";
		personalityChoice[9] = "Terse";
		personalityChoice[10] = "Timid";
		personalityChoice[11] = "Violent";
		
		PersonalityResponse = new GameObject[12];
		for (int i = 0; i < 12; i++)
		{
				PersonalityResponse[i] = PGUI.MakeLabel("response", CCPanel.transform.position + new Vector3(-400f, 200f+(32*i), 0f), personalityChoice[i], 2, 100, false).gameObject;
				PersonalityResponse[i].AddComponent<tk2dButton>().targetScale = 1f;
				PersonalityResponse[i].AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_Personality;
				PersonalityResponse[i].transform.parent = CCPanel.transform;
		}
		
		// slide panel out
		start = (int)(Screen.width + screenhalf.x);
		// Slides the personality panel in.
		end = (int)screenhalf.x;
		ready = false;
		phase = 0f;
		while (phase < 1f)
		{
			int pos = (int)Mathf.SmoothStep(start, end, phase);
			CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0);
		}
		nextStep = false;
		ready = true;
		
		while (!nextStep) { yield return new WaitForSeconds(0.0166666666666667f); }
		nextStep = false;
		
		// slide panel out
		end = (int)(Screen.width + screenhalf.x);
		// Slides the personality panel out.
		start = (int)screenhalf.x;
		scrollText.transform.parent = CCPanel.transform;
		phase = 0f;
		ready = false;
		while (phase < 1f)
		{
			int pos = (int)Mathf.SmoothStep(start, end, phase);
			CCPanel.transform.position = new Vector3(pos, CCPanel.transform.position.y, CCPanel.transform.position.z);
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0);
		}
		
		// Saves the character as a PNG before the fade, so the file is written even though the
		// scene changes straight after.
		SaveCreatedCharacter();
		
		gaudio.PlayMusic(6, 0f, 2f);
		
		phase = 0f;
		ready = false;
		// Alpha climbs at half the elapsed time, so the blackout reaches opaque after two seconds.
		while (phase < 2f)
		{
			boMat.color = new Color(0, 0, 0, phase*0.5f);
			phase += Time.deltaTime;
			yield return new WaitForSeconds(0);
		}

		Application.LoadLevel("TitlePage");
		yield return new WaitForSeconds(0);
	}
		
		/// <summary>
		/// Reveals the label's text one character per frame step of about 1/60 s, line by line.
		/// Example: "State your name." takes 16 steps, roughly a quarter second. A click or Return
		/// sets breakout, which skips to the end. The full text is always restored, and
		/// textScrolling is cleared, which releases SetupScene.
		/// </summary>
		IEnumerator ScrollText(TextMesh textmesh)
		{
				string fullText = textmesh.text;
				string[] digest = textmesh.text.Split('\n');
				string working = string.Empty;
				breakout = false;
				textScrolling = true;
			
				foreach(string sentence in digest)
				{
						for (int i = 0; i < sentence.Length; i++)
						{
								working = working + sentence.Substring(i, 1);
								textmesh.text = working;
								textScrolling = true;
								// The typing sound starts again only when nothing is playing, so
								// it loops without piling up.
								if (!gaudio.SoundIsPlaying()) { gaudio.PlaySFX(39, 0.1f, 1, 0, 0, 0); }
								if (breakout) { break; }
								yield return new WaitForSeconds(0.0166666666666667f);
						}
						working += "\n";
						if (breakout) { break; }
				}
				textmesh.text = fullText;
				textScrolling = false;
				breakout = false;
				if (gaudio.SoundIsPlaying()) { gaudio.StopAllSounds(); }
		}
	
		/// <summary>
		/// Eases every axis from start to end over the given time. The final assignment snaps
		/// exactly onto end, since the last step can overshoot or stop short.
		/// </summary>
		IEnumerator SlideGameObject(GameObject obj, Vector3 start, Vector3 end, float time)
		{
				float phase = 0;
				while (phase < time)
				{
						phase += Time.deltaTime;
						obj.transform.position = new Vector3(Mathf.SmoothStep(start.x, end.x, phase/time), Mathf.SmoothStep(start.y, end.y, phase/time), Mathf.SmoothStep(start.z, end.z, phase/time));
						yield return new WaitForSeconds(0.0166666666666667f);
				}
				obj.transform.position = end;
		}
		
		/// <summary>
		/// The nine skills form a 3x3 grid: column index%3 is Attack, Defense or Utility, and row
		/// index/3 is Force, Guile or Magic. The cells flashed are those in the clicked cell's row
		/// or column, five in all. Cells 1 or 3 away are secondary and the rest tertiary. Example:
		/// index 0 affects 0, 1, 2, 3 and 6, with 1 and 3 secondary and 2 and 6 tertiary. For the
		/// centre cell 4, all four others are secondary.
		/// </summary>
		IEnumerator StatCascade(int index)
		{
				ready = false;
				int targetMod = index % 3;
				int targetQuot = index / 3;
				List<int> affectedStats = new List<int>();
				affectedStats.Add(index);
				for (int i = 0; i < 9; i++)
				{
						if (i%3 == targetMod || i/3 == targetQuot)
						{
								if (!affectedStats.Contains(i))
								{
										affectedStats.Add(i);
								}
						}
				}
				List<int> primary = new List<int>();
				List<int> secondary = new List<int>();
				List<int> tertiary = new List<int>();
				foreach (int i in affectedStats)
				{
						if (i == index)
						{
								primary.Add(i);
						}
						else if (Mathf.Abs(i-index) == 1 || Mathf.Abs(i-index) == 3)
						{
								secondary.Add(i);
						}
						else
						{
								tertiary.Add(i);
						}
				}
			
				for (int i = 0; i < primary.Count; i++)
				{
						// Flash positions follow the same 238 by 174 grid as the skill blocks on
						// screen.
						Vector3 loc = new Vector3(678+((primary[i] % 3)*238), 222+((primary[i]/3)*174), 40) + new Vector3(80, -40, 0);
						Instantiate(panelFlashV, loc+halfpixel, Quaternion.identity).name = "flashH";
				}
				gaudio.PlaySFX(16, 0.6f, 0.43f, 0, 0, 1);
				yield return new WaitForSeconds(0.3f);
				for (int i = 0; i < secondary.Count; i++)
				{
						Vector3 loc = new Vector3(678+((secondary[i] % 3)*238), 222+((secondary[i]/3)*174), 40) + new Vector3(80, -40, 0);
						Instantiate(panelFlashH, loc+halfpixel, Quaternion.identity).name = "flashH";
				}
				gaudio.PlaySFX(16, 0.6f, 0.6f, 0, 0, 1);
				if (tertiary.Count > 0)
				{
					for (int i = 0; i < tertiary.Count; i++)
					{
							Vector3 loc = new Vector3(678+((tertiary[i] % 3)*238), 222+((tertiary[i]/3)*174), 40) + new Vector3(80, -40, 0);
							Instantiate(panelFlashH, loc+halfpixel, Quaternion.identity).name = "flashH";
					}
				}
			
				// Raising one column stat and one row stat raises every product in that row and
				// column, which is why those cells flash. Example: index 5 raises Utility and
				// Guile, so Thwart grows most.
				switch (index%3)
				{
						default: CCAttack++; break;
						case 1: CCDefense++; break;
						case 2: CCUtility++; break;
				}
				switch (index/3)
				{
						default: CCForce++; break;
						case 1: CCGuile++; break;
						case 2: CCMagic++; break;
				}
				UpdateLevelUpPanel();
				// Input reopens 0.3 s after the panel is updated, which keeps clicks from
				// overlapping a cascade.
				yield return new WaitForSeconds(0.3f);
				ready = true;
		}
		
		/// <summary>
		/// Runs until it is stopped. phaseA wraps every second, so |2a - 1| falls from 1 to 0 and
		/// rises back, scaled to at most 0.2. Each mannequin is tinted white minus half the picked
		/// colour, minus that pulse. Example: with white picked, the RGB swings between 0.3 and
		/// 0.5.
		/// </summary>
		IEnumerator UpdatePhaser()
		{
				float phaseA = 0;
				while (true)
				{
						phaseA = (phaseA + Time.deltaTime) % 1f;
						float phaseColVal = Mathf.Abs(phaseA*2f-1f);
					float intensity = 0.2f;
						phaseColor = new Color(phaseColVal*intensity, phaseColVal*intensity, phaseColVal*intensity, 0f);
						// Skips tinting until SetupScene has created the mannequins.
						if (mannequins[0] != null)
						{
								foreach (tk2dSprite sp in mannequins) { sp.color = Color.white - (currentColor/2f) + new Color(0, 0, 0, 1f) - phaseColor; }
						}
					yield return new WaitForSeconds(0.0166666666666667f);
				}
		}
	#endregion
}
