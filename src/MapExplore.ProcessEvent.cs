using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System;

/// <summary>
/// Co-routine. Decides what to do based on a string. Gets and sets specific values on filegames based on their position.
/// Creates text strings. Finds paths. Can warp the party, or spawn filegame instances. 
/// </summary>
public partial class MapExplore : MonoBehaviour
{
	//Converts string array into one event and estimates what to do with it.
	//Lots of if() comparing a string input to established commands, what they are and what to do with those values once you find them.
	//Everything outside of the command handling just occurs in the meanwhile, independent on things like looping choices.

	IEnumerator ProcessEvent (string[] commands, int indexOfThisEvent)
	{
		// Marks an event as running for the whole coroutine; it is cleared only after the last
		// step.
		eventing = true;
		int currentStep = 0;
		// Nesting stack for conditionals. It starts at [1]. Each conditional pushes one entry: the
		// previous top plus one if the check matched, or the same top if not. A step runs only
		// when the top equals depth.Count. For example, [1] becomes [1,2] after a match, so it
		// runs. A failed nested check then gives [1,2,2], so it is skipped. Every deeper level
		// stays skipped until the matching "}" pops it.
		List<int> depth = new List<int> ();
		depth.Add (1);
		
		// Flat token list. Each "{" and "}" becomes its own token, and the text between braces
		// becomes a separate command token.
		List<string> processing = new List<string> ();
		foreach (string s in commands) {
			string workingString = s;
			
			//Add {'s and }'s individually and subsequent interpretations of String
			List<string> sublist = new List<string> ();
			int i = 0;
			// Scans for braces. After each cut the remaining text restarts from the front, so one
			// pass splits out every brace in the line.
			while (i < workingString.Length) {
				if (workingString.Substring (i, 1) == "{") {
					//Save what's inbetween
					sublist.Add (workingString.Substring (0, i));
					
					//Save the bracket
					sublist.Add ("{");
					
					//Adjust parent Sting
					workingString = workingString.Substring (i + 1, workingString.Length - i - 1);
					i = 0;
				}
				if (i < workingString.Length && workingString.Substring (i, 1) == "}") {
					//Save what's inbetween
					sublist.Add (workingString.Substring (0, i));
					
					//Save the bracket
					sublist.Add ("}");
					
					//Adjust parent Sting
					workingString = workingString.Substring (i + 1, workingString.Length - i - 1);
					i = 0;
				}
				i++;
			}
			
			// Empty pieces, such as the text before a brace at the very start, are dropped so they
			// never count as steps.
			foreach (string str in sublist) {
				if (str != string.Empty) {
					processing.Add (str);
				}
			}
            // Whatever follows the last brace on the line is itself a command.
            if (workingString != string.Empty)
            {
                processing.Add(workingString);
            }
		}
		
		// Sentinel token. The main loop stops at Count - 1, so "DONE" is never executed; it only
		// makes sure the last real token is processed.
		processing.Add ("DONE");

        {
            // Walks backwards so that Insert at j does not shift tokens that have not been visited
            // yet. This pass splits a token that starts with "}" but carries more text, so the
            // closing brace is seen alone by the "}" case.
            int j = processing.Count - 1;
            while (j >= 0)
            {
                if (processing[j].Length > 1 && processing[j].Substring(0, 1) == "}")
                {
                    string weBoth = processing[j].Substring(0, 1);
                    string weKeep = processing[j].Substring(1, processing[j].Length - 1);
                    processing[j] = weKeep;
                    processing.Insert(j, weBoth);
                    
                }

                j--;
            }
        }
		// Processing the list of commands.
		while (currentStep < (processing.Count - 1) && depth.Count > 0) {
			// Reasserted each step, because "waitforcombat" clears it while it waits.
			eventing = true;
			// Command syntax is name(arg0|arg1|...). For example, "setval(3|5)" gives primeCommand
			// "setval" and subCommand ["3","5"]. Anything after the first ")" is ignored.
			string[] trim = processing [currentStep].Split (')');
			string[] slice = trim [0].Split ('(');
			string primeCommand = slice [0];
			string[] subCommand = new string[0];
			if (slice.Length > 1) {
				subCommand = slice [1].Split ('|');
			}
			bool checkmade = false;
			bool checkmatch = false;
			bool actorFound = false;
			bool itemFound = false;
			primeCommand = primeCommand.Trim ();
			Point coords = new Point (0, 0);
			int index;
			
			//Decide how to apply nesting (for conditionals governing which events to skip over depending on \n -levels)
			switch (primeCommand.ToLower ()) {
					//First check conditionals to determine what lines to run.
					//These things are mostly useful for when you're in a group, and may involve multiple hero's stats at once.
			case "ifcheckactor":
				//Define; does Actor exist?
				checkmade = true;
				checkmatch = false;
				actorFound = false;
				foreach (actor a in actors) {
					if (a.name.ToLower () == subCommand [0].ToLower ()) {
						actorFound = true;
					}
				}
				// The second argument is the wanted result. "false" inverts the test, so the step
				// matches when the actor is absent.
				if (actorFound == bool.Parse (subCommand [1])) {
					checkmatch = true;
				}
				break;
					
			case "ifcheckalone":
				//Define; is party alone?
				checkmade = true;
				checkmatch = false;
				// Slots 1 to 3 are the companions; slot 0 is the active hero and is not tested.
				if ((Paging.page.party [1] == string.Empty && Paging.page.party [2] == string.Empty && Paging.page.party [3] == string.Empty) == bool.Parse (subCommand [0])) {
					checkmatch = true;
				}
				break;
					
			case "ifcheckalonewithnazar":
				//Define; is Nazar alone with you? Yes! NAZAR COUNTS AS 'ALONEWITHNAZAR'
				checkmade = true;
				checkmatch = false;
				// Concatenation equals "Nazar" only when Nazar fills one companion slot and the
				// other two are empty.
				if ((Paging.page.party [1] + Paging.page.party [2] + Paging.page.party [3]) == "Nazar" == bool.Parse (subCommand [0])) {
					checkmatch = true;
				}
				break;
			
			case "ifcheckband":
				//Define; number of heroes recruited?
				checkmade = true;
				checkmatch = false;
				int totalActors = 0;
				// Counts every recruited hero, including those not in the field party.
				foreach (SavedHero sh in Paging.page.heroes) {
					totalActors++;
				}
				// This is a threshold test: the step matches when at least the given number of
				// heroes has been recruited.
				if ((totalActors >= int.Parse (subCommand [0])) == bool.Parse (subCommand [1])) {
					checkmatch = true;
				}
				break;
					
			case "ifcheckballs":
				//Define; any hero has open shirt and stiff cross?
				checkmade = true;
				checkmatch = false;
				if (MCBallsOut == bool.Parse (subCommand [0])) {
					checkmatch = true;
				}
				break;
					
			case "ifcheckbeard":
				//Define; any hero has a beard?
				checkmade = true;
				checkmatch = false;
				if (MCBeard == bool.Parse (subCommand [0])) {
					checkmatch = true;
				}
				break;
					
			case "ifcheckbodyhair":
				//Define; any hero has hairy chest showing?
				checkmade = true;
				checkmatch = false;
				// Counts only when the shirt is also open, so a hidden hairy chest does not match.
				if ((MCBodyHair && MCOpenShirt) == bool.Parse (subCommand [0])) {
					checkmatch = true;
				}
				break;
					
			case "ifcheckboobs":
				//Define; any hero has open shirt and breasts?
				checkmade = true;
				checkmatch = false;
				if (MCBoobsOut == bool.Parse (subCommand [0])) {
					checkmatch = true;
				}
				break;
					
			case "ifcheckenabled":
				//Define; is this or some other event enabled?
				index = int.Parse (subCommand [0]);
				// Index -1 always refers to the event that started this script. The same
				// convention is used by every command that takes an event index.
				if (index == -1) {
					index = indexOfThisEvent;
				}
				if (activeFile.eventsList [index].enabled == bool.Parse (subCommand [1])) {
					checkmade = true;
					checkmatch = true;
				} else {
					checkmade = true;
					checkmatch = false;
				}
				break;
					
			case "ifcheckgender":
				//Define; are we male?
				bool male = (subCommand [0].ToLower () == "male");
				// Gender 0 is treated as male and 1 as female. Any other value never matches.
				if ((actors [whoseTurn].gender == 0 && male) || (actors [whoseTurn].gender == 1 && !male)) {
					checkmade = true;
					checkmatch = true;
				} else {
					checkmade = true;
					checkmatch = false;
				}
				break;
			
			case "ifcheckhero":
				//Define; is Hero in party? Party may include heroes not on the field.
				checkmade = true;
				checkmatch = false;
				actorFound = false;
				// Only the four party slots are searched here, unlike ifcheckactor, which scans
				// every actor on the map.
				for (int k = 0; k < 4; k++) { //confirmation that may include non-active heroes who you can swap
					actor a = actors [k];
					if (a.name.ToLower () == subCommand [0].ToLower ()) {
						actorFound = true;
					}
				}
				if (actorFound == bool.Parse (subCommand [1])) {
					checkmatch = true;
				}
				break;
					
			case "ifcheckintelligence":
				//Define; are we an automaton?
				checkmade = true;
				checkmatch = false;
				if ((actors [whoseTurn].intelligence == 0) == bool.Parse (subCommand [0])) {
					checkmatch = true;
				}
				break;
				
			case "ifcheckitem":
				//Define; does any party hero have some item?
				checkmade = true;
				checkmatch = false;
				itemFound = false;
				// Checks equipped items and packs in each occupied party slot. It stops at the
				// first hero found carrying the item.
				for (int k = 0; k < 4; k++) {
					actor a = actors [k];
					if (a.name != string.Empty) {
						if (a.weapon.name.ToLower () == subCommand [0].ToLower ()) {
							itemFound = true;
						}
						if (a.armour.name.ToLower () == subCommand [0].ToLower ()) {
							itemFound = true;
						}
						if (a.accessory.name.ToLower () == subCommand [0].ToLower ()) {
							itemFound = true;
						}
						
						foreach (item it in a.pack) {
							if (it.name.ToLower () == subCommand [0].ToLower ()) {
								itemFound = true;
							}
						}
					}
					if (itemFound) {
						break;
					}
				}
				if (itemFound == bool.Parse (subCommand [1])) {
					checkmatch = true;
				}
				break;
				
			case "ifcheckon":
				//Define; is this or some other event on?
				index = int.Parse (subCommand [0]);
				if (index == -1) {
					index = indexOfThisEvent;
				}
				if (activeFile.eventsList [index].on == bool.Parse (subCommand [1])) {
					checkmade = true;
					checkmatch = true;
				} else {
					checkmade = true;
					checkmatch = false;
				}
				break;
				
			case "ifcheckplayed":
			// "tag" is an alias for played heroes, so the tag commands share the same playedHeroes
			// list.
			case "ifchecktag":
				//Define; has the party played Actor?
				checkmade = true;
				checkmatch = false;
				actorFound = false;
				for (int k = 0; k < Paging.page.playedHeroes.Count; k++) {
					string s = Paging.page.playedHeroes [k];
					if (s.ToLower () == subCommand [0].ToLower ()) {
						actorFound = true;
					}
				}
				if (actorFound == bool.Parse (subCommand [1])) {
					checkmatch = true;
				}
				break;
				
			case "ifcheckrecruited":
				//Define; has the party acquired Actor, whether or not they are playable now?
				checkmade = true;
				checkmatch = false;
				actorFound = false;
				for (int k = 0; k < Paging.page.heroes.Count; k++) {
					SavedHero s = Paging.page.heroes [k];
					if (s.name.ToLower () == subCommand [0].ToLower ()) {
						actorFound = true;
					}
				}
				if (actorFound == bool.Parse (subCommand [1])) {
					checkmatch = true;
				}
				break;
				
			case "ifcheckstone":
				//Define; is stone at max power?
				if ((Paging.page.stoneGrowth >= 1) == bool.Parse (subCommand [0])) {
					checkmade = true;
					checkmatch = true;
				} else {
					checkmade = true;
					checkmatch = false;
				}
				break;
				
			case "ifchecksuspended":
				//Define; is the game suspended? You don't see this one very often as it's outside of GUI.
				if (suspend == bool.Parse (subCommand [0])) {
					checkmade = true;
					checkmatch = true;
				} else {
					checkmade = true;
					checkmatch = false;
				}
				break;
				
			case "ifcheckmoney":
				//Define; does party have enough money?
				if ((Paging.page.Money >= int.Parse (subCommand [0])) == bool.Parse (subCommand [1])) {
					checkmade = true;
					checkmatch = true;
				} else {
					checkmade = true;
					checkmatch = false;
				}
				break;
				
			case "ifcheckswitch":
				//Define; compare priorityGuiSwitch, as lowercase text, against the input
				if ((priorityGuiSwitch.ToString().ToLower() == subCommand[0])) {
					checkmade = true;
					checkmatch = true;
				}
				else
				{
					checkmade = true;
					checkmatch = false;
				}
				break;
				
			case "ifchecktrust":
				//Define; Check trust level for party hero.
				checkmade = true;
				checkmatch = false;
				actorFound = false;
				float trustlevel = 0;
				for (int k = 0; k < 4; k++) {
					actor a = actors [k];
					if (a.name.ToLower () == subCommand [0].ToLower ()) {
						actorFound = true;
						// Reads trust from the saved-hero record with the same name. A party actor
						// with no saved record keeps trust 0 and fails the test.
						foreach (SavedHero sh in Paging.page.heroes) {
							if (sh.name.ToLower () == a.name.ToLower ()) {
								trustlevel = sh.trust;
							}
						}
					}
				}
				// The step needs the hero in the party and trust of at least 3.
				if ((actorFound && trustlevel >= 3) == bool.Parse (subCommand [1])) {
					checkmatch = true;
				}
				break;
				
			case "ifcheckval":
			case "ifcheckvalue":
				//Define; check the value of some event on a map.
				int indexOfEvent = int.Parse (subCommand [0]);
				if (indexOfEvent == -1) {
					indexOfEvent = indexOfThisEvent;
				}
				int eventValue = activeFile.eventsList [indexOfEvent].val;
				int compareValue = int.Parse (subCommand [1]);
				bool targetState = bool.Parse (subCommand [2]);
				bool threshold = true;
				// The optional fourth argument defaults to a threshold test (>=). "false" switches
				// to an exact-equality test. For example, val 5 with compare 3 matches as a
				// threshold but not as equality.
				try {
					threshold = bool.Parse (subCommand [3]);
				} catch {
				}
				if (threshold) {
					checkmatch = ((eventValue >= compareValue) == targetState);
				} else {
					checkmatch = ((eventValue == compareValue) == targetState);
				}
				checkmade = true;
				break;
				
			case "ifcheckwhoseturn":
				//Define; Is it this hero's turn?
				checkmade = true;
				checkmatch = false;
				actorFound = false;
				if (actors [whoseTurn].name.ToLower () == subCommand [0].ToLower ()) {
					actorFound = true;
				}
				if (actorFound == bool.Parse (subCommand [1])) {
					checkmatch = true;
				}
				break;
				
			case "}":
				//Close a conditional block.
				if (depth.Count > 1) {
					depth.RemoveAt (depth.Count - 1);
				}
				break;
			}
			
			//Add to depth (control structures). depth.Count is the scope, and increases only when the last conditional has been met.
			if (checkmade) {
				if (checkmatch) {
					depth.Add (depth [depth.Count - 1] + 1);
				} else {
					depth.Add (depth [depth.Count - 1]);
				}
			}
			
			//Check to see if it's time to go on
			if (depth [depth.Count - 1] == depth.Count) {
				//This command may be executed...now figure out what it wants.
				int targetBehaviour;
				Vector2 destination;

				switch (primeCommand.ToLower ()) {
				case "challenge":
					DoChallenge (subCommand [0], int.Parse (subCommand [1]));
					break;
				
				case "consumeitem":
					//Define; remove item from the first party hero carrying it
					bool foundIt = false;
					// Finds the first occupied party slot holding the item. The pack is searched
					// first, then weapon, armour and accessory. Only one copy is removed. The
					// matching status-bar slot is reset too, so the panel matches the data.
					for (int i = 0; i < 4; i++) {
						if (actors [i].name != string.Empty) {
							for (int j = 0; j < actors [i].pack.Count; j++) {
								if (actors [i].pack [j].name.ToLower () == subCommand [0].ToLower ()) {
									actors [i].pack [j] = new item ();
									sb [i].itemPanels [j].GetComponent<ItemSlotScript> ().thisItem = new item ();
									sb [i].itemPanels [j].GetComponent<ItemSlotScript> ().thisSprite.SetSprite (new item ().index);
									updateEquipment = true;
									foundIt = true;
									break;
								}
							}
							if (actors [i].weapon.name.ToLower () == subCommand [0].ToLower () && !foundIt) {
								actors [i].weapon = new item ();
								sb [i].weapon.GetComponent<ItemSlotScript> ().thisItem = new item ();
								sb [i].weapon.GetComponent<ItemSlotScript> ().thisSprite.SetSprite (smallweapon);
								updateEquipment = true;
								foundIt = true;
							}
							if (actors [i].armour.name.ToLower () == subCommand [0].ToLower () && !foundIt) {
								actors [i].armour = new item ();
								sb [i].armour.GetComponent<ItemSlotScript> ().thisItem = new item ();
								sb [i].armour.GetComponent<ItemSlotScript> ().thisSprite.SetSprite (smallshield);
								updateEquipment = true;
								foundIt = true;
							}
							if (actors [i].accessory.name.ToLower () == subCommand [0].ToLower () && !foundIt) {
								actors [i].accessory = new item ();
								sb [i].accessory.GetComponent<ItemSlotScript> ().thisItem = new item ();
								sb [i].accessory.GetComponent<ItemSlotScript> ().thisSprite.SetSprite (smallhammer);
								updateEquipment = true;
								foundIt = true;
							}
						}
						if (foundIt) {
							break;
						}
					}
					break;
					
				case "damage":
					ApplyDamage (whoseTurn, int.Parse (subCommand [0]), 0, false, 0f, false, false);
					
					bool abd = true;
					// Repeats until CheckForDeath reports nothing left to resolve, so several
					// deaths from one hit are all handled before the script goes on.
					while (abd) {
						abd = CheckForDeath ();
					}
					break;
					
				case "damagehere":
					ApplyDamage (whoseTurn, int.Parse (subCommand [0]), 0, false, 0f, false, false);
					
					abd = true;
					while (abd) {
						abd = CheckForDeath ();
					}
					break;
					
				case "aggro":
					// Only slots 4 and up are affected, so party members in slots 0 to 3 are never
					// turned hostile.
					if (!isStronghold) {
						//We might not want enemies waking up early before a Stronghold.
						coords = new Point (int.Parse (subCommand [0]), int.Parse (subCommand [1]));
						// Sets behaviour 6 and also grants Dauntless, the same pairing that
						// setbehavior applies for 6.
						targetBehaviour = 6;
						
						for (int i = 0; i < actors.Count; i++) {
							if (actors [i].position.x == coords.x && actors [i].position.y == coords.y && i >= 4) {
								actors [i].behavior = targetBehaviour;
								actors [i].skills.Add (skill.Dauntless);
							}
						}
						DetermineCombat ();
					}
					break;
					
				case "aggroname":
					if (!isStronghold) {
						//We might not want enemies waking up early before a Stronghold.
						targetBehaviour = 6;
						for (int i = 0; i < actors.Count; i++) {
							if (actors [i].name.ToLower () == subCommand [0].ToLower ()) {
								actors [i].behavior = targetBehaviour;
								actors [i].skills.Add (skill.Dauntless);
							}
						}
						DetermineCombat ();
					}
					break;
					
				case "break":
					//Stop processing commands.
					currentStep = processing.Count;
					break;
				
				case "destroyeffect":
					DestroyEffect (new Point (int.Parse (subCommand [0]), int.Parse (subCommand [1])));
					break;
					
				case "destroyeffecthere":
					DestroyEffect (currentEventLocation);
					break;
					
				case "duplicate":
			//Define; Run all the commands of another event at this one.
					StartCoroutine (ProcessEvent (eventTriggers [int.Parse (subCommand [0])].command, indexOfThisEvent));
					break;
				
				case "fadedown":
					//Define; Fade into black.
					StartCoroutine (CameraTransition (false));
					break;
					
				case "fadeup":
					//Define; Fade back in.
					StartCoroutine (CameraTransition (true));
					break;
					
				case "givekey":
					//Define; Give keys.
					AddKey ((key)(int)Enum.Parse (typeof(key), subCommand [0], true), int.Parse (subCommand [1]));
					break;
				
				case "givemoney":
					//Define; Grant triples. Can be negative.
					AddMoney (int.Parse (subCommand [0]));
					break;
				
				case "heal":
					//Define; heal x amount of hp to the active party member.
					HealActor (whoseTurn, int.Parse (subCommand [0]));
					break;
					
				case "hideactor":
			//Define; Won't update. If one seems to show up after this command, it's really because whatever behavior is in effect over-wrote the filegame sprite.
					coords = new Point (int.Parse (subCommand [0]), int.Parse (subCommand [1]));
					for (int i = 0; i < actors.Count; i++) {
						if (actors [i].position.x == coords.x && actors [i].position.y == coords.y) {
							actors [i].mini.renderer.enabled = false;
						}
					}
					break;
					
				case "hideactorname":
					//Define; Won't update. If one seems to show up after this command, it's really because whatever behavior is in effect over-wrote the filegame sprite.
					for (int i = 0; i < actors.Count; i++) {
						if (actors [i].name == subCommand [0]) {
							actors [i].mini.renderer.enabled = false;
						}
					}
					break;
					
				case "hideevent":
					//Define; Removes something from the map.
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					EventData ed = activeFile.eventsList [index];
					// Sets the tile to 912 and redraws the prop quad with that sprite. The UV
					// corners are assigned in the order 2, 3, 1, 0 to match the quad's vertex
					// layout. Every prop-skin command uses this same mapping.
					int tp = propMeshArray [ed.position.x, ed.position.y];
					pseudoSprite ps = propMeshTracker [tp];
					var SCD = sprite.spriteCollections [5];
					activeFile.solidData [ed.position.x, ed.position.y] = 912;
					int ind = activeFile.solidData [ed.position.x, ed.position.y] - 301;
					propUV [ps.vertices [0]] = SCD.spriteDefinitions [ind].uvs [2];
					propUV [ps.vertices [1]] = SCD.spriteDefinitions [ind].uvs [3];
					propUV [ps.vertices [2]] = SCD.spriteDefinitions [ind].uvs [1];
					propUV [ps.vertices [3]] = SCD.spriteDefinitions [ind].uvs [0];
					propMF.mesh.uv = propUV;
					break;
				
				case "hidegui":
					//Define; Toggles the GUI and miniMap out of view, showing the blackout while they are hidden.
					if (backPanel.transform.position.z > 0) {
						backPanel.transform.Translate (new Vector3 (0, 0, -300));
						if (exitIcon != null) {
							exitIcon.transform.Translate (new Vector3 (0, 0, -300));
						}
						XPIcon.transform.Translate (new Vector3 (0, 0, -300));
						followIcon.transform.Translate (new Vector3 (0, 0, -300));
						callIcon.transform.Translate (new Vector3 (0, 0, -300));
						skillIcon.transform.Translate (new Vector3 (0, 0, -300));
						searchIcon.transform.Translate (new Vector3 (0, 0, -300));
						miniMap.transform.Translate (new Vector3 (0, 0, -300));
						blackout.renderer.enabled = true;
					} else {
						backPanel.transform.Translate (new Vector3 (0, 0, 300));
						if (exitIcon != null) {
							exitIcon.transform.Translate (new Vector3 (0, 0, 300));
						}
						XPIcon.transform.Translate (new Vector3 (0, 0, 300));
						followIcon.transform.Translate (new Vector3 (0, 0, 300));
						callIcon.transform.Translate (new Vector3 (0, 0, 300));
						skillIcon.transform.Translate (new Vector3 (0, 0, 300));
						searchIcon.transform.Translate (new Vector3 (0, 0, 300));
						miniMap.transform.Translate (new Vector3 (0, 0, 300));
						blackout.renderer.enabled = false;
					}
					break;
					
				case "message":
					//Define; Spawn a priority message. Arg 0 is the Dialogue ID; -1 uses the active hero's name.
					suspend = true;
					// "-1" uses the active hero's name as the dialogue id.
					if (subCommand [0] == "-1") {
						subCommand [0] = actors [whoseTurn].name;
					}
					DoEventMessage (subCommand [0], subCommand [1]);
					cursorFeedback.text = string.Empty;
					break;
					
				case "moveactor":
					//Define; pick through the command and name you have to get to coords for a point; then move that instance of actor by its name to the supplied space.
					string name = subCommand [0];
					coords = new Point (int.Parse (subCommand [1]), int.Parse (subCommand [2]));
					for (int i = 0; i < actors.Count; i++) {
						if (actors [i].name == name) {
							StartCoroutine (ActionMove (actors [i], coords));
							// Waits while the mover is in behaviour 1, so moves to the same name
							// run one after another.
							while (actors [i].behavior == 1) {//Wait for background behavior to end.
								yield return new WaitForSeconds (oneFrame);
							}
						}
					}
					break;
					
				case "movebylocation":
					//Define; any minion can also be moved with their current location in (arguments 1 and 2).
					coords = new Point (int.Parse (subCommand [0]), int.Parse (subCommand [1]));
					Point destin = new Point (int.Parse (subCommand [2]), int.Parse (subCommand [3]));
					for (int i = 0; i < actors.Count; i++) {
						if (actors [i].position.x == coords.x && actors [i].position.y == coords.y) {
							StartCoroutine (ActionMove (actors [i], destin));
							while (actors [i].behavior == 1) {//Wait for background behavior to end.
								yield return new WaitForSeconds (oneFrame);
							}
						}
					}
					break;
					
				case "moveparty":
					//Define; Move the party, or only the active hero, to a location and wait until they arrive.
					int total = 99;
					while (total > 0) {
						yield return new WaitForSeconds (oneFrame);
						
						int temptotal = 0;
						for (int k = 0; k < 4; k++) {
							if (!Gmath.StringIsEmpty (actors [k].name)) {
								temptotal += actors [k].behavior;
							}
						}
						total = temptotal;
					}
					
					coords = new Point (int.Parse (subCommand [0]), int.Parse (subCommand [1]));
					// The optional third argument defaults to the whole party; "false" moves only
					// the active hero. The same value is written to follow.
					bool erbody = true;
					try {
						erbody = bool.Parse (subCommand [2]);
					} catch {
					}
					follow = erbody;
					if (erbody) {
						for (int i = 0; i < 4; i++) {
							if (!Gmath.StringIsEmpty (actors [i].name)) {
								StartCoroutine (ActionMove (actors [i], FindValidSpace (coords)));
								// Leaves one frame between starts, so each FindValidSpace sees the
								// previous member's new target.
								yield return new WaitForSeconds (oneFrame);
							}
						}
					} else {
						StartCoroutine (ActionMove (actors [whoseTurn], FindValidSpace (coords)));
					}

					// Then waits again until everyone has arrived before the next step runs.
					total = 99;
					while (total > 0) {
						yield return new WaitForSeconds (oneFrame);
						
						int temptotal = 0;
						for (int k = 0; k < 4; k++) {
							if (!Gmath.StringIsEmpty (actors [k].name)) {
								temptotal += actors [k].behavior;
							}
						}
						total = temptotal;
					}
					break;
				
				case "neutralizemap":
				//Define; Hide and pacify any hostile monsters on the map.
					for (int i = 0; i < actors.Count; i++) {
						// Behaviours 6, 7 and 50 are the ones treated as hostile; each is hidden
						// and set to 8.
						if ((actors [i].behavior == 6 || actors [i].behavior == 7 || actors [i].behavior == 50)) {
							actors [i].mini.renderer.enabled = false;
							actors [i].behavior = 8;
						}
					}
					break;
					
				case "opendoor":
				//Define; Open a door.
					Point p = new Point (int.Parse (subCommand [0]), int.Parse (subCommand [1]));
					// Holds input while the door animates; ready is restored after the frames.
					ready = false;
					// The special-tile marker 10000 is written so the door no longer acts as a
					// door tile.
					activeFile.specialData [p.x, p.y] = OpenDoorVal;
					if (helperSprites [p.x, p.y] != null) {
						Destroy (helperSprites [p.x, p.y].gameObject);
					}
					foreach (EventBinding e in activeFile.doorSwitchList) {
						if (e.position.x == p.x && e.position.y == p.y) {
							// Removes only the first binding at the tile. The loop breaks right
							// away, so the list is not changed while it is still being enumerated.
							activeFile.doorSwitchList.Remove (e);
							break;
						}
					}
					gaudio.PlaySFX (7);
					
					ps = wallMeshTracker [wallMeshArray [p.x, p.y]];
					SCD = sprite.spriteCollections [3];
					// Advances the wall tile two frames, 0.2 s apart. Each frame shows sprite
					// solidData - 1 in collection 3.
					for (int k = 0; k < 2; k++) { //number of door animations
						activeFile.solidData [p.x, p.y]++;
						ind = activeFile.solidData [p.x, p.y] - 1; 
						wallUV [ps.vertices [0]] = SCD.spriteDefinitions [ind].uvs [2];
						wallUV [ps.vertices [1]] = SCD.spriteDefinitions [ind].uvs [3]; 
						wallUV [ps.vertices [2]] = SCD.spriteDefinitions [ind].uvs [1]; 
						wallUV [ps.vertices [3]] = SCD.spriteDefinitions [ind].uvs [0]; 
						wallMF.mesh.uv = wallUV;
						yield return new WaitForSeconds (0.2f);
					}
					ready = true;
					
					// Movement range is recomputed because the open door changes which tiles can
					// be reached.
					DetermineRange (actors [whoseTurn].position, actors [whoseTurn].useMove);
					
					// Clears any priority GUI left over from the door interaction.
					foreach (GameObject go in priorityGui) {
						Destroy (go.gameObject);
					}
					priorityGui = new List<GameObject> ();
					break;
					
				case "choice":
					//Define; Allow an event-based choice, if accepted then continue; if denied, do not continue on the path.
					suspend = true;
					// Like "message", this waits on suspend. Whether the path continues is decided
					// by the choice handler.
					DoEventChoice (subCommand [0], subCommand [1], subCommand [2], subCommand [3]);
					cursorFeedback.text = string.Empty;
					break;
					
				case "killevent":
					//Define; hide an event's sprite and light, then make it walkable and disable it.
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					// Any failure in the visual update is logged and skipped. The event still
					// becomes walkable and disabled below.
					try {
						ed = activeFile.eventsList [index];
						// Only tiles with a prop sprite (solidData > 0) are redrawn and have their
						// light set to black.
						if (activeFile.solidData [ed.position.x, ed.position.y] > 0) {
							tp = propMeshArray [ed.position.x, ed.position.y];
							ps = propMeshTracker [tp];
							SCD = sprite.spriteCollections [5];
							activeFile.solidData [ed.position.x, ed.position.y] = 912;
							ind = activeFile.solidData [ed.position.x, ed.position.y] - 301;
							propUV [ps.vertices [0]] = SCD.spriteDefinitions [ind].uvs [2];
							propUV [ps.vertices [1]] = SCD.spriteDefinitions [ind].uvs [3];
							propUV [ps.vertices [2]] = SCD.spriteDefinitions [ind].uvs [1];
							propUV [ps.vertices [3]] = SCD.spriteDefinitions [ind].uvs [0];
							propMF.mesh.uv = propUV;
							
							Color32 slc = new Color (0, 0, 0);
							activeFile.eventsList [index].lightR = slc.r;
							activeFile.eventsList [index].lightG = slc.g;
							activeFile.eventsList [index].lightB = slc.b;
						}
					} catch {
						Debug.Log ("No visual element to destroy at coordinates");
					}
					activeFile.eventsList [index].walkable = true;
					activeFile.eventsList [index].enabled = false;
					break;
					
				case "killwall":
					//Define; remove visible and non-visible effects for a destructible wall, which can then be walked through. Use -1 for the current location.
					if (int.Parse (subCommand [0]) == -1) {
						coords = currentEventLocation;
					} else {
						coords = new Point (int.Parse (subCommand [0]), int.Parse (subCommand [1]));
					}
					tp = wallMeshArray [coords.x, coords.y];
					ps = wallMeshTracker [tp];
					// Zero UVs make the wall quad draw nothing.
					wallUV [ps.vertices [0]] = Vector2.zero;
					wallUV [ps.vertices [1]] = Vector2.zero;
					wallUV [ps.vertices [2]] = Vector2.zero;
					wallUV [ps.vertices [3]] = Vector2.zero;
					wallMF.mesh.uv = wallUV;
					// solidData 0 makes the tile passable; specialData 7 marks it as a destroyed
					// wall.
					activeFile.solidData [coords.x, coords.y] = 0;
					activeFile.specialData [coords.x, coords.y] = 7;
					break;
				
				case "loopsfx":
					//Define; Loop a sound effect in-game.
					gaudio.LoopSFX (int.Parse (subCommand [0]), float.Parse (subCommand [1]), float.Parse (subCommand [2]), float.Parse (subCommand [3]), float.Parse (subCommand [4]));
					break;
				
				case "openchest":
					//Define; if this event is a chest, set it to an open chest and do not let it go off again.
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					ed = activeFile.eventsList [index];
					tp = propMeshArray [ed.position.x, ed.position.y];
					ps = propMeshTracker [tp];
					SCD = sprite.spriteCollections [5];
					// Advances the chest prop by one sprite, from closed to open, and disables the
					// event so it cannot fire again.
					activeFile.solidData [ed.position.x, ed.position.y] = (ushort)(activeFile.solidData [ed.position.x, ed.position.y] + 1);
					ind = activeFile.solidData [ed.position.x, ed.position.y] - 301;
					propUV [ps.vertices [0]] = SCD.spriteDefinitions [ind].uvs [2];
					propUV [ps.vertices [1]] = SCD.spriteDefinitions [ind].uvs [3];
					propUV [ps.vertices [2]] = SCD.spriteDefinitions [ind].uvs [1];
					propUV [ps.vertices [3]] = SCD.spriteDefinitions [ind].uvs [0];
					propMF.mesh.uv = propUV;
					activeFile.eventsList [index].enabled = false;
					break;
				
				case "playhero":
				case "addtag":
				case "settag":
					//Define; Add a hero as played before.
					if (!Paging.page.playedHeroes.Contains (subCommand [0])) {
						Paging.page.playedHeroes.Add (subCommand [0]);
					}
					break;
					
				case "playmusic":
					//Define; go in and change music.
					gaudio.PlayMusic (int.Parse (subCommand [0]), 1f, float.Parse (subCommand [1]));
					break;
				
				case "playsfx":
					//Define; Play a sound effect in-game and don't suspend other commands while it's going off.
					gaudio.PlaySFX (int.Parse (subCommand [0]), float.Parse (subCommand [1]), float.Parse (subCommand [2]), float.Parse (subCommand [3]), float.Parse (subCommand [4]));
					break;
					
				case "quittoscene":
					//Define; immediately end a map, and potentially open a new one
					string targetScene = subCommand [0];
					StartCoroutine (ExitLevelImmediately (targetScene));
					break;
					
				case "removetag":
					//Define; Literally take someone off of this list...
					string check = subCommand [0];
					// Iterates backwards so RemoveAt does not skip the entry that follows.
					for (int i = Paging.page.playedHeroes.Count - 1; i >= 0; i--) {
						if (Paging.page.playedHeroes [i].ToLower () == check.ToLower ()) {
							Paging.page.playedHeroes.RemoveAt (i);
						}
					}
					break;
					
				case "resettrust":
					//Define; reset the active hero's trust to 1 if it is between 1 and 3.
					for (int i = 0; i < Paging.page.heroes.Count; i++) {
						// Only trust strictly between 1 and 3 is reset, so trust of 3 or above is
						// kept.
						if (Paging.page.heroes [i].name == actors [whoseTurn].name && Paging.page.heroes [i].trust < 3 && Paging.page.heroes [i].trust > 1) {
							Paging.page.heroes [i].trust = 1;
						}
					}
					break;
					
				case "respec":
					//Define; Refund the active character's levels.
					RespecActor (whoseTurn);
					break;
					
				case "revealactor":
					//Define; Show the actors standing at a location.
					Point testPoint = new Point (int.Parse (subCommand [0]), int.Parse (subCommand [1]));
					for (int i = 0; i < actors.Count; i++) {
						if (actors [i].position.x == testPoint.x && actors [i].position.y == testPoint.y) {
							actors [i].mini.renderer.enabled = true;
						}
					}
					break;
				
				case "revealmap":
				//Define; literally looking at a map will only reveal one square but this one gets all of them at once.
					for (int j = 0; j < 160; j++) {
						for (int i = 0; i < 160; i++) {
							Color col = miniMapTex.GetPixel (i, j);
							
							//Only countable places to walk, brighten...
							if (col.r > 0) {
								col.r = 1;
								col.g = 1;
								col.b = 1;
								col.a = 0.3f;
								miniMapTex.SetPixel (i, j, col);
								revealedFloorPanels++;
							}
						}
					}
					miniMapTex.Apply ();
					if (revealedFloorPanels < totalFloorPanels) {
						AddFloatingText ("Area Map Complete", actors [whoseTurn].position, Color.white, 2, 1.5f, 0);
					}
					
					//...Then get close to the hero to darken map, up to the distance stated in 'limit' 
					float limit = 20;
					for (int j = 0; j < 160; j++) {
						for (int i = 0; i < 160; i++) {
							float distance = Gmath.Hyp (new Point (i, j), actors [whoseTurn].position);
							if (distance <= limit) {
								Color col = miniMapTex.GetPixel (i, j);
								if (col.r > 0) {
									miniMapShow.SetPixel (i, j, new Color (1, 1, 1, col.a));
								}
							} else if (distance > limit) {
								Color col = miniMapTex.GetPixel (i, j);
								miniMapShow.SetPixel (i, j, new Color (col.r, col.g, col.b, Mathf.Clamp (1f - (distance - limit) / (float)limit, 0, 1) * 0.3f));
							}
						}
					}
					miniMapShow.Apply ();
					break;
				
				case "setambientlight":
				//Define; adjust ambient lighting in the zone.
					AmbientColor = new Color (float.Parse (subCommand [0]), float.Parse (subCommand [1]), float.Parse (subCommand [2]));
					break;
					
				case "setbehaviour":
				case "setbehavior":
				//Define; Change the AI type of one actor.
					coords = new Point (int.Parse (subCommand [0]), int.Parse (subCommand [1]));
					targetBehaviour = int.Parse (subCommand [2]);
					for (int i = 0; i < actors.Count; i++) {
						// Matches by tile and skips party slots 0 to 3.
						if (actors [i].position.x == coords.x && actors [i].position.y == coords.y && i >= 4) {
							actors [i].behavior = targetBehaviour;
							if (targetBehaviour == 6) {
								actors [i].skills.Add (skill.Dauntless);
							}

							// Names shorter than "Lurking " make Substring throw. The catch skips
							// them, so only names starting with "Lurking " are renamed.
							try {
								if (actors [i].name.Substring (0, "Lurking ".Length) == "Lurking ") {
									AssignNameToMonster (actors [i]);
								}
							} catch {
							}
						}
					}
					break;
					
				case "setbehaviourbyname":
				case "setbehaviorbyname":
					//Define; Change the AI type of a named actor. THIS DOESN'T WORK IF THEY ARE ON STAGE
					string targetName = subCommand [0];
					targetBehaviour = int.Parse (subCommand [1]);
					for (int i = 0; i < actors.Count; i++) {
						// Only actors whose behaviour is above 1 are changed, so actors that are
						// idle or in behaviour 1 are left alone.
						if (actors [i].name == targetName && actors [i].behavior > 1) {
							actors [i].behavior = targetBehaviour;
							if (targetBehaviour == 6) {
								actors [i].skills.Add (skill.Dauntless);
							}

							try {
								if (actors [i].name.Substring (0, "Lurking ".Length) == "Lurking ") {
									AssignNameToMonster (actors [i]);
								}
							} catch {
								Debug.Log ("Behavior was not successfully changed");
							}
						}
					}
					break;
					
				case "setenabled":
				//Define; enable or disable one event.
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					activeFile.eventsList [index].enabled = bool.Parse (subCommand [1]);

					break;
					
				case "disable":
				//Define; disable an event.
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					activeFile.eventsList [index].enabled = false;
					break;
					
				case "enable":
				//Define; enable an event.
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					activeFile.eventsList [index].enabled = true;
					break;
					
				case "setlightcolor":
					//Define; adjust the light color of one event (which casts it).
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					{
						// Floats are converted from 0 to 1 into bytes. For example, 1.0 gives 255
						// and 0.5 gives 128.
						Color32 slc = new Color (float.Parse (subCommand [1]), float.Parse (subCommand [2]), float.Parse (subCommand [3]));
						activeFile.eventsList [index].lightR = slc.r;
						activeFile.eventsList [index].lightG = slc.g;
						activeFile.eventsList [index].lightB = slc.b;
					}
					break;
					
				case "setlightrange":
					//Define; adjust the light range of one event (which casts it).
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					activeFile.eventsList [index].lightRange = int.Parse (subCommand [1]);
					break;
				
				case "setname":
					//Define; Sets the name for one event, so it can change its first clause ("Inspect, etc.)"
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					activeFile.eventsList [index].name = subCommand [1];
					break;
					
				case "seton":
					//Define; seton (Arg) (Boolean: ON) turns event ON=true/OFF=false.
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					activeFile.eventsList [index].on = bool.Parse (subCommand [1]);
					break;
					
				case "setskin":
					//Define; Adjust which sprite any event uses.
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					ed = activeFile.eventsList [index];
					tp = propMeshArray [ed.position.x, ed.position.y];
					ps = propMeshTracker [tp];
					SCD = sprite.spriteCollections [5];
					// The sprite index is stored offset by 301, so the argument is the sprite
					// number in collection 5. For example, 4 is stored as 305.
					activeFile.solidData [ed.position.x, ed.position.y] = (ushort)(int.Parse (subCommand [1]) + 301);
					ind = activeFile.solidData [ed.position.x, ed.position.y] - 301;
					propUV [ps.vertices [0]] = SCD.spriteDefinitions [ind].uvs [2];
					propUV [ps.vertices [1]] = SCD.spriteDefinitions [ind].uvs [3];
					propUV [ps.vertices [2]] = SCD.spriteDefinitions [ind].uvs [1];
					propUV [ps.vertices [3]] = SCD.spriteDefinitions [ind].uvs [0];
					propMF.mesh.uv = propUV;
					break;
					
				case "setswitch":
					//Define; boolean switch that can be read in [ifcheckswitch(x)]
				try {
					priorityGuiSwitch = bool.Parse(subCommand[0]);
				} catch {
					priorityGuiSwitch = null;
				}
					break;
					
				case "setval":
				case "setvalue":
					//Define; set value of one event.
					int indexOfEvent = int.Parse (subCommand [0]);
					if (indexOfEvent == -1) {
						indexOfEvent = indexOfThisEvent;
					}
					activeFile.eventsList [indexOfEvent].val = int.Parse (subCommand [1]);

					break;
					
				case "setwalkable":
				//Define; if this event is a solid sprite, make it walkable or not walkable.
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					activeFile.eventsList [index].walkable = bool.Parse (subCommand [1]);
					break;
					
				case "shakecamera":
				//Define; shake-rattle-roll.
					StartCoroutine (CameraShake (int.Parse (subCommand [0]), float.Parse (subCommand [1])));
					break;
					
				case "simplesfx":
				//Define; Play a menu sound effect.
					gaudio.PlaySFX (int.Parse (subCommand [0]));
					break;
				
				case "spawneffectactor":
				//Define; Spawn an effect at a monster's location and don't wait for it to finish. If it's looping, it is kept as an ongoing effect.
					int thisindex = int.Parse (subCommand [0]);
					int offset = 0;
					try {
						offset = int.Parse (subCommand [2]);
					} catch {
					}
					Point actorPoint = new Point ();
					if (subCommand [1] == "-1") {
						actorPoint = actors [whoseTurn].position;
					} else {
						foreach (actor a in actors) {
							if (a.name == subCommand [1]) {
								actorPoint = a.position;
								break;
							}
						}
					}
					// The effect is raised by offset units and drawn 10 units nearer the camera.
					// If no actor has the given name, the point stays at its default.
					GameObject holdEffect = effects.spawnEffect (thisindex, GetCoordsFromPoint (actorPoint) + new Vector3 (0, offset, -10));
					try {
						// Only effects with at least one looping particle system are kept in
						// ongoingEffects. One-shot effects are left to finish on their own.
						ParticleSystem[] parts = holdEffect.gameObject.GetComponentsInChildren<ParticleSystem> ();
						bool anyLoop = false;
						for (int i = 0; i < parts.Length; i++) {
							if(parts[i].loop)
							{
								anyLoop = true;
								break;
							}
						}
						if (anyLoop) {
							ongoingEffects.Add (new persistentEffect (thisindex, actorPoint));
						}
					} catch {
						Debug.Log ("No particle systems in effect");
					}
					break;
					
				case "spawneffect":
				//Define; Spawn an effect in a certain place and go on. If it's looping, it is kept as an ongoing effect.
					thisindex = int.Parse (subCommand [0]);
					offset = 0;
					try {
						offset = int.Parse (subCommand [3]);
					} catch {
					}
					// A solidData value from 1 to 299 counts as a wall and is passed on to the
					// spawner.
					bool isAWall = Gmath.CheckRange (activeFile.solidData [int.Parse (subCommand [1]), int.Parse (subCommand [2])], 1, 299);
					holdEffect = effects.spawnEffect (thisindex, GetCoordsFromPoint (new Point (int.Parse (subCommand [1]), int.Parse (subCommand [2]))) + new Vector3 (0, offset, -10), isAWall);
					try {
						ParticleSystem[] parts = holdEffect.gameObject.GetComponentsInChildren<ParticleSystem> ();
						bool anyLoop = false;
						for (int i = 0; i < parts.Length; i++) {
							if(parts[i].loop)
							{
								anyLoop = true;
								break;
							}
						}
						if (anyLoop) {
							ongoingEffects.Add (new persistentEffect (thisindex, new Point (int.Parse (subCommand [1]), int.Parse (subCommand [2]))));
						}
					} catch {
						Debug.Log ("No particle systems in effect");
					}
					break;
					
				case "spawneffecthere":
				//Define; Version of spawneffect that spawns the effect on the current event tile.
					offset = 0;
					try {
						offset = int.Parse (subCommand [1]);
					} catch {
					}
					thisindex = int.Parse (subCommand [0]);
					holdEffect = effects.spawnEffect (thisindex, GetCoordsFromPoint (currentEventLocation) + new Vector3 (0, offset, -10));
					try {
						ParticleSystem[] parts = holdEffect.gameObject.GetComponentsInChildren<ParticleSystem> ();
						bool anyLoop = false;
						for (int i = 0; i < parts.Length; i++) {
							if(parts[i].loop)
							{
								anyLoop = true;
								break;
							}
						}
						if (anyLoop) {
							ongoingEffects.Add (new persistentEffect (thisindex, currentEventLocation));
						}
					} catch {
						Debug.Log ("No particle systems in effect");
					}
					break;
				
				case "spawnitem":

					//Define; Add an item to the level at coordinates (based on an item object that exists externally)
					item checkItem = new item ();
					bool foundItem = false;
					coords = new Point (int.Parse (subCommand [1]), int.Parse (subCommand [2]));
					foreach (item i in ItemCatalogue) {
						if (i.name.ToLower () == subCommand [0].ToLower ()) {
							checkItem = i;
							foundItem = true;
							break;
						}
					}
					if (foundItem) {
						int itemindex = ItemCatalogue.IndexOf (checkItem);
						DropItem (ItemCatalogue [itemindex], coords);
					}
					break;
					
				case "spawnitemhere":
					//Define; Add an item to the level on the event square
					item checkItemhere = new item ();
					bool foundItemhere = false;
					Point coordshere = currentEventLocation;
					foreach (item i in ItemCatalogue) {
						if (i.name.ToLower () == subCommand [0].ToLower ()) {
							checkItemhere = i;
							foundItemhere = true;
							break;
						}
					}
					if (foundItemhere) {
						int itemindex = ItemCatalogue.IndexOf (checkItemhere);
						DropItem (ItemCatalogue [itemindex], coordshere);
					}
					break;

				case "stepskin":
					//Define; adjust which sprite this event uses by a relative value.
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					ed = activeFile.eventsList [index];
					tp = propMeshArray [ed.position.x, ed.position.y];
					ps = propMeshTracker [tp];
					SCD = sprite.spriteCollections [5];
					// Relative version of setskin. The stored value stays offset by 301.
					activeFile.solidData [ed.position.x, ed.position.y] = (ushort)(activeFile.solidData [ed.position.x, ed.position.y] + int.Parse (subCommand [1]));
					ind = activeFile.solidData [ed.position.x, ed.position.y] - 301;
					propUV [ps.vertices [0]] = SCD.spriteDefinitions [ind].uvs [2];
					propUV [ps.vertices [1]] = SCD.spriteDefinitions [ind].uvs [3];
					propUV [ps.vertices [2]] = SCD.spriteDefinitions [ind].uvs [1];
					propUV [ps.vertices [3]] = SCD.spriteDefinitions [ind].uvs [0];
					propMF.mesh.uv = propUV;
					break;
					
				case "stepval":
				case "stepvalue":
					//Define; step value of one event by the specified amount.
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					activeFile.eventsList [index].val += int.Parse (subCommand [1]);
					break;
					
				case "stopsounds":
					//Define; stop all sounds.
					gaudio.StopAllSounds ();
					break;

				case "toggle":
				//Define; Toggle the state of one event between on or off.
					int targetEvent = int.Parse (subCommand [0]);
					if (targetEvent == -1) {
						targetEvent = indexOfThisEvent;
					}
					activeFile.eventsList [targetEvent].on = !activeFile.eventsList [targetEvent].on;
					break;
					
				case "toggleclothes":
					//Define; Turn your sprite from naked or clothed, whichever you aren't already. It also naturally toggles to default clothes for mod sprites.
					if (Paging.modlist.Contains (actors [0].name)) {
						if (actors [0].mini.spriteId >= 100) {
							actors [0].mini.SetSprite (prenakedIndex);
						} else {
							prenakedIndex = actors [0].mini.spriteId;
							actors [0].mini.SetSprite (actors [0].mini.spriteId + 100);
						}
					} else {
						if (actors [0].mini.spriteId == 200) {
							actors [0].mini.SetSprite (prenakedIndex);
						} else {
							prenakedIndex = actors [0].mini.spriteId;
							actors [0].mini.SetSprite (200);
						}
					}
					break;
					
				case "wait":
					//Define; wait for a number of seconds given. Disable GUI interaction.
					suspend = true;
					ready = false;
					yield return new WaitForSeconds (float.Parse (subCommand [0]));
					ready = true;
					suspend = false;
					break;
				
				case "waitforcombat":
					//Define; Let combat run and wait until it is over.
					eventing = false;
					whoahHoldIt = false;
					while (turnBase) {
						yield return new WaitForSeconds (0.25f);
					}
					eventing = true;
					whoahHoldIt = true;
					break; 
				
				case "warpactor":
					//Define; warp minions or party by their current location.
					coords = new Point (int.Parse (subCommand [0]), int.Parse (subCommand [1]));
					bool legal = true;
					try {
						// The optional fifth argument defaults to true, which routes the target
						// through FindValidSpace. "false" places the actor on the exact tile.
						legal = bool.Parse (subCommand [4]);
					} catch {
					}
					for (int i = 0; i < actors.Count; i++) {
						if (actors [i].position.x == coords.x && actors [i].position.y == coords.y) {
							if (legal) {
								actors [i].position = FindValidSpace (new Point (int.Parse (subCommand [2]), int.Parse (subCommand [3])));
							} else {
								actors [i].position = new Point (int.Parse (subCommand [2]), int.Parse (subCommand [3]));
							}
						}
					}
					// Warps skip movement, so off-limit tiles must be recomputed by hand.
					UpdateOffLimits ();
					break;
					
				case "warpactorname":
					//Define; also warp by name.
					legal = true;
					try {
						legal = bool.Parse (subCommand [4]);
					} catch {
					}
					for (int i = 0; i < actors.Count; i++) {
						if (actors [i].name == subCommand [0]) {
							if (legal) {
								actors [i].position = FindValidSpace (new Point (int.Parse (subCommand [1]), int.Parse (subCommand [2])));
							} else {
								actors [i].position = new Point (int.Parse (subCommand [1]), int.Parse (subCommand [2]));
							}
						}
					}
					UpdateOffLimits ();
					break;
					
				case "warpparty":
					//Define; Indiscriminately warp the party or entire army to a location. For instance, if there's a jump-scare, or the turn order has to be bent to an event.
					bool everyone = true;
					try {
						everyone = bool.Parse (subCommand [2]);
					} catch {
					}
					follow = everyone;
					bool anyoneMoving = true;
					// Waits until the four party slots report total behaviour 0. Empty or missing
					// slots are ignored by the catch.
					while (anyoneMoving) {
						int totes = 0;
						for (int i = 0; i < 4; i++) {
							try {
								totes += actors [i].behavior;
							} catch {
								
							}
						}
						anyoneMoving = totes > 0;
						yield return new WaitForSeconds (0);
					}
					if (everyone) {
						for (int i = 0; i < 4; i++) {
							if (!Gmath.StringIsEmpty (actors [i].name)) {
								actors [i].position = FindValidSpace (new Point (int.Parse (subCommand [0]), int.Parse (subCommand [1])));
							}
						}
					} else {
						actors [whoseTurn].position = FindValidSpace (new Point (int.Parse (subCommand [0]), int.Parse (subCommand [1])));
					}
					//If you're going to warp a group of people, you gotta update move/fight here too.
					UpdateOffLimits ();
					break;
					
				case "zoomactor":
					//Define; Move the camera to watch a certain actor perform their turn, or just because.
					name = subCommand [0];
					if (name == "-1") {
						name = actors [whoseTurn].name;
					}
					index = -1;
					foreach (actor a in actors) {
						if (a.name == name) {
							// Isometric conversion from a tile to camera space: x = (tx - ty) *
							// 40, y = (tx + ty) * 20. For example, tile (5,3) gives (80,160).
							destination = new Vector2 ((a.position.x - a.position.y) * 40, (a.position.x + a.position.y) * 20);
							
							StartCoroutine (ZoomTo (destination, float.Parse (subCommand [1])));
							break;
						}
					}
					break;
					
				case "zoomevent":
					//Define; Move the camera to watch a map square.
					index = int.Parse (subCommand [0]);
					if (index == -1) {
						index = indexOfThisEvent;
					}
					destination = new Vector2 ((activeFile.eventsList [index].position.x - activeFile.eventsList [index].position.y) * 40, (activeFile.eventsList [index].position.x + activeFile.eventsList [index].position.y) * 20);
					StartCoroutine (ZoomTo (destination, float.Parse (subCommand [1])));
					break;
					
				case "zoomto":
					//Define; Move the camera to a certain tile in a certain amount of time.
					destination = new Vector2 ((int.Parse (subCommand [0]) - int.Parse (subCommand [1])) * 40, (int.Parse (subCommand [0]) + int.Parse (subCommand [1])) * 20);
					StartCoroutine (ZoomTo (destination, float.Parse (subCommand [2])));
					break;
				}
			}
			// Holds after every step, executed or skipped, until the message or choice clears
			// suspend.
			while (suspend) { //wait for communication.
				yield return new WaitForSeconds (0);
			}
			currentStep++;
		}
		// Waits one frame before releasing control, so the last command's effects settle first.
		yield return new WaitForSeconds (0);
		// Resets the eventing flags and recomputes off-limit tiles once the script ends.
		eventing = false;
		whoahHoldIt = false;
		UpdateOffLimits ();
	}
}
