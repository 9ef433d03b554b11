/*
 * Handles per-frame input and display on the exploration map. UpdateForMovement turns the mouse
 * position into a diamond-grid cell and recolours the cursor over it. It then routes keys and
 * clicks into coroutines for waiting, moving, fighting, talking, shops, events and picking up or
 * dropping the held item, and starts Think when an index of 4 or more holds the turn.
 * UpdateMoodRing picks an accessory sprite from a hero's trust, and UpdateOcclusion fades walls
 * near the current actor. UpdateServicesList destroys and rebuilds the service picker each call.
 * Almost everything reads actors[whoseTurn], so whoseTurn must index a valid actor before any of
 * these run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class MapExplore : MonoBehaviour
{
	#region Handler

	void UpdateForMovement()
	{
		if (LevelToLoad == "The Stocks of Lukatt")
		{
			if (firstLevelHelp == null)
			{
				// Created once, the first time this level updates. Parenting it to the camera
				// keeps it fixed on screen. Its placeholder text is replaced later in the same
				// call.
				firstLevelHelp = PGUI.MakeLabel("FLH", cam.transform.position + new Vector3(0f, -260f, 1f), "FISH", 2, 1000, true, TextAnchor.MiddleCenter);
				firstLevelHelp.alignment = TextAlignment.Center;
				firstLevelHelp.transform.parent = cam.transform;
			}
			if (turnBase && ready && whoseTurn <= 1)
			{
				if (actors[whoseTurn].risk == 0f)
				{
					firstLevelHelp.text = "Risk Zero! Hold SHIFT when acting for an extra turn!";
				}
				else
				{
					// Risk is a fraction shown as a truncated percentage; for example, 0.375
					// becomes "Risk 37%".
					firstLevelHelp.text = "Risk " + ((int)(actors[whoseTurn].risk * 100f)) + "%! Hold SHIFT to attempt another extra turn or release SHIFT for a safe action!";
				}
			}
			else
			{
				firstLevelHelp.text = "Press and Hold F1 for general help";
			}
		}

		// A map cell is a 2:1 diamond, 8*actorOffset wide and 4*actorOffset tall.
		Vector2 cell = new Vector2(actorOffset * 8f, actorOffset * 4f);
		// Builds a map-space point: the camera's local position plus the mouse offset from the
		// screen centre. Y is subtracted because screen y grows upward.
		Vector2 pinch = new Vector2(cam.transform.localPosition.x - (Screen.width / 2) + Input.mousePosition.x, cam.transform.localPosition.y + (Screen.height / 2) - Input.mousePosition.y);

		Point P = mapC;
		// Inverse of the diamond projection. With actorOffset 4 the cell is (32,16), and pinch
		// (32,16) gives x = floor(1+1) = 2 and y = floor(1-1) = 0. Projecting back with ((x-y)*16,
		// (x+y)*8) returns (32,16).
		mapC = new Point(Mathf.FloorToInt(pinch.x / cell.x + pinch.y / cell.y), Mathf.FloorToInt(pinch.y / cell.y - pinch.x / cell.x));
		// The distance is truncated to an int, so every range test below compares whole cells.
		int dist = (int)Gmath.Hyp(mapC, actors[whoseTurn].position);
		bool inRange = dist <= actors[whoseTurn].baseReach;
		// With Telekinetic, the range used for doors, events and floating items below is baseMove
		// instead of baseReach.
		if (actors[whoseTurn].skills.Contains(skill.Telekinetic))
		{
			inRange = dist <= actors[whoseTurn].baseMove;
		}

		// The cursor, line-of-sight preview, colour and feedback text are refreshed only when the
		// hovered cell differs from the previous frame's cell, which is saved in P.
		if (!mapC.Equals(P))
		{
			pinch = new Vector2((mapC.x - mapC.y) * (cell.x / 2), (mapC.x + mapC.y) * (cell.y / 2));
			panelCursor.transform.position = GetCoordsFromPoint(new Point(mapC.x, mapC.y), 6f) + new Vector3(0f, -3f, 0f);

			if (conMode == consoleMode.ShowLOS)
			{
				ClearPathBetween(actors[whoseTurn].position, mapC, true);
			}

			// Cursor colour rules: clear for indices above 3, green within baseReach (Telekinetic
			// is ignored here), blue inside operationRange outside a stronghold, otherwise orange.
			Color panelCol = new Color();
			if (whoseTurn > 3)
			{
				panelCol = Color.clear;
			}
			else if (dist <= actors[whoseTurn].baseReach)
			{
				panelCol = new Color(0.6f, 1f, 0.8f, 1f);
			}
			else if (!isStronghold && operationRange.Contains(mapC))
			{
				panelCol = new Color(0.6f, 0.8f, 1f, 1f);
			}
			else
			{
				panelCol = new Color(1f, 0.8f, 0.6f, 1f);
			}
			panelCursor.color = panelCol;

			GetFeedbackText();
		}

		// Space recentres the camera on the current actor's figure.
		if (ready && whoseTurn <= 3 && Input.GetKeyDown(KeyCode.Space) && !suspend)
		{
			AlertForTurn();
			StartCoroutine(ZoomTo((Vector2)actors[whoseTurn].mini.transform.position, 0.25f));
		}

		// Player input is read only when ready is set, the current actor has behavior 0 and no
		// priority GUI is open.
		if (ready && actors[whoseTurn].behavior == 0 && priorityGui.Count == 0)
		{
			Ray ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			// A raycast hit means the pointer is over a collider. The map click handling below
			// then does nothing, so clicks on those objects do not also act on the map.
			bool rayhit = Physics.Raycast(ray, out hit);

			if (Input.GetKeyDown(KeyCode.K) || Input.GetKeyDown(KeyCode.B))
			{
				if (!baseManage && !inventoryManage && priorityGui.Count == 0)
				{
					showSkills = !showSkills;
					gaudio.PlaySFX(2, 1f, 1f, 0.3f, 0f, 1);
				}
			}
			if (Input.GetKeyDown(KeyCode.R))
			{
				SearchPing();
			}

			// Clicks in the bottom 135 pixels of the screen, or while skills, inventory, base
			// management or an event is open, are ignored here.
			if (Input.mousePosition.y > 135f && !rayhit && !showSkills && !inventoryManage && !baseManage && !eventing)
			{
				if (Input.GetMouseButtonUp(1) && !whoahHoldIt)
				{
					if (turnBase && mapC.Equals(actors[whoseTurn].position))
					{
						/// WAIT

						bool droppin = true;
						// Waiting is skipped when a floating item lies on the actor's own tile.
						// The same right click then reaches the pickup code further down.
						foreach (FloatingItem lost in activeFile.floatingList)
						{
							if (lost.position.x == mapC.x && lost.position.y == mapC.y)
							{
								droppin = false;
								break;
							}
						}
						if (droppin)
						{
							ready = false;
							StartCoroutine(ActionWait(actors[whoseTurn], actReckless));
						}
					}
					else
					{
						#region Behavioral Stuff
						// FIND TILE OPTIONS
						for (int ii=0; ii<actors.Count; ii++)
						{
							// Scans for an actor on the clicked cell, skipping behaviors 7 and 8.
							// Each branch ends in break, so only the first actor there is handled.
							if (actors[ii].position.Equals(mapC) && actors[ii].behavior != 7 && actors[ii].behavior != 8)
							{
								// Path from the target back to the current actor. The attack
								// branches also require the reverse path to be clear.
								bool lineOK = ClearPathBetween(actors[ii].position, actors[whoseTurn].position, false);

								// A reckless click on an actor with behavior above 1 (other than
								// 50) is treated as an attack, whatever that actor's disposition.
								if (actReckless && actors[ii].behavior > 1 && actors[ii].behavior != 50)
								{
									// Blasting needs Arcus. It is then cancelled if any roster
									// actor with a different behavior is exactly at distance 1
									// from the current actor, or at distance 0 with Archmage.
									bool canBlast = actors[whoseTurn].skills.Contains(skill.Arcus);
									foreach (int jj in CombatRoster)
									{
										int scope = 1;
										if (actors[whoseTurn].skills.Contains(skill.Archmage))
										{
											scope = 0;
										}
										if ((int)Gmath.Hyp(actors[whoseTurn].position, actors[jj].position) == scope && actors[whoseTurn].behavior != actors[jj].behavior)
										{
											canBlast = false;
										}
									}

									// The direct attack is tried first, within useReach. An
									// Archmage blasts instead of fighting. The dist here is to
									// mapC, which is the target's own cell.
									if (dist <= actors[whoseTurn].useReach && lineOK && ready && ClearPathBetween(actors[whoseTurn].position, actors[ii].position, false))
									{
										if (!actors[whoseTurn].skills.Contains(skill.Archmage))
										{
											StartCoroutine(ActionFight(whoseTurn, ii, true));
										}
										else
										{
											StartCoroutine(ActionBlast(whoseTurn, ii, true));
										}
										// An actor with behavior 5 or above 9 becomes 6 after
										// being attacked. Only the change from 5 counts toward
										// assaultsCommitted.
										if (actors[ii].behavior == 5 || actors[ii].behavior > 9)
										{
											if (actors[ii].behavior == 5)
											{
												Paging.page.assaultsCommitted++;
											}
											actors[ii].behavior = 6;
										}
									}
									else if (dist <= actorOffset && canBlast && lineOK)
									{
										StartCoroutine(ActionBlast(whoseTurn, ii, true));
										if (actors[ii].behavior == 5 || actors[ii].behavior > 9)
										{
											if (actors[ii].behavior == 5)
											{
												Paging.page.assaultsCommitted++;
											}
											actors[ii].behavior = 6;
										}
									}

									// This runs after the attack code, so a "Divine Anchor" actor
									// ends at behavior 5 even if it was just set to 6.
									if (actors[ii].crime == "Divine Anchor")
									{
										actors[ii].behavior = 5;
									}
									break;
								}
								else if (actors[ii].behavior == 0 && actors[whoseTurn].skills.Contains(skill.Imarcus) && turnBase)
								{
									StartCoroutine(ActionBuff(whoseTurn, ii, actReckless));
									break;
								}
								else if (Gmath.CheckRange(actors[ii].behavior, 3f, 5f, true) && !actReckless && dist <= 1)
								{
									if (turnBase)
									{
										DoEventMessage(string.Empty, "Not during combat!");
									}
									else
									{
										StartCoroutine(Conversation(ii));
									}
									break;
								}
								else if (actors[ii].behavior >= 20 && !actReckless && dist <= 1)
								{
									switch (actors[ii].behavior)
									{
										case 22:
										{
											StartCoroutine(Shop(ii));
											break;
										}
										case 25:
										{
											StartCoroutine(LocksmithShop(ii));
											break;
										}
										case 27:
										{
											StartCoroutine(Blacksmith(ii));
											break;
										}
										case 50:
										{
											for (int h = 0; h < activeFile.eventsList.Count; h++)
											{
												EventData ev = activeFile.eventsList[h];
												if (ev.name == actors[ii].name)
												{
													currentEventLocation = mapC;
													// eventTriggers is indexed in parallel with
													// activeFile.eventsList, so h selects both the data
													// and its command.
													StartCoroutine(ProcessEvent(eventTriggers[h].command, h));
													break;
												}
											}
											break;
										}
										default:
										{
											StartCoroutine(Conversation(ii));
											break;
										}
									}
									break;
								}
								else if (actors[ii].behavior == 9 && !actReckless)
								{
									bool canBlast = actors[whoseTurn].skills.Contains(skill.Arcus);
									foreach (int jj in CombatRoster)
									{
										int scope = 1;
										if (actors[whoseTurn].skills.Contains(skill.Archmage))
										{
											scope = 0;
										}
										if ((int)Gmath.Hyp(actors[whoseTurn].position, actors[jj].position) == scope && actors[whoseTurn].behavior != actors[jj].behavior)
										{
											canBlast = false;
										}
									}

									bool capturable = false;
									foreach (PersonalCondition pe in actors[ii].conditions)
									{
										if (pe.thisCondition == condition.Hesitant)
										{
											capturable = true;
											break;
										}
									}

									if (lineOK && capturable)
									{
										StartCoroutine(DoNegotiations(whoseTurn, ii));
									}
									else if (dist <= actors[whoseTurn].useReach && lineOK && ClearPathBetween(actors[whoseTurn].position, actors[ii].position, false))
									{
										if (!actors[whoseTurn].skills.Contains(skill.Archmage))
										{
											StartCoroutine(ActionFight(whoseTurn, ii, false));
										}
										else
										{
											StartCoroutine(ActionBlast(whoseTurn, ii, false));
										}
									}
									else if (dist <= actorOffset && canBlast && lineOK)
									{
										StartCoroutine(ActionBlast(whoseTurn, ii, false));
									}
									break;
								}
							}
						}
						#endregion
					}
				}

				/// REFLECT
				if (Input.GetMouseButtonUp(1) && !whoahHoldIt)
				{
					#region Special Tiles
					// STANDARD MOVE
					if (ItemFloatingScript.thisItem.index == 224)
					{
						// Reached only with an empty hand; index 224 is the value written back
						// after every drop below.
						int tileID = activeFile.solidData[mapC.x, mapC.y];
						// A tile is a door when (tileID-1) % 8 is 5 and tileID-1 is below 192. For
						// example, tileID 14 gives 13 % 8 = 5, and 13 < 192.
						int doorFrame = (tileID - 1) % 8;
						if (doorFrame == 5 && tileID - 1 < 192 && inRange)
						{
							DoDoorButtons(activeFile.specialData[mapC.x, mapC.y]);
						}
						// Only the first enabled, in-range event on the cell is considered. The
						// break runs even when that event is not clickable.
						for (int cc = 0; cc < activeFile.eventsList.Count; cc++)
						{
							EventData ev = activeFile.eventsList[cc];
							if (ev.position.Equals(mapC) && ev.enabled && inRange)
							{
								bool clickable = true;
								// mustTouch events need the actor within distance 2. Step-on and
								// invisible events never react to clicks.
								if (ev.mustTouch && Gmath.Hyp(actors[whoseTurn].position, ev.position) >= 2)
								{
									clickable = false;
								}
								if (ev.stepOn)
								{
									clickable = false;
								}
								if (ev.invisible)
								{
									clickable = false;
								}
								if (clickable)
								{
									if (turnBase)
									{
										// In turn-based mode a clickable event never fires here.
										// Standing on it does nothing, and a non-walkable event
										// shows a refusal.
										if (actors[whoseTurn].position.x == mapC.x && actors[whoseTurn].position.y == mapC.y)
										{
											// no op
										}
										else if (!ev.walkable)
										{
											DoEventMessage(string.Empty, "Not during combat!");
										}
									}
									else
									{
										currentEventLocation = mapC;
										StartCoroutine(ProcessEvent(eventTriggers[cc].command, cc));
									}
								}
								break;
							}
						}

						foreach (FloatingItem lost in activeFile.floatingList)
						{
							// Picks up a floating item on the clicked cell unless an actor with
							// index 4 or more stands there.
							if (lost.position.x == mapC.x && lost.position.y == mapC.y && inRange)
							{
								bool toggleCapture = true;
								for (int sep = 0; sep < actors.Count; sep++)
								{
									if (actors[sep].position.x == lost.position.x && actors[sep].position.y == lost.position.y && sep >= 4)
									{
										toggleCapture = false;
									}
									if (!toggleCapture)
									{
										break;
									}
								}

								if (toggleCapture)
								{
									ItemFloatingScript.thisItem = lost.thisItem;
									ItemFloatingScript.thisSprite.SetSprite(lost.thisItem.index);

									Destroy(lost.thisSprite.gameObject);
									// Removing from floatingList inside the foreach is followed at
									// once by break, so enumeration never resumes after the
									// change.
									activeFile.floatingList.Remove(lost);
									break;
								}
							}
						}
					}
					else
					{
						// Holding an item, either click drops it at the actor's cell. In
						// turn-based mode FindValidSpace chooses the spot instead. The hand is
						// then reset to the empty index 224.
						Point HereWeGo = actors[whoseTurn].position;
						if (turnBase)
						{
							HereWeGo = FindValidSpace(HereWeGo, false);
						}
						DropItem(ItemFloatingScript.thisItem, HereWeGo);
						ItemFloatingScript.thisItem = new item();
						ItemFloatingScript.thisSprite.SetSprite(224);
					}
					#endregion
				}

				if (Input.GetMouseButtonUp(0) && !whoahHoldIt)
				{
					#region Special Tiles
					// STANDARD MOVE
					if (ItemFloatingScript.thisItem.index == 224)
					{
						bool reallyNoMove = false;
						// Left click moves the actor, except onto an adjacent cell listed in
						// offLimits. Farther off-limits cells are still passed to ActionMove.
						if (dist <= 1 && offLimits.Contains(mapC))
						{
							reallyNoMove = true;
						}
						if (!reallyNoMove)
						{
							StartCoroutine(ActionMove(actors[whoseTurn], mapC, actReckless));
						}
					}
					else
					{
						Point HereWeGo = actors[whoseTurn].position;
						if (turnBase)
						{
							HereWeGo = FindValidSpace(HereWeGo, false);
						}
						DropItem(ItemFloatingScript.thisItem, HereWeGo);
						ItemFloatingScript.thisItem = new item();
						ItemFloatingScript.thisSprite.SetSprite(224);
					}
					#endregion
				}
			}

			#region Camera Movement
			// Switching actors is allowed only outside turn-based mode, and only when none of
			// slots 0–3 has behavior 1.
			if (!turnBase)
			{
				bool stayWithMe = false;
				for (int p = 0; p < 4; p++)
				{
					if (actors[p].name != string.Empty && actors[p].behavior == 1)
					{
						stayWithMe = true;
						break;
					}
				}
				if (!stayWithMe)
				{
					if (Input.GetKeyDown(KeyCode.Tab))
					{
						// Every switch requires backPanel's z above 0. The switch also stores
						// rememberWho.
						if (backPanel.transform.position.z > 0)
						{
							// Tab steps whoseTurn through 0–3 using Gmath.RollNumber, skipping
							// slots with empty names.
							whoseTurn = Gmath.RollNumber(whoseTurn + 1, 0, 4);
							while (actors[whoseTurn].name == string.Empty)
							{
								whoseTurn = Gmath.RollNumber(whoseTurn + 1, 0, 4);
							}
							AlertForTurn();
							Vector2 dest = new Vector2(actors[whoseTurn].mini.transform.position.x, actors[whoseTurn].mini.transform.position.y);
							StartCoroutine(ZoomTo(dest, 0.25f));
							rememberWho = whoseTurn;
						}
					}
					if (Input.GetKeyDown(KeyCode.Alpha1) && actors[0].name != string.Empty)
					{
						if (backPanel.transform.position.z > 0)
						{
							whoseTurn = 0;
							AlertForTurn();
							Vector2 dest = new Vector2(actors[whoseTurn].mini.transform.position.x, actors[whoseTurn].mini.transform.position.y);
							StartCoroutine(ZoomTo(dest, 0.25f));
							rememberWho = whoseTurn;
						}
					}
					if (Input.GetKeyDown(KeyCode.Alpha2) && actors[1].name != string.Empty)
					{
						if (backPanel.transform.position.z > 0)
						{
							whoseTurn = 1;
							AlertForTurn();
							Vector2 dest = new Vector2(actors[whoseTurn].mini.transform.position.x, actors[whoseTurn].mini.transform.position.y);
							StartCoroutine(ZoomTo(dest, 0.25f));
							rememberWho = whoseTurn;
						}
					}
					if (Input.GetKeyDown(KeyCode.Alpha3) && actors[2].name != string.Empty)
					{
						if (backPanel.transform.position.z > 0)
						{
							whoseTurn = 2;
							AlertForTurn();
							Vector2 dest = new Vector2(actors[whoseTurn].mini.transform.position.x, actors[whoseTurn].mini.transform.position.y);
							StartCoroutine(ZoomTo(dest, 0.25f));
							rememberWho = whoseTurn;
						}
					}
					if (Input.GetKeyDown(KeyCode.Alpha4) && actors[3].name != string.Empty)
					{
						if (backPanel.transform.position.z > 0)
						{
							whoseTurn = 3;
							AlertForTurn();
							Vector2 dest = new Vector2(actors[whoseTurn].mini.transform.position.x, actors[whoseTurn].mini.transform.position.y);
							StartCoroutine(ZoomTo(dest, 0.25f));
							rememberWho = whoseTurn;
						}
					}
				}
			}
			#endregion

			// F toggles the items panel inside a stronghold; elsewhere it toggles follow.
			if (Input.GetKeyDown(KeyCode.F))
			{
				if (isStronghold && !baseManage && priorityGui.Count == 0 && !showSkills)
				{
					ButtonHandler_ToggleItems(dummy);
				}
				else if (!isStronghold)
				{
					follow = !follow;
					gaudio.PlaySFX(2, 1f, 1f, 0f, 0f, 1);
				}
			}
		}

		// When an index of 4 or more holds the turn, Think starts only while AIThinking is false.
		if (whoseTurn >= 4 && ready && !AIThinking)
		{
			StartCoroutine(Think());
		}
	}

	private void UpdateLevelUpPanel()
	{
	}

	/// <summary>
	/// Only the actor passed in decides the sprite, but every occupied slot from 0 to 3 wearing a
	/// "Mood Ring" gets that same sprite.
	/// </summary>
	private void UpdateMoodRing(actor a)
	{
		// These are sprite indices for the ring. rl is the default case, which also covers Lux.
		int rl = 35;
		int cl = 4;
		int jl = 21;
		int nl = 5;
		int pl = 34;

		// heroes[0] is always Lux. Other heroes are placed in trust bands using Gmath.CheckRange:
		// [0,1] gives Max, 1–2 gives Rex, 2–3 gives Pox, and 3 or more gives Nix.
		if (a.name == Paging.page.heroes[0].name)
		{
			moodRingMagic = magicType.Lux;
		}
		else
		{
			foreach (SavedHero svh in Paging.page.heroes)
			{
				if (a.name == svh.name)
				{
					// If no band matches, such as negative trust or no hero with that name,
					// moodRingMagic keeps its previous value.
					if (Gmath.CheckRange(svh.trust, 0f, 1f, true))
					{
						moodRingMagic = magicType.Max;
					}
					else if (Gmath.CheckRange(svh.trust, 1f, 2f, false))
					{
						moodRingMagic = magicType.Rex;
					}
					else if (Gmath.CheckRange(svh.trust, 2f, 3f, false))
					{
						moodRingMagic = magicType.Pox;
					}
					else if (svh.trust >= 3)
					{
						moodRingMagic = magicType.Nix;
					}
					break;
				}
			}
		}

		for (int m = 0; m < 4; m++)
		{
			if (!Gmath.StringIsEmpty(actors[m].name) && actors[m].accessory.name == "Mood Ring")
			{
				switch (moodRingMagic)
				{
					default:
					{
						sb[m].accessory.SetSprite(rl);
						break;
					}
					case magicType.Max:
					{
						sb[m].accessory.SetSprite(cl);
						break;
					}
					case magicType.Nix:
					{
						sb[m].accessory.SetSprite(nl);
						break;
					}
					case magicType.Pox:
					{
						sb[m].accessory.SetSprite(pl);
						break;
					}
					case magicType.Rex:
					{
						sb[m].accessory.SetSprite(jl);
						break;
					}
				}
			}
		}
	}

	private void UpdateOcclusion()
	{
		// Walls within actorOffset of the current actor may fade. Walls out to 15 cells fade back
		// in. Walls beyond 15 are left unchanged.
		int visibleBonus = actorOffset;
		int occludedBonus = 15;

		// cel is the alpha step per call, so fades are gradual over several frames.
		int cel = 8;
		for (int i = 0; i < wallMeshTracker.Count; i++)
		{
			pseudoSprite ps = wallMeshTracker[i];
			actor isnot = actors[whoseTurn];

			bool closeRap = Gmath.Hyp(isnot.position, ps.coords) <= visibleBonus;
			bool farRap = Gmath.Hyp(isnot.position, ps.coords) <= occludedBonus;

			if (closeRap)
			{
				// Solid ids below 192 count as see-through. Thin walls are those with (id-1) % 8
				// of 5 or more, so door tiles are thin walls.
				bool lineOfSight = activeFile.solidData[ps.coords.x, ps.coords.y] < 192;
				bool thinWall = (activeFile.solidData[ps.coords.x, ps.coords.y] - 1) % 8 >= 5;
				bool altLine = false;

				// The actor must see one of six cells up to two steps up-left of the wall. Walls
				// with x or y of 1 or less skip this check, keep altLine false, and never fade.
				if (ps.coords.x > 1 && ps.coords.y > 1)
				{
					Point attemp = new Point(ps.coords.x - 1, ps.coords.y - 1);
					altLine = ClearPathBetween(isnot.position, attemp, false);
					if (!altLine)
					{
						attemp = new Point(ps.coords.x, ps.coords.y - 1);
						altLine = ClearPathBetween(isnot.position, attemp, false);
					}
					if (!altLine)
					{
						attemp = new Point(ps.coords.x - 1, ps.coords.y);
						altLine = ClearPathBetween(isnot.position, attemp, false);
					}
					if (!altLine)
					{
						attemp = new Point(ps.coords.x - 2, ps.coords.y - 2);
						altLine = ClearPathBetween(isnot.position, attemp, false);
					}
					if (!altLine)
					{
						attemp = new Point(ps.coords.x - 2, ps.coords.y - 1);
						altLine = ClearPathBetween(isnot.position, attemp, false);
					}
					if (!altLine)
					{
						attemp = new Point(ps.coords.x - 1, ps.coords.y - 2);
						altLine = ClearPathBetween(isnot.position, attemp, false);
					}
				}

				bool discoveredConditions = lineOfSight && altLine;
				// Holding CTRL keeps every nearby wall opaque.
				if (discoveredConditions && !pressCTRL)
				{
					int cheer;
					if (thinWall)
					{
						for (int go = 0; go < 4; go++)
						{
							Color32 blend = wallCols[ps.vertices[go]];
							cheer = 160;
							// Starting from 255 and stepping by 8, thin walls stop at 159 (255 -
							// 12*8). Other walls stop at 55 (255 - 25*8).
							if (blend.a > cheer)
							{
								wallCols[ps.vertices[go]] = new Color32(blend.r, blend.g, blend.b, (byte)(blend.a - cel));
							}
							else
							{
								// The break assumes all four vertices share one alpha, so the
								// first vertex at its limit ends the loop.
								break;
							}
						}
					}
					else
					{
						for (int go = 0; go < 4; go++)
						{
							Color32 blend = wallCols[ps.vertices[go]];
							cheer = 60;
							if (blend.a > cheer)
							{
								wallCols[ps.vertices[go]] = new Color32(blend.r, blend.g, blend.b, (byte)(blend.a - cel));
							}
							else
							{
								break;
							}
						}
					}
				}
				else
				{
					for (int go = 0; go < 4; go++)
					{
						Color32 blend = wallCols[ps.vertices[go]];
						// Raising by 8 from 159 or 55 lands exactly on 255. This keeps the byte
						// cast from wrapping as long as alphas stay on that grid.
						if (blend.a < 255)
						{
							wallCols[ps.vertices[go]] = new Color32(blend.r, blend.g, blend.b, (byte)(blend.a + cel));
						}
						else
						{
							break;
						}
					}
				}
			}
			else if (farRap)
			{
				for (int go = 0; go < 4; go++)
				{
					Color32 blend = wallCols[ps.vertices[go]];
					if (blend.a < 255)
					{
						wallCols[ps.vertices[go]] = new Color32(blend.r, blend.g, blend.b, (byte)(blend.a + cel));
					}
					else
					{
						break;
					}
				}
			}
		}

		// helperSprites is a 160x160 grid indexed [x,y]. Helpers inside a square of half-width
		// baseReach around the actor are shown, and the rest are hidden.
		for (int vert = 0; vert < 160; vert++)
		{
			for (int hor = 0; hor < 160; hor++)
			{
				if (helperSprites[hor, vert] != null)
				{
					Point me = actors[whoseTurn].position;
					GameObject pseudoHelper = helperSprites[hor, vert].gameObject;
					if (Math.Abs(me.x - hor) <= actors[whoseTurn].baseReach && Math.Abs(me.y - vert) <= actors[whoseTurn].baseReach)
					{
						pseudoHelper.SetActive(true);
					}
					else if (pseudoHelper.activeSelf)
					{
						pseudoHelper.SetActive(false);
					}
				}
			}
		}
	}

	private void UpdatePanelHitTest()
	{
	}

	/// <summary>
	/// Rebuilds the whole panel each call: the old root is destroyed, and a new root under sip
	/// holds every label and sprite.
	/// </summary>
	private void UpdateServicesList()
	{
		if (serviceBar != null)
		{
			Destroy(serviceBar);
		}
		serviceBar = new GameObject();
		serviceBar.transform.parent = sip.transform;

		Vector3 cp = cam.transform.position + new Vector3(0f, -210f, 20f);
		int offset = 0;
		TextMesh thisText;
		int bump = 1;

		// The four manager services take 105 units of width, and all other services take 71.
		int span = 104 + bump;
		int providerSpace = 70 + bump;

		int amount = 0;
		foreach (string s in services)
		{
			switch (s)
			{
				default:
				{
					amount += providerSpace;
					break;
				}
				case "Quartermaster":
				case "Blacksmith":
				case "Appraiser":
				case "Locksmith":
				{
					amount += span;
					break;
				}
			}
		}
		// Starting at minus half the total width centres the row. For example, Quartermaster plus
		// Healer is 105 + 71 = 176, so the row starts at -88.
		int pox = 0 - (amount / 2);

		// The next service costs ((selected + 1) * actorOffset)². With two selected and
		// actorOffset 4, that is 12² = 144.
		int rawCost = (int)Mathf.Pow(((selectedServices.Count + 1) * actorOffset), 2);
		servicePanels = new GameObject[16];

		string instruct = "Next service requires\n" + rawCost + " surplus manpower and one vacancy.";
		if (selectedServices.Count == 0)
		{
			instruct += "\nQuartermaster is recommended as a first choice.";
		}
		if (selectedServices.Count >= 16)
		{
			instruct = "Service limit reached.";
		}
		instruct += "\nPress and hold F1 or H for detailed information.";
		thisText = PGUI.MakeLabel("Instruct", cp + new Vector3(0f, -140f, 0f), instruct, 1, 400, false, TextAnchor.UpperCenter);
		thisText.alignment = TextAlignment.Center;
		thisText.transform.parent = serviceBar.transform;

		// Potential services are listed only when surplus manpower covers the cost and heroes plus
		// selected services are below DDesc.capacity.
		if (surplusManpower >= rawCost && Paging.page.heroes.Count + selectedServices.Count < DDesc.capacity)
		{
			thisText = PGUI.MakeLabel("PotentialLabel", cp + new Vector3(0f, 92f, -2f), "Potential Services", 2, 800, false, TextAnchor.LowerCenter);
			thisText.transform.parent = serviceBar.transform;

			for (int serv = 0; serv < services.Count; serv++)
			{
				// Manager and other default services allow one copy each, Healer and Porter three,
				// and Merchant six. Services at their limit are greyed out and get no click
				// handler.
				bool groovy = true;
				int count = 0;
				switch (services[serv])
				{
					default:
					{
						if (selectedServices.Contains(services[serv]))
						{
							groovy = false;
						}
						break;
					}
					case "Healer":
					case "Porter":
					{
						count = 0;
						foreach (string ss in selectedServices)
						{
							if (ss == services[serv])
							{
								count++;
							}
						}
						if (count >= 3)
						{
							groovy = false;
						}
						break;
					}
					case "Merchant":
					{
						count = 0;
						foreach (string ss in selectedServices)
						{
							if (ss == services[serv])
							{
								count++;
							}
						}
						if (count >= 6)
						{
							groovy = false;
						}
						break;
					}
				}

				int size = 360;
				offset = providerSpace;
				if (services[serv] == "Quartermaster" || services[serv] == "Blacksmith" || services[serv] == "Appraiser" || services[serv] == "Locksmith")
				{
					size -= bump;
					offset = span;
				}

				// servicePanels is indexed by position in services, and the array holds 16
				// entries.
				servicePanels[serv] = sprite.MakeSprite("servicepanel" + serv, cp + new Vector3(pox, 80f, 0f), 7, size, Color.white, 1f).gameObject;
				if (groovy)
				{
					servicePanels[serv].AddComponent<tk2dButton>().targetScale = 1f;
					servicePanels[serv].AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_PrioritizeService;
				}
				else
				{
					servicePanels[serv].GetComponent<tk2dSprite>().color = Color.gray;
				}
				servicePanels[serv].transform.parent = serviceBar.transform;

				string appender = string.Empty;
				switch (services[serv])
				{
					default:
					{
						appender = "Max 1";
						break;
					}
					case "Healer":
					case "Porter":
					{
						appender = "Max 3";
						break;
					}
					case "Merchant":
					{
						appender = "Max 6";
						break;
					}
				}
				thisText = PGUI.MakeLabel("serviceName" + serv, cp + new Vector3(pox + (offset / 2), 88f, -1f), services[serv] + "\n" + appender, 1, 120, false, TextAnchor.UpperCenter);
				thisText.alignment = TextAlignment.Center;
				thisText.transform.parent = serviceBar.transform;

				if (!groovy)
				{
					thisText.color = Color.gray;
				}

				if (services[serv] == "Quartermaster" || services[serv] == "Blacksmith" || services[serv] == "Appraiser" || services[serv] == "Locksmith")
				{
					pox += span;
				}
				else
				{
					pox += providerSpace;
				}
			}
		}

		// The selected row reuses the same width rules but is centred on its own total, one row
		// lower.
		cp = cam.transform.position + new Vector3(0f, -210f, 20f);
		offset = 0;

		amount = 0;
		foreach (string s in selectedServices)
		{
			switch (s)
			{
				default:
				{
					amount += providerSpace;
					break;
				}
				case "Quartermaster":
				case "Blacksmith":
				case "Appraiser":
				case "Locksmith":
				{
					amount += span;
					break;
				}
			}
		}
		pox = 0 - (amount / 2);
		selectedServicePanels = new GameObject[16];

		thisText = PGUI.MakeLabel("SelectedLabelLabel", cp + new Vector3(0f, 8f, -2f), "Preferred Services", 2, 800, false, TextAnchor.LowerCenter);
		thisText.transform.parent = serviceBar.transform;
		if (selectedServices.Count == 0)
		{
			thisText = PGUI.MakeLabel("SelectedLabelLabel", cp + new Vector3(0f, 40f, -2f), "None", 2, 800, false, TextAnchor.LowerCenter);
			thisText.transform.parent = serviceBar.transform;
		}
		for (int serv = 0; serv < selectedServices.Count; serv++)
		{
			int size = 360;
			offset = providerSpace;
			if (selectedServices[serv] == "Quartermaster" || selectedServices[serv] == "Blacksmith" || selectedServices[serv] == "Appraiser" || selectedServices[serv] == "Locksmith")
			{
				size -= bump;
				offset = span;
			}
			selectedServicePanels[serv] = sprite.MakeSprite("servicepanel" + serv, cp + new Vector3(pox, -4f, 0f), 7, size, Color.white, 1f).gameObject;
			selectedServicePanels[serv].AddComponent<tk2dButton>().targetScale = 1f;
			selectedServicePanels[serv].AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_CancelService;
			selectedServicePanels[serv].transform.parent = serviceBar.transform;

			// Each selected entry shows the cost its slot required, using the same formula as
			// rawCost with that slot's position.
			thisText = PGUI.MakeLabel("serviceName" + serv, cp + new Vector3(pox + (offset / 2), 4f, -1f), selectedServices[serv] + "\n" + Mathf.Pow(((serv + 1) * actorOffset), 2), 1, 120, false, TextAnchor.UpperCenter);
			thisText.alignment = TextAlignment.Center;
			thisText.transform.parent = serviceBar.transform;

			if (selectedServices[serv] == "Quartermaster" || selectedServices[serv] == "Blacksmith" || selectedServices[serv] == "Appraiser" || selectedServices[serv] == "Locksmith")
			{
				pox += span;
			}
			else
			{
				pox += providerSpace;
			}
		}
	}

	#endregion
}
