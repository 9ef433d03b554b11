/*
 * Runs the computer-controlled turn and several per-turn upkeep steps for the map battle.
 * ProcessAI picks one action name for the actor at whoseTurn, either through the Leviathan rules
 * or through a switch on intelligence, then starts the matching action coroutine and sets
 * actReckless. ProcessSlip applies the turn's percentage-based healing or damage and then calls
 * ProcessCannibalism, which heals Cannibal or Vampiric roster members once per raised
 * cannibalTrigger. The event helpers start the first enabled "immediate" or "start" event, looking
 * it up by the same index in eventsList and eventTriggers, so the two lists must stay aligned.
 * ProcessMagicalConditions lets conditions lapse at random, and RespecActor resets a character to
 * fixed starting stats and rebuilds the HUD.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MapExplore : MonoBehaviour {

	//=====================
	//PROCESS NON PLAYER CHARACTERS
	//=====================
	private void ProcessAI() {
		// Actor is computer controlled
		actor mActor = actors[whoseTurn];
		// Target index defaults to 0, so when no candidate wins a targeting loop, actors[0] is the
		// one acted on or moved toward.
		int tIndex = 0;
		string response = string.Empty;
		// Reach starts at the actor's useReach and is replaced later for Archer (5), blast
		// (actorOffset) and the Leviathan moves (2, 6, or 999).
		int cRange = mActor.useReach;
		bool impassioned = false;
		bool hesitate = false;
		// Hesitation threshold compared against RollDice(100); it is raised to 50 when any of the
		// first four actors with a non-empty name has Intimidating.
		int hCheck = 20;
		//Boss NPC and Leviathan--------------
		if (mActor.skills.Contains(skill.Leviathan) || mActor.skills.Contains(skill.LeviathanArm)) {
			hesitate = false;
			hCheck = 20;
			int lCheck = 1000;
			// Only indices 0 to 3 are scanned as targets. The nearest one with a clear path wins,
			// and on an equal distance the later one replaces it when RollDice(100) exceeds 50. If
			// no path is clear, lCheck stays 1000.
			for (int i = 0; i < 4; i++) {
				int hyp = (int)Gmath.Hyp(mActor.position, actors[i].position);
				if (ClearPathBetween(mActor.position, actors[i].position)) {
					if (hyp < lCheck) {
						lCheck = hyp;
						tIndex = i;
					} else if (hyp == lCheck && RollDice(100) > 50) {
						lCheck = hyp;
						tIndex = i;
					}
				}
			}
			// A Leviathan at full HP always opens with hadopelagia, and reach 999 keeps the range
			// check below from turning it into recover.
			if (mActor.HP == mActor.HPMax && mActor.skills.Contains(skill.Leviathan)) {
				response = "hadopelagia";
				cRange = 999;
			} else
			  if (lCheck <= 2) {
				response = "thrash";
				cRange = 2;
				if (CheckCondition(actors[tIndex], condition.Defense) && RollDice(100) < 50) {
					response = "surge";
					cRange = 6;
				}
			} else if (lCheck > 2 && lCheck <= 6) {
				response = "surge";
				cRange = 6;
			} else if (lCheck > 4) {
				response = "recover";
			}
			// Any earlier choice can be overridden: a Leviathan, though not a LeviathanArm,
			// switches to hadopelagia on a roll under 15.
			if (mActor.skills.Contains(skill.Leviathan) && RollDice(100) < 15) {
				response = "hadopelagia";
				cRange = 999;
			}
			string tName = string.Empty;
			if (response == "hadopelagia") {
				// Loops until it lands on an actor whose name is not empty; the index is taken
				// modulo 4, so it is always 0 to 3.
				while (tName == string.Empty) {
					tName = actors[UnityEngine.Random.Range(0, 1000) % 4].name;
				}
			}
			// A nearest clear target beyond the chosen reach means recover. With no clear path,
			// lCheck is 1000, which exceeds every reach except 999, so only hadopelagia survives.
			if (lCheck > cRange) {
				response = "recover";
			}
			// The actor is impassioned when Random.value exceeds risk. For example, risk 0.3 gives
			// about a 70% chance.
			if (UnityEngine.Random.value > mActor.risk) {
				impassioned = true;
			} else {
				impassioned = false;
			}
			// Recover and hadopelagia never run impassioned; the dispatcher below also passes
			// false to both.
			if (response == "recover" || response == "hadopelagia") {
				impassioned = false;
			}
			//----------------------------------
			//Normal NPC
		} else {
			// Only intelligence values 0, 1 and 2 are handled. Any other value leaves response
			// empty, so no coroutine starts and actReckless ends up false.
			switch (mActor.intelligence) {
				//Relentless (Witch)
				case 0: {
					hesitate = false;
					hCheck = 20;
					for (int i = 0; i < 4; i++) {
						if (actors[i].name != string.Empty && actors[i].skills.Contains(skill.Intimidating)) {
							hCheck = 50;
							break;
						}
					}
					bool defend = false;
					bool gotinjuries = false;
					// Scans every actor, itself included, for one at distance under 2 and below
					// half HP. Half uses integer division: HPMax 23 gives 11, so HP 10 counts.
					for (int m = 0; m < actors.Count; m++) {
						if (Gmath.Hyp(mActor.position, actors[m].position) < 2 && actors[m].HP < (actors[m].HPMax / 2)) {
							gotinjuries = true;
						}
					}
					// The defend decision is made here, but it is applied only after targeting,
					// where it overrides the chosen response.
					if ((mActor.skills.Contains(skill.HealingAura) && gotinjuries) || (mActor.HP < (mActor.HPMax / 2) && mActor.skills.Contains(skill.Toughness))) {
						if (Gmath.FlipCoin()) {
							defend = true;
						}
					}

					// Hesitation needs HP below a quarter of HPMax, using integer division (HPMax
					// 23 gives 5, so HP 4 or less), a roll at or under hCheck, and neither
					// Dauntless nor Boss. Breaking out skips targeting, and impassioned stays
					// false.
					if (mActor.HP < (mActor.HPMax / 4) && RollDice(100) <= hCheck && !mActor.skills.Contains(skill.Dauntless) && !mActor.skills.Contains(skill.Boss)) {
						hesitate = true;
					}
					if (hesitate == true) {
						response = "hesitate";
						break;
					}
					// Blasting is possible only with Arcus. It is ruled out when any roster member
					// with a different behavior sits at truncated distance exactly 1, or exactly 0
					// for Archmage.
					bool magCheck = mActor.skills.Contains(skill.Arcus);
					for (int x = 0; x < CombatRoster.Count; x++) {
						int cCheck = 1;
						if (mActor.skills.Contains(skill.Archmage)) {
							cCheck = 0;
						}
						int y = CombatRoster[x];
						if ((int)Gmath.Hyp(mActor.position, actors[y].position) == cCheck && mActor.behavior != actors[y].behavior) {
							magCheck = false;
						}
					}

					// With blasting possible, only targets with a clear path count. Otherwise the
					// nearest of actors 0 to 3 is taken regardless of path. Ties use the same
					// coin-like reroll as the Leviathan loop.
					int magCheck3 = 1000;
					if (magCheck == true) {
						for (int i = 0; i < 4; i++) {
							int hyp = (int)Gmath.Hyp(mActor.position, actors[i].position);
							if (ClearPathBetween(mActor.position, actors[i].position)) {
								if (hyp < magCheck3) {
									magCheck3 = hyp;
									tIndex = i;
								} else if (hyp == magCheck3 && RollDice(100) > 50) {
									magCheck3 = hyp;
									tIndex = i;
								}
							}
						}
					} else {
						for (int i = 0; i < 4; i++) {
							int hyp = (int)Gmath.Hyp(mActor.position, actors[i].position);
							if (hyp < magCheck3) {
								magCheck3 = hyp;
								tIndex = i;
							} else if (hyp == magCheck3 && RollDice(100) > 50) {
								magCheck3 = hyp;
								tIndex = i;
							}
						}
					}
					if (mActor.skills.Contains(skill.Archer)) {
						cRange = 5;
					}
					// A clear path within reach gives fight, except that Archmage never fights
					// here. A clear path out of reach gives blast when possible and within
					// actorOffset, otherwise move. A blocked path gives defend only for a wounded
					// HealingAura actor; everything else moves.
					if (ClearPathBetween(mActor.position, actors[tIndex].position)) {
						if (magCheck3 <= cRange && mActor.skills.Contains(skill.Archmage) == false) {
							response = "fight";
						} else {
							if (magCheck == true && magCheck3 <= actorOffset) {
								response = "blast";
								cRange = actorOffset;
							} else {
								response = "move";
							}
						}
					} else {
						if (mActor.HP < mActor.HPMax) {
							if (mActor.skills.Contains(skill.HealingAura)) {
								response = "defend";
							} else {
								response = "move";
							}
						} else {
							response = "move";
						}
					}
					if (UnityEngine.Random.value > mActor.risk) {
						impassioned = true;
					} else {
						impassioned = false;
					}
					// The earlier defend flag wins over the targeting result and always clears
					// impassioned.
					if (defend == true) {
						response = "defend";
						impassioned = false;
					}
					break;
				}
				//Aggressive
				case 1: {
					hesitate = false;
					hCheck = 20;
					for (int i = 0; i < 4; i++) {
						if (actors[i].name != string.Empty && actors[i].skills.Contains(skill.Intimidating)) {
							hCheck = 50;
							break;
						}
					}
					if (mActor.HP < (mActor.HPMax / 4) && RollDice(100) <= hCheck && !mActor.skills.Contains(skill.Dauntless) && !mActor.skills.Contains(skill.Boss)) {
						hesitate = true;
					}
					if (hesitate == true) {
						response = "hesitate";
						break;
					}
					bool magCheck = mActor.skills.Contains(skill.Arcus);
					for (int x = 0; x < CombatRoster.Count; x++) {
						int cCheck = 1;
						if (mActor.skills.Contains(skill.Archmage)) {
							cCheck = 0;
						}
						int y = CombatRoster[x];
						if ((int)Gmath.Hyp(mActor.position, actors[y].position) == cCheck && mActor.behavior != actors[y].behavior) {
							magCheck = false;
						}
					}

					int magCheck3 = 1000;
					if (magCheck == true) {
						for (int i = 0; i < 4; i++) {
							int hyp = (int)Gmath.Hyp(mActor.position, actors[i].position);
							if (ClearPathBetween(mActor.position, actors[i].position)) {
								if (hyp < magCheck3) {
									magCheck3 = hyp;
									tIndex = i;
								} else if (hyp == magCheck3 && RollDice(100) > 50) {
									magCheck3 = hyp;
									tIndex = i;
								}
							}
						}
					} else {
						for (int i = 0; i < 4; i++) {
							int hyp = (int)Gmath.Hyp(mActor.position, actors[i].position);
							if (hyp < magCheck3) {
								magCheck3 = hyp;
								tIndex = i;
							} else if (hyp == magCheck3 && RollDice(100) > 50) {
								magCheck3 = hyp;
								tIndex = i;
							}
						}
					}
					if (mActor.skills.Contains(skill.Archer)) {
						cRange = 5;
					}
					if (ClearPathBetween(mActor.position, actors[tIndex].position)) {
						if (magCheck3 <= cRange && mActor.skills.Contains(skill.Archmage) == false) {
							response = "fight";
						} else {
							if (magCheck == true && magCheck3 <= actorOffset) {
								response = "blast";
								cRange = actorOffset;
							} else {
								response = "move";
							}
						}
					} else {
						if (mActor.HP < mActor.HPMax) {
							if (mActor.skills.Contains(skill.HealingAura)) {
								response = "defend";
							} else {
								response = "move";
							}
						} else {
							response = "move";
						}
					}
					// Aggressive actors roll nothing: they are impassioned exactly when risk is 0
					// or below.
					if (mActor.risk > 0f) {
						impassioned = false;
					} else {
						impassioned = true;
					}
					break;
				}
				//Intelligent
				case 2: {
					hesitate = false;
					hCheck = 20;
					for (int i = 0; i < 4; i++) {
						if (actors[i].name != string.Empty && actors[i].skills.Contains(skill.Intimidating)) {
							hCheck = 50;
							break;
						}
					}
					if (mActor.HP < (mActor.HPMax / 4) && RollDice(100) <= hCheck && !mActor.skills.Contains(skill.Dauntless) && !mActor.skills.Contains(skill.Boss)) {
						hesitate = true;
					}
					if (hesitate == true) {
						response = "hesitate";
						break;
					}
					bool magCheck = mActor.skills.Contains(skill.Arcus);
					for (int x = 0; x < CombatRoster.Count; x++) {
						int cCheck = 1;
						if (mActor.skills.Contains(skill.Archmage)) {
							cCheck = 0;
						}
						int y = CombatRoster[x];
						if ((int)Gmath.Hyp(mActor.position, actors[y].position) == cCheck && mActor.behavior != actors[y].behavior) {
							magCheck = false;
						}
					}

					int magCheck3 = 1000;
					if (magCheck == true) {
						for (int i = 0; i < 4; i++) {
							int hyp = (int)Gmath.Hyp(mActor.position, actors[i].position);
							if (ClearPathBetween(mActor.position, actors[i].position)) {
								if (hyp < magCheck3) {
									magCheck3 = hyp;
									tIndex = i;
								} else if (hyp == magCheck3 && RollDice(100) > 50) {
									magCheck3 = hyp;
									tIndex = i;
								}
							}
						}
					} else {
						for (int i = 0; i < 4; i++) {
							int hyp = (int)Gmath.Hyp(mActor.position, actors[i].position);
							if (hyp < magCheck3) {
								magCheck3 = hyp;
								tIndex = i;
							} else if (hyp == magCheck3 && RollDice(100) > 50) {
								magCheck3 = hyp;
								tIndex = i;
							}
						}
					}
					if (mActor.skills.Contains(skill.Archer)) {
						cRange = 5;
					}
					if (ClearPathBetween(mActor.position, actors[tIndex].position)) {
						if (magCheck3 <= cRange && mActor.skills.Contains(skill.Archmage) == false) {
							response = "fight";
						} else {
							if (magCheck == true && magCheck3 <= actorOffset) {
								response = "blast";
								cRange = actorOffset;
							} else {
								response = "move";
							}
						}
					} else {
						if (mActor.HP < mActor.HPMax) {
							if (mActor.skills.Contains(skill.HealingAura)) {
								response = "defend";
							} else {
								response = "move";
							}
						} else {
							response = "move";
						}
					}
					// Intelligent actors are always impassioned unless they hesitated.
					impassioned = true;
					break;
				}
			}
		}

		//Auto AI Battle Decider
		if (response == "blast") {
			StartCoroutine(ActionBlast(whoseTurn, tIndex, impassioned));
		} else
		  if (response == "fight") {
			StartCoroutine(ActionFight(whoseTurn, tIndex, impassioned));
		} else
		  if (response == "move") {
			StartCoroutine(ActionMove(actors[whoseTurn], actors[tIndex].position, impassioned));
		} else
		  if (response == "hesitate") {
			StartCoroutine(ActionHesitate(actors[whoseTurn]));
		} else
		  if (response == "defend") {
			StartCoroutine(ActionWait(actors[whoseTurn], impassioned));
		} else
		  if (response == "thrash") {
			StartCoroutine(ActionThrash(whoseTurn, tIndex, impassioned));
		} else
		  if (response == "surge") {
			StartCoroutine(ActionSurge(whoseTurn, tIndex, impassioned));
		} else if (response == "recover") {
			StartCoroutine(ActionWait(actors[whoseTurn], false));
		} else
		  if (response == "hadopelagia") {
			StartCoroutine(ActionHadopelagia(whoseTurn, tIndex, false));
		}

		// actReckless is set only after the coroutine has started, and Unity runs a started
		// coroutine up to its first yield at once. Code before that yield therefore sees the
		// previous turn's value.
		if (impassioned == true) {
			actReckless = true;
		} else {
			actReckless = false;
		}
	}

	//=======================
	//===PROCESS CANNIBALISM
	//=======================
	private void ProcessCannibalism() {
		// Each matching roster member heals HPMax / actorOffset, using integer division. The
		// trigger is cleared whether or not anyone healed, so each raise of cannibalTrigger yields
		// at most one heal.
		if (CombatRoster.Count > 0 && cannibalTrigger == true) {
			for (int i = 0; i < CombatRoster.Count; i++) {
				int index = CombatRoster[i];
				if (actors[index].skills.Contains(skill.Cannibal) || actors[index].skills.Contains(skill.Vampiric)) {
					HealActor(index, (actors[index].HPMax / actorOffset));
					if (Paging.cfg.textStatusUpdate) {
						AddFloatingText("Cannibal", actors[index].position, Color.white, 1, 1.5f);
					}
				}
			}
		}
		cannibalTrigger = false;
	}

	//=====================
	//===PROCESS IMMEDIATE
	//=====================
	private IEnumerator ProcessImmediateEvents() {
		// Only the first enabled event named "immediate" (in any letter case) is started. It
		// becomes invisible and touch-only before ProcessEvent runs with the eventTriggers entry
		// at the same index.
		for (int i = 0; i < activeFile.eventsList.Count; i++) {
			if (activeFile.eventsList[i].name.ToLower() == ("immediate") && activeFile.eventsList[i].enabled == true) {
				activeFile.eventsList[i].invisible = true;
				activeFile.eventsList[i].mustTouch = true;
				activeFile.eventsList[i].stepOn = false;
				StartCoroutine(ProcessEvent(eventTriggers[i].command, i));
				break;
			}
		}
		// Always waits oneFrame seconds before finishing, whether or not an event was found.
		yield return new WaitForSeconds(oneFrame);
	}

	//==================
	//===PROCESS START
	//==================
	private void ProcessStartingEvents() {
		for (int i = 0; i < activeFile.eventsList.Count; i++) {
			if (activeFile.eventsList[i].name.ToLower() == ("start") && activeFile.eventsList[i].enabled == true) {
				activeFile.eventsList[i].invisible = true;
				activeFile.eventsList[i].mustTouch = true;
				activeFile.eventsList[i].stepOn = false;
				StartCoroutine(ProcessEvent(eventTriggers[i].command, i));
				break;
			}
		}
		// These flags change even when no start event exists, so the start phase counts as done
		// either way.
		triggerStart = false;
		startEventProcessing = true;
	}

	//===============================================
	//===PROCESS MAGICAL SPELLS RANDOMLY FADE AWAY ==
	//===============================================
	private void ProcessMagicalConditions(actor cActor) {
		// Each listed condition lapses independently on a RollDice(100) result under 20, so
		// several can end in one call.
		if(CheckCondition(cActor, condition.Daze) && RollDice(100) < 20) {
			ClearCondition(cActor, condition.Daze);
		}
		if (CheckCondition(cActor, condition.Pain) && RollDice(100) < 20) {
			ClearCondition(cActor, condition.Pain);
		}
		if (CheckCondition(cActor, condition.Nexus) && RollDice(100) < 20) {
			ClearCondition(cActor, condition.Nexus);
		}
		if (CheckCondition(cActor, condition.Poison) && RollDice(100) < 20) {
			ClearCondition(cActor, condition.Poison);
		}
		if (CheckCondition(cActor, condition.Entangle) && RollDice(100) < 20) {
			ClearCondition(cActor, condition.Entangle);
		}
		if (CheckCondition(cActor, condition.Grace) && RollDice(100) < 20) {
			ClearCondition(cActor, condition.Grace);
		}
		if (CheckCondition(cActor, condition.Rage) && RollDice(100) < 20) {
			ClearCondition(cActor, condition.Rage);
		}
		if (CheckCondition(cActor, condition.Focus) && RollDice(100) < 20) {
			ClearCondition(cActor, condition.Focus);
		}
		if (CheckCondition(cActor, condition.Shadowcloak) && RollDice(100) < 20) {
			ClearCondition(cActor, condition.Shadowcloak);
		}
		if (CheckCondition(cActor, condition.Vigor) && RollDice(100) < 20) {
			ClearCondition(cActor, condition.Vigor);
		}
		// special quest conditions here
		if ((Paging.page.playedHeroes.Contains("GrowingAStone".ToLower()))&& (cActor.name == actors[0].name)) {
			AddCondition(cActor, condition.Pain);
		}
	}

	//==============================================
	//===PROCESS SLIP HEALING AND DAMAGE OVER TIME ==
	//==============================================
	private void ProcessSlip() {
		// healAmount is a percentage of HPMax: HPSlip, plus actorOffset under Poison, minus
		// actorOffset with Regeneration, minus 1 with Impassioned.
		int healAmount = actors[whoseTurn].HPSlip;
		if (CheckCondition(actors[whoseTurn], condition.Poison)) {
			healAmount += actorOffset;
		}
		if (actors[whoseTurn].skills.Contains(skill.Regeneration)) {
			healAmount -= actorOffset;
		}
		if (actors[whoseTurn].skills.Contains(skill.Impassioned)) {
			healAmount -= 1;
		}
		// The product is truncated, and any nonzero percentage is forced to at least one point.
		// Example: HPMax 23 and healAmount 2 give 0.46, then 0, then 1; healAmount -3 gives -1.
		int healCount = (int)(actors[whoseTurn].HPMax * (healAmount / 100f));
		if (healAmount < 0 && healCount == 0) {
			healCount--;
		}
		if (healAmount > 0 && healCount == 0) {
			healCount++;
		}
		string cString = string.Empty;
		// A negative percentage subtracts a negative count, which raises HP clamped to HPMax.
		// Example: HP 20 and healCount -2 give 22. At full HP, HP is unchanged and the text is
		// blank, and reaching the cap shows "Max".
		if (healAmount < 0) {
			int target = whoseTurn;
			cString = Mathf.Abs(healCount).ToString();
			if (actors[target].HP == actors[whoseTurn].HPMax) {
				if (actors[target].HP == actors[whoseTurn].HPMax) {
					cString = string.Empty;
				}
			} else {
				actors[target].HP = Mathf.Clamp(actors[target].HP - healCount, 0, actors[target].HPMax);
				if (actors[target].HP == actors[target].HPMax) {
					cString = "Max";
				}
			}
			gaudio.PlaySFX(23);
			AddFloatingText(cString, actors[whoseTurn].position, healingColor, 2, 1.5f);
		} else if (healAmount > 0) {
			actors[whoseTurn].HP = Mathf.Clamp(actors[whoseTurn].HP - healCount, 0, actors[whoseTurn].HPMax);
			gaudio.PlaySFX(14, 0.8f, 1.8f, 0.4f);
			cString = Mathf.Abs(healCount).ToString();
			AddFloatingText(cString, actors[whoseTurn].position, Color.red, 2, 1.5f);
			if (actors[whoseTurn].HP <= 0) {
				while (CheckForDeath()) { }
			}
		}
		// Runs after every slip pass so kills made here can trigger cannibal healing.
		ProcessCannibalism();
	}

	/// <summary>
	/// Swaps the range indicator for a fresh empty GameObject after destroying the old one.
	/// </summary>
	private void RefreshRangeIndicator() {
		if (RangeIndicator.gameObject != null) {
			Destroy(RangeIndicator.gameObject);
		}
		RangeIndicator = new GameObject();
	}

	//==========================
	//===RESPEC CHOSEN CHARACTER
	//==========================
	private void RespecActor(int index) {
		// Resets to fixed first-level values with an empty skill list. Current HP is set to the
		// new HPMax of 23.
		actors[index].level = 1f;
		actors[index].skills = new List<skill>();
		actors[index].HPMax = 23;
		actors[index].HP = 23;
		actors[index].baseMove = 6;
		actors[index].baseCarry = 2;
		actors[index].useCarry = 2;
		actors[index].attack = 1;
		actors[index].defense = 1;
		actors[index].utility = 1;
		actors[index].force = 1;
		actors[index].guile = 1;
		actors[index].magic = 1;
		// Every hero entry whose name matches is raised to a trust of at least 2; higher trust is
		// kept.
		for (int i = 0; i < Paging.page.heroes.Count; i++) {
			if (Paging.page.heroes[i].name == actors[index].name && Paging.page.heroes[i].trust < 2f) {
				Paging.page.heroes[i].trust = 2f;
			}
		}
		// The HUD is rebuilt from scratch so it reflects the reset stats.
		Destroy(backPanel.gameObject);
		CreateHudSprites();
	}
}
