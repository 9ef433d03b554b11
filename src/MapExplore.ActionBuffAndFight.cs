/*
 * Two Unity coroutines that each resolve one combat action for the actor at index perp against the
 * actor at index def. ActionBuff heals the target and grants a condition chosen by the performer's
 * magic element. ActionFight works out the damage, the dodge, on-hit statuses and splash or repeat
 * hits. Both follow the same pattern. They clear the cursor feedback and hold ready at false. A
 * reckless action must first pass CheckRisk. After the effects, both pass the turn through
 * ActiveRoster, the actors' risk values, ProcessSlip and EndCombatTurn. Finally they set ready
 * back to true, point whoseTurn at the roster head and call ProcessCannibalism.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class MapExplore : MonoBehaviour {
	
	/// <summary>
	/// Heals def and, unless the element stays Arcus, adds one condition. A reckless call raises
	/// the performer's risk. While that risk stays below 1, the roster head just rotates to the
	/// back. When it reaches 1, the actor at whoseTurn gains Defense, team skills fire and the turn
	/// ends. A non-reckless call ends the turn at once.
	/// </summary>
	IEnumerator ActionBuff (int perp, int def, bool reckless) { //reckless indicates 'go' vs 'wait', and depends on if you're done healing this actor
		RefreshRangeIndicator ();
		// turnBase is read once here, so every later branch uses the mode that held when the
		// action began, even across the yields below.
		bool inCombat = turnBase;
		ready = false;
		panelCursor.color = Color.clear;
		cursorFeedback.text = string.Empty; //no range indicator if we're healing
		actor a = actors [perp];
		// Base risk cost of a reckless buff. Each Risk item effect adds magnitude/100, so a Risk
		// effect of 20 makes it 0.5.
		float riskIncrease = 0.3f;
		
		//figure cost of action
		bool turnOkay = true;//check to see if we have established risk already, so we can't make recklessness useless, and penalize the AI by making them spend uselessly.
		// Only reckless actions consult CheckRisk. Non-reckless actions always land.
		if (reckless) {
			turnOkay = CheckRisk (a);
		}
		
		if (turnOkay == true) {
			if (turnBase && reckless) {
				TriggerSubHalo ();
			}
			
			// Arcus is the neutral element, kept when no single mana source is found.
			magicType element = magicType.Arcus;
			int magicCount = 0;
			
			//get item effect mods
			foreach (itemEffect i in actors[perp].weapon.effects) {//determine the element
				if (i.Power == ItPow.Risk){//high risk but gain power
					riskIncrease += (i.magnitude / 100.0f);
				}
				
				if (i.Power == ItPow.Luxmana) {
					element = magicType.Lux; //player is whitemage
					magicCount++;
				}
				if (i.Power == ItPow.Maxmana) {
					element = magicType.Max; //player is redmage
					magicCount++;
				}
				if (i.Power == ItPow.Nixmana) {
					element = magicType.Nix; //player is bluemage
					magicCount++;
				}
				if (i.Power == ItPow.Poxmana) {
					element = magicType.Pox; //player is blackmage
					magicCount++;
				}
				if (i.Power == ItPow.Rexmana) {
					element = magicType.Rex; //player is greenmage
					magicCount++;
				}
			}
			foreach (itemEffect i in actors[perp].armour.effects) {//determine the element
				if (i.Power == ItPow.Risk){//high risk but gain power
					riskIncrease += (i.magnitude / 100.0f);
				}
				
				if (i.Power == ItPow.Luxmana) {
					element = magicType.Lux; //player is whitemage
					magicCount++;
				}
				if (i.Power == ItPow.Maxmana) {
					element = magicType.Max; //player is redmage
					magicCount++;
				}
				if (i.Power == ItPow.Nixmana) {
					element = magicType.Nix; //player is bluemage
					magicCount++;
				}
				if (i.Power == ItPow.Poxmana) {
					element = magicType.Pox; //player is blackmage
					magicCount++;
				}
				if (i.Power == ItPow.Rexmana) {
					element = magicType.Rex; //player is greenmage
					magicCount++;
				}
			}
			foreach (itemEffect i in actors[perp].accessory.effects) {//determine the element
				if (i.Power == ItPow.Risk){//high risk but gain power
					riskIncrease += (i.magnitude / 100.0f);
				}
				
				if (i.Power == ItPow.Luxmana) {
					element = magicType.Lux; //player is whitemage
					magicCount++;
				}
				if (i.Power == ItPow.Maxmana) {
					element = magicType.Max; //player is redmage
					magicCount++;
				}
				if (i.Power == ItPow.Nixmana) {
					element = magicType.Nix; //player is bluemage
					magicCount++;
				}
				if (i.Power == ItPow.Poxmana) {
					element = magicType.Pox; //player is blackmage
					magicCount++;
				}
				if (i.Power == ItPow.Rexmana) {
					element = magicType.Rex; //player is greenmage
					magicCount++;
				}
			}
			
			// Two or more mana effects, even two of the same kind (say Luxmana on both weapon and
			// accessory, count 2), fall back to Arcus.
			if (magicCount > 1){
				element = magicType.Arcus;
			}
			
			// Soul skills only matter when the items gave no single element. They are checked in
			// order, so with several soul skills the last match (Rexsoul) wins.
			if (element == magicType.Arcus) {
				if (actors[perp].skills.Contains(skill.Luxsoul)) {
					element = magicType.Lux; //player is whitemage
				}
				if (actors[perp].skills.Contains(skill.Maxsoul)) {
					element = magicType.Max; //player is redmage
				}
				if (actors[perp].skills.Contains(skill.Nixsoul)) {
					element = magicType.Nix; //player is bluemage
				}
				if (actors[perp].skills.Contains(skill.Poxsoul)) {
					element = magicType.Pox; //player is blackmage
				}
				if (actors[perp].skills.Contains(skill.Rexsoul)) {
					element = magicType.Rex; //player is greenmage
				}
			}
			
			// Every switch branch, default included, assigns lightCol, so it is always set before
			// the light burst uses it.
			Color32 lightCol;//prepopulate
			switch (element) {
			// default covers Arcus and plays the grey effect 15. The other cases each pick their
			// own effect, sound and tint.
			default:
				activeEffects.Add (effects.spawnEffect (15, actors[perp].mini.transform.position - new Vector3 (0.0f, 32.0f, 10.0f), new Color (0.4f, 0.4f, 0.4f), false, true));
				gaudio.PlaySFX (14, 0.6f, 1.0f);
				lightCol = new Color32 (200, 200, 200, 255);//weakly lit
				break;
			case magicType.Lux:
				activeEffects.Add (effects.spawnEffect (22, actors[perp].mini.transform.position - new Vector3 (0.0f, 32.0f, 10.0f), Color.white, false, true));
				gaudio.PlaySFX (33, 0.6f, 1.0f);
				lightCol = new Color32 (255, 200, 255, 255);//white tinted
				break;
			case magicType.Max:
				activeEffects.Add (effects.spawnEffect (23, actors[perp].mini.transform.position - new Vector3 (0.0f, 32.0f, 10.0f), Color.white, false, true));
				gaudio.PlaySFX (31, 0.6f, 1.0f);
				lightCol = new Color32 (255, 200, 200, 255);//red tinted
				break;
			case magicType.Nix:
				activeEffects.Add (effects.spawnEffect (24, actors[perp].mini.transform.position - new Vector3 (0.0f, 32.0f, 10.0f), Color.white, false, true));
				gaudio.PlaySFX (29, 0.6f, 1.0f);
				lightCol = new Color32 (200, 200, 255, 255);//blue tinted
				break;
			case magicType.Pox:
				activeEffects.Add (effects.spawnEffect (25, actors[perp].mini.transform.position - new Vector3 (0.0f, 32.0f, 10.0f), Color.white, false, true));
				gaudio.PlaySFX (28, 0.6f, 1.0f);
				lightCol = new Color32 (128, 128, 0, 255);//brown tinted
				break;
			case magicType.Rex:
				activeEffects.Add (effects.spawnEffect (26, actors[perp].mini.transform.position - new Vector3 (0.0f, 32.0f, 10.0f), Color.white, false, true));
				gaudio.PlaySFX (25, 0.6f, 1.0f);
				lightCol = new Color32 (200, 255, 200, 255);//green tinted
				break;
			}
			
			// The light is placed on the performer's grid cell with range 6 and joins lightList
			// alongside the other active lights.
			light burst = new light ();
			burst.life = 2.0f;//does not actually "tick down"
			burst.range = 6;
			burst.color = lightCol;
			burst.grid = actors[perp].position;
			lightList.Add (burst);
			
			// The pause lets the cast effect play before the heal lands.
			yield return new WaitForSeconds (0.3f);
			
			// Integer division: the heal is HPMax / actorOffset with the remainder dropped, and it
			// is 0 when HPMax is below actorOffset.
			HealActor (def, actors[def].HPMax / actorOffset);
			
			// There is no default case, so an Arcus buff only heals.
			switch (element) {
			case magicType.Lux:
				AddCondition (actors[def], condition.Grace);
				break;
			case magicType.Max:
				AddCondition (actors[def], condition.Rage);
				break;
			case magicType.Nix:
				AddCondition (actors[def], condition.Focus);
				break;
			case magicType.Pox:
				AddCondition (actors[def], condition.Shadowcloak);
				break;
			case magicType.Rex:
				AddCondition (actors[def], condition.Vigor);
				break;
			}
			
			if (reckless) {//we move on to the next turn if we're 'reckless', meaning we aren't done healing this actor
				if (inCombat) {
					// Risk is clamped to the range 0 to 1. For example, 0.8 + 0.3 = 1.1 clamps to
					// 1.0 and takes the maxed branch below.
					a.risk = Mathf.Clamp ((a.risk + riskIncrease), 0.0f, 1.0f);
					if (a.risk < 1.0f) {
						// Below full risk, the head of ActiveRoster moves to the back and the turn
						// is not ended here. The count check guards an empty roster.
						if (ActiveRoster.Count > 0) {
							ActiveRoster.Add (ActiveRoster[0]);
							ActiveRoster.RemoveAt (0);
						}
					} else {
						// ...and if we go to 1/risk, perform an extra action on the next one
						if (whoseTurn <= 3) {//human player
							AddFloatingText ("Daredevil!", a.position, Color.white, 2, 1.5f, 30, false);
							// The XP bonus grows by 0.1 per daredevil until it reaches 1.0, then
							// by 0.02. For example, 0.95 becomes 1.05, then 1.07.
							if (XPBonus < 1.0f) {
								XPBonus += 0.1f;
							} else {
								XPBonus += 0.02f;
							}
						}
						
						// This block and the skill checks that follow act on the actor at
						// whoseTurn.
						AddCondition (actors[whoseTurn], condition.Defense);//risk maxed
						if (actors[whoseTurn].skills.Contains (skill.Toughness)) {
							HealActor (whoseTurn, actors[whoseTurn].HPMax / actorOffset);
							yield return new WaitForSeconds (0.3f);
						}
						
						// Iterating over a copy keeps the loop valid if CombatRoster changes while
						// the heals below yield.
						foreach (int i in new List<int> (CombatRoster)) {
							// Actors sharing whoseTurn's behavior value count as allies. That
							// includes the acting actor itself, which EnergyWave also resets to 0
							// risk.
							if (actors[i].behavior == actors[whoseTurn].behavior) {
								if (actors[whoseTurn].skills.Contains (skill.EnergyWave)) {
									actors[i].risk = 0.0f;
									// Only allies still in ActiveRoster get the visual and sound.
									// The risk reset applies to all of them.
									if (ActiveRoster.Contains (i)) {
										activeEffects.Add (effects.spawnEffect (21, actors[i].mini.transform.position + new Vector3 (0.0f, -30.0f, 0.0f), false, true));
										gaudio.PlaySFX (24, 0.8f, 1.0f, 0.2f);
									}
								}
								// The truncated distance must be 0 or 1, so HealingAura heals the
								// acting actor and its adjacent allies.
								if ((int)Gmath.Hyp (actors[i].position, actors[whoseTurn].position) <= 1) {
									if (actors[whoseTurn].skills.Contains (skill.HealingAura)) {
										HealActor (i, actors[i].HPMax / actorOffset);
										yield return new WaitForSeconds (0.3f);
									}
								}
							}
						}
						
						// A maxed-risk action ends the turn, unlike the rotation above.
						ProcessSlip ();
						
						if (ActiveRoster.Count > 0) {
							EndCombatTurn (ActiveRoster[0]);
						}
					}
				}
			} else {
				// Outside combat, a finished buff changes no turn order.
				if (inCombat) {
					//end that actor's turn, they descend in the order list
					ProcessSlip ();
					
					if (ActiveRoster.Count > 0) {
						EndCombatTurn (ActiveRoster[0]);
					}
				}
			}
		} else {//you're not allowed to act, so you take a fumble instead (unless you're out of combat
			// A buff that fails CheckRisk in combat costs a Fumble and ends the turn without
			// healing. Out of combat, nothing happens.
			if (inCombat) {
				AddCondition (actors[whoseTurn], condition.Fumble);
				ProcessSlip ();
				
				if (ActiveRoster.Count > 0) {
					EndCombatTurn (ActiveRoster[0]);
				}
			}
		}
		
		// The one-frame wait happens before ready is restored, on every path.
		yield return new WaitForSeconds (oneFrame);
		
		ready = true;
		
		// whoseTurn is resynced to whoever now heads ActiveRoster after the rotation or
		// EndCombatTurn.
		if (ActiveRoster.Count > 0) {
			whoseTurn = ActiveRoster [0];
		}
		
		ProcessCannibalism ();
		
	} //end actionbuff
	
	/// <summary>
	/// Resolves one attack. Damage starts from CalculateBaseDamage with extra best-of or worst-of
	/// rolls. A percentage built from items, skills, conditions and crits then scales it, and flat
	/// bonuses, penalties and multipliers adjust it on the way. A single dodge roll gates statuses,
	/// lifesteal and splash. Deaths are processed before the turn is handed on by the same risk
	/// rules as ActionBuff.
	/// </summary>
	IEnumerator ActionFight (int perp, int def, bool reckless) {//performer, defender, is this "go? means no range reset"
		RefreshRangeIndicator ();
		bool inCombat = turnBase;
		ready = false;
		panelCursor.color = Color.clear;
		cursorFeedback.text = string.Empty; //no range indicator during the action
		actor a = actors [perp];
		float riskIncrease = 0.3f;
		// Accumulates RiskStrike magnitude/100 plus 2.0 from Rage. The total is passed to
		// ApplyDamage.
		float riskDamage = 0.0f;
		
		//figure cost of action
		bool turnOkay = true;//check to make sure we haven't maxed our risk, and are 'tipped over' our tipping point
		if (reckless) {
			turnOkay = CheckRisk (a);
		}
		
		// Set from the weapon name. Meteoric is only applied on a hit that deals more than 0
		// damage.
		bool applyMeteoric = false;
		
		if (turnOkay == true) {//we're fine, our action can land
			if (turnBase && reckless) {
				TriggerSubHalo ();
			}
			
			// Attack and guard strength are force times attack and force times defense. Their
			// ratio decides the extra rolls.
			int perpFight = actors [perp].force * actors [perp].attack;
			int defGuard = actors [def].force * actors [def].defense;
			
			int roll = 0;
			int damage = 0;
			
			damage = CalculateBaseDamage (perp);
			
			// The strength ratio gives between -2 and +2, and Lucky/Unlucky shift it by one more.
			// For example, fight 60 against guard 25 gives +2 (60 > 25 and 60 > 50), and Lucky
			// makes it +3.
			int extraRolls = 0; //create a modified damage which represents how well the attacker vs defender hp ratios are playing out
			if (perpFight > defGuard) {
				extraRolls++;
			}
			if (perpFight > defGuard * 2) {
				extraRolls++;
			}
			if (perpFight < defGuard) {
				extraRolls--;
			}
			if (perpFight < defGuard / 2) {
				extraRolls--;
			}
			// The break makes a Lucky condition count once even if several are present.
			for (int i = 0; i<actors[perp].conditions.Count; i++) {
				if (actors[perp].conditions[i].thisCondition == condition.Lucky) {
					extraRolls++;
					break;
				}
			}
			for (int i = 0; i<actors[perp].conditions.Count; i++) {
				if (actors[perp].conditions[i].thisCondition == condition.Unlucky) {
					extraRolls--;
					break;
				}
			}
			// Each extra roll replaces damage only when it is better (positive count) or worse
			// (negative count). A count of 0 keeps the first roll.
			int count = Mathf.Abs (extraRolls);
			
			for (int i = 0; i < count; i++) {
				roll = CalculateBaseDamage (perp);
				if ((extraRolls < 0) && (roll < damage)) {//using new CalcDamage system
					damage = roll;
				}
				if ((extraRolls > 0) && (roll > damage)) {
					damage = roll;
				}
			}
			
			if (actors [perp].weapon.name == "Meteoric") {
				applyMeteoric = true;
			}
			
			//get item effect mods
			int damagePercent = 100;
			foreach (itemEffect i in actors[perp].weapon.effects) {
				if (i.Power == ItPow.Physical) {
					damagePercent += i.magnitude;
					if (actors[perp].skills.Contains (skill.Wielder)) {
						damagePercent += i.magnitude;//it actually works...you can actually super-overpower an 'ant'
					}
				}
				if (i.Power == ItPow.Risk){//high risk but gain power
					riskIncrease += (i.magnitude / 100.0f);
				}
				if (i.Power == ItPow.RiskStrike){//risk harms you
					riskDamage += (i.magnitude / 100.0f);//2.0f is max rage, that's quite a bit. normalized to 100, that's 200
				}
			}
			foreach (itemEffect i in actors[perp].armour.effects) {
				if (i.Power == ItPow.Physical) {
					damagePercent += i.magnitude;
				}
				if (i.Power == ItPow.Risk){//high risk but gain power
					riskIncrease += (i.magnitude / 100.0f);
				}
				if (i.Power == ItPow.RiskStrike){//risk harms you
					riskDamage += (i.magnitude / 100.0f);
				}
			}
			foreach (itemEffect i in actors[perp].accessory.effects) {
				if (i.Power == ItPow.Physical) {
					damagePercent += i.magnitude;
				}
				if (i.Power == ItPow.Risk){//high risk but gain power
					riskIncrease += (i.magnitude / 100.0f);
				}
				if (i.Power == ItPow.RiskStrike){//risk harms you
					riskDamage += (i.magnitude / 100.0f);
				}
			}
			
			// Defender items lower the attacker's damagePercent through Protection and build
			// dodgeChance from Evasion. SecondSkin doubles only armour Protection.
			int dodgeChance = 0;
			foreach (itemEffect i in actors[def].weapon.effects) {
				if (i.Power == ItPow.Protection) {
					damagePercent -= i.magnitude;
				}
				if (i.Power == ItPow.Evasion) {
					dodgeChance += i.magnitude;
				}
			}
			foreach (itemEffect i in actors[def].armour.effects) {
				if (i.Power == ItPow.Protection) {
					damagePercent -= i.magnitude;
					if (actors[def].skills.Contains (skill.SecondSkin)) {
						damagePercent -= i.magnitude;
					}
				}
				if (i.Power == ItPow.Evasion) {
					dodgeChance += i.magnitude;
				}
			}
			foreach (itemEffect i in actors[def].accessory.effects) {
				if (i.Power == ItPow.Protection) {
					damagePercent -= i.magnitude;
				}
				if (i.Power == ItPow.Evasion) {
					dodgeChance += i.magnitude;
				}
			}
			
			if (actors [def].skills.Contains (skill.Sidestep)) {
				dodgeChance += 15;
			}
			if (actors [def].skills.Contains (skill.Slippery)) {
				dodgeChance += 15;
			}
			
			// Clumsy belongs to the attacker, yet it raises the defender's dodge chance.
			if (actors [perp].skills.Contains (skill.Clumsy)) {
				dodgeChance += 15;
			}
			// Untouchable adds its 50 only while the defender holds the Defense condition.
			if (CheckCondition (actors [def], condition.Defense)) {
				if (actors [def].skills.Contains (skill.Untouchable)) {
					dodgeChance += 50;
				}
			}
			
			if (CheckCondition (actors [perp], condition.Daze)) {
				dodgeChance += 25;
			}
			if (CheckCondition (actors [perp], condition.Grace)) {
				dodgeChance -= 25;
			}
			if (CheckCondition (actors [def], condition.Shadowcloak)) {
				dodgeChance += 25;
			}
			
			// One roll decides evade for this whole attack, and every later hit-only effect reads
			// this flag.
			bool evade = RollDice (100) < dodgeChance;
			
			// When a Battledance defender evades, the attacker pays 0.3 more risk.
			if (actors [def].skills.Contains (skill.Battledance) && evade == true) {//risk counter
				riskIncrease += 0.3f;
			}
			
			if (CheckCondition (actors [perp], condition.Rage)) {
				riskDamage += 2.0f; //rage punishes you similar to a 'reckless' action
			}
			
			//critical damage
			int criticalDamage = CheckForCriticalHit (perp);
			damagePercent += criticalDamage;
			
			bool critical = false;
			if (criticalDamage > 0) {
				critical = true;
			}
			
			// Integer division: an attack times force of 250 adds 2, while one below 100 adds
			// nothing.
			if (actors[perp].skills.Contains (skill.Strength)) {
				damage += ((actors[perp].attack * actors[perp].force) / 100);
			}
			
			//mitigation for status skills
			if (actors[perp].skills.Contains (skill.OverPower)) {
				if (!evade) {
					actors[def].risk += 0.1F;
				}
			}
			if (actors[perp].skills.Contains (skill.Jarring)) {
				if (!evade) {
					actors[def].risk += 0.1F;
				}
			}
			
			// Any actor in CombatRoster on the attacker's side, the attacker included, enables
			// Warlord. It adds level/5 truncated, so level 12 gives +2. Inspiring adds the same
			// amount separately.
			bool isWarlord = false;
			foreach (int i in CombatRoster) {
				if (actors[i].skills.Contains (skill.Warlord) && actors[i].behavior == actors[perp].behavior) {
					isWarlord = true;
					break;
				}
			}
			if (isWarlord) {
				damage += (int)(actors [perp].level / 5.0f);
			}
			
			bool isInspiring = false;
			foreach (int i in CombatRoster) {
				if (actors[i].skills.Contains (skill.Inspiring) && actors[i].behavior == actors[perp].behavior) {
					isInspiring = true;
					break;
				}
			}
			if (isInspiring) {
				damage += (int)(actors [perp].level / 5.0f);
			}
			
			// The forced hit and 999 base still pass through every later modifier, including
			// Solid, Invulnerable and the final percentage, before the clamp.
			if (actors [def].skills.Contains (skill.Helpless)) {
				evade = false; //automagically hit us
				damage = 999; //guaranteed kill
			}
			
			// Statuses come from the attacker's skills or from strike effects on any of its three
			// items. Each condition is added at most once per attack.
			if (!evade) {//when an attack lands, you can make them become afflicted with a status
				bool Poisonstrike = false, Painstrike = false, Dazestrike = false, Nexusstrike = false, Tanglestrike = false;
				
				List<itemEffect> allEffects = new List<itemEffect> ();
				foreach (itemEffect ip in actors[perp].weapon.effects) {
					allEffects.Add (ip);
				}
				foreach (itemEffect ip in actors[perp].armour.effects) {
					allEffects.Add (ip);
				}
				foreach (itemEffect ip in actors[perp].accessory.effects) {
					allEffects.Add (ip);
				}
				foreach (itemEffect up in allEffects) {
					if (up.Power == ItPow.PoisonStrike) {
						Poisonstrike = true;
					}
					if (up.Power == ItPow.DazeStrike) {
						Dazestrike = true;
					}
					if (up.Power == ItPow.NexusStrike) {
						Nexusstrike = true;
					}
					if (up.Power == ItPow.TangleStrike) {
						Tanglestrike = true;
					}
					if (up.Power == ItPow.PainStrike) {
						Painstrike = true;
					}
				}
				
				if (actors[perp].skills.Contains (skill.Venomous) || Poisonstrike == true) {
					AddCondition (actors [def], condition.Poison);
				}
				if (actors[perp].skills.Contains (skill.Painful) || Painstrike == true) {
					AddCondition (actors [def], condition.Pain);
				}
				if (actors[perp].skills.Contains (skill.Paralytic) || Dazestrike == true) {
					AddCondition (actors [def], condition.Daze);
				}
				if (actors[perp].skills.Contains (skill.Catalytic) || Nexusstrike == true) {
					AddCondition (actors [def], condition.Nexus);
				}
				if (actors[perp].skills.Contains (skill.Hobbling) || Tanglestrike == true) {
					AddCondition (actors [def], condition.Entangle);
				}
			}
			
			if (actors[perp].skills.Contains (skill.Graceful)) {
				riskIncrease -= 0.1f;
			}
			// Merciless adds 200 percent when the defender's HP is below HPMax/2 truncated.
			if (actors[perp].skills.Contains (skill.Merciless)) {
				if (actors [def].HP < (int)(actors[def].HPMax / 2.0f)) {
					damagePercent += 200;
				}
			}
			if (actors[perp].skills.Contains (skill.Overwhelming)) {
				damagePercent += 150;
			}
			// Staggering only cuts short a defender who still has a turn pending in ActiveRoster.
			// It needs a critical hit that landed.
			if (actors[perp].skills.Contains (skill.Staggering)) {
				if (ActiveRoster.Contains(def) && critical && !evade) {
					AddCondition (actors [def], condition.Fumble);
					EndCombatTurn (def);
				}
			}
			
			if (actors[perp].skills.Contains (skill.Nightmarish)) {
				// Random.Range with ints gives 0 to 99, so the value exceeds 50 for 49 of the 100
				// outcomes.
				if (UnityEngine.Random.Range (0, 100) > 50 && !evade) {
					ClearCondition (actors [def], condition.Defense);
					AddCondition (actors [def], condition.Fumble);
					EndCombatTurn (def);
					if (Paging.cfg.textStatusUpdate) {
						AddFloatingText ("Nightmarish", actors[perp].position, Color.white, 1, 1.5f);
					}
				}
			}
			
			if (actors [perp].skills.Contains (skill.Violent)) {
				damage += 3;
			}
			
			// The flag is rewritten on each landed attack, so it reflects this attacker's Butcher
			// skill and not a previous one's.
			if (actors [perp].skills.Contains (skill.Butcher)) {
				DeathIsAHunt = true;
			} else {
				DeathIsAHunt = false;
			}
			
			if (CheckCondition (actors [def], condition.Pain)) {
				damage += 5;
			}
			if (CheckCondition (actors [perp], condition.Vigor)) {
				damage += 5;
			}
			
			// Halving happens here, after Graceful's reduction and before the ActiveDefense and
			// minimum adjustments. So 0.3 - 0.1 becomes 0.1, and ActiveDefense then makes it 0.2.
			if (CheckCondition (actors [perp], condition.Focus)) {
				riskIncrease /= 2.0f;
			}
			// These defender risk changes run in order. With Countermaster and Advantage, risk
			// goes to 0 and then to -0.1, since no clamp is applied here.
			if (actors[def].skills.Contains (skill.Counterstrike)) {
				if (!evade) {
					actors[def].risk -= 0.1f;
				}
			}
			foreach (itemEffect ip in actors[def].weapon.effects) {
				if (ip.Power == ItPow.Countermaster) {
					if (!evade) {
						actors [def].risk = 0.0f;
					}
				}
			}
			if (actors[def].skills.Contains (skill.ActiveDefense)) {
				riskIncrease += 0.1f;
			}
			
			// A Meatshield anywhere on the defender's side takes 2 off the base damage. The result
			// may go negative until the final clamp.
			bool isMeatshield = false;
			foreach (int i in CombatRoster) {
				if (actors[i].skills.Contains (skill.Meatshield) && actors[i].behavior == actors[def].behavior) {
					isMeatshield = true;
					break;
				}
			}
			if (isMeatshield) {
				damage -= 2;
			}
			if (actors[def].skills.Contains (skill.Advantage)) {
				if (!evade) {
					actors[def].risk -= 0.1f;
				}
			}
			// Each multiplier truncates. For example, 10 becomes 9 with Detached, then 6 with
			// Solid.
			if (actors[def].skills.Contains (skill.Detached)) {
				damage = (int)(damage * 0.9f);
			}
			if (actors [def].skills.Contains (skill.Solid)) {
				damage = (int)(damage * 0.75f);
			}
			
			// Invulnerable zeroes only the base. The final formula still adds damagePercent/50, so
			// at 100 percent the hit deals 2.
			foreach (PersonalCondition pc in actors[def].conditions) {
				if (pc.thisCondition == condition.Invulnerable) {
					damage = 0;
				}
			}
			
			// Each matching condition entry applies again, so duplicate Defense or Fumble entries
			// compound.
			for (int i = 0; i < actors[def].conditions.Count; i++) {
				if (actors [def].conditions [i].thisCondition == condition.Defense) {
					damagePercent = (int)(damagePercent * 0.5f);
				}
				if (actors [def].conditions [i].thisCondition == condition.Fumble) {
					damagePercent = (int)(damagePercent * 1.5f);
				}
			}
			
			if (critical) {
				damage += 2 + (int)(actors [perp].level / 2.0f); // a 'critblow' justification
			}
			
			// Final damage is base times percent/100 plus percent/50, truncated. For example, base
			// 10 at 150 percent gives 15 + 3 = 18. A negative percent clamps to 0.
			damage = (int)((damage * (damagePercent / 100.0f)) + (damagePercent / 50.0f));
			damage = Mathf.Clamp (damage, 0, 999);
			
			//spawn attack signature
			Vector3 pos = actors [perp].mini.transform.position;
			activeEffects.Add (effects.spawnEffect (16, new Vector3 (pos.x, pos.y - 52.0f, 10.0f), false /*throttle*/, true));
			// An integer from 0 to 359. The melee splash reuses this value for its rotation.
			int rotate = UnityEngine.Random.Range (0, 360);//we fire our effects from the center of the mini, and then move the camera to focus
			activeEffects [activeEffects.Count - 1].particleSystem.startRotation = (float)rotate;
			
			//spawn weapon hit splash particle
			pos = actors [def].mini.transform.position;
			// A truncated distance below 2 counts as melee. A farther target gets effect 10
			// rotated by the Atan2 angle plus π/2, cast to int, which yields a whole number from
			// -1 to 4.
			if (Gmath.Hyp (actors [perp].position, actors [def].position) < 2.0f) {
				activeEffects.Add (effects.spawnEffect (8, new Vector3 (pos.x, pos.y - 52.0f, 10.0f), false, true));//splash
				activeEffects [activeEffects.Count - 1].particleSystem.startRotation = (float) rotate;
			} else {
				float deltaY = actors [def].mini.transform.position.y - actors [perp].mini.transform.position.y;
				float deltaX = actors [perp].mini.transform.position.x - actors [def].mini.transform.position.x;
				float angleInDegrees = Mathf.Atan2 (deltaY, deltaX);
				rotate = (int)(angleInDegrees + (Mathf.PI / 2.0f));
				activeEffects.Add (effects.spawnEffect (10, new Vector3 (actors [def].mini.transform.position.x, actors [def].mini.transform.position.y - 20.0f, 10.0f), false, true));//splash
				activeEffects [activeEffects.Count - 1].particleSystem.startRotation = (float) rotate;
			}
			
			Vector2 zoomTarget = new Vector2 (actors [def].mini.transform.position.x, actors [def].mini.transform.position.y);
			// The zoom runs as its own coroutine and overlaps the 0.3 second pause before the
			// damage.
			StartCoroutine (ZoomTo (zoomTarget, 0.3f));
			
			yield return new WaitForSeconds (0.3f);
			
			// The call is made even on an evade. The evade flag and riskDamage go along with the
			// damage.
			ApplyDamage (def, damage, 0, critical, riskDamage, evade, false);
			
			if (!evade) { //it only gets to be vampiric if it lands
				if (actors [perp].skills.Contains (skill.Vampiric)) {
					zoomTarget = new Vector2 (actors [perp].mini.transform.position.x, actors [perp].mini.transform.position.y);
					StartCoroutine (ZoomTo (zoomTarget, 0.3f));
					yield return new WaitForSeconds (0.3f);
					// Lifesteal is a quarter of the final damage, truncated, so 18 heals 4.
					HealActor (perp, (int)(damage / 4.0f));
				}
				if (damage > 0 && applyMeteoric) {
					AddCondition (actors [def], condition.Meteoric);
				}
			}
			
			// An Allure fumble lands on the attacker, and the Fumble check below then ends its
			// turn.
			if (actors [def].skills.Contains (skill.Allure)) {
				if (UnityEngine.Random.Range (0, 100) > 50 && !evade) {
					AddCondition (actors [perp], condition.Fumble);
					if (Paging.cfg.textStatusUpdate) {
						AddFloatingText ("Allure", actors[def].position, Color.white, 1, 1.5f);
					}
				}
			}
			
			if (actors[perp].skills.Contains (skill.Frugal) || actors[perp].skills.Contains (skill.Repurpose)) {
				// Money is only paid for behavior values 0 and 1. Frugal and Repurpose each add
				// their own roll.
				if (!evade && actors[perp].behavior <= 1) {
					yield return new WaitForSeconds (0.2f);
					int moneyAmt = 0;
					if (actors[perp].skills.Contains (skill.Frugal)) {
						moneyAmt += RollDice (actorOffset + (int)(actors [perp].level));
					}
					if (actors[perp].skills.Contains (skill.Repurpose)) {
						moneyAmt += RollDice (actorOffset + (int)(actors [perp].level));
					}
					AddMoney (moneyAmt);//add money
				}
			}
			
			bool bladeCircle = false;
			bool bladeSweep = false;
			bool volley = false;
			foreach (itemEffect ie in actors[perp].weapon.effects) {
				if (ie.Power == ItPow.BladeCircle) {
					bladeCircle = true;
				}
				if (ie.Power == ItPow.BladeSweep) {
					bladeSweep = true;
				}
				if (ie.Power == ItPow.Wrack) {
					volley = true;
				}
			}
			
			// Flurry turns a reach of 3 or more into a sweep, and shorter reach into a circle.
			if (actors[perp].skills.Contains (skill.Flurry)) {
				if (actors[perp].useReach >= 3) {
					bladeSweep = true;
				} else {
					bladeCircle = true;
				}
			}
			
			//item affects
			if (bladeCircle && !evade && damage > 0) {
				int splashdam = (int)(damage / 2.0f);
				List<int> actorList = new List<int> ();
				for (int i = CombatRoster.Count - 1; i >= 0; i--) {
					if (actors[CombatRoster[i]].behavior == actors[def].behavior && CombatRoster[i] != def && (int) Gmath.Hyp (actors[perp].position, actors[CombatRoster[i]].position) <= actors[perp].useReach && ClearPathBetween (actors[perp].position, actors[def].position, false)) {
						actorList.Add (CombatRoster[i]);
					}
				}
				if (actors [perp].useReach < 5) {//5 is the highest pike surround, which has its own 'sweep'
					activeEffects.Add (effects.spawnEffect (50, new Vector3 (actors [perp].mini.transform.position.x, actors [perp].mini.transform.position.y - 52.0f, 10.0f), false, true));
					gaudio.PlaySFX (44, 1.0f, 1.4f, 0.2f);
				}
				foreach (int i in actorList) {
					yield return new WaitForSeconds (0.2f);
					ApplyDamage (i, splashdam, 0, false, 0.0f, false, false);
				}
			}
			
			// Each pass rescales damage by a random fraction and truncates, until it reaches 0.
			// Waits shrink 0.3, 0.27, 0.243 and so on. Since this leaves damage at 0, the sweep
			// check below then fails.
			if (volley && !evade && damage > 0) {//repeated hits with falling damage and shorter waits
				float waitval = 0.3f;
				while (damage > 0) {
					yield return new WaitForSeconds (waitval);
					waitval *= 0.9f;
					damage = (int)(UnityEngine.Random.value * damage);
					activeEffects.Add (effects.spawnEffect (51, new Vector3 (actors [def].mini.transform.position.x, actors [def].mini.transform.position.y - 20.0f, 10.0f), false, true));
					ApplyDamage (def, damage, 0, false, 0.0f, false, false);
				}
			}
			
			// Sweep victims must sit exactly one tile, truncated, from the defender and within the
			// attacker's reach. The effect plays even when none qualify.
			if (bladeSweep && !evade && damage > 0) {
				int splashdam = (int)(damage / 2.0f);
				List<int> actorList = new List<int> ();
				for (int i = CombatRoster.Count - 1; i >= 0; i--) {
					if (actors[CombatRoster[i]].behavior == actors[def].behavior && CombatRoster[i] != def && (int)Gmath.Hyp (actors[def].position, actors[CombatRoster[i]].position) == 1 && (int) Gmath.Hyp (actors[perp].position, actors[CombatRoster[i]].position) <= actors[perp].useReach && ClearPathBetween (actors[perp].position, actors[def].position, false)) {
						actorList.Add (CombatRoster[i]);
					}
				}
				activeEffects.Add (effects.spawnEffect (50, new Vector3 (actors [perp].mini.transform.position.x, actors [perp].mini.transform.position.y - 52.0f, 10.0f), false, true));
				gaudio.PlaySFX (44, 1.0f, 1.4f, 0.2f);
				foreach (int i in actorList) {
					yield return new WaitForSeconds (0.2f);
					ApplyDamage (i, splashdam, 0, false, 0.0f, false, false);
				}
			}
			
			//handle deaths
			bool abd = true;//iterate until all deaths are processed
			// CheckForDeath is repeated until it reports no further death.
			while (abd) {
				abd = CheckForDeath ();
			}
			
			yield return new WaitForSeconds (0.3f);
			
			// A Fumble on the attacker, from Allure or held before, ends the turn even on a
			// reckless action.
			if (CheckCondition (a, condition.Fumble)) {
				if (inCombat) {
					AddCondition (actors[whoseTurn], condition.Fumble);
					ProcessSlip ();
					if (ActiveRoster.Count > 0) {
						EndCombatTurn (ActiveRoster[0]);
					}
				}
			} else if (reckless) {//we move on to the next turn if we're 'reckless', meaning we aren't done healing this actor
				if (inCombat) {
					// When reductions bring the cost to 0 or below, a reckless attack still costs
					// 0.1 risk.
					if (riskIncrease <= 0.0f) {
						riskIncrease = 0.1f; //minimum risk for an attack
					}
					
					// This uses the same clamp and rotate-or-max rule as ActionBuff. For example,
					// risk 0.9 + 0.2 reaches 1.0 and triggers the daredevil branch.
					a.risk = Mathf.Clamp ((a.risk + riskIncrease), 0.0f, 1.0f);
					if (a.risk < 1.0f) {
						if (ActiveRoster.Count > 0) {
							ActiveRoster.Add (ActiveRoster[0]);
							ActiveRoster.RemoveAt (0);
						}
					} else {
						// ...and if we go to 1/risk, perform an extra action on the next one
						if (whoseTurn <= 3) {//human player
							AddFloatingText ("Daredevil!", a.position, Color.white, 2, 1.5f, 30, false);
							if (XPBonus < 1.0f) {
								XPBonus += 0.1f;
							} else {
								XPBonus += 0.02f;
							}
						}
						
						AddCondition (actors[whoseTurn], condition.Defense);//risk maxed
						if (actors[whoseTurn].skills.Contains (skill.Toughness)) {
							HealActor (whoseTurn, actors[whoseTurn].HPMax / actorOffset);
							yield return new WaitForSeconds (0.3f);
						}
						
						// i takes each actor index held in a snapshot of CombatRoster.
						foreach (int i in new List<int> (CombatRoster)) {//cloistery 'buff heal' effects
							// Same-side allies get the EnergyWave risk reset and, when adjacent,
							// the HealingAura heal, as in ActionBuff.
							if (actors[i].behavior == actors[whoseTurn].behavior) {
								if (actors[whoseTurn].skills.Contains (skill.EnergyWave)) {
									actors[i].risk = 0.0f;
									if (ActiveRoster.Contains (i)) {
										activeEffects.Add (effects.spawnEffect (21, actors[i].mini.transform.position + new Vector3 (0.0f, -30.0f, 0.0f), false, true));
										gaudio.PlaySFX (24, 0.8f, 1.0f, 0.2f);
									}
								}
								if ((int)Gmath.Hyp (actors[i].position, actors[whoseTurn].position) <= 1) {
									if (actors[whoseTurn].skills.Contains (skill.HealingAura)) {
										HealActor (i, actors[i].HPMax / actorOffset);
										yield return new WaitForSeconds (0.3f);
									}
								}
							}
						}
						
						ProcessSlip ();
						
						if (ActiveRoster.Count > 0) {
							EndCombatTurn (ActiveRoster[0]);
						}
					}
				}
			} else {
				if (inCombat) {
					//end that actor's turn, they descend in the order list
					ProcessSlip ();
					
					if (ActiveRoster.Count > 0) {
						EndCombatTurn (ActiveRoster[0]);
					}
				}
			}
		} else {//you're not allowed to act, so you take a fumble instead (unless you're out of combat
			// An attack that fails CheckRisk in combat only fumbles and ends the turn. No damage
			// is dealt.
			if (inCombat) {
				AddCondition (actors[whoseTurn], condition.Fumble);
				ProcessSlip ();
				
				if (ActiveRoster.Count > 0) {
					EndCombatTurn (ActiveRoster[0]);
				}
			}
		}
		
		yield return new WaitForSeconds (oneFrame);
		
		//handle deaths
		bool anbo = true;//iterate until all deaths are processed
		// This second pass also runs on the fumble path, which skipped the death check inside the
		// landed branch.
		while (anbo) {
			anbo = CheckForDeath ();
		}
		
		ready = true;
		
		// whoseTurn is resynced to the current roster head before ProcessCannibalism runs.
		if (ActiveRoster.Count > 0) {
			whoseTurn = ActiveRoster [0];
		}
		
		ProcessCannibalism ();
	} //end action fight
}
