/*
 * Builds the map scene's runtime data. It composites a monster sprite sheet from portrait and
 * variation atlases, loads dialogue files, and loads a level file that is then overlaid with the
 * location state saved in Paging.page. It also maps skills to description text. LoadLevelData
 * fills activeFile and ends by calling CreateMapSprites, and LoadCustomMonsterSprites reads
 * activeFile.attendee, so a level must already be loaded before the sprite sheet is built. Shared
 * state includes activeFile, Paging.page, DialogueList, eventTriggers, ongoingEffects and the tk2d
 * sprite collection slot 11.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public partial class MapExplore : MonoBehaviour {
	/// <summary>
	/// Packs one 80x64 cell per generated sprite into a 1024x1024 sheet, 12 cells per row, using
	/// skinIndex as the running cell number. Attendee names that match no roster file are drawn
	/// first, then saved heroes that HeroExists rejects. The sheet is saved as a PNG and registered
	/// as sprite collection 11.
	/// </summary>
	void LoadCustomMonsterSprites(){
		// Every pixel is set transparent so that cells never written stay empty in the saved PNG
		// and in the collection.
		Texture2D tex = new Texture2D(1024,1024);
		//BLANKIFY SPRITE
		for (int y=0; y < 1024; y++) {
			for (int x=0; x < 1024; x++) {
				tex.SetPixel(x,y,Color.clear);
			}
		}
		int skinIndex = 0;
		//IDENTIFY CUSTOM SPRITES
		string[] guyfiles = System.IO.Directory.GetFiles(Application.dataPath+"/../Roster/");
		for (int s=0; s < guyfiles.Length; s++) {
			string[] spl = guyfiles[s].Split('/');
			guyfiles[s] = spl[spl.Length-1];
			guyfiles[s] = guyfiles[s].Substring(0,guyfiles[s].Length-4);
		}
		List<string> spawnlist = new List<string> ();
		// Walks the 160x160 attendee grid with the second index outer. A name placed several times
		// is listed several times, and each copy gets its own cell.
		for (int s = 0; s < 160; s++) {
			for (int k = 0; k < 160; k++) {
				if(activeFile.attendee[k,s] != null){
					spawnlist.Add(activeFile.attendee[k,s]);
				}
			}
		}
		for (int s=0; s < spawnlist.Count; s++) {
			bool go = true;
			//CHECK EACH DATA OBJECT AGAINST THE CUSTOMSPRITE LISTS. IF THERE IS A MATCH, GO = FALSE
			if(spawnlist[s] == "PCRandom"){
				go = false;
			}
			foreach(string str in guyfiles){
				if(str == spawnlist[s]){ go = false; break; }
			}
			if(go){
				actor her = GetHero(spawnlist[s]);
				// Size 0 gives a 40-pixel-wide sprite and size 1 an 80-pixel one; height is always
				// 64, matching the holder cell.
				int width = 40+40*her.size;
				int height = 64;
				//Create temporary texture to hold this sprite
				Texture2D holder = new Texture2D(80,64);
				for (int y=0; y < 64; y++) {
					for (int x=0; x < 80; x++) {
						holder.SetPixel(x,y,Color.clear);
					}
				}
				holder.Apply();
				//BASE PORTRAIT
				int ind;
				int bx;
				int by;
				int dif;
				// Finds the portrait in charBase, counting rows from the top of the atlas because
				// texture y grows upward. Small portraits sit 51 per row; ind 53 gives column 2
				// and row 1, so bx=80 and by=64*30=1920. dif=20 centres a 40-wide small sprite in
				// the 80-wide cell. Large portraits sit 25 per row with no offset.
				if(her.size == 0){
					ind = her.portraitIndex;
					bx = 40*(ind%51);
					by = 64*(31-(ind/51));
					dif = 20;
				} else{
					ind = her.portraitIndex;
					bx = 80*(ind%25);
					by = 64*(25-(ind/25));
					dif = 0;
				}
				// Only pixels with non-zero alpha are copied, so the portrait lands on the clear
				// holder and later variation layers stack over it.
				for (int y=0; y < height; y++) {
					for (int x=0; x < width; x++) {
						Color c = charBase.GetPixel(bx+x,by+y);
						if(c.a != 0){
							holder.SetPixel(x+dif,y,c);
						}
					}
				}
				// A variationState of -1 means "random" when the hero has any small or large
				// variation; the state is Random.value*8 truncated to an integer.
				if(her.variationState == -1){
					if(her.smallVariation >= 0 || her.largeVariation >= 0){ her.variationState = (int)(UnityEngine.Random.value*8f); } //The "random" override
				}
				// Records the state used for each generated attendee cell, in cell order; saved
				// heroes in the second loop add nothing here.
				MonsterVariantHoldover.Add(her.variationState);
				int pri = her.variationState;
				// Treats the state as a bit mask of 4, 2 and 1, drawing one layer per set bit,
				// highest first, so the layer for bit 1 ends up on top. State 5 draws the 4 layer
				// and then the 1 layer; 0 or -1 draws none. Each small variation owns a 120-wide
				// block of three 40-wide layers, 17 per row, at offsets 0, 40 and 80. Each large
				// variation owns a 240-wide block, 8 per row, at offsets 0, 80 and 160.
				while(pri > 0){
					if(pri >= 4){
						if(her.size == 0){
							ind = her.smallVariation;
							bx = 120*(ind%17)+80;
							by = 64*(15-(ind/17));
							dif = 20;
						} else{
							ind = her.largeVariation;
							bx = 240*(ind%8)+160;
							by = 64*(7-(ind/8));
							dif = 0;
						}
						for (int y=0; y < height; y++) {
							for (int x=0; x < width; x++) {
								Color c = monsterVariations.GetPixel(bx+x,by+y);
								if(c.a != 0){
									holder.SetPixel(x+dif,y,c);
								}
							}
						}
						pri -= 4;
					} else if(pri >= 2){
						if(her.size == 0){
							ind = her.smallVariation;
							// Example: small variation 18 with bit 2 gives column 1, so
							// bx=120+40=160, and row 1, so by=64*(15-1)=896.
							bx = 120*(ind%17)+40;
							by = 64*(15-(ind/17));
							dif = 20;
						} else{
							ind = her.largeVariation;
							bx = 240*(ind%8)+80;
							by = 64*(7-(ind/8));
							dif = 0;
						}
						for (int y=0; y < height; y++) {
							for (int x=0; x < width; x++) {
								Color c = monsterVariations.GetPixel(bx+x,by+y);
								if(c.a != 0){
									holder.SetPixel(x+dif,y,c);
								}
							}
						}
						pri -= 2;
					} else if(pri >= 1){
						if(her.size == 0){
							ind = her.smallVariation;
							bx = 120*(ind%17);
							by = 64*(15-(ind/17));
							dif = 20;
						} else{
							ind = her.largeVariation;
							bx = 240*(ind%8);
							by = 64*(7-(ind/8));
							dif = 0;
						}
						for (int y=0; y < height; y++) {
							for (int x=0; x < width; x++) {
								Color c = monsterVariations.GetPixel(bx+x,by+y);
								if(c.a != 0){
									holder.SetPixel(x+dif,y,c);
								}
							}
						}
						pri --;
					}
				}
				//PLACE INTO GROWING SPRITESHEET
				for (int y = 0; y < 64; y++) {
					for (int x = 0; x < 80; x++) {
						int hx = x;
						int hy = y;
						int tx = (skinIndex%12)*80+x;
						int ty = (skinIndex/12)*64+y;
						tex.SetPixel(tx,ty,holder.GetPixel(hx,hy));
					}
				}
				// skinIndex is not reset between the two loops, so saved-hero cells follow
				// straight after the attendee cells.
				skinIndex ++;
			}
		}
		// Each saved hero that HeroExists rejects gets a cell built from the GetHero template
		// named by its crime. The cell index is stored in monsterSkin before skinIndex advances,
		// so the hero can find its sprite in collection 11.
		for (int s=0; s < Paging.page.heroes.Count; s++) {
			SavedHero sh = Paging.page.heroes[s];
			if(!HeroExists(sh.name)){
				Paging.page.heroes[s].monsterSkin = skinIndex;
				actor her = GetHero(sh.crime);
				int width = 40+40*her.size;
				int height = 64;
				//Create temporary texture to hold this sprite
				Texture2D holder = new Texture2D(80,64);
				for (int y=0; y < 64; y++) {
					for (int x=0; x < 80; x++) {
						holder.SetPixel(x,y,Color.clear);
					}
				}
				holder.Apply();
				//BASE PORTRAIT
				int ind;
				int bx;
				int by;
				int dif;
				if(her.size == 0){
					ind = her.portraitIndex;
					bx = 40*(ind%51);
					by = 64*(31-(ind/51));
					dif = 20;
				} else{
					ind = her.portraitIndex;
					bx = 80*(ind%25);
					by = 64*(25-(ind/25));
					dif = 0;
				}
				for (int y=0; y < height; y++) {
					for (int x=0; x < width; x++) {
						Color c = charBase.GetPixel(bx+x,by+y);
						if(c.a != 0){
							holder.SetPixel(x+dif,y,c);
						}
					}
				}
				// The variant stored with the saved hero drives its layers. -1 again means random,
				// here drawn with the integer Random.Range(0,8), which returns 0 to 7.
				her.variationState = sh.variant;
				if(her.variationState == -1){
					if(her.smallVariation >= 0 || her.largeVariation >= 0){ 
						her.variationState = (int)(Mathf.Round((float)UnityEngine.Random.Range(0,8))%8f);
					} //The "random" override
				}
				int pri = her.variationState;
				while(pri > 0){
					if(pri >= 4){
						if(her.size == 0){
							ind = her.smallVariation;
							bx = 120*(ind%17)+80;
							by = 64*(15-(ind/17));
							dif = 20;
						} else{
							ind = her.largeVariation;
							bx = 240*(ind%8)+160;
							by = 64*(7-(ind/8));
							dif = 0;
						}
						for (int y=0; y < height; y++) {
							for (int x=0; x < width; x++) {
								Color c = monsterVariations.GetPixel(bx+x,by+y);
								if(c.a != 0){
									holder.SetPixel(x+dif,y,c);
								}
							}
						}
						pri -= 4;
					} else if(pri >= 2){
						if(her.size == 0){
							ind = her.smallVariation;
							bx = 120*(ind%17)+40;
							by = 64*(15-(ind/17));
							dif = 20;
						} else{
							ind = her.largeVariation;
							bx = 240*(ind%8)+80;
							by = 64*(7-(ind/8));
							dif = 0;
						}
						for (int y=0; y < height; y++) {
							for (int x=0; x < width; x++) {
								Color c = monsterVariations.GetPixel(bx+x,by+y);
								if(c.a != 0){
									holder.SetPixel(x+dif,y,c);
								}
							}
						}
						pri -= 2;
					} else if(pri >= 1){
						if(her.size == 0){
							ind = her.smallVariation;
							bx = 120*(ind%17);
							by = 64*(15-(ind/17));
							dif = 20;
						} else{
							ind = her.largeVariation;
							bx = 240*(ind%8);
							by = 64*(7-(ind/8));
							dif = 0;
						}
						for (int y=0; y < height; y++) {
							for (int x=0; x < width; x++) {
								Color c = monsterVariations.GetPixel(bx+x,by+y);
								if(c.a != 0){
									holder.SetPixel(x+dif,y,c);
								}
							}
						}
						pri --;
					}
				}
				//PLACE INTO GROWING SPRITESHEET
				for (int y = 0; y < 64; y++) {
					for (int x = 0; x < 80; x++) {
						int hx = x;
						int hy = y;
						int tx = (skinIndex%12)*80+x;
						int ty = (skinIndex/12)*64+y;
						tex.SetPixel(tx,ty,holder.GetPixel(hx,hy));
					}
				}
				skinIndex ++;
			}
		}
		// Apply must come after all SetPixel calls, so that the texture handed to the sprite
		// collection holds the finished cells.
		tex.Apply();
		byte[] bytes = tex.EncodeToPNG();
		// The sheet is also written to CustomSprites as a PNG, overwriting any earlier file of
		// that name.
		System.IO.File.WriteAllBytes(Application.dataPath+"/../CustomSprites/AA-CustomMonsters.png",bytes);
		string[] spriteNames = new string[200];
		Rect[] spriteRects = new Rect[200];
		Vector2[] spriteCenters = new Vector2[200];
		// Defines 200 regions whose index follows the same 12-per-row layout as skinIndex. Region
		// 13 has x=80 and y=1024-64*2=896, size 80x64, with its anchor at (40,52) inside the cell.
		// All regions share one name.
		for (int h = 0; h < 200; h++) {
			spriteNames[h] =  "CustomSprite";
			spriteRects[h] = new Rect(80*(h%12),1024-64*(1+h/12),80,64);
			spriteCenters[h] = new Vector2(40,52);
		}
		// Slot 11 is replaced on every call. Point filtering keeps the composited pixel art from
		// blurring, and customCharShader is used to draw these sprites.
		sprite.spriteCollections[11] = tk2dSpriteCollectionData.CreateFromTexture(tex, tk2dSpriteCollectionSize.PixelsPerMeter(0.5f), spriteNames,spriteRects,spriteCenters);
		sprite.spriteCollections[11].textures[0].filterMode = FilterMode.Point;
		sprite.spriteCollections[11].material.shader = customCharShader;
	}
	/// <summary>
	/// Reads every file in the Dialogue folder, sorted by path so that DialogueList has a stable
	/// order, and appends each deserialized Dialogue to DialogueList without clearing it first.
	/// </summary>
	void LoadDialogueData(){
		string[] paths = System.IO.Directory.GetFiles(Application.dataPath+"/../Dialogue");
		List<string> pathList = new List<string>();
		foreach(string name in paths){ pathList.Add(name); }
		pathList.Sort();
		paths = new string[pathList.Count];
		for (int i = 0; i < pathList.Count; i++) {
			paths[i] = pathList[i];
		}
		for (int u=0; u < paths.Length; u++) {
			string path = paths[u];
			// The cast requires each file in the folder to deserialize to a Dialogue.
			Dialogue holder = (Dialogue)EasySerializer.DeserializeObjectFromFile(path);
			string ckLast = path;
			// Only files whose path ends in "Mute.bbd" keep their lines as stored. For all others,
			// every line is wrapped in double quotes, so Hello becomes "Hello", and an empty or
			// null line becomes two quote characters.
			if(ckLast.Substring(ckLast.Length-8,8) != "Mute.bbd"){
				holder.civilChat = "\""+holder.civilChat+"\"";
				holder.civilDismiss = "\""+holder.civilDismiss+"\"";
				holder.civilIntro = "\""+holder.civilIntro+"\"";
				holder.civilNo = "\""+holder.civilNo+"\"";
				holder.civilYes = "\""+holder.civilYes+"\"";
				holder.hostileIntro = "\""+holder.hostileIntro+"\"";
				holder.hostileRansomFailure = "\""+holder.hostileRansomFailure+"\"";
				holder.hostileRansomSuccess = "\""+holder.hostileRansomSuccess+"\"";
				holder.hostileRecruitFailure = "\""+holder.hostileRecruitFailure+"\"";
				holder.hostileRecruitSuccess = "\""+holder.hostileRecruitSuccess+"\"";
				holder.hostileRelease = "\""+holder.hostileRelease+"\"";
				holder.neutralAccept = "\""+holder.neutralAccept+"\"";
				holder.neutralChat = "\""+holder.neutralChat+"\"";
				holder.neutralIntro = "\""+holder.neutralIntro+"\"";
				holder.neutralRecruit = "\""+holder.neutralRecruit+"\"";
				holder.neutralRefuse = "\""+holder.neutralRefuse+"\"";
				holder.trustChat = "\""+holder.trustChat+"\"";
				holder.trustDismiss = "\""+holder.trustDismiss+"\"";
				holder.trustIntro = "\""+holder.trustIntro+"\"";
				holder.trustNo = "\""+holder.trustNo+"\"";
				holder.trustYes = "\""+holder.trustYes+"\"";
			}
			DialogueList.Add(holder);
		}
	}
	/// <summary>
	/// Loads the level named by LevelToLoad, or by fileName when LevelToLoad is empty, and leaves
	/// both fields equal. It then applies the saved state for that location from Paging.page and
	/// finally builds the map sprites.
	/// </summary>
	void LoadLevelData(){
		if (!Gmath.StringIsEmpty (LevelToLoad)) {
			fileName = LevelToLoad;
		}else{
			LevelToLoad = fileName;
		}
		Paging.page.location = LevelToLoad; //LEAVE THIS HERE UNLESS YOU LIKE BREAKING THINGS
		// The level file path is Application.dataPath, then filePath, then fileName with ".bbm"
		// appended.
		string path = Application.dataPath+filePath + fileName + ".bbm";
		activeFile = (SaveData)EasySerializer.DeserializeObjectFromFile(path);
		//REMOVE DEAD HEROES.. (FROM ANY FURTHER DATA YES)
		for (int y=0; y < 160; y++) {
			for (int x=0; x < 160; x++) {
				foreach(string name in Paging.page.playedHeroes){
					if(activeFile.attendee[x,y] == name){
						activeFile.attendee[x,y] = null;
					}
				}
			}
		}
		//CHECK FOR VARIATIONS IN CAMPUS PAGING
		LocationPagingData pag = new LocationPagingData();
		foreach(LocationPagingData d in Paging.page.locationState){
			if(d.name == LevelToLoad){
				pag = d;
				if(pag.status == 5){
					repop = true;
				}
			}
		}
		if(pag.specialDataList != null){
			foreach(specialDataPage sdp in pag.specialDataList){
				// Saved special data is sorted by index. Values below 100, or equal to
				// OpenDoorVal, are written into the specialData grid. Values from 100 to 199
				// become a persistent effect numbered index-100, so 105 becomes effect 5 at that
				// position. Any other value is dropped.
				if(sdp.index < 100 || sdp.index == OpenDoorVal){
					activeFile.specialData[sdp.position.x,sdp.position.y] = sdp.index;
				}else if(sdp.index < 200 && sdp.index < 10000){
					ongoingEffects.Add(new persistentEffect(sdp.index-100,sdp.position));
				}else{
					
				}
			}
		}
		// A saved door switch list replaces the one from the level file.
		if (pag.doorSwitchList != null) {
			activeFile.doorSwitchList = pag.doorSwitchList;
		}
		//LOAD: ATTENDEESLIST
		string[] gf = System.IO.Directory.GetFiles(Application.dataPath+"/../Roster/");
		for (int i=0; i < gf.Length; i++) {
			gf[i] = gf[i].Substring(0,gf[i].Length-4);
		}
		int EnemiesLeft = 0;
		// When a saved attendee list exists, the file's grid is thrown away and rebuilt from it,
		// again skipping played heroes, so only saved placements remain.
		if (pag.attendeeList != null) {
			activeFile.attendee = new string[160,160];
			foreach(attendeePage att in pag.attendeeList){
				if(!Paging.page.playedHeroes.Contains(att.name)){ //SO FAR THIS IS PLENTY
					activeFile.attendee[att.position.x,att.position.y] = att.name;
					EnemiesLeft ++;
				}
			}
		}
		//LOAD: EVENTSLIST AND UPDATE POSITIONS
		if (pag.eventsList != null) {
			activeFile.eventsList = new List<EventData>();
			foreach(EventDataPage e in pag.eventsList){
				activeFile.eventsList.Add(e.ED);
				activeFile.solidData[e.ED.position.x,e.ED.position.y] = (ushort)e.skin;
			}
		}
		//LOAD: AMBIENT LIGHT DATA (INCL CORRECTING BYTE->FLOAT)
		if(pag.ambientR + pag.ambientG + pag.ambientB > 0f){
			activeFile.lightR = pag.ambientR;
			activeFile.lightG = pag.ambientG;
			activeFile.lightB = pag.ambientB;
		}
		AmbientColor = new Color32((byte)(activeFile.lightR*255),(byte)(activeFile.lightG*255),(byte)(activeFile.lightB*255),(byte)255);
		//NEW AND IMPROVED SCRIPT SYSTEM!! (REQUIRES MOST DATA TO SORT AND LOAD FIRST!)
		if (activeFile.eventsList == null) {
			activeFile.eventsList = new List<EventData>();
		}
		foreach (EventData e in activeFile.eventsList) {
			string rawScript = e.script;
			mapEvent newEvent = new mapEvent();
			newEvent.command = rawScript.Split(';');
			eventTriggers.Add(newEvent);
		}
		// Guarantees a non-null floating item list for code that runs after loading.
		if(activeFile.floatingList == null) {
			activeFile.floatingList = new List<FloatingItem>();
		}
		selectedServices = Paging.page.selectedServices;
		// Called last, once activeFile holds the file data with all saved overrides applied.
		CreateMapSprites ();
	}
	/// <summary>
	/// Returns the skill's enum name, a newline, then its description; Fleet gives "Fleet\nYour
	/// movement rate increases by one." Mindspeak and Command share one text.
	/// </summary>
	public static string LookupSkillDescription(skill sk){
		string str = sk.ToString()+"\n";
		switch(sk){
		// Any skill without its own case returns an empty string rather than just its name.
		default: str = string.Empty; break;
		case skill.Strength: str += "Increases physical damage proportional to your Fight statistic."; break;
		case skill.Wielder: str += "Doubles the physical bonus of your equipped weapon."; break;
		case skill.OverPower: str += "Your physical attacks increase your targets' risk."; break;
		case skill.Counterstrike: str += "Taking physical damage reduces your risk. \nStacks with 'Advantage'"; break;
		case skill.Intimidating: str += "All enemies will hesitate more frequently."; break;
		case skill.Warlord: str += "Raises base physical damage for you and all allies. "; break;
		case skill.Meatshield: str += "Reduces all enemies' base physical damage."; break;
		case skill.SecondSkin: str += "Doubles the protection bonus of your equipped armour."; break;
		case skill.Indomitable: str += "Adds temporary 'Invulnerable' status when you first start bleeding."; break;
		case skill.ActiveDefense: str += "Attackers generate more risk when attacking you."; break;
		case skill.Longevity: str += "Gain additional maximum hit points equal to your level. "; break;
		case skill.Toughness: str += "Regenerate some hit points whenever you gain 'Defense' status."; break;
		case skill.Hardworking: str += "You can attempt labour challenges. "; break;
		case skill.Healthy: str += "Gain additional maximum hit points equal to your level.\nFood is twice as effective for you."; break;
		case skill.Mule: str += "Your carrying load increases by one. Stacks with 'ExtraPockets' and 'MagicBag'."; break;
		case skill.GetPumped: str += "Regenerate some hit points whenever you complete a labour challenge \nwith a 'Good' or better result."; break;
		case skill.Stamina: str += "Reduces the damage you receive from a failed labour attempt.\nDoubles your manpower contribution."; break;
		case skill.DownToEarth: str += "Greatly improves the success rate of conscription attempts. "; break;
		case skill.Dangerous: str += "Improves your chances of landing a critical hit and increases the \ndamage it deals. Works with both weapons and magic. "; break;
		case skill.Fleet: str += "Your movement rate increases by one."; break;
		case skill.Graceful: str += "Generates less risk when you make physical or magical attacks."; break;
		case skill.Butcher: str += "Unintelligent enemies will drop food if you strike the deathblow with a weapon. "; break;
		case skill.Merciless: str += "You deal dramatically increased damage to bloodied enemies. "; break;
		case skill.Staggering: str += "Whenever you score a critical hit, your target immediately gains the 'Fumble' status."; break;
		case skill.Sidestep: str += "Improves your chances of evading physical and magical attacks. "; break;
		case skill.Stealthy: str += "Line of sight to neutral creatures will not cause them to become hostile. "; break;
		case skill.Untouchable: str += "Your chances of evading physical and magical attacks dramatically \nimprove whenever you have the 'Defense' status. "; break;
		case skill.Battledance: str += "Your enemies' risk dramatically increases whenever you evade their physical attacks."; break;
		case skill.Advantage: str += "Taking physical damage reduces your risk. Stacks with 'Counterstrike'"; break;
		case skill.WhisperWalk: str += "You do not generate risk while moving, even when enemies are nearby."; break;
		case skill.Crafty: str += "You can attempt thwart challenges."; break;
		case skill.ExtraPockets: str += "Your carrying load increases by one. Stacks with 'Mule' and 'MagicBag'."; break;
		case skill.Shrewd: str += "Greatly improves the success rate of ransom attempts. "; break;
		case skill.Repurpose: str += "You gain a piece of junk when you complete a thwart challenge with a 'Good' or better result.\nYou gain some money when attacking enemies with weapons."; break;
		case skill.Jimmy: str += "When you unlock a door, your keys are downgraded instead of lost. \nA normal key downgrades to money. "; break;
		case skill.Reflexive: str += "Reduces the damage you receive from a failed thwart attempt.\nIncreases your manpower contribution by one thousand points."; break;
		case skill.Arcus: str += "You can cast the spell 'Arcus' when enemies are outside of weapon range. \nArcus can be influenced by the mana of equipped weapons.";break;
		case skill.PsychicRipple: str += "Enemies fumble and lose defensive stance whenever they fully ward against your spells."; break;
		case skill.Imarcus: str += "The primary target of your spells gain lingering ailments. \nYou can also energize allies to heal them and grant enhancing effects.";break;
		case skill.LifeDrain: str += "Whenever your spells deal damage to an enemy, you regenerate hit points \nequal to a portion of the damage. "; break;
		case skill.Arximum: str += "Your offensive spells explode, damaging enemies in a tight radius. "; break;
		case skill.Archmage: str += "Your spells generate considerably less risk than before and can be cast at shorter range.";break;
		case skill.Dispersal: str += "The base damage of spells cast against you is reduced by a random amount. \nThis can reduce the spell to zero damage. "; break;
		case skill.HealingAura: str += "You and adjacent allies regenerate some hit points whenever you gain the 'Defense' status."; break;
		case skill.Conversion: str += "Whenever you fully ward a spell, you regenerate some hit points.";break;
		case skill.Apothecary: str += "When you consume a potion, it affects all party members. "; break;
		case skill.EnergyWave: str += "When you gain the 'Defense' status, all allies' risk is eliminated."; break;
		case skill.Backlash: str += "Whenever you fully ward a spell, the enemy who cast it immediately gains the 'Fumble' status. "; break;
		case skill.Ritualist: str += "You can attempt weave challenges."; break;
		case skill.Telekinetic: str += "Your reach outside of combat increases dramatically. "; break;
		case skill.MagicBag: str += "Your carrying load increases by one. Stacks with 'Mule' and 'ExtraPockets'."; break;
		case skill.Mindspeak:case skill.Command: str += "You can attempt negotiation with any creature, regardless of intelligence.\nIncreases your manpower contribution by an amount equal to your level times your band size."; break;
		case skill.Lambent: str += "Personal light level increases dramatically."; break;
		case skill.Alchemy: str += "You create a potion whenever you complete a weave challenge \nwith a 'Good' or better result."; break;
		case skill.PackMule: str += "Your carrying load is maximized at five. "; break;
		case skill.BeastTongue: str += "You can attempt to negotiate with animals."; break;
		case skill.Luxsoul: str += "You are resistant to Lux, but take additional damage from Max and Pox. \nYour natural magic is Luxus instead of Arcus."; break;
		case skill.Maxsoul: str += "You are resistant to Max, but take additional damage from Lux and Nix. \nYour natural magic is Maxus instead of Arcus."; break;
		case skill.Nixsoul: str += "You are resistant to Nix, but take additional damage from Max and Rex. \nYour natural magic is Nixus instead of Arcus."; break;
		case skill.Poxsoul: str += "You are resistant to Pox, but take additional damage from Lux and Rex. \nYour natural magic is Poxus instead of Arcus."; break;
		case skill.Rexsoul: str += "You are resistant to Rex, but take additional damage from Nix and Pox. \nYour natural magic is Rexus instead of Arcus.";break;
		case skill.Allure: str += "Creatures accumulate risk whenever they begin a turn next to you, \nand they may sometimes fumble when making normal attacks against you.";break;
		case skill.Archer: str += "Your normal, unarmed attacks are made at range.";break;
		case skill.Cannibal: str += "You restore some health whenever a combatant dies.";break;
		case skill.Clumsy: str += "Your normal attacks are easier for your enemies to dodge.";break;
		case skill.Flurry: str += "Your normal attacks affect all adjacent foes.";break;
		case skill.Fragile: str += "You have fewer hit points.";break;
		case skill.Dauntless: str += "You never hesitate in combat.";break;
		case skill.Inspiring: str += "You and all your allies' deal additional damage with normal and magical attacks.";break;
		case skill.Mana: str += "Your magical attacks generate significantly reduced risk.";break;
		case skill.Nightmarish: str += "Creatures accumulate risk whenever they begin a turn next to you, \nand your normal attacks may sometimes cause your enemies to fumble.";break;
		case skill.Regeneration: str += "Your health regenerates quickly while you are in combat.";break;
		case skill.Robust: str += "You have additional hit points.";break;
		case skill.Saturated: str += "You take less damage from magical attacks.";break;
		case skill.Slippery: str += "You can dodge attacks more frequently.";break;
		case skill.Solid: str += "You take less damage from normal attacks.";break;
		case skill.Jarring: str += "Your normal attacks generate risk in your targets.";break;
		case skill.Overwhelming: str += "Your normal attacks do additional damage.";break;
		case skill.Vicious: str += "You score critical hits more often.";break;
		case skill.Vampiric: str += "You regenerate some health whenever a combatant dies, \nand you regenerate some health whenever your normal attacks deal damage.";break;
		case skill.Venomous: str += "Your normal attacks inflict poison in your enemies.";break;
		case skill.Painful: str += "Your normal attacks inflict pain in your enemies.";break;
		case skill.Paralytic: str += "Your normal attacks daze your enemies.";break;
		case skill.Catalytic: str += "Your normal attacks inflict nexus in your enemies.";break;
		case skill.Hobbling: str += "Your normal attacks entangle your enemies.";break;
		case skill.Unsettling: str += "Creatures accumulate risk whenever they begin a turn next to you.";break;
		case skill.ViolentAura: str += "Creatures take damage whenever they begin a turn next to you.";break;
		case skill.Innocent: str += "Your innocence is a source of strength. You receive a bonus to your maximum hit points. ";break;
		case skill.Violent: str += "Sometimes it just gets to be too much and you need to punch something. \nYou deal extra damage with physical attacks.";break;
		case skill.Frugal: str += "You know how to stuff your purse, legitimately or otherwise. \nYou gain a small amount of money when attacking enemies.";break;
		case skill.Godless: str += "You have no respect for any so-called 'God' and you defy the supernatural. \nYou take less damage from magical attacks. ";break;
		case skill.Heartless: str += "You have no respect for anything weaker than you. \nYour critical hits are more deadly.";break;
		case skill.Opportunist: str += "You know how to work almost any situation to your advantage. \nYou score critical hits more often. ";break;
		case skill.Touched: str += "Your mind is far more vast than any of the simpletons who call you insane could realize. \nYou deal extra damage with magical attacks.";break;
		case skill.Detached: str += "Your loyalties lie with you alone. You take less damage from physical attacks. ";break;
		case skill.Impassioned: str += "Your instincts sometimes get the better of you, but they fuel you endlessly. \nYou regenerate a small amount of hit points each turn. ";break;
		case skill.Gustomancy: str += "You can convert magical energy into food.";break;
		case skill.Boss: str += "Dramatically increased hit points, as well as the effects of Dauntless. Special music for combat.";break;
		}
		return str;
	}
}
