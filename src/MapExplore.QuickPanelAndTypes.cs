/*
 * Drives the hover panel that names whatever is under the map cursor and offers its click actions,
 * eases the camera toward a target, and declares small data holders for UI and map objects.
 * QuickPanel is an endless coroutine that rebuilds the panel when the cursor tile mapC or the
 * reckless flag changes, while not ready or suspended, or every 0.25 seconds. Each rebuild looks
 * for an actor, then an event, then a floating item on the tile, and sets left and right click
 * labels from the current turn's actor. ZoomTo sets suspend while it moves trueCameraPosition, and
 * QuickPanel hides the panel for as long as suspend is set.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class MapExplore : MonoBehaviour {
	
	private enum EventMode {Message, LongMessage, SetName, SetLightColor, SetLightRange, SetEnabled, SetWalkable, SetSkin, SetOn};
	private enum EventTrigger {Load, Contact, Interact};
	
	/// <summary>
	/// Length is the last member, so its value (5) equals the number of real modes before it.
	/// </summary>
	public enum consoleMode {None, ShowPlayed, ShowInfo, ShowWounded, ShowLOS, Length};
	
	private IEnumerator QuickPanel () {
		
		// One panel is built here and then reused for the whole life of the loop.
		QuickPanel QP = PGUI.MakeGUIQuickPanel(cam.transform.position + new Vector3(0.0f,0.0f,actorOffset), "Creature", "", "", 1.0f, 0.2f);
		bool oldActReckless = false;
		Point oldMapC = new Point(0, 0);
		actor foundActor = new actor();
		float timer = 0.0f;
		// Counts seconds since the last timed refresh, so the panel redraws at least every 0.25
		// seconds even if nothing else changes.
		float trigger = 0.0f;
		EventData thisEvent = new EventData();
		Point thisPos = new Point(0, 0);
		
		while (true) {
			
			try {
				
				trigger = trigger + Time.deltaTime;
				
				// While the inventory or base screen is open, nothing runs, including the gauge
				// colour pulse and the tracking of the previous cursor and reckless values.
				if (!inventoryManage && !baseManage) {
					
					if (!mapC.Equals(oldMapC) || actReckless != oldActReckless || !ready || trigger >= 0.25f || suspend == true) {
						
						// Keeps the leftover past 0.25 seconds. For example, 0.27 becomes 0.02, so
						// the next timed refresh comes 0.23 seconds later. A refresh caused by
						// moving the cursor leaves a value below 0.25 unchanged.
						trigger = trigger % 0.25f;
						// Falls back to the cursor tile, so the sight test and panel placement
						// still have a position when nothing is found.
						thisPos = mapC;

						//What is this?
						bool foundAnActor = false;
						// The first actor on the tile wins. Its title depends on behaviour: 50, 5,
						// 6 and 9 show the crime, while 0, actorOffset, 3, 4 and 22 or higher show
						// the name. Any other code leaves the previous title text in place.
						foreach (actor a in actors) {
							
							if (a.position.Equals(mapC)) {
								 
								//Default name
								if (a.behavior == 50) {
									QP.title.text = a.crime;
									
								} else if (a.behavior == 0 || a.behavior == actorOffset || a.behavior == 3 || a.behavior == 4 || a.behavior >= 22) {
									QP.title.text = a.name;
								
								//Criminals and guardians are known by their faults and virtues, not their names
								} else if (a.behavior == 5 || a.behavior == 6 || a.behavior == 9) {
									QP.title.text = a.crime;
								}
								
								foundActor = a;
								CombatQueueBlinker = actors.IndexOf(a);
								
								// Actors with behaviour 7 or 8 are still kept in foundActor and
								// set the blinker, but they don't count as found. Items beneath
								// them can therefore still be shown, and CombatQueueBlinker is
								// then reset to -2.
								if (a.behavior != 7 && a.behavior != 8) {
									foundAnActor = true;
								}
								
								thisPos = a.position;
								break;
							}
						}
						
						
						//Something else?
						if (!foundAnActor) {
							CombatQueueBlinker = -2;
						}
						bool foundEvent = false;
						// Events are scanned even when an actor was found, so a visible, enabled
						// event that is not triggered by stepping on it overrides the title and
						// position. thisEvent keeps an older match when nothing matches, but it is
						// only read when foundEvent is set.
						foreach (EventData e in activeFile.eventsList) {
							
							if (e.position.Equals(mapC) && e.enabled == true && e.stepOn == false && e.invisible == false) {
								QP.title.text = e.name;
								foundEvent = true;
								thisPos = e.position;
								thisEvent = e;
								break;
							}
						}
						
						bool foundItem = false;
						
						if (!foundAnActor) {
						
							foreach (FloatingItem f in activeFile.floatingList) {
								
								if (f.position.Equals(mapC)) {
									QP.title.text = f.thisItem.name;
									foundItem = true;
									thisPos = f.position;
									break;
								}
							}
						}
						
						bool foundSomething = (foundAnActor || foundEvent || foundItem);
						// The tile counts as visible with a clear path from the current actor, or
						// when its solidData value is 192 or more.
						bool canSeeThis = ClearPathBetween(actors[whoseTurn].position, thisPos, false) || activeFile.solidData[thisPos.x, thisPos.y] >= 192;
						
						
						//If we found something with the cursor, and the world isn't suspended because a monolog or moving is happening, update the info panel
						if (foundSomething && !suspend && ready && canSeeThis) {
							
							Vector3 pos = GetCoordsFromPoint(thisPos);
							// The panel is set 140 units below the tile's screen position, at
							// depth 50.
							QP.panel.transform.position = new Vector3(pos.x + 0.5f, pos.y - 140.0f + 0.5f, 50.0f);
							
							//Classify for actions available
							bool canBlast = actors[whoseTurn].skills.Contains(skill.Arcus);
							
							foreach (int i in CombatRoster) {
								
								int testrange = 1;
								
								if (actors[whoseTurn].skills.Contains(skill.Archmage)) {
									testrange = 0;
								}
								
								if ((int)Gmath.Hyp(actors[whoseTurn].position, actors[i].position) == testrange && actors[whoseTurn].behavior != actors[i].behavior) {
									canBlast = false;
								}
							}
							
							int distanceToThis = (int)Gmath.Hyp(thisPos, actors[whoseTurn].position);
							
							// Approach is hidden only when the tile is both within one step and
							// listed in offLimits.
							if (distanceToThis <= 1 && offLimits.Contains(thisPos)) {
								QP.lWing.color = Color.clear;
								QP.lClick.text = "";
							} else {
								QP.lWing.color = Color.white;
								QP.lClick.text = "Approach";
							}
							
							if (foundAnActor) {
								
								UpdateMoodRing(foundActor);
								
								switch (foundActor.behavior) {
									
									case 3:	case 4:	case 50:	//Villagers, Men of Force, and Criminals
										
										QP.rClick.text = "";
										QP.rWing.color = Color.clear;
										
										if (distanceToThis <= 1) {
											QP.rClick.text = "Talk";
											QP.rWing.color = Color.white;
										}
										
										break;
										
									
									case 5:	//Aggressive, see enemy
										
										QP.rClick.text = "";
										QP.rWing.color = Color.clear;
										
										// Attack needs reckless mode, the target within useReach
										// and no Archmage skill. It turns into Blocked without a
										// clear path. When not reckless and more than one step
										// away, the label stays cleared.
										if (actReckless && distanceToThis <= actors[whoseTurn].useReach && !actors[whoseTurn].skills.Contains(skill.Archmage)) {
											if (ClearPathBetween(foundActor.position, actors[whoseTurn].position, false)) {
												QP.rClick.text = "Attack";
											} else {
												QP.rClick.text = "Blocked";
											}
											QP.rWing.color = Color.white;
											
										} else if (actReckless && canBlast && distanceToThis <= actorOffset) {
											if (ClearPathBetween(foundActor.position, actors[whoseTurn].position, false)) {
												QP.rClick.text = "Blast";
											} else {
												QP.rClick.text = "Blocked";
											}
											QP.rWing.color = Color.white;
											
										} else if (actReckless) {
											QP.rClick.text = "";
											QP.rWing.color = Color.clear;
											
										} else if (!actReckless && distanceToThis <= 1) {
											QP.rClick.text = "Talk";
											QP.rWing.color = Color.white;
										}
										
										break;
										
										
									case 6:	case 9:	//Guardians, Nightmares
										
										bool isHesitant = false;
										
										foreach (PersonalCondition pc in foundActor.conditions) {
											
											if (pc.thisCondition == condition.Hesitant) {
												isHesitant = true;
												break;
											}
										}
										
										// Negotiate needs a Hesitant condition and non-reckless
										// mode. Unlike behaviour 5, Attack and Blast here don't
										// need reckless mode.
										if (canSeeThis && isHesitant && !actReckless) {
											QP.rClick.text = "Negotiate";
											QP.rWing.color = Color.white;
										
										} else if (distanceToThis <= actors[whoseTurn].useReach && !actors[whoseTurn].skills.Contains(skill.Archmage)) {
											QP.rClick.text = "Attack";
											QP.rWing.color = Color.white;
											
										} else if (canBlast && distanceToThis <= actorOffset) {
											QP.rClick.text = "Blast";
											QP.rWing.color = Color.white;
											
										} else {
											QP.rClick.text = "";
											QP.rWing.color = Color.clear;
										}
										
										break;
										
										
									case 22:	case 23: case 24: case 25: case 26: case 27: case 28:	//Vendor, Banker, Innkeeper
										
										QP.rClick.text = "";
										QP.rWing.color = Color.clear;
										
										// Same choice as behaviour 5, except there is no Blocked
										// check on the path.
										if (actReckless && distanceToThis <= actors[whoseTurn].useReach && !actors[whoseTurn].skills.Contains(skill.Archmage)) {
											QP.rClick.text = "Attack";
											QP.rWing.color = Color.white;
										
										} else if (actReckless && canBlast && distanceToThis <= actorOffset) {
											QP.rClick.text = "Blast";
											QP.rWing.color = Color.white;
											
										} else if (actReckless) {
											QP.rClick.text = "";
											QP.rWing.color = Color.clear;
										
										} else if (!actReckless && distanceToThis <= 1) {
											QP.rClick.text = "Talk";
											QP.rWing.color = Color.white;
										}
										
										break;
										
										
									default:	//Travellers and Riders
										
										// Distance 0 means the cursor is on the current actor
										// itself, so it offers Standby or Defense in turn-based
										// play. An ally sharing its behaviour can be given
										// Energize with the Imarcus skill.
										if (distanceToThis == 0 && turnBase) {
											
											if (actReckless) {
												QP.rClick.text = "Standby";
											
											} else {
												QP.rClick.text = "Defense";
											}
											
											QP.rWing.color = Color.white;
										
										} else if (foundActor.behavior == actors[whoseTurn].behavior && actors[whoseTurn].skills.Contains(skill.Imarcus) && turnBase) {
											QP.rClick.text = "Energize";
											QP.rWing.color = Color.white;
											
										} else {
											QP.rClick.text = "";
											QP.rWing.color = Color.clear;
										}
										
										break;
								}
								
								
							} else if (foundItem) {
					
								// Reach is baseReach, or baseMove with the Telekinetic skill.
								int testReach = actors[whoseTurn].baseReach;
								
								if (actors[whoseTurn].skills.Contains(skill.Telekinetic)) {
									testReach = actors[whoseTurn].baseMove;
								}
								
								if (distanceToThis <= testReach)
								{
									QP.rClick.text = "Take";
									QP.rWing.color = Color.white;
								} else {
									
									
									QP.rClick.text = "";
									QP.rWing.color = Color.clear;
								}
								
							} else if (foundEvent) {
								
								int testReach = actors[whoseTurn].baseReach;
								
								if (actors[whoseTurn].skills.Contains(skill.Telekinetic)) {
									testReach = actors[whoseTurn].baseMove;
								}
								
								// Events with mustTouch ignore telekinetic reach and need the
								// actor within one step.
								if (distanceToThis <= testReach && thisEvent.enabled == true && thisEvent.mustTouch == false) {
									QP.rClick.text = "Examine";
									QP.rWing.color = Color.white;
								
								} else if (distanceToThis <= 1 && thisEvent.enabled == true && thisEvent.mustTouch == true) {
									QP.rClick.text = "Examine";
									QP.rWing.color = Color.white;
									
								} else {
									QP.rClick.text = "";
									QP.rWing.color = Color.clear;
								}
								
							}
							
							
							if (foundAnActor) {
								
								//Update Hearts
								int frame = (int)((foundActor.HP * 1.0f) / (foundActor.HPMax * 1.0f) * 8.0f);
								frame = Mathf.Clamp(frame, 0, 7);
								QP.hearts.SetSprite(787 + frame);
								QP.hearts.color = Color.white;
								
							} else {
								QP.hearts.color = Color.clear;
							}
							
							//Risk meter
							float mult = 0.0f;
							
							// The risk gauge only has width in reckless turn-based play, where it
							// is 12 times the actor's risk. The end-turn marker is hidden at that
							// time.
							if (actReckless && turnBase) {
								mult = actors[whoseTurn].risk;
								QP.endTurn.color = Color.clear;
								
							} else {
								QP.endTurn.color = Color.white;
							}
							
							QP.frontGauge.scale = new Vector3(12.0f * mult, 1.5f, 1.0f);
							// The back gauge is 0.5 wider than the front one, so it shows as an
							// edge around it.
							QP.backGauge.scale = new Vector3(12.0f * mult + 0.5f, 1.5f, 1.0f);
							
							
						} else if (!suspend && ready && turnBase && activeFile.floorData[mapC.x, mapC.y] > 0 && canSeeThis) {
							
							QP.hearts.color = Color.clear;
							QP.title.text = "";
							QP.rClick.text = "";
							QP.rWing.color = Color.clear;
							
							Vector3 pos = GetCoordsFromPoint(mapC);
							QP.panel.transform.position = new Vector3(pos.x + 0.5f, pos.y - 140.0f + 0.5f, 50.0f);
							QP.lWing.color = Color.white;
							
							//Risk meter
							float mult = 0.0f;
							
							if (actReckless && turnBase) {
								mult = actors[whoseTurn].risk;
								QP.endTurn.color = Color.clear;
								QP.lClick.text = "Dash";
								
							} else {
								QP.endTurn.color = Color.white;
								QP.lClick.text = "Move";
							}
							
							QP.frontGauge.scale = new Vector3(12.0f * mult, 1.5f, 1.0f);
							QP.backGauge.scale = new Vector3(12.0f * mult + 0.5f, 1.5f, 1.0f);
							
							
						} else {
							//Shrink The Name Panel
							QP.panel.transform.position = new Vector3(0.0f, 0.0f, -100.0f);
						}
					}
					
					// These are updated every frame, not only on refresh, so a change is only
					// noticed in the frame where it happens.
					oldMapC = mapC;
					oldActReckless = actReckless;
					
					// The timer advances 3 units per second and wraps at 1. useTime is a triangle
					// wave: 1 at 0, 0 at 0.5, and back to 1, so timer 0.25 gives 0.5. This pulses
					// the front gauge between orange and dark red.
					timer = (timer + Time.deltaTime * 3.0f) % 1.0f;
					float useTime = Mathf.Abs((timer - 0.5f) * 2.0f);
					QP.frontGauge.color = Color.Lerp(new Color(1.0f, 0.7f, 0.2f), new Color(0.8f, 0.2f, 0.0f), useTime);
					
				}
				
			} catch (Exception e) {
				// Any error in a pass is shown as floating text at the current actor, and the loop
				// keeps running.
				AddFloatingText(e.Message, actors[whoseTurn].position, Color.white, 1, 10.0f);
			}
			
			yield return new WaitForSeconds(oneFrame);
		}
	}
	
	
	
	private IEnumerator ZoomTo (Vector2 target, float speed = 0.25f) {
		
		// suspend stops QuickPanel from showing the panel during the move, and is cleared at the
		// end.
		camMoving = true;
		suspend = true;
		float jumpTimer = 0.0f;
		Vector2 origin = new Vector2(trueCameraPosition.x, trueCameraPosition.y);
		// The camera aims 40 units above the target in y.
		Vector2 destination = target + new Vector2(0.0f, 40.0f);
		
		//Distance, in tiles, from target
		Point op = new Point((int)origin.x, (int)origin.y);
		Point dp = new Point((int)destination.x, (int)destination.y);
		float distance = Gmath.Hyp(op, dp);
		
		// Targets closer than 5 start with the timer already at speed, so the loop is skipped and
		// the camera snaps straight there.
		if (distance < 5) {
			jumpTimer = speed;
		}
		
		bool breakout = false;
		while (jumpTimer < speed && !breakout) {
			
			// SmoothStep eases in and out over speed seconds, and the results are truncated to
			// whole units.
			Vector2 progress = new Vector2((int)Mathf.SmoothStep(origin.x, destination.x, jumpTimer / speed), 
				                           (int)Mathf.SmoothStep(origin.y, destination.y, jumpTimer / speed));
			
			trueCameraPosition = new Vector3((int)progress.x, (int)progress.y, trueCameraPosition.z);
			
			jumpTimer += Time.deltaTime;
			
			// Directional input cancels the glide only outside events and while whoseTurn is 3 or
			// lower.
			if (!eventing && whoseTurn <= 3) {
				
				if (Input.GetAxis("Vertical") != 0.0f || Input.GetAxis("Horizontal") != 0.0f) {
					breakout = true;
				}
			}
				
			yield return new WaitForSeconds(0.0f);
		}
		
		// This runs after a cancelled glide as well, so cancelling makes the camera jump to the
		// destination instead of stopping partway.
		trueCameraPosition = new Vector3((int)destination.x, (int)destination.y, trueCameraPosition.z);
		camMoving = false;
		suspend = false;
	}
}



public class mapEvent {
	
	public string[] command = {};
	
	public mapEvent () {
	}
	
}
public class hud {
	public TextMesh money;
	public TextMesh capacity;
	
	public TextMesh kNor;
	public TextMesh kRar;
	public TextMesh kPre;
	
	public tk2dSprite inv;
	
	public hud() {
		money = new TextMesh();
		capacity = new TextMesh();
		
		kNor = new TextMesh();
		kRar = new TextMesh();
		kPre = new TextMesh();
		
		inv = new tk2dSprite();
	}
}
public struct moveSet {
	public List<Point> range;
	public List<float> cost;
	
	/// <summary>
	/// Stores the given lists themselves, so later changes to them are seen through this value.
	/// </summary>
	public moveSet(List<Point> range, List<float> cost) {
		this.range = range;
		this.cost = cost;
	}
}
public class light {
	public Point grid;
	public Vector2 coord;
	public Color32 color;
	public int range;
	public float life;
	public float age;
	
	/// <summary>
	/// Defaults give a white light of range 4, with both life and age at zero.
	/// </summary>
	public light (){
		grid = new Point(0, 0);
		coord = Vector2.zero;
		color = Color.white;
		range = 4;
		life = 0.0f;
		age = 0.0f;
	}
}
public class statblock {
	public tk2dSprite panel;
	public tk2dSprite inventory;
	public tk2dSprite[] itemPanels;
	public tk2dSprite stats;
	public tk2dSprite heart;
	public TextMesh hp;
	public TextMesh hpMax;
	public TextMesh name;
	public tk2dSprite portrait;
	
	public tk2dSprite alignment;
	public tk2dSprite weapon;
	public tk2dSprite armour;
	public tk2dSprite accessory;
	
	public TextMesh fightLabel;
	public TextMesh fight;
	
	public TextMesh guardLabel;
	public TextMesh guard;
	
	public TextMesh labourLabel;
	public TextMesh labour;
	
	public TextMesh huntLabel;
	public TextMesh hunt;
	
	public TextMesh dodgeLabel;
	public TextMesh dodge;
	
	public TextMesh thwartLabel;
	public TextMesh thwart;
	
	public TextMesh blastLabel;
	public TextMesh blast;
	
	public TextMesh wardLabel;
	public TextMesh ward;
	
	public TextMesh weaveLabel;
	public TextMesh weave;
	
	public statblock() {
	}
}
public class textFloat {
	public TextMesh textMesh;
	public Color color;
	public int size;
	public float life;
	public float age;
	
	/// <summary>
	/// A new float gets size 2 and a life of 1.5, with age counting up from 0.
	/// </summary>
	public textFloat() {
		textMesh = new TextMesh();
		color = Color.white;
		size = 2;
		life = 1.5f;
		age = 0.0f;
	}
}
public class itemDetailPanel {
	public GameObject panel;
	public TextMesh title;
	public tk2dSprite icon;
	public TextMesh details;
	public TextMesh amounts;

	public itemDetailPanel() {
	}
}
public class queuePanel {
	public tk2dSprite panel;
	public tk2dSprite mini;
	public tk2dSprite gauge;
	public int index;
	
	public queuePanel() {
		panel = new tk2dSprite();
		mini = new tk2dSprite();
		// An index of -1 marks a panel that is not yet tied to an entry. The gauge is not created
		// here.
		index = -1;
	}
}


//This is a slick arrow for long range attack
public class slicedSprite {
	
	/// <summary>
	/// Each instance creates a new scene object named ArrowCore as soon as it is constructed.
	/// </summary>
	public GameObject core = new GameObject("ArrowCore");
	public Color color = new Color(1.0f,1.0f,1.0f);
	public bool render = true;
	/// <summary>
	/// Holds nine slots, which stay null until filled elsewhere.
	/// </summary>
	public tk2dSprite[] sprites = new tk2dSprite[9];
	public Vector3 dimensions = new Vector3(48.0f, 38.0f, 1.0f);
	
	public slicedSprite() {}
}
public class persistentEffect {
	
	public int index;
	public Point position;
	public persistentEffect(int i, Point p) {
		index = i;
		position = p;
	}
}



public class merchandise {
	
	public string name;
	public TextMesh nameLabel;
	public int price;
	public TextMesh priceLabel;
	public tk2dSprite icon;
	public GameObject button;
	
	public merchandise() {}
	
}
public class shopPanel {
	
	public tk2dSprite panel;
	/// <summary>
	/// Index of the actor running the shop, presumably into the actors list.
	/// </summary>
	public int actorIndex;
	
	public merchandise[] merch;
	
	public shopPanel() {}
}
public class sleepSpot {
	public Point coords;
	public int distance;
	public string occupant;
	public int index;
	
	public sleepSpot() {}
}
