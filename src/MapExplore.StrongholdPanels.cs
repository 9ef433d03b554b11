/*
 * Builds the two stronghold screens, inventory and management, out of tk2d sprites and text labels
 * under one new root object, and also keeps the party together on the map. Both Open methods first
 * move the map panel away, create sip as a child of the camera and hide the minimap. They then lay
 * out every panel at fixed offsets from sip's position, filling slots from the saved arrays on
 * Paging.page and the actors list. Each hands off to UpdateInventoryManagement or
 * UpdateServicesList to finish the screen. PartyFollow and PartyTogether share actors and
 * whoseTurn: the first moves idle members toward the current actor, and the second checks whether
 * all of them are close.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class MapExplore : MonoBehaviour {

    /// <summary>
    /// Builds the item management screen: gear and pack panels on both sides, an eight-slot stash,
    /// quartermaster and sale grids when a matching provider is hired, porter slots, and a list of
    /// benched actors with small pips for their items. Each slot reads its item from the array of
    /// the same name on Paging.page, so each saved array needs at least as many entries as slots
    /// are built.
    /// </summary>
    private void OpenStrongholdInventory()
    {
        Destroy(backPanel);
        sip = new GameObject();
        // sip's origin is placed half a screen width left of the camera, half a screen height
        // below it and 20 units in front. Every offset below is measured from that point, and
        // parenting to the camera keeps the whole screen moving with it.
        sip.transform.position = cam.transform.position + new Vector3(-Screen.width / 2, -Screen.height / 2, 20);
        sip.transform.parent = cam.transform;
        Vector3 worldPos = sip.transform.position;
        miniMap.renderer.enabled = false;
        backPanel.transform.Translate(new Vector3(0, 500, 0));
        followIcon.GetComponent<tk2dSprite>().SetSprite(205); // follow party icon
        // The 16 entries start out null and are not filled here.
        itemCache = new ItemSlotScript[16];
        int alignBugFix = 60;
        // left panel
        LSGear = sprite.MakeSprite("sipLGear", worldPos + new Vector3(alignBugFix + 299, 78f, 0f), 7, 353, Color.white, 1.0f);
        LSGear.transform.parent = sip.transform;
        LSPack = sprite.MakeSprite("sipLPack", worldPos + new Vector3(alignBugFix + 507, 78f, 0f), 7, 254, Color.white, 1.0f);
        LSPack.transform.parent = sip.transform;
        LSLabel = PGUI.MakeLabel("leftsideLabel", worldPos + new Vector3(396f, 16f, -1f), "Lord Venezuela Xirces", 2, 400, false, TextAnchor.MiddleCenter);
        LSLabel.alignment = TextAlignment.Center;
        LSLabel.transform.parent = sip.transform;
        // right panel
        RSGear = sprite.MakeSprite("sipRGear", worldPos + new Vector3(alignBugFix + 974, 78f, 0f), 7, 353, Color.white, 1.0f);
        RSGear.transform.parent = sip.transform;
        RSPack = sprite.MakeSprite("sipLPack", worldPos + new Vector3(alignBugFix + 1182, 78f, 0f), 7, 254, Color.white, 1.0f);
        RSPack.transform.parent = sip.transform;
        RSLabel = PGUI.MakeLabel("rightsideLabel", worldPos + new Vector3(1070f, 16f, -1f), "Lord Venezuela Xirces", 2, 400, false, TextAnchor.MiddleCenter);
        RSLabel.alignment = TextAlignment.Center;
        RSLabel.transform.parent = sip.transform;
        // center panel
        tk2dSprite _subPanel = sprite.MakeSprite("sipCenter", worldPos + new Vector3(alignBugFix + 514, 14, 0f), 7, 354, Color.white, 1.0f);
        _subPanel.transform.parent = sip.transform;
        TextMesh _subPanelLabel = PGUI.MakeLabel("CenterLabel", worldPos + new Vector3(732f, 16f, -1f), "Stash", 2, 400, false, TextAnchor.MiddleCenter);
        _subPanelLabel.alignment = TextAlignment.Center;
        _subPanelLabel.transform.parent = sip.transform;
        stash = new ItemSlotScript[8];
        for (int i = 0; i < 8; i++)
        {
            // Eight slots sit in one row, 36 units apart, starting at x 606. For example slot 2
            // lands at x 678, y 46.
            Vector3 slotPos = worldPos + new Vector3((530 + (36 * i) + (16 + 60)), 46, -1);
            tk2dSprite _slot = sprite.MakeSprite("stash" + i.ToString(), slotPos, 7, 0, Color.white, 1.0f);
            _slot.transform.parent = sip.transform;
            _slot.gameObject.AddComponent<BoxCollider>();
            stash[i] = _slot.gameObject.AddComponent<ItemSlotScript>();
            stash[i].slot = itemSlot.Potion;
            // A null or empty saved string gives a blank item, so every slot still has a thisItem
            // whose index can be used for its sprite.
            if (Paging.page.stash[i] == null || Gmath.StringIsEmpty(Paging.page.stash[i]))
            {
                stash[i].thisItem = new item();
            }
            else
            {
                stash[i].thisItem = GetItem(Paging.page.stash[i]);
            }
            stash[i].thisSprite.SetSprite(stash[i].thisItem.index);
        }
        bool qmOn = false;
        // The quartermaster grids appear if any service provider has one of these three crime
        // values. Duplicates only set the same flag again.
        foreach (SavedHero merchant in Paging.page.serviceProviders)
        {
            if (merchant.crime == "Denmother" || merchant.crime == "Barkeep" || merchant.crime == "Provisioner")
            {
                qmOn = true;
            }
        }
        if (qmOn)
        {
            // smallhammer moves the quartermaster panel and grid right by the same amount that it
            // moves the sale panel and grid left, so the two stay mirrored.
            int paddingmath = smallhammer;
            int alignBugFix2 = 60;

            tk2dSprite _qmP = sprite.MakeSprite("QMPW", worldPos + new Vector3(0 + 82 + alignBugFix2 + paddingmath, 86, 0f), 7, 356, Color.white, 1.0f);
            _qmP.transform.parent = sip.transform;
            _qmP = sprite.MakeSprite("QMPN", worldPos + new Vector3(0 + 1024 + 18 + alignBugFix2 - paddingmath, 86, 0f), 7, 357, Color.white, 1.0f);
            _qmP.transform.parent = sip.transform;
            _subPanelLabel = PGUI.MakeLabel("QMLabel", worldPos + new Vector3(40 + 600 + 32 + alignBugFix2 + paddingmath, 88, -1f), "Quartermaster", 2, 400, false, TextAnchor.MiddleCenter);
            _subPanelLabel.alignment = TextAlignment.Center;
            _subPanelLabel.transform.parent = sip.transform;
            _subPanelLabel = PGUI.MakeLabel("SellLabel", worldPos + new Vector3(30 + 1080 + 32 + alignBugFix2 - paddingmath, 88, -1f), "Try to Sell", 2, 400, false, TextAnchor.MiddleCenter);
            _subPanelLabel.alignment = TextAlignment.Center;
            _subPanelLabel.transform.parent = sip.transform;
            // Builds a 20 by 5 grid, filled row by row. For example slot 23 is column 3, row 1: x
            // = 98 + 108 + 16 + smallhammer + 60, y = 102 + 36 + 16 = 154. Paging.page.qm must
            // hold at least 100 entries.
            qm = new ItemSlotScript[100];
            for (int i = 0; i < 100; i++)
            {
                Vector3 slotPos = worldPos + new Vector3((98 + (36 * (i % 20)) + (16) + paddingmath + alignBugFix2), 102 + (36 * (i / 20)) + 16, -1);
                tk2dSprite _slot = sprite.MakeSprite("QM" + i.ToString(), slotPos, 7, 0, Color.white, 1.0f);
                _slot.transform.parent = sip.transform;
                _slot.gameObject.AddComponent<BoxCollider>();
                qm[i] = _slot.gameObject.AddComponent<ItemSlotScript>();
                qm[i].slot = itemSlot.Potion;
                if (Paging.page.qm[i] == null || Gmath.StringIsEmpty(Paging.page.qm[i]))
                {
                    qm[i].thisItem = new item();
                }
                else
                {
                    qm[i].thisItem = GetItem(Paging.page.qm[i]);
                }
                qm[i].thisSprite.SetSprite(qm[i].thisItem.index);
            }
            // Builds a 5 by 5 grid with the same layout rule as the quartermaster grid.
            // Paging.page.sale must hold at least 25 entries.
            sale = new ItemSlotScript[25];
            for (int i = 0; i < 25; i++)
            {
                Vector3 slotPos = worldPos + new Vector3((1058 + (36 * (i % 5)) + (16) - paddingmath + alignBugFix2), 102 + (36 * (i / 5)) + 16, -1);
                tk2dSprite _slot = sprite.MakeSprite("Sell" + i.ToString(), slotPos, 7, 0, Color.white, 1.0f);
                _slot.transform.parent = sip.transform;
                _slot.gameObject.AddComponent<BoxCollider>();
                sale[i] = _slot.gameObject.AddComponent<ItemSlotScript>();
                sale[i].slot = itemSlot.Potion;
                if (Paging.page.sale[i] == null || Gmath.StringIsEmpty(Paging.page.sale[i]))
                {
                    sale[i].thisItem = new item();
                }
                else
                {
                    sale[i].thisItem = GetItem(Paging.page.sale[i]);
                }
                sale[i].thisSprite.SetSprite(sale[i].thisItem.index);
            }
        }
        else
        { // no quartermaster, no item managment
            int alignBugFix2 = 60;
            _subPanelLabel = PGUI.MakeLabel("QMLabel", worldPos + new Vector3(670 + alignBugFix2, 100, -1f), "Hire a Quartermaster to improve storage and sell unwanted items.", 2, 400, false, TextAnchor.MiddleCenter);
            _subPanelLabel.alignment = TextAlignment.Center;
            _subPanelLabel.transform.parent = sip.transform;
        }
        // Counts every provider whose crime is any of the six porter types. Two Lugs count as two
        // porters.
        int porters = 0;
        List<string> porterTypes = new List<string> { "Lug", "Porter", "Courier", "Manservant", "Aide", "Strongman" };
        foreach (SavedHero merchant in Paging.page.serviceProviders)
        {
            if (porterTypes.Contains(merchant.crime))
            {
                porters++;
            }
        }
        if (porters > 0)
        {
            // The panel sprite id grows with the porter count, so one porter gives sprite 361 and
            // three give 363.
            sprite.MakeSprite("panel", worldPos + new Vector3(50 * 2 + 0.5f, 7 * 2 + 0.5f, 0f), 7, 360 + porters, Color.white, 1.0f).transform.parent = sip.transform;
            _subPanelLabel = PGUI.MakeLabel("porterlabel", worldPos + new Vector3(110.5f, 16, -1f), "Porter", 2, 400, false, TextAnchor.MiddleLeft);
            _subPanelLabel.alignment = TextAlignment.Center;
            _subPanelLabel.transform.parent = sip.transform;
            porterInventory = new ItemSlotScript[12];
            // Each porter opens four slots, capped at the twelve in the array. One porter gives 4
            // slots, two give 8, and three or more give 12. Slots beyond that stay null in
            // porterInventory.
            for (int i = 0; i < Mathf.Min(porters * 4, porterInventory.Length); i++)
            {
                // Slots fill two columns and then move down a row. For example slot 5 is column 1,
                // row 2, at x 168.5, y 118.5.
                Vector3 slotPos = worldPos + new Vector3(132.5f + (36 * (i % 2)), 46.5f + (36 * (i / 2)), -1);
                tk2dSprite _slot = sprite.MakeSprite("port" + i.ToString(), slotPos, 7, 0, Color.white, 1.0f);
                _slot.transform.parent = sip.transform;
                _slot.gameObject.AddComponent<BoxCollider>();
                porterInventory[i] = _slot.gameObject.AddComponent<ItemSlotScript>();
                porterInventory[i].slot = itemSlot.Potion;
                if (Paging.page.porterInventory[i] == null || Gmath.StringIsEmpty(Paging.page.porterInventory[i]))
                {
                    porterInventory[i].thisItem = new item();
                }
                else
                {
                    porterInventory[i].thisItem = GetItem(Paging.page.porterInventory[i]);
                }
                porterInventory[i].thisSprite.SetSprite(porterInventory[i].thisItem.index);
            }
        }
        // left panel party management
        Vector3 listStart = new Vector3(0 * 2, 37 * 8, -1);
        Vector3 xyOffset = Vector3.zero;
        int actorsOnTheBench = 0;
        peopleLabel = new List<TextMesh>();
        // A benched actor has a non-empty name that matches no service provider. This loop and the
        // two loops below must use the same test in the same order, or the label, slice and pip
        // for one actor would land at different list positions.
        for (int i = 0; i < actors.Count; i++)
        { // make all the labels
            bool heroBench = true;
            foreach (SavedHero hero in Paging.page.serviceProviders)
            {
                if (actors[i].name == hero.name)
                {
                    heroBench = false;
                    break;
                }
            }
            if (!Gmath.StringIsEmpty(actors[i].name) && heroBench)
            {
                // Benched actors are laid out four per row, each 320 wide and 32 tall. For example
                // the sixth one (bench index 5) sits at x 320, y 32 from listStart.
                xyOffset = new Vector3(320 * (actorsOnTheBench % 4), 32 * (actorsOnTheBench / 4), 0);
                peopleLabel.Add(PGUI.MakeLabel("name" + actorsOnTheBench.ToString(), worldPos + listStart + xyOffset + new Vector3(0, -2, -1), actors[i].name, 2, 320, false, TextAnchor.UpperLeft));
                peopleLabel[peopleLabel.Count - 1].alignment = TextAlignment.Left;
                peopleLabel[peopleLabel.Count - 1].transform.parent = sip.transform;
                actorsOnTheBench++;
            }
        }
        // The first pass counted benched actors, so this array is sized exactly for them before
        // the second pass fills it.
        peopleSlice = new tk2dSprite[actorsOnTheBench]; // make all the panels
        actorsOnTheBench = 0;
        for (int i = 0; i < actors.Count; i++)
        {
            bool heroBench = true;
            foreach (SavedHero hero in Paging.page.serviceProviders)
            {
                if (actors[i].name == hero.name)
                {
                    heroBench = false;
                    break;
                }
            }
            if (!Gmath.StringIsEmpty(actors[i].name) && heroBench)
            {
                xyOffset = new Vector3(320 * (actorsOnTheBench % 4), 32 * (actorsOnTheBench / 4), 0);
                peopleSlice[actorsOnTheBench] = sprite.MakeSprite("slice" + actorsOnTheBench.ToString(), worldPos + listStart + xyOffset, 7, 358, Color.white, 1.0f);
                peopleSlice[actorsOnTheBench].gameObject.AddComponent<MeshCollider>();
                peopleSlice[actorsOnTheBench].transform.parent = sip.transform;
                actorsOnTheBench++;
            }
        }
        actorsOnTheBench = 0;
        // Pips are indexed by position in actors, not by bench position, so the eight entries of a
        // service provider or unnamed actor stay null.
        invPips = new tk2dSprite[actors.Count * 8]; // make the pips
        for (int i = 0; i < actors.Count; i++)
        {
            bool heroBench = true;
            foreach (SavedHero hero in Paging.page.serviceProviders)
            {
                if (actors[i].name == hero.name)
                {
                    heroBench = false;
                    break;
                }
            }
            if (!Gmath.StringIsEmpty(actors[i].name) && heroBench)
            {
                xyOffset = new Vector3(320 * (actorsOnTheBench % 4), 32 * (actorsOnTheBench / 4), 0);
                for (int q = 0; q < 8; q++)
                {
                    // bump shifts the three gear pips right by 16 for each pack place below five,
                    // so they stay next to the pack pips. With a pack of 2 the bump is 48, and the
                    // weapon pip goes from x 192 to x 240.
                    int bump = (5 - actors[i].pack.Count) * 16;
                    switch (q)
                    {
                        case 0:
                            // Sprite 97 is shown when the item name is empty. Otherwise the sprite
                            // is the item's own index.
                            if (Gmath.StringIsEmpty(actors[i].weapon.name))
                            {
                                invPips[(i * 8) + q] = sprite.MakeSprite("pip" + actorsOnTheBench.ToString() + "_" + q.ToString(), worldPos + listStart + xyOffset + new Vector3((304) - ((7 - q) * 16) + bump, 24, -2), 7, 97, Color.white, 0.5f);
                            }
                            else
                            {
                                invPips[(i * 8) + q] = sprite.MakeSprite("pip" + actorsOnTheBench.ToString() + "_" + q.ToString(), worldPos + listStart + xyOffset + new Vector3((304) - ((7 - q) * 16) + bump, 24, -2), 7, actors[i].weapon.index, Color.white, 0.5f);
                            }
                            invPips[(i * 8) + q].transform.parent = sip.transform;
                            break;
                        case 1:
                            if (Gmath.StringIsEmpty(actors[i].armour.name))
                            {
                                invPips[(i * 8) + q] = sprite.MakeSprite("pip" + actorsOnTheBench.ToString() + "_" + q.ToString(), worldPos + listStart + xyOffset + new Vector3((304) - ((7 - q) * 16) + bump, 24, -2), 7, 97, Color.white, 0.5f);
                            }
                            else
                            {
                                invPips[(i * 8) + q] = sprite.MakeSprite("pip" + actorsOnTheBench.ToString() + "_" + q.ToString(), worldPos + listStart + xyOffset + new Vector3((304) - ((7 - q) * 16) + bump, 24, -2), 7, actors[i].armour.index, Color.white, 0.5f);
                            }
                            invPips[(i * 8) + q].transform.parent = sip.transform;
                            break;
                        case 2:
                            if (Gmath.StringIsEmpty(actors[i].accessory.name))
                            {
                                invPips[(i * 8) + q] = sprite.MakeSprite("pip" + actorsOnTheBench.ToString() + "_" + q.ToString(), worldPos + listStart + xyOffset + new Vector3((304) - ((7 - q) * 16) + bump, 24, -2), 7, 97, Color.white, 0.5f);
                            }
                            else
                            {
                                invPips[(i * 8) + q] = sprite.MakeSprite("pip" + actorsOnTheBench.ToString() + "_" + q.ToString(), worldPos + listStart + xyOffset + new Vector3((304) - ((7 - q) * 16) + bump, 24, -2), 7, actors[i].accessory.index, Color.white, 0.5f);
                            }
                            invPips[(i * 8) + q].transform.parent = sip.transform;
                            break;
                        default:
                            // q_adj is 10 - q, so q 3 to 7 map to pack entries 4 down to 0. The
                            // test pack.Count >= 8 - q only lets through entries that exist. For
                            // example q 7 shows pack[0] once the pack has one item, and q 3 needs
                            // five items. Skipped pips stay null.
                            int q_adj = q + (5 - q) * 2;
                            if (actors[i].pack.Count >= (q_adj - 2))
                            {
                                if (Gmath.StringIsEmpty(actors[i].pack[q_adj - 3].name))
                                {
                                    // Pack pips get no bump. Their x = 304 - (7 - q) * 16 puts
                                    // pack[0] at 304, the right edge of the row.
                                    invPips[(i * 8) + q] = sprite.MakeSprite("pip" + actorsOnTheBench.ToString() + "_" + q.ToString(), worldPos + listStart + xyOffset + new Vector3((304) - ((7 - q) * 16), 24, -2), 7, 97, Color.white, 0.5f);
                                }
                                else
                                {
                                    invPips[(i * 8) + q] = sprite.MakeSprite("pip" + actorsOnTheBench.ToString() + "_" + q.ToString(), worldPos + listStart + xyOffset + new Vector3((304) - ((7 - q) * 16), 24, -2), 7, actors[i].pack[q_adj - 3].index, Color.white, 0.5f);
                                }
                                invPips[(i * 8) + q].transform.parent = sip.transform;
                            }
                            break;
                    }
                }
                actorsOnTheBench++;
            }
        }
        // do the rest (left/right pack/gear is updated when clicking through actors
        UpdateInventoryManagement();
    }

    /// <summary>
    /// Builds the stronghold management screen. It lists benched actors with a manpower value each,
    /// sums them, works out upkeep from the DungeonDescription for LevelToLoad, and shows surplus,
    /// capacity, band size, services and vacancy before listing the hireable services.
    /// </summary>
    private void OpenStrongholdManagement()
    {
        Destroy(backPanel);
        sip = new GameObject();
        sip.transform.position = cam.transform.position + new Vector3(-Screen.width / 2, -Screen.height / 2, 20);
        sip.transform.parent = cam.transform;
        Vector3 worldPos = sip.transform.position;
        miniMap.renderer.enabled = false;
        backPanel.transform.Translate(new Vector3(0, 500, 0));
        callIcon.GetComponent<tk2dSprite>().SetSprite(205); // call party icon
        // calculate manpower
        int manpower = 0;
        Vector3 listStart = new Vector3(0 * 2, 37 * 8, -1);
        Vector3 xyOffset = Vector3.zero;
        int actorsOnTheBench = 0;
        peopleLabel = new List<TextMesh>();
        // Benched actors are chosen with the same name test as on the inventory screen and are
        // laid out on the same 320 by 32 grid.
        for (int i = 0; i < actors.Count; i++)
        { // make all the labels
            bool heroBench = true;
            foreach (SavedHero hero in Paging.page.serviceProviders)
            {
                if (actors[i].name == hero.name)
                {
                    heroBench = false;
                    break;
                }
            }
            if (!Gmath.StringIsEmpty(actors[i].name) && heroBench)
            {
                xyOffset = new Vector3(320 * (actorsOnTheBench % 4), 32 * (actorsOnTheBench / 4), 0);
                peopleLabel.Add(PGUI.MakeLabel("name" + actorsOnTheBench.ToString(), worldPos + listStart + xyOffset + new Vector3(24, -2, -2), actors[i].name, 2, 320, false, TextAnchor.UpperLeft));
                peopleLabel[peopleLabel.Count - 1].alignment = TextAlignment.Left;
                peopleLabel[peopleLabel.Count - 1].transform.parent = sip.transform;
                int compareVal = 0; // based on alignment
                actor this_actor = actors[i];
                // Manpower depends on alignment, and any value not handled here leaves it at 0.
                // Alignment 0 takes the largest of force, guile or magic times utility. Because
                // the running value starts at 0, negative products give 0.
                switch (this_actor.alignment)
                {
                    case 0:
                        List<int> compareOp = new List<int>();
                        compareOp.Add(this_actor.force * this_actor.utility);
                        compareOp.Add(this_actor.guile * this_actor.utility);
                        compareOp.Add(this_actor.magic * this_actor.utility);
                        foreach (int cT in compareOp)
                        {
                            if (cT > compareVal)
                            {
                                compareVal = cT;
                            }
                        }
                        break;
                    case 1:
                        // The square of utility, so utility 7 gives 49.
                        compareVal = (int)Mathf.Pow((float)this_actor.utility, 2.0f);
                        break;
                    case 2:
                        List<int> compareHa = new List<int>();
                        compareHa.Add(this_actor.force * this_actor.attack);
                        compareHa.Add(this_actor.guile * this_actor.attack);
                        compareHa.Add(this_actor.magic * this_actor.attack);
                        compareHa.Add(this_actor.force * this_actor.defense);
                        compareHa.Add(this_actor.guile * this_actor.defense);
                        compareHa.Add(this_actor.magic * this_actor.defense);
                        compareHa.Add(this_actor.force * this_actor.utility);
                        compareHa.Add(this_actor.guile * this_actor.utility);
                        compareHa.Add(this_actor.magic * this_actor.utility);
                        // After the ascending sort, index 7 is the second largest of the nine stat
                        // products, not the largest.
                        compareHa.Sort();
                        compareVal = compareHa[7];
                        break;
                }
                // The bonuses apply in order, and Stamina doubles what the first two have added.
                // For example alignment 1 with utility 7, Reflexive and Stamina gives (49 + 1000)
                // * 2 = 2098.
                if (this_actor.skills.Contains(skill.Reflexive))
                {
                    compareVal += 1000;
                }
                if (this_actor.skills.Contains(skill.Mindspeak))
                {
                    // The Mindspeak bonus grows with the band, so a level 3 actor with 4 heroes
                    // adds 12.
                    compareVal += (int)this_actor.level * Paging.page.heroes.Count;
                }
                if (this_actor.skills.Contains(skill.Stamina))
                {
                    compareVal *= 2;
                }
                // This overwrites the list entry holding the name label with the manpower label.
                // The name label stays in the scene under sip, but the list only keeps manpower
                // labels.
                peopleLabel[peopleLabel.Count - 1] = PGUI.MakeLabel("MP" + actorsOnTheBench.ToString(), worldPos + listStart + xyOffset + new Vector3(308, 4, -2), compareVal.ToString(), 2, 320, false, TextAnchor.UpperRight);
                peopleLabel[peopleLabel.Count - 1].alignment = TextAlignment.Right;
                peopleLabel[peopleLabel.Count - 1].transform.parent = sip.transform;
                manpower += compareVal;
                actorsOnTheBench++;
            }
        }
        if (tog)
        {
            manpower += 99999;
        }
        peopleSlice = new tk2dSprite[actorsOnTheBench]; // make all the panels
        actorsOnTheBench = 0;
        for (int i = 0; i < actors.Count; i++)
        {
            bool heroBench = true;
            foreach (SavedHero hero in Paging.page.serviceProviders)
            {
                if (actors[i].name == hero.name)
                {
                    heroBench = false;
                    break;
                }
            }
            if (!Gmath.StringIsEmpty(actors[i].name) && heroBench)
            {
                xyOffset = new Vector3(320 * (actorsOnTheBench % 4), 32 * (actorsOnTheBench / 4), 0);
                // Unlike the inventory screen, these slices get no collider, and each one carries
                // an alignment icon whose sprite is 120 plus the alignment.
                peopleSlice[actorsOnTheBench] = sprite.MakeSprite("slice" + actorsOnTheBench.ToString(), worldPos + listStart + xyOffset, 7, 358, Color.white, 1.0f);
                peopleSlice[actorsOnTheBench].transform.parent = sip.transform;
                // alignment icon
                sprite.MakeSprite("ali" + actorsOnTheBench.ToString(), worldPos + listStart + xyOffset + new Vector3(16, 16, -1), 7, 120 + actors[i].alignment, Color.white, 1.0f).transform.parent = sip.transform;
                actorsOnTheBench++;
            }
        }
        // stonghold controls
        Color alertColor = new Color(1.0f, 0.8f, 0.8f);
        tk2dSprite _subPanel = sprite.MakeSprite("ManpowerSlice", worldPos + new Vector3(100, 20, 0), 7, 358, Color.white, 1.0f);
        _subPanel.transform.parent = sip.transform;
        TextMesh _subPanelLabel = PGUI.MakeLabel("ManpowerLabel", _subPanel.transform.position + new Vector3(308, 4, -2), manpower.ToString(), 2, 320, false, TextAnchor.UpperRight);
        _subPanelLabel.alignment = TextAlignment.Right;
        _subPanelLabel.transform.parent = sip.transform;
        _subPanelLabel = PGUI.MakeLabel("ManpowerTotal", _subPanel.transform.position + new Vector3(12, -2, -2), "Manpower", 2, 320, false, TextAnchor.UpperLeft);
        _subPanelLabel.alignment = TextAlignment.Left;
        _subPanelLabel.transform.parent = sip.transform;
        // With no break, the last codex entry whose name matches LevelToLoad wins. If none match,
        // DDesc keeps whatever value it already held.
        foreach (DungeonDescription _DD in codex)
        {
            if (_DD.name == LevelToLoad)
            {
                DDesc = _DD;
            }
        }
        float distanceMath = 13f;
        float MathFactor = 0.8f;
        // Upkeep grows faster than capacity because capacity appears both as a factor and inside
        // the bracket. Capacity 10 with averageDistance 100 gives ceil(10 * 13 * (1 + 4 + 0.5)) =
        // 715. Capacity 5 with distance 0 gives 65. Below 5 the bracket shrinks.
        int upkeep = Mathf.CeilToInt(DDesc.capacity * distanceMath * (1 + ((DDesc.capacity - 5) * MathFactor) + (DDesc.averageDistance / 200f)));
        // Each slice in this column is placed 38 below the previous one by reading that slice's
        // position, so the order of these blocks sets the layout.
        _subPanel = sprite.MakeSprite("UpkeepSlice", _subPanel.transform.position + new Vector3(0, 38, 0), 7, 358, Color.white, 1.0f);
        _subPanel.transform.parent = sip.transform;
        _subPanelLabel = PGUI.MakeLabel("UpkeepLabel", _subPanel.transform.position + new Vector3(308, 4, -2), upkeep.ToString(), 2, 320, false, TextAnchor.UpperRight);
        _subPanelLabel.alignment = TextAlignment.Right;
        _subPanelLabel.color = alertColor;
        _subPanelLabel.transform.parent = sip.transform;
        _subPanelLabel = PGUI.MakeLabel("UpkeepTotal", _subPanel.transform.position + new Vector3(12, -2, -2), "Upkeep", 2, 320, false, TextAnchor.UpperLeft);
        _subPanelLabel.alignment = TextAlignment.Left;
        _subPanelLabel.transform.parent = sip.transform;
        _subPanel = sprite.MakeSprite("SurplusSlice", _subPanel.transform.position + new Vector3(0, 38, 0), 7, 358, Color.white, 1.0f);
        _subPanel.transform.parent = sip.transform;
        // Kept in a field rather than a local. It is negative when upkeep exceeds manpower.
        surplusManpower = manpower - upkeep;
        _subPanelLabel = PGUI.MakeLabel("SurplusLabel", _subPanel.transform.position + new Vector3(308, 4, -2), surplusManpower.ToString(), 2, 320, false, TextAnchor.UpperRight);
        _subPanelLabel.alignment = TextAlignment.Right;
        _subPanelLabel.transform.parent = sip.transform;
        _subPanelLabel = PGUI.MakeLabel("SurplusTotal", _subPanel.transform.position + new Vector3(12, -2, -2), "Surplus", 2, 320, false, TextAnchor.UpperLeft);
        _subPanelLabel.alignment = TextAlignment.Left;
        _subPanelLabel.transform.parent = sip.transform;
        // The second column starts at its own fixed point. Its rows are 30 apart and chained the
        // same way from the slice before.
        _subPanel = sprite.MakeSprite("CapacitySlice", worldPos + new Vector3(860f, 20f, 0f), 7, 358, Color.white, 1.0f);
        _subPanel.transform.parent = sip.transform;
        _subPanelLabel = PGUI.MakeLabel("CapacityLabel", _subPanel.transform.position + new Vector3(308, 4, -2), "Capacity", 2, 320, false, TextAnchor.UpperRight);
        _subPanelLabel.alignment = TextAlignment.Right;
        _subPanelLabel.transform.parent = sip.transform;
        _subPanelLabel = PGUI.MakeLabel("CapacityTotal", _subPanel.transform.position + new Vector3(12, -2, -2), DDesc.capacity.ToString(), 2, 320, false, TextAnchor.UpperLeft);
        _subPanelLabel.alignment = TextAlignment.Left;
        _subPanelLabel.transform.parent = sip.transform;
        _subPanel = sprite.MakeSprite("BandSlice", _subPanel.transform.position + new Vector3(0, 30, 0), 7, 358, Color.white, 1.0f);
        _subPanel.transform.parent = sip.transform;
        _subPanelLabel = PGUI.MakeLabel("BandLabel", _subPanel.transform.position + new Vector3(308, 4, -2), "Band Size", 2, 320, false, TextAnchor.UpperRight);
        _subPanelLabel.alignment = TextAlignment.Right;
        _subPanelLabel.transform.parent = sip.transform;
        _subPanelLabel = PGUI.MakeLabel("BandTotal", _subPanel.transform.position + new Vector3(12, -2, -2), Paging.page.heroes.Count.ToString(), 2, 320, false, TextAnchor.UpperLeft);
        _subPanelLabel.alignment = TextAlignment.Left;
        _subPanelLabel.color = alertColor;
        _subPanelLabel.transform.parent = sip.transform;
        _subPanel = sprite.MakeSprite("ServiceSlice", _subPanel.transform.position + new Vector3(0, 30, 0), 7, 358, Color.white, 1.0f);
        _subPanel.transform.parent = sip.transform;
        _subPanelLabel = PGUI.MakeLabel("ServiceLabel", _subPanel.transform.position + new Vector3(308, 4, -2), "Services", 2, 320, false, TextAnchor.UpperRight);
        _subPanelLabel.alignment = TextAlignment.Right;
        _subPanelLabel.transform.parent = sip.transform;
        _subPanelLabel = PGUI.MakeLabel("ServiceTotal", _subPanel.transform.position + new Vector3(12, -2, -2), Paging.page.serviceProviders.Count.ToString(), 2, 320, false, TextAnchor.UpperLeft);
        _subPanelLabel.alignment = TextAlignment.Left;
        _subPanelLabel.color = alertColor;
        _subPanelLabel.transform.parent = sip.transform;
        _subPanel = sprite.MakeSprite("SurplusSlice", _subPanel.transform.position + new Vector3(0, 30, 0), 7, 358, Color.white, 1.0f);
        _subPanel.transform.parent = sip.transform;
        _subPanelLabel = PGUI.MakeLabel("SurplusLabel", _subPanel.transform.position + new Vector3(308, 4, -2), "Vacancy", 2, 320, false, TextAnchor.UpperRight);
        _subPanelLabel.alignment = TextAlignment.Right;
        _subPanelLabel.transform.parent = sip.transform;
        // Vacancy is capacity minus heroes minus service providers, so it goes negative once the
        // stronghold is over capacity.
        _subPanelLabel = PGUI.MakeLabel("SurplusTotal", _subPanel.transform.position + new Vector3(12, -2, -2), (DDesc.capacity - Paging.page.heroes.Count - Paging.page.serviceProviders.Count).ToString(), 2, 320, false, TextAnchor.UpperLeft);
        _subPanelLabel.alignment = TextAlignment.Left;
        _subPanelLabel.transform.parent = sip.transform;
        // service list
        services = new List<string>();
        services.Add("Quartermaster");
        services.Add("Appraiser");
        services.Add("Blacksmith");
        services.Add("Locksmith");
        services.Add("Healer");
        services.Add("Porter");
        services.Add("Merchant");
        UpdateServicesList();
    }

    /// <summary>
    /// Moves at most one idle party member per call toward the actor whose turn it is. Pressing C
    /// opens a short summon window in which nearby members also close in.
    /// </summary>
    private void PartyFollow()
    {
        // Cleared once a member starts moving, so later members wait for another call.
        bool newFollower = true;
        if (Input.GetKeyDown(KeyCode.C) && ready)
        {
            // The summon only starts while backPanel's z is above zero. It sets a 0.25 second
            // window and plays a sound.
            if (backPanel.transform.position.z > 0)
            {
                summonCountdown = 0.25f;
                gaudio.PlaySFX(2, 1.0f, 1, 0.3f);
            }
        }
        // Checks the first four actors, so actors must hold at least four entries. whoseTurn must
        // also index one of them.
        for (int i = 0; i < 4; i++)
        {
            if (i != whoseTurn)
            {
                if ((actors[i].behavior == 0) && (newFollower))
                {
                    if (actors[i].name != string.Empty)
                    {
                        // A member 6 or more away starts moving on roughly one call in twenty,
                        // because the integer Random.Range(0, 40) gives 0 to 39 and only 0 or 1
                        // pass.
                        if (Gmath.Hyp(actors[i].position, actors[whoseTurn].position) >= 6)
                        {
                            if (Random.Range(0, 40) <= 1)
                            {
                                StartCoroutine(ActionMove(actors[i], actors[whoseTurn].position, false));
                                newFollower = false;
                            }
                        }
                        else if ((Gmath.Hyp(actors[i].position, actors[whoseTurn].position) >= 2) && (summonCountdown > 0))
                        {
                            StartCoroutine(ActionMove(actors[i], actors[whoseTurn].position, false));
                            newFollower = false;
                        }
                    }
                }
            }
        }
        // The window shrinks by Time.deltaTime on each call, so 0.25 seconds spans about 15 calls
        // made once per frame at 60 frames per second.
        if (summonCountdown > 0)
        {
            summonCountdown -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Reports whether every named actor among the first four is within 8 of the actor whose turn
    /// it is. It stops at the first one that is not.
    /// </summary>
    private bool PartyTogether()
    {
        bool output = true;
        for (int i = 0; i < 4; i++)
        {
            if (!Gmath.StringIsEmpty(actors[i].name))
            {
                float mp = Gmath.Hyp(actors[whoseTurn].position, actors[i].position);
                if (mp >= 8)
                {
                    output = false;
                    break;
                }
            }
        }
        // When the first actor is named Barrod, the result is true whatever the distances.
        if (actors[0].name == "Barrod")
        {
            output = true;
        }
        return output;
    }

    /// <summary>
    /// Returns the plain ratio, not a value times 100, so PercentOf(1, 4) is 0.25. With b at zero,
    /// float division gives infinity or NaN rather than throwing.
    /// </summary>
    private float PercentOf(float a, float b)
    {
        return (a / b);
    }
}
