using UnityEngine;
using System.Collections;
using System.Collections.Generic;


//MapExplore - A persistent world MonoBehaviour that facilitates general map exploration.

public partial class MapExplore : MonoBehaviour 
{
	#region Coroutines

	/// <summary>
	/// Runs until animateSprites is cleared, moving each named actor figure around its tile once
	/// per frame according to its idleLoop.
	/// </summary>
	IEnumerator AnimateSprites()
	{
		while(animateSprites)
		{
			foreach(actor a in actors)
			{
				if(a != null) 
				{
					try
					{
						// Behaviours 1 and 2 are skipped, so those actors keep their placement
						// untouched.
						if(a.name != string.Empty && (a.behavior == 0 || a.behavior >= 3))									// exclude loot and trials from animation
						{
							int i = a.position.x;
							int j = a.position.y;
							// The half-unit shift centres the figure in its tile and pulls it
							// toward the camera on z.
							Vector3 loc = GetCoordsFromPoint(new Point(i,j), actorOffset) + new Vector3(0.5f, 0.5f, (0.5f) * -1f);		// repositions in local space to displace into camera-face
							
							if(a.crime == "Leviathan" || a.crime == "Lord Leviathan" || a.crime == "Divine Anchor") loc += new Vector3(0f, 20f, 0.0f);	// hack for the big enemies to adjust their billboard to appear floating above the z plane
							
							// animation bases
							a.timer[0] = (a.timer[0] + Time.deltaTime * 2f) % 360f;
							// The timers wrap at 360, but Mathf.Sin takes radians, so the +90
							// offset is a phase shift of 90 radians and not a quarter turn.
							float slowSin = Mathf.Sin(a.timer[0]);
							float slowSinOff = Mathf.Sin((a.timer[0]+90f) % 360f);
							
							a.timer[1] = (a.timer[1] + Time.deltaTime * 3f) % 360f;
							float midSin = Mathf.Sin(a.timer[1]);
							float midSinOff = Mathf.Sin((a.timer[1]+90f) % 360f);
							
							a.timer[2] = (a.timer[2] + Time.deltaTime * 4f) % 360f;
							float fastSin = Mathf.Sin(a.timer[2]);
							float fastSinOff = Mathf.Sin((a.timer[2]+90f) % 360f);
							
							switch (a.idleLoop)
							{
								default:	// default - mirror placement
									a.mini.transform.position = loc;
									a.mini.transform.rotation = Quaternion.identity;
									
									// A negative y scale is kept in every case, so all figures are
									// drawn flipped on y.
									a.mini.transform.localScale = new Vector3(1.0f, -1f,1f);
									break;
								
								case 1:	// flap
									a.mini.transform.rotation = Quaternion.identity * Quaternion.Euler(0f,0f, midSin*0.5f);
									a.mini.transform.position = loc + new Vector3(midSinOff * 1.5f, 0.0f, 0.0f);
									a.mini.transform.localScale = new Vector3(1.02f - (Mathf.Abs(midSinOff) * 0.02f), -1f * (1.02f + (Mathf.Abs(midSinOff) * 0.02f)), 1f);
									break;
								
								case 2:	// suspend
									a.mini.transform.position = loc;
									a.mini.transform.rotation = Quaternion.identity;
									
									a.mini.transform.localScale = new Vector3(1.03f + (slowSinOff * 0.03f), -1f * (1.03f - (slowSin * 0.03f)), 1f);
									break;
							
								case 3:	// glitch
									a.mini.transform.position = loc + new Vector3(fastSin*2f, Mathf.Abs(fastSin)*2f, 0.0f);
									a.mini.transform.rotation = Quaternion.identity;
									
									a.mini.transform.localScale = new Vector3(1.02f + (Mathf.Abs(fastSin) * 0.02f), -1f * (1.02f - (Mathf.Abs(fastSin) * 0.02f)), 1f);
									break;
								
								case 4:	// tic
									a.mini.transform.position = loc;
									a.mini.transform.rotation = Quaternion.identity * Quaternion.Euler(0f,0f,fastSin * -1f);
									
									a.mini.transform.localScale = new Vector3(1.02f - (Mathf.Abs(fastSinOff) * 0.02f), -1f * (1.03f + (Mathf.Abs(fastSinOff) * 0.03f)), 1f);
									break;
	
								case 5:	// shake
									float rnd = Random.Range(-20f, 20f);
									// Random values with magnitude up to 18 are zeroed, so only
									// roughly 5% of frames shake at all.
									if(Mathf.Abs(rnd) <= 18f) rnd = 0.0f;
									
									a.mini.transform.position = loc + new Vector3((rnd / 10f) * fastSin, (rnd / 10f) * slowSin, 0.0f);
									a.mini.transform.rotation = Quaternion.identity;
									
									a.mini.transform.localScale = new Vector3(1.0f, -1f,1f);
									break;
								case 6:	// bob
									a.mini.transform.position = loc;
									a.mini.transform.rotation = Quaternion.identity;
									
									a.mini.transform.localScale = new Vector3(1.02f - (Mathf.Abs(fastSin) * 0.02f), -1f * (1.03f + (Mathf.Abs(fastSin) * 0.03f)), 1f);
									break;
								
								case 7:	// wag
									a.mini.transform.position = loc + new Vector3(slowSinOff * 2f, 0.0f, 0.0f);
									a.mini.transform.rotation = Quaternion.identity * Quaternion.Euler(0f,0f,slowSin);
									
									a.mini.transform.localScale = new Vector3(1.02f - (fastSinOff * 0.02f), -1f * (1.02f + (fastSinOff * 0.02f)), 1f);
									break;
								
								case 8:	// turn hand
									// The acting figure is left where it is while it is that
									// actor's turn and input is not yet ready.
									if(a != actors[whoseTurn] || ready) a.mini.transform.position = loc;
									a.mini.transform.rotation = Quaternion.identity * Quaternion.Euler(0f,0f,slowSinOff);
									
									a.mini.transform.localScale = new Vector3(1.02f + (slowSinOff * 0.02f), -1f * (1.02f - (slowSin * 0.02f)), 1f);
									break;
									
								case 9:	// wisp
									a.mini.color = new Color(1f,1f,1f,1f - (midSin*0.2f));
																				
									a.mini.transform.position = loc + new Vector3(fastSinOff*2f, slowSin*-8f - 4f, 0.0f);
									a.mini.transform.rotation = Quaternion.identity;
									
									a.mini.transform.localScale = new Vector3(1.05f + (fastSin * 0.1f), -1f * (0.98f - (slowSin * 0.06f)), 1f);
									break;		
							}
						}
						
						// Actors under 25% health drop a blood effect on about 2 of every 500
						// frames, choosing between two effect types. HPMax of 0 gives NaN or
						// infinity, and that never passes the check.
						float lifePercent = (float)a.HP / (float)a.HPMax;
						int roll = Random.Range(0,500);
						if(lifePercent < 0.25f && roll < 2)
						{
							Vector3 pos = a.mini.transform.position;
							int bloodNum = 3;
							int coin = Random.Range(0,100);
							if(coin > 50)
							{
								bloodNum = 11;
							}
							activeEffects.Add(effects.spawnEffect(bloodNum,new Vector3(pos.x, pos.y - 52f, 50f), false));
						}
					}
					catch
					{
						Debug.Log("An animation call has failed on actor " + a.name);
					}
				}
			}
			yield return new WaitForSeconds(0);
		}
	}
	
	/// <summary>
	/// Runs without end, choosing party members to speak ambient, combat and death lines. It pauses
	/// completely while eventing is set.
	/// </summary>
	IEnumerator BanterEngine()
	{
		float length = -10f; // duration between speakers
		float count = -5f;	// countdown to next banter
		float popupDuration = 8f;
		
		// generic flags
		bool bGeneral = false; // timeout speaker needed for general engine loop
		bool combatTrigger = false; // triggers need to workaround the turnbase flag
		
		int selectedMember = -1;
		
		while(true)
		{
			// conditioning //
			while(eventing)
			{
				yield return new WaitForSeconds(oneFrame*6f);	// slow conditioning loop
			}
			
			// general behavior stream //
			if(!turnBase)
			if(ready && priorityGui.Count == 0)
			{
				// start the speaker select cycle
				count += Time.deltaTime;
				
				// no need to do the rest until we are loop ready
				if(count >= 0f)
				{
					// after this loop is exited (for() or while()) then the speaker is valid, so cache a random string lookup and restart the countdown loop
					while(!(Gmath.CheckRange(selectedMember, 0f, 3f)))
					{
						// Rounding gives slots 1 and 2 twice the chance of slots 0 and 3. The loop
						// spins until it hits a named slot in 0..3, so a party with no names never
						// leaves it.
						int testValue = Mathf.RoundToInt(Random.value * 3f);
						
						if(actors[testValue].name != string.Empty)
						{
							selectedMember = testValue;
							bGeneral = true;	// initiate the non-looping script after the loop completes
							// With length at -10, the next countdown starts somewhere between -15
							// and -5, so the wait is 5 to 15 seconds.
							count = (Random.value * length) - 5f;	// restart countdown
						}
					}	
				}
				
				// if in combat, halt non combat banter
				combatTrigger = true; // always run this non recovery jump above

				
			}
			
			// general behavior stream w/ selected speaker //
			if(bGeneral && !isStronghold)
			{
				// test for an available event :	defaulting 
				bool anEvent = false;
				int useIndexAt = -1; // default fail state
	
				for(int i = 0; i < activeFile.eventsList.Count; i++)
				{
					EventData ed = activeFile.eventsList[i];
					// Events within distance 4 of the speaker count. Later matches replace the
					// chosen one with a coin flip, so later events are favoured.
					if(Gmath.Hyp(actors[selectedMember].position, ed.position) <= 4f
						&& ed.enabled
						&& !ed.invisible)
					{
						// if there's an event then check to see if it's the first
						if(useIndexAt < 0)
						{
							useIndexAt = i; // set the first found
						}
						else 
						{
							// otherwise, 50% to switch to the next event
							if(Gmath.FlipCoin()) useIndexAt = i;
						}
						anEvent = true;
					}
				}
				
				// event framing
				if(!anEvent)
				{
					//NO Event
					if(Gmath.FlipCoin())
					{
						AddFloatingText(DialogueList[actors[selectedMember].dialogueIndex].banterGeneral2, 
							actors[selectedMember].position, 
							Color.white, 
							1, 
							popupDuration,
							0,
							false);
					}
					else
					{
						AddFloatingText(DialogueList[actors[selectedMember].dialogueIndex].banterGeneral1, 
							actors[selectedMember].position, 
							Color.white, 
							1, 
							popupDuration,
							0,
							false);
					}
				}
				else
				{
					//IS Event
					if(Gmath.FlipCoin())
					{
						AddFloatingText(DialogueList[actors[selectedMember].dialogueIndex].banterEvent2, 
							actors[selectedMember].position, 
							Color.white, 
							1, 
							popupDuration,
							0,
							false);
					}
					else
					{
						AddFloatingText(DialogueList[actors[selectedMember].dialogueIndex].banterEvent2, 
							actors[selectedMember].position, 
							Color.white, 
							1, 
							popupDuration,
							0,
							false);
					}
					
					// play the event effect (a target ping) whereever the event is
					effects.spawnEffect(0, activeFile.eventsList[useIndexAt].position, false);
				}
				
				// end this streams loop
				bGeneral = false;
				selectedMember = -1;
			}
			
			// combat stream //
			if(turnBase && combatTrigger && whoseTurn <= 3 && CombatRoster.Count > 0)
			{
				bool combatDifficult = false;
				int allyLevel = 0;
				int enemyLevel = 0;
				
				// Sum the levels of all encountered foes and allies //
				int numberOfHeroes = 0;
				for(int q = 0; q < 4; q++)
				{
					if(actors[q].name != string.Empty) numberOfHeroes++;
				}
				
				// Combat lines need at least two named heroes, because choosing a responder needs
				// a second speaker.
				if(numberOfHeroes >= 2)
				{
					foreach(int i in CombatRoster)
					{
						if(i <= 3) // IS ally
						{
							allyLevel += (int)actors[i].level;
						} 
						else
						{	// IS not
							enemyLevel += (int)actors[i].level;
						}
					}
					
					// The fight counts as hard only when total enemy level is above total ally
					// level.
					if(enemyLevel > allyLevel) combatDifficult = true;
					
					int speaker = -1;	// first speaker #
					int responder = -1;	// secondary response #
					
					// party speaker select
					while(!(Gmath.CheckRange(speaker, 0f, 3f)))
					{
						int testValue = Mathf.RoundToInt(Random.value * 3f);						
						if(actors[testValue].name != string.Empty)
						{
							speaker = testValue;
						}
					}
					
					// party responder select
					while(!(Gmath.CheckRange(responder, 0f, 3f)) && combatDifficult)
					{
						int testValue = Mathf.RoundToInt(Random.value * 3f);						
						if(actors[testValue].name != string.Empty && testValue != speaker)
						{
							responder = testValue;
						}
					}
					
					// combat message switch
					if(combatDifficult)
					{						
						// easy or hard difficulty speaker
						if(Gmath.FlipCoin())
						{
							AddFloatingText(DialogueList[actors[speaker].dialogueIndex].banterHardfight1, 
								actors[speaker].position, 
								Color.white, 
								1, 
								popupDuration,
								0,
								false);
						}
						else
						{
							AddFloatingText(DialogueList[actors[speaker].dialogueIndex].banterHardfight2, 
								actors[speaker].position, 
								Color.white, 
								1, 
								popupDuration,
								0,
								false);
						}
						
						//rival banter id follow
						yield return new WaitForSeconds(3f);
						// An alignment gap of 0 draws a friend line and a gap of 2 draws a rival
						// line. A gap of 1 says nothing.
						int rivalry = Mathf.Abs(actors[speaker].alignment - actors[responder].alignment);
						if(rivalry == 0)
						{
							if(Gmath.FlipCoin())
							{
								AddFloatingText(DialogueList[actors[responder].dialogueIndex].banterHardfriend1,
									actors[responder].position, 
									Color.white, 
									1, 
									popupDuration,
									0,
									false);
							}
							else
							{
								AddFloatingText(DialogueList[actors[responder].dialogueIndex].banterHardfriend2,
									actors[responder].position, 
									Color.white, 
									1, 
									popupDuration,
									0,
									false);
							}
						}
						else if(rivalry == 2)
						{
							if(Gmath.FlipCoin())
							{
								AddFloatingText(DialogueList[actors[responder].dialogueIndex].banterHardrival1,
									actors[responder].position, 
									Color.white, 
									1, 
									popupDuration,
									0,
									false);
							}
							else
							{
								AddFloatingText(DialogueList[actors[responder].dialogueIndex].banterHardrival2,
									actors[responder].position, 
									Color.white, 
									1, 
									popupDuration,
									0,
									false);
							}
						}
						
					}
					else
					{
						// easy or hard difficulty speaker
						if(Gmath.FlipCoin())
						{
							AddFloatingText(DialogueList[actors[speaker].dialogueIndex].banterEasyfight1, 
								actors[speaker].position, 
								Color.white, 
								1, 
								popupDuration,
								0,
								false);
						}
						else
						{
							AddFloatingText(DialogueList[actors[speaker].dialogueIndex].banterEasyfight2, 
								actors[speaker].position, 
								Color.white, 
								1, 
								popupDuration,
								0,
								false);
						}
					}
				}
				// reset combat trigger
				combatTrigger = false; // system will only re-trigger this after a combat event, so non-combat areas or solo party members don't try and speak as this is on repeat behind everything
			}
			
			
			// death & disaster events //
			if((deathBanter > -1))
			{
				// friends first
				for(int i = 0; i < 4; i++)
				{
					// The dead actor's alignment is compared with each party slot. A gap of 1
					// stays silent.
					int rivalry = Mathf.Abs(actors[i].alignment - deathBanter);
					
					if(!Gmath.StringIsEmpty(actors[i].name))
					if(rivalry != 1) // no banter for neutral friends
					{
						if(rivalry == 0)
						{
							Debug.Log(string.Concat("A Friend of " , actors[i].name , "'s has died"));
							if(Gmath.FlipCoin())
							{
								AddFloatingText(DialogueList[actors[i].dialogueIndex].banterFrienddies1, 
									actors[i].position, 
									Color.white, 
									1, 
									popupDuration,
									0,
									false);
							}
							else
							{
								AddFloatingText(DialogueList[actors[i].dialogueIndex].banterFrienddies2, 
									actors[i].position, 
									Color.white, 
									1, 
									popupDuration,
									0,
									false);
							}
						}
						else if(rivalry == 2)
						{
							Debug.Log(string.Concat("A Rival of " , actors[i].name , "'s has died"));
							if(Gmath.FlipCoin())
							{
								AddFloatingText(DialogueList[actors[i].dialogueIndex].banterRivaldies1, 
									actors[i].position, 
									Color.white, 
									1, 
									popupDuration,
									0,
									false);
							}
							else
							{
								AddFloatingText(DialogueList[actors[i].dialogueIndex].banterRivaldies2, 
									actors[i].position, 
									Color.white, 
									1, 
									popupDuration,
									0,
									false);
							}
						}
						
						// workaround to avoid banter on same frame //
						yield return new WaitForSeconds(8f * 0.1f);						
					}
				}
				
				// reset boolean
				deathBanter = -1;
			}
			
			// slow loop
			yield return new WaitForSeconds(oneFrame);	// throttling loop
		}
	}
		
	/// <summary>
	/// Smith dialogue: chat, then trade, then the forge. HUD buttons are hidden for the whole
	/// exchange and are always shown again at the end.
	/// </summary>
	IEnumerator Blacksmith(int actorIndex)	
	{
		// The choice result is compared to this local flag.
		bool h = true; // to avoid gc on every if check
		SwitchHudButtons(false);

		actor a = actors[actorIndex];
		int indexOfDialogue = a.dialogueIndex;
		
		// initial query
		DoEventChoice(a.name, DialogueList[indexOfDialogue].neutralIntro, "Chat", "Leave");
		while(suspend) yield return new WaitForSeconds(oneFrame);
		
		if(priorityGuiSwitch == h)
		{
			// talk up the user
			DoEventChoice(a.name, DialogueList[indexOfDialogue].neutralChat, "Trade", "Leave");
			while(suspend) yield return new WaitForSeconds(oneFrame);
			
			if(priorityGuiSwitch == h)
			{
				// spawn the forge workbench //
				DoEventSmith();	// calibration
				// While the forge is open, the combine button turns white only when both smith
				// slots hold a named item.
				while(suspend) // run update logic
				{
					smithLabel[0].text = smith[0].thisItem.name;
					smithLabel[1].text = smith[1].thisItem.name;

					// update combine button label color
					if(!Gmath.StringIsEmpty(smithLabel[0].text) && !Gmath.StringIsEmpty(smithLabel[1].text)) CombineButton.color = Color.white;
					else CombineButton.color = Color.gray;
					
					yield return new WaitForSeconds(oneFrame);
				}
				
				DoEventMessage(a.name, DialogueList[indexOfDialogue].neutralRefuse);
				while(suspend) yield return new WaitForSeconds(oneFrame);
			}
		}
		else if(priorityGuiSwitch == h)
		{
			DoEventMessage(a.name, DialogueList[indexOfDialogue].neutralChat);
			while(suspend) yield return new WaitForSeconds(oneFrame);
		}
		
		SwitchHudButtons(true);
	}
	
	/// <summary>
	/// Sweeps a full-screen quad across the camera by scrolling its uvs. Movement is locked the
	/// whole time and only comes back once any running event finishes.
	/// </summary>
	IEnumerator CameraTransition(bool TransitionIn = true)
	{
		suspend = true;
		ready = false;
		
		// setup check //
		if(transitionGel == null) // has setup run previously
		{
			Vector3[] meshVerts = new Vector3[4];
			Vector3 o = cam.transform.position;
			meshVerts[0] = o + new Vector3(-1f , -1f , 0.8f);
			meshVerts[1] = o + new Vector3(1f , -1f , 0.8f);
			meshVerts[2] = o + new Vector3(-1f , 1f , 0.8f);
			meshVerts[3] = o + new Vector3(1f , 1f , 0.8f);
			
			int[] meshTris = new int[6];
			meshTris[0] = 0;
			meshTris[1] = 2;
			meshTris[2] = 1;
			meshTris[3] = 1;
			meshTris[4] = 2;
			meshTris[5] = 3;
			
			Vector3[] meshNorms = new Vector3[4];
			meshNorms[0] = Vector3.up;
			meshNorms[1] = Vector3.up;
			meshNorms[2] = Vector3.up;
			meshNorms[3] = Vector3.up;
			
			// recalibrate to color range 0-0.5
			Vector2[] meshUVs = new Vector2[4];
			meshUVs[0] = new Vector2(0f, 1f);
			meshUVs[1] = new Vector2(0.5f, 1f);
			meshUVs[2] = new Vector2(0f, 0f);
			meshUVs[3] = new Vector2(0.5f, 0f);
			
			
			Color32[] meshVCols = new Color32[4];
			meshVCols[0] = Color.white;
			meshVCols[1] = Color.white;
			meshVCols[2] = Color.white;
			meshVCols[3] = Color.white;
			
			Mesh mesh =  new Mesh();
			mesh.vertices = meshVerts;
			mesh.triangles = meshTris;
			mesh.normals = meshNorms;
			mesh.uv = meshUVs;
			mesh.colors32 = meshVCols;
			
			transitionGel = new GameObject("TransitionGel");
			MeshFilter gel = transitionGel.AddComponent<MeshFilter>();
			transitionGel.AddComponent<MeshRenderer>();
			transitionGel.renderer.material = cameraTransition;
			
			gel.mesh = mesh;
			transitionGel.transform.localScale = new Vector3(640f, 360f, 1f);
			transitionGel.transform.parent = cam.transform;
			
			// run the level graphic
			AddFloatingText(LevelToLoad, actors[whoseTurn].position, Color.white, 3, 3f, -100);	// render this first, so it's on the bottom
		}

		
		if(TransitionIn)
		{
			// shader rewrite = remove alpha channel and return clear mesh segments that animate
			MeshFilter gel = transitionGel.GetComponent<MeshFilter>();
			Vector2[] meshUVs = new Vector2[4];
			
			// recalibrate to color range 0-0.5
			meshUVs[0] = new Vector2(0f, 1f);
			meshUVs[1] = new Vector2(0.5f, 1f);
			meshUVs[2] = new Vector2(0f, 0f);
			meshUVs[3] = new Vector2(0.5f, 0f);
			gel.mesh.uv = meshUVs;
			
			yield return new WaitForSeconds(oneFrame);
			
			float count = 0f;
			while (count < 1f)
			{
				meshUVs[0] = new Vector2(0f + count, 1f);
				meshUVs[1] = new Vector2(0.5f + count, 1f);
				meshUVs[2] = new Vector2(0f + count, 0f);
				meshUVs[3] = new Vector2(0.5f + count, 0f);
				gel.mesh.uv = meshUVs;
				yield return new WaitForSeconds(oneFrame);
				// The offset grows by twice the frame time, so the sweep lasts about half a
				// second.
				count += (Time.deltaTime * 2f);
			}
			
			// All four u values are collapsed to one column so the final frame is uniform,
			// whatever overshoot the last step left.
			meshUVs[0] = new Vector2(1f, 1f);
			meshUVs[1] = new Vector2(1f, 1f);
			meshUVs[2] = new Vector2(1f, 0f);
			meshUVs[3] = new Vector2(1f, 0f);
			gel.mesh.uv = meshUVs;
		}
		else
		{
			// shader rewrite = remove alpha channel and return clear mesh segments that animate
			MeshFilter gel = transitionGel.GetComponent<MeshFilter>();
			Vector2[] meshUVs = new Vector2[4];
			
			// recalibrate to color range 0.5-1
			meshUVs[0] = new Vector2(1f, 1f);
			meshUVs[1] = new Vector2(1.5f, 1f);
			meshUVs[2] = new Vector2(1f, 0f);
			meshUVs[3] = new Vector2(1.5f, 0f);
			gel.mesh.uv = meshUVs;
			
			yield return new WaitForSeconds(oneFrame);
			
			float count = 1f;
			while (count > 0f)
			{
				meshUVs[0] = new Vector2(0f + count, 1f);
				meshUVs[1] = new Vector2(0.5f + count, 1f);
				meshUVs[2] = new Vector2(0f + count, 0f);
				meshUVs[3] = new Vector2(0.5f + count, 0f);
				gel.mesh.uv = meshUVs;
				yield return new WaitForSeconds(oneFrame);
				count -= (Time.deltaTime * 2f);
			}
			
			meshUVs[0] = new Vector2(0f, 1f);
			meshUVs[1] = new Vector2(0f, 1f);
			meshUVs[2] = new Vector2(0f, 0f);
			meshUVs[3] = new Vector2(0f, 0f);
			gel.mesh.uv = meshUVs;
		}
		
		
		// Input suspension is released before waiting on eventing, so event dialogs that start
		// during the wait can still run.
		suspend = false;
		while(eventing) // wait for other events to complete, i.e. bloodshed, forced battle, etc.
			yield return new WaitForSeconds(0f);
		
		// re-enable movement
		ready = true;
		
		// process this, if this is the first game entrance
		if(triggerStart) ProcessStartingEvents();
	}
	

	/// <summary>
	/// Shakes the camera by a random integer offset that shrinks as the duration runs out.
	/// </summary>
	IEnumerator CameraShake(int amount, float duration)
	{
		// Clears the trigger right away so the caller does not start another shake while this one
		// is running.
		triggerCameraShake = false;
		
		float count = 0f;
		while(count < duration)
		{
			// The shake range falls off in a straight line: with amount 10 and duration 1, at
			// count 0.5 the range is 5, so offsets are whole numbers in -5..4. Near the end the
			// range truncates to 0 and the camera stops moving.
			int range = (int)((float)amount * (1f - (count / duration)));
			cameraPositionOffset = new Vector3((float)Random.Range(range * -1, range), 
												(float)Random.Range(range * -1, range), 
												0.0f);
			yield return new WaitForSeconds(0f);
			count += Time.deltaTime;
		}
		// Resets the offset so the camera ends up back where it belongs.
		cameraPositionOffset = Vector3.zero;
	}
	
	/// <summary>
	/// When the area is already saved as status 2 or 3 it is marked secured right away. Otherwise
	/// the method waits, checking every 2 seconds, until no enemies or keys remain, every floor
	/// panel is revealed and combat has ended.
	/// </summary>
	IEnumerator CheckForLevelClear()
	{
		foreach(LocationPagingData lpd in Paging.page.locationState)
		{
			if(lpd.name == LevelToLoad)
			{
				if(lpd.status == 2 || lpd.status == 3) //with a success flag
				{
					// level must be cleared already or this level is already secured
					alreadySecured = true;
					areaSecured = true;
					
					// continue on
					yield return new WaitForSeconds(1f);
					
					// hack for the relax round
					if(exitIcon == null)
					{
						GameObject spawnbutton = effects.spawnEffect(46, ((cam.transform.position - screenhalf) + new Vector3(24f, 186f, 2f)), false);
						spawnbutton.transform.parent = cam.transform;
						gaudio.PlaySFX(actorOffset, 0.4f, 1.4f, 0f, -1f);
						
						exitIcon = PGUI.MakeGUIFollowButton(cam, new Vector2(24,52 + (36 * iconstack)));
						Destroy(exitIcon.GetComponent<TextMesh>());
						exitIcon.GetComponent<tk2dSprite>().SetSprite(187);
						tk2dUIItem u = exitIcon.GetComponent<tk2dUIItem>();
						u.OnClickUIItem += ButtonHandler_LeaveArea;
						exitIcon.transform.parent = cam.transform;
					}
				}
			}
		}
		
		if(!alreadySecured)
		{
			int actorsNPC = 1; //init
				
			// Holding Delete ends the wait early.
			while((actorsNPC > 0 || revealedFloorPanels < totalFloorPanels || turnBase) && !Input.GetKey(KeyCode.Delete)) // hold delete to override
			{
				int tempCount = 0;
				foreach(actor a in actors)
				{
					// Counts behaviours 6 and above except 8.
					if(a.behavior >= 6 && a.behavior != 8) // enemies and keys, not pos surrogates
					{
						tempCount ++;
					}
				}
				
				// after a failed forced escape, re-calibrate the average
				actorsNPC = tempCount;
				
				// on to next check, delayed by exit ready
				yield return new WaitForSeconds(2f);
			}
			
			// now do the area clear
			GameObject areaClearEffect = effects.spawnEffect(45, (cam.transform.position + new Vector3(0f, -356f, 5f)), false);
			areaClearEffect.transform.parent = cam.transform;
			gaudio.PlaySFX(38, 0.6f, 1f, 0f, 0f);
			
			// XP Bonus Math & Text
			XPBonus *= 1.5f;
			
			// update exp text
			XPBonusText.text = XPBonus.ToString("0.00");
			
			
			// wait for vfx //
			yield return new WaitForSeconds(0.15f);
			
			// visual feedback with delay //
			clearLabel = PGUI.MakeLabel("clear", (cam.transform.position + new Vector3(0f, -356f, 10f)), "Area Secured", 2, 300);
			clearLabel.transform.parent = cam.transform;
			
			areaSecured = true;
			
			yield return new WaitForSeconds(1f);

			// hack for the relax round
			if(exitIcon == null)
			{
				GameObject spawnbutton = effects.spawnEffect(46, ((cam.transform.position - screenhalf) + new Vector3(24f, 186f, 2f)), false);
				spawnbutton.transform.parent = cam.transform;
				gaudio.PlaySFX(actorOffset, 0.4f, 1.4f, 0f, -1f);
				
				exitIcon = PGUI.MakeGUIFollowButton(cam, new Vector2(24,52 + (36 * iconstack)));
				Destroy(exitIcon.GetComponent<TextMesh>());
				exitIcon.GetComponent<tk2dSprite>().SetSprite(187);
				tk2dUIItem u = exitIcon.GetComponent<tk2dUIItem>();
				u.OnClickUIItem += ButtonHandler_LeaveArea;
				exitIcon.transform.parent = cam.transform;
			}
			
			// fade out
			float timer = 0f;
			// The label fades from white to black over about two seconds and is then hidden.
			while(timer < 1f)
			{
				Color col = new Color(1f - timer,1f - timer,1f - timer, 1f);
				clearLabel.color = col;
				timer += ( Time.deltaTime * 0.5f);
				yield return new WaitForSeconds(oneFrame);
			}
			clearLabel.renderer.enabled = false;
		}
	}
	
	/// <summary>
	/// Runs without end, cycling the water tiles across a 160 by 160 floor grid at the sixFPS
	/// interval.
	/// </summary>
	IEnumerator ChurnWater()
	{
		// coroutine state information
		int step = 0;
		
		// a copy of the mesh uv array to alter list in geometry, while allowing the reload back to the mesh.uv (which doesn't exist as it's only a pointer to the real memory)
		Vector2[] uvcoord = floorMF.mesh.uv;
		// Water frames are always read from sprite collection 4, so floor values at or above 240
		// must map to valid definitions in that collection.
		tk2dSpriteCollectionData SCD = sprite.spriteCollections[4];
		
		// force a copy of the mesh, since the meshfilter mesh is instantiated there, but not retained; adjust this and the adjustment sticks
		Mesh m = floorMF.mesh;
		
		while(true)
		{
			for(int j = 0; j < 160; j++)
			{
				for(int i = 0; i < 160; i++)
				{
					// Only floor values of 240 and above are animated; every other tile keeps the
					// uvs it was built with.
					if(activeFile.floorData[i,j] >= 240) // starting determinant for water tile or reactive animation
					{
						// store original target first for subsequent frame update //
						pseudoSprite ps = floorMeshTracker[floorMeshArray[i,j]];
						
						// Each floor quad owns four consecutive entries in the uv array, so the
						// quad index is multiplied by 4.
						int ind = floorMeshArray[i,j] * 4;	// active target array index
						
						// discern target
						int bracket = (activeFile.floorData[i,j] - 1) / 6;
						int start = activeFile.floorData[i,j] % 6;
						int target = (bracket * 6) + ((start + step) % 6);
						
						// replace uv mesh targets in collider list
						int index = target;
						// The sprite uvs are written in the order 2,3,1,0 to match the vertex
						// winding of the floor quads. Changing this order flips or rotates the
						// water frames.
						uvcoord[ind]   = SCD.spriteDefinitions[index].uvs[2];
						uvcoord[ind+1] = SCD.spriteDefinitions[index].uvs[3];
						uvcoord[ind+2] = SCD.spriteDefinitions[index].uvs[1];
						uvcoord[ind+3] = SCD.spriteDefinitions[index].uvs[0];
						
						// patch animation spread
						ps.uvs[0] = SCD.spriteDefinitions[index].uvs[2];
						ps.uvs[1] = SCD.spriteDefinitions[index].uvs[3];
						ps.uvs[2] = SCD.spriteDefinitions[index].uvs[1];
						ps.uvs[3] = SCD.spriteDefinitions[index].uvs[0];
					}
				}
			}
			
			// reassign the mesh as altered again
			m.uv = uvcoord;
			floorMF.mesh = m;
			
			// pause for next frame
			yield return new WaitForSeconds(sixFPS);
			// Advances the frame phase 0..5 after each pass, so every water tile steps one frame
			// per tick and wraps back to its first frame after six ticks.
			step = ++step % 6;
		}
	}
	#endregion
}
