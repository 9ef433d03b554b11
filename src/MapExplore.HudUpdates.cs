/*
 * Runs three looping Unity coroutines for the map screen. The first builds an item-detail panel,
 * then keeps the HUD counters, the hold-to-use item gauge and the party status display in step
 * with game state. The second recolours the visible floor, wall and prop mesh vertices from
 * ambient, event, sleep-spot, actor and transient lights. The third places and colours minimap
 * dots. The HUD loop stops once HUD is null and the minimap loop once miniMap is null; the
 * lighting loop never exits by itself. All three read the class's actors list, and the lighting
 * loop must reset the floor before adding lights and copying the result onto walls, props and
 * sprites.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class MapExplore : MonoBehaviour {

     /// <summary>
     /// Builds the item-detail panel once, then loops, yielding between passes, until HUD becomes
     /// null. Each pass repositions the panel, drives the consumable-use gauge, refreshes the
     /// money, key and capacity counters, spawns a feedback effect when any of them changes, copies
     /// equipment back from the slot panels when flagged, and updates the party hearts and HP text.
     /// </summary>
     IEnumerator UpdateHud() {
          // The panel is parented to the camera, so it moves with the view; its children are
          // positioned relative to the panel or the icon.
          IDP = new itemDetailPanel();
          IDP.panel = PGUI.MakeGUISquarePanel(cam, new Vector2(screenhalf.x, (float)(Screen.height - 270)), "Item Details Here");
          IDP.panel.transform.Translate( new Vector3(0.0f, 0.0f, -100.0f) );
          IDP.panel.transform.parent = cam.transform;
          IDP.title = IDP.panel.GetComponentInChildren<TextMesh>();
          IDP.title.anchor = TextAnchor.MiddleLeft;
          IDP.title.transform.Translate( new Vector3(-60.0f, 24.0f, -4.0f) );
          IDP.title.text = "Fish Items";
          IDP.icon = sprite.MakeSprite("ItemDetailIcon", IDP.panel.transform.position - new Vector3(64.0f, 64.0f, 1.0f), 7, 0, Color.white, 1.0f);
          IDP.icon.transform.parent = IDP.panel.transform;
          // The six-line placeholder text is only an initial value; the loop later reads the first
          // characters of IDP.details.text to decide whether the shown item is a consumable.
          IDP.details = PGUI.MakeLabel("ItemDetailsText", IDP.icon.transform.position + new Vector3(0.0f, 24.0f, 0.0f), "One \nTwo \nThree \nFour \nFive \nSix", 1, smallhammer, false, TextAnchor.UpperLeft);
          IDP.details.gameObject.GetComponent<LOC>().animated = true;
          IDP.details.transform.parent = IDP.panel.transform;
          IDP.amounts = PGUI.MakeLabel("ItemAmountsText", IDP.icon.transform.position + new Vector3(128.0f, 24.0f, 0.0f), "0.0 \n0.0 \n0.0", 1, smallhammer, false, TextAnchor.UpperRight);
          IDP.amounts.transform.parent = IDP.panel.transform;

          // Offset of the item-use panel from the detail panel; the loop adds a z shift of 0 or
          // -100 to it each pass, depending on whether the shown item can be consumed.
          Vector3 ItemUsePanelOffset = new Vector3(24.0f, 64.0f, -2.0f);
          tk2dSprite IUP = sprite.MakeSprite("ItemUsePanel", IDP.panel.transform.position + ItemUsePanelOffset, 7, 270, Color.white, 1.0f);
          tk2dSprite IUG = sprite.MakeSprite("ItemUseGauge", IUP.transform.position + new Vector3(-42.0f, -4.0f, -1.0f), 7, dot, Color.white, 1.0f);
          IUG.transform.parent = IUP.transform;
          // The gauge keeps this y scale; only its x scale is rewritten each pass to show hold
          // progress.
          IUG.transform.localScale = new Vector3(12.0f, 2.0f, 1.0f);

          // phase is a 0..1 sawtooth that drives the gauge colour; itemCooldown counts how long
          // the use button has been held, up to itemTargetTime seconds.
          float phase = 0.0f;
          float useTime = 0.0f;
          Color c1 = new Color(0.0f, 0.8f, 0.4f);
          Color c2 = new Color(0.0f, 0.5f, 1.0f);
          float itemCooldown = 0.0f;
          float itemTargetTime = 0.5f;

          // Takes the capacity of a location whose status is 3 from the matching codex entry. The
          // break only leaves the inner search, so if several locations have status 3, the last
          // one with a codex match wins.
          int dungeonCapacity = 0;
          foreach (LocationPagingData lpd in Paging.page.locationState) {
               if (lpd.status == 3) {
                    foreach (DungeonDescription dd in codex) {
                         if (dd.name == lpd.name) {
                              dungeonCapacity = dd.capacity;
                              break;
                         }
                    }
               }
          }
          // Raises the capacity to at least 4, so an unmatched location, or a codex capacity below
          // 4, still leaves room for four party members.
          if (dungeonCapacity < 4) {
               dungeonCapacity = 4;
          }

          // Snapshots of the shown counters; each pass compares against them to detect a change.
          // oldCapacity starts as the raw dungeon capacity, but the loop compares it with the
          // remaining capacity, so the first pass flags a change whenever any heroes or services
          // are counted.
          int oldMoney = Paging.page.Money;
          int oldCapacity = dungeonCapacity;
          int oldKNor = Paging.page.kNor;
          int oldKRar = Paging.page.kRar;
          int oldKPre = Paging.page.kPre;

          while (HUD != null) {
               // phase advances 2 per second and wraps at 1, giving a 0.5-second cycle. useTime is
               // a triangle wave: phase 0 gives 1, phase 0.5 gives 0 and phase 0.25 gives 0.5, so
               // the gauge colour swings from c2 to c1 and back.
               phase += Time.deltaTime * 2.0f;
               phase = phase % 1.0f;
               useTime = Mathf.Abs((phase - 0.5f) * 2.0f);
               Color useColor = Color.Lerp(c1, c2, useTime);

               if (showSkills) {
                    bookIcon.SetSprite(199);
               } else {
                    bookIcon.SetSprite(184);
               }

               // In a stronghold with a priority GUI open or inventory management active, the
               // panel follows the cursor 100 units above it, with both axes clamped. Otherwise it
               // tracks the cursor only on x and stays at a fixed height.
               if (isStronghold && (priorityGui.Count > 0 || inventoryManage)) {
                    Vector3 anchor = mouseCursor.transform.position + new Vector3(0.0f, 100.0f, 5.0f);
                    IDP.panel.transform.position = new Vector3(
                         Mathf.Clamp((int)anchor.x, cam.transform.position.x - 448.0f, cam.transform.position.x + 540.0f),
                         Mathf.Clamp((int)anchor.y, cam.transform.position.y - screenhalf.y, cam.transform.position.y + Screen.height / 2 - 270.0f),
                         IDP.panel.transform.position.z
                    );
               } else {
                    // x is held within cam.x - 448 to cam.x + 540. The fixed y uses Screen.height
                    // / 2, which is integer division, so an odd height rounds down.
                    IDP.panel.transform.position = new Vector3(Mathf.Clamp(mouseCursor.transform.position.x + 0.5f, cam.transform.position.x - 448.0f, cam.transform.position.x + 540.0f), cam.transform.position.y + Screen.height / 2 - 270.0f, IDP.panel.transform.position.z);
               }
               IDP.title.transform.position = IDP.icon.transform.position + new Vector3(8.5f, 8.5f, -4.0f);
               IDP.details.transform.position = IDP.icon.transform.position + new Vector3(0.5f, 24.5f, 0.0f);
               // -100 marks a non-consumable, and the button check below tests for 0, so this
               // value serves as both a depth shift and a consumable flag.
               int ConsumableItemOffset = -100;
               if (IDP.details.text != string.Empty && !suspend) {
                    // && binds tighter than ||, so any text starting with "Potion" counts, while
                    // text starting with "Food" counts only outside turn-based mode. The length
                    // checks keep Substring from throwing on short text.
                    if (IDP.details.text.Length >= 6 && IDP.details.text.Substring(0, 6) == "Potion" || (IDP.details.text.Length >= 4 && IDP.details.text.Substring(0, 4) == "Food" && !turnBase)) {
                         ConsumableItemOffset = 0;
                    }
               }
               IUP.transform.position = IDP.panel.transform.position + ItemUsePanelOffset + new Vector3(0.0f, 0.0f, ConsumableItemOffset);
               IUG.color = useColor;

               // Holding the right mouse button over a consumable fills the gauge. The sound plays
               // only on the first held frame, while itemCooldown is still exactly 0. Releasing
               // the button, a non-consumable item or whoahHoldIt resets the timer to 0.
               if (ConsumableItemOffset == 0 && Input.GetMouseButton(1) && !whoahHoldIt) {
                    if (itemCooldown == 0.0f) {
                         gaudio.PlaySFX(21, 0.3f, 1.0f, 0.0f, 0.0f, 1);
                    }
                    itemCooldown = Mathf.Clamp(itemCooldown + Time.deltaTime, 0.0f, itemTargetTime);
               }
               else {
                    itemCooldown = 0.0f;
               }
               // SmoothStep eases the fill. With a 0.5-second target, 0.125 s held gives t = 0.25
               // and a scale of 3t² - 2t³ ≈ 0.156, while 0.25 s gives exactly 0.5.
               IUG.scale = new Vector3(Mathf.SmoothStep(0.0f, 1.0f, itemCooldown / itemTargetTime), IUG.scale.y, IUG.scale.z);

               // The clamp in the hold branch stops itemCooldown exactly at itemTargetTime, which
               // makes this equality test reachable.
               if (itemCooldown == itemTargetTime) {
                    ConsumeSelectedItem();
                    gaudio.PlaySFX(22, 0.1f, 1.0f, 0.0f, 0.0f, 1);
               }

               string str = string.Empty;
               // Zero or negative money shows as an empty string, so the label reads just "$". The
               // key counters below also show blank instead of 0.
               if (Paging.page.Money > 0) {
                    str = Paging.page.Money.ToString();
               }
               if (HUD.money != null) {
                    HUD.money.text = str + "$";
               }
               // Remaining capacity is the dungeon capacity minus heroes and selected services.
               // For example, a capacity of 4 with 3 heroes and 1 service gives 0, which turns the
               // label red.
               int capacity = dungeonCapacity - (Paging.page.heroes.Count + Paging.page.selectedServices.Count);
               HUD.capacity.text = capacity.ToString();
               if (capacity <= 0) {
                    HUD.capacity.color = Color.red;
               }
               else {
                    HUD.capacity.color = Color.white;
               }
               str = string.Empty;
               if (Paging.page.kNor > 0) {
                    str = Paging.page.kNor.ToString();
               }
               if (HUD.kNor != null) {
                    HUD.kNor.text = str;
               }
               str = string.Empty;
               if (Paging.page.kRar > 0) {
                    str = Paging.page.kRar.ToString();
               }
               if (HUD.kRar != null) {
                    HUD.kRar.text = str;
               }
               str = string.Empty;
               if (Paging.page.kPre > 0) {
                    str = Paging.page.kPre.ToString();
               }
               if (HUD.kPre != null) {
                    HUD.kPre.text = str;
               }

               // Any change in money, any of the three key counts or remaining capacity spawns
               // effect 47 near the numerics display. It is parented to the camera so it stays
               // fixed on screen.
               if (oldMoney != Paging.page.Money || oldKNor != Paging.page.kNor || oldKRar != Paging.page.kRar || oldKPre != Paging.page.kPre || oldCapacity != capacity) {
                    GameObject E = effects.spawnEffect(47, numerics.transform.position + new Vector3(0.0f, -24.0f, -1.0f), false, true);
                    E.transform.parent = cam.transform;
               }

               // Snapshots are refreshed after the comparison, so each change triggers the effect
               // once, on the pass it is first seen.
               oldMoney = Paging.page.Money;
               oldCapacity = capacity;
               oldKNor = Paging.page.kNor;
               oldKRar = Paging.page.kRar;
               oldKPre = Paging.page.kPre;

               // instead of passing items into the itemPanels, pass the itemPanels into the item
               // then as items update, pull from the itemPanels for the needed info to
               // determine description. Also can request to change items by acting on the item panels.
               if (updateEquipment && !inventoryManage) {
                    // Copies each slot panel's item back into the matching actor's pack and
                    // equipment fields, then recomputes that actor's status. This assumes actors
                    // and sb hold at least four entries and that each actor's pack is no longer
                    // than its panel list. Clearing the flag afterwards limits the sync to one
                    // pass per request.
                    for (int i = 0; i < 4; i++) {
                         for (int j = 0; j < actors[i].pack.Count; j++) {
                              item thisItem = new item();
                              // The new item() created on the line above is replaced at once by
                              // the slot's item, so the actor gets whatever object the slot holds.
                              thisItem = sb[i].itemPanels[j].GetComponent<ItemSlotScript>().thisItem;
                              actors[i].pack[j] = thisItem;
                              actors[i].weapon = sb[i].weapon.GetComponent<ItemSlotScript>().thisItem;
                              actors[i].armour = sb[i].armour.GetComponent<ItemSlotScript>().thisItem;
                              actors[i].accessory = sb[i].accessory.GetComponent<ItemSlotScript>().thisItem;
                              SetActorStatus(i);
                         }
                    }
                    updateEquipment = false;
               }

               // Only actors with a non-empty name are shown. HP text is clamped to 0..HPMax, so
               // overheal or negative HP never displays, and the heart sprite switches when HP
               // equals HPMax exactly.
               for (int i = 0; i < 4; i++) {
                    if (actors[i].name != string.Empty) {
                         sb[i].hp.text = Mathf.Clamp(actors[i].HP, 0, actors[i].HPMax).ToString();
                         if (actors[i].HP == actors[i].HPMax) {
                              sb[i].heart.SetSprite(186);
                         } else {
                              sb[i].heart.SetSprite(3);
                         }
                    }
               }
               // XPBonus is a fraction shown as a truncated percent; for example, 0.256 gives
               // (int)25.6 = 25, shown as "25%".
               XPBonusText.text = ( (int)(XPBonus * 100.0f) ).ToString() + "%";

               // The follow toggle icon exists only outside strongholds, and it is also
               // null-checked.
               if (!isStronghold) {
                    if (followIcon != null) {
                         if (follow) {
                              followIcon.GetComponent<tk2dSprite>().SetSprite(126);
                         } else {
                              followIcon.GetComponent<tk2dSprite>().SetSprite(127);
                         }
                    }
               }

               // A zero-second wait resumes the loop on a later frame, so the HUD updates about
               // once per frame.
               yield return new WaitForSeconds(0.0f);
          }
     }

     /// <summary>
     /// Recomputes mesh vertex colours every frame. First it resets the floor tiles in a box around
     /// the camera to ambient. Next it adds event lights, sleep-spot lights, actor lights and
     /// transient lights. Then it copies the lit floor colours onto the walls and props in the same
     /// box. Last, it tints actor minis and floating items from their tile. Tile coordinates are
     /// clamped to 0..160 with exclusive upper bounds, so no loop index goes past 159.
     /// </summary>
     IEnumerator UpdateLights() {
          int cullRange = 17; // ideally to maintain performance without breaking the illusion of light, this value is equal to the cam width divided by tile size, rounded up
          // World units per tile along the two axes used by the grid conversion below.
          Point tileSize = new Point(80, 40);

          while (true) {
               // Converts the camera's world position to isometric grid coordinates: i =
               // floor(x/80 + y/40) and j = floor(y/40 - x/80). For example, a camera at (160, 80)
               // gives (2 + 2, 2 - 2) = tile (4, 0).
               Point screenToGrid = new Point(
                    Mathf.FloorToInt(cam.transform.position.x / tileSize.x + cam.transform.position.y / tileSize.y),
                    Mathf.FloorToInt(cam.transform.position.y / tileSize.y - cam.transform.position.x / tileSize.x)
               );

               int jStart = Mathf.Clamp(screenToGrid.y - cullRange, 0, 160);
               int jEnd = Mathf.Clamp(screenToGrid.y + cullRange, 0, 160);
               int iStart = Mathf.Clamp(screenToGrid.x - cullRange, 0, 160);
               int iEnd = Mathf.Clamp(screenToGrid.x + cullRange, 0, 160);

               // Resetting to ambient before adding lights keeps additive colours from piling up
               // across frames. Tiles with no floor mesh have a negative index and are skipped.
               for (int j = jStart; j < jEnd; j++) {
                    for (int i = iStart; i < iEnd; i++) {
                         int index = floorMeshArray[i, j];
                         if (index >= 0) {
                              pseudoSprite ps = floorMeshTracker[index];
                              for (int k = 0; k < 4; k++) {
                                   floorCols[ps.vertices[k]] = AmbientColor;
                              }
                         }
                    }
               }

               // A placed event light is skipped when its colour is black, its range is 0, or its
               // distance from the camera tile minus its range exceeds cullRange, meaning its
               // reach cannot touch the visible box.
               for (int x = 0; x < activeFile.eventsList.Count; x++) {
                    EventData e = activeFile.eventsList[x];
                    Color32 lightCol = new Color32(e.lightR, e.lightG, e.lightB, 255);
                    if (!lightCol.Equals(Color.black) && e.lightRange > 0 && Gmath.Hyp(e.position, screenToGrid) - (float)e.lightRange <= cullRange) {
                         jStart = Mathf.Clamp(e.position.y - e.lightRange, 0, 160);
                         jEnd = Mathf.Clamp(e.position.y + e.lightRange, 0, 160);
                         iStart = Mathf.Clamp(e.position.x - e.lightRange, 0, 160);
                         iEnd = Mathf.Clamp(e.position.x + e.lightRange, 0, 160);
                         for (int j = jStart; j < jEnd; j++) {
                              for (int i = iStart; i < iEnd; i++) {
                                   int index = floorMeshArray[i, j];
                                   if (index >= 0) {
                                        pseudoSprite ps = floorMeshTracker[index];
                                        // Falloff is linear in distance. With range 4, a tile 2
                                        // away gets the light colour times 1 - 2/4 = 0.5, added on
                                        // top of whatever colour the tile already has.
                                        float distance = Gmath.Hyp(e.position, new Point(i, j));
                                        float ratio = distance / (float)e.lightRange;
                                        Color falloffCol = (Color)lightCol * (1.0f - ratio);
                                        for (int k = 0; k < 4; k++) {
                                             floorCols[ps.vertices[k]] = AddColor(floorCols[ps.vertices[k]], falloffCol);
                                        }
                                   }
                              }
                         }
                    }
               }

               // Each sleep spot gets a fixed warm light of range 5. Distance is measured from (i
               // - 1, j - 1), which shifts the bright centre by one tile relative to the spot's
               // coords.
               if (sleepingArrangement.Count > 0) {
                    for (int x = 0; x < sleepingArrangement.Count; x++) {
                         sleepSpot e = sleepingArrangement[x];
                         Color32 lightCol = new Color32(140, 120, 100, 255);
                         int range = 5;
                         if (!lightCol.Equals(Color.black) && range > 0 && Gmath.Hyp(e.coords, screenToGrid) - (float)range <= cullRange) {
                              jStart = Mathf.Clamp(e.coords.y - range, 0, 160);
                              jEnd = Mathf.Clamp(e.coords.y + range, 0, 160);
                              iStart = Mathf.Clamp(e.coords.x - range, 0, 160);
                              iEnd = Mathf.Clamp(e.coords.x + range, 0, 160);
                              for (int j = jStart; j < jEnd; j++) {
                                   for (int i = iStart; i < iEnd; i++) {
                                        int index = floorMeshArray[i, j];
                                        if (index >= 0) {
                                             pseudoSprite ps = floorMeshTracker[index];
                                             float distance = Gmath.Hyp(e.coords, new Point(i - 1, j - 1));
                                             float ratio = distance / (float)range;
                                             Color falloffCol = (Color)lightCol * (1.0f - ratio);
                                             for (int k = 0; k < 4; k++) {
                                                  floorCols[ps.vertices[k]] = AddColor(floorCols[ps.vertices[k]], falloffCol);
                                             }
                                        }
                                   }
                              }
                         }
                    }
               }

               // Actors with an empty name, behaviour 7 or a hidden mini sprite cast no light.
               foreach (actor a in actors) {
                    if (a.name != string.Empty && a.behavior != 7 && a.mini.renderer.enabled) {
                         Color useLightColor = a.lightColor;
                         // lightBoost adds white scaled by boost/100 and extends the range by
                         // boost/25 in integer division. For example, a boost of 50 adds
                         // half-white and 2 tiles of range, while a boost of 24 adds no range.
                         Color boostLightColor = Color.white * (a.lightBoost / 100.0f);
                         useLightColor = AddColor(useLightColor, boostLightColor);
                         int useLightRange = a.lightRange;
                         useLightRange += a.lightBoost / 25;
                         if (Gmath.Hyp(a.position, screenToGrid) - (float)useLightRange <= cullRange) {
                              jStart = Mathf.Clamp(a.position.y - useLightRange, 0, 160);
                              jEnd = Mathf.Clamp(a.position.y + useLightRange, 0, 160);
                              iStart = Mathf.Clamp(a.position.x - useLightRange, 0, 160);
                              iEnd = Mathf.Clamp(a.position.x + useLightRange, 0, 160);
                              for (int j = jStart; j < jEnd; j++) {
                                   for (int i = iStart; i < iEnd; i++) {
                                        int index = floorMeshArray[i, j];
                                        if (index >= 0) {
                                             pseudoSprite ps = floorMeshTracker[index];
                                             float distance = Gmath.Hyp(a.position, new Point(i, j));
                                             float ratio = distance / (float)useLightRange;
                                             Color falloffCol = useLightColor * (1.0f - ratio);
                                             for (int k = 0; k < 4; k++) {
                                                  floorCols[ps.vertices[k]] = AddColor(floorCols[ps.vertices[k]], falloffCol);
                                             }
                                        }
                                   }
                              }
                         }
                    }
               }

               if (lightList.Count > 0) {
                    // Transient lights are walked from last to first so that RemoveAt does not
                    // skip the entry after the removed one.
                    for (int x = lightList.Count - 1; x >= 0; x--) {
                         float ratio = lightList[x].age / lightList[x].life; // this lets us start at 1 and diminish toward zero
                         Color useColor = (Color)lightList[x].color * (1.0f - ratio);
                         // Colour and range shrink linearly with age. For example, life 2, age 0.5
                         // and range 8 give a ratio of 0.25, 75% colour, and a range of (int)6.
                         int useRange = (int)(lightList[x].range * (1.0f - ratio));
                         if (Gmath.Hyp(lightList[x].grid, screenToGrid) - (float)useRange <= cullRange) {
                              jStart = Mathf.Clamp(lightList[x].grid.y - useRange, 0, 160);
                              jEnd = Mathf.Clamp(lightList[x].grid.y + useRange, 0, 160);
                              iStart = Mathf.Clamp(lightList[x].grid.x - useRange, 0, 160);
                              iEnd = Mathf.Clamp(lightList[x].grid.x + useRange, 0, 160);
                              for (int j = jStart; j < jEnd; j++) {
                                   for (int i = iStart; i < iEnd; i++) {
                                        int index = floorMeshArray[i, j];
                                        if (index >= 0) {
                                             pseudoSprite ps = floorMeshTracker[index];
                                             // exception: even with no falloff, put the pixel at 'color' value first
                                             Color falloffCol = useColor;
                                             // The light's own tile always gets the full colour,
                                             // even when the shrunken range is 0. Other tiles lerp
                                             // from black toward the colour by 1 - distance/range.
                                             if (lightList[x].grid.Equals(new Point(i, j)) == false) {
                                                  float distance = Gmath.Hyp(lightList[x].grid, new Point(i, j));
                                                  ratio = distance / (float)useRange;
                                                  falloffCol = Color.Lerp(Color.black, useColor, 1.0f - ratio);
                                             }
                                             for (int k = 0; k < 4; k++) {
                                                  floorCols[ps.vertices[k]] = AddColor(floorCols[ps.vertices[k]], falloffCol);
                                             }
                                        }
                                   }
                              }
                         }
                         // Only lights with a positive life age here; they are removed once age
                         // reaches life. The rest are never aged or removed by this loop.
                         if (lightList[x].life > 0.0f) {
                              lightList[x].age += Time.deltaTime;
                              if (lightList[x].age >= lightList[x].life) {
                                   lightList.RemoveAt(x);
                              }
                         }
                    }
               }

               // the key is this: we are working with coords X and Y where X is always on screen
               // What we have to do is process only a segment of the level, cull that which is offscreen
               // so this means iterating through a box centered around the cameraHolder

               jStart = Mathf.Clamp(screenToGrid.y - cullRange, 0, 160);
               jEnd = Mathf.Clamp(screenToGrid.y + cullRange, 0, 160);
               iStart = Mathf.Clamp(screenToGrid.x - cullRange, 0, 160);
               iEnd = Mathf.Clamp(screenToGrid.x + cullRange, 0, 160);

               // The second pass over the visible box relies on floor colours being final, because
               // walls and props take their colours from the floor.
               for (int j = jStart; j < jEnd; j++) {
                    for (int i = iStart; i < iEnd; i++) {
                         int Sindex = 0;
                         pseudoSprite Sps = new pseudoSprite();
                         // A tile with solid data and a floor copies the floor tile's four vertex
                         // colours, and this relies on every tile with floorData above 0 having a
                         // floor mesh entry. Solid values below 280 use the wall mesh; other
                         // values use the prop mesh.
                         if (activeFile.solidData[i, j] > 0) {
                              if (activeFile.floorData[i, j] > 0) {
                                   int Findex = floorMeshArray[i, j];
                                   pseudoSprite Fps = floorMeshTracker[Findex];

                                   if (activeFile.solidData[i, j] < 280) {
                                        Sindex = wallMeshArray[i, j];
                                        Sps = wallMeshTracker[Sindex];

                                        // The wall's alpha is read from its first vertex before
                                        // the copy and written back to all four vertices, so
                                        // lighting never changes wall transparency. Prop colours
                                        // are copied with the floor's alpha.
                                        byte holdAlpha = wallCols[Sps.vertices[0]].a;
                                        for (int k = 0; k < 4; k++) {
                                             wallCols[Sps.vertices[k]] = floorCols[Fps.vertices[k]];
                                             wallCols[Sps.vertices[k]].a = holdAlpha;
                                        }
                                   } else {
                                        Sindex = propMeshArray[i, j];
                                        Sps = propMeshTracker[Sindex];
                                        for (int k = 0; k < 4; k++) {
                                             propCols[Sps.vertices[k]] = floorCols[Fps.vertices[k]];
                                        }
                                   }
                              }
                              else {
                                   // here we have a tile with solidData, but without floor tile behind it.
                                   // the only possible value here has to be a wall, not a prop, due to Random.Range setup in getPositionNeues
                                   if (i < 159 && j < 159) {
                                        // A wall with no floor of its own borrows colour from the
                                        // floor tiles at (i+1, j), (i, j+1) and (i+1, j+1), in
                                        // that order of preference. The i < 159 and j < 159 guard
                                        // keeps these neighbours inside the 0..159 range.
                                        bool eastNeighbor = false;
                                        bool westNeighbor = false;
                                        bool southeastNeighbor = false;
                                        // Each neighbour read is wrapped in its own try, so a
                                        // failed read just leaves that neighbour flag false.
                                        try {
                                             if (activeFile.floorData[i + 1, j] > 0) {
                                                  eastNeighbor = true;
                                             }
                                        } catch { }
                                        try {
                                             if (activeFile.floorData[i, j + 1] > 0) {
                                                  westNeighbor = true;
                                             }
                                        } catch { }
                                        try {
                                             if (activeFile.floorData[i + 1, j + 1] > 0) {
                                                  southeastNeighbor = true;
                                             }
                                        } catch { }

                                        Sindex = wallMeshArray[i, j];
                                        Sps = wallMeshTracker[Sindex];

                                        byte holdAlpha = wallCols[Sps.vertices[0]].a;

                                        // When both neighbours have floor, vertices 0 and 3 come
                                        // from the (i, j+1) tile and vertices 1 and 2 from the
                                        // (i+1, j) tile, so the wall blends across both. When no
                                        // neighbour has floor, the wall keeps its previous
                                        // colours.
                                        if (eastNeighbor && westNeighbor) {
                                             int Windex = floorMeshArray[i, j + 1];
                                             pseudoSprite Wps = floorMeshTracker[Windex];

                                             int Eindex = floorMeshArray[i + 1, j];
                                             pseudoSprite Eps = floorMeshTracker[Eindex];

                                             wallCols[Sps.vertices[0]] = floorCols[Wps.vertices[0]];
                                             wallCols[Sps.vertices[1]] = floorCols[Eps.vertices[1]];
                                             wallCols[Sps.vertices[2]] = floorCols[Eps.vertices[2]];
                                             wallCols[Sps.vertices[3]] = floorCols[Wps.vertices[3]];
                                        }
                                        else if (eastNeighbor) {
                                             int Findex = floorMeshArray[i + 1, j];
                                             pseudoSprite Fps = floorMeshTracker[Findex];

                                             for (int k = 0; k < 4; k++) {
                                                  wallCols[Sps.vertices[k]] = floorCols[Fps.vertices[k]];
                                             }
                                        }
                                        else if (westNeighbor) {
                                             int Findex = floorMeshArray[i, j + 1];
                                             pseudoSprite Fps = floorMeshTracker[Findex];

                                             for (int k = 0; k < 4; k++) {
                                                  wallCols[Sps.vertices[k]] = floorCols[Fps.vertices[k]];
                                             }
                                        }
                                        else if (southeastNeighbor) {
                                             int Findex = floorMeshArray[i + 1, j + 1];
                                             pseudoSprite Fps = floorMeshTracker[Findex];

                                             for (int k = 0; k < 4; k++) {
                                                  wallCols[Sps.vertices[k]] = floorCols[Fps.vertices[k]];
                                             }
                                        }

                                        // Restores the saved alpha on every branch, including the
                                        // one where no neighbour was found.
                                        for (int k = 0; k < 4; k++) {
                                             wallCols[Sps.vertices[k]].a = holdAlpha;
                                        }
                                   }
                              }
                         }
                    }
               }

               // Each named actor's mini sprite takes the colour of the first vertex of its tile.
               // The try skips actors whose position falls outside the grid or whose tile has no
               // floor mesh.
               foreach(actor a in actors) {
                    if (a.name != string.Empty) {
                         try {
                              int index = floorMeshArray[a.position.x, a.position.y];
                              pseudoSprite ps = floorMeshTracker[index];
                              Color col = floorCols[ps.vertices[0]];
                              a.mini.color = col;
                         } catch { }
                    }
               }

               // Floating items are tinted the same way, without a try, so each one must sit on a
               // tile with a floor mesh.
               foreach (FloatingItem f in activeFile.floatingList) {
                    int index = floorMeshArray[f.position.x, f.position.y];
                    pseudoSprite ps = floorMeshTracker[index];
                    Color col = floorCols[ps.vertices[0]];
                    f.thisSprite.color = col;
               }

               yield return new WaitForSeconds(0.0f);
          }
     }

     /// <summary>
     /// Keeps a minimap centred on the actor whose turn it is, and shows dots for nearby actors
     /// that have a clear path to that actor. It refreshes every 0.1 seconds until miniMap is null.
     /// </summary>
     IEnumerator UpdateMiniMap() {
          Vector3 basePosition = miniMap.transform.position;
          Vector3 mapAnchor = miniMap.transform.localPosition;
          // One dot per actor is made once, before the loop. The dot list never grows, so an actor
          // whose index is beyond the list gets no dot.
          List<tk2dSprite> dots = new List<tk2dSprite>();
          foreach (actor a in actors) {
               tk2dSprite newDot = sprite.MakeSprite("MapDot", basePosition + new Vector3((float)a.position.x, (float)a.position.y, -0.1f), 7, MapExplore.dot, Color.clear, 0.5f);
               newDot.transform.parent = miniMap.transform;
               newDot.color = Color.clear;
               dots.Add(newDot);
          }

          while (miniMap != null) {
               try {
                    // The map and dots show only when no priority GUI, inventory or base screen is
                    // open, and backPanel sits at z 0 or more.
                    if (priorityGui.Count <= 0 && !inventoryManage && !baseManage && backPanel.transform.position.z >= 0.0f) {
                         miniMap.renderer.enabled = true;
                         foreach (tk2dSprite dot in dots) {
                              dot.renderer.enabled = true;
                         }
                    } else {
                         miniMap.renderer.enabled = false;
                         foreach (tk2dSprite dot in dots) {
                              dot.renderer.enabled = false;
                         }
                    }
                    // The map moves by twice the current actor's grid position, at 2 units per
                    // tile, so that actor stays at the fixed anchor (240, 80) relative to
                    // mapAnchor.
                    Vector3 offset = new Vector3((float)(actors[whoseTurn].position.x * 2), (float)(actors[whoseTurn].position.y * 2), 0.0f);
                    miniMap.transform.localPosition = new Vector3(240.0f, 80.0f, 0.0f) + mapAnchor - offset;
                    for (int i = 0; i < dots.Count; i++) {
                         if (i < actors.Count) {
                              Color dotColor = Color.clear;
                              // Dot colour depends on behaviour: 0, 3 and 4 are green, 1 is light
                              // blue, 5 and 50 are yellow, and 6 and 9 are red. Any other value,
                              // or a hidden mini, leaves the dot clear.
                              if ((actors[i].mini != null) && (actors[i].mini.renderer.enabled == true)) {
                                   switch (actors[i].behavior) {
                                        case 0:
                                        case 3:
                                        case 4:
                                             dotColor = Color.green;
                                             break;
                                        case 1:
                                             dotColor = new Color(0.0f, 0.6f, 1.0f, 1.0f);
                                             break;
                                        case 5:
                                        case 50:
                                             dotColor = Color.yellow;
                                             break;
                                        case 6:
                                        case 9:
                                             dotColor = Color.red;
                                             break;
                                   }
                              }
                              // Unnamed actors and actors more than 10 tiles away are hidden.
                              // Actors within range take their dot colour only when
                              // ClearPathBetween succeeds; otherwise the dot keeps the colour from
                              // its last refresh.
                              if (Gmath.StringIsEmpty(actors[i].name) || Gmath.Hyp(actors[i].position, actors[whoseTurn].position) > 10.0f) {
                                   dots[i].color = Color.clear;
                              }
                              else if (Gmath.Hyp(actors[i].position, actors[whoseTurn].position) <= 10.0f && ClearPathBetween(actors[i].position, actors[whoseTurn].position, false)) {
                                   dots[i].color = dotColor;
                              }
                              // During inventory or base management, dots move 1000 units along x
                              // in addition to being hidden.
                              int moveIt = 0;
                              if (inventoryManage || baseManage) {
                                   moveIt = 1000;
                              }
                              // Dot offset from the map is 2 * position - 160 + 1 on each axis;
                              // for example, a tile at (80, 80) lands at (1, 1) from the map's
                              // position.
                              dots[i].transform.position = miniMap.transform.position + new Vector3(
                                   (float)(actors[i].position.x * 2 - 160 + 1 + moveIt),
                                   (float)(actors[i].position.y * 2 - 160 + 1),
                                   -0.1f
                              );
                         }

                         // This check runs inside the outer loop, once per dot, and clears every
                         // dot whose actor index is out of range or null.
                         for (int j = 0; j < dots.Count; j++) {
                              if (j >= actors.Count || actors[j] == null) {
                                   dots[j].color = Color.clear;
                              }
                         }
                    }
               }
               catch (Exception ex) {
                    // Any exception in a refresh is shown as a floating notification at the
                    // current actor's position, and the loop goes on to the next refresh.
                    AddFloatingText(ex.Message, actors[whoseTurn].position, Color.white, FloatingTextTypes.Notification, 10.0f);
               }
               yield return new WaitForSeconds(0.1f);
          }
     }
}
