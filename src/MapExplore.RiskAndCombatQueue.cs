using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class MapExplore : MonoBehaviour {

	//enumerator that constantly updates the left bar border around the screen to indicate risk level
	IEnumerator RiskFrame() {

    //create borders

    //grey
		Color barcolor = new Color(0.1f, 0.1f, 0.1f, 1f);

    //raw asset: Assets/textures/sprites/Erk_0.png
    leftbar = sprite.MakeSprite("leftBar",
      cam.transform.position + new Vector3((Screen.width / -2) - 8, (Screen.height / -2), 4),
          7, 260, barcolor, 1);

    leftbar.transform.parent = cam.transform;

    //raw asset: Assets/textures/sprites/Erk_0.png
    rightbar = sprite.MakeSprite("rightBar",
      cam.transform.position + new Vector3((Screen.width / 2) - 8, (Screen.height / -2), 4),
          7, 260, barcolor, 1);

    rightbar.transform.parent = cam.transform;

    //raw asset: Assets/textures/sprites/Erk_0.png
    topbar = sprite.MakeSprite("topBar",
      cam.transform.position + new Vector3((Screen.width / -2), (Screen.height / -2) - 8, 4),
          7, 259, barcolor, 1);

    topbar.transform.parent = cam.transform;

    //raw asset: Assets/textures/sprites/Erk_0.png
    leftPeg = sprite.MakeSprite("leftPeg",
      cam.transform.position + new Vector3((Screen.width / -2) - 1, (Screen.height / -2) - 1, 3),
          9, 280, barcolor, 1);

    leftPeg.transform.parent = cam.transform;

    //raw asset: Assets/textures/sprites/Erk_0.png
    rightPeg = sprite.MakeSprite("rightPeg",
      cam.transform.position + new Vector3((Screen.width / 2) - 17, (Screen.height / -2) - 1, 3),
          9, 280, barcolor, 1);

    rightPeg.transform.parent = cam.transform;

    //create indicator text
    caution = PGUI.MakeLabel("Caution",
      cam.transform.position + new Vector3((Screen.width / -2) + 12, (Screen.height / 2) - 212, 2),
          string.Empty, 1, 100, false, TextAnchor.LowerLeft);

    caution.transform.parent = cam.transform;

    float posOffset = 0;
    //0 is cautious, 1 is reckless
    float ramp = 0;

    //grey
    Color baseColor = new Color(0.1f, 0.1f, 0.1f, 1);
    //lighter grey
    Color fightColor = new Color(0.3f, 0.3f, 0.3f, 1);
    //dark red
    Color riskColor = new Color(0.9f, 0.1f, 0, 1);

    while (true) {

      //if shift held (temporarily calculate this outside of combat mode)
      bool getShift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

      //as long as not in stronghold
      if (getShift && !isStronghold) {

        // Reckless rises in a quarter second and settles back in half a second; ramp is clamped to
        // 0..1 below.
        ramp += 4 * Time.deltaTime;

        caution.text = "Reckless";

        actReckless = true;
      } else {

          //in stronghold sit in this spot always
          ramp -= 2 * Time.deltaTime;

          caution.text = "Cautious";

          actReckless = false;
      }

      ramp = Mathf.Clamp(ramp, 0f, 1f);

      // The border crawls half a unit per frame, but positions use the truncated offset, so it
      // moves one whole unit every second frame and wraps after 16.
      posOffset += 0.5f;
      //wrap around at 16
      posOffset %= 16f;

      Color borderColor;

      if (turnBase) {
        borderColor = Color.Lerp(fightColor, riskColor, ramp);
      } else {
        borderColor = Color.Lerp(baseColor, riskColor, ramp);
      }

      leftbar.transform.position = cam.transform.position + new Vector3((Screen.width / -2) - 8, (Screen.height / -2) - (int)posOffset, 4);
      rightbar.transform.position = cam.transform.position + new Vector3((Screen.width / 2) - 8, (Screen.height / -2) + (int)posOffset, 4);
      topbar.transform.position = cam.transform.position + new Vector3((Screen.width / -2) + (int)posOffset, (Screen.height / -2) - 8, 4);

      leftbar.color = borderColor;
      rightbar.color = borderColor;
      topbar.color = borderColor;
      leftPeg.color = borderColor;
      rightPeg.color = borderColor;
      // This colour is overwritten on the next line, so only the lerp takes effect: text fades
      // from transparent dark blue when cautious to opaque red when reckless.
      caution.color = new Color(ramp, 0.2f * ramp, 0.2f, ramp);
      caution.color = Color.Lerp(new Color(0, 0, 0.2f, 0), new Color(1f, 0.2f, 0.2f, 1), ramp);

      yield return new WaitForSeconds(0f);
    }
	}

  //view frames
  IEnumerator RiskHalo() {

    //create halo
    GameObject halo = effects.spawnEffect(64, cam.transform.position + new Vector3(0, 0, 12), false, true);
    halo.transform.parent = cam.transform;

    //create subhalo
    GameObject subHalo = effects.spawnEffect(65, cam.transform.position + new Vector3(0, 0, 11), false, true);
    subHalo.transform.parent = cam.transform;

    ParticleSystem haloControls = halo.GetComponent<ParticleSystem>();
    ParticleSystem subhaloControls =subHalo.GetComponent<ParticleSystem>();

    //hide it
    subhaloControls.enableEmission = false;

    bool getShift = false;

    while (true) {

      // Shift is read only on the player's turn while ready, so actReckless holds its last value
      // during the computer's turn; Think clears it.
      if (ready && whoseTurn < 4) {
        //if shift held (temporarily calculate this outside of combat mode)
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {

          //as long as not in stronghold
          if (!isStronghold) {
            getShift = true;
          } else {
            getShift = false;
          }
        } else {
          getShift = false;
        }

        actReckless = getShift;
      }

      haloControls.enableEmission = actReckless;
      // The subhalo emits only while subHaloCountdown is positive; the countdown stops falling
      // once it is zero or below.
      subhaloControls.enableEmission = subHaloCountdown > 0;

      if (subHaloCountdown > 0) {
        subHaloCountdown -= Time.deltaTime;
      }
      
      yield return new WaitForSeconds(oneFrame);
    }
  }

  IEnumerator Shop(int actorIndex) {

    SwitchHudButtons(false);

    actor a = actors[actorIndex];
    int indexOfDialogue = a.dialogueIndex;

    DoEventChoice(a.name, DialogueList[indexOfDialogue].neutralIntro,
                               "Chat", "Leave");

    // Each dialogue step waits until suspend clears, and then priorityGuiSwitch holds the choice
    // that was made.
    while (suspend) {
      yield return new WaitForSeconds(oneFrame);
    }

    //if interested in chatter
    if (priorityGuiSwitch == true) {

      DoEventChoice(a.name, DialogueList[indexOfDialogue].neutralChat,
                                     "Trade", "Leave");
        
      while (suspend) {
        yield return new WaitForSeconds(oneFrame);
      }

      //if interested in trade event
      if (priorityGuiSwitch == true) {

        DoEventShop(actorIndex);

        while (suspend) {
          yield return new WaitForSeconds(oneFrame);
        }

        DoEventMessage(a.name, DialogueList[indexOfDialogue].neutralRefuse);
        
        while (suspend) {
          yield return new WaitForSeconds(oneFrame);
        }
      }

    //if not interested in chatter
    } else if (priorityGuiSwitch == true) {

      //leave
      DoEventMessage(a.name, DialogueList[indexOfDialogue].neutralChat);
        
      while (suspend) {
        yield return new WaitForSeconds(oneFrame);
      }
    }

    SwitchHudButtons(true);
  }

  IEnumerator Think() {

    //suspend normal game logic for the CPU turn, allowing the game to continue
    AIThinking = true;
    ready = false;
    // Isometric map to screen: x-y times 40 across, x+y times 20 down; tile (3,1) gives (80,80).
    Vector2 destination = new Vector2((actors[whoseTurn].position.x - actors[whoseTurn].position.y) * 40, (actors[whoseTurn].position.x + actors[whoseTurn].position.y) * 20);
    StartCoroutine(ZoomTo(destination, 0.25f));

    actReckless = false;

    yield return new WaitForSeconds(1f);

    //don't let turn go until everyone's finished behaving
    bool anyoneMoving = false;

    // This first scan sets anyoneMoving; the loop then polls every quarter second until no actor
    // is Attacking, so ProcessAI runs only after all attacks have finished.
    foreach (actor a in actors) {
      if (a.behavior == Behavior.Attacking) {
        anyoneMoving = true;
      }
    }

    while (anyoneMoving) {

      bool movingcheck = false;

      foreach (actor a in actors) {
        if (a.behavior == Behavior.Attacking) {
          movingcheck = true;
          Debug.Log(a.name + " is moving!");
          break;
        }
      }

      anyoneMoving = movingcheck;

      yield return new WaitForSeconds(0.25f);
      // AIThinking is set again on every poll, so code elsewhere clearing it mid-wait cannot end
      // the computer's turn early.
      AIThinking = true;
    }

    AIThinking = false;

    ProcessAI();
  }

  //coroutine that governs the battle queue on the bottom left corner
  //of the screen
  IEnumerator UpdateCombatQueue() {

    //used to populate combat queue and understand what is in it
    int oldFinishCount = 0;

    //bottom left corner
    Vector3 phasePosition = new Vector3(0, 0, 1);

    //used as a shaping tool to construct and shift around the action gauge as an action bar
    slicedSprite arrow = new slicedSprite();

    bool trip = true;


    //used to create a pulsing light on the pip of whichever combatant has their visual attention
    float timer = 0;

    while (true) {
      
      //if action rosters are zeroed out
      //copy the finished roester to the Active roster
      if (ActiveRoster.Count == 0) {
         
        while (FinishedRoster.Count > 0) {
          ActiveRoster.Add(FinishedRoster[0]);
          FinishedRoster.RemoveAt(0);
        }
      }
      
      //update timer around three times per second
      timer = (timer + Time.deltaTime * 3) % 1;
      //how much that times is doing the action
      float useTime = Mathf.Abs((timer - 0.5f) * 2f);

      //when an actor has moved past a turn and needs their turn bar reset
      //if the active rosters are populated
      if (FinishedRoster.Count > 0 && (oldFinishCount != FinishedRoster.Count)) {

        // unsorted aliases FinishedRoster itself, so the removals below empty the live list; the
        // fresh list assigned afterwards is what keeps the roster populated, so that assignment
        // must stay after this loop.
        List<int> unsorted = FinishedRoster;
        List<int> sorted = new List<int>();

        // Selection sort by descending guile: each pass picks the highest remaining guile and
        // moves it to sorted. On a tie the earlier entry wins, since only a strictly greater guile
        // replaces hg. Duplicate indices are each kept, as Remove drops one occurrence per pass.
        while (unsorted.Count > 0) {
          int hg = unsorted[0];

          for (int i = 0; i < unsorted.Count; i++) {

            if (!sorted.Contains(unsorted[i])) {
              if (actors[unsorted[i]].guile > actors[hg].guile) {
                hg = unsorted[i];
              }
            }
          }

          sorted.Add(hg);
          unsorted.Remove(hg);
        }

        // Rebuilding the roster here also zeroes the risk of every actor in it, so risk resets
        // whenever the finished roster changes size.
        FinishedRoster = new List<int>();

        foreach (int i in sorted) {
          FinishedRoster.Add(i);
          //reset risk to 0
          actors[i].risk = 0;
        }
      }

      // Remembering the count means the sort runs only when an actor joins or leaves the finished
      // roster, not every frame.
      oldFinishCount = FinishedRoster.Count;

      //if the combat queue exists
      if (CombatQueue.Count > 0) {

        //places the actors relative to each other depending on their size
        float placement = 72.5f;

        //sets the z stacking manually, a pain in the butt
        int stack = 15;
        Vector3 targPos;

        foreach (int i in ActiveRoster) {
          foreach (queuePanel q in CombatQueue) {

            //if the parsed panel corresponds to the index of this actor
            if (q.index == i) {

              // Each panel eases halfway to its slot every frame, so it closes about half the
              // remaining gap per frame and never lands exactly, which is why the inequality test
              // guards the lerp.
              targPos = cam.transform.position - screenhalf +
                        new Vector3(placement, phasePosition.y + 2.5f, stack);

              if (q.panel.transform.position != targPos) {

                q.panel.transform.position =
                  Vector3.Lerp(q.panel.transform.position, targPos, 0.5f);
              }

              //show how much risk they've accumulated
              q.gauge.scale = new Vector3((int)(16 * actors[i].risk), 1, 1);
              q.gauge.color = Color.Lerp(new Color(1, 0.7f, 0.2f), new Color(0.8f, 0.2f, 0), useTime);

              //place the next one over
              placement += 42 + (int)(actors[i].size * 40);

              stack++;
              break;
            }
          }
        }

        // A panel with index -1 is the marker between the active and finished rosters; if none is
        // found this frame, one is created further down.
        bool isADot = false;

        //place the indicator over the current actor, which should always be at
        //the head of the active roster
        foreach (queuePanel q in CombatQueue) {

          //if the current slot is a marker slot (-1)
          if (q.index == -1) {

            targPos = cam.transform.position - screenhalf + new Vector3(placement, phasePosition.y + 2.5f, stack);

            if (q.panel.transform.position != targPos) {

              q.panel.transform.position =
                Vector3.Lerp(q.panel.transform.position, targPos, 0.5f);
            }

            isADot = true;
            break;
          }
        }

        //create the arrow if it hasn't been created yet
        if (trip) {

          arrow.core.transform.position = cam.transform.position;
          arrow.core.transform.position += new Vector3(0, 0, 1);

          //25x13 area is replaced by 9 unique squares
          for (int i = 0; i < 9; i++) {

            // Pieces are laid out as a 3x3 grid of 32-unit cells, row by row: i = 5 gives column
            // 2, row 1.
            int xOff = (i % 3) * 32;
            int yOff = Mathf.FloorToInt(i / 3) * 32;

            arrow.sprites[i] = sprite.MakeSprite("arrow" + i.ToString(),
              cam.transform.position - screenhalf +
                        new Vector3(36 + xOff, 26.5f + yOff, 11),
              7, 275 + i, Color.white, 1);

            arrow.sprites[i].transform.parent = arrow.core.transform;
          }

          // The negative y scale flips the arrow vertically and halves it in size.
          arrow.core.transform.localScale = new Vector3(0.5f, -0.5f, 1f);

          arrow.core.transform.parent = cam.transform;

          trip = false;
        }

        if (actReckless) {

          //if attacking the same tile over another in the queue,
          //have the arrow grab a semi-useless visual cue and manifest it visually
          if (mapC.x == actors[whoseTurn].position.x &&
              mapC.y == actors[whoseTurn].position.y) {

            //go length up until the adversary
            float usePlace;

            if (ActiveRoster.Count > 0) {
              // Reckless on its own tile: the arrow reaches past the first active actor's slot,
              // and past the second one too if there is one.
              usePlace = 72.5f + 42 + (int)(actors[ActiveRoster[0]].size * 40);
            } else {
              usePlace = 72.5f + 42;
            }

            //if another actor is in the opposite tile, be entitled to stop at that actor
            if (ActiveRoster.Count > 1) {
              usePlace += 42 + (int)(actors[ActiveRoster[1]].size * 40);
            }
              
            //both of which are offset by availability of another indicator
            arrow.dimensions = new Vector2(usePlace - 46,
                                                  arrow.dimensions.y);

            arrow.color = Color.Lerp(new Color(1, 0.7f, 0.2f), new Color(0.8f, 0.2f, 0), useTime);

          //in this case, you're grasping only for what's in front
          } else {

            arrow.dimensions = new Vector2(placement - 46,
                                                  arrow.dimensions.y);

            arrow.color = Color.Lerp(new Color(1, 0.7f, 0.2f), new Color(0.8f, 0.2f, 0), useTime);
          }

        //otherwise elongate the arrow all the way around, to the player
        } else {

          // The arrow runs past the marker and on past every finished actor with more guile than
          // the current one, as they come before it in the next round.
          int placeOff = 18;
          //only care about those actors that are ALREADY in the next round
          for (int i = 0; i < FinishedRoster.Count; i++) {

            //if the player has a greater guile (faster actor) than someone in the first round
            //offset him by the size of that entity
            if (actors[FinishedRoster[i]].guile > actors[whoseTurn].guile) {
              placeOff += 42 + (int)(actors[FinishedRoster[i]].size * 40);
            }
          }

          arrow.dimensions = new Vector2(placement - 46 + placeOff,
                                                  arrow.dimensions.y);
          arrow.color = new Color(0.6f, 0.8f, 1);
        }

        // The arrow is drawn only while ready is set, so it hides during the computer's turn.
        if (ready && !arrow.render) {
          arrow.render = true;
        } else if (!ready && arrow.render) {
          arrow.render = false;
        }

        //create the marker if it doesn't exist yet
        if (!isADot) {
          queuePanel q = new queuePanel();

          q.panel = sprite.MakeSprite("Dot", cam.transform.position - screenhalf + new Vector3(placement, phasePosition.y + 26.5f, stack),
            7, 268, Color.white, 0.5f);
          q.index = -1;
          q.panel.transform.parent = cam.transform;

          CombatQueue.Add(q);
        }

        // The gap of 18 after the active roster leaves room for the marker.
        placement += 18;
        stack++;

        foreach (int i in FinishedRoster) {
          foreach (queuePanel q in CombatQueue) {

            //if the parsed panel corresponds to the index of this actor
            if (q.index == i) {

              targPos = cam.transform.position - screenhalf +
                        new Vector3(placement, phasePosition.y + 2.5f, stack);

              if (q.panel.transform.position != targPos) {

                q.panel.transform.position =
                  Vector3.Lerp(q.panel.transform.position, targPos, 0.5f);
              }

              //reset risk, and subsequently the monitor, of all actors in the finished roster
              q.gauge.scale = new Vector3(0, 0.5f, 1);

              //place the next one over
              placement += 42 + (int)(actors[i].size * 40);

              stack++;
              break;
            }
          }
        }

      //if it doesn't exist mute the arrow
      } else {
        arrow.color = Color.clear;
      }
      

      //advertise attacking actors stealing priority
      foreach (queuePanel q in CombatQueue) {
        // Negative indices are markers and are never used to index actors. Leading attackers are
        // tinted red, Attacking actors keep their current colour, and the blinker's panel pulses
        // with useTime.
        if (q.index >= 0 && actors[q.index].behavior == Behavior.LeadingAttack) {

          if (q.index == CombatQueueBlinker) {
            q.panel.color = Color.Lerp(new Color(1, 0.5f, 0.5f), new Color(0.3f, 0, 0), useTime);
          } else {
            q.panel.color = new Color(1, 0.5f, 0.5f);
          }

        //let them be for attacking combatants
        } else if (q.index >= 0 && actors[q.index].behavior == Behavior.Attacking) {
          continue;
        } else {
          if (q.index == CombatQueueBlinker) {
            q.panel.color = Color.Lerp(Color.white, new Color(0.2f, 0.2f, 0.2f), useTime);
          } else {
            q.panel.color = Color.white;
          }
        }
      }

      
      //update the arrow, which may be hidden during this time
      UpdateArrow(arrow);

      yield return new WaitForSeconds(0f);
    }
  }

  //update floating textMesh
  IEnumerator UpdateFloatingText() {

    float delay = 0.03f;

    while (true) {
      
      //if objects are floating
      if (floatingTextList.Count > 0) {
        // Walking the list backwards lets RemoveAt drop expired entries without skipping the next
        // one.
        for (int i = floatingTextList.Count - 1; i >= 0; i--) {

          //begin floating up
          floatingTextList[i].textMesh.transform.Translate(new Vector3(0, -1, 0));

          //fade out
          float ratio = 1f - (floatingTextList[i].age / floatingTextList[i].life);

          // Colour is scaled by twice the remaining ratio, so text keeps full strength through the
          // first half of its life, then fades to nothing.
          floatingTextList[i].textMesh.color = floatingTextList[i].color * (ratio * 2);

          //increment age (integrate time passed since last frame)
          floatingTextList[i].age += Time.deltaTime + delay;

          //if exceed its life
          if (floatingTextList[i].age >= floatingTextList[i].life) {

            Destroy(floatingTextList[i].textMesh.gameObject);

            floatingTextList.RemoveAt(i);
          }
        }
      }

      yield return new WaitForSeconds(delay);
    }
  }

  //freaky peeky
  IEnumerator UpdateHelpPage() {

    //fullscreen mesh at high layer depth
    Vector3[] meshVerts = new Vector3[4];
    Vector3 o = cam.transform.position;
    // A unit quad from -1 to 1 that the 640x360 scale below stretches over the view; z 0.41 sets
    // its depth in front of the camera.
    meshVerts[0] = o + new Vector3(-1, -1, 0.41f);
    meshVerts[1] = o + new Vector3(1, -1, 0.41f);
    meshVerts[2] = o + new Vector3(-1, 1, 0.41f);
    meshVerts[3] = o + new Vector3(1, 1, 0.41f);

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

    Vector2[] meshUVs = new Vector2[4];
    // UVs run top to bottom against the vertices, so the texture's top row maps to the quad's
    // negative-y edge.
    meshUVs[0] = new Vector2(0, 1);
    meshUVs[1] = new Vector2(1, 1);
    meshUVs[2] = new Vector2(0, 0);
    meshUVs[3] = new Vector2(1, 0);

    Color32[] meshVCols = new Color32[4];
    Color32 col = new Color32(255, 255, 255, 255);
    meshVCols[0] = col;
    meshVCols[1] = col;
    meshVCols[2] = col;
    meshVCols[3] = col;

    Mesh mesh = new Mesh();
    mesh.vertices = meshVerts;
    mesh.triangles = meshTris;
    mesh.normals = meshNorms;
    mesh.uv = meshUVs;
    mesh.colors32 = meshVCols;

    //add as object
    GameObject help = new GameObject("Help");
    MeshFilter gel = help.AddComponent<MeshFilter>();
    help.AddComponent<MeshRenderer>();

    gel.renderer.material = helpScreen[0];
    gel.mesh = mesh;
    help.transform.localScale = new Vector3(640, 360, 1);
    help.transform.parent = cam.transform;

    while (true) {
      
      if (Input.GetKey(KeyCode.F1) || Input.GetKey(KeyCode.H)) {
        
        // Help page priority: inventory, then base management, then stronghold, then the map page.
        if (inventoryManage) {
          gel.renderer.material = helpScreen[1];
        } else if (baseManage) {
          gel.renderer.material = helpScreen[2];
        } else if (isStronghold) {
          gel.renderer.material = helpScreen[3];
        } else {
          gel.renderer.material = helpScreen[0];
        }

        col = new Color32(255, 255, 255, 255);
        meshVCols[0] = col;
        meshVCols[1] = col;
        meshVCols[2] = col;
        meshVCols[3] = col;
      } else {

        // The overlay is never removed; letting go of the key only drops its vertex alpha to zero.
        col = new Color32(255, 255, 255, 0);
        meshVCols[0] = col;
        meshVCols[1] = col;
        meshVCols[2] = col;
        meshVCols[3] = col;
      }

      // The changed colours must be assigned back to the mesh, because editing the array alone
      // does not change it.
      gel.mesh.colors32 = meshVCols;

      yield return new WaitForSeconds(oneFrame);
    }
  }
}
