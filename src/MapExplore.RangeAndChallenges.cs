/*
 * Handles line-of-sight, combat detection, turn start and end, move-range display, minimap reveal,
 * effect removal, door and exit prompts, stat challenges and message dialogs for a 160 by 160 tile
 * map. DetermineRange drives the per-turn refresh: it calls DetermineCombat, which uses
 * ClearPathBetween to spot party members, then ends the current actor's turn and draws that
 * actor's range and minimap view. These methods share the actors list, the CombatRoster,
 * FinishedRoster and ActiveRoster lists, whoseTurn, turnBase, and the ready and suspend flags.
 * Dialog builders add every panel and button they create to priorityGui, and click handlers
 * elsewhere react to them.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;

public partial class MapExplore : MonoBehaviour
{  

	#region Functions
	/// <summary>
	/// Returns false if any cell on the Bresenham line between the two points is a blocking
	/// solidData value. With DebugLOS, the previous debug markers are destroyed and a fresh holder
	/// is made. A marker is drawn on every cell, green if open and red if blocking, and the scan
	/// goes on past the first blocker so the whole line is shown.
	/// </summary>
	private bool ClearPathBetween(Point p1, Point p2, bool DebugLOS = false)
	{
		if (DebugLOS)
        {
            Destroy(losHolder.gameObject);
            losHolder = new GameObject();
        }
        
              	bool clear = true;
		// Both ends are clamped to 0..159 so the solidData lookups stay inside the 160 by 160
		// grid.
		p1 = new Point(Mathf.Clamp(p1.x, 0, 159), Mathf.Clamp(p1.y, 0, 159));
		p2 = new Point(Mathf.Clamp(p2.x, 0, 159), Mathf.Clamp(p2.y, 0, 159));
		List<Point> toPoints = BresenhamLine(p1, p2);
		
		foreach (Point p in toPoints)
		{
            if (DebugLOS)
            {
                losSprt = sprite.MakeAnimatedSprite("RangePanel", GetCoordsFromPoint(p, 20), "HUD_Pane2", 1.0f);
                losSprt.color = Color.green;
                losSprt.transform.parent = losHolder.transform;
            }
            
			  // A cell blocks when CheckRange accepts its value against bounds 1 and 280 and
			  // (value-1)%8 is below 7. For example, 9 gives 0 and blocks, while 8 gives 7 and
			  // does not.
			  if (Gmath.CheckRange(activeFile.solidData[p.x, p.y], 1, 280, true) && (activeFile.solidData[p.x, p.y]-1) %8 < 7)
			  {
                if (DebugLOS)
                {
                    losSprt.color = Color.red;
                }
                  clear = false;
				if (!DebugLOS)
				{
					// Without debug drawing, the first blocker decides the result, so the rest of
					// the line is skipped.
					break;
				}
			  }
		}		
		
		return clear;
	}
	
	/// <summary>
	/// Reads an image file into a Texture2D and packs the RGB of 60 sampled pixels into a 180-byte
	/// array. LoadImage replaces the placeholder 4 by 4 size with the image's own size.
	/// </summary>
	private byte[] DecodePng(string file)
	{
		Texture2D t = new Texture2D(4, 4);
		
		FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
		byte[] fileData = new byte[fs.Length];

		fs.Read(fileData, 0, (int) fs.Length);
		
		t.LoadImage(fileData);
		fs.Close();

		
		byte[] newByte = new byte[180];
		
			for (int i = 0; i < newByte.Length/3; i++)
			{
				// Even i samples column 0 and odd i samples column 63, and the row is i/2. For
				// example, i = 5 reads pixel (63, 2), so rows 0 to 29 are covered.
				Color32 tepe = t.GetPixel(i%2*63, i/2);
				newByte[i*3] = tepe.r;
				newByte[1+i*3] = tepe.g;
				newByte[2+i*3] = tepe.b;
			}
		
		return newByte;
	}
	
	/// <summary>
	/// Starts and ends combat from sightings. It decides whether boss music plays, builds the turn
	/// order when a fight begins, and hides the exit icon while in turn-based mode. Indices 0 to 3
	/// of actors are treated as the party and every later index as another actor.
	/// </summary>
	private void DetermineCombat()
	{
		bool overrideBoss = false;
		bool isLeviathan = false;
		// overrideBoss is set by any Boss in the roster other than the one named actor, or by any
		// LeviathanArm. It blocks the boss music further down.
		if (CombatRoster != null && CombatRoster.Count > 0)
		{
			foreach(int i in CombatRoster)
			{
				if (actors[i].skills.Contains(skill.Boss) && actors[i].name != "Barrod")
				{
					overrideBoss = true;
				}
				if (actors[i].skills.Contains(skill.LeviathanArm))
				{
					overrideBoss = true;
				}
				if (actors[i].skills.Contains(skill.Leviathan))
				{
					isLeviathan = true;;
				}
			}
		}

		int detectionRange = 20;
		int combatDetectionRange = 20;
		bool combatBegin = false;

		for (int i = 4; i < actors.Count; i++)
		{
			// An actor with behavior 6 checks each party member in turn. The first one within
			// range and in clear line of sight either triggers combat or, if that member is
			// Stealthy, only reveals the actor.
			if (actors[i].behavior == 6)
			{
				for (int j = 0; j < 4; j++)
				{
					if (Gmath.Hyp(actors[i].position, actors[j].position) <= combatDetectionRange)
					{
						if (ClearPathBetween(actors[i].position, actors[j].position))
						{
							if (actors[j].skills.Contains(skill.Stealthy))
							{
								actors[i].mini.renderer.enabled = true;
								AddFloatingText("Unaware", actors[i].position, Color.white, 1, 1.5f, 0, false);
								AddFloatingText("Stealthy", actors[j].position, Color.white, 1, 1.5f, 0, false);
							}
							else
							{
								activeEffects.Add(effects.spawnEffect(19,new Vector3(actors[i].mini.transform.position.x, actors[i].mini.transform.position.y - 64, 80),false,true));
								
								// Behavior 9 marks an actor as in combat, and the turnBase recount
								// below looks for it.
								actors[i].behavior = 9;
								
								actors[i].mini.renderer.enabled = true;
								
								if (actors[i].skills.Contains(skill.ViolentAura))
								{
									ToggleParticles(actors[i].mini.gameObject, true);
								}
								
								combatBegin = true;
	
								// A new combatant joins already marked TurnOver and finished, with
								// its risk reset. It gets a queue panel so it is not added twice.
								if (!CombatRoster.Contains(i))
								{
									CombatRoster.Add(i);
									AddCondition(actors[i],condition.TurnOver);
									FinishedRoster.Add(i);
									actors[i].risk = 0f;
									AddQueuePanel(i);
								}
							}
							// Only the first party member seen is handled, whether stealthy or
							// not.
							break;
						}
					}
					else if (Gmath.Hyp(actors[i].position, actors[j].position) <= detectionRange)
					{
						if (ClearPathBetween(actors[i].position, actors[j].position, false))
						{
							actors[i].mini.renderer.enabled = true;
						}
					}
				}
			}
			else if (actors[i].behavior == 7 || actors[i].behavior == 8)
			{
				// Actors with behavior 7 or 8 are neither checked nor revealed.
				continue;
			}
			else
			{
				// Any other actor that is still hidden is revealed as soon as one party member has
				// it in range with a clear line.
				if (actors[i] != null && actors[i].mini != null && !actors[i].mini.renderer.enabled)
				{
					for (int j = 0; j < 4; j++)
					{
						if (Gmath.Hyp(actors[i].position, actors[j].position) <= detectionRange)
						{
							if (ClearPathBetween(actors[i].position, actors[j].position, false))
							{
								actors[i].mini.renderer.enabled = true;
								break;
							}
						}
					}
				}
			}
		}
		
		if (combatBegin)
		{
			gaudio.PlaySFX(19);
		}
		
		// This reads turnBase from before the recount below. Once enemies are in the roster
		// outside turn-based mode, each named party member joins the fight set up as finished.
		if (!turnBase && CombatRoster.Count > 0)
		{
			for (int p = 0; p < 4; p++)
			{
				if (!Gmath.StringIsEmpty(actors[p].name) && !CombatRoster.Contains(p))
				{
					CombatRoster.Add(p);
					AddCondition(actors[p],condition.TurnOver);
					FinishedRoster.Add(p);
					actors[p].risk = 0f;
					AddQueuePanel(p);
				}
			}
		}
		
		// A fresh turn order is only built when combatants exist, none are queued and ready is
		// set. FinishedRoster is emptied first.
		if (CombatRoster.Count > 0 && ActiveRoster.Count == 0 && ready)
		{
			FinishedRoster = new List<int>();

			// Each pass scans CombatRoster, moves cs toward an actor whose guile is at least the
			// current pick's and who is not yet queued, then appends cs. Passes repeat until
			// ActiveRoster is as long as CombatRoster.
			while (ActiveRoster.Count < CombatRoster.Count)
			{
				int cs = 0;
				foreach (int i in CombatRoster)
				{
					if (actors[i].guile >= actors[cs].guile && !ActiveRoster.Contains(i))
					{
						cs = i;
					}
					else if (actors[i].guile < actors[cs].guile && ActiveRoster.Contains(cs))
					{
						cs = i;
					}
				}
				ActiveRoster.Add(cs);
			}
			
			foreach(int i in ActiveRoster)
			{
				actors[i].risk = 0f;
			}

			whoseTurn = ActiveRoster[0];
		}
		
		// turnBase is recounted from scratch as true if any actor has behavior 9. Only a change
		// starts the CombatBegin or CombatEnd coroutine, so repeated calls don't restart them.
		bool check_turnBase = turnBase;
		turnBase = false;

        foreach (actor h in actors)
        {
            if (h.behavior == 9)
            {
                turnBase = true;
                break;
            }
        }

		if (turnBase != check_turnBase)
		{
			if (turnBase)
			{
				StartCoroutine(CombatBegin());
			}
			else
			{
				StartCoroutine(CombatEnd());
			}
		}
		
		bool isNew = false;
		
		// Music track 10 plays when a Boss other than the named one is in the roster and nothing
		// set overrideBoss.
		if (CombatRoster != null && CombatRoster.Count > 0 && !overrideBoss)
		{
			foreach(int i in CombatRoster)
			{
				if (actors[i].skills.Contains(skill.Boss) && actors[i].name != "Barrod")
				{
					isNew = true;
				}
			}
		}
		
		if (!overrideBoss && isNew)
		{
			gaudio.PlayMusic(10);
		}
		
        if (turnBase && exitIcon != null)
        {
            exitIcon.GetComponent<tk2dSprite>().renderer.enabled = false;
			exitIcon.GetComponent<tk2dUIItem>().enabled = false;
            exitIcon.GetComponent<tk2dButton>().enabled = false;
        }
	}
	
	/// <summary>
	/// Per-turn refresh. It recalculates combat and panels, ends the current actor's turn if it
	/// carries TurnOver, redraws the move range into RangeIndicator, and updates the minimap when
	/// origin is the actor's own tile. DetermineCombat runs before the whoseTurn lookups, so it may
	/// already have changed whoseTurn.
	/// </summary>
	private void DetermineRange(Point origin, int range)
	{
		UpdateOffLimits();
		RefreshRangeIndicator();
		
		actReckless = false;
		
		DetermineCombat();
		ColorActorPanels();
		CheckInventoryAccess();
		
		if (ready && actors[whoseTurn].behavior != 1 && !suspend)
		{
			AlertForTurn();
			
			if (turnBase)
            {
                StartCoroutine(ZoomTo(actors[whoseTurn].mini.transform.position, 0.25f));
            }
		}
		
		//Ending Turn;
		bool endingTurn = false;
		// A TurnOver condition on the current actor means its turn has ended, and the end-of-turn
		// effects below apply once before it is cleared.
		foreach(PersonalCondition pc in actors[whoseTurn].conditions)
		{
			if (pc.thisCondition == condition.TurnOver)
			{
				endingTurn = true;
				break;
			}
		}
		
		if (endingTurn && turnBase)
		{
			ClearCondition(actors[whoseTurn],condition.TurnOver);
			
			ClearCondition(actors[whoseTurn],condition.Meteoric);
			ClearCondition(actors[whoseTurn],condition.Defense);
			ClearCondition(actors[whoseTurn],condition.Fumble);
			ClearCondition(actors[whoseTurn],condition.Hesitant);
			
			bool nearUnsettlingPerson = false;
			bool violentAura = false;
			
			foreach(int i in CombatRoster)
			{
				// Hyp < 2 counts the 8 surrounding tiles, since a diagonal neighbour is about 1.41
				// away.
				if (Gmath.Hyp(actors[i].position, actors[whoseTurn].position) < 2 && i != whoseTurn)
				{
					if (actors[i].skills.Contains(skill.Unsettling) || actors[i].skills.Contains(skill.Allure) || actors[i].skills.Contains(skill.Nightmarish))
					{
						nearUnsettlingPerson = true;
					}
					if (actors[i].skills.Contains(skill.ViolentAura))
					{
						violentAura = true;
					}
				}
			}
					
			if (nearUnsettlingPerson)
			{
				actors[whoseTurn].risk += 0.2f;
				if (Paging.cfg.textStatusUpdate)
				{
					AddFloatingText("Unsettled", actors[whoseTurn].position, Color.white, 1, 1.5f, 0, false);
				}
			}
			
			if (violentAura)
			{
				// Violent Aura deals 10% of max HP, cut down to a whole number. For example, HPMax
				// 45 gives 4.5, which becomes 4 damage.
				ApplyDamage(whoseTurn, (int)(actors[whoseTurn].HPMax*0.1f), 0);
				if (Paging.cfg.textStatusUpdate)
				{
					AddFloatingText("Violent Aura", actors[whoseTurn].position, Color.white, 1, 1.5f, 0, false);
				}
			}
			
			bool hasInvul = false;
			bool hasInvulWane = false;
			
			foreach(PersonalCondition pc in actors[whoseTurn].conditions)
			{
				if (pc.thisCondition == condition.Invulnerable) { hasInvul = true; } if (pc.thisCondition == condition.InvulnerableWane) { hasInvulWane = true; }
			}
			
			// Invulnerable lasts two turn ends. The first end adds InvulnerableWane, and the next
			// one removes both and adds InvulnerableDone.
			if (hasInvul && !hasInvulWane)
			{
				AddCondition(actors[whoseTurn],condition.InvulnerableWane);
			}
			else if (hasInvulWane)
			{
				ClearCondition(actors[whoseTurn],condition.Invulnerable); ClearCondition(actors[whoseTurn],condition.InvulnerableWane);
				AddCondition(actors[whoseTurn],condition.InvulnerableDone);
			}
			
			ProcessMagicalConditions(actors[whoseTurn]);
		}
		else if (!turnBase)
        {
            ClearTemporaryCombatConditions(whoseTurn);
        }
		
		previousTurn = whoseTurn;
		
		moveSet set = GetMoveSet(actors[whoseTurn]);
		
		operationRange = set.range;
		
		// A tile panel is drawn when its cost is at least useMove. When the actor has Entangle,
		// the test is a cost of at least 2 instead. Every panel is made a child of RangeIndicator.
		for (int i = 0; i < set.range.Count; i++)
		{
			RangeColor = (Color32)Color.white;
			Color finCol = (Color)RangeColor;
			Vector3 tile = GetCoordsFromPoint(set.range[i], 5);
				if ((set.cost[i] >= actors[whoseTurn].useMove && !CheckCondition(actors[whoseTurn], condition.Entangle))
						|| (set.cost[i] >= 2 && CheckCondition(actors[whoseTurn], condition.Entangle)))
				{
					tk2dSprite ms = sprite.MakeAnimatedSprite("RangePanel", tile, "HUD_Pane2", 1);
					ms.color = finCol;
					ms.transform.parent = RangeIndicator.transform;
				}
		}
		// Fills the floor map
		if (origin.x == actors[whoseTurn].position.x && origin.y == actors[whoseTurn].position.y)
		{
			// Tiles within 20 of the current actor count as seen, and tiles beyond that fade on
			// the displayed map.
			int miniHyp = 20;
			
			for (int x = 0; x < 160; x++)
			{
				for (int y = 0; y < 160; y++)
				{
					// This inner loop runs once, for whoseTurn only.
					for (int i = whoseTurn; i < whoseTurn+1; i++)
					{
						if (actors[i].name != string.Empty)
						{
							float mmPeek = Gmath.Hyp(new Point(y,x), actors[i].position);
							if (mmPeek <= miniHyp)
							{
								Color peekedColor = miniMapTex.GetPixel(y, x);
								// A pixel with r = 1 and alpha 0 is unrevealed floor. It becomes
								// alpha 0.3, and revealedFloorPanels counts it.
								if (peekedColor.a == 0 && peekedColor.r == 1)
								{
									peekedColor.a = 0.3f;
									miniMapTex.SetPixel(y, x, peekedColor);
									revealedFloorPanels++;
								}
								// One tile inside the radius, floor pixels are also set to full
								// green and blue.
								if (mmPeek <= miniHyp - 1 && peekedColor.r == 1)
								{
									peekedColor.g = 1f;
									peekedColor.b = 1f;
									miniMapTex.SetPixel(y, x, peekedColor);
								}
							}
						}
					}
				}
			}
			
			// SetPixel changes take effect on the texture only after Apply.
			miniMapTex.Apply();
			
			// This second pass builds miniMapShow from miniMapTex with the same reveal rules, plus
			// a fade for tiles outside the radius.
			for (int x = 0; x < 160; x++)
			{
				for (int y = 0; y < 160; y++)
				{
					for (int i = whoseTurn; i < whoseTurn+1; i++)
					{
						if (actors[i].name != string.Empty)
						{
							float mmPeek = Gmath.Hyp(new Point(y,x), actors[i].position);
							
							if (mmPeek <= miniHyp)
							{
								Color peekedColor = miniMapTex.GetPixel(y, x);
								
								if (peekedColor.a == 0 && peekedColor.r == 1)
								{
									peekedColor.a = 0.3f;
									miniMapShow.SetPixel(y, x, peekedColor);
									revealedFloorPanels++;
								}
								if (mmPeek <= miniHyp - 1 && peekedColor.r == 1)
								{
									peekedColor.g = 1f;
									peekedColor.b = 1f;
									miniMapShow.SetPixel(y, x, peekedColor);
								}
							}
							else
							{
								Color peekedColor = miniMapTex.GetPixel(y, x);
								// Beyond the radius, alpha falls off linearly to zero at twice the
								// radius. For example, at distance 30 it is (1-10/20)*0.3 = 0.15,
								// and from 40 on it is 0.
								miniMapShow.SetPixel(y, x, new Color(peekedColor.r, peekedColor.g, peekedColor.b, Mathf.Clamp(1f-((mmPeek-miniHyp)/miniHyp),0f,1f)*0.3f));
							}
						}
					}
				}
			}

			miniMapShow.Apply();
		}
	}
	
	/// <summary>
	/// Removes visual and persistent effects placed at a map tile. A visual effect matches when its
	/// x and y equal the tile's coordinates offset by 12 in y, and depth is ignored.
	/// </summary>
	private void DestroyEffect(Point p)
	{
        Vector3 transPos;
		Vector3 effectPosition = GetCoordsFromPoint(p) + new Vector3(0,12,-1);
		
		// Destroyed effects compare equal to null in Unity and are pruned before the scan. Objects
		// destroyed in this call stay in the list until a later call prunes them.
		for (int i = activeEffects.Count-1; i >= 0; i--)
		{
			if (activeEffects[i] == null)
			{
				activeEffects.RemoveAt(i);
			}
		}
        Debug.Log("Trying to remove effect at point " + p.x + "," + p.y);
		foreach(GameObject e in activeEffects)
		{
            transPos = e.transform.position;
			if (transPos.x == effectPosition.x && transPos.y == effectPosition.y)
			{
				Destroy(e.gameObject);
				Debug.Log("An effect matches");
			}
		}
		
		// The loop runs backwards, so removing a matching entry doesn't skip the next one.
		for (int i = ongoingEffects.Count-1; i >= 0; i--)
		{
			persistentEffect pe = ongoingEffects[i];
			
			if (pe.position.x == p.x && pe.position.y == p.y)
			{
				ongoingEffects.Remove(pe);
				Debug.Log("An effect matches");
			}
		}
	}
	
	/// <summary>
	/// Handles interaction with the special tile at mapC. special 0, which is also the default,
	/// opens the door at once. Cases 1 to 3 ask for a key of each kind, case 4 checks the bound
	/// event, and cases 5 and 6 offer to leave the area.
	/// </summary>
	private void DoDoorButtons(int special = 0)
	{
		GameObject panel;
		GameObject button;
		
		tk2dUIItem uiIBtn;
		
		Vector2 coords = new Vector2(Screen.width/2, Screen.height/2-2*60);
		
		switch (special)
		{
			default:
				ready = false;
				
				// Marks the tile open, removes its helper sprite and its door-switch binding, then
				// runs OpenDoor. ready is false while this happens.
				activeFile.specialData[mapC.x, mapC.y] = OpenDoorVal;
				
				if (helperSprites[mapC.x, mapC.y] != null)
				{
					Destroy(helperSprites[mapC.x, mapC.y].gameObject);
				}
				
				foreach(EventBinding eB in activeFile.doorSwitchList)
				{
					if (eB.position.x == mapC.x && eB.position.y == mapC.y)
					{
						activeFile.doorSwitchList.Remove(eB);
						// The break is needed because removing from the list would make the
						// enclosing foreach throw on its next step.
						break;
					}
				}
				
				StartCoroutine(OpenDoor());
				break;
			case 1:
				panel = PGUI.MakeGUITitlebar(cam,coords+new Vector2(0,-2*56), "Needs an ordinary key. You have" + Gmath.IntToWords(Paging.page.kNor) + ".");
				priorityGui.Add(panel);
				
				// The Unlock button only appears when at least one key of that kind is held.
				// Nevermind is always offered.
				if (Paging.page.kNor > 0)
				{
					button = PGUI.MakeGUIButton(cam,coords+new Vector2(-80,-52), "Unlock");
					uiIBtn = button.GetComponent<tk2dUIItem>();
					uiIBtn.OnClickUIItem+= ButtonHandler_OpenDoorKNor;
					priorityGui.Add(button);
				}
				
				button = PGUI.MakeGUIButton(cam,coords+new Vector2(80,-52), "Nevermind");
				uiIBtn = button.GetComponent<tk2dUIItem>();
				uiIBtn.OnClickUIItem+= ButtonHandler_Cancel;
				priorityGui.Add(button);
				break;
			case 2:
				panel = PGUI.MakeGUITitlebar(cam,coords+new Vector2(0,-2*56), "Needs a rare key. You have" + Gmath.IntToWords(Paging.page.kRar) + ".");
				priorityGui.Add(panel);
				
				if (Paging.page.kRar > 0)
				{
					button = PGUI.MakeGUIButton(cam,coords+new Vector2(-80,-52), "Unlock");
					uiIBtn = button.GetComponent<tk2dUIItem>();
					uiIBtn.OnClickUIItem+= ButtonHandler_OpenDoorKRar;
					priorityGui.Add(button);
				}
				
				button = PGUI.MakeGUIButton(cam,coords+new Vector2(80,-52), "Nevermind");
				uiIBtn = button.GetComponent<tk2dUIItem>();
				uiIBtn.OnClickUIItem+= ButtonHandler_Cancel;
				priorityGui.Add(button);
				break;
			case 3:
				panel = PGUI.MakeGUITitlebar(cam,coords+new Vector2(0,-2*56), "Needs a precious key. You have" + Gmath.IntToWords(Paging.page.kPre) + ".");
				priorityGui.Add(panel);
				
				if (Paging.page.kPre > 0)
				{
					button = PGUI.MakeGUIButton(cam,coords+new Vector2(-80,-52), "Unlock");
					uiIBtn = button.GetComponent<tk2dUIItem>();
					uiIBtn.OnClickUIItem+= ButtonHandler_OpenDoorKPre;
					priorityGui.Add(button);
				}
				
				button = PGUI.MakeGUIButton(cam,coords+new Vector2(80,-52), "Nevermind");
				uiIBtn = button.GetComponent<tk2dUIItem>();
				uiIBtn.OnClickUIItem+= ButtonHandler_Cancel;
				priorityGui.Add(button);
				break;
			case 4:
				int doorBind = 0;
				
				// If several bindings sit on this tile, the last one wins. With none, event 0 is
				// checked.
				foreach(EventBinding ev in activeFile.doorSwitchList)
				{
					if (ev.position.x == mapC.x && ev.position.y == mapC.y)
					{
						doorBind = ev.boundEvent;
					}
				}
			
				// While the bound event is on, only a blocked message and Nevermind are shown.
				if (activeFile.eventsList[doorBind].on)
				{
					panel = PGUI.MakeGUITitlebar(cam,coords+new Vector2(0,-2*56), "Something is preventing this door from opening.");
					priorityGui.Add(panel);
				}
				else
				{
					panel = PGUI.MakeGUITitlebar(cam,coords+new Vector2(0,-2*56), "This door has been unlatched.");
					priorityGui.Add(panel);
					
					button = PGUI.MakeGUIButton(cam,coords+new Vector2(-80,-52), "Open Door");
					uiIBtn = button.GetComponent<tk2dUIItem>();
					uiIBtn.OnClickUIItem+= ButtonHandler_OpenDoor;
					priorityGui.Add(button);
				}
				button = PGUI.MakeGUIButton(cam,coords+new Vector2(80,-52), "Nevermind");
				uiIBtn = button.GetComponent<tk2dUIItem>();
				uiIBtn.OnClickUIItem+= ButtonHandler_Cancel;
				priorityGui.Add(button);
				break;
			
			case 5:
				// Case 5 refuses to leave during turn-based combat, while case 6 offers the exit
				// without that check.
				if (turnBase)
				{
					DoEventMessage("", "Not during combat!");
				}
				else
				{
					panel = PGUI.MakeGUITitlebar(cam,coords+new Vector2(0,-2*56), "Leave " + Paging.page.location + "?");
					priorityGui.Add(panel);
				
					button = PGUI.MakeGUIButton(cam,coords+new Vector2(-80,-52), "Exit Area");
					uiIBtn = button.GetComponent<tk2dUIItem>();
					uiIBtn.OnClickUIItem+= ButtonHandler_LeaveArea;
					priorityGui.Add(button);
					
					button = PGUI.MakeGUIButton(cam,coords+new Vector2(80,-52), "Nevermind");
					uiIBtn = button.GetComponent<tk2dUIItem>();
					uiIBtn.OnClickUIItem+= ButtonHandler_Cancel;
					priorityGui.Add(button);
				}
				break;
			case 6:
				panel = PGUI.MakeGUITitlebar(cam,coords+new Vector2(0,-2*56), "Leave " + Paging.page.location + "?");
				priorityGui.Add(panel);
				
				button = PGUI.MakeGUIButton(cam,coords+new Vector2(-80,-52), "Exit Area");
				uiIBtn = button.GetComponent<tk2dUIItem>();
				uiIBtn.OnClickUIItem+= ButtonHandler_LeaveArea;
				priorityGui.Add(button);
				
				button = PGUI.MakeGUIButton(cam,coords+new Vector2(80,-52), "Nevermind");
				uiIBtn = button.GetComponent<tk2dUIItem>();
				uiIBtn.OnClickUIItem+= ButtonHandler_Cancel;
				priorityGui.Add(button);
				break;
		}
	}
	/// <summary>
	/// Starts a click challenge on a stat for the current actor. It requires the matching skill:
	/// Hardworking for force, Crafty for guile, Ritualist for magic. It then lays out 12 face-down
	/// buttons and records challengeStat, challengeClicksLeft and challengeTrade for the click
	/// handlers.
	/// </summary>
	private void DoChallenge(string stat, int target)
	{
		bool canUse = false;
		// thwart and weave are aliases for guile and magic, and any unknown name falls back to
		// force.
		switch(stat)
		{
			default:
			case "force":
				stat = "force";
				if (actors[whoseTurn].skills.Contains(skill.Hardworking))
				{
					canUse = true;
				}
				break;
			case "guile":
			case "thwart":
				stat = "guile";
				if (actors[whoseTurn].skills.Contains(skill.Crafty))
				{
					canUse = true;
				}
				break;
			case "magic":
			case "weave":
				stat = "magic";
				if (actors[whoseTurn].skills.Contains(skill.Ritualist))
				{
					canUse = true;
				}
				break;
		}
		if (canUse)
		{
			suspend = true;
			
			GameObject panel; GameObject button;
			
			tk2dUIItem uiIBtn;
			
			Vector2 coords = new Vector2(Screen.width/2, Screen.height/2-2*60);
			
			int actorStat;
			string s;
			
			switch (stat)
			{
				default:
				case "force":
					stat = "force";
					s = "Labour";
					// The effective score is the stat multiplied by utility.
					actorStat = actors[whoseTurn].force * actors[whoseTurn].utility;
					break;
				
				case "guile":
					s = "Thwart";
					actorStat = actors[whoseTurn].guile * actors[whoseTurn].utility;
					break;
				
				case "magic":
					s = "Weave";
					actorStat = actors[whoseTurn].magic * actors[whoseTurn].utility;
					break;
			}
			
			challengeStat = stat;
			
			// The order of these checks matters. With target 10: a score of 10 gives One, 5 or
			// less gives Worst of Three, 6 to 9 gives Worst of Two, 20 or more gives Best of
			// Three, and 11 to 19 gives Best of Two. target/2 uses whole-number division, so
			// target 11 uses 5.
			if (actorStat == target)
			{  
				s += " One";
				challengeClicksLeft = 1;
				challengeTrade = trade.Up;
			}
			else if (actorStat <= target/2)
			{
				s += " Worst of Three";
				challengeClicksLeft = 3;
				challengeTrade = trade.Down;
			}
			else if (actorStat < target)
			{
				s += " Worst of Two";
				challengeClicksLeft = 2;
				challengeTrade = trade.Down;
			}
			else if (actorStat >= target*2)
			{
				s += " Best of Three";
				challengeClicksLeft = 3;
				challengeTrade = trade.Up;
			}
			else if (actorStat > target)
			{
				s += " Best of Two";
				challengeClicksLeft = 2;
				challengeTrade = trade.Up;
			}
			
			panel = PGUI.MakeGUISquarePanel(cam,coords+new Vector2(0,-142), s);
			priorityGui.Add(panel);
			
			button = PGUI.MakeGUIButton(cam,coords+new Vector2(0,-26),"Cancel");
			button.name = "Cancel";
			uiIBtn = button.GetComponent<tk2dUIItem>();
			uiIBtn.OnClickUIItem+=ButtonHandler_EventMessageOkay;
			priorityGui.Add(button);
			TextMesh clickText = PGUI.MakeLabel("ClicksLeft", panel.transform.position + new Vector3(0,80,-0.1f), "Clicks Left " + challengeClicksLeft.ToString(), 1, 100, false);
			priorityGui.Add(clickText.gameObject);
			// Values 1, 2 and 3 are each placed in three random empty slots out of 12, which
			// leaves three slots at 0. The retry loop always finds a free slot because only 9 of
			// the 12 are ever filled.
			challengeResults = new int[12];
			for (int i = 1; i <= 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					int good = -1;
					while(good != 0)
					{	
						// The integer overload of Random.Range excludes its maximum, so slot is 0
						// to 11.
						int slot = Mathf.RoundToInt(UnityEngine.Random.Range(0,12));
						
						if (challengeResults[slot] == 0)
						{
							challengeResults[slot] = i;
							good = 0;
						}
					}
				}
			}
			
			coords = new Vector2(Screen.width/2-80+32, Screen.height/2-2*60-142-80+32);
			
			challengeButtons = new GameObject[12];
			
			for (int i = 0; i < 12; i++)
			{
				int x = 0;
				int y = 0;
				
				// Buttons are placed on a 4 by 4 grid of 32-pixel cells with the corners left
				// empty. Rows 0 and 3 use columns 1 and 2, and rows 1 and 2 use columns 0 to 3.
				if (i < 2)
				{
					x = 1+i;
				}
				else if (i >= 10)
				{
					x = i-9;
					y = 3;
				}
				else if (i >= 2 && i < 6)
				{
					x = i-2;
					y = 1;
				}
				else
				{
					x = i-6;
					y = 2;
				}
				
			
				Vector2 iconPos = new Vector2(x*32, y*32);

				challengeButtons[i] = PGUI.MakeGUIChallengeButton(cam, (coords + iconPos));
			    uiIBtn = challengeButtons[i].GetComponent<tk2dUIItem>();
			    uiIBtn.OnClickUIItem+= ButtonHandler_ChallengeIDSelf;
				
				priorityGui.Add(challengeButtons[i]);
			}
		}
		else
		{
			DoEventMessage("Out of Your League", "This task is clearly outside the range of your ability, and you would only injure yourself for the attempt. You'd best have another, more qualified person attempt this.");
		}
	}
	/// <summary>
	/// Shows a modal message with an Okay button. It sets both staticSuspend and suspend, and the
	/// panel and button go into priorityGui.
	/// </summary>
	private void DoEventMessage(string title, string body)
	{	
		staticSuspend = true;
		
		if (body.Length > 2)
		{
			while (body.Substring(body.Length-2,1) == string.Empty)
			{
				body = body.Substring(0, body.Length-2);
			}
		}
		
		if (title.Length > 2)
		{
			while (title.Substring(title.Length-2, 1) == string.Empty)
			{
				title = title.Substring(0, title.Length-2);
			}
		}
			
		suspend = true;
		
		GameObject panel; GameObject button;
		
		tk2dUIItem uiIBtn;
	
		Vector2 coords = new Vector2(Screen.width/2, Screen.height/2-2*60);
		
		panel = PGUI.MakeGUIMessagePanel(cam, coords+new Vector2(0,-142),title,body);
		priorityGui.Add(panel);
		
		button = PGUI.MakeGUIButton(cam, coords+new Vector2(0,-52),"Okay");
		uiIBtn = button.GetComponent<tk2dUIItem>();
		uiIBtn.OnClickUIItem+=ButtonHandler_EventMessageOkay;
		priorityGui.Add(button);
	}
	
	/// <summary>
	/// Shows a modal two-choice dialog. choiceTrue goes on the left and calls
	/// ButtonHandler_EventMessageTrue, and choiceFalse goes on the right and calls
	/// ButtonHandler_EventMessageFalse.
	/// </summary>
	private void DoEventChoice(string title, string body, string choiceTrue, string choiceFalse)
	{
		staticSuspend = true;
		suspend = true;
		
		GameObject panel; GameObject button; GameObject button_2;
		
		tk2dUIItem uiIBtn; tk2dUIItem uiIBtn_2;
	
		Vector2 coords = new Vector2(Screen.width/2, Screen.height/2-2*60);
		
		panel = PGUI.MakeGUIMessagePanel(cam, coords+new Vector2(0,-142),title,body);
		priorityGui.Add(panel);
		
		button = PGUI.MakeGUIButton(cam, coords+new Vector2(80,-52),choiceFalse);
		uiIBtn = button.GetComponent<tk2dUIItem>();
		uiIBtn.OnClickUIItem+=ButtonHandler_EventMessageFalse;
		priorityGui.Add(button);
		
		button_2 = PGUI.MakeGUIButton(cam, coords+new Vector2(-80,-52),choiceTrue);
		uiIBtn_2 = button_2.GetComponent<tk2dUIItem>();
		uiIBtn_2.OnClickUIItem+=ButtonHandler_EventMessageTrue;
		priorityGui.Add(button_2);
	}
	
	#endregion

}
