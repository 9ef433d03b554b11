using UnityEngine;
using System.Collections.Generic;

public partial class MapExplore : MonoBehaviour
{
	bool CheckForDeath()
	{
		// Processes at most one dead actor per call: the loop runs from the end of the list and
		// breaks after the first named actor with HP at or below zero, so other corpses wait for a
		// later call. Slots 0-3 hold the party and anything above 3 is an enemy, which is why
		// enemies are removed from the list while fallen allies are only blanked in place.
		bool death = false;
		bool Leviathan = false;
		// Remains -1 when nobody died; after the loop it decides whether roster indexes need
		// shifting.
		int who = -1;
		for(int i = actors.Count - 1; i >= 0; i--){
			if(actors[i].HP <= 0 && actors[i].name != string.Empty){
				if(actors[i].name == "Leviathan"){
					Leviathan = true;
					Paging.page.playedHeroes.Add("KilledLeviathan");
				}
				who = i;
				if(rememberWho == i){
					rememberWho = 0;
				}
				// Cleared before the cannibal check further down, so an actor who dies during its
				// own turn never triggers the food drop.
				if(whoseTurn == i){
					DeathIsAHunt = false;
				}
				Vector3 temp = actors[i].mini.transform.position;
				activeEffects.Add(effects.spawnEffect(14, new Vector3(temp.x, temp.y - 52, 10), false, true));
				// The turn is handed on before this index is removed from the rosters below: to
				// the second active entry if there is one, otherwise to the first finished entry
				// in turn-based mode, otherwise to slot 0.
				if(whoseTurn == i){
					if(ActiveRoster.Count > 1){
						whoseTurn = ActiveRoster[1];
					}else if(turnBase){
						whoseTurn = FinishedRoster[0];
					}else{
						whoseTurn = 0;
					}
				}
				if(FinishedRoster.Contains(i)){
					FinishedRoster.Remove(i);
				}
				if(ActiveRoster.Contains(i)){
					ActiveRoster.Remove(i);
				}
				if(CombatRoster.Contains(i)){
					CombatRoster.Remove(i);
				}
				// Removes only the first queue entry for this index and destroys its panel along
				// with it.
				for(int j = 0; j < CombatQueue.Count; j ++){
					if(CombatQueue[j].index == i){
						UnityEngine.Object.Destroy(CombatQueue[j].panel.gameObject);
						CombatQueue.RemoveAt(j);
						break;
					}
				}
				// Position and sapience are captured now because the enemy branch removes
				// actors[i] and the ally branch replaces it, and the cannibal drop below still
				// needs both.
				Point corpsePoint = actors[i].position;
				bool sapient = actors[i].intelligence >= 1;
				// Picks the death sound by race. Humans use the Amazon sound for gender 1 and the
				// Stud sound otherwise, and a race missing from this list plays nothing.
				switch(actors[i].race){
				case "Amazon":
					gaudio.PlaySFX(242, 0.6f, 1f, 0.2f, 0, 1);
					break;
				case "Amorph":
					gaudio.PlaySFX(243, 0.6f, 1f, 0.2f, 0, 1);
					break;
				case "Beast":
					gaudio.PlaySFX(244, 0.6f, 1f, 0.2f, 0, 1);
					break;
				case "Beastman":
				case "Orc":
					gaudio.PlaySFX(245, 0.6f, 1f, 0.2f, 0, 1);
					break;
				case "Construct":
					gaudio.PlaySFX(246, 0.6f, 1f, 0.2f, 0, 1);
					break;
				case "Giant":
					gaudio.PlaySFX(247, 0.6f, 1f, 0.2f, 0, 1);
					break;
				case "Human":
					switch(actors[i].gender){
					case 1:
						gaudio.PlaySFX(242, 0.6f, 1f, 0.2f, 0, 1);
						break;
					default:
						gaudio.PlaySFX(251, 0.6f, 1f, 0.2f, 0, 1);
						break;
					}
					break;
				case "Kami":
					gaudio.PlaySFX(248, 0.6f, 1f, 0.2f, 0, 1);
					break;
				case "Machine":
					gaudio.PlaySFX(249, 0.6f, 1f, 0.2f, 0, 1);
					break;
				case "Spirit":
					gaudio.PlaySFX(250, 0.6f, 1f, 0.2f, 0, 1);
					break;
				case "Stud":
					gaudio.PlaySFX(251, 0.6f, 1f, 0.2f, 0, 1);
					break;
				case "Temptress":
					gaudio.PlaySFX(252, 0.6f, 1f, 0.2f, 0, 1);
					break;
				case "Twerp":
					gaudio.PlaySFX(253, 0.6f, 1f, 0.2f, 0, 1);
					break;
				case "Undead":
					gaudio.PlaySFX(254, 0.6f, 1f, 0.2f, 0, 1);
					break;
				case "Widow":
					gaudio.PlaySFX(255, 0.6f, 1f, 0.2f, 0, 1);
					break;
				}
				#region dealing with who dies
				if(i > 3){//an enemy has been killed; delete from the mapexplorer
					UnityEngine.Object.Destroy(actors[i].mini.gameObject);
					// Frees the tile this enemy occupied so it can be entered again.
					if(offLimits.Contains(actors[i].position)){
						offLimits.Remove(actors[i].position);
					}
					// The bonus grows by 0.1 per kill while below 1 and by 0.02 afterwards; for
					// example, 0.9 reaches about 1.0 after one kill, and each later kill adds only
					// 0.02.
					if(XPBonus < 1){
						XPBonus += 0.1f;
					}else{
						XPBonus += 0.02f;
					}
					// Only the first bound-item slot is examined, and only the first catalogue
					// entry with a matching name is dropped.
					if(actors[i].boundItems[0] != string.Empty){
						foreach(item itm in ItemCatalogue){
							if(itm.name == actors[i].boundItems[0]){
								DropItem(itm, actors[i].position);//drop any bound items--chests, implements (like the shovel in Exodus 2)
								break;
							}
						}
					}
					Paging.page.enemiesKilled ++;
					// Removing the enemy shifts every later actor down one index; the roster and
					// queue corrections after the loop depend on that shift.
					actors.RemoveAt(i);
				}else{//an ally or rescuee has been killed; loop through the party in Paging.page and mark off a member
					Paging.page.alliesInjured ++;
					// Slot 0 dying ends the game. The screenshot is taken with the cursor hidden
					// and then the game-over coroutine starts, but the rest of this branch still
					// runs in the same call.
					if(who == 0){
						mouseCursor.renderer.enabled = false;
						CaptureScreenshot();
						mouseCursor.renderer.enabled = true;
						StartCoroutine(GameOver());
					}
					UnityEngine.Object.Destroy(actors[i].mini.gameObject);
					// Everything the ally carried is dropped on its tile; the matching hero
					// records are cleared further down so the persistent party does not also keep
					// these items.
					if(actors[i].weapon.name != string.Empty){
						DropItem(actors[i].weapon, actors[i].position);
					}
					if(actors[i].armour.name != string.Empty){
						DropItem(actors[i].armour, actors[i].position);
					}
					if(actors[i].accessory.name != string.Empty){
						DropItem(actors[i].accessory, actors[i].position);
					}
					foreach(item itm in actors[i].pack){
						if(itm.name != string.Empty){
							DropItem(itm, actors[i].position);
						}
					}
					if(offLimits.Contains(actors[i].position)){
						offLimits.Remove(actors[i].position);
					}
					// Matching is by name, so every hero record sharing this actor's name is
					// marked incapacitated.
					for(int j = 0; j < Paging.page.heroes.Count; j ++){
						if(Paging.page.heroes[j].name == actors[i].name){
							Paging.page.heroes[j].incapacitated = true;
						}
					}
					// Slot 0 is excluded because its death is already handled as game over.
					if(Paging.cfg.textStatusUpdate && i > 0){
						AddFloatingText("Injury", actors[i].position, Color.white, 1, 1.5f, 0, false);	
					}
					// The alignment is read before the slot is replaced with a fresh actor,
					// because it is needed afterwards for deathBanter.
					int align = actors[i].alignment;
					for(int j = 0; j < Paging.page.heroes.Count; j ++){
						if(Paging.page.heroes[j].name == actors[i].name){
							Paging.page.heroes[j].weapon = string.Empty;
							Paging.page.heroes[j].armour = string.Empty;
							Paging.page.heroes[j].accessory = string.Empty;
							for(int k = 0; k < Paging.page.heroes[j].inventory.Count; k ++){
								Paging.page.heroes[j].inventory[k] = string.Empty;
							}
						}
					}
					// The party slot is overwritten rather than removed, so indexes 0-3 stay fixed
					// for the rest of the class. The HUD is then destroyed and rebuilt to match.
					actors[i] = new actor();
					UnityEngine.Object.Destroy(backPanel.gameObject);
					CreateHudSprites();
					deathBanter = align;
				}
				#endregion
				if(DeathIsAHunt && sapient){//cannibal!!!
					item randomFood = new item();
					List<item> foodstuffs = new List<item>();
					foreach(item itm in ItemCatalogue){
						if(itm.slot == itemSlot.Food){
							foodstuffs.Add(itm);
						}
					}
					// Chooses uniformly among every catalogue item in the Food slot and drops it
					// where the victim fell.
					randomFood = foodstuffs[Random.Range(0, foodstuffs.Count)];//pick a random food and drop it
					DropItem(randomFood, corpsePoint);
					DeathIsAHunt = false;
				}
				death = true;
				break;
			}
		}
		// Only an enemy removal shifts indexes, so only then are entries above the dead index
		// pulled down by one in the three rosters and the combat queue. Combat is then
		// re-evaluated.
		if(who > 3){
			//reset the integer values in lists to avoid errors later
			CorrectDeathIndeces(CombatRoster, who);
			CorrectDeathIndeces(ActiveRoster, who);
			CorrectDeathIndeces(FinishedRoster, who);
			for(int i = 0; i < CombatQueue.Count; i ++){
				if(CombatQueue[i].index > who){
					CombatQueue[i].index --;
				}
			}
			DetermineCombat();
		}
		// On this level, actors with the crime "Divine Anchor" are counted after each death. The
		// fight ends through PacifyInstantly once none remain or once Leviathan has been killed.
		if(LevelToLoad == "Bath Polyandrium"){
			int antigens = 0;
			for(int i = 0; i < actors.Count; i ++){
				if(actors[i].crime == "Divine Anchor") antigens ++;
			}
			Debug.Log("There are now " + antigens + " remaining.");
			if(Leviathan){
				Debug.Log("Lord Leviathan was killed.");
			}
			if(antigens == 0 || Leviathan){//kill all non-spiritual enemies to prevent cheesing
				// If the last anchor fell while Leviathan still lives, its temporary combat
				// conditions are cleared first.
				if(!Leviathan){//in other words, we got the antigen from a subordinate
					for(int i = 0; i < actors.Count; i ++){
						if(actors[i].name == "Leviathan"){
							ClearTemporaryCombatConditions(i);
						}
					}
				}
				PacifyInstantly();
			}
		}
		// Flags a death for the cannibal logic elsewhere in the class; nothing here resets it.
		if(death){
			cannibalTrigger = true;
		}
		return death;
	}
	
	/// <summary>
	/// Enables or disables the equipment slots of the four party members. In turn-based mode only
	/// the member whose turn it is can use them; otherwise all can. Empty party slots are left
	/// untouched.
	/// </summary>
	void CheckInventoryAccess()
	{
		for(int i = 0; i < 4; i ++){
			if(actors[i].name != string.Empty){
				if(turnBase && i != whoseTurn){
					sb[i].weapon.GetComponent<ItemSlotScript>().accessible = false;
					sb[i].armour.GetComponent<ItemSlotScript>().accessible = false;
					sb[i].accessory.GetComponent<ItemSlotScript>().accessible = false;
				}else{
					sb[i].weapon.GetComponent<ItemSlotScript>().accessible = true;
					sb[i].armour.GetComponent<ItemSlotScript>().accessible = true;
					sb[i].accessory.GetComponent<ItemSlotScript>().accessible = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Returns false when a random roll in [0,1] falls below a.risk; a risk of 0.3 fails about 30%
	/// of single rolls.
	/// </summary>
	bool CheckRisk(actor a)
	{
		float risk = Random.Range(0f, 1f);
		bool success = true;
		if(risk < a.risk){
			success = false;
		}
		if(!success){
			// Looks the actor up by name among the four party slots. who stays -1 if it is not
			// found there.
			int who = -1;
			for(int i = 0; i < 4; i ++){
				if(actors[i].name == a.name){
					who = i;
					break;
				}
			}
			// Scans all four party slots, the actor's own slot included, for a non-empty member
			// with the same alignment.
			bool comrade = false;
			if(Gmath.CheckRange(who, 0, 3)){
				for(int i = 0; i < 4; i ++){
					if(actors[i].name != string.Empty){
						if(actors[i].alignment == a.alignment){
							comrade = true;
							break;
						}
					}
				}
			}
			// A comrade grants a second independent roll, so both must fail; at risk 0.3 the
			// overall failure chance drops to 0.09.
			if(comrade){
				risk = Random.Range(0f, 1f);
				success = true;
				if(risk < a.risk){
					success = false;
				}
			}
		}
		return success;
	}
	
	/// <summary>
	/// Builds the skills panel once, parented to the camera. On later calls it refreshes the
	/// panel's contents only when visibility or the current turn has changed, and it reloads the
	/// skill description only when the selection changes.
	/// </summary>
	void CheckSkillsPanel()
	{
		bool go = true;
		if(skillsPanel == null){//first time creation
			skillsPanel = sprite.MakeSprite("SkillsPanel", cam.transform.position + new Vector3(0, -360, -10), 7, 271, Color.white, 1);
			skillsPanel.transform.parent = cam.transform;
			
			spAlignment = sprite.MakeSprite("SPAlignment", skillsPanel.transform.position + new Vector3(-464, 16, -1), 7, 120 + actors[whoseTurn].alignment,
																															  Color.white, 1);
			spAlignment.transform.parent = skillsPanel.transform;
			// y advances one row per stat line (yi = 20) and by 36 per equipment line after the
			// stats.
			int y = 16;
			int yi = 20;
			int x = -470;
			spName = PGUI.MakeLabel("spName", skillsPanel.transform.position + new Vector3(-380, y, -1), actors[whoseTurn].name, 1, 100, false, TextAnchor.UpperCenter);
			spName.transform.parent = skillsPanel.transform;
			y += yi;
			spPortrait = sprite.MakeSprite("spPortrait", skillsPanel.transform.position + new Vector3(-380, y + 100, -1), actors[whoseTurn].portraitCollection,
																											actors[whoseTurn].portraitIndex, Color.white, 1);
			spPortrait.transform.parent = skillsPanel.transform;
			y += 128;
			string cri = actors[whoseTurn].crime;
			if(!actors[whoseTurn].guilt && whoseTurn == 0){
				cri = "Alleged " + cri;
			}
			spConviction = PGUI.MakeLabel("SPConviction", skillsPanel.transform.position + new Vector3(-380, y, -1), cri, 1, 100, false, TextAnchor.UpperCenter);
			spConviction.transform.parent = skillsPanel.transform;
			y += yi;
			spLevel = PGUI.MakeLabel("SPLevel", skillsPanel.transform.position + new Vector3(x, y, -1), "Level " + (int)actors[whoseTurn].level, 1, 100, false);
			spLevel.transform.parent = skillsPanel.transform;
			tk2dSprite gaugeGroove = sprite.MakeSprite("XPGaugeGroove", skillsPanel.transform.position + new Vector3(x + 60, y, -1), 7, 273, Color.white);
			gaugeGroove.transform.parent = skillsPanel.transform;
			tk2dSprite gauge = sprite.MakeAnimatedSprite("XPGauge", gaugeGroove.transform.position + new Vector3(68, 7, -1), "Gauge_Experience");
			gauge.transform.parent = skillsPanel.transform;
			spXPGauge = sprite.MakeSprite("XPBlackout", gauge.transform.position + new Vector3(66, -5, -1), 7, 274, Color.black);
			spXPGauge.color = Color.black;
			// The black overlay covers the unearned part of the current level: a level of 3.25
			// leaves 0.75 covered.
			spXPGauge.scale = new Vector3(1 - (actors[whoseTurn].level % 1), 2.5f, 1);
			spXPGauge.transform.parent = skillsPanel.transform;
			y += yi;
			spHP = PGUI.MakeLabel("SPHP", skillsPanel.transform.position + new Vector3(x, y, -1), "HP " + actors[whoseTurn].HP, 1, 100, false, TextAnchor.UpperLeft);
			spHP.transform.parent = skillsPanel.transform;
			gaugeGroove = sprite.MakeSprite("HPGaugeGroove", skillsPanel.transform.position + new Vector3(x + 60, y, -1), 7, 273, Color.white);
			gaugeGroove.transform.parent = skillsPanel.transform;
			gauge = sprite.MakeAnimatedSprite("HPGauge", gaugeGroove.transform.position + new Vector3(68, 7, -1), "Gauge_Health");
			gauge.transform.parent = skillsPanel.transform;
			spHPGauge = sprite.MakeSprite("HPBlackout", gauge.transform.position + new Vector3(66, -5, -1), 7, 274, Color.black);
			spHPGauge.scale = new Vector3(1, 2.5f, 1);
			spHPGauge.color = Color.black;
			spHPGauge.transform.parent = skillsPanel.transform;
			y += yi;
			spMovement = PGUI.MakeLabel("SPMovement", skillsPanel.transform.position + new Vector3(x, y, -1), "Movement " + actors[whoseTurn].useMove,
																									   1, 100, false, TextAnchor.UpperLeft);
			spMovement.transform.parent = skillsPanel.transform;
			y += yi + 6;
			yi = 36;
			spWeaponIcon = sprite.MakeSprite("SPWeaponIcon", skillsPanel.transform.position + new Vector3(x + 24, y + 20, -1), 7, 0, Color.white);
			spWeaponIcon.transform.parent = skillsPanel.transform;
			spWeapon = PGUI.MakeLabel("SPWeapon", spWeaponIcon.transform.position + new Vector3(20, -16, 0), "A weapon", 1, 100, false);
			spWeapon.transform.parent = skillsPanel.transform;
			y += yi;
			spArmourIcon = sprite.MakeSprite("SPArmourIcon", skillsPanel.transform.position + new Vector3(x + 24, y + 20, -1), 7, 0, Color.white);
			spArmourIcon.transform.parent = skillsPanel.transform;
			spArmour = PGUI.MakeLabel("SPArmour", spArmourIcon.transform.position + new Vector3(20, -16, 0), "Armour", 1, 100, false);
			spArmour.transform.parent = skillsPanel.transform;
			y += yi;
			spAccessoryIcon = sprite.MakeSprite("SPAccessoryIcon", skillsPanel.transform.position + new Vector3(x + 24, y + 20, -1), 7, 0, Color.white);
			spAccessoryIcon.transform.parent = skillsPanel.transform;
			spAccessory = PGUI.MakeLabel("SPAccessory", spAccessoryIcon.transform.position + new Vector3(20, -16, 0), "An accessory", 1, 100, false);
			spAccessory.transform.parent = skillsPanel.transform;
			y += yi;
			spSkillPlate = new tk2dSprite[50];
			spSkillIcon = new tk2dSprite[50];
			spSkillName = new TextMesh[50];
			// Fifty skill plates in a grid five wide and ten tall, each cell 146 by 42 units;
			// plate 12 sits in column 2, row 2, at offset (292, 84). The collider and the
			// mouseover script let hovering a plate report its skill.
			for(int i = 0; i < 50; i ++){
				Vector3 basis = skillsPanel.transform.position + new Vector3(-182, 32, -1);
				Vector3 offset = new Vector3(((i % 5) * 146), ((i/5) * 42) , 0);
				spSkillPlate[i] = sprite.MakeSprite("spPlate" + i, basis + offset, 7, 272, Color.white);
				spSkillPlate[i].gameObject.AddComponent<BoxCollider>();
				spSkillPlate[i].gameObject.AddComponent<SkillMouseoverScript>();
				spSkillPlate[i].transform.parent = skillsPanel.transform;
				spSkillIcon[i] = sprite.MakeSprite("spIcon" + i, basis + offset + new Vector3(-68, 0, -1), 7, 171, Color.white);
				spSkillIcon[i].transform.parent = spSkillPlate[i].transform;
				spSkillName[i] = PGUI.MakeLabel("spName" + i, spSkillIcon[i].transform.position + new Vector3(20, -16, 0), "Skill Name\nGain Condition", 1, 182,
																															false);
				spSkillName[i].transform.parent = spSkillPlate[i].transform;
			}
			spSkillDetail = PGUI.MakeLabel("spDetail", skillsPanel.transform.position + new Vector3(0, 458, -1),
																				   "Skill description\nA lot of skill information goes here.", 1, 600, false, TextAnchor.UpperCenter);
			spSkillDetail.alignment = TextAlignment.Center;
			spSkillDetail.transform.parent = skillsPanel.transform;
		}
		// Runs only when showSkills differs from its value on the previous call, or when whoseTurn
		// differs from previousTurn, so the heavy refresh is not repeated every frame.
		if(showSkills != oldShowSkills || whoseTurn != previousTurn){
			// While the panel is shown, the follow, call, search and exit buttons are hidden and
			// made unclickable; they return when it closes.
			if(followIcon != null){
				followIcon.GetComponent<tk2dSprite>().renderer.enabled = !showSkills;
				followIcon.GetComponent<tk2dUIItem>().enabled = !showSkills;
				followIcon.GetComponent<tk2dButton>().enabled = !showSkills;
			}
			if(callIcon != null){
				callIcon.GetComponent<tk2dSprite>().renderer.enabled = !showSkills;
				callIcon.GetComponent<tk2dUIItem>().enabled = !showSkills;
				callIcon.GetComponent<tk2dButton>().enabled = !showSkills;
			}
			if(searchIcon != null){
				searchIcon.GetComponent<tk2dSprite>().renderer.enabled = !showSkills;
				searchIcon.GetComponent<tk2dUIItem>().enabled = !showSkills;
				searchIcon.GetComponent<tk2dButton>().enabled = !showSkills;
			}
			if(exitIcon != null){
				exitIcon.GetComponent<tk2dSprite>().renderer.enabled = !showSkills;
				exitIcon.GetComponent<tk2dUIItem>().enabled = !showSkills;
				exitIcon.GetComponent<tk2dButton>().enabled = !showSkills;
			}
			switch(showSkills){
			case false:
				// The panel is never destroyed. It is shown and hidden by moving it along z
				// between -10 and 30.
				skillsPanel.transform.position = new Vector3(skillsPanel.transform.position.x, skillsPanel.transform.position.y, -10);
				// Clearing the selection makes the detail text refresh at the end of this method.
				selectedSkill = skill.None;
				// Any exception from the help object, for example when it is absent, is swallowed
				// so the toggle still completes.
				try{
					firstLevelHelp.renderer.enabled = true;
				}catch{
					
				}
				break;
			case true:
				if(go == true){
					skillsPanel.transform.position = new Vector3(skillsPanel.transform.position.x, skillsPanel.transform.position.y, 30);
					spName.text = actors[whoseTurn].name;
					spPortrait.SetSprite(sprite.spriteCollections[actors[whoseTurn].portraitCollection], actors[whoseTurn].portraitIndex);
					// If the actor's name is in the mod list, the mod sprite at that list index
					// replaces the standard portrait; when several entries match, the last one
					// wins.
					for(int i = 0; i < Paging.modlist.Count; i ++){
						if(Paging.modlist[i] == actors[whoseTurn].name){
							spPortrait.SetSprite(Paging.modsprites, i);
						}
					}
					spAlignment.SetSprite(120 + actors[whoseTurn].alignment);
					spConviction.text = actors[whoseTurn].crime;
					spLevel.text = "Level " + (int)actors[whoseTurn].level;
					spHP.text = "HP " + actors[whoseTurn].HP;
					spMovement.text = "Reach " + actors[whoseTurn].useReach;
					// Both gauges are scaled to 33 times the missing fraction. At 30 of 40 HP,
					// temp is 0.25 and the overlay width is 8.25; at level 3.25 the XP overlay is
					// 24.75.
					float temp = 1f - (actors[whoseTurn].HP * 1f / (actors[whoseTurn].HPMax * 1f));
					spHPGauge.scale = new Vector3(33 * temp, spHPGauge.scale.y, 1);
					temp = 1 - (actors[whoseTurn].level % 1);
					spXPGauge.scale = new Vector3(33 * temp, spXPGauge.scale.y, 1);
					spWeapon.text = actors[whoseTurn].weapon.name;
					spWeaponIcon.SetSprite(actors[whoseTurn].weapon.index);
					spArmour.text = actors[whoseTurn].armour.name;
					spArmourIcon.SetSprite(actors[whoseTurn].armour.index);
					spAccessory.text = actors[whoseTurn].accessory.name;
					spAccessoryIcon.SetSprite(actors[whoseTurn].accessory.index);
					// Plates up to the skill count are filled in and any beyond it are hidden with
					// their colliders off, so hidden plates cannot be hovered. Skills past the
					// fiftieth have no plate.
					for(int i = 0; i < 50; i ++){
						if(actors[whoseTurn].skills.Count > i){
							spSkillPlate[i].renderer.enabled = true;
							spSkillPlate[i].GetComponent<BoxCollider>().enabled = true;
							spSkillPlate[i].GetComponent<SkillMouseoverScript>().thisSkill = actors[whoseTurn].skills[i];
							spSkillIcon[i].renderer.enabled = true;
							spSkillIcon[i].SetSprite(SelectSkillIcon(actors[whoseTurn].skills[i]));
							spSkillName[i].renderer.enabled = true;
							spSkillName[i].text = actors[whoseTurn].skills[i].ToString();
						}else{
							spSkillPlate[i].renderer.enabled = false;
							spSkillPlate[i].GetComponent<BoxCollider>().enabled = false;
							spSkillIcon[i].renderer.enabled = false;
							spSkillName[i].renderer.enabled = false;
						}
					}
					try{
						firstLevelHelp.renderer.enabled = false;
					}catch{
						
					}
				}
				break;
			}
		}
		if(selectedSkill != oldSelectedSkill){
			spSkillDetail.text = LookupSkillDescription(selectedSkill);
		}
		// Both old values are stored on every call, so the change checks above compare against the
		// previous call.
		oldSelectedSkill = selectedSkill;
		oldShowSkills = showSkills;
	}
}
