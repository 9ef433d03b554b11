/*
 * Builds the exploration screen's on-camera interface from the shared fields of the MapExplore
 * class. CreateHudSprites lays out the side buttons, the XP readout, one stat panel per party
 * member (up to four), the money and counter row, and the porter storage grid. It also syncs pack
 * contents with the saved page data in Paging.page. Curfew sets isStronghold when the current
 * location's saved status is 3, and CreateHudSprites switches buttons and hides parts of the HUD
 * on that flag. The remaining methods draw the line-of-sight line, bake the minimap texture from
 * floor data and revealed cells, and respawn persistent effects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class MapExplore : MonoBehaviour
{
	void CreateHudSprites()
	{
		// Counts party service providers whose crime is in the list below; every four of them adds
		// porter slots, capped by the porter array length.
		int n_service = 0;
		if(!isStronghold)
		{
			List<string> serviceCrimes = new List<string>();
			serviceCrimes.Add("Lug");
			serviceCrimes.Add("Porter");
			serviceCrimes.Add("Courier");
			serviceCrimes.Add("Manservant");
			serviceCrimes.Add("Aide");
			serviceCrimes.Add("Strongman");
			foreach(SavedHero services in Paging.page.serviceProviders)
			{
				if(serviceCrimes.Contains(services.crime))
					n_service ++;
			}
			// Before the porter slots are rebuilt, the item names from the existing slots are
			// copied into the saved page data. They are read back further down, so porter contents
			// survive a rebuild. Example: with 2 providers and 12 slots, slots 0 to 7 are copied.
			if(porterInventory != null)
			{
				for(int p=0;p < Mathf.Min(n_service*4, porterInventory.Length); p++)
				{
					Paging.page.porterInventory[p] = porterInventory[p].thisItem.name;
				}
			}
			else
				porterInventory = new ItemSlotScript[12];
		}


		// The XP icon and label are made only once. They are parented to the camera so they move
		// with the view; subtracting screenhalf puts the icon near the bottom-left corner.
		if(XPIcon == null)
		{
			XPIcon = sprite.MakeSprite("XPIcon",cam.transform.position - screenhalf + new Vector3(24,20,2), 7,139,Color.white,1);
			XPIcon.transform.parent = cam.transform;
		}
		if(XPBonusText == null)
		{
			// XPIcon must exist before this line because the label is placed relative to it and
			// parented to it.
			XPBonusText = PGUI.MakeLabel("XPLabel", XPIcon.transform.position + new Vector3(16,8,0) , string.Empty,1, 100, false, TextAnchor.MiddleLeft);
			XPBonusText.transform.parent = XPIcon.transform;
		}
		if(isStronghold)
		{
			XPIcon.renderer.enabled = false;
			XPBonusText.renderer.enabled = false;
		}

		// The side buttons stack upward from the XP icon, 36 pixels apart. iconCounter 0 to 3
		// gives y offsets of 52, 88, 124 and 160.
		int iconSpacing = 36;
		int iconCounter = 0;
		if(followIcon == null)
		{
			// In a stronghold the first two buttons become plain sprites wired to the item and
			// base toggles. Elsewhere they are follow buttons wired to follow and call-party.
			if(isStronghold)
			{
				followIcon = sprite.MakeSprite("item",cam.transform.position - screenhalf + new Vector3(24,52+(iconCounter*iconSpacing),2), 7,203,Color.white,1).gameObject;
				followIcon.gameObject.AddComponent<tk2dButton>().targetScale = 1;
				followIcon.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_ToggleItems;
			}
			else
			{
				followIcon = PGUI.MakeGUIFollowButton(cam, new Vector2(24,52+(iconCounter*iconSpacing)));
				// The follow button is created with a text mesh, which is removed so only its
				// sprite shows. The same step is repeated for the other buttons below.
				Destroy(followIcon.GetComponent<TextMesh>());
				tk2dUIItem follow = followIcon.GetComponent<tk2dUIItem>();
				follow.OnClickUIItem += ButtonHandler_ToggleFollow;
			}
			followIcon.transform.parent = cam.transform;
		}
		iconCounter++;
		if(callIcon == null)
		{
			if(isStronghold)
			{
				callIcon = sprite.MakeSprite("base",cam.transform.position - screenhalf + new Vector3(24,52+(iconCounter*iconSpacing),2), 7,204,Color.white,1).gameObject;
				callIcon.gameObject.AddComponent<tk2dButton>().targetScale = 1;
				callIcon.gameObject.AddComponent<tk2dUIItem>().OnClickUIItem += ButtonHandler_ToggleBase;
			}
			else
			{
				callIcon = PGUI.MakeGUIFollowButton(cam, new Vector2(24,52+(iconCounter*iconSpacing)));
				Destroy(callIcon.GetComponent<TextMesh>());
				callIcon.GetComponent<tk2dSprite>().SetSprite(185);
				tk2dUIItem call = callIcon.GetComponent<tk2dUIItem>();
				call.OnClickUIItem += ButtonHandler_CallParty;
			}
			callIcon.transform.parent = cam.transform;
		}
		iconCounter++;
		if(skillIcon == null)
		{
			skillIcon = PGUI.MakeGUIFollowButton(cam, new Vector2(24,52+(iconCounter*iconSpacing)));
			Destroy(skillIcon.GetComponent<TextMesh>());
			// The skill button's sprite component is also stored in the bookIcon field.
			bookIcon = skillIcon.GetComponent<tk2dSprite>();
			bookIcon.SetSprite(184);
			tk2dUIItem skillcheck = skillIcon.GetComponent<tk2dUIItem>();
			skillcheck.OnClickUIItem += ButtonHandler_ToggleSkill;
			skillIcon.transform.parent = cam.transform;
		}
		iconCounter++;
		if(searchIcon == null)
		{
			searchIcon = PGUI.MakeGUIFollowButton(cam, new Vector2(24,52+(iconCounter*iconSpacing)));
			Destroy(searchIcon.GetComponent<TextMesh>());
			searchIcon.GetComponent<tk2dSprite>().SetSprite(201);
			tk2dUIItem search = searchIcon.GetComponent<tk2dUIItem>();
			search.OnClickUIItem += ButtonHandler_SearchPing;
			searchIcon.transform.parent = cam.transform;
		}

		if(isStronghold)
		{
			BarrodPerks();
		}

		// halfScreen is built with integer division, so an odd screen width or height is rounded
		// down before conversion.
		Vector3 halfScreen = new Vector3((float)(Screen.width/2), (float)(Screen.height/2),0);
		// backPanel is the black strip behind the top HUD. Stat panels, the numerics block and the
		// porter panel are parented to it, so it carries all of them.
		backPanel = sprite.MakeSprite("BackPanel", cam.transform.position + new Vector3(-2,Screen.height-136,2)-halfScreen, 7, dot, new Color(0,0,0,1), 1);
		backPanel.scale = new Vector3(320+10,56+8,1);
		backPanel.transform.parent = cam.transform;

		// blackout has the same position and size as backPanel but starts hidden.
		blackout = sprite.MakeSprite("BackPanel", cam.transform.position + new Vector3(-2,Screen.height-136,2)-halfScreen, 7, dot, new Color(0,0,0,1), 1);
		blackout.scale = new Vector3(320+10,56+8,1);
		blackout.renderer.enabled = false;
		blackout.transform.parent = cam.transform;

		if(panelCursor == null)
		{
			panelCursor = sprite.MakeAnimatedSprite("PanelCursor", new Vector3(0,0,28) ,"HUD_PanelCursor", 1);
			panelCursor.color = new Color(0.4f,0.7f,1,1);
		}
		if(cursorFeedback == null)
		{
			cursorFeedback = PGUI.MakeLabel("CursorFeedback", new Vector3(0,-75,2), "Feedback",1,150, false, TextAnchor.MiddleCenter); 
			cursorFeedback.transform.parent = panelCursor.transform;
		}

		int offset = 0;
		int emptypocket=0;
		// Clamp(4, 0, count) gives the smaller of 4 and the actor count. With 3 actors, only
		// panels 0 to 2 are built and sb[3] is left untouched.
		for(int i = 0; i < Mathf.Clamp(4,0,actors.Count); i++)
		{
			// Each actor's panel sits 320 pixels to the right of the previous one, 150 pixels
			// below the top of the screen.
			Vector3 basepos = cam.transform.position + new Vector3(i*320,Screen.height - 150,1);
			sb[i] = new statblock();
			sb[i].panel = sprite.MakeSprite("panel", basepos - halfScreen, 7, statPanelBase,new Color(0.2f,0.2f,0.2f),1);
			sb[i].panel.transform.parent = backPanel.transform;
			// An unnamed actor keeps a dark grey, empty panel and adds 28 to emptypocket. That
			// cancels its i*28 share in the grouped inventory positions.
			if(actors[i].name != string.Empty)
			{
				sb[i].panel.color = Color.white;
				// Carry size is held between 2 and 5. The pack is padded with empty items, or
				// trimmed from the end, with each removed item dropped at the actor's position.
				actors[i].useCarry = Mathf.Clamp(actors[i].useCarry,2,5);
				while(actors[i].pack.Count < actors[i].useCarry)
					actors[i].pack.Add(new item());
				while(actors[i].pack.Count > actors[i].useCarry)
				{
					DropItem(actors[i].pack[actors[i].pack.Count-1],actors[i].position);
					actors[i].pack.RemoveAt(actors[i].pack.Count-1);
				}
				// When loadInventory is set, pack slots are refilled from the saved hero with the
				// same name. Any exception for a slot, such as a saved list shorter than the pack,
				// is swallowed and that slot is left as it was.
				if(loadInventory)
				{
					foreach(SavedHero heroism in Paging.page.heroes)
					{
						if(heroism.name == actors[i].name)
						{
							for(int p=0;p < actors[i].pack.Count; p++)
							{
								try
								{
									actors[i].pack[p] = GetItem(heroism.inventory[p]);
								}catch{}
							}
						}
					}
				}
				// Grouped inventories line up in one row. Example: actor 0 carrying 3 gives x =
				// 139 + 108 = 247 and offset 3; actor 1 carrying 2 then gives 139 + 28 + 72 + 108
				// = 347.
				if(Paging.cfg.inventoryGrouped)
				{
					sb[i].inventory = PGUI.MakeInventoryPanel(cam, new Vector3(139+(i*28)+(actors[i].useCarry*36)+(offset*36)-emptypocket,Screen.height - 126,5),actors[i].useCarry);
					offset+=actors[i].useCarry;
				}
				else
				{
					sb[i].inventory = PGUI.MakeInventoryPanel(cam, basepos - halfScreen + HudCoords[32] - cam.transform.position + new Vector3(0,0,5),actors[i].useCarry);
				}
				sb[i].inventory.transform.parent = sb[i].panel.transform;
				sb[i].itemPanels = new tk2dSprite[actors[i].pack.Count];
				for(int j=0; j < sb[i].itemPanels.Length; j ++)
				{
					// Slots step 36 pixels leftward from the inventory panel's position, starting
					// 32 pixels in.
					Vector3 invPos = sb[i].inventory.transform.position - new Vector3((36*j)+32,32,0.3f);
					sb[i].itemPanels[j] = PGUI.MakeDDIcon(invPos,"DDIcon",4,itemSlot.Potion);
					ItemSlotScript myItem = sb[i].itemPanels[j].GetComponent<ItemSlotScript>();
					myItem.SetItem(actors[i].pack[j]);
					sb[i].itemPanels[j].transform.parent = sb[i].inventory.transform;
				}
				sb[i].heart = sprite.MakeSprite("heart", basepos - halfScreen + HudCoords[0], 7,3,Color.white,1);
				sb[i].heart.transform.parent = sb[i].panel.transform;
				sb[i].hp = PGUI.MakeLabel("HP", basepos - halfScreen + HudCoords[1], actors[i].HP.ToString(),1, 100, false, TextAnchor.MiddleCenter);
				sb[i].hp.transform.parent = sb[i].panel.transform;
				// Only the first actor, and only when guilt is false, gets "Alleged " before the
				// crime in the "name - crime" label.
				string actCrime = actors[i].crime;
				if(i == 0 && !actors[0].guilt)
					actCrime = "Alleged "+actCrime;
				sb[i].name = PGUI.MakeLabel("Name", basepos- halfScreen + HudCoords[2], actors[i].name+" - "+actCrime,1, 300, false, TextAnchor.UpperLeft);
				sb[i].name.transform.parent = sb[i].panel.transform;
				sb[i].stats = sprite.MakeSprite("statPanel", basepos - halfScreen + HudCoords[4], 7,statPanelStats,Color.white,1);
				sb[i].stats.transform.parent = sb[i].panel.transform;
				// The alignment sprite id is offset by the actor's alignment value.
				sb[i].alignment = sprite.MakeSprite("alignment", basepos - halfScreen + HudCoords[5], 7,120+actors[i].alignment,Color.white,1);
				sb[i].alignment.transform.parent = sb[i].panel.transform;
				sb[i].weapon = PGUI.MakeDDIcon(basepos - halfScreen + HudCoords[6], "weapon", smallweapon, itemSlot.Weapon);
				sb[i].weapon.GetComponent<ItemSlotScript>().thisItem = actors[i].weapon;
				// The weapon, armour and accessory icons keep their default small sprite when the
				// slot holds no item. The slot's item is still assigned either way.
				if(actors[i].weapon.index != (int) itemName.none)
					sb[i].weapon.SetSprite(actors[i].weapon.index);
				sb[i].weapon.transform.parent = sb[i].panel.transform;
				sb[i].armour = PGUI.MakeDDIcon(basepos - halfScreen + HudCoords[7], "armour", smallshield, itemSlot.Armour);
				sb[i].armour.GetComponent<ItemSlotScript>().thisItem = actors[i].armour;
				if(actors[i].armour.index != (int) itemName.none)
					sb[i].armour.SetSprite(actors[i].armour.index);
				sb[i].armour.transform.parent = sb[i].panel.transform;
				sb[i].accessory = PGUI.MakeDDIcon(basepos - halfScreen + HudCoords[8], "accessory", smallhammer, itemSlot.Accessory);
				sb[i].accessory.GetComponent<ItemSlotScript>().thisItem = actors[i].accessory;
				if(actors[i].accessory.index != (int) itemName.none)
					sb[i].accessory.SetSprite(actors[i].accessory.index);
				sb[i].accessory.transform.parent = sb[i].panel.transform;
				sb[i].fightLabel = PGUI.MakeLabel("FightLabel", basepos - halfScreen + HudCoords[9], "Fight",1, 50, false, TextAnchor.UpperCenter); 
				sb[i].fightLabel.transform.parent = sb[i].panel.transform;
				// The nine values form a grid: force, guile and magic, each times attack, defense
				// and utility. Example: force 3 and attack 4 show Fight 12.
				sb[i].fight = PGUI.MakeLabel("Fight", basepos - halfScreen + HudCoords[actorOffset], (actors[i].force*actors[i].attack).ToString(),1, 50, false, TextAnchor.UpperCenter); 
				sb[i].fight.transform.parent = sb[i].panel.transform;
				sb[i].guardLabel = PGUI.MakeLabel("GuardLabel", basepos - halfScreen + HudCoords[11], "Guard",1, 50, false, TextAnchor.UpperCenter); 
				sb[i].guardLabel.transform.parent = sb[i].panel.transform;
				sb[i].guard = PGUI.MakeLabel("Guard", basepos - halfScreen + HudCoords[12], (actors[i].force*actors[i].defense).ToString(),1, 50, false, TextAnchor.UpperCenter); 
				sb[i].guard.transform.parent = sb[i].panel.transform;
				sb[i].labourLabel = PGUI.MakeLabel("LabourLabel", basepos - halfScreen + HudCoords[13], "Labour",1, 50, false, TextAnchor.UpperCenter); 
				sb[i].labourLabel.transform.parent = sb[i].panel.transform;
				sb[i].labour = PGUI.MakeLabel("Labour", basepos - halfScreen + HudCoords[14], (actors[i].force*actors[i].utility).ToString(),1, 50, false, TextAnchor.UpperCenter); 
				sb[i].labour.transform.parent = sb[i].panel.transform;
				sb[i].huntLabel = PGUI.MakeLabel("HuntLabel", basepos - halfScreen + HudCoords[15], "Hunt",1, 50, false, TextAnchor.UpperCenter); 
				sb[i].huntLabel.transform.parent = sb[i].panel.transform;
				sb[i].hunt = PGUI.MakeLabel("Hunt", basepos - halfScreen + HudCoords[16], (actors[i].guile*actors[i].attack).ToString(),1, 50, false, TextAnchor.UpperCenter); 
				sb[i].hunt.transform.parent = sb[i].panel.transform;
				sb[i].dodgeLabel = PGUI.MakeLabel("DodgeLabel", basepos - halfScreen + HudCoords[17], "Dodge",1, 50, false, TextAnchor.UpperCenter); 
				sb[i].dodgeLabel.transform.parent = sb[i].panel.transform;
				sb[i].dodge = PGUI.MakeLabel("Dodge", basepos - halfScreen + HudCoords[18], (actors[i].guile*actors[i].defense).ToString(),1, 50, false, TextAnchor.UpperCenter); 
				sb[i].dodge.transform.parent = sb[i].panel.transform;
				sb[i].thwartLabel = PGUI.MakeLabel("ThwartLabel", basepos - halfScreen + HudCoords[19], "Thwart",1, 50, false, TextAnchor.UpperCenter); 
				sb[i].thwartLabel.transform.parent = sb[i].panel.transform;
				sb[i].thwart = PGUI.MakeLabel("Thwart", basepos - halfScreen + HudCoords[20], (actors[i].guile*actors[i].utility).ToString(),1, 50, false, TextAnchor.UpperCenter); 
				sb[i].thwart.transform.parent = sb[i].panel.transform;
				sb[i].blastLabel = PGUI.MakeLabel("BlastLabel", basepos - halfScreen + HudCoords[21], "Blast",1, 50, false, TextAnchor.UpperCenter); 
				sb[i].blastLabel.transform.parent = sb[i].panel.transform;
				sb[i].blast = PGUI.MakeLabel("Blast", basepos - halfScreen + HudCoords[22], (actors[i].magic*actors[i].attack).ToString(),1, 50, false, TextAnchor.UpperCenter); 
				sb[i].blast.transform.parent = sb[i].panel.transform;
				sb[i].wardLabel = PGUI.MakeLabel("WardLabel", basepos - halfScreen + HudCoords[23], "Ward",1, 50, false, TextAnchor.UpperCenter); 
				sb[i].wardLabel.transform.parent = sb[i].panel.transform;
				sb[i].ward = PGUI.MakeLabel("Ward", basepos - halfScreen + HudCoords[24], (actors[i].magic*actors[i].defense).ToString(),1, 50, false, TextAnchor.UpperCenter); 
				sb[i].ward.transform.parent = sb[i].panel.transform;
				sb[i].weaveLabel = PGUI.MakeLabel("WeaveLabel", basepos - halfScreen + HudCoords[25], "Weave",1, 50, false, TextAnchor.UpperCenter); 
				sb[i].weaveLabel.transform.parent = sb[i].panel.transform;
				sb[i].weave = PGUI.MakeLabel("Weave", basepos - halfScreen + HudCoords[26], (actors[i].magic*actors[i].utility).ToString(),1, 50, false, TextAnchor.UpperCenter); 
				sb[i].weave.transform.parent = sb[i].panel.transform;

				float scale=1;
				int portraitCollection = actors[i].portraitCollection;
				int portraitIndex = actors[i].portraitIndex;
				// If the actor's mini uses sprite collection 11, the portrait shows the mini's own
				// sprite from that collection instead of the stored portrait collection and index.
				if(actors[i].mini.UsesSpriteCollection(sprite.spriteCollections[11]))
				{
					portraitCollection = 11;
					portraitIndex = actors[i].mini.spriteId;
				}
				sb[i].portrait = sprite.MakeSprite("Portrait", basepos - halfScreen + HudCoords[27], portraitCollection,portraitIndex,Color.white,scale);
				sb[i].portrait.transform.parent = sb[i].panel.transform;

			}
			else
				emptypocket+=28;
		}
		// ColorActorPanels runs after every panel for this call exists.
		ColorActorPanels();

		// The numerics block holds money and capacity on its lower row and three icon-and-label
		// pairs on its upper row. The upper row is shifted by HudCoords[29].
		numerics = sprite.MakeSprite("Numerics", cam.transform.position + new Vector3(0,0,3)+HudCoords[28], 7,232,Color.white,1);
		numerics.gameObject.AddComponent<BoxCollider>();
		numerics.transform.parent = backPanel.transform;
		tk2dSprite moneyIcon = icons.MakeIcon(numerics.transform.position + new Vector3(-38,-32,-0.1f), 0,123, Color.white, 1);
		moneyIcon.transform.parent = numerics.transform;
		HUD.money = PGUI.MakeLabel("MoneyLabel", numerics.transform.position + new Vector3(0,-20,-0.2f), "$",1, 64, false, TextAnchor.MiddleRight);
		HUD.money.transform.parent = numerics.transform;
		tk2dSprite capacityIcon = icons.MakeIcon(numerics.transform.position + new Vector3(20,-32,-0.1f), 0,202, Color.white, 1);
		capacityIcon.transform.parent = numerics.transform;
		HUD.capacity = PGUI.MakeLabel("CapacityLabel", numerics.transform.position + new Vector3(46,-20,-0.2f), "000",1, 64, false, TextAnchor.MiddleRight);
		HUD.capacity.transform.parent = numerics.transform;
		tk2dSprite experIcon = icons.MakeIcon(numerics.transform.position + new Vector3(-36,32,-0.1f) + HudCoords[29], 0,106, Color.white, 1);
		experIcon.transform.parent = numerics.transform;
		HUD.kNor = PGUI.MakeLabel("kNorLabel", experIcon.transform.position + new Vector3(8,0,-0.1f), string.Empty,1, 48, false, TextAnchor.MiddleCenter);
		HUD.kNor.transform.parent = numerics.transform;
		tk2dSprite prestIcon = icons.MakeIcon(numerics.transform.position + new Vector3(0,32,-0.1f) + HudCoords[29], 0,107, Color.white, 1);
		prestIcon.transform.parent = numerics.transform;
		HUD.kRar = PGUI.MakeLabel("kRarLabel", prestIcon.transform.position + new Vector3(8,0,-0.1f), string.Empty,1, 48, false, TextAnchor.MiddleCenter);
		HUD.kRar.transform.parent = numerics.transform;
		tk2dSprite essenceIcon = icons.MakeIcon(numerics.transform.position + new Vector3(36,32,-0.1f) + HudCoords[29], 0,105, Color.white, 1);
		essenceIcon.transform.parent = numerics.transform;
		HUD.kPre = PGUI.MakeLabel("kPreLabel", essenceIcon.transform.position + new Vector3(8,0,-0.1f), string.Empty,1, 48, false, TextAnchor.MiddleCenter);
		HUD.kPre.transform.parent = numerics.transform;

		if(!isStronghold)
		{
			// The porter panel is anchored to the screen's bottom-left corner. It moves up 72
			// pixels for each provider fewer than 3, so with 2 providers the offset is 72.
			Vector3 porterBack = cam.transform.position + new Vector3((int) -halfScreen.x,(int) -halfScreen.y,20);
			if(n_service > 0)
			{
				tk2dSprite porterBackground = sprite.MakeSprite("PorterPanel", porterBack + new Vector3(0,276+(72*(3-n_service)),5), 7, 360+n_service,Color.white,1);
				porterBackground.transform.parent = backPanel.transform;
				// Slots fill two columns 36 pixels apart, with i/2 picking the row. Example: i = 5
				// is in column 1, row 2, so it sits 72 pixels above row 0.
				for(int i = 0; i < Mathf.Min(n_service*4, porterInventory.Length); i++)
				{
					Vector3 backItemPos = porterBack + new Vector3(32+36*(i%2),308+36*(i/2)+(72*(3-n_service)),4);
					tk2dSprite backItem = sprite.MakeSprite("PorterInv"+i,backItemPos, 7,0,Color.white,1);
					backItem.transform.parent = backPanel.transform;
					backItem.gameObject.AddComponent<BoxCollider>();
					porterInventory[i] = backItem.gameObject.AddComponent<ItemSlotScript>();
					porterInventory[i].slot = itemSlot.Potion;
					// A null or empty saved name gives an empty item; any other name is looked up
					// with GetItem. The slot's sprite then shows that item's index.
					if(Paging.page.porterInventory[i] == null || Gmath.StringIsEmpty(Paging.page.porterInventory[i]))
						porterInventory[i].thisItem = new item();
					else
						porterInventory[i].thisItem = GetItem(Paging.page.porterInventory[i]);
					porterInventory[i].thisSprite.SetSprite(porterInventory[i].thisItem.index);
				}
			}
		}
		// Cleared so a later call keeps the current packs instead of reloading saved inventories.
		loadInventory = false;

			// Actors named in the mod list take the mod sprite at the matching list index on their
			// mini. Only the first four also update a portrait, since only they have stat panels.
			if(Paging.modlist != null)
			{
				for(int p=0; p<actors.Count; p++)
				{
					for(int moddex = 0; moddex<Paging.modlist.Count; moddex++)
					{
						if(actors[p].name == Paging.modlist[moddex])
						{
							actors[p].mini.SetSprite(Paging.modsprites, moddex);
							if(p<4)
								sb[p].portrait.SetSprite(Paging.modsprites, moddex);
						}
					}
				}
			}
	}

	/// <summary>
	/// Draws an 8-pixel grey two-point line from the current turn's actor mini to the mouse cursor.
	/// Each call creates a new GameObject for it.
	/// </summary>
	void CreateLOS()
	{
		GameObject lo = new GameObject("lineofsight"); 				
		LOS = lo.AddComponent<LineRenderer>();
		LOS.SetVertexCount(2);
		LOS.SetWidth(8,8);
		LOS.SetColors(new Color(0.4f,0.4f,0.4f),new Color(0.4f,0.4f,0.4f));

		LOS.SetPosition(0,actors[whoseTurn].mini.transform.position);
		LOS.SetPosition(1,mouseCursor.transform.position);
	}

	private void CreateMiniMap()
	{
		// Both textures are 160 by 160, and mmPix holds 25600 = 160 × 160 pixels, indexed x +
		// y*160.
		miniMapTex = new Texture2D(160,160);
		Color[] mmPix = new Color[25600];
		miniMapShow = new Texture2D(160,160);
		totalFloorPanels=0;

		for(int y = 0; y<160;y++)
		{
			for(int x= 0; x<160; x++)
			{
				Color panelCol = Color.clear;
				// Floor values from 1 up to 30*8 - 1 count toward totalFloorPanels. Solid cells
				// and floor values of 240 or more get a dark tint.
				if(activeFile.floorData[x,y].CheckRange(1,30*8-1,true))
				{
					panelCol = new Color(1,0,0,0.2f);
					totalFloorPanels++;
				}
				else if(activeFile.solidData[x,y] > 0 || activeFile.floorData[x,y] >= 30*8)
				{
					panelCol = new Color(0,0,0,0.2f);
				}
				// The alpha is set to 0 for every cell, so after this pass all cells are
				// transparent. Only the passes below set visible colours.
				panelCol.a=0;
                mmPix[x+y*160] = panelCol;
			}
		}
        // Finds the saved state entry whose name matches the level being loaded. If none matches,
        // a fresh LocationPagingData is used.
        LocationPagingData thiscity = new LocationPagingData();
        foreach (var a in Paging.page.locationState)
        {
            if (a.name == LevelToLoad)
            {
                thiscity = a;
                break;
            }
        }

        // The loop skips the outer one-cell border so the 3×3 neighbour checks below stay inside
        // the grid.
        for (int y = 1; y < 159; y++)
		{
			for(int x= 1; x<159; x++)
			{
                // Revealed cells are drawn faint white and counted. revealedFloorPanels is not
                // reset here, so it adds to its previous value.
                if (thiscity.minimap[x + y * 160])
                {
					mmPix[x+y*160] = new Color(1,1,1,0.3f);
					revealedFloorPanels++;
				}

				try
				{
					bool hasReveal = false;
					for(int yy = -1; yy <= 1; yy ++)
					{
						for(int xx = -1; xx <= 1; xx ++)
						{
							// A revealed cell turns red when any cell in its 3×3 block is floor (1
							// to 239) that is not yet revealed. This marks the edge of explored
							// ground.
							if(activeFile.floorData[x+xx,y+yy] > 0 && activeFile.floorData[x+xx,y+yy] < 240 && !thiscity.minimap[x+xx+(y+yy)*160] && thiscity.minimap[x+y*160])
								hasReveal=true;
						}
					}
					if(hasReveal)
					{
						mmPix[x+y*160] = new Color(1,0,0,0.3f);
					}
				}catch{}
            }
        }
		// Both textures get identical pixels; only miniMapShow is put on the minimap material.
		// Point filtering keeps cells sharp, and Apply uploads the pixels.
		miniMapTex.SetPixels(mmPix);
		miniMapShow.SetPixels(mmPix);
        miniMapTex.filterMode = FilterMode.Point;
        miniMapShow.filterMode = FilterMode.Point;
		miniMapTex.Apply();
		miniMapShow.Apply();

		miniMap = PGUI.MakeMiniMap(cam, new Vector2(Screen.width-160,160));
		miniMap.renderer.materials[0].mainTexture = miniMapShow;
	}

	void CreatePersistentEffects()
	{
		// Spawns each ongoing effect again by its index at its stored position.
		foreach(persistentEffect effect in ongoingEffects)
		{
			effects.spawnEffect(effect.index, effect.position,false,true);
		}
	}



	void CreateShopPanel(int actorIndex=0)
	{
	}

	void Curfew()
	{
		// The location counts as a stronghold when its saved entry for LevelToLoad has status 3.
		// This method only ever sets isStronghold to true.
		foreach (var a in Paging.page.locationState)
		{
			if (a.name == LevelToLoad && a.status == 3)
			{
				isStronghold = true;
			}
		}
		if(isStronghold)
		{
			for(int y = 0; y<160;y++)
			{
				for(int x= 0; x<160; x++)
				{
					// Special values 1 to 3 are replaced with OpenDoorVal, and the helper sprite
					// at that cell is destroyed.
					switch(activeFile.specialData[x,y])
					{
					case 1:
					case 2:
					case 3:
						activeFile.specialData[x,y] = OpenDoorVal;
						Destroy(helperSprites[x,y].gameObject);
						break;
					}
				}
			}

			// A fresh attendee grid is made. Each service provider h is placed with
			// FindValidSpace, starting one cell right and one cell down from sleeping spot h.
			activeFile.attendee = new string[160,160];

			for(int h=0; h < Paging.page.serviceProviders.Count; h ++)
			{
				Point a = FindValidSpace(new Point(sleepingArrangement[h].coords.x+1,sleepingArrangement[h].coords.y+1),false);
				activeFile.attendee[a.x,a.y] = Paging.page.serviceProviders[h].name;
			}
			int origin = Paging.page.serviceProviders.Count;
			// Heroes start at index 1, so hero 0 gets no spot. Their spots follow directly after
			// the service providers' spots, and heroes beyond the last spot get none.
			for(int h=1; h < Paging.page.heroes.Count && h+origin < sleepingArrangement.Count; h ++)
			{
				Point a = FindValidSpace(new Point(sleepingArrangement[h+origin].coords.x+1,sleepingArrangement[h+origin].coords.y+1),false);
				activeFile.attendee[a.x,a.y] = Paging.page.heroes[h].name;
			}
			// Party slots 1 to 3 are moved into tempParty and cleared, which leaves slot 0 as the
			// only party member.
			for(int i=1; i < 4; i++)
			{
				tempParty[i] = Paging.page.party[i];
				Paging.page.party[i] = string.Empty;
			}
		}
	}

}
