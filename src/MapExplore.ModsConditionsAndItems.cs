/*
 * Builds the mod sprite sheet from PNG files in the PCCustom folders, and handles several turn and
 * stronghold tasks for MapExplore: rebuilding blocked map points, removing actor conditions, using
 * items, saving stronghold slots back to Paging.page, copying actors, shifting index lists and
 * loading the item catalogue. These methods share MapExplore state such as actors, whoseTurn,
 * activeEffects and the inventory slot arrays. Their results reach the rest of the game through
 * the Paging fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;

//MapExplore
public partial class MapExplore : MonoBehaviour{ 

	/// <summary>
	/// Each accepted base PNG gets a cell on a 1024x1024 sheet with 12 columns of 80x64 cells, and
	/// its name is added to Paging.modlist, so a name's list index is also its cell index. The
	/// matching Nude alternate, or a copy of the base sprite, goes 100 cells later. The sheet is
	/// saved as a PNG and becomes Paging.modsprites.
	/// </summary>
	private void CreateModList(){

		Paging.modlist = new List<string> ();
		Paging.modsprites = new tk2dSpriteCollectionData ();

		string mpath = Application.dataPath+"/../PCCustom";
		string[] files = Directory.GetFiles(@mpath);
		// Only the first 100 entries, in the order GetFiles returns them, are kept, so base cells
		// stay below the offset of 100 used for alternates.
		if (files.Length > 100) {
			List<string> strings0 = new List<string> ();
			foreach (String s in files) {
				if(strings0.Count<100){
					strings0.Add (s);
				}
			}
			files = new string[strings0.Count];
			for (int i = 0; i < strings0.Count; i++) {
				files [i] = strings0 [i];
			}
		}

		string mpath2 = Application.dataPath+"/../PCCustom/Nude";
		string[] files2 = Directory.GetFiles(@mpath2);
		if (files2.Length > 100) {
			List<string> strings0 = new List<string> ();
			foreach (String s in files2) {
				if(strings0.Count<100){
					strings0.Add (s);
				}
			}
			files2 = new string[strings0.Count];
			for (int i = 0; i < strings0.Count; i++) {
				files2 [i] = strings0 [i];
			}
		}

		// Offset from a base cell to its alternate cell.
		int p1 = 100;

		modList = new List<string> ();
		string name = string.Empty;
		if (files.Length > 0) {
			// The canvas is cleared to transparent pixel by pixel, so empty cells stay
			// transparent.
			Texture2D texture = new Texture2D (1024, 1024);
			for (int a = 0; a < 1024; a++) {
				for (int b = 0; b < 1024; b++) {
					texture.SetPixel (b, a, Color.clear);
				}
			}
			foreach (string s in files) {
				// Only files whose last three characters are png in any case are used; other files
				// add no modlist entry.
				if(s.Substring(s.Length-3,3).ToLower()=="png"){
					Texture2D ss = new Texture2D (4, 4);			
					FileStream sst = new FileStream(s, FileMode.Open, FileAccess.Read);
					byte[] sb = new byte[sst.Length];
					sst.Read (sb, 0, (int)sst.Length);
					ss.LoadImage (sb);
					sst.Close ();
					if (ss.width == 80 && ss.height == 64) {
						// The name is the file name up to its first dot.
						name = Path.GetFileName (s).Split (new char[]{ '.' }) [0];
						for (int a2 = 0; a2 < 64; a2++) {
							for (int b2 = 0; b2 < 80; b2++) {
								int c = b2;
								int d = a2;
								// Worked example: with 12 names already listed, the sprite goes to
								// column 0, row 1, so x runs 0..79 and y runs 64..127.
								int x = Paging.modlist.Count % 12 * 80 + b2;
								int y = Paging.modlist.Count / 12 * 64 + a2;
								texture.SetPixel (x, y, ss.GetPixel (c, d));
							}
						}
					}
					bool modded=false;
					// Alternates are matched on the text before the first dot; the first match
					// ends the search even if its size is wrong.
					foreach (string n in files2) {
						string name2 = Path.GetFileName (n).Split (new char[]{ '.' }) [0];
						if (name2 == name) {
							ss = new Texture2D (4, 4);			
							sst = new FileStream(n, FileMode.Open, FileAccess.Read);
							sb = new byte[sst.Length];
							sst.Read (sb, 0, (int)sst.Length);
							ss.LoadImage (sb);
							sst.Close ();
							if (ss.width == 80 && ss.height == 64) {
								modded=true;
								for (int a2 = 0; a2 < 64; a2++) {
									for (int b2 = 0; b2 < 80; b2++) {
										int c = b2;
										int d = a2;
										// Example: with a Count of 5, the alternate cell is 105,
										// so x starts at 9*80=720 and y starts at 8*64=512.
										int x = (Paging.modlist.Count+p1) % 12 * 80 + b2;
										int y = (Paging.modlist.Count+p1) / 12 * 64 + a2;
										texture.SetPixel (x, y, ss.GetPixel (c, d));
									}
								}
							}
							break;
						}
					}
					if(!modded){
						for (int a2 = 0; a2 < 64; a2++) {
							for (int b2 = 0; b2 < 80; b2++) {
								// No alternate was loaded, so this copies the base sprite from the
								// sheet itself into its slot 100 cells ahead.
								int c = Paging.modlist.Count % 12 * 80 + b2;
								int d = Paging.modlist.Count / 12 * 64 + a2;
								int e = (Paging.modlist.Count+p1) % 12 * 80 + b2;
								int f = (Paging.modlist.Count+p1) / 12 * 64 + a2;
								texture.SetPixel (e, f, texture.GetPixel (c, d));
							}
						}
					}
					// Adding the name last keeps Count equal to this sprite's cell index during
					// the copies above.
					Paging.modlist.Add (name);
				}
			}
			// Apply pushes the SetPixel changes to the texture before it is encoded and handed to
			// the sprite collection.
			texture.Apply ();	
			byte[] bytes = texture.EncodeToPNG ();
			File.WriteAllBytes (Application.dataPath + "/../CustomSprites/AA-ModSprites.png", bytes);

			// Exactly 200 sprite definitions are always made, whatever the number of mods, all
			// named CustomSprite and anchored at (40,52) inside their 80x64 cell.
			String[] names = new string[200];
			Rect[] shapes = new Rect[200];
			Vector2[] anchors = new Vector2[200];
			for (int p = 0; p < 200; p++) {
				names [p] = "CustomSprite";
				// Example: p=13 gives a rect at x=80 and y=1024-64-64=896.
				shapes [p] = new Rect (p % 12 * 80, 1024 - p / 12 * 64 - 64, 80, 64);
				anchors [p] = new Vector2 (40f, 52f);
			}
			// This runs only when PCCustom has files; otherwise Paging.modsprites stays the empty
			// collection created at the start.
			Paging.modsprites = tk2dSpriteCollectionData.CreateFromTexture (texture, tk2dSpriteCollectionSize.PixelsPerMeter (0.5f), names, shapes, anchors);
			Paging.modsprites.textures [0].filterMode = FilterMode.Point;
			Paging.modsprites.material.shader = customCharShader;		

		}
	}//create modlist

	/// <summary>
	/// Rebuilds the blocked points from scratch: the tempOffLimit points, each actor whose behavior
	/// is not 1, and each non-walkable event. A point can appear more than once.
	/// </summary>
	private void UpdateOffLimits(){
		offLimits = new List<Point> ();
		foreach(Point p in tempOffLimit){
			offLimits.Add (p);
		}
		foreach (actor a in actors) {
			if(a.behavior!=1){
				offLimits.Add (a.position);
			}
		}
		foreach (EventData e in activeFile.eventsList) {
			if (!e.walkable) {
				offLimits.Add (e.position);
			}
		}
	}

	/// <summary>
	/// Walks backwards so that RemoveAt does not skip the next entry, and removes every entry of
	/// condition c. Particle emission and looping are switched off, but the effect object is not
	/// destroyed here.
	/// </summary>
	private void ClearCondition(actor a, condition c){
		if (a.conditions.Count > 0) {
			for (int pi = a.conditions.Count-1; pi >=0; pi--) {
				if (a.conditions [pi].thisCondition == c) {
					
					PersonalCondition pc = a.conditions [pi];
					if (pc.visualEffect != null) {
						ParticleSystem[] ps = pc.visualEffect.GetComponentsInChildren<ParticleSystem> ();
						foreach (ParticleSystem p in ps) {
							p.enableEmission = false;
							p.loop = false;
						}
						ParticleSystem p2 = pc.visualEffect.GetComponent<ParticleSystem> ();
						if (p2 != null) {
							p2.enableEmission = false;
							p2.loop = false;
						}				

					}

					// This check runs before the entry is removed. While it passes, risk is capped
					// at 0.99 and the TurnOver effect is skipped.
					if (CheckCondition (a, condition.Meteoric)) {
						if (a.risk >= 1f) {
							a.risk = 0.99f;
						}
					} else {

						if (c == condition.TurnOver) {
							// The effect is placed on the actor whose turn it is, which may not be
							// the actor a being cleared.
							activeEffects.Add (effects.spawnEffect (21, actors [whoseTurn].mini.transform.position + new Vector3 (0f, -30f, 0f), false,true));
							gaudio.PlaySFX (24, 0.8f, 1f, 0f, 0f, 1);
						}
					}
					a.conditions.RemoveAt (pi);
				}
			}
		}
	}

	/// <summary>
	/// Takes an index into actors and removes each listed combat condition from that actor, one
	/// ClearCondition call per condition.
	/// </summary>
	void ClearTemporaryCombatConditions(int i){
		ClearCondition (actors [i], condition.Defense);
		ClearCondition (actors [i], condition.Fumble);
		ClearCondition (actors [i], condition.Hesitant);
		ClearCondition (actors [i], condition.Invulnerable);
		ClearCondition (actors [i], condition.InvulnerableWane);
		ClearCondition (actors [i], condition.InvulnerableDone);
		ClearCondition (actors [i], condition.TurnOver);
		ClearCondition (actors [i], condition.Meteoric);
		ClearCondition (actors [i], condition.Daze);
		ClearCondition (actors [i], condition.Pain);
		ClearCondition (actors [i], condition.Nexus);
		ClearCondition (actors [i], condition.Poison);
		ClearCondition (actors [i], condition.Entangle);
		ClearCondition (actors [i], condition.Grace);
		ClearCondition (actors [i], condition.Rage);
		ClearCondition (actors [i], condition.Focus);
		ClearCondition (actors [i], condition.Shadowcloak);
		ClearCondition (actors [i], condition.Vigor);

	}

	void CloseStrongholdInventory(){
		// Moving the details panel to z=-100 hides it before the slot names are saved.
		IDP.panel.transform.position = new Vector3 (IDP.panel.transform.position.x, IDP.panel.transform.position.y, -100f);
		IDP.details.text=string.Empty;
		// Slot contents are written back to Paging.page as item names, with an empty string for a
		// null or nameless slot.
		UpdateInventoryManagement ();
		for (int a = 0; a < Paging.page.stash.Length; a++) {
			if (stash [a] == null||Gmath.StringIsEmpty(stash[a].thisItem.name)) {
				Paging.page.stash [a] = string.Empty;
			} else {
				Paging.page.stash [a] = stash [a].thisItem.name;
			}
		}

		bool hasMarketAccess = false;
		foreach (SavedHero a in Paging.page.serviceProviders) {
			if (a.crime == "Denmother" || a.crime == "Barkeep"||a.crime=="Provisioner") {
				hasMarketAccess=true;
			}
		}
		// Market and sale slots are saved only when a Denmother, Barkeep or Provisioner is among
		// the service providers.
		if (hasMarketAccess) {
			for (int a = 0; a < Paging.page.qm.Length; a++) {
				if (qm [a] == null||Gmath.StringIsEmpty(qm[a].thisItem.name)) {
					Paging.page.qm [a] = string.Empty;
				} else {
					Paging.page.qm [a] = qm [a].thisItem.name;
				}
			}
			for (int a = 0; a < Paging.page.sale.Length; a++) {
				if (sale [a] == null||Gmath.StringIsEmpty(sale[a].thisItem.name)) {
					Paging.page.sale [a] = string.Empty;
				} else {
					Paging.page.sale [a] = sale [a].thisItem.name;
				}
			}
		}

		int pCount = 0;
		List<string> list = new List<string>(){"Lug","Porter","Courier","Manservant","Aide","Strongman"};
		foreach (SavedHero s in Paging.page.serviceProviders) {
			if (list.Contains (s.crime)) {
				pCount++;
			}
		}
		if (pCount > 0) {
			// Each porter-type provider gives 4 slots; for example, 2 porters save slots 0 to 7.
			for (int a = 0; a < pCount*4; a++) {
				if (porterInventory [a] == null||Gmath.StringIsEmpty(porterInventory[a].thisItem.name)) {
					Paging.page.porterInventory [a] = string.Empty;
				} else {
					Paging.page.porterInventory [a] = porterInventory [a].thisItem.name;
				}
			}
		}
			
		// Tears down the stronghold UI and brings back the minimap, the HUD sprites and sprite 203
		// on the follow icon.
		Destroy (sip.gameObject);
		miniMap.renderer.enabled = true;
		CreateHudSprites ();
		followIcon.GetComponent<tk2dSprite> ().SetSprite (203);
		Destroy (itemSlotHolder);
	}

	/// <summary>
	/// Same teardown as the inventory screen, but it saves the chosen services instead of item
	/// slots.
	/// </summary>
	void CloseStrongholdManagement(){ 
		Destroy (sip.gameObject);
		miniMap.renderer.enabled = true;
		CreateHudSprites ();
		callIcon.GetComponent<tk2dSprite> ().SetSprite (204);
		Paging.page.selectedServices = selectedServices;
	}


	/// <summary>
	/// Only the four named party slots are changed. The active actor is shown in white, the others
	/// in 50% grey, and the inventory tint is only ever set to white.
	/// </summary>
	private void ColorActorPanels(){
		for (int a = 0; a < 4; a++) {
			if (actors [a].name!=string.Empty) {
				if (a == whoseTurn) {
					sb [a].panel.color = Color.white;
					sb [a].portrait.color = Color.white;
					sb[a].inventory.color=Color.white;
				} else {
					Color c = new Color (0.5f, 0.5f, 0.5f, 1f);
					sb [a].panel.color = c;
					sb [a].portrait.color = c;
				}
			}
		}
	}

	private void ConsumeSelectedItem(){
		foreach (itemEffect i in selectedItem.effects) {
			switch (i.Power) {

			case ItPow.Healing:
				{
					// With Apothecary, the user's item affects every named party member. Healthy
					// doubles food healing only in this branch; for example, a magnitude of 5
					// heals 10.
					if (actors [whoseTurn].skills.Contains (skill.Apothecary)) {
						for (int a = 0; a < 4; a++) {
							if (actors [a].name != string.Empty) {
								int lp = i.magnitude;
								if(actors[a].skills.Contains(skill.Healthy)&&selectedItem.slot==itemSlot.Food){
									lp*=2;
								}
								HealActor (a, lp);
							}
						}
					} else {
						HealActor (whoseTurn, i.magnitude);
					}
					break;
				}
			case ItPow.Normalize:
				{ 
					if (actors [whoseTurn].skills.Contains (skill.Apothecary)) {
						for (int a = 0; a < 4; a++) {
							if (actors [a].name != string.Empty) {
								ClearCondition (actors [a], condition.Daze);
								ClearCondition (actors [a], condition.Entangle);
								ClearCondition (actors [a], condition.Pain);
								ClearCondition (actors [a], condition.Poison);
								ClearCondition (actors [a], condition.Nexus);
							}
						}

					} else {
						ClearCondition (actors [whoseTurn], condition.Daze);
						ClearCondition (actors [whoseTurn], condition.Entangle);
						ClearCondition (actors [whoseTurn], condition.Pain);
						ClearCondition (actors [whoseTurn], condition.Poison);
						ClearCondition (actors [whoseTurn], condition.Nexus);
					}
					break;
				}
			case ItPow.Riskbreak:
				{
					if (actors [whoseTurn].skills.Contains (skill.Apothecary)) {
						for (int a = 0; a < 4; a++) {
							if (actors [a].name != string.Empty) {
								actors [a].risk = 0; 
								activeEffects.Add(effects.spawnEffect(21,actors[a].mini.transform.position+new Vector3(0f,-30f,0f),false,true));
							}
						}
					} else {
						actors [whoseTurn].risk = 0; 
						activeEffects.Add(effects.spawnEffect(21,actors[whoseTurn].mini.transform.position+new Vector3(0f,-30f,0f),false,true));
					}
					// This sound plays once per Riskbreak effect, however many actors were
					// affected.
					gaudio.PlaySFX (24, 0.8f, 1f, 0.2f, 0f, 1);
					break;
				}
			}
		}

		// The gauge grows with missing HP; for example, 30 of 40 HP gives 0.25, a width of 8.25.
		actors [whoseTurn].HP = Mathf.Clamp (actors [whoseTurn].HP, 0, actors [whoseTurn].HPMax);
		float percentage = 1f - ((actors [whoseTurn].HP * 1.0f) / (actors [whoseTurn].HPMax * 1.0f));
		spHPGauge.scale=new Vector3(33f*percentage,spHPGauge.scale.y,1f);
		spHP.text="HP "+actors[whoseTurn].HP.ToString();
		// The flag is left for other code to remove the item.
		consumeThisItem=true;
	}
	/// <summary>
	/// Makes a new actor with the listed fields copied and a new skills list; variationState is
	/// reset to -1. Any exception while copying one of the 8 bound items is ignored, and that slot
	/// stays as the new actor has it.
	/// </summary>
	actor CopyActor(actor n){

		actor a = new actor ();
		a.name = n.name;
		a.nameFlavor = n.nameFlavor;
		a.crime = n.crime;
		a.guilt = n.guilt;
		a.plea = n.plea;
		a.behavior = n.behavior;
		a.intelligence = n.intelligence;
		a.attack = n.attack;
		a.pAttack = n.pAttack;
		a.guile = n.guile;
		a.pGuile = n.pGuile;
		a.utility = n.utility;
		a.pUtility = n.pUtility;
		a.force = n.force;
		a.pForce = n.pForce;
		a.defense = n.defense;
		a.pDefense = n.pDefense;
		a.magic = n.magic;
		a.pMagic = n.pMagic;
		a.gender = n.gender;
		a.race = n.race;
		a.size = n.size;
		a.idleLoop = n.idleLoop;
		a.portraitCollection = n.portraitCollection;
		a.portraitIndex = n.portraitIndex;
		a.dialogueIndex = n.dialogueIndex;
		a.baseCarry = n.baseCarry;
		a.baseMove = n.baseMove;
		a.baseReach = n.baseReach;
		a.lightColor = n.lightColor;
		a.lightRange = n.lightRange;
		a.skills = new List<skill> ();
		foreach (skill s in n.skills) {
			a.skills.Add (s);
		}
		a.smallVariation = n.smallVariation;
		a.largeVariation = n.largeVariation;
		a.alignment = n.alignment;
		a.variationState = -1;
		for (int i = 0; i < 8; i++) {
			try{
				a.boundItems [i] = n.boundItems [i];
			} catch{
			}
		}

		a.HP = n.HP;
		a.HPMax = n.HPMax;

		return a;
	}
	/// <summary>
	/// Lowers by one each index above cutoff; for example, with a cutoff of 2, [1,3,4] becomes
	/// [1,2,3], and an index equal to the cutoff stays the same.
	/// </summary>
	void CorrectDeathIndeces(List<int> list, int cutoff){
		for(int a=0;a<list.Count;a++){
			if (list [a] > cutoff) {
				list [a]--;
			}
		}
	}
	private void CreateItemCatalogue(){
		
		ItemCatalogue = new List<item> ();
	
		// The catalogue file is read only if the CATALOGUE folder exists; otherwise the list stays
		// empty.
		if (Directory.Exists (Application.dataPath + "/../CATALOGUE")) {
			ItemCatalogue = (List<item>)EasySerializer.DeserializeObjectFromFile (Application.dataPath + "/../CATALOGUE/cat.bbc");
		}
		item none = new item ();
		none.name = string.Empty;
		none.index = 224;
		none.slot = itemSlot.Artifact;
		// A blank placeholder item is always inserted at index 0, so every loaded item moves up
		// one place.
		ItemCatalogue.Insert (0, none);

	}


}//doneMapexplore
