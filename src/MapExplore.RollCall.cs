/*
 * Builds and maintains the actors on an exploration map, and handles several small map and HUD
 * helpers. RollCall fills `actors` in stages: the four party heroes from `Paging.page`, then one
 * actor per occupied cell of the 160x160 `activeFile.attendee` grid. It then sets levels, rolls
 * stats, copies saved stats and gear, applies stronghold settings and restores saved behaviours.
 * SetActorStatus recomputes an actor's reach, carry, move, light and HP drift from its base values
 * and equipped item effects, and drops pack items that no longer fit. The remaining methods lay
 * out a nine-slice arrow, create floating item sprites, toggle HUD buttons and particles, and
 * handle stronghold inventory clicks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using Random = UnityEngine.Random;

public partial class MapExplore : MonoBehaviour
{
	/// <summary>
	/// Later `i &lt; 4` checks treat the first four entries of `actors` as the party, which holds
	/// only when the list is empty on entry.
	/// </summary>
	void RollCall()
	{
				// `Paging.page.party` must hold at least four names.
				actors.Add(GetHero(Paging.page.party[0]));
		actors.Add(GetHero(Paging.page.party[1]));
		actors.Add(GetHero(Paging.page.party[2]));
		actors.Add(GetHero(Paging.page.party[3]));
		
		// With no saved heroes, four records are created from the current party at level 50 and
		// marked as played. Later lookups by name then find a record, and the level average below
		// never divides by zero.
		if (Paging.page.heroes == null || Paging.page.heroes.Count == 0)
		{
			if (Paging.page.heroes == null)
			{
				Paging.page.heroes = new List<SavedHero>();
			}
			for (int i = 0; i < 4; i++)
			{
				SavedHero added = new SavedHero();
				added.name = actors[i].name;
				added.level = 50;
				Paging.page.heroes.Add(added);
				if (!Paging.page.playedHeroes.Contains(added.name))
				{
					Paging.page.playedHeroes.Add(added.name);
				}
			}
		}
		
		// A party Greave whose saved trust passes `Gmath.CheckRange` against 2 and 3 is given the
		// crime "Traitor".
		for (int i = 0; i < 4; i++)
		{
			if (actors[i].name == "Greave")
			{
				foreach (SavedHero hero in Paging.page.heroes)
				{
					if (hero.name == "Greave")
					{
						if (Gmath.CheckRange(hero.trust, 2, 3))
						{
							actors[i].crime = "Traitor";
						}
					}
				}
			}
		}
		
		// Runs before any mini sprite is made below.
		LoadCustomMonsterSprites();

		// At this point only the four party actors exist. Named actors with a hero template keep
		// their own portrait. The others use portrait collection 11, with the index taken from the
		// last saved record carrying the same name.
		for (int i = 0; i < actors.Count; i++)
		{
			if (!Gmath.StringIsEmpty(actors[i].name))
			{
								if (HeroExists(actors[i].name) == true)
				{
					actors[i].position = FindValidSpace(new Point(activeFile.startX, activeFile.startY), false);
					actors[i].behavior = 0;
					int x = actors[i].position.x;
					int y = actors[i].position.y;
					Vector3 position = GetCoordsFromPoint(new Point(x, y), 10);
					actors[i].mini = sprite.MakeSprite("HeroMini", position, actors[i].portraitCollection, actors[i].portraitIndex, AmbientColor, 1);
					// The aura sits 30 units below the mini and is parented to it so it follows
					// the mini; its particles start hidden.
					if (actors[i].skills.Contains(skill.ViolentAura))
					{
						GameObject aura = effects.spawnEffect(EffectType.VioletOutlineMulti, actors[i].mini.transform.position + new Vector3(0, -30, 0), false, true);
						aura.transform.parent = actors[i].mini.transform;
						ToggleParticles(aura, false);
					}
				}
				else
				{
					actors[i].position = FindValidSpace(new Point(activeFile.startX, activeFile.startY), false);
										actors[i].portraitCollection = 11;
					foreach (SavedHero hero in Paging.page.heroes)
					{
						if (hero.name == actors[i].name)
						{
							actors[i].portraitIndex = hero.monsterSkin;
						}
					}
					actors[i].behavior = 0;
					int x = actors[i].position.x;
					int y = actors[i].position.y;
					Vector3 position = GetCoordsFromPoint(new Point(x, y), 10);
					actors[i].mini = sprite.MakeSprite("HeroMini", position, actors[i].portraitCollection, actors[i].portraitIndex, AmbientColor, 1);
					if (actors[i].skills.Contains(skill.ViolentAura))
					{
						GameObject aura = effects.spawnEffect(EffectType.VioletOutlineMulti, actors[i].mini.transform.position + new Vector3(0, -30, 0), false, true);
						aura.transform.parent = actors[i].mini.transform;
						ToggleParticles(aura, false);
					}
				}
				
				// When several saved records share a name, the last match sets the variant.
				foreach (SavedHero hero in Paging.page.heroes)
				{
					if (hero.name == actors[i].name)
					{
						actors[i].variationState = hero.variant;
					}
				}
			}
		}
		
		// `currSpot` counts attendees that are not roster files. It serves both as the index into
		// `MonsterVariantHoldover` and as their portrait index in collection 11.
		int currSpot = 0;
		// Each entry becomes a bare name without folder or extension, so it can be compared with
		// grid names and played heroes.
		string[] allMobs = Directory.GetFiles(Application.dataPath + "/../Roster");
		for (int i1 = 0; i1 < allMobs.Length; i1++)
		{
			// Keeps the file name and drops the last four characters, so every roster file name
			// must carry a four-character extension such as ".xml".
			allMobs[i1] = Path.GetFileName(allMobs[i1]);
			allMobs[i1] = allMobs[i1].Substring(0, allMobs[i1].Length - 4);
		}
		
		// The grid is scanned with y as the outer loop. This row order decides which attendee gets
		// which `currSpot`.
		for (int y = 0; y < 160; y++)
		{
			for (int x = 0; x < 160; x++)
			{
								// A "PCRandom" cell is cleared, then gets up to five random roster
								// picks. A pick is rejected if it was already played, already
								// stands on the grid, or is "Defendant". If all five are rejected,
								// the cell stays null and no actor is made. The Roster folder must
								// hold at least one file for the pick to index into.
								if (activeFile.attendee[x, y] == "PCRandom")
				{
					
					activeFile.attendee[x, y] = null;
					for (int i1 = 0; i1 < 5; i1++)
					{
												string chosen = allMobs[Random.Range(0, allMobs.Length)];
						bool flag = true;
						foreach(string similar in Paging.page.playedHeroes)
						{
							if (similar == chosen)
							{
								flag = false;
								break;
							}
						}
						string[,] attendee123 = activeFile.attendee;
						foreach (string text in attendee123)
						{
							if (text == chosen)
							{
								flag = false;
								break;
							}
						}
						if (chosen == "Defendant")
						{
							flag = false;
						}
						if (flag)
						{
							activeFile.attendee[x, y] = chosen;
							break;
						}

					}
				}
				
				// `isTroop` is true only when the attendee's name matches a roster file. Alignment
				// comes from the template named by the actor's crime.
				if (activeFile.attendee[x,y] != null)
				{
					actor modelActor = new actor();
					bool isTroop = false;
					foreach (string thisHero in allMobs)
					{
						if (activeFile.attendee[x, y] == thisHero)
						{
							isTroop = true;
							break;
						}
					}
					modelActor = GetHero(activeFile.attendee[x, y]);
					modelActor.alignment = GetHero(modelActor.crime).alignment;
					
					
					
					// Any exception while reading the holdover, such as running past its end, is
					// logged and gives variant 0.
					try
					{
						modelActor.variationState = MonsterVariantHoldover[currSpot];
					}
					catch
					{
						Debug.Log("A variation state for " + modelActor.name + "load has failed");
						modelActor.variationState = 0;
					}
					
					
					actors.Add(modelActor);
					Vector3 position = GetCoordsFromPoint(new Point(x, y), 10);
					actors[actors.Count - 1].position = new Point(x, y);
					// Roster troops keep their template portrait. Others are drawn from collection
					// 11 at `currSpot`; for example, the third non-roster attendee gets portrait
					// index 2 and `MonsterVariantHoldover[2]`.
					if (isTroop)
					{
						actors[actors.Count - 1].mini = sprite.MakeSprite("ActorMini", position, modelActor.portraitCollection, modelActor.portraitIndex, AmbientColor, 1);
					}
					else
					{
						actors[actors.Count - 1].mini = sprite.MakeSprite("ActorMini", position, 11, currSpot, AmbientColor, 1);
						actors[actors.Count - 1].portraitCollection = 11;
						actors[actors.Count - 1].portraitIndex = currSpot;
					}
					if (actors[actors.Count - 1].skills.Contains(skill.ViolentAura))
					{
						GameObject aura = effects.spawnEffect(EffectType.VioletOutlineMulti, actors[actors.Count - 1].mini.transform.position + new Vector3(0, -30, 0), false, true);
						aura.transform.parent = actors[actors.Count - 1].mini.transform;
						ToggleParticles(aura, false);
					}
					// Outside a stronghold, grid actors stay hidden unless their behaviour is 8.
					if (!isStronghold && actors[actors.Count - 1].behavior != 8)
					{
						actors[actors.Count - 1].mini.renderer.enabled = false;
					}
					if (!isTroop)
					{
						currSpot++;
					}
					
				}
				
			}
		}
		
						
		// Integer average of the saved hero levels. For example, levels 50, 48, 47 and 45 sum to
		// 190, giving 47.
		int overallLevel = 0;
		foreach (SavedHero hero in Paging.page.heroes)
		{
			overallLevel += (int)hero.level;
		}
		overallLevel /= Paging.page.heroes.Count;
		try
		{
			useThisLevel = overallLevel;
		}
		catch
		{
			useThisLevel = 50;
		}
		
		
		// A saved level for this location overrides the average; if several records match, the
		// last one wins. When none matches, a new record is stored with status 1 and the averaged
		// level.
		bool foundLocation = false;
		
		foreach (LocationPagingData loc in Paging.page.locationState)
		{
			if (loc.name == LevelToLoad)
			{
				useThisLevel = loc.level;
				foundLocation = true;
			}
		}
		
		if (foundLocation == false)
		{
			LocationPagingData valSet = new LocationPagingData();
			valSet.name = LevelToLoad;
			valSet.level = useThisLevel;
			valSet.status = 1;
			Paging.page.locationState.Add(valSet);
		}
		
						for (int i = 0; i < actors.Count; i++)
		{
			// Actors whose name equals their crime are passed to AssignNameToMonster.
			if (actors[i].name == actors[i].crime)
			{
				AssignNameToMonster(actors[i]);
			}
			actor valueHolder = actors[i];

			// Party members keep their saved level. Every other actor rolls near `useThisLevel`:
			// the integer `Random.Range(-2, 2)` gives -2 to 1, so 47 gives 45 to 48, clamped to
			// 1..50.
			if (i < 4)
			{
				for (int h = 0; h < Paging.page.heroes.Count; h++)
				{
					if (actors[i].name == Paging.page.heroes[h].name)
					{
						actors[i].level = Paging.page.heroes[h].level;
						break;
					}
				}
			}
			else
			{
				actors[i].level = (int)Mathf.Clamp(useThisLevel + Random.Range(-2, 2), 1, 50);
			}

						// `valueHolder` refers to the same object as `actors[i]`. Each point
						// raises one stat of each triple, so at level 47 there are 56 points, and
						// attack+defense+utility and force+guile+magic each end at 59.
						int points = 9 + (int)valueHolder.level;
			
			valueHolder.attack = 1;
			valueHolder.defense = 1;
			valueHolder.utility = 1;
			
			valueHolder.force = 1;
			valueHolder.guile = 1;
			valueHolder.magic = 1;
			
			while (points > 0)
			{
				int selection;

				// Each pass compares every stat's current share of its triple with its preferred
				// share from the `p` fields, both via PercentOf, and raises the stat that lags
				// furthest behind. For example, with preferences 2/1/1 and all stats at 1, attack
				// lags most and is raised.
				float oldAttack = PercentOf(valueHolder.attack, (valueHolder.attack + valueHolder.defense + valueHolder.utility));
				float oldAttackPreferred =
					PercentOf(valueHolder.pAttack, (valueHolder.pAttack + valueHolder.pDefense + valueHolder.pUtility));
				float attackDeviation = oldAttackPreferred - oldAttack;

				float oldDefense = PercentOf(valueHolder.defense, (valueHolder.attack + valueHolder.defense + valueHolder.utility));
				float oldDefensePreferred =
					PercentOf(valueHolder.pDefense, (valueHolder.pAttack + valueHolder.pDefense + valueHolder.pUtility));
				float defenseDeviation = oldDefensePreferred - oldDefense;

				float oldUtility = PercentOf(valueHolder.utility, (valueHolder.attack + valueHolder.defense + valueHolder.utility));
				float oldUtilityPreferred =
					PercentOf(valueHolder.pUtility, (valueHolder.pAttack + valueHolder.pDefense + valueHolder.pUtility));
				float utilityDeviation = oldUtilityPreferred - oldUtility;

				// Ties go to attack; defense needs a strictly larger lag than attack, and utility
				// needs one strictly larger than both others.
				selection = 0;
				if (defenseDeviation > attackDeviation)
				{
					selection = 1;
				}
				if (utilityDeviation > attackDeviation && utilityDeviation > defenseDeviation)
				{
					selection = 2;
				}

				switch (selection)
				{
					default:
						valueHolder.attack += 1;
						break;
					case 1:
						valueHolder.defense += 1;
						break;
					case 2:
						valueHolder.utility += 1;
						break;
				}

				float oldForce = PercentOf(valueHolder.force, (valueHolder.force + valueHolder.guile + valueHolder.magic));
				float oldForcePreferred =
					PercentOf(valueHolder.pForce, (valueHolder.pForce + valueHolder.pGuile + valueHolder.pMagic));
				float forceDeviation = oldForcePreferred - oldForce;

				float oldGuile = PercentOf(valueHolder.guile, (valueHolder.force + valueHolder.guile + valueHolder.magic));
				float oldGuilePreferred =
					PercentOf(valueHolder.pGuile, (valueHolder.pForce + valueHolder.pGuile + valueHolder.pMagic));
				float guileDeviation = oldGuilePreferred - oldGuile;

				float oldMagic = PercentOf(valueHolder.magic, (valueHolder.force + valueHolder.guile + valueHolder.magic));
				float oldMagicPreferred =
					PercentOf(valueHolder.pMagic, (valueHolder.pForce + valueHolder.pGuile + valueHolder.pMagic));
				float magicDeviation = oldMagicPreferred - oldMagic;

				// Same greedy choice for the force, guile and magic triple, with ties again
				// favouring the first stat.
				selection = 0;
				if (guileDeviation > forceDeviation)
				{
					selection = 1;
				}
				if (magicDeviation > forceDeviation && magicDeviation > guileDeviation)
				{
					selection = 2;
				}

				switch (selection)
				{
					default:
						valueHolder.force += 1;
						break;
					case 1:
						valueHolder.guile += 1;
						break;
					case 2:
						valueHolder.magic += 1;
						break;
				}

				points--;
			}
			
			


			// Saved stats replace the rolled ones for any actor other than Barrod whose record has
			// a nonzero attack.
			if (actors[i].name != "Barrod")
			{
				foreach(SavedHero value in Paging.page.heroes)
				{
					if (value.name == actors[i].name)
					{
						if (value.attack != 0)
						{
							actors[i].attack = value.attack;
							actors[i].defense = value.defense;
							actors[i].utility = value.utility;
							actors[i].force = value.force;
							actors[i].guile = value.guile;
							actors[i].magic = value.magic;
						}
					}
				}
			}
			
			// Defense and force count double. For example, 20/15/24 and 30/15/14 give
			// 20+30+24+60+15+14 = 163. HP starts full.
			valueHolder.HPMax = valueHolder.attack + (valueHolder.defense * 2) + valueHolder.utility +
									valueHolder.force * 2 + valueHolder.guile + valueHolder.magic;
			valueHolder.HP = valueHolder.HPMax;
			actors[i] = valueHolder;


			// Skills are assigned after stats are final. Alignment then comes from the actor's own
			// template, or from its crime's template when none exists.
			AssignSkills(i);

			if (HeroExists(actors[i].name))
			{
				actors[i].alignment = GetHero(actors[i].name).alignment;
			}
			else
			{
				actors[i].alignment = GetHero(actors[i].crime).alignment;
			}

			// Party gear comes from the matching saved record; inventory entries whose GetItem
			// throws are skipped.
			if (i < 4)
			{
				for (int h = 0; h < Paging.page.heroes.Count; h++)
				{
					if (actors[i].name == Paging.page.heroes[h].name)
					{
						actors[i].weapon = GetItem(Paging.page.heroes[h].weapon);
						actors[i].armour = GetItem(Paging.page.heroes[h].armour);
						actors[i].accessory = GetItem(Paging.page.heroes[h].accessory);
						actors[i].pack = new List<item>();

						foreach (string pack in Paging.page.heroes[h].inventory)
						{
							try
							{
								actors[i].pack.Add(GetItem(pack));
							}
							catch
							{
								
							}
						}

						break;
					}
				}
			}
		}
		
		
		// In a stronghold, actors from index 1 up that match a saved hero get their gear again,
		// without the try/catch used above. Their pack is padded with blank items to the slot
		// count. Behaviour becomes 3, or 4 when saved trust is at least 3.
		if (isStronghold)
		{
			for (int i = 1; i < actors.Count; i++)
			{
				for (int h = 0; h < Paging.page.heroes.Count; h++)
				{
					if (actors[i].name == Paging.page.heroes[h].name)
					{
						actors[i].weapon = GetItem(Paging.page.heroes[h].weapon);
						actors[i].armour = GetItem(Paging.page.heroes[h].armour);
						actors[i].accessory = GetItem(Paging.page.heroes[h].accessory);
						actors[i].pack = new List<item>();
						
						foreach (string pack in Paging.page.heroes[h].inventory)
						{
							actors[i].pack.Add(GetItem(pack));
						}

						// There are 2 base slots, plus 1 each for ExtraPockets, Mule and MagicBag;
						// PackMule forces 5, and the result is clamped to 2..5. For example,
						// ExtraPockets plus Mule gives 4 slots, so a one-item pack gains three
						// blanks.
						int maxSlots = 2;
						if (actors[i].skills.Contains(skill.ExtraPockets))
						{
							maxSlots += 1;
						}
						if (actors[i].skills.Contains(skill.Mule))
						{
							maxSlots += 1;
						}
						if (actors[i].skills.Contains(skill.MagicBag))
						{
							maxSlots += 1;
						}
						if (actors[i].skills.Contains(skill.PackMule))
						{
							maxSlots = 5;
						}
						
						maxSlots = (int)Mathf.Clamp(maxSlots, 2, 5);
						while (actors[i].pack.Count < maxSlots)
						{
							actors[i].pack.Add(new item());
						}
						
						actors[i].behavior = 3;
						foreach (SavedHero hero in Paging.page.heroes)
						{
							if (hero.name == actors[i].name)
							{
								if (hero.trust >= 3)
								{
									actors[i].behavior = 4;
								}
							}
						}

						break;
					}
				}
			}
		}

		updateEquipment = true;
		
		// Saved behaviours are reapplied to the first actor standing on each recorded cell. Only
		// the first matching location that has an attendee list is used.
		foreach (LocationPagingData load in Paging.page.locationState)
		{
			if (load.name == LevelToLoad)
			{
				if (load.attendeeList != null)
				{
					foreach (attendeePage variant in load.attendeeList)
					{
						for (int i = 0; i < actors.Count; i++)
						{
							actor valueHolder = actors[i];
							if (valueHolder.position.x == variant.position.x && valueHolder.position.y == variant.position.y)
							{
								actors[i].behavior = variant.behavior;
								break;
							}
						}
					}
					break;
				}
			}
		}
		
		// On repopulation, every actor with behaviour 7 or above is set to 8 and hidden.
		if (repop)
		{
			for (int i = 0; i < actors.Count; i++)
			{
				if (actors[i].behavior >= 7)
				{
					actors[i].behavior = 8;
					actors[i].mini.renderer.enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// The integer Random.Range excludes its upper bound, so this returns 1 to max; for example,
	/// max 6 gives 1 to 6.
	/// </summary>
	int RollDice(int max)
	{
		return Random.Range(0, max) + 1;
	}

	/// <summary>
	/// Flashes an effect on every floating item on the map and plays one sound.
	/// </summary>
	void SearchPing()
	{
		foreach (FloatingItem loose in activeFile.floatingList)
		{
			effects.spawnEffect(EffectType.RedMapFade, loose.position, false, true);
		}
		gaudio.PlaySFX(GSFX.MapClash, 1.3f, 1f, 0.3f);
	}

	/// <summary>
	/// Relies on the declaration order of `skill`. Bounds are checked from highest to lowest, so
	/// the first bound a skill exceeds picks its icon. A skill above ChainsArrow but not above
	/// ArrestArrow gets 141, and anything not above nopassageCry keeps 224.
	/// </summary>
	int SelectSkillIcon(skill sk)
	{
		int sprite = 224;
		if (sk > skill.CHEAT)
		{
			sprite = 172;
		}
		else if (sk > skill.JusticeCry)
		{
			sprite = 171;
		}
		else if (sk > skill.AssassinsShot)
		{
			sprite = 170;
		}
		else if (sk > skill.OblaysCall)
		{
			sprite = 156;
		}
		else if (sk > skill.PossessionOrb)
		{
			sprite = 142;
		}
		else if (sk > skill.CuresArrow)
		{
			sprite = 169;
		}
		else if (sk > skill.ArrestArrow)
		{
			sprite = 155;
		}
		else if (sk > skill.ChainsArrow)
		{
			sprite = 141;
		}
		else if (sk > skill.IronsCry)
		{
			sprite = 157;
		}
		else if (sk > skill.WhippingTail)
		{
			sprite = 154;
		}
		else if (sk > skill.nopassageCry)
		{
			sprite = 140;
		}

		return sprite;
	}

	/// <summary>
	/// `oldCarry` and `oldMove` are read before the reset so that later changes cover the whole
	/// recompute. Lucky and Unlucky are cleared here and re-added only by equipped items, so they
	/// last only while such an item is worn.
	/// </summary>
	void SetActorStatus(int index)
	{
				int oldCarry = actors[index].useCarry;
		int oldMove = actors[index].useMove;
		actors[index].useReach = actors[index].baseReach;
		actors[index].useCarry = actors[index].baseCarry;
		actors[index].useMove = actors[index].baseMove;
		
				actors[index].lightBoost = 0;
		actors[index].HPSlip = 0;
				for (int i = actors[index].conditions.Count - 1; i >= 0; i--)
		{
			switch (actors[index].conditions[i].thisCondition)
			{
				case condition.Lucky:
					ClearCondition(actors[index], condition.Lucky);
					break;
				case condition.Unlucky:
					ClearCondition(actors[index], condition.Unlucky);
					break;
			}
		}

		// Archer is applied before item effects, so a Reach item overrides it.
		if (actors[index].skills.Contains(skill.Archer))
		{
			actors[index].useReach = 5;
		}

		foreach (itemEffect it in actors[index].weapon.effects)
		{
			SetActorStatus_Switch(index, it);
		}
		foreach (itemEffect it in actors[index].armour.effects)
		{
			SetActorStatus_Switch(index, it);
		}
		foreach (itemEffect it in actors[index].accessory.effects)
		{
			SetActorStatus_Switch(index, it);
		}

		// Carry is clamped to 2..6. When it changes, items at slots at or beyond the new carry are
		// dropped at the actor's cell unless their index is 224. For example, carry falling from 4
		// to 3 drops a real item in slot 3. The HUD panel is then rebuilt.
		actors[index].useCarry = (int)Mathf.Clamp(actors[index].useCarry, 2, 6);
		if (oldCarry != actors[index].useCarry)
		{
			for (int i = (actors[index].pack.Count - 1); i >= 0; i--)
			{
				if (i >= actors[index].useCarry)
				{
					if (actors[index].pack[i].index != 224)
					{
						DropItem(actors[index].pack[i], actors[index].position);
						actors[index].pack.RemoveAt(i);
					}
				}
			}

			Destroy(backPanel.gameObject);
			CreateHudSprites();
		}

		// The move range is redrawn only for the actor whose turn it is.
		if (oldMove != actors[index].useMove)
		{
			if (index == whoseTurn)
			{
				DetermineRange(actors[whoseTurn].position, actors[whoseTurn].useMove);
			}
		}
	}

	/// <summary>
	/// Reach sets the value rather than adding to it, so the last Reach effect wins. Regeneration
	/// lowers `HPSlip` and Wasting raises it, so equal magnitudes cancel.
	/// </summary>
	void SetActorStatus_Switch(int index, itemEffect i)
	{
		switch (i.Power)
		{
			case ItPow.Lucky:
				AddCondition(actors[index], condition.Lucky);
				break;
			case ItPow.Unlucky:
				AddCondition(actors[index], condition.Unlucky);
				break;
			case ItPow.Reach:
				actors[index].useReach = 1 + i.magnitude;
				break;
			case ItPow.Regeneration:
				actors[index].HPSlip -= i.magnitude;
				break;
			case ItPow.Movement:
				actors[index].useMove += i.magnitude;
				break;
			case ItPow.Load:
				actors[index].useCarry += i.magnitude;
				break;
			case ItPow.Illumination:
				actors[index].lightBoost += i.magnitude;
				break;
			case ItPow.Wasting:
				actors[index].HPSlip += i.magnitude;
				break;
		}
	}

	/// <summary>
	/// Sets the camera target at depth 0.
	/// </summary>
	void SnapTo(Vector2 location)
	{
		trueCameraPosition = new Vector3(location.x, location.y, 0);
	}

	void Swap<T>(ref T a, ref T b)
	{
		var temp = a;
		a = b;
		b = temp;
	}

	/// <summary>
	/// Shows or hides each HUD icon and enables or disables its input components; null icons are
	/// skipped.
	/// </summary>
	void SwitchHudButtons(bool state)
	{
		if (followIcon != null)
		{
			followIcon.GetComponent<tk2dSprite>().renderer.enabled = state;
			followIcon.GetComponent<tk2dUIItem>().enabled = state;
			followIcon.GetComponent<tk2dButton>().enabled = state;
		}
		if (callIcon != null)
		{
			callIcon.GetComponent<tk2dSprite>().renderer.enabled = state;
			callIcon.GetComponent<tk2dUIItem>().enabled = state;
			callIcon.GetComponent<tk2dButton>().enabled = state;
		}
		if (searchIcon != null)
		{
			searchIcon.GetComponent<tk2dSprite>().renderer.enabled = state;
			searchIcon.GetComponent<tk2dUIItem>().enabled = state;
			searchIcon.GetComponent<tk2dButton>().enabled = state;
		}
		if (skillIcon != null)
		{
			skillIcon.GetComponent<tk2dSprite>().renderer.enabled = state;
			skillIcon.GetComponent<tk2dUIItem>().enabled = state;
			skillIcon.GetComponent<tk2dButton>().enabled = state;
		}
		if (exitIcon != null)
		{
			exitIcon.GetComponent<tk2dSprite>().renderer.enabled = state;
			exitIcon.GetComponent<tk2dUIItem>().enabled = state;
			exitIcon.GetComponent<tk2dButton>().enabled = state;
		}
	}

	/// <summary>
	/// With no state, every child particle renderer flips its own visibility; otherwise all of them
	/// are set to the given state.
	/// </summary>
	void ToggleParticles(GameObject go, bool? state = null)
	{
		ParticleSystem[] ps = go.GetComponentsInChildren<ParticleSystem>(); 
		for(int i = 0; i < ps.Length;++i)
		{
			if (state == null)
			{
				ps[i].renderer.enabled = !ps[i].renderer.enabled;
			}
			else
			{
				ps[i].renderer.enabled = (bool)state;
			}
		}
	}

	/// <summary>
	/// Restarts the sub-halo countdown at 0.1 and plays its sound.
	/// </summary>
	void TriggerSubHalo()
	{
		subHaloCountdown = 0.1f;
		gaudio.PlaySFX(GSFX.EncounterCorners, 0.3f, 1, 0.4f);
	}

	/// <summary>
	/// Lays out the arrow as a nine-slice box anchored to the camera's lower-left. Slice `rim` sits
	/// at column `rim % 3` and row `rim / 3`, 16 units apart. Middle pieces stretch by (dimension -
	/// 32) / 16, and the far column and row shift by dimension - 48. For example, a width of 80
	/// stretches the middle column 3x and moves the right column to 32 + 32 = 64. Null slices are
	/// skipped.
	/// </summary>
	void UpdateArrow(slicedSprite arrow)
	{
		float screenX, screenY;
		int rim;
		for (rim = 0; rim < 9; rim++)
		{
			screenX = cam.transform.position.x - screenhalf.x + 52.5f + (rim % 3) * 16;
			screenY = cam.transform.position.y - screenhalf.y + 42.5f + (rim / 3) * 16;

			if (arrow.sprites[rim] != null)
			{
				if (arrow.render)
				{
					arrow.sprites[rim].renderer.enabled = true;
					arrow.sprites[rim].color = arrow.color;
				}
				else
				{
					arrow.sprites[rim].renderer.enabled = false;
				}

				Vector3 displace = Vector3.zero;
				Vector3 scaler = new Vector3(1, 1, 1);
				switch (rim)
				{
					default:
						displace = new Vector3(0, 0, 0);
						scaler = new Vector3(1, 1, 1);
						break;
					case 1:
						displace = new Vector3(0, 0, 0);
						scaler = new Vector3((arrow.dimensions.x - 32) / 16, 1, 1);
						break;
					case 2:
						displace = new Vector3(arrow.dimensions.x - 48, 0, 0);
						scaler = new Vector3(1, 1, 1);
						break;
					case 3:
						displace = new Vector3(0, 0, 0);
						scaler = new Vector3(1, (arrow.dimensions.y - 32) / 16, 1);
						break;
					case 4:
						displace = new Vector3(0, 0, 0);
						scaler = new Vector3((arrow.dimensions.x - 32) / 16, (arrow.dimensions.y - 32) / 16, 1);
						break;
					case 5:
						displace = new Vector3(arrow.dimensions.x - 48, 0, 0);
						scaler = new Vector3(1, (arrow.dimensions.y - 32) / 16, 1);
						break;
					case 6:
						displace = new Vector3(0, arrow.dimensions.y - 48, 0);
						scaler = new Vector3(1, 1, 1);
						break;
					case 7:
						displace = new Vector3(0, arrow.dimensions.y - 48, 0);
						scaler = new Vector3((arrow.dimensions.x - 32) / 16, 1, 1);
						break;
					case 8:
						displace = new Vector3(arrow.dimensions.x - 48, arrow.dimensions.y - 48, 0);
						scaler = new Vector3(1, 1, 1);
						break;
				}
				arrow.sprites[rim].transform.position = new Vector3(screenX, screenY, 11) + displace;
				arrow.sprites[rim].transform.localScale = scaler;
			}
		}
	}
	
	/// <summary>
	/// Sprites are made only for items without one, so repeated calls create each sprite once. They
	/// use collection 7 at the item's index, offset from the cell's coordinates.
	/// </summary>
	void UpdateFloatingSprites()
	{
		Vector3 adjuster = new Vector3(0.5f, 10.5f, 0);
		foreach (FloatingItem i in activeFile.floatingList)
		{
			if (i.thisSprite == null)
			{
				Vector3 subposition = GetCoordsFromPoint(i.position, 10) + adjuster;
				i.thisSprite = sprite.MakeSprite(i.thisItem.name, subposition, 7, i.thisItem.index, Color.white, 1);
			}
		}
	}
	
	/// <summary>
	/// In inventory mode, a click that hits a mesh collider looks up its tk2dSprite in
	/// `peopleSlice`. A left click toggles the left selection and a right click toggles the right
	/// one. Either click clears that person from the other side, so no one is selected on both
	/// sides. Clicks are ignored while `whoahHoldIt` is set.
	/// </summary>
	void UpdateForStronghold()
	{
		if (inventoryManage)
		{
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
			{
				RaycastHit hit;
				if (!Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit))
				{
					return;
				}
				int selectorChoice = -1;
				MeshCollider meshCollider = hit.collider as MeshCollider;
				if (meshCollider == null)
				{
					return;
				}
				selectorChoice = Array.IndexOf(peopleSlice, meshCollider.GetComponent<tk2dSprite>());

				if (Input.GetMouseButtonDown(0) && selectorChoice >= 0 && !whoahHoldIt)
				{
					if (InvLeftside == selectorChoice)
					{
						InvLeftside = -1;
					}
					else
					{
						InvLeftside = selectorChoice;
					}

					if (InvRightside == selectorChoice)
					{
						InvRightside = -1;
					}

					gaudio.PlaySFX(GSFX.MapFade, 1, 1, 0.2f);
					UpdateInventoryManagement();
				}
				else if (Input.GetMouseButtonDown(1) && selectorChoice >= 0 && !whoahHoldIt)
				{
					if (InvRightside == selectorChoice)
					{
						InvRightside = -1;
					}
					else
					{
						InvRightside = selectorChoice;
					}

					if (InvLeftside == selectorChoice)
					{
						InvLeftside = -1;
					}

					gaudio.PlaySFX(GSFX.MapFade, 1, 1, 0.2f);
					UpdateInventoryManagement();
				}
			}

			// The panel also refreshes whenever the floating item's name changes, even without a
			// click.
			if (oldItemName != ItemFloatingScript.thisItem.name)
			{
				UpdateInventoryManagement();
			}
			oldItemName = ItemFloatingScript.thisItem.name;
		}
	}
}
