/*
 * Keeps a two-sided hero inventory screen in step with the party data each time it runs, by first
 * copying the items held in the on-screen slots back into the actor list and the saved hero
 * records, then rebuilding the slots. The left and right sides each pick a hero through
 * InvLeftside or InvRightside, shown by greying that entry in peopleLabel and copying its text
 * into LSLabel or RSLabel. Slot components are stored in the shared itemCache array: the left side
 * uses entries 0 to 7, and the right side uses 8, 9, actorOffset and 11 onward. Last comes a row
 * of eight pips per actor.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class MapExplore : MonoBehaviour
{
	void UpdateInventoryManagement()
	{
		//--- BEFORE ANYTHING, save inventory
		if (LSLabel.renderer.enabled)
		{
			string name = LSLabel.text;
			int actorIndex = -1;
			for (int i=0;i<actors.Count;++i)
			{
				if (actors[i].name == name)
				{
					// Actors are matched by display name, and the first match wins. The pack is
					// written back slot by slot, so the actor's pack keeps its length.
					actors[i].weapon = itemCache[0].thisItem;
					actors[i].armour = itemCache[1].thisItem;
					actors[i].accessory = itemCache[2].thisItem;
					
					for (int j=0;j<actors[i].pack.Count;++j)
					{
						actors[i].pack[j] = itemCache[3+j].thisItem;
					}
					actorIndex = i;
					break;
				}
			}
			// The hero record stores only item names, and its inventory list is rebuilt from
			// scratch. If no actor matched the name, actorIndex stays -1 and the hero is left with
			// an empty inventory.
			for (int i=0;i<Paging.page.heroes.Count;++i)
			{
				if (Paging.page.heroes[i].name == name)
				{
					Paging.page.heroes[i].weapon = itemCache[0].thisItem.name;
					Paging.page.heroes[i].armour = itemCache[1].thisItem.name;
					Paging.page.heroes[i].accessory = itemCache[2].thisItem.name;
					Paging.page.heroes[i].inventory = new List<string>();
					if (actorIndex >=0)
					{
						for (int j=0;j<actors[actorIndex].pack.Count;++j)
						{
							Paging.page.heroes[i].inventory.Add(itemCache[3+j].thisItem.name);
						}
					}
					break;
				}
			}
		}
		// Same save as the left side, but reading the right-side cache entries: 8 and 9 for gear,
		// actorOffset for the accessory, and 11 onward for the pack.
		if (RSLabel.renderer.enabled)
		{
			string name = RSLabel.text;
			int actorIndex = -1;
			for (int i=0;i<actors.Count;++i)
			{
				if (actors[i].name == name)
				{
					actors[i].weapon = itemCache[8].thisItem;
					actors[i].armour = itemCache[9].thisItem;
					actors[i].accessory = itemCache[actorOffset+0].thisItem;
					
					for (int j=0;j<actors[i].pack.Count;++j)
					{
						actors[i].pack[j] = itemCache[11+j].thisItem;
					}
					actorIndex = i;
					break;
				}
			}
			for (int i=0;i<Paging.page.heroes.Count;++i)
			{
				if (Paging.page.heroes[i].name == name)
				{
					Paging.page.heroes[i].weapon = itemCache[8].thisItem.name;
					Paging.page.heroes[i].armour = itemCache[9].thisItem.name;
					Paging.page.heroes[i].accessory = itemCache[actorOffset+0].thisItem.name;
					Paging.page.heroes[i].inventory = new List<string>();
					if (actorIndex >=0)
					{
						for (int j=0;j<actors[actorIndex].pack.Count;++j)
						{
							Paging.page.heroes[i].inventory.Add(itemCache[11+j].thisItem.name);
						}
					}
					break;
				}
			}
		}
		
		// A selection that points past the current hero list is cleared to -1, so no slots are
		// built for it.
		if (InvLeftside >= Paging.page.heroes.Count) { InvLeftside = -1; LSLabel.renderer.enabled = false; }
		if (InvRightside >= Paging.page.heroes.Count) { InvRightside = -1; RSLabel.renderer.enabled = false; }
		
		// Everything starts hidden, and only the sides still selected are switched back on below.
		// On the next run, that visibility is what decides whether a side gets saved.
		LSLabel.renderer.enabled = false;
		LSGear.renderer.enabled = false;
		LSPack.renderer.enabled = false;
		RSLabel.renderer.enabled = false;
		RSGear.renderer.enabled = false;
		RSPack.renderer.enabled = false;
		
		// Every label except the selected ones is reset to white, so only the current selections
		// stay greyed. The left side takes precedence if both indices are equal.
		for (int i=0;i<peopleLabel.Count;++i)
		{
			if (InvLeftside == i)
			{
				peopleLabel[i].color = Color.gray;
				LSLabel.text = peopleLabel[i].text;
			}
			else if (InvRightside == i)
			{
				peopleLabel[i].color = Color.gray;
				RSLabel.text = peopleLabel[i].text;
			}
			else
			{
				peopleLabel[i].color = Color.white;
			}
		}
		
		
		int packsize = 2;
		// Origin for all slot placement: the camera position moved by minus half the screen width
		// and height, and 20 along z.
		Vector3 pos = cam.transform.position + new Vector3(-Screen.width/2,-Screen.height/2,20) + new Vector3(0.5f,0.5f,0);
		tk2dSprite instancedSprite;
		int index = -1;
		// All slot sprites from the previous run are children of this holder, so destroying it
		// removes them before new ones are made.
		if (itemSlotHolder != null)
		{
			GameObject.Destroy(itemSlotHolder);
		}
		itemSlotHolder = new GameObject();
		itemSlotHolder.transform.position = pos;
		itemSlotHolder.transform.parent = cam.transform;
		
		if (InvLeftside >= 0)
		{
			LSLabel.renderer.enabled = true;
			for (int i=0;i<actors.Count;++i)
			{
				actor a = actors[i];
				if (a.name == LSLabel.text)
				{
					index = i;
					break;
				}
			}
			int center = 60;
			// Found by matching the label text against actor names, so a hero on screen needs an
			// actor with exactly that name.
			packsize = actors[index].pack.Count;
			// The block is centred for a five-slot pack using integer maths. For example, a pack
			// of 3 gives (5-3)*36/2 = 36, so the weapon slot lands at x 178+60+36+16 = 290.
			int extrapadding = (5-packsize)*36/2;
			LSGear.renderer.enabled = true;
			LSGear.transform.position = pos + new Vector3(298+extrapadding+center,78,0);
			int LSGearing = 178;
			instancedSprite = sprite.MakeSprite("weapon",pos + new Vector3((LSGearing+center+extrapadding+16),46,-1),7,0,Color.white,1);
			instancedSprite.transform.parent = itemSlotHolder.transform;
			instancedSprite.gameObject.AddComponent<BoxCollider>();
			itemCache[0] = instancedSprite.gameObject.AddComponent<ItemSlotScript>();
			itemCache[0].slot = itemSlot.Weapon;
			// An empty gear slot gets a fresh item and a placeholder sprite, so the save step can
			// always read thisItem.name without meeting null.
			if (actors[index].weapon == null)
			{
				itemCache[0].thisItem = new item();
				instancedSprite.SetSprite(smallweapon);
			}
			else
			{
				itemCache[0].thisItem = actors[index].weapon;
				itemCache[0].thisSprite.SetSprite(itemCache[0].thisItem.index);
			}
			instancedSprite = sprite.MakeSprite("armour",pos + new Vector3((LSGearing+center+extrapadding+16)+36,46,-1),7,0,Color.white,1);
			instancedSprite.transform.parent = itemSlotHolder.transform;
			instancedSprite.gameObject.AddComponent<BoxCollider>();
			itemCache[1] = instancedSprite.gameObject.AddComponent<ItemSlotScript>();
			itemCache[1].slot = itemSlot.Armour;
			if (actors[index].armour == null)
			{
				itemCache[1].thisItem = new item();
				instancedSprite.SetSprite(smallshield);
			}
			else
			{
				itemCache[1].thisItem = actors[index].armour;
				itemCache[1].thisSprite.SetSprite(itemCache[1].thisItem.index);
			}
			instancedSprite = sprite.MakeSprite("accessory",pos + new Vector3((LSGearing+center+extrapadding+16)+72,46,-1),7,0,Color.white,1);
			instancedSprite.transform.parent = itemSlotHolder.transform;
			instancedSprite.gameObject.AddComponent<BoxCollider>();
			itemCache[2] = instancedSprite.gameObject.AddComponent<ItemSlotScript>();
			itemCache[2].slot = itemSlot.Accessory;
			if (actors[index].accessory == null)
			{
				itemCache[2].thisItem = new item();
				instancedSprite.SetSprite(smallhammer);
			}
			else
			{
				itemCache[2].thisItem = actors[index].accessory;
				itemCache[2].thisSprite.SetSprite(itemCache[2].thisItem.index);
			}
			LSPack.transform.position = pos + new Vector3(506-extrapadding+center,78,0);
			//pack
			LSGearing = 314;
			for (int j=0;j<actors[index].pack.Count;++j)
			{
				// Pack entries are laid out right to left. With a pack of 3, entry 0 sits at
				// offset 72 and entry 2 at offset 0, with 36 units per slot.
				int invindex = actors[index].pack.Count-1-j;
				instancedSprite = sprite.MakeSprite("pack"+j.ToString(),pos + new Vector3((LSGearing+center+extrapadding+16)+invindex*36,46,-1),7,1,Color.white,1);
				instancedSprite.transform.parent = itemSlotHolder.transform;
				instancedSprite.gameObject.AddComponent<BoxCollider>();
				itemCache[3+j] = instancedSprite.gameObject.AddComponent<ItemSlotScript>();
				itemCache[3+j].slot = itemSlot.Potion;
				if (actors[index].pack[j] == null)
				{
					itemCache[3+j].thisItem = new item();
				}
				else
				{
					itemCache[3+j].thisItem = actors[index].pack[j];
				}
				itemCache[3+j].thisSprite.SetSprite(itemCache[3+j].thisItem.index);
			}
			// The frame is chosen by the number of unused slots: a full pack of 5 uses 254, and a
			// pack of 3 uses 256.
			LSPack.SetSprite(254+(5-packsize));
			LSPack.renderer.enabled = true;
		}
		
		if (InvRightside >= 0)
		{
			RSLabel.renderer.enabled = true;
			// Index is shared with the left side and simply overwritten by this search. The right
			// side then mirrors the left layout, shifted 676 units along x.
			for (int i=0;i<actors.Count;++i)
			{
				actor a = actors[i];
				if (a.name == RSLabel.text)
				{
					index = i;
					break;
				}
			}
			packsize = actors[index].pack.Count;
			int extrapadding = (5-packsize)*36/2;
			int center = 60;
			
			RSGear.renderer.enabled = true;
			RSGear.transform.position = pos + new Vector3(974+extrapadding+center,78,0);
			int RSGearing = 854;
			instancedSprite = sprite.MakeSprite("weapon",pos + new Vector3((RSGearing+center+extrapadding+16),46,-1),7,0,Color.white,1);
			instancedSprite.transform.parent = itemSlotHolder.transform;
			instancedSprite.gameObject.AddComponent<BoxCollider>();
			itemCache[8] = instancedSprite.gameObject.AddComponent<ItemSlotScript>();
			itemCache[8].slot = itemSlot.Weapon;
			if (actors[index].weapon == null)
			{
				itemCache[8].thisItem = new item();
				instancedSprite.SetSprite(smallweapon);
			}
			else
			{
				itemCache[8].thisItem = actors[index].weapon;
				itemCache[8].thisSprite.SetSprite(itemCache[8].thisItem.index);
			}
			instancedSprite = sprite.MakeSprite("armour",pos + new Vector3((RSGearing+center+extrapadding+16)+36,46,-1),7,0,Color.white,1);
			instancedSprite.transform.parent = itemSlotHolder.transform;
			instancedSprite.gameObject.AddComponent<BoxCollider>();
			itemCache[9] = instancedSprite.gameObject.AddComponent<ItemSlotScript>();
			itemCache[9].slot = itemSlot.Armour;
			if (actors[index].armour == null)
			{
				itemCache[9].thisItem = new item();
				instancedSprite.SetSprite(smallshield);
			}
			else
			{
				itemCache[9].thisItem = actors[index].armour;
				itemCache[9].thisSprite.SetSprite(itemCache[9].thisItem.index);
			}
			instancedSprite = sprite.MakeSprite("accessory",pos + new Vector3((RSGearing+center+extrapadding+16)+72,46,-1),7,0,Color.white,1);
			instancedSprite.transform.parent = itemSlotHolder.transform;
			instancedSprite.gameObject.AddComponent<BoxCollider>();
			itemCache[actorOffset+0] = instancedSprite.gameObject.AddComponent<ItemSlotScript>();
			itemCache[actorOffset+0].slot = itemSlot.Accessory;
			if (actors[index].accessory == null)
			{
				itemCache[actorOffset+0].thisItem = new item();
				instancedSprite.SetSprite(smallhammer);
			}
			else
			{
				itemCache[actorOffset+0].thisItem = actors[index].accessory;
				itemCache[actorOffset+0].thisSprite.SetSprite(itemCache[actorOffset+0].thisItem.index);
			}
			RSPack.transform.position = pos + new Vector3(1182-extrapadding+center,78,0);
			//pack
			RSGearing = 990;
			for (int j=0;j<actors[index].pack.Count;++j)
			{
				int invindex = actors[index].pack.Count-1-j;
				instancedSprite = sprite.MakeSprite("pack"+j.ToString(),pos + new Vector3((RSGearing+center+extrapadding+16)+invindex*36,46,-1),7,1,Color.white,1);
				instancedSprite.transform.parent = itemSlotHolder.transform;
				instancedSprite.gameObject.AddComponent<BoxCollider>();
				itemCache[11+j] = instancedSprite.gameObject.AddComponent<ItemSlotScript>();
				itemCache[11+j].slot = itemSlot.Potion;
				if (actors[index].pack[j] == null)
				{
					itemCache[11+j].thisItem = new item();
				}
				else
				{
					itemCache[11+j].thisItem = actors[index].pack[j];
				}
				itemCache[11+j].thisSprite.SetSprite(itemCache[11+j].thisItem.index);
			}
			RSPack.SetSprite(254+(5-packsize));
			RSPack.renderer.enabled = true;
		}
		
		// Each actor owns eight consecutive pips starting at i*8: three for gear, then five for
		// the pack.
		for (int i=0;i<actors.Count;++i)
		{
			bool willing = true;
			// Actors whose names appear among the service providers are skipped, so their pips are
			// not touched.
			foreach (SavedHero sh in Paging.page.serviceProviders) { if (actors[i].name == sh.name) { willing = false; break; } }
			if ( !Gmath.StringIsEmpty(actors[i].name) && willing )
			{
				for (int j=0;j<8;++j)
				{
					switch (j)
					{
					case 0:
						if (actors[i].weapon == null || Gmath.StringIsEmpty(actors[i].weapon.name))
						{
							invPips[i*8+j].SetSprite(97);
						}
						else
						{
							invPips[i*8+j].SetSprite(actors[i].weapon.index);
						}
						break;
					case 1:
						if (actors[i].armour == null || Gmath.StringIsEmpty(actors[i].armour.name))
						{
							invPips[i*8+j].SetSprite(97);
						}
						else
						{
							invPips[i*8+j].SetSprite(actors[i].armour.index);
						}
						break;
					case 2:
						if (actors[i].accessory == null || Gmath.StringIsEmpty(actors[i].accessory.name))
						{
							invPips[i*8+j].SetSprite(97);
						}
						else
						{
							invPips[i*8+j].SetSprite(actors[i].accessory.index);
						}
						break;
					default:
						// Here inv equals 10-j, so pip j shows pack entry 7-j. For example, j=3
						// reads pack[4] and needs a pack of at least 5, while j=7 reads pack[0]
						// and needs at least 1.
						int inv = j + (5-j)*2;
						// When the pack is too short for this pip, its sprite is left as it was.
						if (actors[i].pack.Count >= inv-2)
						{
							if (actors[i].pack[inv-3] == null || Gmath.StringIsEmpty(actors[i].pack[inv-3].name))
							{
								invPips[i*8+j].SetSprite(97);
							}
							else
							{
								invPips[i*8+j].SetSprite(actors[i].pack[inv-3].index);
							}
						}
						break;
					}
				}
			}
		}
	}
}
