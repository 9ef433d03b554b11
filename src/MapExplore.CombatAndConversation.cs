/*
 * Coroutines that run the start and end of combat and the dialogue with friendly actors and with
 * hesitant enemies. They share the actors list, where indices 0 to 3 are party slots and higher
 * indices are other actors, plus the combat rosters and queue panels. Each dialogue step calls
 * DoEventChoice or DoEventMessage, then yields every frame while suspend is true, then reads
 * priorityGuiSwitch as the answer; true is treated as the first button. When an actor leaves the
 * field, it is removed from every roster and the queue before it is removed from actors, and any
 * stored indices above it are shifted down.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System;
public partial class MapExplore : MonoBehaviour {
	
	/// <summary>
	/// Hides the exit icon, picks the music from who is in the roster, then waits until the party
	/// has stopped moving before handing out the first turn.
	/// </summary>
	private IEnumerator CombatBegin(){ // start the battle music



		bool state = false;
		// The exit icon is turned off in three places (sprite renderer, UI item and button), so it
		// can be neither seen nor clicked during combat.
		if (exitIcon != null){
			exitIcon.GetComponent<tk2dSprite>().renderer.enabled = state;
			exitIcon.GetComponent<tk2dUIItem>().enabled = state;
			exitIcon.GetComponent<tk2dButton>().enabled = state;
		}
	
		bool isBossFight = false;
		bool isLeviathan = false;
		for (int i = 0; i < CombatRoster.Count; i ++){
			// Barrod's Boss skill does not count toward boss music. A LeviathanArm on its own is
			// enough for it.
			if (actors[CombatRoster[i]].skills.Contains(skill.Boss) && actors[CombatRoster[i]].name != "Barrod"){
				isBossFight = true;
			}
			if (actors[CombatRoster[i]].skills.Contains(skill.LeviathanArm)){
				isBossFight = true;
			}
			if (actors[CombatRoster[i]].skills.Contains(skill.Leviathan)){
				isLeviathan = true;
			}
			// Any exception thrown while turning on particles is swallowed, so the loop goes on to
			// the next combatant.
			try{
				ToggleParticles(actors[CombatRoster[i]].mini.gameObject, true);
			} catch {}
		}
		
		// Leviathan takes precedence over a boss fight, which takes precedence over the normal
		// combat track.
		if (isLeviathan){
			gaudio.PlayMusic(19, 0.4f, 0f);
		} else if (isBossFight){
			gaudio.PlayMusic(10, 0.4f, 0f);
		}  else {
			gaudio.PlayMusic(1, 0.4f, 0f);
		}
	
		// ready stays false while this polls every 0.1 seconds until none of the four party slots
		// has behavior 1. This needs actors to hold at least four entries.
		ready = false;
		bool allStill = false;
		while (allStill == false){
			bool testStill = true;
			for (int i = 0; i < 4; i ++){
				if (actors[i].behavior == 1){
					testStill = false;
					break;
				}
			}
			allStill = testStill;
			yield return new WaitForSeconds(0.1f);
		}
		ready = true;
		// With an empty ActiveRoster, whoseTurn keeps its previous value.
		if (ActiveRoster != null && ActiveRoster.Count > 0){
			whoseTurn = ActiveRoster[0];
		}
	
	
	
	}
	
	/// <summary>
	/// Tears down combat: prunes blank non-party actors, restores the exit icon and the area music,
	/// empties the rosters and queue, and gives the turn back to the remembered party member.
	/// </summary>
	private IEnumerator CombatEnd(){
	
		bool state = true;
	
		// Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
		// For example, with entries 4 to 6 where 5 is blank, 6 is kept, 5 is removed and 4 is
		// kept. Slots 0 to 3 are never removed, even when blank.
		for (int i = actors.Count - 1; i >= 4; i --){
			if (Gmath.StringIsEmpty(actors[i].name)){
				actors.RemoveAt(i);
			}
		}
	
		if (exitIcon != null){
			exitIcon.GetComponent<tk2dSprite>().renderer.enabled = state;
			exitIcon.GetComponent<tk2dUIItem>().enabled = state;
			exitIcon.GetComponent<tk2dButton>().enabled = state;
		}
	
		yield return new WaitForSeconds(0.2f);
		// Music returns to the track stored on activeFile after a 0.2 second pause.
		gaudio.PlayMusic(activeFile.music, 0.4f, 1f);
		CombatRoster = new List<int>();
		ActiveRoster = new List<int>();
		FinishedRoster = new List<int>();
		// Queue panel objects are destroyed before the list is replaced; otherwise the panels
		// would stay in the scene with nothing referencing them.
		foreach (queuePanel qp in CombatQueue){
			Destroy(qp.panel.gameObject);
		}
		CombatQueue = new List<queuePanel>();
		
		// Only occupied party slots have their temporary combat conditions cleared and their
		// particles switched off.
		for (int i = 0; i < 4; i ++){
			if (actors[i].name != string.Empty){
				ClearTemporaryCombatConditions(i);
				try{
					ToggleParticles(actors[i].mini.gameObject, false);
				} catch {}
			}
		}
		
		// If the remembered slot has been emptied (for example by a dismissal), control falls back
		// to slot 0.
		if (!Gmath.StringIsEmpty(actors[rememberWho].name)){
			whoseTurn = rememberWho;
		} else {
			whoseTurn = 0;
		}
	
		AlertForTurn();
		DetermineRange(actors[whoseTurn].position, actors[whoseTurn].useMove);
	
	}
	
	/// <summary>
	/// Runs a dialogue with the actor at actorIndex, branching on its behavior value. Civilian (3)
	/// and trusted (4) allies can chat or be dismissed. Behaviors 22 to 28 only chat. All others
	/// can be recruited while there is room. The HUD buttons are off for the whole exchange.
	/// </summary>
	private IEnumerator Conversation(int actorIndex){
	
		bool it = true;
	
		SwitchHudButtons(false);
	
		actor a = actors[actorIndex];
	
		int indexOfDialogue = a.dialogueIndex;
	
		int availableSlot = -1;
		// Finds the first empty party slot, or -1 when all four are filled.
		for (int i = 0; i < 4; i ++){
			if (actors[i].name == string.Empty){
				availableSlot = i;
				break;
			}
		}
	
		// capacity starts as the codex capacity of a location whose status is 3. The inner break
		// only leaves the codex loop, so when several locations match, the last one wins. For
		// example, a codex capacity of 6 with 2 saved heroes and 1 selected service gives 6 - 3 =
		// 3. With no match, the floor of 4 gives 4 - 3 = 1.
		int capacity = 0;
		foreach (LocationPagingData lpd in Paging.page.locationState){
			if (lpd.status == 3){
				foreach (DungeonDescription dd in codex){
					if (dd.name == lpd.name){
						capacity = dd.capacity;
						break;
					}
				}
			}
		}
		if (capacity < 4){
			capacity = 4;
		}
		capacity -= Paging.page.heroes.Count + Paging.page.selectedServices.Count;
		// With Barrod in slot 0, the capacity limit is effectively lifted.
		if (actors[0].name == "Barrod"){
			capacity = 99;
		}
		
		switch (a.behavior){
	
		
	
		case (3): // if a civilian
		
		
		
	
		DoEventChoice(a.name, DialogueList[indexOfDialogue].civilIntro, "Chat", "Leave");
		while (suspend){
			yield return new WaitForSeconds(0f);
		}
		// The (int) cast truncates, so any trust value from 1 up to just below 2 sets
		// conversationWith. Byrne and Grant also require "KilledFrico" in playedHeroes.
		if (priorityGuiSwitch == it){
			
				foreach (SavedHero sh in Paging.page.heroes){
				if (sh.name == a.name){
				if ((int)sh.trust == 1){
				if (sh.name == "Byrne" || sh.name == "Grant"){
				if (Paging.page.playedHeroes.Contains("KilledFrico")){
						Paging.page.conversationWith = a.name;
				}
				} else {
				Paging.page.conversationWith = a.name;
				UnityEngine.Debug.Log("Load scene is set to " + Paging.LoadScene);	
				UnityEngine.Debug.Log(a.name + " trust level at " + sh.trust.ToString("0.00") + ", conversation with has been set to " + a.name);
				}
				}
				}
			}
		
		
		
		// Here false means Dismiss, which then needs a second confirmation. Reconsider shows
		// civilNo.
		DoEventChoice(a.name, DialogueList[indexOfDialogue].civilChat, "Leave", "Dismiss");
		while (suspend){
			yield return new WaitForSeconds(0f);
		}
		if (priorityGuiSwitch == false){
			DoEventChoice(a.name, DialogueList[indexOfDialogue].civilDismiss, "Dismiss", "Reconsider");
			while (suspend){
				yield return new WaitForSeconds(0f);
			}
			if (priorityGuiSwitch == it){
				DoEventMessage(a.name, DialogueList[indexOfDialogue].civilYes);
				while (suspend){
					yield return new WaitForSeconds(0f);
				}
				// The actor is looked up again by name, and only the first match is used. Its
				// offLimits entry is matched by x and y, and only one entry is removed.
				for (int i = 0; i < actors.Count; i ++){
					if (actors[i].name == a.name){
						for (int j = 0; j < offLimits.Count; j++){
							if (offLimits[j].x == actors[i].position.x){
								if (offLimits[j].y == actors[i].position.y){
									offLimits.RemoveAt(j);
									break;
								}
							}
						}
						AddFloatingText(a.name + "\nDismiss!", a.position, Color.white, 2, 1.5f, 0, false);
						// The effect reads the mini's position before Destroy. Unity defers
						// Destroy to the end of the frame anyway.
						activeEffects.Add(effects.spawnEffect(33, a.mini.transform.position, false, true));
						gaudio.PlaySFX(36, 1f, 1f, 0f, 0f, 1);
						Destroy(actors[i].mini.gameObject);
						// The slot is replaced with a blank actor rather than removed, so the
						// indices of all later actors stay valid.
						actors[i] = new actor();
						Paging.page.alliesAbandoned ++;
						break;
					}
				}
				// The dismissed hero is also removed from the saved hero list, so they do not
				// carry over.
				for (int i = 0; i < Paging.page.heroes.Count; i ++){
					if (Paging.page.heroes[i].name == a.name){
						Paging.page.heroes.RemoveAt(i);
						break;
					}
				}
			} else {
				DoEventMessage(a.name, DialogueList[indexOfDialogue].civilNo);
				while (suspend){
					yield return new WaitForSeconds(0f);
				}
			}
		}
		}
	
	break;
		
		// Same flow as the civilian branch, but with the trust dialogue lines. There is no
		// conversationWith step and alliesAbandoned is not counted.
		case (4): 	// if trust
	
		DoEventChoice(a.name, DialogueList[indexOfDialogue].trustIntro, "Chat", "Leave");
		while (suspend){
			yield return new WaitForSeconds(0f);
		}
		if (priorityGuiSwitch == it){
		DoEventChoice(a.name, DialogueList[indexOfDialogue].trustChat, "Leave", "Dismiss");
		while (suspend){
			yield return new WaitForSeconds(0f);
		}
		if (priorityGuiSwitch == false){
			DoEventChoice(a.name, DialogueList[indexOfDialogue].trustDismiss, "Dismiss", "Reconsider");
			while (suspend){
				yield return new WaitForSeconds(0f);
			}
			if (priorityGuiSwitch == it){
				DoEventMessage(a.name, DialogueList[indexOfDialogue].trustYes);
				while (suspend){
					yield return new WaitForSeconds(0f);
				}
				for (int i = 0; i < actors.Count; i ++){
					if (actors[i].name == a.name){
						for (int j = 0; j < offLimits.Count; j++){
							if (offLimits[j].x == actors[i].position.x){
								if (offLimits[j].y == actors[i].position.y){
									offLimits.RemoveAt(j);
									break;
								}
							}
						}						
						AddFloatingText(a.name + "\nDismiss!", a.position, Color.white, 2, 1.5f, 0, false);
						activeEffects.Add(effects.spawnEffect(33, a.mini.transform.position, false, true));
						gaudio.PlaySFX(36, 1f, 1f, 0f, 0f, 1);
						Destroy(actors[i].mini.gameObject);
						actors[i] = new actor();
						break;
					}
				}
				for (int i = 0; i < Paging.page.heroes.Count; i ++){
					if (Paging.page.heroes[i].name == a.name){
						Paging.page.heroes.RemoveAt(i);
						break;
					}
				}
			} else {
				DoEventMessage(a.name, DialogueList[indexOfDialogue].trustNo);
				while (suspend){
					yield return new WaitForSeconds(0f);
				}
			}
		}
		}
		break;
	
		// Behaviors 22 to 28 never offer recruitment: the outcome is either the chat line or the
		// refusal line.
		case (22):
		case (23):
		case (24):
		case (25):
		case (26):
		case (27):
		case (28):
	
		DoEventChoice(a.name, DialogueList[indexOfDialogue].neutralIntro, "Chat", "Leave");
		while (suspend){
			yield return new WaitForSeconds(0f);
		}
		if (priorityGuiSwitch == it){
			DoEventMessage(a.name, DialogueList[indexOfDialogue].neutralChat);
			while (suspend){
				yield return new WaitForSeconds(0f);
			}
		} else {
			DoEventMessage(a.name, DialogueList[indexOfDialogue].neutralRefuse);
			while (suspend){
				yield return new WaitForSeconds(0f);
			}
		}
		break;
	
		default:
	
		DoEventChoice(a.name, DialogueList[indexOfDialogue].neutralIntro, "Chat", "Leave");
		while (suspend){
			yield return new WaitForSeconds(0f);
		}
		
		if (priorityGuiSwitch == it){
			// With no remaining capacity, choosing Chat only shows neutralChat.
			if (capacity > 0){
			DoEventChoice(a.name, DialogueList[indexOfDialogue].neutralChat, "Recruit", "Leave");
			while (suspend){
				yield return new WaitForSeconds(0f);
			}
			if (priorityGuiSwitch == it){
			DoEventChoice(a.name, DialogueList[indexOfDialogue].neutralRecruit, "Accept", "Refuse");
			while (suspend){
				yield return new WaitForSeconds(0f);
			}
			
			if (priorityGuiSwitch == it){
				DoEventMessage(a.name, DialogueList[indexOfDialogue].neutralAccept);
				while (suspend){
					yield return new WaitForSeconds(0f);
				}
				// Join Now is offered only when availableSlot is above zero. Otherwise
				// priorityGuiSwitch is forced to false, so the recruit takes the wait path.
				if (availableSlot > 0){
					DoEventChoice(string.Empty, "You can either have your new recruit wait at the entrance, or join your party immediately.", "Join Now", "Wait");
					while (suspend){
						yield return new WaitForSeconds(0f);
					}
				} else {
					DoEventMessage(string.Empty, "Your party is full, so your new recruit will wait at the entrance until you are ready to leave.");
					while (suspend){
						yield return new WaitForSeconds(0f);
					}
					priorityGuiSwitch = false;
				}
				// Wait path: the recruit leaves the map entirely and is stored through
				// AddHeroToPagingFile.
				if (priorityGuiSwitch == false){
					Destroy(a.mini.gameObject);
					if (offLimits.Contains(a.position)){
						offLimits.Remove(a.position);
					}
					AddFloatingText(a.name + "\nJoin Up!", a.position, Color.white, 2, 1.5f, 0, false);
					
					// Below 1 the bonus grows by 0.1, and from 1 upward by 0.02. For example, 0.95
					// becomes 1.05, then 1.07.
					if (XPBonus < 1f){
					XPBonus += 0.1f;
					} else {
					XPBonus += 0.02f;
					}
					
					// The effect still reads a.mini's transform after the Destroy call above,
					// because Unity destroys the object only at the end of the frame.
					activeEffects.Add(effects.spawnEffect(33, a.mini.transform.position, false, true));
					AddHeroToPagingFile(a);
					updateEquipment = true;
					gaudio.PlaySFX(36, 1f, 1f, 0f, 0f, 1);
					// The index is taken before Remove because every later actor shifts down by
					// one. Roster and queue indices above it are corrected only for non-party
					// slots. DetermineCombat then re-evaluates the fight.
					int indexOfDeath = actors.IndexOf(a);
					actors.Remove(a);
					if (indexOfDeath > 3){
						CorrectDeathIndeces(CombatRoster, indexOfDeath);
						CorrectDeathIndeces(ActiveRoster, indexOfDeath);
						CorrectDeathIndeces(FinishedRoster, indexOfDeath);
						for (int i = 0; i < CombatQueue.Count; i ++){
							if (CombatQueue[i].index > indexOfDeath){
								CombatQueue[i].index --;
							}
						}
						DetermineCombat();
					}
				} else {
					// Join Now: the actor moves into the empty party slot and its old slot is
					// blanked, so no indices shift. The HUD is rebuilt from scratch and movement
					// range is recalculated for the current turn holder.
					actors[availableSlot] = actors[actorIndex];
					actors[availableSlot].behavior = 0;
					actors[actorIndex] = new actor();			
					AddFloatingText(a.name + "\nJoin Up!", a.position, Color.white, 2, 1.5f, 0, false);
					
					if (XPBonus < 1f){
					XPBonus += 0.1f;
					} else {
					XPBonus += 0.02f;
					}

					AddHeroToPagingFile(a);
					updateEquipment = true;
					
					gaudio.PlaySFX(10, 1f, 1f, 0f, 0f, 1);
					
					Destroy(backPanel.gameObject);
					CreateHudSprites();
					DetermineRange(actors[whoseTurn].position, actors[whoseTurn].useMove);
				}
			} else {
				DoEventMessage(a.name, DialogueList[indexOfDialogue].neutralRefuse);
				while (suspend){
					yield return new WaitForSeconds(0f);
				}
			}
			}
			} else {
				DoEventMessage(a.name, DialogueList[indexOfDialogue].neutralChat);
				while (suspend){
					yield return new WaitForSeconds(0f);			
				}
			}
		} else if (priorityGuiSwitch == it){
				DoEventMessage(a.name, DialogueList[indexOfDialogue].neutralChat);
				while (suspend){
					yield return new WaitForSeconds(0f);
				}
		
		}

		break;
		}



	
		
		SwitchHudButtons(true);
	
	
	}
	
	/// <summary>
	/// Resolves a hero's parley with a hesitant enemy: ransom, recruit or release. Whenever the
	/// enemy leaves the field, it is removed from the rosters, queue and actors list. Input stays
	/// blocked (ready false) until the turn has been ended.
	/// </summary>
	private IEnumerator DoNegotiations(int hero, int enemy){
	
	bool z = true;
	
	ready = false;
	panelCursor.color = Color.clear;
	cursorFeedback.text = string.Empty;
		
		int indexOfDialogue = actors[enemy].dialogueIndex;
		
		int availableSlot = -1;
		for (int i = 0; i < 4; i ++){
			if (actors[i].name == string.Empty){
				availableSlot = i;
				break;
			}
		}
	
		
		int capacity = 0;
		foreach (LocationPagingData lpd in Paging.page.locationState){
			if (lpd.status == 3){
				foreach (DungeonDescription dd in codex){
					if (dd.name == lpd.name){
						capacity = dd.capacity;
						break;
					}
				}
			}
		}
		if (capacity < 4){
			capacity = 4;
		}
		capacity -= Paging.page.heroes.Count + Paging.page.selectedServices.Count;
		UnityEngine.Debug.Log("Current capacity is " + capacity);
		
		// Hesitant is cleared up front, whatever the outcome.
		ClearCondition(actors[enemy], condition.Hesitant);
	
		// Talking is possible when both have intelligence 0, when the hero has Mindspeak or
		// Command, or when the hero has BeastTongue and the enemy has intelligence 1.
		bool canCommunicate = false;
		if (actors[hero].intelligence == 0 && actors[enemy].intelligence == 0){
			canCommunicate = true;
		}
		if (canCommunicate == false && actors[hero].skills.Contains(skill.Mindspeak)){
			canCommunicate = true;
		}
		if (canCommunicate == false && actors[hero].skills.Contains(skill.BeastTongue) && actors[enemy].intelligence == 1){
			canCommunicate = true;
		}
		if (canCommunicate == false && actors[hero].skills.Contains(skill.Command)){
			canCommunicate = true;
		}
		// Forcing false sends the flow to the release branch, so a creature that cannot be talked
		// to is let go.
		if (canCommunicate == false){
			priorityGuiSwitch = false;
		}
	if (canCommunicate){
		DoEventChoice(actors[enemy].name, DialogueList[indexOfDialogue].hostileIntro, "Negotiate", "Release");
		while (suspend){
			yield return new WaitForSeconds(0f);
		}
	} else {
		DoEventMessage(string.Empty, "The creature is hesitating, but you cannot communicate with it.");
		while (suspend){
			yield return new WaitForSeconds(0f);
		}			
	}
		if (priorityGuiSwitch == z){
			string skill1 = "\n" + actors[hero].name + " is not a particularly skilled negotiator.";
			string skill2 = "\n";
			if (actors[hero].skills.Contains(skill.Shrewd)){
				skill1 = "\n " + actors[hero].name + " is a shrewd negotiator.";
			}
			if (actors[hero].skills.Contains(skill.DownToEarth)){
				skill2 = "\n " + actors[hero].name + " is charismatic and likeable.";
			}
			DoEventChoice("Negotiation", "Will " + actors[hero].name + " negotiate for ransom, or try to recruit the enemy?" + skill1 + skill2, "Ransom", "Recruit");
			while (suspend){
				yield return new WaitForSeconds(0f);
			}
			// Ransom succeeds when the roll is below 50, or below 80 with Shrewd. For example, a
			// roll of 63 fails normally but succeeds for a Shrewd hero.
			if (priorityGuiSwitch == z){
				bool ransomSucceeds = false;
				int ransomTarget = 50;
				int ransomRoll = RollDice(100);
				if (actors[hero].skills.Contains(skill.Shrewd)){
					ransomTarget = 80;
				}
				ransomSucceeds = (ransomRoll < ransomTarget);
				if (ransomSucceeds){
					DoEventMessage(actors[enemy].name, DialogueList[indexOfDialogue].hostileRansomSuccess);
					while (suspend){
						yield return new WaitForSeconds(0f);
					}
					
					// The position and the actor are captured first, because after RemoveAt the
					// index enemy refers to a different actor.
					Point position = actors[enemy].position;
					actor a = actors[enemy];
					item RansomItem = new item();
					foreach (item it in ItemCatalogue){
						// The ransom is the catalogue item named by boundItems[1], so the enemy
						// needs at least two bound item entries.
						if (it.name == a.boundItems[1]){
							RansomItem = it;
							break;
						}
					}
					// The enemy leaves every roster and the queue while its index is still valid,
					// before actors.RemoveAt.
					if (FinishedRoster.Contains(enemy)){
						FinishedRoster.Remove(enemy);
					}
					if (ActiveRoster.Contains(enemy)){
						ActiveRoster.Remove(enemy);
					}
					if (CombatRoster.Contains(enemy)){
						CombatRoster.Remove(enemy);
					}
					for (int i = 0; i < CombatQueue.Count; i ++){
						if (CombatQueue[i].index == enemy){
							Destroy(CombatQueue[i].panel.gameObject);
							CombatQueue.RemoveAt(i);
							break;
						}
					}
					Destroy(a.mini.gameObject);
					if (offLimits.Contains(a.position)){
						offLimits.Remove(a.position);
					}
					AddFloatingText(a.name + "\nEscape!", a.position, Color.white, 2, 1.5f, 0, false);
					if (XPBonus < 1f){
					XPBonus += 0.1f;
					} else {
					XPBonus += 0.02f;
					}	
					Paging.page.enemiesSpared ++;
					activeEffects.Add(effects.spawnEffect(33, a.mini.transform.position, false, true));
					gaudio.PlaySFX(36, 1f, 1f, 0f, 0f, 1);
					// After removal, stored indices above the enemy drop by one. For example, with
					// the enemy at 6, a queue entry at 8 becomes 7.
					int indexOfDeath = enemy;
					actors.RemoveAt(enemy);
					if (indexOfDeath > 3){
						CorrectDeathIndeces(CombatRoster, indexOfDeath);
						CorrectDeathIndeces(ActiveRoster, indexOfDeath);
						CorrectDeathIndeces(FinishedRoster, indexOfDeath);
						for (int i = 0; i < CombatQueue.Count; i ++){
							if (CombatQueue[i].index > indexOfDeath){
								CombatQueue[i].index --;
							}
						}
						DetermineCombat();
					}
					if (RansomItem != null){
						DropItem(RansomItem, position);
					}
				} else {
					DoEventMessage(actors[enemy].name, DialogueList[indexOfDialogue].hostileRansomFailure);
					while (suspend){
						yield return new WaitForSeconds(0f);
					}
					// A failed ransom leaves the enemy no longer hesitant and gives it Defense.
					ClearCondition(actors[enemy], condition.Hesitant);
					AddCondition(actors[enemy], condition.Defense);
				}
			} else {
				bool recruitSucceeds = false;
				int recruitTarget = 50;
				int recruitRoll = RollDice(100);
				if (actors[hero].skills.Contains(skill.DownToEarth)){
					recruitTarget = 80;
				}
				// The recruit target is 50, or 80 with DownToEarth. No remaining capacity
				// overrides a winning roll, and the failure line is then shown as well.
				recruitSucceeds = (recruitRoll < recruitTarget);
				if (capacity <= 0){
					recruitSucceeds = false;
					DoEventMessage("Failure", "You do not have space for more recruits.");
					while (suspend){
						yield return new WaitForSeconds(0f);
					}
				}
				if (recruitSucceeds){
					actor a = actors[enemy];
					DoEventMessage(a.name, DialogueList[indexOfDialogue].hostileRecruitSuccess);
					while (suspend){
						yield return new WaitForSeconds(0f);
					}
					if (availableSlot > 0){
						DoEventChoice(string.Empty, "You can either have your new recruit wait at the entrance, or join your party immediately.", "Join Now", "Wait");
						while (suspend){
							yield return new WaitForSeconds(0f);
						}
					} else {
						DoEventMessage(string.Empty, "Your party is full, so your new recruit will wait at the entrance until you are ready to leave.");
						while (suspend){
							yield return new WaitForSeconds(0f);
						}
						priorityGuiSwitch = false;
					}
					// Wait path: the same cleanup as a release, but the enemy is saved as a hero
					// and enemiesSpared is not counted.
					if (priorityGuiSwitch == false){
						if (FinishedRoster.Contains(enemy)){
							FinishedRoster.Remove(enemy);
						}
						if (ActiveRoster.Contains(enemy)){
							ActiveRoster.Remove(enemy);
						}
						if (CombatRoster.Contains(enemy)){
							CombatRoster.Remove(enemy);
						}
						for (int i = 0; i < CombatQueue.Count; i ++){
							if (CombatQueue[i].index == enemy){
								Destroy(CombatQueue[i].panel.gameObject);
								CombatQueue.RemoveAt(i);
								break;
							}
						}
						Destroy(a.mini.gameObject);
						if (offLimits.Contains(a.position)){
							offLimits.Remove(a.position);
						}
						AddFloatingText(a.name + "\nJoin Up!", a.position, Color.white, 2, 1.5f, 0, false);
						if (XPBonus < 1f){
						XPBonus += 0.1f;
						} else {
						XPBonus += 0.02f;
						}			
						AddHeroToPagingFile(a);
		
						activeEffects.Add(effects.spawnEffect(33, a.mini.transform.position, false, true));
						updateEquipment = true;
						gaudio.PlaySFX(36, 1f, 1f, 0f, 0f, 1);
						int indexOfDeath = enemy;
						actors.RemoveAt(enemy);
						if (indexOfDeath > 3){
							CorrectDeathIndeces(CombatRoster, indexOfDeath);
							CorrectDeathIndeces(ActiveRoster, indexOfDeath);
							CorrectDeathIndeces(FinishedRoster, indexOfDeath);
							for (int i = 0; i < CombatQueue.Count; i ++){
								if (CombatQueue[i].index > indexOfDeath){
									CombatQueue[i].index --;
								}
							}
							DetermineCombat();
						}
					} else {
						// Join Now: the enemy takes over the empty party slot and its old slot is
						// blanked, so no indices shift. Roster entries still use the old index,
						// which is why they are removed after the move.
						actors[availableSlot] = actors[enemy];
						actors[availableSlot].behavior = 0;
						actors[enemy] = new actor();
						Destroy(backPanel.gameObject);
						CreateHudSprites();
						
						if (FinishedRoster.Contains(enemy)){
							FinishedRoster.Remove(enemy);
						}
						if (ActiveRoster.Contains(enemy)){
							ActiveRoster.Remove(enemy);
						}
						if (CombatRoster.Contains(enemy)){
							CombatRoster.Remove(enemy);
						}
						for (int i = 0; i < CombatQueue.Count; i ++){
							if (CombatQueue[i].index == enemy){
								Destroy(CombatQueue[i].panel.gameObject);
								CombatQueue.RemoveAt(i);
								break;
							}
						}
						
						// The new member enters combat already marked as finished for this round:
						// TurnOver is set, it is added to FinishedRoster, its risk is reset and it
						// gets a fresh queue panel.
						CombatRoster.Add(availableSlot);
						AddCondition(actors[availableSlot], condition.TurnOver);
						FinishedRoster.Add(availableSlot);
						actors[availableSlot].risk = 0f;
						AddQueuePanel(availableSlot);
						
						DetermineRange(actors[whoseTurn].position, actors[whoseTurn].useMove);
						
						AddFloatingText(a.name + "\nJoin Up!", a.position, Color.white, 2, 1.5f, 0, false);
						if (XPBonus < 1f){
						XPBonus += 0.1f;
						} else {
						XPBonus += 0.02f;
						}			
						AddHeroToPagingFile(a);
						updateEquipment = true;
						gaudio.PlaySFX(10, 1f, 1f, 0f, 0f, 1);
						DetermineCombat();
					}
				} else {
					DoEventMessage(actors[enemy].name, DialogueList[indexOfDialogue].hostileRecruitFailure);
					while (suspend){
						yield return new WaitForSeconds(0f);
					}
					ClearCondition(actors[enemy], condition.Hesitant);
					AddCondition(actors[enemy], condition.Defense);
				}
			}
		} else {
			// Release: the same removal as a successful ransom, but no item is dropped.
			DoEventMessage(actors[enemy].name, DialogueList[indexOfDialogue].hostileRelease);
			while (suspend){
				yield return new WaitForSeconds(0f);
			}
			actor a = actors[enemy];
			if (FinishedRoster.Contains(enemy)){
				FinishedRoster.Remove(enemy);
			}
			if (ActiveRoster.Contains(enemy)){
				ActiveRoster.Remove(enemy);
			}
			if (CombatRoster.Contains(enemy)){
				CombatRoster.Remove(enemy);
			}
			for (int i = 0; i < CombatQueue.Count; i ++){
				if (CombatQueue[i].index == enemy){
					Destroy(CombatQueue[i].panel.gameObject);
					CombatQueue.RemoveAt(i);
					break;
				}
			}
			Destroy(a.mini.gameObject);
			if (offLimits.Contains(a.position)){
				offLimits.Remove(a.position);
			}
			AddFloatingText(a.name + "\nEscape!", a.position, Color.white, 2, 1.5f, 0, false);
					if (XPBonus < 1f){
					XPBonus += 0.1f;
					} else {
					XPBonus += 0.02f;
					}		
			Paging.page.enemiesSpared ++;
			activeEffects.Add(effects.spawnEffect(33, a.mini.transform.position, false, true));
			gaudio.PlaySFX(36, 1f, 1f, 0f, 0f, 1);
			int indexOfDeath = enemy;
			actors.RemoveAt(enemy);
			if (indexOfDeath > 3){
				CorrectDeathIndeces(CombatRoster, indexOfDeath);
				CorrectDeathIndeces(ActiveRoster, indexOfDeath);
				CorrectDeathIndeces(FinishedRoster, indexOfDeath);
				for (int i = 0; i < CombatQueue.Count; i ++){
					if (CombatQueue[i].index > indexOfDeath){
						CombatQueue[i].index --;
					}
				}
				DetermineCombat();
			}
		}

		// The turn of the first active combatant is ended. After one frame, input is re-enabled
		// and the turn passes to the new head of ActiveRoster, if there is one.
		ProcessSlip();
		if (ActiveRoster.Count > 0){
			EndCombatTurn(ActiveRoster[0]);
		}
		yield return new WaitForSeconds(oneFrame);
		ready = true;
		if (ActiveRoster.Count > 0){
			whoseTurn = ActiveRoster[0];
		}

	
	}
}
