using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class MapExplore : MonoBehaviour {

	/// <summary>
	/// Saves the level's state, the party and the porter inventory to Paging, fades out, then loads
	/// the "Cutscene" scene. The target must name a cutscene enum value.
	/// </summary>
	private IEnumerator ExitLevelImmediately(string target) { //Pass in a full reference to the level instead of whoseTurn
		ready = false;

		gaudio.StopAllSounds();
		
		//PAGING: Update party paging data with current characters before moving to cutscene

		if(XPBonus > 0f && !Paging.page.stage){
			Paging.page.stage = true;
			Paging.page.spawn = true;
		}

		// When a saved entry has the same name, lpd ends up as that entry, so the status it
		// already had is still there for the checks below.
		int useLoc = -1;
		LocationPagingData lpd = new LocationPagingData();
		for(int i = 0; i < Paging.page.locationState.Count; i++){
			lpd = Paging.page.locationState[i];
			if(lpd.name == LevelToLoad){ //Overwrite an existing entry
				useLoc = i;
				break;
			}
		}
		
		lpd.name = LevelToLoad;
		lpd.level = useThisLevel;

		// Status codes: 1 open, 2 secured, 3 gily returning, 4 stronghold, 6 house or guild in
		// progress. A stronghold keeps 4 whether or not the area is secured.
		if(useLoc >= 0 && Paging.page.locationState[useLoc].status == 4){
			lpd.status = 4; //4 = stronghold
		}else if(useLoc >= 0 && (Paging.page.locationState[useLoc].status == 5 || Paging.page.locationState[useLoc].status == 6)){ //House of prosperity = 5, guild = 6. both operate textbook
			if(areaSecured){
				lpd.status = 2; //House of prosperity closed, or guild quest completed
			}else{
				lpd.status = 6; //House of prosperity opened, or guild quest accepted
			}		
		}else if(lpd.status != 3){
			if(areaSecured){
				lpd.status = 2;
			}else{
				lpd.status = 1;
			} //3 = gily returning. If this person's gily, don't screw it up
		}

		Color[] holdcolors = miniMapTex.GetPixels();
		// 25600 is the 160 by 160 minimap. A pixel with any alpha counts as revealed.
		for(int i = 0; i < 25600; i++){
			Color hc = holdcolors[i];
			lpd.minimap[i] = hc.a > 0f;
		}

		lpd.specialDataList = new List<specialDataPage>();
		// Only non-zero cells of the 160 by 160 grid are stored, each with its coordinates.
		for (int j = 0; j < 160; j++) {
			for (int i = 0; i < 160; i++) {
				if(activeFile.specialData[i,j] > 0){
					specialDataPage sdp = new specialDataPage();
					sdp.index = activeFile.specialData[i,j];
					sdp.position = new Point(i,j);
					lpd.specialDataList.Add(sdp);
				}
			}	
		}

		//Persistent effects are stored along with the special data, with 100 added to their indices
		foreach(persistentEffect pe in ongoingEffects){
			specialDataPage sdp = new specialDataPage();
			// For example, persistent effect 3 is stored as 103, which keeps it apart from
			// ordinary special data indices.
			sdp.index = (ushort)(pe.index + 100);
			sdp.position = pe.position;
			lpd.specialDataList.Add(sdp);
		}

		lpd.doorSwitchList = activeFile.doorSwitchList;

		lpd.eventsList = new List<EventDataPage>();
		foreach(EventData ed in activeFile.eventsList){
			EventDataPage edp = new EventDataPage();
			edp.ED = ed;
			edp.skin = activeFile.solidData[ed.position.x, ed.position.y];
			lpd.eventsList.Add(edp);
		}

		lpd.attendeeList = new List<attendeePage>();
		// Slots 0 to 3 are the party. Every other actor with a name is saved as an attendee.
		for(int i = 4; i < actors.Count; i++){
			if(actors[i].name != string.Empty){
				actor a = actors[i];
				attendeePage ap = new attendeePage();
				ap.position = a.position;
				ap.behavior = a.behavior;
				// Unique people are saved by name. Everyone else is saved by their crime.
				if(UniquePeople.Contains(a.name)){
					ap.name = a.name;
				}else{
					ap.name = a.crime;
				}
				lpd.attendeeList.Add(ap);
			}
		}


		// AmbientColor is cast to Color once per channel, and the three channels are stored as
		// separate floats.
		lpd.ambientR = ((Color)AmbientColor).r;
		lpd.ambientG = ((Color)AmbientColor).g;
		lpd.ambientB = ((Color)AmbientColor).b;

		lpd.countDown = actorOffset;

		if(isStronghold){
			lpd.attendeeList = new List<attendeePage>(); //You clear all of them anyway, useful to know
		}



		// An existing entry for this level is replaced in place, so the level never appears twice
		// in locationState.
		if(useLoc >= 0){
			Paging.page.locationState[useLoc] = lpd;
		}else{
			Paging.page.locationState.Add(lpd);
		}

		string nextLevel = target;

		float phase = 0f;

		//Backpack porters porticular portability porpoise:

		int backpStart = (int)backPanel.transform.position.y;

		int numberOfPorters = 0;
		List<string> porters = new List<string>();
		porters.Add("Lug");
		porters.Add("Porter");
		porters.Add("Courier");
		porters.Add("Manservant");
		porters.Add("Aide");
		porters.Add("Strongman");

		foreach(SavedHero sh in Paging.page.serviceProviders){
			if(porters.Contains(sh.crime)){
				numberOfPorters++;
			}
		}
		if(porterInventory != null){
			// Four slots per porter. With two porters, slots 0 to 7 are copied.
			for(int k = 0; k < (numberOfPorters*4); k++){ //up to four inventory items per porter
				Paging.page.porterInventory[k] = porterInventory[k].thisItem.name;
			}
		}


		//Save data followers
		for(int j = 0; j < 4; j++){
			// Empty names are written here too, so a freed slot clears the saved party slot.
			Paging.page.party[j] = actors[j].name; //So we still have this data if the cutscene has to be called directly

			if(actors[j].name != string.Empty){ //Don't write empty slots at all
				int indexOfCurrent = -1; //If something's wrong and this doesn't change, we'll know
				for(int k = 0; k < Paging.page.heroes.Count; k++){
					if(Paging.page.heroes[k].name == actors[j].name){
						indexOfCurrent = k;
						break;
					}
				}

				SavedHero sh = new SavedHero();

				sh.name = actors[j].name;
				sh.level = actors[j].level;
				sh.variant = actors[j].variationState;
				sh.crime = string.Empty;
				sh.crime += actors[j].crime;
				sh.gender = actors[j].gender;

				sh.weapon = actors[j].weapon.name;
				sh.armour = actors[j].armour.name;
				sh.accessory = actors[j].accessory.name;
				sh.inventory = new List<string>();
				foreach(item it in actors[j].pack){
					sh.inventory.Add(it.name);
				}

				sh.attack = actors[j].attack;
				sh.defense = actors[j].defense;
				sh.utility = actors[j].utility;

				sh.force = actors[j].force;
				sh.guile = actors[j].guile;
				sh.magic = actors[j].magic;


				sh.alignment = actors[j].alignment;

				if(indexOfCurrent >= 0){ //Should always be true
					sh.trust = Paging.page.heroes[indexOfCurrent].trust;

					// Trust grows by 0.05 on each exit while stage is set, and stops rising once
					// it reaches 2.
					if(Paging.page.stage && sh.trust < 2f){
						sh.trust += 0.05f;
					}

					Paging.page.heroes[indexOfCurrent] = sh;
				}else{ //This shouldn't happen except in Paging.stage = 0 situations. And also hacked routes
					sh.trust = 0f;
					Paging.page.heroes.Add(sh);
					if(!Paging.page.playedHeroes.Contains(sh.name)){
						Paging.page.playedHeroes.Add(sh.name); //This setting will still save the data on chapter reset
					}
				}
			}
		}

		// The black screen has to be reached before LoadLevel. The one-second wait below covers
		// the transition.
		StartCoroutine(CameraTransition(false));

		//Wait for the screen to go black
		yield return new WaitForSeconds(1f);

		// Enum.Parse throws if target is not a cutscene name.
		Paging.LoadScene = (cutscene)System.Enum.Parse(typeof(cutscene), target);
		
		nextLevel = "Cutscene"; //Now we'll actually jump.

		//For strongholds, restore their party members so you keep them since you went back in
		if(isStronghold){
			// Slot 0 is left as it was. Only slots 1 to 3 are restored from tempParty.
			for(int i2 = 1; i2 < 4; i2++){
				Paging.page.party[i2] = tempParty[i2];
			}
		}

		// This applies only when going to Resupply with a pending conversation partner who is in
		// the party. The conversation then replaces the resupply cutscene.
		if(Paging.LoadScene == cutscene.Resupply && !Gmath.StringIsEmpty(Paging.page.conversationWith) && Paging.page.stage){
			foreach(string s in Paging.page.party){
				if(s == Paging.page.conversationWith){
					for (int i3 = 0; i3 < Paging.page.heroes.Count; i3++) {
						if(Paging.page.heroes[i3].name == s){
							foreach(actor a in actors){
								if(a.name == s){
									bool found = false;
									// The token goes into the first empty stash slot. If the stash
									// is full, it goes into the first empty qm slot instead. If
									// both are full, no token is added.
									for(int j = 0; j < Paging.page.stash.Length; j++){
										if(Gmath.StringIsEmpty(Paging.page.stash[j])){
											Paging.page.stash[j] = "Bond Token";
											found = true;
											break;
										}
									}
									if(!found){
										for(int j = 0; j < Paging.page.qm.Length; j++){
											if(Gmath.StringIsEmpty(Paging.page.qm[j])){
												Paging.page.qm[j] = "Bond Token";
												found = true;
												break;
											}
										}
									}

									// conversationWith is reused to carry the finished message
									// text into the cutscene.
									Paging.page.conversationWith = "That night, " + a.name +" comes to see you."
																		+ "\n\n" + "\"" + DialogueList[a.dialogueIndex].trustCampfire + "\""
																		+ "\n\n" + "An item has been added to your stronghold inventory.";

									// Trust is set to 3, which is above the cap of 2 for gradual
									// gains, so this conversation is not triggered again by that
									// gain.
									Paging.page.heroes[i3].trust = 3f;

									nextLevel = "Cutscene";
									Paging.LoadScene = cutscene.TrustConversation;
								}
							}
						}
					}
					// Only the first party slot that matches is handled.
					break;
				}
			}
		}

		Application.LoadLevel(nextLevel); //Fresh start
	}

	//After the victory dance, and a few various other conditions, slowly fly in the characters to "level up"
	private IEnumerator ExperienceAward(int i){

		//Spawn the panel off screen and get it moving in
		GameObject tm = new GameObject("Char"+i.ToString());
		tm.transform.position = cam.transform.position + new Vector3(800f, -300f, 20f);

		// The portrait is offset by index, so each member sits 50 across and 134 up from the
		// previous one.
		tk2dSprite hero = sprite.MakeSprite("endsprite", (tm.transform.position + new Vector3(-240+50*i, 128+134*i, 0f)), actors[i].portraitCollection, actors[i].portraitIndex, Color.white, 1f);

		if(Paging.modlist != null){
			for(int j = 0; j < Paging.modlist.Count; j++){
				if(actors[i].name == Paging.modlist[j]){
					hero.SetSprite(Paging.modsprites, j);
				}
			}
		}
		tk2dSprite pedestal = sprite.MakeSprite("pedestal", hero.transform.position + new Vector3(0f, 20f, 5f), 12, 0, Color.white, 1f);

		TextMesh name = PGUI.MakeLabel("endName", hero.transform.position + new Vector3(60f, -50f, 0f), actors[i].name, 2, 200, false, TextAnchor.UpperLeft);

		tk2dSprite xpGaugeBack = sprite.MakeAnimatedSprite("xpgauge", hero.transform.position + new Vector3(198f, 0f, -1f), "Gauge_Experience", 1f);
		tk2dSprite xpGaugeFront = sprite.MakeSprite("GaugeBlackout", xpGaugeBack.transform.position + new Vector3(132f, -10f, -2f), 7, 297, Color.white, 1f);
		xpGaugeFront.color = Color.black;

		hero.transform.parent = tm.transform;
		pedestal.transform.parent = tm.transform;
		name.transform.parent = tm.transform;
		xpGaugeBack.transform.parent = tm.transform;
		xpGaugeFront.transform.parent = tm.transform;

		//What percentage through the current level he is; Note that this is "reversed".
		xpGaugeFront.transform.localScale = new Vector3(1f-(actors[i].level%1f),xpGaugeFront.transform.localScale.y,1f);

		TextMesh levelUpNotice = new TextMesh();
		// The label has to exist before the loop. The loop recreates it if it has been destroyed.
		levelUpNotice = PGUI.MakeLabel("notice", hero.transform.position + new Vector3(256f, 18f, 0f), "Level "+((int)actors[i].level).ToString(), 2, 100, false, TextAnchor.UpperLeft); //Just has to be... something
		levelUpNotice.transform.parent = tm.transform;

		float phase = 0f;
		int start = 800;
		int mid = 0;
		int end = - 1000;
		while(phase < 1f){
			tm.transform.position = new Vector3(cam.transform.position.x + Mathf.SmoothStep(start, mid, phase), tm.transform.position.y, tm.transform.position.z);
			phase += Time.deltaTime*2f;
			yield return new WaitForSeconds(oneFrame);
		}

		phase = 0f;

		//We're currently sliding on, let's do the experience thing.

		//How much XP total to award. For levels, we'll do a linear scale with no penalty for leveling up first and a 2x/0.5x division/penalty for every step away

		float awardedXP = XPBonus;
		float startXP = actors[i].level;
		int currentLevel = (int)startXP;

		int oldLevel = currentLevel;

		// For example, level 3.2 in a level-5 area with XPBonus 0.5 gives a delta of 1.8. Since
		// the bonus is below 1, mult is 0.5, so the award is 0.5 + 1.8 × 0.5 × 0.5 = 0.95.
		float deltaLevel = useThisLevel - actors[i].level;
		deltaLevel = Mathf.Clamp(deltaLevel,-4f,10f); //keep it sane

		//Okay, added handling for if you're above the targeted level. 
		if(deltaLevel > 0f){ //add half of a full level per level below, capping at 10 (for now?) to avoid any untoward shenanigans or jack
			float mult = 1f;
			if(awardedXP < 1f){ //if it's less than 1 to start with it counts half, or quarter, or tenth, et cetera, for linearly less average
				mult = awardedXP;
			}
			awardedXP += deltaLevel*0.5f*mult;
		}else{ //old system untouched
			// When the member is at or above the area level, the award is halved for each level of
			// difference. A delta of -2 gives a quarter. The clamp keeps it at no less than a
			// sixteenth.
			awardedXP *= Mathf.Pow(2,deltaLevel);
		}

		if(gaudio != null){ //set a sound to loop
			gaudio.PlaySFX(21, 0.7f, 1f, 0.2f, 0f, 1);
		}

		while(awardedXP > 0f){

			// The bar fills at two levels per second of game time.
			float amt = Time.deltaTime*2f;

			// The clamp stops the last frame from going past the awarded total.
			startXP += Mathf.Clamp(amt, 0f, awardedXP);
			currentLevel = (int)startXP;

			// Only one "Level Up" is shown per frame, even if a single frame crosses more than one
			// level.
			if(currentLevel > oldLevel){
				AddFloatingText("Level Up", hero.transform.position, Color.white, 2, 1.5f, 0, false);
				gaudio.PlaySFX(10, 0.8f, 1f, 0f, 0f, 1);
				gaudio.PlaySFX(21, 0.7f, 1f, 0.2f, 0f, 1);
			}
			oldLevel = currentLevel;

			string str = "Level "+((int)startXP).ToString();

			if(levelUpNotice == null){
    			levelUpNotice = PGUI.MakeLabel("notice", hero.transform.position + new Vector3(256f, 18f, 0f), str, 2, 100, false, TextAnchor.UpperLeft); 
    			levelUpNotice.transform.parent = tm.transform;
			}else{
				levelUpNotice.text = str;
			}

			xpGaugeFront.transform.localScale = new Vector3(1f-(startXP%1f),xpGaugeFront.transform.localScale.y,1f);

			yield return new WaitForSeconds(oneFrame);
			awardedXP -= amt;
		}

		//Super-overkill but necessary because of floating point sigh
		//(Catches the weirdly common case where a character gets like 3.31 or something as a start value, and gets 1.19999993 or something
		//as the first, and thus goes to 4.4999999 instead of 5)
		xpGaugeFront.transform.localScale = new Vector3(1f-(startXP%1f),xpGaugeFront.transform.localScale.y,1f);

		yield return new WaitForSeconds(1f);

		phase = 0f;

		while(phase < 1f){
			tm.transform.position = new Vector3(cam.transform.position.x + Mathf.SmoothStep(mid, end, phase), tm.transform.position.y, tm.transform.position.z);
			phase += Time.deltaTime*2f;
			yield return new WaitForSeconds(oneFrame);
		}

		// A holdover is recorded only when the whole-number level changed, so fractional progress
		// alone does not start a level-up screen.
		if((int)actors[i].level != (int)startXP){

			holdoverHero ho = new holdoverHero();

			ho.name = actors[i].name;
			ho.crime = actors[i].crime;
			ho.portraitCollection = actors[i].portraitCollection;
			ho.portraitIndex = actors[i].portraitIndex;

			ho.preXP = actors[i].level;
			ho.postXP = startXP;

			ho.skills = new List<int>();
			foreach(skill s in actors[i].skills){
				ho.skills.Add((int)s);
			}

			ho.alignment = actors[i].alignment;
			
			ho.attack = actors[i].attack;
			ho.defense = actors[i].defense;
			ho.utility = actors[i].utility;

			ho.force = actors[i].force;
			ho.guile = actors[i].guile;
			ho.magic = actors[i].magic;

			ho.guilt = actors[i].guilt;
			ho.plea = actors[i].plea;

			Paging.HOHero.Add(ho);
		}

		// The new level is written only after the slide-out, so the check above compares it
		// against the old value.
		actors[i].level = startXP; //this will save the data appropriately when the time comes

		UnityEngine.Object.Destroy(tm.gameObject);

		// Callers count on this reaching zero to know that every panel has finished.
		peopleGettingXP--;
	}

	//After healing has been checked in battle
	private IEnumerator EndHealing(){

		// The trigger is cleared first so this coroutine does not start twice.
		triggerHealingEnd = false;

		foreach(GameObject go in challengeButtons){
			if(go != null){
				// Button components are removed before the reveal so results cannot be clicked
				// while they show.
				Destroy(go.GetComponent<tk2dButton>());
				Destroy(go.GetComponent<tk2dUIItem>());
			}
		}

		yield return new WaitForSeconds(0.5f);

		for(int i = 0; i < 12; i++){
			if(challengeButtons[i] != null){
				tk2dSprite spr = challengeButtons[i].GetComponent<tk2dSprite>();
				// Buttons already showing sprite 113 or 114 are skipped. The others show sprite
				// 113 plus their result.
				if(!Gmath.CheckRange(spr.spriteId, 113f, 114f, true)){			
					spr.SetSprite(113+challengeResults[i]);
					gaudio.PlaySFX(5, 1f, 1f, 0.8f, 0f, 1); 

					activeEffects.Add(effects.spawnEffect(2, spr.transform.position + new Vector3(0f,-12f,0.8f), false, true));
					yield return new WaitForSeconds(0.05f);
				}
			}
		}

		yield return new WaitForSeconds(1f);

		// A best result of 0 picks the false branch. Any other result picks true.
		if(challengeBestResult == 0){
			priorityGuiSwitch = false;
		}else{
			priorityGuiSwitch = true;
		}

		Debug.Log("Challenge result is " + challengeBestResult + " which checks " + priorityGuiSwitch);


		foreach(GameObject go in challengeButtons){
			if(go != null){
				Destroy(go.gameObject);
			}
		}

		// The array is replaced with a fresh 12 slots to match the loop above.
		challengeButtons = new GameObject[12];
		
		foreach(GameObject go in priorityGui){
			if(go != null){
				Destroy(go.gameObject);
			}
		}
		priorityGui = new List<GameObject>(); //Blank out the PriorityGui in prep for what comes next

		suspend = false; //Woke up!
	}

	private IEnumerator GameOver(){
		// A zero wait still defers the scene load to a later frame.
		yield return new WaitForSeconds(0f);
		Application.LoadLevel("GameOver");
	}

	private IEnumerator LocksmithShop(int actorIndex){
		bool h = true;

		SwitchHudButtons(false);

		actor a = actors[actorIndex];
		int indexOfDialogue = a.dialogueIndex;

		// For each choice, priorityGuiSwitch true means the first button. Each step waits until
		// suspend clears.
		DoEventChoice(a.name, DialogueList[indexOfDialogue].neutralIntro, "Chat","Leave");
		
		while(suspend){
			yield return new WaitForSeconds(oneFrame);
		}

		if(priorityGuiSwitch == h){
			DoEventChoice(a.name, DialogueList[indexOfDialogue].neutralChat, "Trade", "Leave");
			
			while(suspend){
				yield return new WaitForSeconds(oneFrame);
			}
			if(priorityGuiSwitch == h){
				DoEventLockshop(actorIndex);
				while(suspend){
					yield return new WaitForSeconds(oneFrame);
				}
				DoEventMessage(a.name, DialogueList[indexOfDialogue].neutralRefuse);
			
				while(suspend){
					yield return new WaitForSeconds(oneFrame);
				}
			}
		}else if(priorityGuiSwitch == h){
			DoEventMessage(a.name, DialogueList[indexOfDialogue].neutralChat);
			while(suspend){
				yield return new WaitForSeconds(oneFrame);
			}
		}

		SwitchHudButtons(true);
		
	}

	private IEnumerator Meander(){
		while(true){
			//Pick a number between 4 and total number of actors to target
			int sub = UnityEngine.Random.Range(4,actors.Count);
			int ob = sub; //Target
			Point destination = actors[ob].position;

			//Where should he go home to? Find where they are on the official map
			Point home = new Point(0,0);
			for(int j = 0; j < 160; j++){
				for(int i = 0; i < 160; i++){
					if(activeFile.attendee[i,j] == actors[sub].name){
						home = new Point(i,j);
						break;
					}
				}
			}
			int range = 3; //Big range for no particular reason
			// Idle actors, behavior above 20, use a range of 1.
			if(actors[sub].behavior > 20){ //This is idle only
				range = 1;
			}
			if(Gmath.Hyp(actors[sub].position, actors[0].position) <= range){ //You're close! Head for the leader
					destination = actors[0].position;
			}else{
				// The integer Range gives x offsets of -3 to 2 and y offsets of -range to range-1.
				destination = new Point(home.x+UnityEngine.Random.Range(-3, 3), home.y+UnityEngine.Random.Range(range*-1, range));
			}
		
			// Behaviors 0 and 1 stay put.
			if(actors[sub].behavior > 1){ //Not passive
				StartCoroutine(ActionMove(actors[sub], destination, false));
			}

			// The wait scales with the roster. With 6 heroes and providers, the next move comes
			// within 0 to 5 seconds.
			yield return new WaitForSeconds(UnityEngine.Random.value*(30f/(Paging.page.heroes.Count+Paging.page.serviceProviders.Count)));
		}
	}

	private IEnumerator MoveActorTo(List<Point> step){ //Individually called so there's no lock-up
		int oldBehavior = actors[whoseTurn].behavior;
		// The mover is set to behavior 1 so Meander leaves it alone until it arrives. Its old
		// behavior is restored afterwards.
		actors[whoseTurn].behavior = 1;

		ready = false;
		float stepLength = 0f;
		float timeBoost = 5f; //To get from point to point faster
		step.RemoveAt(step.Count - 1); //Throw away the last one, since it's from ActionMove
		while(step.Count > 0){
			stepLength += Time.deltaTime * timeBoost;
			
			Vector3 p1 = GetCoordsFromPoint(actors[whoseTurn].position, 10f);
			// Steps are taken from the end of the list, so the path is stored destination-first.
			Vector3 p2 = GetCoordsFromPoint(step[step.Count-1], 10);

			actors[whoseTurn].mini.transform.position = new Vector3(Mathf.SmoothStep(p1.x,p2.x,stepLength), Mathf.SmoothStep(p1.y,p2.y,stepLength), Mathf.SmoothStep(p1.z,p2.z,stepLength));
			if(stepLength >= 1f){
				// Leftover progress carries into the next step, so a fast frame is not wasted.
				stepLength %= 1f;
				actors[whoseTurn].position = step[step.Count-1];
				gaudio.PlaySFX(5, 1f, 1f, 0.6f, 0f, 1);
				step.RemoveAt(step.Count-1);
			}
			yield return new WaitForSeconds(0f);
		}

		ready = true;
		actors[whoseTurn].behavior = oldBehavior;
	}

	//Pans the camera around the active character with the movement axes
	private IEnumerator MoveFrame(){
		Vector2 camMove = Vector2.zero;
		// The camera may move up to 580.5 by 200.5 away from a point 40 above the active
		// character.
		Vector2 sizeLimit = new Vector2(580.5f,200.5f);
		while(true){
			if(whoseTurn <= 3 && !eventing){ //Player Team. Make no mistake, this movement system assumes the characters are ofset from their mini-maps.

				camMove = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")); //Polled 'cause we're locked into the update loop.


				Vector2 corePosition = (Vector2)(GetCoordsFromPoint(actors[whoseTurn].position, 0f) + new Vector3(0f,40f,0f));

				if(camMove != Vector2.zero){
					// Vertical input is subtracted, so pressing up lowers y. Positions are
					// truncated to whole numbers.
					trueCameraPosition = new Vector3((int)Mathf.Clamp(trueCameraPosition.x+(camMove.x*20f), corePosition.x-sizeLimit.x, corePosition.x+sizeLimit.x),
					                                 (int)Mathf.Clamp(trueCameraPosition.y-(camMove.y*20f), corePosition.y-sizeLimit.y, corePosition.y+sizeLimit.y), trueCameraPosition.z);
				}
			}

			yield return new WaitForSeconds(oneFrame);
		}
	}

	//Moves an object to a target over time, optionally destroying it on arrival
	private IEnumerator MoveObjectTo(GameObject subj, Vector3 target, float time, float delay = 0f, bool DestroyOnArrival = false, bool slerp = false){
		// The origin is captured before the delay, so movement made during the delay is discarded
		// when the lerp starts.
		Vector3 origin = subj.transform.position;
		yield return new WaitForSeconds(delay);

		float count = 0f;
		while(count < time){
			if(slerp){
				subj.transform.position = (Vector3.Slerp(origin, target, count/time));
			}else{
				subj.transform.position = (Vector3.Lerp(origin, target, count/time));
			}
			yield return new WaitForSeconds(oneFrame);
			count += Time.deltaTime;
		}
		// The object is snapped to the target, since the loop can stop short of time/time.
		subj.transform.position = target;
		if(DestroyOnArrival){
			Destroy(subj);
		}
	}

	private IEnumerator OpenDoor(){
		gaudio.PlaySFX(7, 1f, 1f, 0f, 0f, 1);

		pseudoSprite ps = wallMeshTracker[wallMeshArray[mapC.x,mapC.y]];

		tk2dSpriteCollectionData SCD = sprite.spriteCollections[3]; //Not the safest int but never been wrong yet

		for(int i = 0; i < 2; i++){
			// Two increments, 0.2 s apart, step the tile from closed through a middle frame to
			// open.
			activeFile.solidData[mapC.x,mapC.y]++; //move from door 1, closed, to open
			// Sprite index is the tile value minus 1, because tile 0 means empty.
			int ind = activeFile.solidData[mapC.x,mapC.y]-1; //0 is no tile, shifted by 1 for everything after that
			// The UV corners are reordered to match the wall mesh's vertex order.
			wallUV[ps.vertices[0]] = SCD.spriteDefinitions[ind].uvs[2];
			wallUV[ps.vertices[1]] = SCD.spriteDefinitions[ind].uvs[3];
			wallUV[ps.vertices[2]] = SCD.spriteDefinitions[ind].uvs[1];
			wallUV[ps.vertices[3]] = SCD.spriteDefinitions[ind].uvs[0];
			
			wallMF.mesh.uv = wallUV;
			yield return new WaitForSeconds(0.2f);
		}
		ready = true;
		// Movement range is recalculated because the open door changes which tiles can be reached.
		DetermineRange(actors[whoseTurn].position, actors[whoseTurn].useMove);
	}

	private IEnumerator PacifyAllActors(){
		AddFloatingText("Submit to your loving lord!", actors[0].position, Color.white, 2, 2f, -20, false);
		yield return new WaitForSeconds(1f);

		for (int i = 4; i < actors.Count; i++) {
			// Behaviors 6 and 9 become 5. Only behavior 9 shows the spoken reply.
			if(actors[i].behavior == 6 || actors[i].behavior == 9){
				if(actors[i].behavior == 9){
					AddFloatingText("Yes, Lord Barrod!", actors[i].position, Color.white, 1, 1f, -20, false);
					yield return new WaitForSeconds(0.5f);
				}
				actors[i].behavior = 5;
			}
		}

		yield return new WaitForSeconds(0.5f);

		DetermineCombat();//This will also handle popups and notifications.
	}


	/// <summary>
	/// Same change as PacifyAllActors, but with no text or delays.
	/// </summary>
	private void PacifyInstantly(){
		for(int i = 4; i < actors.Count; i++){ //Both cases
			if(actors[i].behavior == 6 || actors[i].behavior == 9){
				actors[i].behavior = 5; //We don't need any emoticons here, and in fact it's bad.
			}
		}

		DetermineCombat();//This will also handle popups and notifications.
	}
}
