/*
 * Plays out three combat actions as coroutines: a physical attack by one actor on another, a
 * strike that sets a randomly picked actor's HP to zero unless protected, and a wait or standby.
 * Each clears the cursor, holds ready false while it yields through effects, sound, camera zoom
 * and shake, and applies its outcome through ApplyDamage, HealActor, AddCondition or a direct HP
 * change. When the action began in turn-based mode it ends with ProcessSlip and then EndCombatTurn
 * on the head of ActiveRoster. The actions share the actors array, CombatRoster, ActiveRoster,
 * whoseTurn, activeEffects and each actor's risk value. Each finishes by restoring ready, taking
 * whoseTurn from the first ActiveRoster entry and calling ProcessCannibalism; the attack and the
 * strike also loop CheckForDeath until it returns false.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public partial class MapExplore : MonoBehaviour {
    
    /// <summary>
    /// Runs one attack by actors[perp] on actors[def]. Damage is built in two parts, a flat amount
    /// and a percentage, that are combined only once near the end; when reckless, a failed
    /// CheckRisk skips the attack and gives a Fumble instead.
    /// </summary>
    IEnumerator ActionThrash(int perp, int def, bool reckless) {
		RefreshRangeIndicator();
        
        // The mode is captured here, so the end-of-turn branches follow the mode the action
        // started in, even if turnBase changes during the yields below.
        bool inCombat = turnBase;

        // ready stays false for the whole action and is set back to true only after the
        // end-of-turn steps.
        ready = false;
		
		panelCursor.color = Color.clear;
		cursorFeedback.text = string.Empty;

        actor a = actors[perp];
		
        // riskIncrease is what a reckless attack adds to the attacker's risk, adjusted below by
        // gear Risk effects, Battledance, Graceful, Focus and ActiveDefense; riskDamage collects
        // RiskStrike effects and Rage and is handed to ApplyDamage.
        float riskIncrease = 0.3f;
        float riskDamage = 0f;
        
        bool turnOkay = true;
        if (reckless) {
           turnOkay = CheckRisk(a);
        }
        if (turnOkay) {
            StartCoroutine(CameraShake(40, 2f));
            gaudio.PlaySFX(255, 0.67f, 0.34f, 0.1f, 0f, 1);
            gaudio.PlaySFX(50, 1f, 1f, 0f, 0f, 1);

            activeEffects.Add(effects.spawnEffect(78, actors[perp].mini.transform.position, true, true));
            
            if (turnBase && reckless) {
                TriggerSubHalo();
            }
            
            int perpFight = actors[perp].force * actors[perp].attack;
		    int defGuard = actors[def].force * actors[def].defense;
        
		    int roll = 0;
		    int damage = 0;

		    // The first roll is the baseline that the extra rolls below may replace.
		    damage = CalculateBaseDamage(perp);
			
			// Starting at 2, extraRolls gains one when perpFight beats defGuard and another when
			// it beats double, and loses one below defGuard and another below half of it (integer
			// division); with Lucky and Unlucky the value lies between -1 and 5. Example:
			// perpFight 50 against defGuard 20 gives 4.
			int extraRolls = 2;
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
			// The break means only one Lucky counts, however many entries the attacker holds; the
			// Unlucky loop below works the same way.
			for (int i = 0; i < actors[perp].conditions.Count; i++) {
				if (actors[perp].conditions[i].thisCondition == condition.Lucky) {
					extraRolls++;
					break;
				}
			}
			for (int i = 0; i < actors[perp].conditions.Count; i++) {
				if (actors[perp].conditions[i].thisCondition == condition.Unlucky) {
					extraRolls--;
					break;
				}
			}
			// A positive count keeps the highest of all rolls, a negative count keeps the lowest,
			// and zero keeps the first roll unchanged.
			int count = Mathf.Abs(extraRolls);
			for (int i = 0; i < count; i ++) {
				roll = CalculateBaseDamage(perp);
				if ((extraRolls < 0 && roll < damage) || 
					(extraRolls > 0 && roll > damage)) {
					damage = roll;
				}
			}
            // damagePercent is a percentage multiplier on the flat damage; attacker Physical
            // effects raise it by their magnitude, and weapon Physical effects count twice when
            // the attacker has Wielder.
            int damagePercent = 100;
            foreach (itemEffect ie in actors[perp].weapon.effects) {
                if (ie.Power == ItPow.Physical) {
                    damagePercent += ie.magnitude;
                    if (actors[perp].skills.Contains(skill.Wielder)) {
                        damagePercent += ie.magnitude;
                    }
                }
                if (ie.Power == ItPow.Risk) {
                    // Risk magnitudes are hundredths, so a magnitude of 20 adds 0.2 to
                    // riskIncrease.
                    riskIncrease += ie.magnitude / 100f;
                }
                if (ie.Power == ItPow.RiskStrike) {
                    riskDamage += ie.magnitude / 100f;
                }
            }
            foreach (itemEffect ie in actors[perp].armour.effects) {
                if (ie.Power == ItPow.Physical) {
                    damagePercent += ie.magnitude;
                }
                if (ie.Power == ItPow.Risk) {
                    riskIncrease += ie.magnitude / 100f;
                }
                if (ie.Power == ItPow.RiskStrike) {
                    riskDamage += ie.magnitude / 100f;
                }
            }
            foreach (itemEffect ie in actors[perp].accessory.effects) {
                if (ie.Power == ItPow.Physical) {
                    damagePercent += ie.magnitude;
                }
                if (ie.Power == ItPow.Risk) {
                    riskIncrease += ie.magnitude / 100f;
                }
                if (ie.Power == ItPow.RiskStrike) {
                    riskDamage += ie.magnitude / 100f;
                }
            }
            
            // dodgeChance sums the defender's Evasion effects and flat skill and condition
            // bonuses; the attacker's Grace can push it down, even below zero.
            int dodgeChance = 0;
            foreach (itemEffect ie in actors[def].weapon.effects) {
                if (ie.Power == ItPow.Protection) {
                    damagePercent -= ie.magnitude;
                }
                if (ie.Power == ItPow.Evasion) {
                    dodgeChance += ie.magnitude;
                }
            }
            foreach (itemEffect ie in actors[def].armour.effects) {
                if (ie.Power == ItPow.Protection) {
                    damagePercent -= ie.magnitude;
                    // SecondSkin doubles only armour Protection, not weapon or accessory
                    // Protection.
                    if (actors[def].skills.Contains(skill.SecondSkin)) {
                        damagePercent -= ie.magnitude;
                    }
                }
                if (ie.Power == ItPow.Evasion) {
                    dodgeChance += ie.magnitude;
                }
            }
            foreach (itemEffect ie in actors[def].accessory.effects) {
                if (ie.Power == ItPow.Protection) {
                    damagePercent -= ie.magnitude;
                }
                if (ie.Power == ItPow.Evasion) {
                    dodgeChance += ie.magnitude;
                }
            }
            
            if (actors[def].skills.Contains(skill.Sidestep)) {
                dodgeChance += 15;
            }
            if (actors[def].skills.Contains(skill.Slippery)) {
                dodgeChance += 15;
            }
            if (actors[perp].skills.Contains(skill.Clumsy)) {
                dodgeChance += 15;
            }
            // Untouchable gives its 50 only while the defender also holds the Defense condition.
            if (CheckCondition(actors[def], condition.Defense) && actors[def].skills.Contains(skill.Untouchable)) {
                dodgeChance += 50;
            }
            if (CheckCondition(actors[perp], condition.Daze)) {
                dodgeChance += 25;
            }
            if (CheckCondition(actors[perp], condition.Grace)) {
                dodgeChance -= 25;
            }
            if (CheckCondition(actors[def], condition.Shadowcloak)) {
                dodgeChance += 25;
            }
            
            // evade is decided once here, and every later check on it (on-hit conditions, risk
            // changes, splash, volley and ApplyDamage) uses this one result.
            bool evade = (RollDice(100) < dodgeChance);
            
            // Battledance makes a successful dodge cost the attacker an extra 0.3 risk.
            if (actors[def].skills.Contains(skill.Battledance) && evade) {
                riskIncrease += 0.3f;
            }

            // Rage adds 2 to riskDamage.
            if (CheckCondition(actors[perp], condition.Rage)) {
                riskDamage += 2f;
            }
			
			//Critical hit determination
			int criticalDamage = CheckForCriticalHit(perp);
			// CheckForCriticalHit returns an added percentage; any positive value marks the hit as
			// critical, which later also adds a flat level bonus.
			damagePercent += criticalDamage;
			bool critical = criticalDamage > 0;
			//End critical hit determination
			
			//Perp skill checks
			if (actors[perp].skills.Contains(skill.Strength)) {
				// Strength adds attack times force over 100 with integer division, so attack 12
				// and force 20 add 2.
				damage += actors[perp].attack * actors[perp].force / 100;
			}
            // OverPower and Jarring each add 0.1 to the defender's risk on a hit, and they stack.
            if (actors[perp].skills.Contains(skill.OverPower) && !evade) {
                actors[def].risk += 0.1f;
            }
            if (actors[perp].skills.Contains(skill.Jarring) && !evade) {
                actors[def].risk += 0.1f;
            }
            // Warlord counts when any CombatRoster actor with that skill shares the attacker's
            // behavior, the attacker included; the bonus is level / 5 truncated, so level 12 gives
            // 2. Inspiring below is checked the same way and stacks with it.
            bool isWarlord = false;
            foreach (int i in CombatRoster) {
                if (actors[i].skills.Contains(skill.Warlord)
                    && actors[i].behavior == actors[perp].behavior) {
                    isWarlord = true;
                    break;
                }
            }
            if (isWarlord) {
                damage += (int)(actors[perp].level / 5f);
            }
            bool isInspiring = false;
            foreach (int i in CombatRoster) {
                if (actors[i].skills.Contains(skill.Inspiring)
                    && actors[i].behavior == actors[perp].behavior) {
                    isInspiring = true;
                    break;
                }
            }
            if (isInspiring) {
                damage += (int)(actors[perp].level / 5f);
            }
            
            // Helpless forces a hit and sets a flat base of 999 before the later modifiers; the
            // final clamp keeps damage at 999 or less.
            if (actors[def].skills.Contains(skill.Helpless)) {
                evade = false;
                damage = 999;
            }
            
            // On-hit conditions are applied only when the attack was not evaded.
            if (!evade) {
            
				bool Poisonstrike = false;
				bool Painstrike = false;
				bool Dazestrike = false;
				bool Nexusstrike = false;
				bool Tanglestrike = false;
				
                // The attacker's three equipment slots are merged so a strike effect on any of
                // them counts; a skill and a matching item effect lead to the same single
                // AddCondition call.
                List<itemEffect> allEffects = new List<itemEffect>();
                foreach (itemEffect ip in actors[perp].weapon.effects) {
                    allEffects.Add(ip);
                }
                foreach (itemEffect ip in actors[perp].armour.effects) {
                    allEffects.Add(ip);
                }
                foreach (itemEffect ip in actors[perp].accessory.effects) {
                    allEffects.Add(ip);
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
            
				if (actors[perp].skills.Contains(skill.Venomous) || Poisonstrike) {
					AddCondition(actors[def], condition.Poison);
				}
				if (actors[perp].skills.Contains(skill.Painful) || Painstrike) {
					AddCondition(actors[def], condition.Pain);
				}
				if (actors[perp].skills.Contains(skill.Paralytic) || Dazestrike) {
					AddCondition(actors[def], condition.Daze);
				}
				if (actors[perp].skills.Contains(skill.Catalytic) || Nexusstrike) {
					AddCondition(actors[def], condition.Nexus);
				}
				if (actors[perp].skills.Contains(skill.Hobbling) || Tanglestrike) {
					AddCondition(actors[def], condition.Entangle);
				}
			}
            // Graceful lowers the risk gain by 0.1; a total at or below zero is later raised back
            // to 0.1.
            if (actors[perp].skills.Contains(skill.Graceful)) {
                riskIncrease -= 0.1f;
            }
            // Merciless adds 200 percent while the defender's HP is below half of HPMax (integer
            // division).
            if (actors[perp].skills.Contains(skill.Merciless) && actors[def].HP < actors[def].HPMax / 2) {
                damagePercent += 200;
            }
            if (actors[perp].skills.Contains(skill.Overwhelming)) {
                damagePercent += 150;
            }
            // Staggering applies only on a critical, non-evaded hit against a defender still in
            // ActiveRoster, adding Fumble and ending that defender's combat turn at once.
            if (actors[perp].skills.Contains(skill.Staggering) && ActiveRoster.Contains(def) && critical && !evade) {
                AddCondition(actors[def], condition.Fumble);
                EndCombatTurn(def);
            }
            if (actors[perp].skills.Contains(skill.Violent)) {
                damage += 3;
            }
            // DeathIsAHunt is set on every attack, so it always reflects whether the current
            // attacker has Butcher.
            if (actors[perp].skills.Contains(skill.Butcher)) {
                DeathIsAHunt = true;
            }
            else {
                DeathIsAHunt = false;
            }

            if (CheckCondition(actors[def], condition.Pain)) {
                damage += 5;
            }
            if (CheckCondition(actors[perp], condition.Vigor)) {
                damage += 5;
            }
            // Focus halves the riskIncrease gathered so far; ActiveDefense, added after this
            // point, is not halved.
            if (CheckCondition(actors[perp], condition.Focus)) {
                riskIncrease /= 2f;
            }
            //Defender checks
            if (actors[def].skills.Contains(skill.Counterstrike) && !evade) {
                // Counterstrike lowers the defender's risk by 0.1 when the attack lands.
                actors[def].risk -= 0.1f;
            }
            // Countermaster on the defender's weapon resets the defender's risk to zero when the
            // attack lands, overriding the risk changes made before it.
            foreach (itemEffect ip in actors[def].weapon.effects) {
                if (ip.Power == ItPow.Countermaster && !evade) {
                    actors[def].risk = 0f;
                }
            }
            if (actors[def].skills.Contains(skill.ActiveDefense)) {
                riskIncrease += 0.1f;
            }
			// Meatshield is checked like Warlord but on the defender's side, the defender
			// included, and takes 2 off the flat damage.
			bool isMeatshield = false;
			foreach (int i in CombatRoster) {
				if (actors[i].skills.Contains(skill.Meatshield) && actors[i].behavior == actors[def].behavior) {
					isMeatshield = true;
					break;
				}
			}
			if (isMeatshield) {
				damage -= 2;
			}
            if (actors[def].skills.Contains(skill.Advantage) && !evade) {
                actors[def].risk -= 0.1f;
            }
            
            //Damage mods
            if (actors[def].skills.Contains(skill.Detached)) {
                // Detached and Solid scale the flat damage with truncation and stack, so 20
                // becomes 18 and then 13.
                damage = (int)(damage * 0.9f);
            }
            if (actors[def].skills.Contains(skill.Solid)) {
                damage = (int)(damage * 0.75f);
            }
            
            // Invulnerable zeroes the flat damage before the percentage step.
            foreach (PersonalCondition pc in actors[def].conditions) {
                if (pc.thisCondition == condition.Invulnerable) {
                    damage = 0;
                }
            }
            
            // Each Defense entry halves damagePercent and each Fumble entry multiplies it by 1.5,
            // truncating each time, so duplicate entries compound.
            for (int i = 0; i < actors[def].conditions.Count; i++) {
                if (actors[def].conditions[i].thisCondition == condition.Defense) {
                    damagePercent = (int)(damagePercent * 0.5f);
                }
                if (actors[def].conditions[i].thisCondition == condition.Fumble) {
                    damagePercent = (int)(damagePercent * 1.5f);
                }
            }

            if (critical) {
                // A critical hit adds 2 + level / 2 truncated, so level 7 adds 5.
                damage += 2 + (int)(actors[perp].level / 2f);
            }
            
            // Flat damage is scaled by damagePercent / 100, and damagePercent / 50 is added, then
            // truncated; damage 10 at 150 percent gives 15 + 3 = 18. A negative damagePercent
            // yields negative damage, which the clamp turns into 0.
            damage = (int)(damage * (damagePercent / 100f) + damagePercent / 50f);

            damage = Mathf.Clamp(damage, 0, 999);
            
            //Spawn attack VFX
            Vector3 pos = actors[perp].mini.transform.position;
            activeEffects.Add(effects.spawnEffect(16, new Vector3(pos.x, pos.y - 52f, 10f), false, true));
            // The attack and defense effects share one random start rotation.
            int rotate = Random.Range(0, 360);
            activeEffects[activeEffects.Count-1].particleSystem.startRotation = rotate;
            
            //Spawn defense VFX
            pos = actors[def].mini.transform.position;
            activeEffects.Add(effects.spawnEffect(8, new Vector3(pos.x, pos.y - 52f, 10f), false, true));
            activeEffects[activeEffects.Count-1].particleSystem.startRotation = rotate;
			
            Vector2 zoomTarget = new Vector2(actors[def].mini.transform.position.x, actors[def].mini.transform.position.y);
            StartCoroutine(ZoomTo(zoomTarget, 0.3f));
            // The hit lands after the 0.3 second zoom onto the defender has had time to play.
            yield return new WaitForSeconds(0.3f);
            ApplyDamage(def, damage, 0, critical, riskDamage, evade, false);
            
            // BladeCircle, BladeSweep and Wrack are read from the weapon only; Flurry grants the
            // circle as a skill.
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
            if (actors[perp].skills.Contains(skill.Flurry)) {
                bladeCircle = true;
            }
            // On a non-evaded hit with positive damage, half the damage (integer division) goes to
            // every other CombatRoster actor sharing the defender's behavior within the attacker's
            // useReach, with distances truncated to int and 0.2 seconds between hits.
            if (bladeCircle && !evade && damage > 0) {
                int splashdam = damage / 2;
                List<int> actorList = new List<int>();
                for (int i = CombatRoster.Count-1; i >= 0; --i) {
        			if (actors[CombatRoster[i]].behavior == actors[def].behavior
        				&& CombatRoster[i] != def
        				&& (int)Gmath.Hyp(actors[perp].position, actors[CombatRoster[i]].position) <= actors[perp].useReach
        				&& ClearPathBetween(actors[perp].position, actors[def].position, false)) {
        				actorList.Add(CombatRoster[i]);
        			}	
                }
                // The circle effect and its sound play only when useReach is below 5.
                if (actors[perp].useReach < 5) {
                    activeEffects.Add(effects.spawnEffect(50, new Vector3(actors[perp].mini.transform.position.x, actors[perp].mini.transform.position.y - 52f, 10f), false, true));
                    gaudio.PlaySFX(44, 1f, 1.4f, 0.2f, 0f, 1);
                }
                foreach (int i in actorList) {
                    yield return new WaitForSeconds(0.2f);
                    ApplyDamage(i, splashdam, 0, false, 0f, false, false);
                    
                }
            }
            // The volley keeps hitting the defender with a random truncated fraction of the
            // previous amount until it reaches 0, so 20 might run 12, 5, 0, and the last call
            // applies 0. Because damage ends at 0, a blade sweep can only follow when no volley
            // ran.
            if (volley && !evade) {
                float waitval = 0.3f;
                while (damage > 0) {
                    yield return new WaitForSeconds(waitval);
                    damage = (int)(Random.value * damage);
                    activeEffects.Add(effects.spawnEffect(51, new Vector3(actors[def].mini.transform.position.x, actors[def].mini.transform.position.y - 20f, 10f), false, true));
                    ApplyDamage(def, damage, 0, false, 0f, false, false);
                    
                }
            }
            // The sweep uses the circle's split, but it targets only actors exactly one unit from
            // the defender who are also within reach, and its effect always plays.
            if (bladeSweep && !evade && damage > 0) {
                int splashdam = damage / 2;
                List<int> actorList = new List<int>();
                for (int i = CombatRoster.Count-1; i >= 0; --i) {
        			if (actors[CombatRoster[i]].behavior == actors[def].behavior
        				&& CombatRoster[i] != def
        				&& (int)Gmath.Hyp(actors[def].position, actors[CombatRoster[i]].position) == 1
        				&& (int)Gmath.Hyp(actors[perp].position, actors[CombatRoster[i]].position) <= actors[perp].useReach
        				&& ClearPathBetween(actors[perp].position, actors[def].position, false)) {
        				actorList.Add(CombatRoster[i]);
        			}	
                }
                activeEffects.Add(effects.spawnEffect(50, new Vector3(actors[perp].mini.transform.position.x, actors[perp].mini.transform.position.y - 52f, 10f), false, true));
                gaudio.PlaySFX(44, 1f, 1.4f, 0.2f, 0f, 1);
                foreach (int i in actorList) {
                    yield return new WaitForSeconds(0.2f);
                    ApplyDamage(i, splashdam, 0, false, 0f, false, false);
                    
                }
            }
            // CheckForDeath is called repeatedly until it returns false.
            bool abd = true;
            while (abd) {
                abd = CheckForDeath();
            }
            yield return new WaitForSeconds(0.3f);
            if (reckless) {
                //Process Risk

                if (inCombat) {
                    // A reckless attack always adds at least 0.1 risk, since zero or negative
                    // totals are replaced with 0.1; risk is then clamped to 0..1.
                    if (riskIncrease <= 0f) {
                        riskIncrease = 0.1f;
                    }
                    a.risk = Mathf.Clamp(a.risk + riskIncrease, 0f, 1f);
                    // Below full risk, no EndCombatTurn call is made; the head of ActiveRoster is
                    // moved to the back instead, so [A,B,C] becomes [B,C,A].
                    if (a.risk < 1f) {
                        //Move to end of input queue
                        if (ActiveRoster.Count > 0) {
                            ActiveRoster.Add(ActiveRoster[0]);
                            ActiveRoster.RemoveAt(0);
                        }
                    }
                    else {
                        // Reaching full risk ends the turn. When whoseTurn is 3 or less, the
                        // Daredevil text is shown and XPBonus grows by 0.1 while below 1 and by
                        // 0.02 after that, so 0.95 becomes 1.05 and then 1.07.
                        if (whoseTurn <= 3) {
                            AddFloatingText("Daredevil!", a.position, Color.white, 2, 1.5f, 30, false);
                            if (XPBonus < 1f) {
                                XPBonus += 0.1f;
                            }
                            else {
                                XPBonus += 0.02f;
                            }
                        }
                        // The full-risk payoff is Defense, a Toughness heal of HPMax /
                        // actorOffset, and for actors sharing the behavior, an EnergyWave risk
                        // reset and a HealingAura heal for those within distance 1.
                        AddCondition(actors[whoseTurn], condition.Defense);
                        if (actors[whoseTurn].skills.Contains(skill.Toughness)) {
                            HealActor(whoseTurn, actors[whoseTurn].HPMax / actorOffset);
                            yield return new WaitForSeconds(0.3f);
                        }
						// i takes each actor index held in a snapshot of CombatRoster.
						foreach (int i in new List<int>(CombatRoster)) {
							if (actors[i].behavior != actors[whoseTurn].behavior) {
								continue;
							}
							
                            if (actors[whoseTurn].skills.Contains(skill.EnergyWave)) {
                                actors[i].risk = 0f;
                                if (ActiveRoster.Contains(i)) {
                                    activeEffects.Add(effects.spawnEffect(21, actors[i].mini.transform.position + new Vector3(0f, -30f, 0f), false, true));
                                    gaudio.PlaySFX(24, 0.8f, 1f, 0.2f, 0f, 1);
                                }
                            }
							
                            if ((int)Gmath.Hyp(actors[i].position, actors[whoseTurn].position) <= 1) {
                                if (actors[whoseTurn].skills.Contains(skill.HealingAura)) {
                                    HealActor(i, actors[i].HPMax / actorOffset);
                                    yield return new WaitForSeconds(0.3f);
                                }
                            }
						}
                        // ProcessSlip runs before EndCombatTurn in every branch that ends the
                        // turn.
                        ProcessSlip();
                        if (ActiveRoster.Count > 0) {
                            EndCombatTurn(ActiveRoster[0]);
                        }
                    }
                }
            }
            else {
                // A non-reckless attack in combat ends the turn straight away, with no change to
                // risk.
                if (inCombat) {
                    ProcessSlip();
                    if (ActiveRoster.Count > 0) {
                        EndCombatTurn(ActiveRoster[0]);
                    }
                }
            }

        }
        else {
            // A failed CheckRisk means no attack: the current actor gets Fumble and the turn ends.
            if (inCombat) {
                AddCondition(actors[whoseTurn], condition.Fumble);
                ProcessSlip();
                if (ActiveRoster.Count > 0) {
                    EndCombatTurn(ActiveRoster[0]);
                }
            }
        }
        
        yield return new WaitForSeconds(oneFrame);
        
        // Once ready is back, deaths are checked again and whoseTurn is read from the reordered
        // roster.
        ready = true;
        
        bool abod = true;
        while (abod) {
            abod = CheckForDeath();
        }
        
        //Turn establishment
        if (ActiveRoster.Count > 0) {
            whoseTurn = ActiveRoster[0];
        }
        

        // ProcessCannibalism runs last, after the turn is set.
        ProcessCannibalism();
	}
    
    /// <summary>
    /// Strikes a random actor: the passed def is replaced, that actor's HP is set to zero unless
    /// protected, and in combat the turn then ends with no risk check.
    /// </summary>
    IEnumerator ActionHadopelagia(int perp, int def, bool reckless) {
		RefreshRangeIndicator();
        
        bool inCombat = turnBase;

        ready = false;
		
		panelCursor.color = Color.clear;
		cursorFeedback.text = string.Empty;

        actor a = actors[perp];
		
        float riskIncrease = 0.3f;
        float riskDamage = 0f;
        
        string defname = string.Empty;
        // def is overwritten by a random index from 0 to 3, repeated until the actor there has a
        // non-empty name.
        while (defname == string.Empty) {
            def = Random.Range(0,1000) % 4;
            defname = actors[def].name;
        }
        
        AddFloatingText("Hadopelagia", actors[whoseTurn].position, Color.white, 2, 2f, -32, false);
        StartCoroutine(CameraShake(actorOffset, 2f));
        gaudio.PlaySFX(37, 0.67f, 0.32f, 0.1f, 0f, 1);

        activeEffects.Add(effects.spawnEffect(80, actors[perp].mini.transform.position, true, true));
        // Each light entry carries a life, a range of actorOffset, a color and a grid position,
        // and is queued in lightList.
        light burst = new light();
        burst.life = 2f;
        burst.range = actorOffset;
        burst.color = new Color32(200,200,255,255);
        burst.grid = actors[perp].position;
        lightList.Add(burst);
        yield return new WaitForSeconds(1f);
        
        Vector2 zoomTarget = new Vector2(actors[def].mini.transform.position.x, actors[def].mini.transform.position.y);
        StartCoroutine(ZoomTo(zoomTarget, 0.3f));
        yield return new WaitForSeconds(0.3f);

        activeEffects.Add(effects.spawnEffect(81, actors[def].mini.transform.position + new Vector3(0f, -48f, 0f), true, true));
        gaudio.PlaySFX(23, 1f, 0.42f, 0f, 0f, 1);
        yield return new WaitForSeconds(1f);
        
        burst = new light();
        burst.life = 2f;
        burst.range = actorOffset;
        burst.color = new Color32(160,160,255,255);
        burst.grid = actors[def].position;
        lightList.Add(burst);
        yield return new WaitForSeconds(0.3f);
        
        zoomTarget = new Vector2(actors[perp].mini.transform.position.x, actors[perp].mini.transform.position.y);
        StartCoroutine(ZoomTo(zoomTarget, 0.3f));

        StartCoroutine(CameraShake(40, 2f));
        gaudio.PlaySFX(255, 1f, 0.32f, 0.1f, 0f, 1);
        gaudio.PlaySFX(50, 1f, 1f, 0f, 0f, 1);

        yield return new WaitForSeconds(0.3f);

        activeEffects.Add(effects.spawnEffect(82, actors[perp].mini.transform.position, true, true));
        

        yield return new WaitForSeconds(0.5f);
        
        zoomTarget = new Vector2(actors[def].mini.transform.position.x, actors[def].mini.transform.position.y);
        StartCoroutine(ZoomTo(zoomTarget, 0.3f));
        activeEffects.Add(effects.spawnEffect(83, actors[def].mini.transform.position + new Vector3(0f, -48f, 0f), true, true));

        gaudio.PlaySFX(51, 0.8f, 1f, 0f, 0f, 1);
        
        yield return new WaitForSeconds(0.4f);
        
        Color32 oldAmbient = AmbientColor;
        Color32 redambient = new Color32(255,0,0,255);
        
        // Protection comes from one specific actor name or from a Lifeguard effect on the
        // accessory or armour; the weapon is not checked.
        bool actorProtected = false;
        if (actors[def].name == "Barrod") {
            actorProtected = true;
        }
        foreach (itemEffect ip in actors[def].accessory.effects) {
            if (ip.Power == ItPow.Lifeguard) {
                actorProtected = true;
            }
        }
        foreach (itemEffect ip in actors[def].armour.effects) {
            if (ip.Power == ItPow.Lifeguard) {
                actorProtected = true;
            }
        }
        // A defender wearing this named accessory loses it whether or not they are protected. The
        // party slot UI at the matching index 0 to 3 is cleared, and the item is dropped at an
        // offset of -3 to 2 on each axis, because the integer Random.Range excludes its maximum.
        if (actors[def].accessory.name == "Bond Token") {
            actors[def].accessory = new item();
            for (int i = 0; i < 4; i++) {
                if (actors[i].name == actors[def].name) {
                    sb[i].accessory.GetComponent<ItemSlotScript>().thisItem = new item();
                    sb[i].accessory.GetComponent<ItemSlotScript>().thisSprite.SetSprite(smallhammer);
                }
            }
            DropItem(GetItem("Bond Token"), new Point(actors[def].position.x + Random.Range(-3,3), actors[def].position.y + Random.Range(-3,3)));
            updateEquipment = true;
        }

        // The HP is set directly, without ApplyDamage, so none of the damage modifiers apply.
        if (!actorProtected) {
            actors[def].HP = 0;
        }
        else {
            AddFloatingText("Protected", actors[def].position, Color.white, 2, 2f, -32, false);
        }
        bool abd = true;
        while (abd) {
            abd = CheckForDeath();
        }
        
        // The ambient light flashes red and then fades back over about one second, as phase grows
        // by Time.deltaTime while each step waits oneFrame.
        AmbientColor = redambient;
        
        burst = new light();
        burst.life = 2f;
        burst.range = actorOffset;
        burst.color = new Color32(255,160,160,255);
        burst.grid = actors[def].position;
        lightList.Add(burst);
        
        StartCoroutine(CameraShake(40, 2f));
        
        yield return new WaitForSeconds(0.2f);
        
        for (float phase = 0f; phase < 1f; phase += Time.deltaTime) {
            AmbientColor = Color32.Lerp(redambient, oldAmbient, phase);
            yield return new WaitForSeconds(oneFrame);
        }
        
        // In combat this action always ends the turn.
        if (inCombat) {
            ProcessSlip();
            if (ActiveRoster.Count > 0) {
                EndCombatTurn(ActiveRoster[0]);
            }
        }
        
        yield return new WaitForSeconds(oneFrame);
        
        ready = true;
        
        abd = true;
        while (abd) {
            abd = CheckForDeath();
        }
        
        //Turn establishment
        if (ActiveRoster.Count > 0) {
            whoseTurn = ActiveRoster[0];
        }
        

        ProcessCannibalism();
    }
    
    /// <summary>
    /// Handles a wait: a reckless standby costs risk and moves the actor back in the queue, while a
    /// plain wait grants Defense and the turn-end heals.
    /// </summary>
    IEnumerator ActionWait(actor a, bool reckless) {
		RefreshRangeIndicator();
        
        bool inCombat = turnBase;

		panelCursor.color = Color.clear;
		cursorFeedback.text = string.Empty;

        // ready is cleared only when the waiting actor is the one whose turn it is.
        if (a.Equals(actors[whoseTurn])) {
            ready = false;
        }

        bool turnOkay = true;
        if (reckless) {
           turnOkay = CheckRisk(a);
        }
        if (turnOkay) {
            if (reckless) {
                
                AddFloatingText("Standby", a.position, Color.white, 2, 1.5f, 0, false);
                //Process Risk
                if (inCombat) {
                    // A standby always costs a flat 0.1 risk.
                    a.risk = Mathf.Clamp(a.risk + 0.1f, 0f, 1f);
                    
                    if (a.risk < 1f) {
                        //Move back in input queue
                        if (ActiveRoster.Count > 1) {
                            // Moves the head back one place, so [A,B,C] becomes [B,A,C]; with
                            // exactly two entries, index 2 is the end, giving [B,A].
                            ActiveRoster.Insert(2, ActiveRoster[0]);
                            ActiveRoster.RemoveAt(0);
                        }
                        else if (ActiveRoster.Count > 0) {
                            ActiveRoster.Add(ActiveRoster[0]);
                            ActiveRoster.RemoveAt(0);
                        }
                    }
                    else {
                        // Full risk gives only Defense and ends the turn, without the heals that a
                        // plain wait grants.
                        AddCondition(a, condition.Defense);
                        if (inCombat) {
                            ProcessSlip();
                            if (ActiveRoster.Count > 0) {
                                EndCombatTurn(ActiveRoster[0]);
                            }
                        }
                    }
                }
            }
            else {
                // Defense is added even out of combat; the heals and the turn end happen only in
                // combat.
                AddCondition(a, condition.Defense);
                if (inCombat) {
                    if (actors[whoseTurn].skills.Contains(skill.Toughness)) {
                        HealActor(whoseTurn, actors[whoseTurn].HPMax / actorOffset);
                        yield return new WaitForSeconds(0.3f);
                    }
                    
                    // Either Leviathan skill heals a quarter of HPMax with integer division, so 50
                    // heals 12, on top of any Toughness heal.
                    if (actors[whoseTurn].skills.Contains(skill.LeviathanArm) || actors[whoseTurn].skills.Contains(skill.Leviathan)) {
                        gaudio.PlaySFX(255, 0.67f, 0.34f, 0.1f, 0f, 1);
                        gaudio.PlaySFX(50, 1f, 1f, 0f, 0f, 1);
                        activeEffects.Add(effects.spawnEffect(78, actors[whoseTurn].mini.transform.position, true, true));
                        HealActor(whoseTurn, actors[whoseTurn].HPMax / 4);
                        yield return new WaitForSeconds(0.3f);
                    }

                    // EnergyWave and HealingAura work here the same way as in the full-risk branch
                    // of ActionThrash.
                    foreach (int i in new List<int>(CombatRoster)) {
                        if (actors[i].behavior != actors[whoseTurn].behavior) {
                            continue;
                        }
                        if (actors[whoseTurn].skills.Contains(skill.EnergyWave)) {
                            actors[i].risk = 0f;
                            if (ActiveRoster.Contains(i)) {
                                activeEffects.Add(effects.spawnEffect(21, actors[i].mini.transform.position + new Vector3(0f, -30f, 0f), false, true));
                                gaudio.PlaySFX(24, 0.8f, 1f, 0.2f, 0f, 1);
                            }
                        }
                        if ((int)Gmath.Hyp(actors[i].position, actors[whoseTurn].position) <= 1) {
                            if (actors[whoseTurn].skills.Contains(skill.HealingAura)) {
                                HealActor(i, actors[i].HPMax / actorOffset);
                                yield return new WaitForSeconds(0.3f);
                            }
                        }

                    }
                    ProcessSlip();
                    if (ActiveRoster.Count > 0) {
                        EndCombatTurn(ActiveRoster[0]);
                    }
                }
            }
            
        }
        else {
            // A failed CheckRisk gives the current actor Fumble and ends the turn.
            if (inCombat) {
                AddCondition(actors[whoseTurn], condition.Fumble);
                ProcessSlip();
                if (ActiveRoster.Count > 0) {
                    EndCombatTurn(ActiveRoster[0]);
                }
            }
        }
        yield return new WaitForSeconds(0.5f);
		// ready comes back when the waiting actor held the turn or the action began in combat.
		if (a.Equals(actors[whoseTurn]) || inCombat) {
			ready = true;
		}
        
        //Turn establishment
        if (ActiveRoster.Count > 0) {
            // whoseTurn follows the head of ActiveRoster after any reordering above.
            whoseTurn = ActiveRoster[0];
        }
        

        // Unlike the other two actions, this one reaches ProcessCannibalism without a
        // CheckForDeath loop.
        ProcessCannibalism();
	}
}
