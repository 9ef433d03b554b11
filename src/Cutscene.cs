/*
 * Plays one story cutscene as text pages over a full-screen picture, then loads the next scene.
 * Start takes the requested cutscene from Paging.LoadScene, or enters debug mode when no heroes
 * are saved. GetScript then builds that cutscene's text, updates the saved game for that story
 * point and splits the text at '|' into pages. SetupScene fades in from black and consumes the
 * pages in order: ">n" cross-fades to picture n, "?L" or "?R" moves the text, and any other page
 * is typed out by ScrollText and held until Return or a click. Update turns those same inputs into
 * the breakout flag that ends typing early.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Unity calls Start once when the scene loads and Update every frame. Everything else here runs
/// from Start, either directly or through the SetupScene coroutine. That coroutine ends by loading
/// another level, so one instance plays one cutscene.
/// </summary>
public class Cutscene : MonoBehaviour
{
	/// <summary>
	/// Hero names in the order the debug loops walk them; Length is a count sentinel (21) used as
	/// the loop bound. Captain is the only member whose name differs from the text the epilogue
	/// switches match, which is why the loops rename it to "Captain Logus".
	/// </summary>
	public enum hero { Bato, Beauregard, Borgnina, Borfalgor, Byrne, Captain, Grant, Greave, Greening, Kirilo, Leftie, Moria, Nazar, Paul, Peregrine, Rangda, Rosaline, Shapiro, Vankan, Wisaka, Zantanak, Length };
	/// <summary>
	/// Thirty crimes with a Length sentinel of 30. The entries line up by position with the
	/// criminal enum below, so the same integer picks the matching word in both, from
	/// Murder/Murderer at 0 to Profiteering/Profiteer at 29.
	/// </summary>
	public enum crime { Murder, Thievery, Heresy, Apostasy, Extortion, Miscegenation, Conspiracy, Treason, Indecency, Fraud, Rape, Blackmail, Abduction, Arson, Banditry, Assault, Rioting, Blasphemy, Malediction, Buggery, Desertion, Forgery, Racketeering, Quackery, Slavery, Desecration, Necromancy, Vandalism, Cannibalism, Profiteering, Length };
	/// <summary>
	/// Criminal nouns matching crime by position, plus Innocent at index 30 with no crime
	/// counterpart, so Length here is 31.
	/// </summary>
	public enum criminal { Murderer, Thief, Heretic, Apostate, Extortionist, Miscegenator, Conspirator, Traitor, Indecent, Fraudster, Rapist, Blackmailer, Abductor, Arsonist, Bandit, Assaulter, Rioter, Blasphemer, Maledicus, Buggerer, Deserter, Forger, Racketeer, Quack, Slaver, Desecrator, Necromancer, Vandal, Cannibal, Profiteer, Innocent, Length };

	/// <summary>
	/// Shared services copied from their instance properties in Start. They are static, so any
	/// other code reading Cutscene.sprite, Cutscene.PGUI or Cutscene.gaudio sees the same objects.
	/// </summary>
	public static Sprite sprite;
	public static PixelGUI PGUI;
	public static GAudio gaudio;
	/// <summary>
	/// Static, so it keeps its value across Application.LoadLevel. The debug loops use it as the
	/// enum cursor, and the debug TrustConversation path advances it by one each time that case
	/// runs.
	/// </summary>
	public static hero nextHero = hero.Bato;

	/// <summary>
	/// Material of the full-screen overlay quad. Its colour is animated directly, from black to
	/// clear at the start and from clear to black at the end. During each "&gt;n" cross-fade it is
	/// swapped out for a picture material.
	/// </summary>
	public Material boMat;
	/// <summary>
	/// Camera whose position anchors the cursor: the cursor goes at the camera position minus half
	/// the screen plus the mouse pixel position.
	/// </summary>
	public Camera cam;
	/// <summary>
	/// Pictures, indexed both by usePicture for the opening background and by the number in "&gt;n"
	/// pages. Each hero uses three consecutive slots: Bato's conversation picture is 9, and his
	/// epilogue pictures are 10 and 11.
	/// </summary>
	public Material[] cutsceneMats;
	
	/// <summary>
	/// Sprite drawn in place of the hidden system cursor and moved to the mouse every frame in
	/// Update.
	/// </summary>
	tk2dSprite cursor;	
	
	/// <summary>
	/// True while ScrollText is typing a page; SetupScene polls it to know when typing has
	/// finished.
	/// </summary>
	bool textScrolling = false;
	
	/// <summary>
	/// Half the screen in pixels, computed once when the component is created, using integer
	/// division: a 1280 by 720 screen gives (640, 360, 0).
	/// </summary>
	Vector3 screenhalf = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
	tk2dSprite actorBase;
	tk2dSprite spotLight;
	
	/// <summary>
	/// Music track passed to gaudio.PlayMusic when SetupScene starts. Every GetScript case
	/// overwrites it, so 6 is only the starting value.
	/// </summary>
	int musicIndex = 6;
	
	/// <summary>
	/// Set by Update on Return or a left click. ScrollText clears it when a page starts and checks
	/// it after every character, so the rest of the page appears at once.
	/// </summary>
	bool breakout = false;

	/// <summary>
	/// Gates the sound in ButtonHandler_Next; SetupScene sets it false before the closing fade.
	/// </summary>
	bool ready = false;
	/// <summary>
	/// Scene loaded after the last page. It stays "Overworld" unless the chosen case replaces it.
	/// </summary>
	string nextLevel = "Overworld";
	
	/// <summary>
	/// Cutscene chosen in Start. GetScript takes it as a parameter of the same name, so assignments
	/// inside GetScript change only that parameter, not this field.
	/// </summary>
	cutscene currentScript;
	/// <summary>
	/// Pages still to show, front first. SetupScene removes page 0 after handling it and finishes
	/// when the list is empty.
	/// </summary>
	List<string> script;
	
	/// <summary>
	/// Index into cutsceneMats for the opening background, set by the chosen case.
	/// </summary>
	int usePicture = 0;

	/// <summary>
	/// Set when no heroes are saved. GetScript then ignores the requested cutscene and builds the
	/// EndingLeave epilogues for generated heroes.
	/// </summary>
	bool debug = false;
	
	/// <summary>
	/// Label of the page currently being typed; SetupScene destroys it before moving to the next
	/// page.
	/// </summary>
	TextMesh scrollText;
	/// <summary>
	/// Horizontal shift for the first text position, set only by TrustConversation: -200 or 200
	/// moves the text from x=250 to x=50 or x=450.
	/// </summary>
	int scrollTextOffset = 0;
	/// <summary>
	/// Where the next text label is created. A "?L", "?R" or other "?" page resets it to x=50, 450
	/// or 250 and drops scrollTextOffset.
	/// </summary>
	Vector3 scrollTextPosition;

	/// <summary>
	/// Caches the shared services, replaces the system cursor, picks the cutscene and builds every
	/// page before anything is drawn. Only then does it start SetupScene, which needs script,
	/// usePicture and musicIndex to be ready.
	/// </summary>
	void Start ()
	{		
		sprite = Sprite.instance;
		PGUI = PixelGUI.instance;
		gaudio = GAudio.Instance;
	
		Screen.showCursor = false;
		// Placed using the unflipped mouse position; Update moves it to the flipped position from
		// the first frame on.
		cursor = sprite.MakeAnimatedSprite("cursor", cam.transform.position - screenhalf + Input.mousePosition, "ArrowCursorL", 1f);
		
		// Paging.LoadScene names the cutscene to play; GetScript resets it to None once it has
		// been read.
		if (Paging.page != null) currentScript = Paging.LoadScene;
		
		// With no saved heroes the scene runs in debug mode. Two default heroes fill the player
		// and companion slots at indexes 0 and 1.
		if (Paging.page.heroes.Count == 0)
		{
			debug = true;
			Paging.page.heroes.Add(new SavedHero());
			Paging.page.heroes.Add(new SavedHero());
		}
		
		if (debug) Debug.Log ("Attempting to load cutscene for " + nextHero.ToString());

		// GetScript also changes Paging.page (party slots, hero flags, locations), so those
		// changes apply as soon as the scene starts, before the first page shows.
		script = GetScript(currentScript);
		
		// Running as a coroutine lets the scene wait on timers and input across frames. Update
		// keeps running meanwhile and keeps the cursor and the breakout flag current.
		StartCoroutine (SetupScene());
	}
	
	/// <summary>
	/// Runs every frame alongside the SetupScene coroutine. It handles screenshots, cursor
	/// tracking, skip input and the play-time count.
	/// </summary>
	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.P))
		{
			// Screenshots go in a folder beside the application's data folder, which is created on
			// first use. The file name joins party slot 0 and the play time: party[0] "X" at 12.5
			// seconds gives "X_12.5.png".
			if (!Directory.Exists(Application.dataPath + "/../Screenshots")) Directory.CreateDirectory(Application.dataPath + "/../Screenshots");
			Application.CaptureScreenshot(Application.dataPath + "/../Screenshots/" + Paging.page.party[0] + "_" + Paging.page.time + ".png");
		}
		
		// The system cursor is hidden again every frame, not only in Start.
		Screen.showCursor = false;
		// Mouse y counts up from the bottom of the screen, so it is flipped to Screen.height - y.
		// On a 1280 by 720 screen, a mouse at (100, 700) puts the cursor at cam.position - (640,
		// 360, 0) + (100, 20, 0.5).
		cursor.transform.position = cam.transform.position - screenhalf + new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0.5f);
	
		// SetupScene also reads these inputs to advance pages. Here they only set breakout, which
		// ScrollText reads to finish the current page at once.
		if (Input.GetKeyDown(KeyCode.Return) || Input.GetMouseButtonDown(0))
		{
			breakout = true;
		}
		
		// Play time keeps counting during cutscenes, and the screenshot name uses it.
		Paging.page.time += Time.deltaTime;
	}
	
	/// <summary>
	/// Handler with the tk2dUIItem signature; it plays sound effect 4 only while ready is true.
	/// </summary>
	public void ButtonHandler_Next(tk2dUIItem u)
	{
		if (ready) gaudio.PlaySFX(4, 1f, 1f, 0f, 0f, 0);
	}
	
	void OnGUI ()
	{
	}
	
	/// <summary>
	/// Picks the article from the first letter, lower-cased: "Arsonist" gives "an Arsonist" and
	/// "Thief" gives "a Thief". Only a, e, i, o and u count as vowels, so "Heretic" gives "a
	/// Heretic".
	/// </summary>
	string a_an(string noun)
	{
		string firstLetter = noun.Substring(0,1).ToLower();
		switch (firstLetter)
		{
		case "a":
		case "e":
		case "i":
		case "o":
		case "u": 	return "an " + noun;
		default:	return "a " + noun;
		}
	}

	/// <summary>
	/// Pronoun for a named hero. It scans Paging.page.heroes for that name and returns "she" on the
	/// first match with gender 1. Otherwise it returns "he", including when no hero has that name.
	/// The three helpers below follow the same rule.
	/// </summary>
	string he_she(string noun)
	{
		string him = "he";
		foreach (SavedHero sh in Paging.page.heroes)
		{
			if (sh.name == noun)
			{
				if (sh.gender == 1) { him = "she"; break; }
			}
		}
		return him;
	}	

	/// <summary>
	/// Possessive before a noun: "her" for a gender-1 match, otherwise "his".
	/// </summary>
	string his_her(string noun)
	{
		string him = "his";
		foreach (SavedHero sh in Paging.page.heroes)
		{
			if (sh.name == noun)
			{
				if (sh.gender == 1) { him = "her"; break; }
			}
		}
		return him;
	}	

	/// <summary>
	/// Stand-alone possessive: "hers" for a gender-1 match, otherwise "his".
	/// </summary>
	string his_hers(string noun)
	{
		string him = "his";
		foreach (SavedHero sh in Paging.page.heroes)
		{
			if (sh.name == noun)
			{
				if (sh.gender == 1) { him = "hers"; break; }
			}
		}
		return him;
	}	

	/// <summary>
	/// Object form: "her" for a gender-1 match, otherwise "him".
	/// </summary>
	string him_her(string noun)
	{
		string him = "him";
		foreach (SavedHero sh in Paging.page.heroes)
		{
			if (sh.name == noun)
			{
				if (sh.gender == 1) { him = "her"; break; }
			}
		}
		return him;
	}	

	/// <summary>
	/// Builds the pages for one cutscene. It reads the companion's name and the player's crime,
	/// then a switch sets the picture, music and text. Many cases also change the saved game: party
	/// slots, hero flags, locations, nextLevel and a follow-up cutscene. The text is one string
	/// with '|' between pages, where a "&gt;n" or "?L"/"?R" page is a command for SetupScene rather
	/// than text. The final split turns the string into the returned list.
	/// </summary>
	List<string> GetScript(cutscene currentScript)
	{		
		List<string> ret = new List<string>();
		// s collects the whole cutscene text. nname and ncrime stay empty when the read below
		// fails, or in debug mode.
		string s = string.Empty;
		string nname = string.Empty;
		string ncrime = string.Empty;
		string[] cr;
		
		// Outside debug mode, heroes[1] is read as the companion and heroes[0] as the player.
		if (!debug)
		{
			// Any exception while reading, such as having fewer than two heroes, is swallowed.
			// That leaves the names empty and the picture and music at the defaults set just
			// below.
			try
			{
				usePicture = 0;
				musicIndex = 6;
				
				nname = Paging.page.heroes[1].name;
				ncrime = Paging.page.heroes[0].crime;
				// Only the second word of the crime text is kept: a crime of "w1 w2" gives "w2",
				// which NextMorning uses after "as". A one-word crime stays whole.
				cr = ncrime.Split(' ');
				if (cr.Length > 1) ncrime = cr[1];
			}
			catch { }
		}
		else { currentScript = cutscene.EndingLeave; }
		
		// Cleared before the switch so that only a case that sets Paging.LoadScene again leaves a
		// follow-up cutscene queued. Those cases are Voyage and the debug TrustConversation path.
		Paging.LoadScene = cutscene.None;
		
		switch (currentScript)
		{			
		// Any cutscene without its own case, None included, shows this two-page sample with
		// picture 0 and music 0.
		default:
			
			usePicture = 0;
			musicIndex = 0;
			
			s = "And so, the cutscene engine was created, and the world was treated to the wondrous delights of cutscenes. Multiple lines were used. |Pages were divided by using pipes, a structure many were already familiar with.";
			break;
			
		case cutscene.Template:
		
			usePicture = 0;
			musicIndex = 0;
			// Two pages. The second is a single space: a blank page that still waits for Return or
			// a click.
			s = "You escaped from the stocks. | ";
			break;
		
		case cutscene.FirstEscape:
		
			// you have escaped from the stocks
			
			usePicture = 0;
			// The companion paragraph depends on two facts about heroes[1]: whether it is
			// incapacitated, and whether it is the "Reanimated Guard". That gives four variants.
			musicIndex = 13;
			
			s = "You manage to lose pursuing guards within the space of an hour, but there is little time to celebrate your new freedom. Night is beginning to fall, and a chill fog is settling over the land. In the receding twilight, you manage to spot the mouth of a cave. \n\nIt is no luxury, to be sure, but it is a good deal more appealing than the cell you left behind, and you have little choice if you want to survive the night. \n\n";
			
			// heroes[1] is read directly here rather than through nname. The zombie is recognised
			// only by the exact name "Reanimated Guard".
			if(Paging.page.heroes[1].incapacitated)
			{
				if (Paging.page.heroes[1].name == "Reanimated Guard") s += "Your broken zombie is barely able to follow, but you manage to pick your way across the crags to the mouth of the cave.";
				else s += "It is slow going with " + nname + "'s injury, but you manage to pick your way across the crags to the mouth of the cave.";
			}
			else if (Paging.page.heroes[1].name == "Reanimated Guard") s +="You pick your way across the crags to the mouth of the cave, with your zombie servant shuffling along behind.";
			else s += "You and " + nname + " pick your way across the crags to the mouth of the cave.";
			break;


		case cutscene.NextMorning:
		
			// you are one night in and in a cave with your only crewmate - or dead guard
		
			usePicture = 3;
			musicIndex = 13;
			// One '|' puts the night and the morning on separate pages. a_an(ncrime) puts the
			// right article before the crime word, giving e.g. "an Arsonist".
			s = "You build a fire in the burrow and warm your bones for the first time in days, but it is small comfort.\n\nThough you have managed to escape the prison proper, Lukatt is an island. The only true escape would be by boat, and even if you do manage to secure passage, the still-painful brand upon your neck marks you as " + a_an(ncrime) + " forever.\n\nYou will never be able to return home. The reality of this is a bitter draught to swallow.\n\nStill, you are exhausted, and sleep comes quickly.|In the morning, ";
			// An incapacitated companion recovers overnight. The text depends on who it is; then
			// its flag is cleared and its name is put back in party slot 1.
			if (Paging.page.heroes[1].incapacitated)
			{
				if (nname == "Reanimated Guard")
				{
					s += "you take some time to repair the Zombie using parts of the dead wolf's body. It is far from perfect, if a zombie could ever be called perfect, but it seems serviceable enough.\n\n";
				}
				else if (nname == "Zantanak")
				{
					s += "Zantanak appears to have recovered completely. \"It seems you were more in need of aid than I imagined, Master\", he says. \"Forgive my misstep. I shall continue to serve you such as our contract requires.\"\n\n";
				}
				else
				{
					
					s += nname + " seems to be doing much better. \"Thanks. That was a close one\", " + he_she(nname) + " says. \"I guess we're even for the rescue now, huh?\"\n\n";
				}
				
				// The flag and party[1] are set together, so the hero record and the party list
				// agree about the companion.
				Paging.page.heroes[1].incapacitated = false;
				Paging.page.party[1] = Paging.page.heroes[1].name;
			}
			else
			{
				// A healthy companion needs no recovery, so only a short line is added and the
				// party is left as it is.
				s += "your companion is watching over you when you awaken. ";
			}
			
			// The closing lines differ by companion: the zombie, Zantanak, or anyone else, who is
			// referred to with he_she.
			if (nname == "Reanimated Guard")
			{
				s += "With typical, soulless obedience, your puppet follows you out into the morning light as you set out to find a way to get off of this accursed island.";
			}
			else if (nname == "Zantanak")
			{
				s += "\"You'll be wanting to leave this island, yes?\" Zantanak says. \"I can leave anytime I choose, but unfortunately, I cannot transport your mortal flesh in like fashion. Perhaps a boat would better serve.\" \n\nYou decide to travel along the coast, to see if you can find a settlement where you may be able to take a boat for your own.";
			}
			else
			{
				// This string has a '|' inside the companion's speech, so the speech continues on
				// the next page.
				s += "\"I was thinking that we should try to put some more distance between ourselves and the stocks\", " + he_she(nname) + " says. \"Maybe if we stick to the coast, we'll even find a fishing village or someplace with boats. Someplace we can get a ride out of here.\" \n\nYou share your musings on being unable to return home, and " + nname + " nods in agreement.\n\n\"You're right, of course, but that doesn't mean there's nowhere to go. The Orc nation, Tsarath, lies to east of Crest a few leagues. They've little love for the customs of Crest, and I have heard of branded criminals finding refuge there, even human ones. Perhaps it's worth considering.\"\n\n|\"In any case, it's just an idea. For now we have to make sure we don't get caught. I think we can both agree on that.\"\n\nYou pack up what meager belongings you have and set out.";
			}
			
			break;

		case cutscene.MarchMarina:
		
			// you have secured the marina and learn of the shipyard
		
			usePicture = 2;
			// MarchMarina's text turns on whether Bato is among the heroes and whether he is hurt.
			// It may restore Bato to the party, and it always adds the shipyard as a known
			// location.
			musicIndex = 4;
			// The sentence is completed by one of the two branches below, each of which starts
			// with a space.
			s = @"Once you have secured the marina, you";
			
			// determine whether you have Bato with you or not
			
			bool hasBato = false;
			// The loop checks every hero, so with duplicate "Bato" entries the last one decides
			// batoIncapacitated.
			bool batoIncapacitated = false;
			
			foreach (SavedHero sh in Paging.page.heroes)
			{
				if (sh.name == "Bato")
				{
					hasBato = true;
					batoIncapacitated = sh.incapacitated;
				}
			}
			
			if (hasBato && batoIncapacitated)
			{
				// Inside a verbatim @"" string, a doubled "" is a literal quote mark, so Bato's
				// speech carries its own quotes.
				s += " help Bato inside and light one of the fire pits. \n\n "+@"""I'll be fine,"" Bato says. ""Just need a good rest, I think. You figure there's anything useful still about? Place looks pretty picked-over."""+@"";
			}
			else
			{
				s += " scour the place, looking for anything that might prove useful.";
			}
			
			// The trailing '|' ends this page; the manifest discovery starts a new one.
			s += "\n\nThere are obvious signs that it has been used as a shelter at some point, but aside from the few Sahaguin who followed you, nobody else has been here in a very long time. All of the crates still dry enough to be functional are empty, and some have been pulled apart and used as firewood. \n\nWorst of all, there are no signs of a boat of any sort, much less one that would be suitable for a long journey at sea. |";
			
			s += "You do, however, find a folded scrap of paper that has somehow survived the moisture and the passage of time. It appears to be some kind of shipping manifest, and although the items listed are unremarkable, there is mention of a much larger port with a shipyard on the eastern side of the island, in Greenback Bay. ";
			
			if (hasBato)
			{
				s += "\n\nBato scratches his head at the mention of the name. \n\n\"That's over toward Tsarath, isn't it? It seems unlikely that there'd be imperial soldiers there. Worth a shot, right?\" \n\n";
			}
			else
			{
				s += "\n\nIf any place on the island is going to have a seaworthy ship, it's going to be that shipyard. You aren't sure just where it is or how long it will take to get there, but any lead is better than nothing. Come morning, you set your sights for Greenback Bay and hope for the best.";
			}
			
			// Bato's morning page is added only when he is among the heroes. Without him, the text
			// ends with the plan to head for Greenback Bay.
			if (hasBato)
			{
				// incapacitated is a hero property, so we will adjust that also - otherwise he'd just be on the map again
				if (batoIncapacitated)
				{
					// Clears the flag on every hero named Bato, not just the one found above.
					for (int i = 0; i < Paging.page.heroes.Count; i++)
					{
						if (Paging.page.heroes[i].name == "Bato") Paging.page.heroes[i].incapacitated = false;
					}
					// Bato goes into the first empty slot of the four party slots: with slots
					// ["A", "B", "", ""] he lands in slot 2. If all four are filled he is not
					// added, although his flag has already been cleared.
					for (int j = 0; j < 4; j++)
					{
						if (Paging.page.party[j] == string.Empty) { Paging.page.party[j] = "Bato"; break; }
					}
					
					s += "|In the morning, Bato is in much better shape. \n\n\"Thanks again,\" he says. \"That's twice now you saved my life. You make a habit of this, and I'll have a hard time paying you back! I've had a thought, though.\n\n";
				}
				else s += "|In the morning, Bato pulls you aside. \n\n\"Got a sec?\" he asks.\n\n\"";
			
				// Both Bato branches leave his speech open, so this shared paragraph continues it
				// and closes the quote.
				s += "We've got quite a long journey ahead of us, right? I sure want to be off this damned island, but we should probably take it slow, make sure we're well-fed and sheltered, yeah? I ain't much of a warrior, but I know a thing or two about holding down a fort. \n\nWe can hole up just about anywhere, as long as we've got enough hands to manage supplies and defense. This place, for instance, it ain't great, but it's a decent enough shelter, and we can always relocate if we find something better.\n\nYou just say the word, and I'll make the preparations.\"";
			}
		
			// loc is declared in this section, but all sections of a switch share one scope, so
			// Catastrophy and Limbo reuse the same variable. Moving this declaration would stop
			// those cases from compiling. The shipyard is added with status 0.
			LocationPagingData loc = new LocationPagingData();
			loc.name = "The Greenback Shipyard";
			loc.status = 0;
			Paging.page.locationState.Add(loc);
			
			break;
	
		case cutscene.Voyage:
		
			// you find the boat and it works
		
			usePicture = 8;
			// Voyage is one page that sets sail and then hands over to Catastrophy without
			// returning to play.
			musicIndex = 14;
			s = "Logus leads you to a secluded cove, and there, anchored in the still water, sits an impressive schooner.\n\nAfter a day of loading supplies and preparing the ship for the voyage, your crew rows the boat out into the calm shallows, and Logus gives the order to set sail, bound for the Orc Nation of Tsarath.\n\nThe wind fills the sails and the shore drifts further away, as you finally leave the foresaken island of Lukatt behind you.";
			
			// Party slots 1 to 3 are emptied and nextLevel becomes "Cutscene". Paging.LoadScene is
			// set here, after the reset above, so the queued Catastrophy survives GetScript's
			// clearing.
			Paging.page.party[1] = string.Empty;
			Paging.page.party[2] = string.Empty;
			Paging.page.party[3] = string.Empty;
			nextLevel = "Cutscene";
			Paging.LoadScene = cutscene.Catastrophy;
			currentScript = cutscene.Catastrophy;
			Debug.Log(Paging.LoadScene);
			break;

		case cutscene.Catastrophy:
		
			// a storm wrecks the ship and throws your crew overboard
			// you wash up in the grotto
		
			usePicture = 4;
			// Catastrophy empties party slots 1 to 3, sets the location to "Dank Grotto" and loads
			// MapExplore there.
			musicIndex = 10;
			
			string h3 = string.Empty;
			string h4 = string.Empty;
			
			// The two crew names in the storm text are fixed strings, not read from the saved
			// heroes.
			h3 = "Bob";
			h4 = "Earl";
			
			// One '|' splits the storm into two pages.
			s = "You quickly lose sight of the shore, however, when the sky goes dark and the water turns suddenly foul.\n\nOut of nowhere, a ferocious current surges and flashes of lightning stab the sky, a jealous force of nature protesting your escape. It is a familiar echo of the night you were first brought to the Stocks.\n\nLogus begins barking orders, but his voice is being drowned out by a furious wind, and your inexperienced crew is quickly overwhelmed.\n\nThe waves are growing more violent, and as the ship reels, " + h3 + ", " + h4 + ", and several others are thrown overboard. |Against such a mighty squall, there is little you can do but watch.\n\nThe ship shudders as it is dashed against something solid, and purchase flies out from beneath your feet. You drift through the rain for what feels like forever.\n\nA flash of angry lightning decimates the main mast, and you catch a glimpse of Logus' red coat fluttering as he too is thrown skyward.\n\nThen, your body crashes hard against the water, and all is darkness.";
			
			Paging.page.party[1] = string.Empty;
			Paging.page.party[2] = string.Empty;
			Paging.page.party[3] = string.Empty;
			// nextLevel, MapExplore.LevelToLoad and Paging.page.location are all set together. A
			// new location entry for the grotto is added with status 4.
			nextLevel = "MapExplore";
			string grotto = "Dank Grotto";
			MapExplore.LevelToLoad = grotto;
			Paging.page.location = grotto;
			loc = new LocationPagingData();
			loc.name = grotto;
			loc.status = 4;
			Paging.page.locationState.Add(loc);
			break;

		case cutscene.Reunion:
		
			// you make your way to the surface
		
			usePicture = 7;
			// Reunion has three parts: the climb (two pages), a meeting page that depends on
			// heroes[1], and a page about the missing captain.
			musicIndex = 5;
			s = "You scramble up the sloping chute in the darkness as the water continues to slowly rise behind you.\n\nThe climb is difficult in the dark, but gradually, the sound of water fades further behind, and the stale, dank air gives way to a cool draft.\n\nA moment of searching reveals a crack of moonlight shining through some loosely piled stones.\n\nCarefully, you pry some of the stones loose, and manage to make a hole big enough to squeeze through.\n\n|You have come out at the base of a rough seaside cliff face. The ocean has become calm once again, and the sky is clear and bright, nearly blinding after your trek through the dark tunnels.\n\nThere are several small fires on a rocky beach in the distance, hopefully other survivors of your band.\n\nYou make your way down to the beach and toward them.";

			// A zombie companion is removed from the heroes list, so every later heroes[1] in this
			// case names the next hero, who then speaks. With heroes [P, "Reanimated Guard", X],
			// RemoveAt(1) leaves [P, X] and X is quoted.
			if (Paging.page.heroes[1].name == "Reanimated Guard")
			{
				Paging.page.heroes.RemoveAt(1);
				s += "|When you arrive, you find " + Paging.page.heroes[1].name + " and the others, and " + he_she(Paging.page.heroes[1].name) + " seems unsurprised. Though there were a number of injuries, almost everybody appears to be alive and accounted-for. \"Except for your zombie,\" " + he_she(Paging.page.heroes[1].name) + " adds. \"We haven't seen it.\"\n\n\"It's like the island didn't want to kill us,\" " + he_she(Paging.page.heroes[1].name) + " says, \"it just wanted to keep us. What the hell is going on?\"\n\nYou share your account of the strange temple you found in the grotto, and " + Paging.page.heroes[1].name + " shakes " + his_her(Paging.page.heroes[1].name) + " head in disbelief.\n\n\"Leviathan? Is that why they push prisoners in on small boats from a distance, why they don't care if you get out of the stocks? And this Leviathan, it sank our ship, but didn't kill any of us. What is it doing?\"";
			}
			else if (Paging.page.heroes[1].name == "Zantanak")
			{
				// Zantanak's page names him directly and uses no pronoun helpers.
				s += "|When you arrive, you find Zantanak and the others, and he seems unsurprised. \"Welcome back, Master,\" he says, bowing. \"As you can see, most of your soldiers have survived. Some are injured, but it is nothing serious.\"\n\n\"The creature that did this was Leviathan. I knew of his presence here, but thought it unlikely that he would interfere with your escape. It is most curious.\"\n\nYou share your account of the strange temple you found in the grotto, and Zantanak nods his head in understanding.\n\n\"Yes, it would stand to reason that the ancient Lukattites worshipped Leviathan as a kind of God. He is undoubtedly a being of tremendous power, and obviously is aware of our movements, but the question remains as to why he would interfere. I do not have the answers.\"\n\n";
			}
			else
			{
				// The same meeting as the zombie branch, without the line about the missing
				// zombie; pronouns come from he_she and his_hers.
				s += "|When you arrive, you find " + Paging.page.heroes[1].name + " and the others, and " + he_she(Paging.page.heroes[1].name) + " seems unsurprised. Though there were a number of injuries, almost everybody appears to be alive and accounted-for.\n\n\"It's like the island didn't want to kill us,\" " + he_she(Paging.page.heroes[1].name) + " says, \"it just wanted to keep us. What the hell is going on?\"\n\nYou share your account of the strange temple you found in the grotto, and " + Paging.page.heroes[1].name + " shakes " + his_hers(Paging.page.heroes[1].name) + " head in disbelief.\n\n\"Leviathan? Is that why they push prisoners in on small boats from a distance, why they don't care if you get out of the stocks? And this Leviathan, it sank our ship, but didn't kill any of us. What is it doing?\"";
			}
			
			// Added for every companion, with heroes[1] naming the speaker.
			s += "|By the time the night yields to morning, the only person who hasn't turned up is Logus. You and a few of the others search the beach by daylight, but there is no sign of him at all.\n\n\"He's probably drowned,\" " + Paging.page.heroes[1].name + " says. You leave a crude marker on the beach in case he turns up later, but you fear that " + Paging.page.heroes[1].name + " is right.\n\nYou and the others pack up whatever salvage you can carry to prepare for the trip back to your stronghold.";
			
			// it exists in locationState already, so update it
			for (int i = 0; i < Paging.page.locationState.Count; i++)
			{
				// Every matching entry gets status 4, so duplicate grotto entries stay in step.
				if (Paging.page.locationState[i].name == "Dank Grotto")
				{
					Paging.page.locationState[i].status = 4;
				}
			}
			
			// Only the location changes here; nextLevel keeps its "Overworld" default.
			string tempStronghold = "Forfshire Overwatch";
			Paging.page.location = tempStronghold;

			break;
		

		case cutscene.Limbo:

			// you drift into the demon castle
		
			usePicture = 6;
			// Limbo follows Catastrophy's pattern with "Demon Lord's Castle": three pages, party
			// slots 1 to 3 emptied, MapExplore loaded at the castle, and a new location entry with
			// status 4.
			musicIndex = 6;
			s = "For a long moment, you feel as if you are being unmade, and your vision fades to darkness. \n\nThe voices of your companions drift off into the ether.|Ribbons of pallid light drift past as a great expanse of churning darkness yawns open before you. \n\nAs if guided by an invisible current, you drift toward a black knot of something solid fading into your vision. \n\nA castle, set adrift in the great nothing. \n\n|You drift nearer still, and your feet gently make contact with the ground. \n\nWherever this is, it seems the only way to go is to venture inside.";
			
			Paging.page.party[1] = string.Empty;
			Paging.page.party[2] = string.Empty;
			Paging.page.party[3] = string.Empty;
			nextLevel = "MapExplore";
			string demonCastle = "Demon Lord's Castle";
			MapExplore.LevelToLoad = demonCastle;
			Paging.page.location = demonCastle;
			loc = new LocationPagingData();
			loc.name = demonCastle;
			loc.status = 4;
			Paging.page.locationState.Add(loc);
			break;
			
		
		case cutscene.EndingStay:

			// you stay
		
			usePicture = 5;
			// EndingStay has a shared opening, a Frico page, pages on the sea and trade, a law
			// page chosen by alignment, and then one epilogue per known hero. Afterwards it loads
			// "TheEnd".
			musicIndex = 9;
			s = "With your bargain struck, you emerge from the bath and rejoin the rest of your band. \n\nIn the weeks that follow, fortune favours you most heavily, giving you the weather you need when you need it, and plaguing your enemies with hordes of monsters that give you a wide berth. Your larders overflow and your people are comfortable. \n\nThere can be no question that some unseen hand guides your movements, and as word spreads and your influence and numbers grow, you eventually come to be known far and wide as the one destined to rule over Lukatt. \n\n";
			
			// Story flags are stored as strings in playedHeroes. Without "KilledFrico" the Frico
			// assault page is added. With it, the lycanthrope page is added only when Grant is
			// among the heroes.
			if (!Paging.page.playedHeroes.Contains("KilledFrico"))
			{
				s += "|As you begin taking more and more territory across the island, Frico becomes aggressive, and tries to have you assassinated. \n\nYour fortune, however, holds fast, and the attempt fails. Eventually, seeing no other choice, you mount a full assault on Frico's castle, and he is killed by your soldiers.\n\nFor all of his posturing and politicking, the castle holds surprisingly little of worth, revealing the vampire to be little more than a bored corpse playing at grandeur. The place is seized by your people and converted into one of your strongholds.";
			}
			else
			{
				foreach (SavedHero sh in Paging.page.heroes)
				{
					if (sh.name == "Grant")
					{
						s += "|The lycanthropes of Hayill petition you early on, recognizing your efforts in ridding them of Frico, and pledging their support for your conquest of the island. \n\nIn return, the Alpha asks only that his people be recognized as people, and that they will be welcomed the same as anyone else. It seems a simple enough request, and your relations with Hayill have been good, so you agree.\n\nSo long as the lycanthropes conduct themselves in a civilized manner, their lycanthropy, in and of itself, will not be an offense, and they will not have to hide from the rest of the island.";
						// break stops the scan, so the page is added at most once even if there
						// are duplicate "Grant" entries.
						break;
					}
				}
			}
			
			// Two pages: the dealings with Crest and Tsarath, then the island's growth.
			s += "|With control over Lukatt's seas firmly in your grasp, you are able to send envoys to both the nations of Crest and Tsarath, requesting that they cease their use of the island and recognize your sovereignty. \n\nTsarath's King agrees fairly readily, but the King of Crest is not pleased, and he attempts to take Lukatt by force. \n\nYour mastery of Lukatt's waters, of course, renders his efforts utterly useless. You are able to destroy or seize most of the enemy ships, and Crest quickly agrees to a truce. \n\n|In a short few years, the island's dangerous monsters have all but disappeared, and Lukatt becomes a bustling hub of trade replete with eager immigrants looking to build and start fresh lives. \n\nAlthough many of the island's inhabitants still bear brands upon their necks, in time these marks come to be seen as the marks of pioneers, and not of criminals; people who had, perhaps in the past made mistakes, but who struggled hard to survive and make the most of their setbacks.\n\n";
			
			// al is declared here but is also used by EndingLeave, because switch sections share
			// one scope.
			int al = 0;
			
			// Debug mode uses alignment 0 without reading heroes[0].
			if (debug) al = 0 ;
			else al = Paging.page.heroes[0].alignment ;
			
			// Alignments 1 and 2 have their own law page. Any other value, 0 included, falls to
			// the default page.
			switch (al)
			{
			default:
				s += "|You are careful to clearly and fairly spell out the new laws of the land, ensuring that fair, elected courts handle criminal issues, and that everything is carefully recorded and reviewed, with punishments commeasurate to crimes and equal treatment for men, orcs, and natives alike. \n\nSome rankle under these laws, but you work hard to ensure that they are applied as evenly as possible, and most of the people immigrating from the other nations find the adjustment to be quite straightforward. \n\nThough some would say that you wasted an opportunity to embrace a new, freer way of life, nobody argues that your reign is not fair.";
				break;

			case 1:
				s += "|Reluctant to fall into the same pattern that resigned so many people to the island in the first place, your application of law is basic, with a small, publicly elected court that oversees only the most severe forms of crime. \n\nA great deal of autonomy is given to individual communities to carry out justice in the ways they feel best fit their people, and the island is soon divided into counties, each following slightly different models of law, some more resembling those of Crest, some resembling those of Tsarath, and some a unique mixture of both. \n\nMost immigrants are able to find a community in which they can feel safe and comfortable, and though the mixture of laws can be confusing for some, the island attracts a wide range of interesting and diverse people.";
				break;

			case 2:
				s += "|Thoroughly unsettled by your encounter with heavy-handed justice, your laws are minimal, and communities are left to mostly fend for themselves.\n\nThe island still has a large criminal population, and is widely seen as a land where the convicted can find a second chance at life. This frontier-style governance scares off many who might otherwise find the island attractive, but it means that your population consists of only the hardiest and the bravest, and your people gain a reputation as such. \n\nLukatt makes an exciting destination for would-be adventurers and treasure hunters, eager to delve into the countless ruins where monsters still dwell, and submerge themselves in history, gold, or blood.";
				break;
			}
			
			// Debug mode adds one generated hero for each hero enum member, Bato through Zantanak,
			// 21 in all, so that every epilogue can be seen.
			if (debug)
			{
				nextHero = hero.Bato;
				while ((int)nextHero < (int)hero.Length)
				{
					SavedHero sh = new SavedHero();
					sh.name = nextHero.ToString();
					// The enum member is Captain, but the epilogue switch matches "Captain Logus".
					if (sh.name == "Captain") sh.name = "Captain Logus";
					// The coin flip is overwritten by the assignment just below, so every
					// generated hero has trust 0 and gets the lower-trust epilogue.
					if (Gmath.FlipCoin()) sh.trust = 3f;
					else sh.trust = 0f;
					
					// shortcut-turn off alliances
					sh.trust = 0f;
						
					Paging.page.heroes.Add(sh);
					// Steps through the enum by integer. The loop ends when it reaches Length,
					// leaving nextHero at Length.
					nextHero = (hero)((int)nextHero + 1);
				}
			}
			
			// Each hero whose name has a case adds one epilogue; names without a case add nothing.
			// Each epilogue is "|>n|?S|text", which becomes a picture page, a side page and the
			// text. Trust of 3 or more picks the warmer text and the next picture: Bato uses
			// picture 11 at trust 3 and picture 10 at trust 2.9.
			foreach (SavedHero sh in Paging.page.heroes)
			{
				switch (sh.name)
				{
				case "Bato":
					
					// The text side stays with the hero: Bato always uses "?L", matching his
					// scrollTextOffset of -200 in TrustConversation.
					if (sh.trust >= 3f) s += "|>11|?L|Bato was excited about the rebuilding of the island before the conquest of it was even completed.\n\nFor a while, he regularly came to you with revision upon revision for a plan to renovate the capital city of old Lukatt, and when you finally had the whole of the island under your control and gave him the go-ahead, he actually wept openly.\n\nWith his efforts, the capital became a respectable seat for your new nation, and Bato now handles the rebuilding efforts in an official capacity, managing the shipments of supplies, brokering trade deals, and negotiating with foreign guilds for material and labour.\n\nHe remains stalwart, reliable, and your close friend.";
					else s += "|>10|?L|Once the immigrants began arriving, Bato became swept up in the rebuilding effort. \n\n He always preferred routine labour to combat, so he eventually signed on with a group of people heading out to set up a camp in the lower Knightwood region.\n\nThe last you heard from him, he is still there, building homes for new immigrants and keeping himself quite busy.\n\n";
					break;

				case "Beauregard":
					
					if (sh.trust >= 3f) s += "|>14|?L|Beauregard was particularly overwhelmed by all of the changes sweeping over the island, and often came to you for advice and guidance.\n\nKnowing that he was once a military officer, you appointed him as a general in charge of rebuilding new Lukatt's military.\n\nAt first, he was shocked, but he didn't want to disappoint you, and having a familiar responsibility to focus on seemed to give him some purpose. He eventually began to shed his doubts and find his feet once more.\n\nNow, General Beauregard lives at Spartill Lodge, but he is often at your side and at your table, advising you on military and tactical matters, and offering you and the new nation the same support you once offered him.";
					else s += "|>13|?L|Beauregard was particularly overwhelmed by all of the changes sweeping over the island. \n\nWhen word got out that he was a survivor from old Lukatt, and that he was several hundred years old, he began to be harassed by people calling themselves historians; people who didn't like the way their accounts of Lukatt's history differed from his, and one day he simply disappeared.\n\nHis whereabouts are unknown.";
					break;
					
				case "Borfalgor":
					
					if (sh.trust >= 3f) s += "|>17|?L|When it became obvious that marauding goblin tribes were a threat to the burgeoning civilization, Borfalgor offered to head the effort to get them under control. He seemed convinced that they could be confined to their own lands without exterminating them, and wanted to try.\n\nThe effort, however, did not go well, and he has since given up on trying to bridge the gap between the goblins and the rest of civilization.\n\nHe currently wanders the island, sending you regular reports regarding monster populations and rebuilding progress. He promises to return soon, once he feels like he has a proper grasp on his place in the world.";
					else s += "|>16|?L|Borfalgor disappeared when the first boat of immigrants arrived.\n\nThough it's possible that he simply retreated to watch the island's progress from a distance, you have heard some reports that he stowed away on the ship as it returned to the mainland.\n\nYou can't be certain, but he is probably exploring on his own, seeing more sights than any goblin ever has before.";
					break;
					
				case "Borgnina":
					
					if (sh.trust >= 3f) s += "|>20|?L|Borgnina seemed to only grow more confident as time passed, devoting herself entirely to shepherding the soul of the new nation rising up around her.\n\nBecause she was never actually reprimanded or excommunicated from her old order, the completion of her seemingly impossible pilgrimage became widely regarded as a divine miracle, and she was soon granted station enough to outrank the men who once tried to drive her to ruin.\n\nUnder her gentle guidance, a chapter of crusaders was established on the island, and they made it their personal quest to rediscover and rebuild shrines of worship across the land.\n\nWhen he speaks to you, Leviathan tells you that he hears your people whisper their thanks to him far and wide, and he seems pleased by this.";
					else s += "|>19|?L|Though Borgnina generally approved of the changes made on the island, she was always more than a little wary about your encounter with Leviathan.\n\nShe never asked you about it directly, but you frequently got the sense that she was unhappy, and one day she told you that her pilgrimage was over, and that she was leaving.\n\n\"Be careful,\" she warned as she turned to leave for the last time. \"Remember what happened to Glamig. Don't follow her.\"\n\nThen she was gone, and you have not seen her again.";
					break;
					
				case "Byrne":
					
					if (sh.trust >= 3f) s += "|>23|?L|Byrne seemed unsure of himself after the island's conquest was completed, afraid of his hunger and afraid that a purge of dangerous monsters might include him.\n\nIn order to assuage his fears, you appointed Byrne as a dignitary, to be your point of contact with any communities of cooperative monsters still remaining on the island, and found him a personal cook who would be unafraid to get creative with including blood in the food.\n\nHe immediately took to both, and now spends his days traveling the island with his entourage, swaddled in finery, and brokering alliances and contracts with those people less inclined to the light of day.\n\nHe remains your friend, still reporting to you and frequently attending your events, and perhaps ironically, looking more the part of a vampire lord than ever before.";
					else s += "|>22|?L|Byrne stayed close to you after things on the island began to move quickly, seemingly afraid that he would be caught up in the purge of monsters. \n\nThough you reassured him of his safety repeatedly, he grew more and more paranoid, sequestering himself away for days on end.\n\nEventually, due to his irregular feeding, he went berzerk and attacked some travelers. By the time you heard about it, he had already been hunted down and killed by a vigilante adventurer.\n\nThis has, of course, done little to improve the opinion of the populace regarding vampires, and reports of them on the island are becoming more and more scarce.";
					break;
					
				case "Captain Logus":
					
					if (sh.trust >= 3f) s += "|>26|?L|Logus was anxious to get back out to the water once he knew it would be safe, but he seemed reluctant to just abandon you to the island. Seeing an opportunity for a compromise, you appointed him Admiral of Lukatt's navy.\n\nHe tearfully and graciously accepted the offer, and worked hard to oversee the rebuilding of just such a navy.\n\nHe spends more time in port than at sea, but he makes a point of captaining each new ship's maiden voyage and reporting to you in person on just how well the efforts are going.\n\nAdmiral Logus remains a wise, available advisor, and a good friend.";
					else s += "|>25|?L|With the seas calm once more, Logus was eager to return to the water. \n\nYou appointed him Captain of one of the ships you seized from the Crest attacks, and he has been working supply lanes to Tsarath ever since.\n\nAlthough you still do not know him very well, he makes an effort to check in with you at the capital every so often, and he seems happy to have a crew of his own once again.";
					break;

				case "Grant":
					
					if (sh.trust >= 3f) s += "|>29|?R|With the blessing of his father, Grant remained with you, to serve as a symbol of the Lycanthropes dedication to the new nation.\n\nHe has remained close, helpful, and eager to pitch in, whether you need an extra pair of hands with rebuilding or an extra pair of folded arms at a negotiation table.\n\nOwing to his high visibility, Hayill soon sees a fair amount of immigration from the mainland and becomes a secondary hub for your government, overseeing the entirety of the Knightwood region.\n\nWerewolf guardsmen in uniform are a common sight in western towns, and common folk, once wary, have come to rely upon them.\n\nGrant is very proud of this, and remains your confidant and friend.";
					else s += "|>28|?R|As your conquest of the island became inevitable, Grant returned to Hayill, and eventually became your point of contact with the Lycanthropes who made their home there.\n\nYou still see him on occasion, mostly when it is time to discuss relations or policy, and he acts the same as he ever did, approaching his duty with a hard-swallowed stoicism.\n\nHayill eventually becomes an important source of manpower, as the indefatigable people there spread out across the island, and werewolves become a common sight in the fledgling communities.";
					break;
					
				case "Greave":
					
					if (sh.trust >= 3f) s += "|>32|?R|Greave swore that he wouldn't let another travesty like the stocks occur again, so when the island was taken, he asked you to put him in charge of dismantling the remaining facilities.\n\nWhen he and his team marched on the stocks, they found them severely undermanned, and quickly rounded up what soldiers and prisoners remained.\n\nWith a little work, he was able to convert the stocks into a coastal stronghold, and he remains there, helping to coordinate rebuilding efforts on the west coast of the island.\n\nMainly, he focuses on preventing Crest infiltrators from interfering with the development of the young nation, and he remains dedicated and driven.";
					else s += "|>31|?R|Greave took the reformation of the island very seriously, and ended up making it his personal mission to dismantle the stocks and other facilities like it.\n\nHe met surprisingly little opposition, and eventually gathered what few good guardsmen he could find and returned to the Crest mainland to make sure that the general populace heard all about what Lukatt really was.\n\nHis news enraged the people, most of whom had a friend of a friend who had been shipped out, and now, at the risk of making enemies of a lot of powerful men, he is trying to start an inquest to uncover corruption within Crest's judiciary system.";
					break;
					
				case "Greening":
					
					if (sh.trust >= 3f) s += "|>35|?R|Greening seemed a bit lost once rebuilding efforts began, and was not particularly well-suited to the requisite labour.\n\nHe made an effort to help out with provisioning whenever he could, and seemed to really enjoy it, so once you had enough hands to keep things running without him, you suggested that he open his own cafe, and he took to the notion with enthusiastic delight.\n\nHe fussed over the precise design and layout of the place for far longer than was necessary, but eventually, he opened shop, and now he and a few carefully-trained assistants run a tight business.\n\nHis cafe is particularly popular with visiting dignitaries who appreciate his eccentric taste and attention to detail, and he seems happy to be there.";
					else s += "|>34|?R|Once a permanent stronghold was established, Greening appointed himself \"dinnermaster\" and set up a community eatery.\n\nHe relies on some good old-fashioned cooking for the most part, only very occasionally (he promises) testing out his magicks on unsuspecting diners.\n\nFor the most part, he remains well-liked among the people, and is glad to be using his talents for roasting entrees instead of enemies.";
					break;
					
				case "Kirilo":
					
					if (sh.trust >= 3f) s += "|>38|?R|Kirilo seemed like he was going to involve himself regardless, so when smaller communities of immigrants began to form on the island, you appointed Kirilo the head of security for a group of them and gave him the authority and funds to hire his own people.\n\nHe makes regular reports to you as to the status of his districts, and all reports suggest that under his guidance, those communities have remained very safe. \n\nHe remains well-regarded by the downtrodden (and formerly downtrodden), and would have it no other way.\n\n";
					else s += "|>37|?R|Kirilo took almost immediately to watching out for newly-arriving immigrants, accompanying convoys along the roads and making sure that everybody was safely settled in.\n\nYou hear mixed reports regarding him, some appreciative and others less so, but he is trying his best to stay involved and to give honest people a chance to dig in to their new lives.";
					break;
					
				case "Leftie":
					
					if (sh.trust >= 3f) s += "|>41|?L|When you chose to keep Leftie close instead of cutting him free, something moved within the giant man, and he devoted himself to you and to your campaigns wholeheartedly.\n\nHis breadth of experience working odd jobs and his unsinkable constitution have made him an invaluable asset to the rebuilding efforts, and he is high in demand when labour teams are being chosen.\n\nBeing away from the mainland long-term seems to have given him some sense of closure, and he works hard to ensure that his second chance at life is not wasted.\n\nHe makes his home near your capital stronghold, and still makes efforts to see you as often as he can. He often tells you to call upon him at the slightest need, and regards you highly as both a leader and as a friend.";
					else s += "|>40|?L|Leftie's mood turned foul as more people arrived on the island, and after the first few loads of immigrants arrived, he withdrew.\n\nYou heard rumors that a man matching his description was spotted with a ragtag mercenary crew.\n\nThough you can't be certain if those rumors are true or not, one thing you can be sure of is that Leftie wants no part of civilized life.";
					break;

				case "Moria":
					
					if (sh.trust >= 3f) s += "|>44|?L|Moria, having been disillusioned on the trappings of modern civilization already, seemed uneasy when your campaigns shifted from battle to rebuilding. She clearly didn't want to be part of the bustle of new and growing communities.\n\nKnowing that she preferred her life to be hard-fought, you asked her if she would consider helping on the frontiers as a ranger, hunting and scouting, and this idea seemed to appeal to her.\n\nYou hardly ever hear from her anymore, but she is spotted from time to time in town, selling pelts or meat at the marketplaces, and sometimes guiding lost travelers to safe communities.\n\nShe clearly prefers to be left alone, but her continued participation tells you that she is content.";
					else s += "|>43|?L|Although Moria participated eagerly in the conquest of the island, once all of the major battles had been won, she had little interest in participating further.\n\nShe left to live on her own, away from the conveniences and confines of civilization, and you have heard no reports of her at all.\n\nPresumably she is happier to be left alone.";
					break;

				case "Nazar":
					
					// The "MarryNazar" flag takes priority over trust, and the married and trusted
					// texts share picture 47.
					if (Paging.page.playedHeroes.Contains("MarryNazar")) // you actually married him
					{
						s += "|>47|?R|Nazar made good on his promise to keep your shoulders warm, and he has cheerfully made a space for himself in your bed every night since that night in the old church.\n\nOnce events with Crest began to settle down, and it became clear that life on the island would be more relaxed, the two of you were married formally, in a grand ceremony in the capital, before a crowd of hundreds of cheering Lukattites.\n\nSupporting both your efforts to help reconstruct life on the island and you personally, people began to quietly compare him to the memory of Maxim Spartill, lord consort of the island's last queen.\n\nAs the closest and dearest admirer of his heroic form and demeanor, you find that comparison difficult to argue.";
					}
					else if (sh.trust >= 3f) s += "|>47|?R|Nazar was eager to involve himself with the labour crews once rebuilding began, and quickly established himself as \"foreman\" once again.\n\nHe remained close to you, even as rebuilding efforts spread across the island, and you began to hear rumors that he was gaining something of a reputation as a heartbreaker. Apparently he attracted a great number of interested suitors, yet rebuffed them all.\n\nWhen you asked him about it in friendly conversation, he seemed rather embarassed, telling you that there was in fact someone whose eye he was hoping to catch.\n\nNazar remains close by, making himself available for whatever you need, and continuing to turn away suitors while waiting patiently for the one he really wants to notice him.";
					else s += "|>46|?R|Nazar was seemingly involved in everything once events on the island began to pick up. \n\nHe participated eagerly in both the conquest and the rebuilding effort, lending a cheerful hand to anyone who asked.\n\nHe still comes by your stronghold to see you from time to time, and last you heard from him, he was working with a shipbiulding crew in Greenback Bay.";
					break;

				case "Paul":
					
					if (sh.trust >= 3f) s += "|>50|?R|Once the conquest of the island was complete, Paul quickly became instrumental in the rebuilding efforts.\n\nHe and some of the others came together and formed their own organization to coordinate divisions of labour and supplies, and Paul was there in the thick of it. He was frequently seen inspecting shipments in port and reviewing building sites to ensure that the work was solid.\n\nHe has since established a headquarters for his guild in Greenback Bay, where he hosts visiting experts and workers as needed.\n\nAlthough you did not personally oversee its formation, Paul makes a point of reporting the labour guild's progress to you, perhaps more as an excuse to see you face-to-face than out of necessity, and he remains very loudly fond of you.";
					else s += "|>49|?R|Paul seemed a bit lost after the island was conquered, unsure whether to celebrate with everyone else or not.\n\nThough most people seemed to have no problem with him or with giants in general, he seemed self-conscious. He went back to being a labourer for hire, ensuring that only those who truly wanted his services would have them.\n\nMost recent reports say that he is employed with a logging crew in the Knightwood region, where his knowledge of the terrain and great strength are high in demand.";
					break;

				case "Peregrine":
					
					if (sh.trust >= 3f) s += "|>53|?L|With a lack of anyone wealthy to plunder, or indeed, a lack of much use for wealth on the island at all, Peregrine found himself living his cover story full time once the island's conquest was secured.\n\nHe moved to Greenback Bay and helped out at first with the crews building Lukatt's new navy, and then later hiring on to shipping voyages.\n\nHe clearly prefers life on the move, and is so hard to track that you rarely see him, but every once in a great while, he'll stop in and force you to make time to share a drink or a dirty story.\n\n";
					else s += "|>52|?L|Peregrine particularly delighted in the conquest of the island and the struggle with Crest that followed immediately thereafter.\n\nHe traveled back and forth between Lukatt and the mainland regularly, being something of a deliberate thorn in the side of haughty politicians, and using the island as a sort of safe home base.\n\nYou have, of course, heard rumors of this, but no official complaints or reports have come to you, so for the time being, it seems unnecessary to interfere.";
					break;

				case "Rangda":
					
					if (sh.trust >= 3f) s += "|>56|?R|Rangda was adamant that she be involved with the reformation of Lukatt's military forces, and so once the conquest was complete, she set up a training camp for willing recruits.\n\nThough her teaching style was at first harsh and unpopular, she regularly came to you for advice, and eventually, she relaxed a little and learned to meet the students halfway. Attendance in her program is soaring, with a steady stream of fresh-faced men and women willing and ready to pitch in and defend their new homeland.\n\nShe is now an officer in the growing ranks of Lukatt's military, and she seems pleased to have found a place where she can live the life she chooses.";
					else s += "|>55|?R|Rangda eagerly lent her sword to the conquest of the island, and was one of the first to pledge herself as a permanent citizen of Lukatt.\n\nShe was instrumental in the formation of Lukatt's military, eager to work with veterans and soldiers outside of the context of Tsarath's laws, and she even spearheaded a training program specifically for women and girls.\n\nReports on her progress suggest that she is not particularly popular with her recruits, however, as she tends to be harder on them than even the standard military training programs.\n\nAttendance in her program is low, and the dropout rate is high.";
					break;
					
				case "Rosaline":
					
					if (sh.trust >= 3f) s += "|>59|?R|When politics began creeping in to the island, Rosaline insisted on offering her services to you as an informant and spy. Seeing that she would not be dissuaded, you accepted her offer.\n\nOstensibly, she haunts your events as a courtesan, sometimes as a Lukattite and other times masquerading as a foreign dignitary. Her extensive training in subterfuge serve her well in this, often providing interesting insight, and she soon becomes indispensable at the negotiating table.\n\nShe insists that she finds the intrigue of court both more palatable than assassinations and more fun than she had expected, so she remains on hand, eager to attend any event you need her for.";
					else s += "|>58|?R|Rosaline was happy to be a part of the young nation rising on Lukatt, and offered her services to you as an informant and a spy.\n\nThough you had some doubts initially, a few test cases have proven her extraordinarily competent in this regard, and she was able to give you ample warning in a few situations when agitators from Crest planned to undermine your new nation.\n\nShe is a constant fixture in your stronghold and at any political arrangements that arise, and she seems pleased to be involved.";
					break;
					
				case "Shapiro":
					
					if (sh.trust >= 3f) s += "|>62|?R|Once your permanent stronghold was secured, Shapiro set out to establish a formal guild of magic on the island, a task he claimed was more borne of necessity than of desire. With a little time and effort, he was eventually able to arrange an appropriate facility a short distance away from your capital.\n\nThough his demeanor is at a times cold and unsettling, his knowledge regarding magic is undeniably broad, and his experience in guild practice and politics has been especially valuable as your people continue to uncover strange arcana all over the island.\n\nHe makes himself available for consultation whenever any relevant situations arise, but mostly he happily keeps to himself in the new guild, taking apprentices, conducting his (assuredly safe) experiments, and giving the arcane arts a solid foothold in your new home.";
					else s += "|>61|?R|When the conquest was complete, Shapiro did what any self-respecting sorcerer would do; he hired a crew to build an ominous tower a short distance from your stronghold and moved in.\n\nHe spends his days in isolation, researching and experimenting, venturing out only once in a while to browse the markets for supplies or to replace a singed coat, and he seems quite content to play the role of the hermit wizard.";
					break;
					
				case "Vankan":
					
					if (sh.trust >= 3f) s += "|>65|?R|Relieved beyond measure that you had not been forced to slay Leviathan, Vankan devoted himself to the divine beast's worship. His unique gift apparently made it easier for him to commune, and so Vankan alternately serves you as an advisor and, when it is needed, as a mouthpiece for Leviathan.\n\nDespite his protests, a small cult has risen up around him, and you have encouraged him to accept the role and to guide them with compassion and humility.\n\nHis newfound \"Sunken Order\" works tirelessly to help new settlers however they can, and to remind people to thank Leviathan for their small fortunes, and Leviathan tells you, both through Vankan's voice and through his brief communions with you, that he is pleased at their efforts.\n\nAs for Vankan himself, he is busier than ever before, but also seems at peace, and still regards you most warmly.";
					else s += "|>64|?R|Vankan stayed with you during and after the conquest of the island, seemingly reluctant to let you out of his sight.\n\nThough he said nothing and put on a cheerful face, something was clearly bothering him.\n\nOne day, as negotiations with Crest dignitaries were about to commence, one of the man's aides pulled a blow gun and launched a dart at you. As if he knew it was coming, Vankan threw himself in front of you, and the dart struck him instead.\n\nHe died in your arms a moment later, ravaged by poison as your guards put your would-be assassin to the sword, but when he went, his face seemed peaceful.";
					break;

				case "Wisaka":
					
					if (sh.trust >= 3f) s += "|>68|?R|Wisaka seemed to have no place to fit in once the rebuilding started, but for his fondness of you personally, he stuck around anyway. He talked about going to Hayill from time to time, but never actually packed up and left.\n\nOnce you began receiving foreign dignitaries in your stronghold, however, things began to change. Idly plucking away at his lute one day in court, a visiting noblewoman became absolutely enraptured with him. She immediately contracted the construction of a summer home on the island, and she positively insists on organizing eccentric annual festivals that showcase the varied talents of native Lukattites.\n\nOpinions of these festivals range from inspired to tasteless, but Wisaka features prominently, and he seems thrilled to be widely known and well-regarded.";
					else s += "|>67|?R|Wisaka stayed with you during the conquest of the island, but afterward, when the adventuring gave way to rebuilding and politics, he lost interest.\n\nHe left your company and made way for Hayill in order to be with other lycanthropes, but even that place failed to hold his interest for long.\n\nNow, you hear people talk from time to time of \"The Howling Bard\" who wanders from place to place, meeting new people every day but never content to stay around for long.";
					break;
					
				case "Zantanak":
					
					if (sh.trust >= 3f) s += "|>71|?L|As communities grew and your influence continued to expand, Zantanak seemed to have trouble adapting, and one day asked you where he fit into your plans.\n\nSince his only obligation to you was to serve as your bodyguard and advisor, during your discussion with him, you determined that he would in fact have time to pursue other interests, and almost immediately, he asked you if he would be allowed to take a wife.\n\nYou granted him permission to wed any woman who would have him, and he seemed satisfied.\n\nZantanak has not yet chosen a wife, but seems to appreciate the consideration, and as time passes, he seems to settle more and more. He makes friends, saying he is \"establishing contacts\" and tours the stronghold to \"maintain visibility\" but it is clear that he is beginning to enjoy his time spent amid mortals.";
					else s += "|>70|?L|Zantanak remained by your side faithfully and obediently, serving as your bodyguard and advisor continually, as your pact with him demanded.\n\nLoathe to wear a disguise, he has taken to dressing in regal fineries and making a show of his advisory role, and he seems to take great pleasure in the startled expressions of visiting politicians.\n\n";
					break;
				}				
			}
			
			// After all hero epilogues, the scene loads "TheEnd".
			nextLevel = "TheEnd";
			break;
			
		case cutscene.EndingLeave:
			
			// you leave the island by ship
		
			usePicture = 8;
			// EndingLeave has the same structure as EndingStay: a shared opening, an alignment
			// page, a shared line, then per-hero epilogues. Afterwards it loads "TheEnd". Debug
			// mode always plays this case.
			musicIndex = 9;
			
			s = "With the death of the Leviathan, the seas and skies surrounding the island went eerily calm, as though mourning the loss of their master.\n\nA few weeks of searching eventually turned up a ship in the Miser's Purse that could be made seaworthy with a little work, so you relocated your stronghold one last time and made it your project.\n\nWhen the work was complete, your band piled on and nervously set out into the calm sea, and before long, the island of Lukatt was a distant speck on the horizon as you sailed for the Orc Nation of Tsarath.";
			
			// Uses al declared in EndingStay. When this case is reached directly, al gets its
			// value here.
			if (debug) al = 0 ;
			else al = Paging.page.heroes[0].alignment ;
			
			switch (al)
			{
			default:
				s += "|You settled in Tsarath quickly, managing to find a quiet place to live somewhere people wouldn't ask a lot of questions.\n\nYour time spent struggling for survival on the island seemed like a distant nightmare, and the familiar rhythm of calm daily life welcomed you once again.\n\n";
				break;

			case 1:
				s += "|After leading such a large band of people, returning to a regular civilian life seemed dull, so instead you traveled to a small community on the frontiers of Tsarath, where bands of nomads roamed and survival was hard-fought.\n\nThere, you built a modest homestead for yourself, and you lived out your days working for a satisfying life that felt well-earned.\n\n";
				break;

			case 2:
				s += "|Your experiences on Lukatt made a return to normal civilian life all but impossible, so you ended up joining a mercenary band in order to prevent yourself from becoming too comfortable.\n\nThough you still managed to keep a small home near a frontier town, you traveled often, and that life suited you better than putting down roots ever had. Your work afforded you an endless variety of interesting new experiences, and life was never boring.\n\n";
				break;
			}
			
			s += "Most of the people you counted among your band went their separate ways.\n\n";
			
			// The same generated heroes as in EndingStay, all with trust 0.
			if (debug)
			{
				nextHero = hero.Bato;
				while ((int)nextHero < (int)hero.Length)
				{
					SavedHero sh = new SavedHero();
					sh.name = nextHero.ToString();
					if (sh.name == "Captain") sh.name = "Captain Logus";
					if (Gmath.FlipCoin()) sh.trust = 3f;
					else sh.trust = 0f;
					
					// shortcut-turn off alliances
					sh.trust = 0f;
						
					Paging.page.heroes.Add(sh);
					nextHero = (hero)((int)nextHero + 1);
				}
			}

			
			// Uses the same picture numbers and sides as the EndingStay epilogues, so each hero
			// keeps the same portraits in both endings.
			foreach (SavedHero sh in Paging.page.heroes)
			{
				switch (sh.name)
				{
				case "Bato":
					
					if (sh.trust >= 3f) s += "|>11|?L|Bato, a devoted friend to the very core, was always close at hand once you arrived in Tsarath.\n\nThough he sometimes bordered on overbearing, he always put on a bright face and kept after you to take care of yourself, and having him nearby made the transition into your new life easier.\n\nHe made a point of helping out with repairs, construction, and hunting in your new home whenever an opportunity arose, and eventually attracted the attention of a few bright-eyed young orcs who follow him around like lost pups.\n\nHe managed to shape them up into a freelance labour crew, and seems happy to be at the center of their attention.";
					else s += "|>10|?L|Bato, a small man even by human standards, had difficulty finding work in a nation already oversaturated with strong orcish labourers.\n\nHe eventually found a labour commune that was willing to take him in, and he worked hard to earn his keep, but found it more difficult to earn the respect of his peers.\n\nHe frequently suffered abuse of all sorts at their hands, and eventually, he left, choosing a solitary life over the constant ridicule.\n\nYou have not heard from him since.";
					break;

				case "Beauregard":
					
					if (sh.trust >= 3f) s += "|>14|?L|Seeing his whole world in shambles was painful for him, so convincing Beauregard to come to Tsarath with you was not difficult. He had even been there once before, hundreds of years past, and seemed eager to see their progress.\n\nHe eventually found himself a place in one of the many Tsarathi military schools, where spending his time training and parenting the young orc boys seemed to soothe his confusion, and his mood lightened considerably in the years that followed.\n\nHe never had a chance at marrying, but surrounded as he is by his adopted nephews, his life is a happy one.";
					else s += "|>13|?L|Though he helped with building the boat, Beauregard was unwilling to leave behind the only home he had ever known, and he did not make the journey to Tsarath with you.\n\nHe remained on Lukatt and moved into Spartill Lodge, one of the few remaining familiar places to him, and is presumably still there, making a place for himself among the people who still dwell on the island.\n\n";
					break;
					
				case "Borfalgor":
					
					if (sh.trust >= 3f) s += "|>17|?L|Borfalgor was eager to see the world outside of Lukatt, and made the journey to Tsarath with you, unafraid of the consequences.\n\nThough his reception in Tsarath was not exactly warm, he was for the most part tolerated.\n\nOne day in the marketplace, thanks to his keen eye for jewelry, he spotted a trader selling fake stones and managed to very publicly prove the man's fraud. He was approached by a merchant and offered an ongoing job overseeing and appraising valuables.\n\nHe draws a lot of business to the shop on his novelty alone, and he gets to see an endless parade of priceless treasures brought before him, all without having to leave his lavish accomodations, and he seems happy with the place he has found himself.";
					else s += "|>16|?L|When your band began work on the boat, Borfalgor, unsure of your destination or your motivations, disappeared one night and did not return.\n\nPresumably, he has returned to whatever it was he was doing before you found him, living his life on the island where he was born.";
					break;
					
				case "Borgnina":
					
					if (sh.trust >= 3f) s += "|>20|?L|Borgnina threw away her raiments before the boat landed in Tsarath. Though her faith in her God was shaken, her faith in her order had been long since exhausted, and she no longer wished to identify with them.\n\nInstead, she took it upon herself to exemplify her faith personally, and live her life more freely than she had before.\n\nShe took a home in a slum by choice, and tried her best to be an uplifting influence to the downtrodden people who surround her, and after a few years, she even married a strong orc who adored her adamant spirit.\n\nLife for Borgnina is not how she imagined it, but she claims she has no regrets.";
					else s += "|>19|?L|Since she had come to Lukatt voluntarily, when you arrived in Tsarath, Borgnina immediately began to make arrangements for transport on another ship bound for Crest.\n\nShe returned to her previous community in order to announce the success of her pilgrimage, but then quickly requested transfer to another hamlet, where she has settled back into old patterns, serving as an agent of law and faith.";
					break;
					
				case "Byrne":
					
					if (sh.trust >= 3f) s += "|>23|?L|Despite the danger, Byrne came with you on the boat to Tsarath, eager to leave the memory of his time with Frico behind him.\n\nWrapped in white robes, he hid in a leper colony where he thought nobody would look for a vampire, and he was so shocked by the understanding welcome he was given, he decided to make his permanent home there.\n\nHe subsists on the blood of wildlife and of grateful volunteers, and he serves quietly as the colony's protector and their connection to the outside world.";
					else
					{
						// Here the picture and side pages are added first. The text page, chosen
						// by "KilledFrico", begins with its own '|'.
						s += "|>22|?L";
						
						if (Paging.page.playedHeroes.Contains("KilledFrico"))
						{
							s+="|Byrne wasn't particularly interested in leaving Lukatt, so when the boat left, he stayed behind.\n\nHe haunts the woodlands of Knightwood still, preying on the wildlife and unsuspecting travelers as it suits him, and relishing his freedom.";
						}
						else
						{
							s+="|Byrne returned to Frico's service when you left the island.\n\nHe quietly did as he was told for many years thereafter, bringing Frico many guests, some to meet their fortunes, and others to meet their doom.";
						}
					}
				
					break;
					
				case "Captain Logus":
					
					if (sh.trust >= 3f) s += "|>26|?L|Logus stuck close to you when you arrived in Tsarath. He still had sympathetic contacts there, so he managed to find you shelter and work early on, and generally made the transition to your new surroundings much more agreeable.\n\nAfter a time, he began to feel the call of the sea once again, so he pulled some strings and eventually got put in charge of another ship working for a private merchant corps.\n\nHe still tries to stay in touch with you when he can, but he is happy to be back in his element.";
					else s += "|>25|?L|After arriving in Tsarath, Logus contacted a few people who had heard of him, and managed to get signed on with a privateering crew as a ship's mate.\n\nHe wasn't thrilled about having to take orders from someone else, but given the choice, he decided that it was more worth it to be out on the water than not, and as far as you know, he is still with that crew, running odd shipments for merchant houses.";
					break;

				case "Grant":
					
					if (sh.trust >= 3f) s += "|>29|?R|Grant was reluctant to board the ship at first, but after a heart-to-heart talk, he decided that he could always return later, and nervously left his homeland behind him.\n\nMore than able to keep pace with the orcs of Tsarath in terms of physical strength, he busied himself with being generally helpful, and eventually made himself a fixture on the docks in the town where you landed.\n\nHe often wondered aloud about how long he should stay and about what he would say to his father when he went home, but one day, one of the other workers at the dock confessed to having feelings for him, and the talk of going home disappeared overnight.\n\nThey live together now in a cabin they built themselves, and Grant's gruff demeanor seems to have softer corners.";
					else
					{
						// Same split as Byrne: picture and side pages first, then the text that
						// depends on the Frico flag.
						s += "|>28|?R";
					
						if (Paging.page.playedHeroes.Contains("KilledFrico"))
						{
							s+="|Grant returned to Hayill to share in the celebrations over the death of Frico.\n\nWith the vampire lord vanquished, Hayill quickly became the dominant power on the island, and set up a rogue coalition between the most prominent towns.\n\nGrant is still there, his heroic deed done, watching the development of the island from the front line.";
						}
						else {
							s+="|Disgusted with your broken promise, Grant left your company as soon as you made it clear that you would be leaving the island.\n\nRather than face the shame of returning to Hayill empty-handed, Grant gathered up a few of his werewolf friends and staged an assault of his own on Frico's castle.\n\nMany on both sides were slain, including Grant himself, but Frico survived, and declared open war on the island's lycanthropes.\n\nThe Knightwood region is now a deadly warzone, with fangs and claws lashing out from behind every shadow, and until one side is exterminated, it seems likely to stay that way.";
						}
					}

					break;
					
				case "Greave":
					
					if (sh.trust >= 3f) s += "|>32|?R|Knowing that returning to Crest would be the end of him, Greave instead tried to get the word out about the atrocities of the island by notifying the Tsarathi authorities through anonymous missives.\n\nWhen the authorities failed to do anything about it, he took on the moniker \"Crowquill\" and began distributing stories of events on the island to the public at large, leaving them in busy places and generally making himself impossible to find.\n\nThough nothing has been done in an official capacity, he buries a wry smile in his beard as he hears customers gossiping about his latest pages at the smithy where he works, and people have begun independantly copying and spreading his work around.\n\nEventually, he tells you, something will snap.";
					else s += "|>31|?R|Satisfied to be out of immediate danger, Greave soon made arrangements to return to the Crest mainland and report on what he had seen.\n\nHe seemed confident that use of the stocks would cease once it became clear that escape was now possible, but when he tried to inform people what had happened, he was quickly tried as a deserter and found guilty.\n\nHe is now interned somewhere on the mainland.";
					break;
					
				case "Greening":
					
					if (sh.trust >= 3f) s += "|>35|?R|Not finding much demand for his pastries in Tsarath, Greening was nonetheless determined to make an impression on his stubborn orc hosts.\n\nHe shifted his focus onto grilling, and through practice and arcane taboo, he was soon able to serve up a rack of barbequed ribs that even an ogre would swoon over.\n\nHe now wages open war against empty orc bellies in his popular grill pit, where he serves strong sauce and stronger beer, and to his delight, he even manages to move a few baskets of butter biscuits now and then.";
					else s += "|>34|?R|Greening faced some significant culture shock when trying to integrate into Tsarathi life, finding little demand for his passionately-produced pastries.\n\nSettling for crafts gradually further and further from his heart, he eventually found a place in a butcher, where his careful eye for detail goes largely unappreciated.\n\nHe gives away his conjured cookies for free, hoping they will catch on, but so far the only real demand comes from odd gangs of poor children.";
					break;
					
				case "Kirilo":
					
					if (sh.trust >= 3f) s += "|>38|?R|Kirilo, feeding his ever-present need to fight for the downtrodden, found his place in Tsarath at one of the many orphanages, where his kind and selfless attitude was quickly appreciated.\n\nHe earns coin by working as a runner most days, and then returns home to his boys and to a gaffer who is growing more fond of him by the day.\n\nIt isn't nearly as dramatic a life as he is used to, but he concedes that perhaps he has had enough life and death drama for one lifetime, and seems content to settle down.";
					else s += "|>37|?R|Used to being surrounded by humans, Kirilo was was accustomed to being stronger than his peers, but in Tsarath where competition for status is fierce, he found himself to be actually quite slight in comparison to his fellow orcs.\n\nWhen trying to stop a thief in the market one day, he found himself hopelessly outmatched, and was badly beaten. In the weeks that followed, poor medical care resulted in his condition worsening, and he spent his final night alone in an alley in an impoverished slum, his spirit as broken as his body.";
					break;
					
				case "Leftie":
					
					if (sh.trust >= 3f) s += "|>41|?L|Initially, Leftie did not want to get on the boat, claiming that it was better for him to just stay and be forgotten.\n\nWhen you tried to convince him, he got agitated, and you fought in the sand.\n\nYou punched him and told him you weren't leaving him behind, and he held you and wept, with the rest of your band awkwardly trying not to stare.\n\nBefore long, you were gliding out to sea with Leftie by your side, his swollen black eye shining with appreciation.\n\n|In the years thet followed, Leftie was always close by, backing your every move and decision, and he never forgot that you were the one who had faith in him even when he had none in himself.\n\nHe seemed wholly unbothered by a life of hard labour in his new home among the orcs of Tsarath, and he made a point of living somewhere nearby, and scarcely went more than a few days without at least stopping in to see how you were doing.\n\nThough he always had a quick temper, he was also loyal and quick to forgive, and you never observed Leftie to be the monster he claimed to be.";
					else s += "|>40|?L|Leftie was helpful and enthusiastic about repairing the boat, but on the morning you were ready to leave, he told you he wouldn't be coming.\n\nStill unwilling to speak of his crimes, he only said that he was better off on Lukatt, and would not be dissuaded.\n\nHe wished you well and stood on the beach as you left, waving you off, and that was the last you ever saw or heard of him.";
					break;
					
				case "Moria":
					
					if (sh.trust >= 3f) s += "|>44|?L|Although she had no love for the idea of returning to civilization, you managed to convince Moria that Tsarath would offer ample opportunities for a survivalist lifestyle, and she agreed to make the journey with you.\n\nNearly immediately upon arrival, she set out for Tsarath's rugged tundra frontiers, and took up company with a band of loosely-affiliated nomads, moving from place to place as the seasons turned, and earning their living by the sweat of their labour.\n\nYou only saw her once after that, but she was still strong, healthy, and glad to be living a life that she felt she had properly earned.";
					else s += "|>43|?L|Moria left after your battle with Leviathan was over, saying she had no interest in going back to the mainland.\n\nShe packed up her meager things and headed off into the wilds of Lukatt alone, where she takes great satisfaction in her daily struggles to survive.";
					break;
					
				case "Nazar":
					
					if (Paging.page.playedHeroes.Contains("MarryNazar"))
					{
						s += "|>47|?R|Nazar was obviously distressed at the idea of going back to Tsarath, but he held your hand tightly as the view of the island grew distant across the water.\n\nWhen you arrived at the mainland, he was surprised to find the Tsarathi commonfolk showing a great deal of support and sympathy for those bearing the scapegoat brand.\n\nWithout the need to live a secluded life, Nazar became a social member of the rural community where the two of you lived, and you were eventually married in a small temple, according to Tsarathi traditions.\n\nYou live together in a cottage that you built with help from your neighbors, and your life is both simple and fulfilling.";
					}
					else if (sh.trust >= 3f) s += "|>47|?R|Torn between his dislike of Tsarathi laws and the idea of losing you to them, Nazar nervously accompanied you back to the mainland.\n\nThough he had grown up in one of the Tsarathi military schools, he had no family to speak of and no real place to go back to, so he stuck close by your side, an obvious affection for you shining through his every move.\n\nHe was eventually able to find steady work as woodsman, and made his permanent home as close to you as he could manage.\n\nIndeed, it became hard to remember a time when Nazar's affection and support were not a constant feature of your life.";
					else s += "|>46|?R|Nazar helped you make preparations for the trip, but refused to return to Tsarath, saying he preferred to remain on Lukatt instead.\n\nHe went to Greenback Bay, where he found himself high in demand on labour teams and guard teams, as well as in the arms of lonely castaways, and is as happy there as he has ever been.";
					break;

				case "Paul":
					
					if (sh.trust >= 3f) s += "|>50|?R|Paul was excited to be part of all the activity surrounding your departure, and it wasn't until you were out at sea already that he started having second thoughts.\n\nYou managed to talk him down, however, and when you finally arrived in Tsarath, Paul drew less attention than he had expected.\n\nThough not exactly common, many of the people there had seen their share of giants already, and when he made himself available for labour jobs, he quickly found himself with as much work as he could handle.\n\nBeing part of a community was a new experience for Paul, but he found it to his liking, and he soon moved into a permanent home of his own construction in a small frontier town, where he remains busy and content.";
					else s += "|>49|?R|Paul was happy to have been helpful with your survival, but he mostly got in the way when it came to repairing the boat, and he eventually decided that his time with you was at an end.\n\nHe made a home for himself near Spartill Lodge, where he continues to work the forests for anyone willing to pay him for his time.";
					break;

				case "Peregrine":
					
					if (sh.trust >= 3f) s += "|>53|?L|Peregrine had previously spent a great deal of time working as a sailor as a cover for his burgling, and he took your move to Tsarath as an opportunity to embrace that work full-time.\n\nIt didn't take him long to secure a position working on a merchant ship, and he is now well-paid to make shipping runs back and forth for some of the very people he used to burgle.\n\nThough he sometimes complains that he misses the excitement, he adds that not having to constantly look over his shoulder and fear for his safety is a nice perk, and he seems content in the choices he has made.\n\nWhenever he is in port, he makes a point of checking up on you and stopping by to share a bottle of whatever expensive liquor he has managed to stow away.";
					else s += "|>52|?L|Once you arrived in Tsarath, Peregrine began burgling again almost immediately.\n\nHe quickly found, however, that without his previous network of contacts, the profession was much more dangerous than he was accustomed to, and a persistent manhunt for him has been on ever since his first heist.\n\nHis life is spent nervously hiding from bootsteps in mouldering hovels and sleeping with one eye open.";
					break;

				case "Rangda":
					
					if (sh.trust >= 3f) s += "|>56|?R|She deliberated on the issue for quite a while, but ultimately, Rangda decided to remain on Lukatt instead of returning to Tsarath, knowing that she would eventually be subject to the familiar confines of the law once again.\n\nShe saw you off on the beach and then made her way to Marsaven, where she worked hard to prove herself to the people there and integrate into the community, and eventually became a guardsman.\n\nLife on Lukatt isn't easy for her, but when she wakes up and straps on her uniform each day, she feels as though she's made the right decision.";
					else s += "|>55|?R|Rangda refused to return to Tsarath, and left your company as soon as you found the boat.\n\nShe eventually made her way to Marsaven on the southeast side of the island and decided to settle in, but has had difficulty making friends, as many of the people there have little patience for her attitude.\n\nShe is still finding herself, but does not regret leaving her old life behind.";
					break;
					
				case "Rosaline":
					
					if (sh.trust >= 3f) s += "|>59|?R|Upon arriving in Tsarath, Rosaline did exactly what she said she would do; she found herself a bawdy, bustling tavern and refused to leave until they hired her on as a dancer.\n\nMore than capable of handling herself in a rough crowd, she now dances burlesque to the delight of throngs of merrily drunken orcs, and finds herself rather fond of the attention she gets.\n\nShe now makes plenty enough coin in tips to clothe herself in lavish silks and fine jewelry, and has a long list of devoted admirers.\n\nShe still worries that someday her old troupe will catch up with her, but for the time being, she is meeting life head-on and having a lot of fun in the process.";
					else s += "|>58|?R|Rosaline seemed to be nervous about making the journey to Tsarath, and so she ultimately decided to stay on Lukatt.\n\nShe said that there would be other boats eventually, since the seas had been calmed, and that she wanted time to think about what her next move would be.\n\nShe ended up going to the Pumphouse Brewery in the Bracewind region and entertaining guests who were accustomed to long waiting periods.";
					break;
					
				case "Shapiro":
					
					if (sh.trust >= 3f) s += "|>62|?R|When you arrived, Shapiro began to go through some old guild contacts he had, and quickly found himself a fairly discreet position in a Tsarathi guild sect.\n\nThough the facilities are not as convenient as he was previously used to, he found the differences in approach and attitude to be both fascinating and liberating, and manages to conduct his research more freely than before.\n\nHe is currently mentoring several young orcs as apprentices, and on the rare occasion when you see him, he speaks of them incessantly.\n\nHe is often critical of their progress, but he is clearly glad to have students once again, and overall he seems happy with his life.";
					else s += "|>61|?R|Shapiro found acceptance in Tsarath almost immediately, offering his services to a cabal of independant sorcerers.\n\nFinding their rules much less restrictive than those of the Crest guilds he was used to, he merrily buries himself in research and experimentation, earning a more or less honest wage, and swearing that he should have come to Tsarath years ago.";
					break;
					
				case "Vankan":
					
					if (sh.trust >= 3f) s += "|>65|?R|Vankan was nearly catatonic with grief after you emerged from the Bath. You spent a lot of time comforting him and helping him work through it, and when you finally concluded that Vankan's third eye had made him particularly sensitive to the divine beast's death, he became suddenly very eager to leave the island.\n\nHe seemed to practically hold his breath for the entire effort of the ship repair, and when you were finally out at sea with the island far behind you, he laid down on the deck and slept peacefully for the first time in weeks.\n\nVankan eventually found a place as a healer in a small town with a need of one, his unique gift making him a popular man for setting minds at ease as well as mending bodies. Over time, he has found his visions easier to translate into sensible advice, and he is pleased to finally have found a sense of normalcy.";
					else s += "|>64|?R|Vankan was nigh inconsolable after the death of Leviathan, sobbing for hours on end.\n\nFor whatever reason, he seemed to have been damaged directly by the divine beast's death, and he crawled back into the Bath alone, prostrating himself before Leviathan's body and begging the heavens for forgiveness.\n\nYou gave him some time, but he told you to leave him there, and eventually you were forced to do exactly that.\n\nHe did not follow you or turn up at your stronghold later, and you do not know what happened to him.";
					break;

				case "Wisaka":
					
					if (sh.trust >= 3f) s += "|>68|?R|Whether because of his daring or because of his naivete, Wisaka was enthusiastic about the trip to the mainland, and indeed, when he arrived, he made a spectacle of himself almost immediately.\n\nUnsure how to react at first, a shocked crowd gathered as Wisaka began to sing and play music, and by the time the guards arrived to see what the commotion was, people were cheering and throwing him spare coins.\n\nHe now has a sort of probationary allowance to live and work in town, and he takes full advantage of it, cheerfully socializing with the locals and frequently answering invitations to perform, as curious crowds from far and wide whisper wild rumours of \"The Howling Bard\".";
					else s += "|>67|?R|Wisaka was leery of the expedition, knowing that lycanthropes are often hunted and killed in mainland communities, so he ultimately decided to remain on the island.\n\nThough he considered going to Hayill, he didn't much care for their ongoing struggle with the Knightwood vampires, so he instead headed for Bracewind and hired on at the Pumphouse Brewery.\n\nNow he plays music for patrons, earning his way in tips, and occasionally taking adventuresome clients of his own.";
					break;
					
				case "Zantanak":
					
					if (sh.trust >= 3f) s += "|>71|?L|Though he did not relish the idea of covering his face and body, Zantanak put on a low profile once you arrived in Tsarath, and did his best not to cause you undue trouble.\n\nAt his direction, you found the headquarters of a small cult and readily convinced them to serve you, eventually forming a small community where Zantanak hides his face only from outside visitors.\n\nEventually, once your commune was well-established, he asked for your permission to take a harem, and seeing that there were several cultists eager to fill the role, you allowed it.\n\nHe is nearly as protective of his wives as he is of you, and he is a much feared, respected, and admired member of your growing faith.";
					else s += "|>70|?L|Zantanak cloaked himself in dark cloth and remained your servant and bodyguard once you arrived in Tsarath.\n\nWith his guidance, you were eventually able to find the headquarters of a small cult that you readily impressed into your service.\n\nHe is a constant voice, ever urging you to gather more power, more followers, and more forbidden knowledge.";
					break;
				}				
			}
			
			nextLevel = "TheEnd";
			break;
			
		case cutscene.TrustConversation:

			// you arrange for an ally to join you

			musicIndex = 13;
			
			// Each trust conversation adds one to alliesTrusted.
			Paging.page.alliesTrusted ++;
			// retrieve the ally chosen by the conversation options, and pick the matching picture and text side
			string heroName = Paging.page.conversationWith.Split(' ')[2];
			// The hero's name is the third space-separated word of conversationWith, or the third
			// and fourth words when they read "Captain Logus". "w0 w1 Bato ..." gives "Bato"; "w0
			// w1 Captain Logus ..." gives "Captain Logus".
			if (Paging.page.conversationWith.Split(' ')[2] + " " + Paging.page.conversationWith.Split(' ')[3] == "Captain Logus") heroName = "Captain Logus";
			
			// Sets the hero's conversation picture and shifts the first text page 200 pixels
			// toward the side that hero's epilogues use. Pictures rise by 3 per hero, from Bato's
			// 9 to Zantanak's 69, leaving the two slots after each for that hero's epilogue
			// pictures.
			switch (heroName)
			{
			case "Bato": usePicture = 9; scrollTextOffset = -200; break;
			case "Beauregard": usePicture = 12; scrollTextOffset = -200; break;
			case "Borfalgor": usePicture = 15; scrollTextOffset = -200; break;
			case "Borgnina": usePicture = 18; scrollTextOffset = -200; break;
			case "Byrne": usePicture = 21; scrollTextOffset = -200; break;
			case "Captain Logus": usePicture = 24; scrollTextOffset = -200; break;
			case "Grant": usePicture = 27; scrollTextOffset = 200; break;
			case "Greave": usePicture = 30; scrollTextOffset = 200; break;
			case "Greening": usePicture = 33; scrollTextOffset = 200; break;
			case "Kirilo": usePicture = 36; scrollTextOffset = 200; break;
			case "Leftie": usePicture = 39; scrollTextOffset = -200; break;
			case "Moria": usePicture = 42; scrollTextOffset = -200; break;
			case "Nazar": usePicture = 45; scrollTextOffset = 200; break;
			case "Paul": usePicture = 48; scrollTextOffset = 200; break;
			case "Peregrine": usePicture = 51; scrollTextOffset = -200; break;
			case "Rangda": usePicture = 54; scrollTextOffset = 200; break;
			case "Rosaline": usePicture = 57; scrollTextOffset = 200; break;
			case "Shapiro": usePicture = 60; scrollTextOffset = 200; break;
			case "Vankan": usePicture = 63; scrollTextOffset = 200; break;
			case "Wisaka": usePicture = 66; scrollTextOffset = 200; break;
			case "Zantanak": usePicture = 69; scrollTextOffset = -200; break;
			// Any other name shows picture 1 and leaves the text centred at x=250.
			default: usePicture = 1; break;
			}
			
			
			// The conversation text itself becomes the cutscene text, so any '|' in it splits
			// pages. It is then cleared so it is used only once.
			s = Paging.page.conversationWith;
			Paging.page.conversationWith = string.Empty;
			
			// In debug mode the heroes are cleared. Until Zantanak is reached, this case queues
			// itself again with the next hero in the enum; after Zantanak, nextHero wraps back to
			// Bato.
			if (debug)
			{
				Paging.page.heroes.Clear();
				if (nextHero.ToString() != "Zantanak")
				{
					nextHero = (hero)((int)nextHero + 1);
					nextLevel = "Cutscene";
					Paging.LoadScene = cutscene.TrustConversation;
					currentScript = cutscene.TrustConversation;
				}
				else
				{
					nextHero = hero.Bato;
				}				
			}
			
			break;

		}
		
		// Split keeps empty pieces, so "A||B" gives three pages, the middle one blank but still
		// waiting for input. "A|>11|?L|B" gives the pages "A", ">11", "?L" and "B".
		string[] sc = s.Split('|');
		foreach (string h1 in sc) ret.Add(h1);
		
		return ret;
	}
	
	/// <summary>
	/// Makes a clickable sprite under parent, created from tex 7 and index ind. Its tk2dButton uses
	/// spriteName for the up, down and pressed states, and targetScale is 1. The returned
	/// tk2dUIItem is the component to attach click handlers to.
	/// </summary>
	tk2dUIItem MakeButton(Vector3 coords, string spriteName, int ind, GameObject parent)
	{
		int tex = 7;
		tk2dSprite outButton = sprite.MakeSprite("button", coords, tex, ind, Color.white, 0.5f);
		outButton.transform.parent = parent.transform;
		
		tk2dButton outButtonSpriteBtn = outButton.gameObject.AddComponent<tk2dButton>();
		outButtonSpriteBtn.buttonDownSprite = spriteName;
		outButtonSpriteBtn.buttonUpSprite = spriteName;
		outButtonSpriteBtn.buttonPressedSprite = spriteName;
		outButtonSpriteBtn.targetScale = 1f;
		
		return outButton.gameObject.AddComponent<tk2dUIItem>();
	}
	
	/// <summary>
	/// The text counterpart of MakeButton: a gray label from PGUI.MakeLabel, parented and made
	/// clickable. The size is cast to int, so a scale of 2.9 becomes 2.
	/// </summary>
	tk2dUIItem MakeTextButton(Vector3 coords, string label, float scale, GameObject parent)
	{
		TextMesh tout = PGUI.MakeLabel(label, coords, label, (int)scale, 80, false, 0);
		tout.color = Color.gray;
		tout.transform.parent = parent.transform;
		
		tk2dButton outButtonSpriteBtn = tout.gameObject.AddComponent<tk2dButton>();
		outButtonSpriteBtn.targetScale = 1f;
		
		return tout.gameObject.AddComponent<tk2dUIItem>();
	}
	
	/// <summary>
	/// Random.Range with int arguments excludes the maximum, so the index runs from 0 to
	/// array.Length - 1.
	/// </summary>
	string Pick(string[] array) { return array[UnityEngine.Random.Range(0, array.Length)]; }
	
	/// <summary>
	/// Coroutine that runs the whole cutscene: music, two full-screen quads, the fade from black,
	/// the page loop, the fade to black and the scene load. It reads script, usePicture and
	/// musicIndex, so GetScript must run first. It shares breakout and textScrolling with Update
	/// and ScrollText.
	/// </summary>
	IEnumerator SetupScene()
	{
		gaudio.PlayMusic(musicIndex, 1f, 0f);
		
		// A screen-sized quad in pixel units at z=100, used as the background.
		Vector3[] meshVerts = new Vector3[] 
		{
			new Vector3(0f, -1f, 100f),
			new Vector3(Screen.width, -1f, 100f),
			new Vector3(0f, Screen.height, 100f),
			new Vector3(Screen.width, Screen.height, 100f)
		};
		
		// Two triangles, (0,2,1) and (1,2,3), share the diagonal from vertex 1 to vertex 2 and
		// together cover the rectangle.
		int[] meshTris = new int[] { 0, 2, 1, 1, 2, 3 };
		
		Vector3[] meshNorms = new Vector3[] 
		{
			Vector3.up, 
			Vector3.up, 
			Vector3.up, 
			Vector3.up
		};
		
		// v is 1 at y=-1 and 0 at y=Screen.height, so the top row of the texture sits at the
		// smallest y, matching the flipped y used for the cursor.
		Vector2[] meshUVs = new Vector2[] 
		{
			new Vector2(0f, 1f),
			new Vector2(1f, 1f),
			new Vector2(0f, 0f),
			new Vector2(1f, 0f)
		};
		
		Color32[] meshVCols = new Color32[] 
		{
			Color.white,
			Color.white,
			Color.white,
			Color.white
		};

		Mesh mesh = new Mesh();
		mesh.vertices = meshVerts;
		mesh.triangles = meshTris;
		mesh.normals = meshNorms;
		mesh.uv = meshUVs;
		mesh.colors32 = meshVCols;
		
		GameObject bgImage = new GameObject("TitleBackground");
		MeshFilter backgroundMF = bgImage.AddComponent<MeshFilter>();
		bgImage.AddComponent<MeshRenderer>();
		// The background shows cutsceneMats[usePicture] until a ">n" page replaces it.
		bgImage.renderer.material = cutsceneMats[usePicture];
		backgroundMF.mesh = mesh;
		
		

		// The same quad at z=1, for the overlay that fades the scene in and out and carries each
		// new picture during a cross-fade.
		meshVerts = new Vector3[] 
		{
			new Vector3(0f, -1f, 1f),
			new Vector3(Screen.width, -1f, 1f),
			new Vector3(0f, Screen.height, 1f),
			new Vector3(Screen.width, Screen.height, 1f)
		};
		
		meshTris = new int[] { 0, 2, 1, 1, 2, 3 };
		
		meshNorms = new Vector3[] 
		{
			Vector3.up, 
			Vector3.up, 
			Vector3.up, 
			Vector3.up
		};
		
		meshUVs = new Vector2[] 
		{
			new Vector2(0f, 1f),
			new Vector2(1f, 1f),
			new Vector2(0f, 0f),
			new Vector2(1f, 0f)
		};
		
		meshVCols = new Color32[] 
		{
			Color.white,
			Color.white,
			Color.white,
			Color.white
		};

		mesh = new Mesh();
		mesh.vertices = meshVerts;
		mesh.triangles = meshTris;
		mesh.normals = meshNorms;
		mesh.uv = meshUVs;
		
		mesh.colors32 = meshVCols;
		GameObject go = new GameObject("TitleBlackout");
		MeshFilter blackoutMF = go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();	
		
		// The overlay uses boMat itself, so later colour changes to boMat show on it without going
		// through the renderer.
		go.renderer.material = boMat;
		blackoutMF.mesh = mesh;
		
		// Starts fully black so nothing shows before the fade.
		boMat.color = Color.black;
		
		// Alpha change per step: 1 / 0.025 gives 40 steps, about two thirds of a second at roughly
		// one step every 1/60 s.
		float fadeSpeed = 0.025f;
		Color workCol = Color.black;
		
		// One second of black before the fade begins.
		yield return new WaitForSeconds(1f);
		
		// Each step lowers only the alpha, keeping the overlay black while it thins.
		while (boMat.color != Color.clear)
		{
			workCol = boMat.color;
			workCol = new Color(0, 0, 0, workCol.a - fadeSpeed);
			boMat.color = workCol;
			yield return new WaitForSeconds (0.0166666f);
		}
		
		// Sets the colour to exactly clear once the loop ends.
		boMat.color = Color.clear;
		
		string str = string.Empty;
		
		// Width passed to MakeScrollLabel for every text page.
		int scrollTextWidth = 800;
		// The first text goes at x=250 plus the TrustConversation offset, so at x=50, 250 or 450.
		scrollTextPosition = new Vector3(250 + scrollTextOffset, 20f, 80f);
		
		float phase = 0f;
		
		// Pages are consumed from the front until none remain. Each page is handled completely,
		// waits included, before the next one is looked at.
		while (script.Count > 0)
		{
			// Page commands are recognised by their first character. The length check keeps empty
			// pages away from Substring and sends them to the text branch.
			if (script[0].Length > 0 && script[0].Substring(0,1) == ">")
			{
				// The rest of the page is the picture number: ">11" gives 11.
				int targetnum = int.Parse(script[0].Substring(1, script[0].Length - 1));
				
				// The overlay takes the new picture, fully transparent, and moves from z=1 to
				// z=99. That places it next to the background at z=100 and beyond the text at
				// z=80.
				go.renderer.material = cutsceneMats[targetnum];
				go.renderer.material.color = Color.clear;
				go.transform.Translate(new Vector3(0,0,98f));
				
				// Fades the new picture in by 0.025 per step, about 40 steps.
				while (go.renderer.material.color != Color.white)
				{
					go.renderer.material.color = new Color(1f, 1f, 1f, go.renderer.material.color.a + fadeSpeed);
					yield return new WaitForSeconds (0.0166666f);
				}
				
				
				// A short hold on the finished fade before the swap.
				yield return new WaitForSeconds (.2f);
				
				// The swap: the background takes the new picture, and the overlay returns to the
				// clear blackout material and moves back to z=1 (the -98 undoes the +98). The
				// screen looks the same before and after.
				bgImage.renderer.material = cutsceneMats[targetnum];
				bgImage.renderer.material.color = Color.white;
				go.renderer.material = boMat;
				boMat.color = Color.clear;
				go.transform.Translate(new Vector3(0,0,-98f));
				
			}
			else if (script[0].Length > 0 && script[0].Substring(0,1) == "?")
			{
				// The letter after '?' picks the side: "?L" gives x=50, "?R" gives x=450 and any
				// other letter gives x=250. It affects the pages after it and drops
				// scrollTextOffset.
				switch (script[0].Substring(1,1))
				{
				default: scrollTextPosition = new Vector3(250f, 20f, 80f); break;
				case "L": scrollTextPosition = new Vector3(250f, 20f, 80f) - new Vector3(200f, 0f, 0f); break;
				case "R": scrollTextPosition = new Vector3(250f, 20f, 80f) + new Vector3(200f, 0f, 0f); break;
				}
			}
			else
			{
				// Any other page, empty ones included, is shown as text.
				str = script[0];
				
				// The label is created with the full page text; ScrollText blanks it and retypes
				// it.
				scrollText = PGUI.MakeScrollLabel("Scrolltext", scrollTextPosition, str, 2, scrollTextWidth, true, 0, TextAlignment.Center);
				// StartCoroutine runs ScrollText up to its first yield before returning, so
				// textScrolling is already true when the loop below polls it.
				StartCoroutine(ScrollText(scrollText));
				
				while (textScrolling) yield return new WaitForSeconds(0f);
				yield return null;
				
				// A second Return or click is needed to move to the next page. The click that cut
				// the typing short is still "down" in the same frame, so one frame is waited
				// before reading input here.
				while (!Input.GetKeyDown(KeyCode.Return) && !Input.GetMouseButtonDown(0)) { yield return new WaitForSeconds(0f); }
				// The label is removed once the page is dismissed, before the next page is
				// handled.
				Destroy(scrollText.gameObject);
			}
			// Every page is removed once handled, commands included, so the loop ends after the
			// last page.
			script.RemoveAt(0);
		}

		// The music changes for the closing fade.
		gaudio.PlayMusic(6, 0f, 2f);

		phase = 0f;
		
		// ready is false during the fade, so ButtonHandler_Next stays silent.
		ready = false;
		// Overlay alpha follows phase / 2 using real frame time: half black after one second and
		// fully black at about two.
		while (phase < 2f)
		{
			boMat.color = new Color(0f, 0f, 0f, phase * 0.5f);
			
			phase += Time.deltaTime;
			yield return new WaitForSeconds (0);
		}
				
		// nextLevel as set by GetScript. Voyage and the debug TrustConversation path set it to
		// "Cutscene" together with a queued Paging.LoadScene.
		Application.LoadLevel(nextLevel);
		
		yield return new WaitForSeconds (0f);		
	}

	/// <summary>
	/// Types a label's text line by line, one character per step of at least 1/60 s, with a ticking
	/// sound, and pauses at blank lines. Update's breakout ends it at once. Either way, the label
	/// ends with its full text and textScrolling false, which is what SetupScene waits for.
	/// </summary>
	IEnumerator ScrollText (TextMesh textmesh)
	{
		// Kept so the exact text can be restored at the end. The typed copy gets an extra newline
		// after its last line, and it stops early on breakout.
		string fullText = textmesh.text;
		// "One\n\nTwo" splits into "One", "" and "Two"; the empty middle entry is the paragraph
		// break where typing pauses.
		string[] digest = textmesh.text.Split('\n');
		string working = string.Empty;
		
		// Cleared first, so a Return or click made before this page started does not skip it.
		breakout = false;
		textScrolling = true;
		
		foreach (string sentence in digest)
		{

			for (int i = 0; i < sentence.Length; i++)
			{
				working += sentence.Substring(i, 1);
				textmesh.text = working;
				textScrolling = true;
				
				// A new tick starts only when nothing is playing, so ticks never overlap.
				if (!gaudio.SoundIsPlaying())
				{
					gaudio.PlaySFX(39, 0.05f, 1f, 0f, 0f, 0);	
				}
				

				// Breakout stops typing after the character just shown; the check after the inner
				// loop leaves the line loop too.
				if (breakout) break;
				
				yield return new WaitForSeconds(0.0166666f);
			}
			// Puts back the newline that Split removed.
			working += "\n";

			if (breakout) break;
			
			// A blank line stops the tick and waits a quarter second, giving a pause at each
			// paragraph break.
			if (sentence == string.Empty)
			{
				if (gaudio.SoundIsPlaying())
				{
					gaudio.StopAllSounds();
				}
				yield return new WaitForSeconds(0.25f);
			}
		}
		// Shows the whole page whether typing finished or was cut short.
		textmesh.text = fullText;		
		textScrolling = false;
		// Cleared again, so the click that cut typing short is not left set for the next page.
		breakout = false;
		
		// Stops any tick still playing when the page completes.
		if (gaudio.SoundIsPlaying())
		{
			gaudio.StopAllSounds();
		}
	}
	
	/// <summary>
	/// Moves obj from start to end over time seconds, with SmoothStep easing on each axis. With
	/// time 2, after 1 s phase/time is 0.5 and the object is at the midpoint. SmoothStep clamps
	/// once phase passes time, and the last line puts the object exactly at end.
	/// </summary>
	IEnumerator SlideGameObject(GameObject obj, Vector3 start, Vector3 end, float time)
	{
		float phase = 0f;
		
		while (phase < time)
		{
			phase += Time.deltaTime;

			obj.transform.position = new Vector3(Mathf.SmoothStep(start.x, end.x, phase/time),
													Mathf.SmoothStep(start.y, end.y, phase/time), 
																Mathf.SmoothStep(start.z, end.z, phase/time));
			yield return new WaitForSeconds(0.0166666f);
		}
		
		obj.transform.position = end;
	}
}
