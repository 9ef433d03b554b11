using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public partial class MapExplore : MonoBehaviour 
{
    /// <summary>
    /// Builds a merchant's trade panel: one row per non-empty bound item (up to 8), each with the
    /// item's icon, name, price and a Buy button named after the row, plus a Done button. Prices
    /// carry the same appraiser discount that ButtonHandler_BuyItem charges.
    /// </summary>
    void DoEventShop(int actorIndex)
    {
        Vector2 coords = new Vector2(Screen.width/2, Screen.height/2-2*60);
        Vector3 corner = cam.transform.position - new Vector3(Screen.width/2, Screen.height/2, 0);
        OpenShop(actorIndex, coords, 8);

        bool lo = false;
        foreach (SavedHero s in Paging.page.serviceProviders)
        {
            if (s.crime == "Arbiter" || s.crime == "Auditor" || s.crime == "Debutante"){lo = true;}
        }

        for (int i = 0; i < 8; i++)
        {
            shop.merch[i] = new merchandise();
            shop.merch[i].name = actors[actorIndex].boundItems[i];
            // Empty bound slots keep an empty name and get no row; the buy handler skips them.
            if (Gmath.StringIsEmpty(shop.merch[i].name))
            {
                continue;
            }
            item ware = GetItem(shop.merch[i].name);
            int price = GetItemPrice(shop.merch[i].name);
            if (lo && isStronghold)
            {
                price = (int)(price * 0.8f);
            }
            shop.merch[i].price = price;

            Vector2 row = coords + new Vector2(-200, -112 + 30*i);
            Vector3 rowPos = corner + new Vector3(row.x, row.y, 0.5f);

            shop.merch[i].icon = sprite.MakeSprite("Merch" + i.ToString(), rowPos, 7, ware.index, Color.white, 1);
            shop.merch[i].icon.transform.parent = cam.transform;
            shop.merch[i].icon.gameObject.AddComponent<BoxCollider>();
            ShopSlotScript slot = shop.merch[i].icon.gameObject.AddComponent<ShopSlotScript>();
            slot.thisItem = ware;
            slot.slot = ware.slot;
            priorityGui.Add(shop.merch[i].icon.gameObject);

            MerchRow(i, ware.name, row, rowPos, ButtonHandler_BuyItem);
        }

        ShopDoneButton(coords+new Vector2(0,138));
    }

    /// <summary>
    /// Builds the locksmith's panel: the three kinds of key in the order ButtonHandler_BuyKey
    /// reads them (normal, rare, precious), each with its HUD key icon, price and a Buy button
    /// named after the row, plus a Done button. A normal key costs the 500 that Jimmy pays back
    /// for one, and each better key costs twice the one below it.
    /// </summary>
    void DoEventLockshop(int actorIndex)
    {
        Vector2 coords = new Vector2(Screen.width/2, Screen.height/2-2*60);
        Vector3 corner = cam.transform.position - new Vector3(Screen.width/2, Screen.height/2, 0);
        OpenShop(actorIndex, coords, 3);

        // The same key icons as the HUD counters: 106 normal, 107 rare, 105 precious.
        int[] keyIcons = new int[]{106, 107, 105};

        for (int i = 0; i < 3; i++)
        {
            shop.merch[i] = new merchandise();
            shop.merch[i].name = ((key)i).ToString() + " Key";
            shop.merch[i].price = 500 << i;

            Vector2 row = coords + new Vector2(-200, -112 + 30*i);
            Vector3 rowPos = corner + new Vector3(row.x, row.y, 0.5f);

            shop.merch[i].icon = icons.MakeIcon(rowPos, 0, keyIcons[i], Color.white, 1);
            shop.merch[i].icon.transform.parent = cam.transform;
            priorityGui.Add(shop.merch[i].icon.gameObject);

            MerchRow(i, shop.merch[i].name, row, rowPos, ButtonHandler_BuyKey);
        }

        ShopDoneButton(coords+new Vector2(0,18));
    }

    /// <summary>
    /// Suspends the map and opens a trade panel titled with the trader's name, with room for the
    /// given number of rows.
    /// </summary>
    void OpenShop(int actorIndex, Vector2 coords, int rows)
    {
        suspend = true;
        GameObject panel = PGUI.MakeGUISquarePanel(cam, coords+new Vector2(0,-142), actors[actorIndex].name);
        priorityGui.Add(panel);

        shop = new shopPanel();
        shop.panel = panel.GetComponent<tk2dSprite>();
        shop.actorIndex = actorIndex;
        shop.merch = new merchandise[rows];
    }

    void ShopDoneButton(Vector2 at)
    {
        GameObject button = PGUI.MakeGUIButton(cam, at, "Done");
        button.GetComponent<tk2dUIItem>().OnClickUIItem+=ButtonHandler_EventCloseShop;
        priorityGui.Add(button);
    }

    /// <summary>
    /// The name label, price and Buy button of trade row i; the buy handler reads the row back from the
    /// button's name. Rows the band can't afford are greyed out and their button disabled, as the
    /// buy handlers do after a purchase.
    /// </summary>
    void MerchRow(int i, string label, Vector2 row, Vector3 rowPos, Action<tk2dUIItem> buy)
    {
        shop.merch[i].nameLabel = PGUI.MakeLabel("MerchName" + i.ToString(), rowPos + new Vector3(24, 0, 0), label, 1, 200, false, TextAnchor.MiddleLeft);
        shop.merch[i].nameLabel.transform.parent = cam.transform;
        priorityGui.Add(shop.merch[i].nameLabel.gameObject);

        shop.merch[i].priceLabel = PGUI.MakeLabel("MerchPrice" + i.ToString(), rowPos + new Vector3(240, 0, 0), shop.merch[i].price.ToString() + "$", 1, 80, false, TextAnchor.MiddleRight);
        shop.merch[i].priceLabel.transform.parent = cam.transform;
        priorityGui.Add(shop.merch[i].priceLabel.gameObject);

        GameObject button = PGUI.MakeGUIButton(cam, row + new Vector2(330, 0), "Buy");
        button.name = i.ToString();
        button.GetComponent<tk2dUIItem>().OnClickUIItem+=buy;
        shop.merch[i].button = button;
        priorityGui.Add(button);

        if (Paging.page.Money < shop.merch[i].price)
        {
            shop.merch[i].nameLabel.color = Color.grey;
            shop.merch[i].priceLabel.color = Color.grey;
            shop.merch[i].button.GetComponentInChildren<TextMesh>().renderer.enabled = false;
            shop.merch[i].button.GetComponent<tk2dUIItem>().enabled = false;
        }
    }

    /// <summary>
    /// Builds the forge: two drop slots with their name labels, a Combine button whose label the
    /// Blacksmith coroutine greys out until both slots are filled, and a Done button. The slots
    /// take any item, so they are Potion slots like the stash.
    /// </summary>
    void DoEventSmith()
    {
        suspend = true;

        GameObject panel; GameObject button;

        tk2dUIItem uiIBtn;

        Vector2 coords = new Vector2(Screen.width/2, Screen.height/2-2*60);
        Vector3 corner = cam.transform.position - new Vector3(Screen.width/2, Screen.height/2, 0);

        panel = PGUI.MakeGUISquarePanel(cam, coords+new Vector2(0,-142), "Forge");
        priorityGui.Add(panel);

        smith = new ItemSlotScript[2];
        smithLabel = new TextMesh[2];
        for (int i = 0; i < 2; i++)
        {
            Vector3 slotPos = corner + new Vector3(coords.x - 100, coords.y - 112 + 40*i, 0.5f);
            tk2dSprite _slot = sprite.MakeSprite("smith" + i.ToString(), slotPos, 7, 0, Color.white, 1.0f);
            _slot.transform.parent = cam.transform;
            _slot.gameObject.AddComponent<BoxCollider>();
            smith[i] = _slot.gameObject.AddComponent<ItemSlotScript>();
            smith[i].slot = itemSlot.Potion;
            smith[i].thisItem = new item();
            smith[i].thisSprite.SetSprite(smith[i].thisItem.index);
            priorityGui.Add(_slot.gameObject);

            smithLabel[i] = PGUI.MakeLabel("SmithLabel" + i.ToString(), slotPos + new Vector3(24, 0, 0), string.Empty, 1, 200, false, TextAnchor.MiddleLeft);
            smithLabel[i].transform.parent = cam.transform;
            priorityGui.Add(smithLabel[i].gameObject);
        }

        button = PGUI.MakeGUIButton(cam, coords+new Vector2(-80,-2), "Combine");
        uiIBtn = button.GetComponent<tk2dUIItem>();
        uiIBtn.OnClickUIItem+=ButtonHandler_TryCombine;
        CombineButton = button.GetComponentInChildren<TextMesh>();
        CombineButton.color = Color.gray;
        priorityGui.Add(button);

        button = PGUI.MakeGUIButton(cam, coords+new Vector2(80,-2), "Done");
        uiIBtn = button.GetComponent<tk2dUIItem>();
        uiIBtn.OnClickUIItem+=ButtonHandler_FinishedSmithing;
        priorityGui.Add(button);
    }

    /// <summary>
    /// Places an item on the floor at a tile. The sprite is made straight away, because
    /// UpdateLights tints every floating item's sprite each frame.
    /// </summary>
    void DropItem(item thisItem, Point position)
    {
        FloatingItem drop = new FloatingItem();
        drop.thisItem = thisItem;
        drop.position = position;
        activeFile.floatingList.Add(drop);
        UpdateFloatingSprites();
    }

    /// <summary>
    /// Drops every saved location state whose name matches, ignoring case because console input
    /// is lowercased, so the map loads as it was first made.
    /// </summary>
    void ForgetMap(string mapName)
    {
        for (int i = Paging.page.locationState.Count - 1; i >= 0; i--)
        {
            if (Paging.page.locationState[i].name.ToLower() == mapName.ToLower())
            {
                Paging.page.locationState.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Builds the actor for a name. An NPCRoster sheet (already loaded into Hero by AddHeroes) is
    /// copied; a Roster PNG is read from its 180-byte record; a saved hero or service provider
    /// with neither (a named monster) takes the sheet named by its crime and keeps its own name.
    /// A saved hero of that name then lays its level, stats, variant, gear and pack over the
    /// result. An unknown name gives a default actor carrying that name.
    /// </summary>
    actor GetHero(string name)
    {
        actor a = null;

        foreach (actor h in Hero)
        {
            if (h.name == name)
            {
                a = CopyActor(h);
                break;
            }
        }

        if (a == null && File.Exists(Application.dataPath + "/../Roster/" + name + ".png"))
        {
            // The record layout is the one EncodeToBytes writes in CharacterCreation3.
            byte[] data = DecodePng(Application.dataPath + "/../Roster/" + name + ".png");
            a = new actor();
            a.name = name;
            a.crime = ((CharacterCreation3.criminal)data[0]).ToString();
            a.guilt = data[1] != 0;
            a.plea = data[2] != 0;
            // Alignment follows SaveCreatedCharacter: guilty is 2, but a guilty plea in court
            // gives 1.
            a.alignment = 0;
            if (a.guilt)
                a.alignment = 2;
            if (a.plea)
                a.alignment = 1;
            a.attack = data[5] + 1;
            a.defense = data[6] + 1;
            a.utility = data[7] + 1;
            a.force = data[8] + 1;
            a.magic = data[9] + 1;
            a.guile = data[10] + 1;
            // A player's own aptitudes are the weights RollCall uses when it rolls stats.
            a.pAttack = a.attack;
            a.pDefense = a.defense;
            a.pUtility = a.utility;
            a.pForce = a.force;
            a.pMagic = a.magic;
            a.pGuile = a.guile;
            a.gender = data[11];
            if (data[12] == 1)
                a.race = "Orc";
            a.size = data[13];
            a.idleLoop = data[14];
            a.skin = data[15];
            a.dialogueIndex = data[16];
            a.body = data[17];
            a.baseCarry = data[18];
            a.baseMove = data[19];
            // Same behaviour as a sheet that names none.
            a.behavior = 5;
            // The sprite is this character's cell in the custom sheet (collection 10), in sorted
            // Roster order.
            a.portraitCollection = 10;
            string[] pcfiles = Directory.GetFiles(Application.dataPath + "/../Roster", "*.png");
            Array.Sort(pcfiles);
            for (int i = 0; i < pcfiles.Length; i++)
            {
                if (Path.GetFileNameWithoutExtension(pcfiles[i]) == name)
                {
                    a.portraitIndex = i;
                    break;
                }
            }
        }

        if (a == null)
        {
            SavedHero owner = null;
            foreach (SavedHero sh in Paging.page.heroes)
            {
                if (sh.name == name)
                {
                    owner = sh;
                    break;
                }
            }
            if (owner == null)
            {
                foreach (SavedHero sh in Paging.page.serviceProviders)
                {
                    if (sh.name == name)
                    {
                        owner = sh;
                        break;
                    }
                }
            }
            if (owner != null)
            {
                foreach (actor h in Hero)
                {
                    if (h.name == owner.crime)
                    {
                        a = CopyActor(h);
                        break;
                    }
                }
                if (a == null)
                {
                    a = new actor();
                }
                a.name = owner.name;
                a.crime = owner.crime;
            }
        }

        if (a == null)
        {
            a = new actor();
            a.name = name;
        }

        foreach (SavedHero sh in Paging.page.heroes)
        {
            if (sh.name == a.name)
            {
                a.level = sh.level;
                // As in RollCall, saved stats count only once they exist (a nonzero attack).
                if (sh.attack != 0)
                {
                    a.attack = sh.attack;
                    a.defense = sh.defense;
                    a.utility = sh.utility;
                    a.force = sh.force;
                    a.guile = sh.guile;
                    a.magic = sh.magic;
                }
                a.variationState = sh.variant;
                a.weapon = GetItem(sh.weapon);
                a.armour = GetItem(sh.armour);
                a.accessory = GetItem(sh.accessory);
                a.pack = new List<item>();
                foreach (string pack in sh.inventory)
                {
                    a.pack.Add(GetItem(pack));
                }
                break;
            }
        }

        return a;
    }

    /// <summary>
    /// Looks an item up in the catalogue by name, ignoring case as the event scripts do. A name
    /// that is not found gives the blank entry at index 0, the empty item.
    /// </summary>
    item GetItem(string name)
    {
        item found = ItemCatalogue[0];
        foreach (item i in ItemCatalogue)
        {
            if (i.name.ToLower() == name.ToLower())
            {
                found = i;
                break;
            }
        }
        return found;
    }

    /// <summary>
    /// The price rule of the map editor's catalogue: a base value by slot plus additive effect
    /// values, scaled by a multiplier that the effects raise or lower.
    /// </summary>
    int GetItemPrice(string name)
    {
        return MapEditor.GetItemPrice(GetItem(name));
    }

    /// <summary>
    /// A character counts as a hero when GetHero can build it by its own name: an NPCRoster sheet
    /// or a Roster PNG. Named monsters, known only through their crime, do not.
    /// </summary>
    bool HeroExists(string name)
    {
        foreach (actor h in Hero)
        {
            if (h.name == name)
            {
                return true;
            }
        }
        return File.Exists(Application.dataPath + "/../Roster/" + name + ".png");
    }

    /// <summary>
    /// Sets up the parent object for the map meshes, the line drawing holder, and the camera
    /// position that Update adds the shake offset to. The camera statics outlive scene loads, so
    /// they are reset here.
    /// </summary>
    void InitializeView()
    {
        map = new GameObject("Map");
        map.transform.position = Vector3.zero;
        lineDraw = new GameObject("LineDraw");
        lineDraw.transform.parent = map.transform;
        trueCameraPosition = cam.transform.position;
        cameraPositionOffset = Vector3.zero;
    }

    /// <summary>
    /// Puts the options that the title page saved into Paging.cfg. Without the file the defaults
    /// stay.
    /// </summary>
    void LoadConfig()
    {
        if (File.Exists(Application.dataPath + "/../Config/BastardBondsConfig.bbc"))
        {
            Paging.cfg = (config)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../Config/BastardBondsConfig.bbc");
        }
    }

    /// <summary>
    /// Registers the custom character sheet CustomSprites/AA-CustomSprites.png as sprite
    /// collection 10, with the same cell layout as LevelUp.
    /// </summary>
    void LoadCustomSprites()
    {
        //project characters are 40(w)x64(h), so 25 fit horizontally and 16 vertically
        string[] customVisuals = new string[400];
        Rect[] customCoordinates = new Rect[400];
        Vector2[] customColliders = new Vector2[400];
        for (int i = 0; i < 400; i++)
        {
            customVisuals[i] = "CustomSprite";
            customCoordinates[i] = new Rect((i%25)*40, 1024 - ((i/25)*64) - 64, 40, 64);
            customColliders[i] = new Vector2(20, 52);
        }
        sprite.spriteCollections[10] = tk2dSpriteCollectionData.CreateFromTexture(GFile.LoadPNGToTexture("AA-CustomSprites"), tk2dSpriteCollectionSize.PixelsPerMeter(0.5f), customVisuals, customCoordinates, customColliders);
        sprite.spriteCollections[10].textures[0].filterMode = FilterMode.Point;
        sprite.spriteCollections[10].material.shader = customCharShader;
    }
}
