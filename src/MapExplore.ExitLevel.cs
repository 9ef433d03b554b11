/*
 * Runs once when the party leaves a map. It saves the map's state into Paging.page.locationState
 * and queues heroes whose stats sum to 6 in Paging.HOHero. It then plays the end-of-level panels
 * in a fixed order: experience or respec, then sales and injuries on a stage. After that it writes
 * the four party actors back into the saved hero roster, picks the next scene and loads it. Work
 * is split across frames by yields, and the exitInProgress flag keeps a second call from repeating
 * any of it. Started coroutines and the healing challenge report back through peopleGettingXP,
 * suspend and priorityGuiSwitch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public partial class MapExplore : MonoBehaviour
{

    /// <summary>
    /// Runs as a coroutine because it yields waits, so it has to be started with StartCoroutine;
    /// every pass through the guarded block ends by calling Application.LoadLevel.
    /// </summary>
    IEnumerator ExitLevel()
    {
        // Sound is stopped and the skills display hidden on every call, even a repeated one that
        // the guard below turns away.
        gaudio.StopAllSounds();
        showSkills = false;
        if (!exitInProgress)
        {
            // Set before the first yield, so a second call that arrives during the animations
            // skips the whole sequence instead of saving and loading a second time.
            exitInProgress = true;

            follow = false;
            ready = false;
            // A positive XPBonus marks the run as a stage, so setting stage here also switches on
            // the sales, injury and trust-gain steps further down for this exit.
            if (XPBonus > 0f && !Paging.page.stage)
            {
                Paging.page.stage = true;
                Paging.page.spawn = true;
            }
            // useLoc stays -1 when no saved entry has this level's name, and that decides at the
            // end whether lpd replaces an entry or is appended.
            int useLoc = -1;
            LocationPagingData lpd = new LocationPagingData();
            for (int i = 0; i < Paging.page.locationState.Count; i++)
            {
                lpd = Paging.page.locationState[i];
                if (lpd.name == LevelToLoad)
                {
                    useLoc = i;
                    break;
                }
            }
            lpd.name = LevelToLoad;
            lpd.level = useThisLevel;
            // Status rules, traced: a stored 4 stays 4, and a stored 5 or 6 becomes 2 if the area
            // was secured and 6 if not. Otherwise a status of 3 is kept, and anything else becomes
            // 2 when secured and 1 when not. So a stored 5 with areaSecured false saves as 6, and
            // a stored 0 with it true saves as 2.
            if (useLoc >= 0 && Paging.page.locationState[useLoc].status == 4)
            {
                lpd.status = 4;
            }
            else if (useLoc >= 0 && (Paging.page.locationState[useLoc].status == 5 || Paging.page.locationState[useLoc].status == 6))
            {
                if (areaSecured)
                {
                    lpd.status = 2;
                }
                else
                {
                    lpd.status = 6;
                }
            }
            else
            {
                if (lpd.status == 3)
                {

                }
                else if (areaSecured)
                {
                    lpd.status = 2;
                }
                else
                {
                    lpd.status = 1;
                }
                // Only inside this default branch is the level named Demon Lord's Castle forced to
                // status 4, overriding whatever the secured check produced.
                switch (lpd.name)
                {
                    case "Demon Lord's Castle":
                        {
                            lpd.status = 4;
                        }
                        break;
                }
            }
            // Only the alpha channel is kept: any pixel with alpha above zero is stored as true.
            // The loop reads 25600 entries, which equals 160 × 160, the same grid the specialData
            // loops walk, so both the pixel array and lpd.minimap must hold at least that many.
            Color[] holdcolors = miniMapTex.GetPixels();
            for (int i = 0; i < 25600; i++)
            {
                Color hc = holdcolors[i];
                lpd.minimap[i] = (hc.a > 0f);
            }
            // Every non-zero cell of the 160 × 160 specialData grid is saved with its coordinates,
            // and zero cells are skipped, so an all-zero grid gives an empty list.
            lpd.specialDataList = new List<specialDataPage>();
            for (int j = 0; j < 160; j++)
            {
                for (int i = 0; i < 160; i++)
                {
                    if (activeFile.specialData[i, j] > 0)
                    {
                        specialDataPage sdp = new specialDataPage();
                        sdp.index = activeFile.specialData[i, j];
                        sdp.position = new Point(i, j);
                        lpd.specialDataList.Add(sdp);
                    }
                }
            }
            // Ongoing effects go into the same list with 100 added to their index and the sum cast
            // to ushort, so an effect with index 3 is stored as 103.
            foreach (persistentEffect pe in ongoingEffects)
            {
                specialDataPage sdp = new specialDataPage();
                sdp.index = (ushort)(pe.index + 100);
                sdp.position = pe.position;
                lpd.specialDataList.Add(sdp);
            }
            
            lpd.doorSwitchList = activeFile.doorSwitchList;
            // Each event is saved together with the solidData value at its own grid position,
            // stored as its skin.
            lpd.eventsList = new List<EventDataPage>();
            foreach (EventData ed in activeFile.eventsList)
            {
                EventDataPage edp = new EventDataPage();
                edp.ED = ed;
                edp.skin = activeFile.solidData[ed.position.x, ed.position.y];
                lpd.eventsList.Add(edp);
            }
            lpd.attendeeList = new List<attendeePage>();
            // Indices from 4 upward are the actors outside the party, since the first four are the
            // party slots saved further down; actors with an empty name are skipped.
            for (int i = 4; i < actors.Count; i++)
            {
                if (actors[i].name != string.Empty)
                {
                    actor a = actors[i];
                    attendeePage ap = new attendeePage();
                    ap.position = a.position;
                    ap.behavior = a.behavior;
                    // Names listed in UniquePeople are saved as they are, and every other attendee
                    // is saved under its crime value instead of its name.
                    if (UniquePeople.Contains(a.name))
                    {
                        ap.name = a.name;
                    }
                    else
                    {
                        ap.name = a.crime;
                    }
                    lpd.attendeeList.Add(ap);
                }
            }
            // AmbientColor is cast to Color once per channel, and only red, green and blue are
            // stored.
            lpd.ambientR = ((Color)AmbientColor).r;
            lpd.ambientG = ((Color)AmbientColor).g;
            lpd.ambientB = ((Color)AmbientColor).b;
            lpd.countDown = actorOffset;

            // For a stronghold the attendee list built above is replaced with an empty one, so no
            // attendees are saved for it.
            if (isStronghold)
            {
                lpd.attendeeList = new List<attendeePage>();
            }
            // Replaces the entry found by name, or appends a new entry when none matched.
            if (useLoc >= 0)
            {
                Paging.page.locationState[useLoc] = lpd;
            }
            else
            {
                Paging.page.locationState.Add(lpd);
            }
            // Default destination, which the scene choice below may change to LevelUp or Cutscene.
            string nextLevel = "Overworld";
            float phase = 0f;


            // Starting height of the back panel, cast to int; each intro slide below raises the
            // panel 600 units above it.
            int backpStart = (int)backPanel.transform.position.y;
            bool anybodyRespec = false;
            // A party member whose six stats add up to exactly 6, for example all six at 1, is
            // copied into Paging.HOHero with preXP set to its level and postXP to 1. Any such hero
            // later sends the game to the LevelUp scene instead of the overworld.
            for (int i = 0; i < 4; i++)
            {
                int test = 0;
                test += actors[i].attack;
                test += actors[i].defense;
                test += actors[i].utility;
                test += actors[i].force;
                test += actors[i].guile;
                test += actors[i].magic;
                if (test == 6)
                {
                    holdoverHero ho = new holdoverHero();
                    ho.name = actors[i].name;
                    ho.crime = actors[i].crime;
                    ho.portraitCollection = actors[i].portraitCollection;
                    ho.portraitIndex = actors[i].portraitIndex;
                    ho.preXP = actors[i].level;
                    ho.postXP = 1f;

                    // Skills are stored as ints, one per entry of the actor's skill list, in the
                    // same order.
                    ho.skills = new List<int>();
                    foreach (skill s in actors[i].skills)
                    {
                        ho.skills.Add((int)s);
                    }
                    ho.alignment = actors[i].alignment;
                    ho.attack = actors[i].attack;
                    ho.defense = actors[i].defense;
                    ho.utility = actors[i].utility;
                    ho.force = actors[i].force;
                    ho.guile = actors[i].guile;
                    ho.magic = actors[i].magic;
                    ho.guilt = actors[i].guilt;
                    ho.plea = actors[i].plea;
                    Paging.HOHero.Add(ho);
                    anybodyRespec = true;
                }
            }
            TextMesh tm;
            // Only one of three panels appears: experience when XPBonus is positive, otherwise the
            // respec panel if someone qualified above, otherwise a no-experience panel unless the
            // saved status is 3.
            if (XPBonus > 0f)
            {
                // Contains compares the exact string, so this matches only an all-lowercase entry
                // in playedHeroes; each qualifying exit adds 0.1 to stoneGrowth.
                if(Paging.page.playedHeroes.Contains("GrowingAStone".ToLower())){
                    Paging.page.stoneGrowth += 0.1f;
                    Debug.Log("Stone growth is at " + Paging.page.stoneGrowth.ToString("0.00"));
                }
                gaudio.PlayMusic(17, 1f, 1f);
                tm = PGUI.MakeLabel("NoXP", cam.transform.position + new Vector3(800f, -300f, 20f), "Experience Award", 2, 50, false, TextAnchor.UpperCenter);
                tm.alignment = TextAlignment.Center;
                // The action icons are parented to the label so they slide along with it as it
                // moves on and off screen.
                followIcon.transform.parent = tm.transform;
                skillIcon.transform.parent = tm.transform;
                callIcon.transform.parent = tm.transform;
                searchIcon.transform.parent = tm.transform;
                if (exitIcon != null)
                {
                    exitIcon.transform.parent = tm.transform;
                }
                // phase grows by twice the frame time, so each slide takes about half a second.
                // SmoothStep eases the label from 800 units right of the camera to the camera's x,
                // while the back panel rises 600 units over the same span.
                while (phase < 1f)
                {
                    tm.transform.position = new Vector3(cam.transform.position.x + Mathf.SmoothStep(800f, 0f, phase), tm.transform.position.y, tm.transform.position.z);
                    backPanel.transform.position = new Vector3(backPanel.transform.position.x, Mathf.SmoothStep(backpStart, backpStart + 600, phase), backPanel.transform.position.z);
                    phase += Time.deltaTime * 2f;
                    yield return new WaitForSeconds(oneFrame);
                }
                // An ExperienceAward coroutine is started for each named party slot, 0.2 seconds
                // apart, and peopleGettingXP counts how many were started.
                for (int i = 0; i < 4; i++)
                {
                    if (actors[i].name != string.Empty)
                    {
                        StartCoroutine(ExperienceAward(i));
                        peopleGettingXP++;
                        yield return new WaitForSeconds(0.2f);
                    }
                }
                // This wait ends only once peopleGettingXP is back at zero or below, so each award
                // started above has to lower it when it finishes.
                while (peopleGettingXP > 0)
                {
                    yield return new WaitForSeconds(oneFrame);
                }
                // phase is reset because it ended at or just above 1 after the intro slide. The
                // outro moves the label 800 units left while the back panel stays raised.
                phase = 0f;
                while (phase < 1f)
                {
                    tm.transform.position = new Vector3(cam.transform.position.x + Mathf.SmoothStep(0f, -800f, phase), tm.transform.position.y, tm.transform.position.z);
                    phase += Time.deltaTime * 2f;
                    yield return new WaitForSeconds(oneFrame);
                }
            }
            else if (anybodyRespec)
            {
                gaudio.PlayMusic(5, 1f, 1f);
                tm = PGUI.MakeLabel("NoXP", cam.transform.position + new Vector3(800f, -300f, 20f), "Rediscover Yourself", 2, 50, false, TextAnchor.UpperCenter);
                tm.alignment = TextAlignment.Center;
                followIcon.transform.parent = tm.transform;
                skillIcon.transform.parent = tm.transform;
                callIcon.transform.parent = tm.transform;
                searchIcon.transform.parent = tm.transform;
                if (exitIcon != null)
                {
                    exitIcon.transform.parent = tm.transform;
                }
                while (phase < 1f)
                {
                    tm.transform.position = new Vector3(cam.transform.position.x + Mathf.SmoothStep(800f, 0f, phase), tm.transform.position.y, tm.transform.position.z);
                    backPanel.transform.position = new Vector3(backPanel.transform.position.x, Mathf.SmoothStep(backpStart, backpStart + 600, phase), backPanel.transform.position.z);
                    phase += Time.deltaTime * 2f;
                    yield return new WaitForSeconds(oneFrame);
                }
                // With no awards to run, the panel holds for one second and then slides 1000 units
                // to the left.
                yield return new WaitForSeconds(1f);
                phase = 0f;
                while (phase < 1f)
                {
                    tm.transform.position = new Vector3(cam.transform.position.x + Mathf.SmoothStep(0f, -1000f, phase), tm.transform.position.y, tm.transform.position.z);
                    phase += Time.deltaTime * 2f;
                    yield return new WaitForSeconds(oneFrame);
                }
            }
            else if (lpd.status != 3)
            {
                // Reached when there is no XP bonus and no respec; with a saved status of 3 no
                // panel is shown here and the code goes straight on.
                tm = PGUI.MakeLabel("NoXP", cam.transform.position + new Vector3(800f, -300f, 20f), "No Experience Awarded", 2, 50, false, TextAnchor.UpperCenter);
                tm.alignment = TextAlignment.Center;
                followIcon.transform.parent = tm.transform;
                skillIcon.transform.parent = tm.transform;
                callIcon.transform.parent = tm.transform;
                searchIcon.transform.parent = tm.transform;
                if (exitIcon != null)
                {
                    exitIcon.transform.parent = tm.transform;
                }
                while (phase < 1f)
                {
                    tm.transform.position = new Vector3(cam.transform.position.x + Mathf.SmoothStep(800f, 0f, phase), tm.transform.position.y, tm.transform.position.z);
                    backPanel.transform.position = new Vector3(backPanel.transform.position.x, Mathf.SmoothStep(backpStart, backpStart + 600, phase), backPanel.transform.position.z);
                    phase += Time.deltaTime * 2f;
                    yield return new WaitForSeconds(oneFrame);
                }
                yield return new WaitForSeconds(1f);
                phase = 0f;
                while (phase < 1f)
                {
                    tm.transform.position = new Vector3(cam.transform.position.x + Mathf.SmoothStep(0f, -1000f, phase), tm.transform.position.y, tm.transform.position.z);
                    phase += Time.deltaTime * 2f;
                    yield return new WaitForSeconds(oneFrame);
                }
            }
            
            //Sales section
            
            if (Paging.page.stage)
            {
                // The first service provider whose crime is Barkeep, Denmother or Provisioner acts
                // as quartermaster. Without one, or with nothing to sell, the sales panel is
                // skipped.
                bool hasAQuartermaster = false;
                List<string> itemsForSale = new List<string>();
                string nameOfQM = string.Empty;
                foreach (SavedHero sh in Paging.page.serviceProviders)
                {
                    if (sh.crime == "Barkeep" || sh.crime == "Denmother" || sh.crime == "Provisioner")
                    {
                        hasAQuartermaster = true;
                        nameOfQM = sh.name;
                        break;
                    }
                }
                // Empty entries of the sale array are left out, and itemsForSale is a separate
                // working list, so clearing slots in Paging.page.sale during the loop does not
                // change it.
                foreach (string s in Paging.page.sale)
                {
                    if (!Gmath.StringIsEmpty(s))
                    {
                        itemsForSale.Add(s);
                    }
                }
                if (hasAQuartermaster && itemsForSale.Count > 0)
                {
                    tm = PGUI.MakeLabel("NoXP", cam.transform.position + new Vector3(800f, -300f, 20f), nameOfQM + "'s sales efforts", 2, 50, false, TextAnchor.UpperCenter);
                    bool hasAppraiser = false;
                    string appraiserName = string.Empty;
                    // The appraiser is likewise the first provider whose crime is Arbiter, Auditor
                    // or Debutante; having one raises both the chance of a sale and the price
                    // received.
                    foreach (SavedHero sh in Paging.page.serviceProviders)
                    {
                        if (sh.crime == "Arbiter" || sh.crime == "Auditor" || sh.crime == "Debutante")
                        {
                            hasAppraiser = true;
                            appraiserName = sh.name;
                            break;
                        }
                    }
                    if (hasAppraiser)
                    {
                        tm.text += ", assisted by " + appraiserName;
                    }
                    tm.alignment = TextAlignment.Center;
                    // The funds label is parented to the sales title so it slides with it, and its
                    // text is rewritten after each sale.
                    TextMesh money = PGUI.MakeLabel("yourMoney", tm.transform.position + new Vector3(-120f, 40f, 0f), "Band Funds " + Paging.page.Money + "$", 2, 500, false, TextAnchor.UpperLeft);
                    money.transform.parent = tm.transform;
                    followIcon.transform.parent = tm.transform;
                    skillIcon.transform.parent = tm.transform;
                    callIcon.transform.parent = tm.transform;
                    searchIcon.transform.parent = tm.transform;
                    if (exitIcon != null)
                    {
                        exitIcon.transform.parent = tm.transform;
                    }

                    phase = 0f;
                    while (phase < 1f)
                    {
                        tm.transform.position = new Vector3(cam.transform.position.x + Mathf.SmoothStep(800f, 0f, phase), tm.transform.position.y, tm.transform.position.z);
                        phase += Time.deltaTime * 2f;
                        yield return new WaitForSeconds(oneFrame);
                    }
                    // Snaps the panel exactly onto the camera's x, since the last SmoothStep step
                    // is computed with phase still below 1.
                    tm.transform.position = new Vector3(cam.transform.position.x, tm.transform.position.y, tm.transform.position.z);
                    yield return new WaitForSeconds(0.5f);
                    // phase is reset here and not touched while items are processed, so the exit
                    // slide after the loop starts from 0.
                    phase = 0f;
                    // Items are handled front to back, one per pass, with the first entry removed
                    // at the end of each pass.
                    while (itemsForSale.Count > 0)
                    {
                        item thisItem = GetItem(itemsForSale[0]);
                        tk2dSprite s = sprite.MakeSprite("itemForSaleSprite", tm.transform.position + new Vector3(-150f, 150f, 0f), 7, thisItem.index, Color.white, 1f);
                        TextMesh t = PGUI.MakeLabel("itemForSaleName", tm.transform.position + new Vector3(-120f, 134f, 0f), thisItem.name, 2, 500, false, TextAnchor.UpperLeft);
                        gaudio.PlaySFX(0, 1f, 1f, 0.2f, 0f, 1);
                        yield return new WaitForSeconds(0.2f);
                        bool sale = false;
                        float saleThreshold = 0f;
                        // Base chance by slot: Accessory 0.6, Armour and Weapon 0.5, Supplies and
                        // any unlisted slot 0.3, Food and Potion 0.8, Junk 0.1, and Artifact 0.05,
                        // or 0.4 with an appraiser.
                        switch (thisItem.slot)
                        {
                            case itemSlot.Accessory:
                                saleThreshold = 0.6f;
                                break;
                            case itemSlot.Armour:
                            case itemSlot.Weapon:
                                saleThreshold = 0.5f;
                                break;
                            case itemSlot.Supplies:
                            default:
                                saleThreshold = 0.3f;
                                break;
                            case itemSlot.Food:
                            case itemSlot.Potion:
                                saleThreshold = 0.8f;
                                break;
                            case itemSlot.Junk:
                                saleThreshold = 0.1f;
                                break;
                            case itemSlot.Artifact:
                                saleThreshold = 0.05f;
                                if (hasAppraiser)
                                {
                                    saleThreshold = 0.4f;
                                }
                                break;
                        }
                        // The appraiser then adds 0.2 to every slot, so an artifact reaches 0.6
                        // and food or potions 1.0. Since Random.value lies between 0 and 1
                        // inclusive, a chance of 1.0 always sells.
                        if (hasAppraiser)
                        {
                            saleThreshold += 0.2f;
                        }
                        if (UnityEngine.Random.value <= saleThreshold)
                        {
                            sale = true;
                        }

                        // These four named items never sell, whatever the roll.
                        if (thisItem.name == "Glamig's Hairbrush" || thisItem.name == "Glamig's Crown" || thisItem.name == "Sunken Prayer" || thisItem.name == "Frico's Key")
                        {
                            sale = false;
                        }
                        if (sale)
                        {
                            // The price is half the listed price, or 0.7 of it with an appraiser,
                            // and the int cast truncates it: a listed 25 gives 12 without an
                            // appraiser and 17 with one.
                            float rateOfSale = 0.5f;
                            if (hasAppraiser)
                            {
                                rateOfSale += 0.2f;
                            }
                            int endPrice = (int)((float)GetItemPrice(thisItem.name) * rateOfSale);
                            t.text += " - Sold!\n" + endPrice + "$";
                            gaudio.PlaySFX(9, 1f, 1f, 0.2f, 0f, 1);
                            Paging.page.Money += endPrice;
                            money.text = "Band Funds " + Paging.page.Money + "$";
                            // Only the first sale slot holding that name is cleared, so two copies
                            // of one item need two separate sales before both leave the array.
                            for (int i = 0; i < Paging.page.sale.Length; i++)
                            {
                                if (Paging.page.sale[i] == thisItem.name)
                                {
                                    Paging.page.sale[i] = null;
                                    break;
                                }
                            }
                            yield return new WaitForSeconds(0.9f);
                        }
                        else
                        {
                            t.text += " - No Sale";
                            gaudio.PlaySFX(2, 1f, 1f, 0.2f, 0f, 1);
                            yield return new WaitForSeconds(0.5f);
                        }
                        // This item's sprite and name label are destroyed before the next item is
                        // shown.
                        itemsForSale.RemoveAt(0);
                        Destroy(s.gameObject);
                        Destroy(t.gameObject);
                        yield return new WaitForSeconds(0.2f);
                    }
                    yield return new WaitForSeconds(0.7f);
                    while (phase < 1f)
                    {
                        tm.transform.position = new Vector3(cam.transform.position.x + Mathf.SmoothStep(0f, -1000f, phase), tm.transform.position.y, tm.transform.position.z);
                        phase += Time.deltaTime * 2f;
                        yield return new WaitForSeconds(oneFrame);
                    }
                }
                // The indices of every incapacitated hero in the saved roster are gathered first,
                // and then each hero gets one healing challenge, in roster order.
                List<int> injuredIndeces = new List<int>();
                for (int i = 0; i < Paging.page.heroes.Count; i++)
                {
                    if (Paging.page.heroes[i].incapacitated)
                    {
                        injuredIndeces.Add(i);
                    }
                }
                if (injuredIndeces.Count > 0)
                {
                    phase = 0f;
                    tm = PGUI.MakeLabel("NoXP", cam.transform.position + new Vector3(800f, -300f, 20f), "Injury Status", 2, 50, false, TextAnchor.UpperCenter);
                    while (phase < 1f)
                    {
                        tm.transform.position = new Vector3(cam.transform.position.x + Mathf.SmoothStep(800f, 0f, phase), tm.transform.position.y, tm.transform.position.z);
                        phase += Time.deltaTime * 2f;
                        yield return new WaitForSeconds(oneFrame);
                    }
                    while (injuredIndeces.Count > 0)
                    {
                        // After DoHealingChallenge is called, the coroutine polls each frame until
                        // suspend is false and then reads the outcome from priorityGuiSwitch.
                        DoHealingChallenge(Paging.page.heroes[injuredIndeces[0]].name);
                        while (suspend)
                        {
                            yield return new WaitForSeconds(oneFrame);
                        }
                        yield return new WaitForSeconds(0.1f);
                        TextMesh t = PGUI.MakeLabel("healResult", cam.transform.position + new Vector3(0f, -250f, 20f), "Healing Results", 2, 500, false, TextAnchor.UpperCenter);
                        t.alignment = TextAlignment.Center;
                        // priorityGuiSwitch is a nullable bool. True heals the hero and resets
                        // timesHealed, and false keeps the injury and adds one to timesHealed.
                        // Null leaves the hero unchanged, with the label still reading Healing
                        // Results.
                        if (priorityGuiSwitch == true)
                        {
                            t.text = Paging.page.heroes[injuredIndeces[0]].name + " has recovered!";
                            Paging.page.heroes[injuredIndeces[0]].timesHealed = 0;
                            Paging.page.heroes[injuredIndeces[0]].incapacitated = false;
                        }
                        else if (priorityGuiSwitch == false)
                        {
                            t.text = Paging.page.heroes[injuredIndeces[0]].name + "'s condition has not changed.";
                            Paging.page.heroes[injuredIndeces[0]].timesHealed++;
                        }
                        yield return new WaitForSeconds(1f);
                        Destroy(t.gameObject);
                        // Reset to null so the next hero's result is not read from this one.
                        priorityGuiSwitch = null;
                        yield return new WaitForSeconds(0.1f);
                        injuredIndeces.RemoveAt(0);
                    }
                    phase = 0f;
                    while (phase < 1f)
                    {
                        tm.transform.position = new Vector3(cam.transform.position.x + Mathf.SmoothStep(0f, -1000f, phase), tm.transform.position.y, tm.transform.position.z);
                        phase += Time.deltaTime * 2f;
                        yield return new WaitForSeconds(oneFrame);
                    }
                }
            }

            // Each provider whose crime is one of these six counts as a porter, and each porter
            // contributes four inventory slots, so two porters copy entries 0 to 7.
            int numberOfPorters = 0;
            List<string> porters = new List<string>{ "Lug", "Porter", "Courier", "Manservant", "Aide", "Strongman" };
            foreach (SavedHero sh in Paging.page.serviceProviders)
            {
                if (porters.Contains(sh.crime))
                {
                    numberOfPorters++;
                }
            }
            // Item names are copied into the saved porter inventory, so both arrays must hold at
            // least four entries per porter.
            if (porterInventory != null)
            {
                for (int i = 0; i < numberOfPorters * 4; i++)
                {
                    Paging.page.porterInventory[i] = porterInventory[i].thisItem.name;
                }
            }
            // Each of the four party slots is written to Paging.page.party, an empty name
            // included. Each named member is saved as a SavedHero that replaces the roster entry
            // of the same name or is appended to the roster.
            for (int i = 0; i < 4; i++)
            {
                Paging.page.party[i] = actors[i].name;
                if (actors[i].name != string.Empty)
                {
                    int indexOfCurrent = -1;
                    for (int j = 0; j < Paging.page.heroes.Count; j++)
                    {
                        if (Paging.page.heroes[j].name == actors[i].name)
                        {
                            indexOfCurrent = j;
                            break;
                        }
                    }
                    SavedHero sh = new SavedHero();
                    sh.name = actors[i].name;
                    sh.level = actors[i].level;
                    sh.variant = actors[i].variationState;
                    // Starting from an empty string and appending to it means a null crime is
                    // saved as an empty string rather than null.
                    sh.crime = string.Empty;
                    sh.crime += actors[i].crime;
                    sh.gender = actors[i].gender;
                    sh.weapon = actors[i].weapon.name;
                    sh.armour = actors[i].armour.name;
                    sh.accessory = actors[i].accessory.name;
                    sh.inventory = new List<string>();
                    foreach (item it in actors[i].pack)
                    {
                        sh.inventory.Add(it.name);
                    }
                    sh.attack = actors[i].attack;
                    sh.defense = actors[i].defense;
                    sh.utility = actors[i].utility;
                    sh.force = actors[i].force;
                    sh.guile = actors[i].guile;
                    sh.magic = actors[i].magic;
                    sh.alignment = actors[i].alignment;
                    // An existing hero keeps its trust. On a stage, trust below 2 rises by 0.05
                    // when the actor's intelligence is 0, so 1.5 becomes 1.55, and nothing is
                    // added once trust reaches 2.
                    if (indexOfCurrent >= 0)
                    {
                        sh.trust = Paging.page.heroes[indexOfCurrent].trust;
                        if (Paging.page.stage)
                        {
                            if (sh.trust < 2f)
                            {
                                if (actors[i].intelligence == 0)
                                {
                                    sh.trust += 0.05f;
                                }
                            }
                        }
                        Paging.page.heroes[indexOfCurrent] = sh;
                    }
                    else
                    {
                        // A hero new to the roster starts at trust 0 and is recorded in
                        // playedHeroes if its name is not already there.
                        sh.trust = 0f;
                        Paging.page.heroes.Add(sh);
                        if (!Paging.page.playedHeroes.Contains(sh.name))
                        {
                            Paging.page.playedHeroes.Add(sh.name);
                        }
                    }
                }
            }

            // The camera transition runs alongside a one-second wait before the next scene is
            // chosen.
            StartCoroutine(CameraTransition(false));
            yield return new WaitForSeconds(1f);
            // Scene choice order: LevelUp when any hero was queued for a respec, else Cutscene
            // when CheckForCutscene returned a cutscene, else Overworld. A trust conversation
            // below can still replace any of these with Cutscene.
            Paging.LoadScene = CheckForCutscene();
            if (Paging.HOHero.Count > 0)
            {
                nextLevel = "LevelUp";
            }
            if (nextLevel == "Overworld" && Paging.LoadScene != cutscene.None)
            {
                nextLevel = "Cutscene";
            }

            // For a stronghold, party slots 1 to 3 are restored from tempParty after the save
            // above, and slot 0 keeps the actor written there.
            if (isStronghold)
            {
                for (int i = 1; i < 4; i++)
                {
                    Paging.page.party[i] = tempParty[i];
                }
            }

            // Runs only when no cutscene is queued and a conversation partner is named; the first
            // roster hero with that name is used. A Bond Token goes into the first empty stash
            // slot, or into the first empty qm slot if the stash is full, and with both full no
            // token is placed.
            if (Paging.LoadScene == cutscene.None && !Gmath.StringIsEmpty(Paging.page.conversationWith))
            {
                Debug.Log("ATTEMPTING TO LOAD CONVERSATION");
                foreach (SavedHero sh in Paging.page.heroes)
                {
                    string s = sh.name;
                    if (s == Paging.page.conversationWith)
                    {
                        for (int i = 0; i < Paging.page.heroes.Count; i++)
                        {
                            if (Paging.page.heroes[i].name == s)
                            {
                                foreach (actor a in actors)
                                {
                                    if (a.name == s)
                                    {
                                        bool found = false;
                                        for (int j = 0; j < Paging.page.stash.Length; j++)
                                        {
                                            if (Gmath.StringIsEmpty(Paging.page.stash[j]))
                                            {
                                                Paging.page.stash[j] = "Bond Token";
                                                found = true;
                                                break;
                                            }
                                        }
                                        if (!found)
                                        {
                                            for (int j = 0; j < Paging.page.qm.Length; j++)
                                            {
                                                if (Gmath.StringIsEmpty(Paging.page.qm[j]))
                                                {
                                                    Paging.page.qm[j] = "Bond Token";
                                                    found = true;
                                                    break;
                                                }
                                            }
                                        }

                                        // conversationWith is overwritten with the finished scene
                                        // text, built from the actor's trustCampfire line, and the
                                        // hero's trust is set to 3.
                                        Paging.page.conversationWith = "That night, " + a.name + " comes to see you.\n\n\"" + DialogueList[a.dialogueIndex].trustCampfire + "\"\n\nAn item has been added to your stronghold inventory.";
                                        Paging.page.heroes[i].trust = 3f;
                                        // This also overrides a LevelUp choice made above, so the
                                        // trust conversation cutscene is loaded instead.
                                        nextLevel = "Cutscene";
                                        Paging.LoadScene = cutscene.TrustConversation;
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
            }

            // Loads the chosen scene by name: Overworld, LevelUp or Cutscene.
            Application.LoadLevel(nextLevel);
        }
    }
}
