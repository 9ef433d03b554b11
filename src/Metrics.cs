/*
 * Loads game data from folders beside the Unity data path, tallies how items, creatures,
 * challenges and strongholds are used across all maps, and draws the totals as a scrolling
 * three-column IMGUI report. Start launches the LoadData coroutine, which builds the item list
 * from the catalogue, builds the creatures and actors from the NPC roster, marks craftable and
 * bought items, and then walks every map file that has a matching world location. SetupGraph then
 * buckets stronghold capacities for the chart. OnGUI shows only a loading message until LoadData
 * sets dataIsLoaded as its very last step.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Metrics : MonoBehaviour
{
    // Instance variables
    /// <summary>
    /// Length of one frame, at least as far as AHK is concerned.
    /// </summary>
    const float oneFrame = 1f / 60f;

    /// <summary>
    /// Contains the names of all maps in the game.
    /// </summary>
    string[] areaNames;

    /// <summary>
    /// Contains the name and behavior of all creatures in the game.
    /// </summary>
    string[] creatureInfo;

    /// <summary>
    /// Contains the aggregate capacity of each location in the game. If the
    /// value is 0 then there is no complete stronghold at the location.
    /// </summary>
    int[] areaSleepSpots;

    /// <summary>
    /// Contains the aggregate upkeep of each location in the game. If the
    /// value is 0 then there is no complete stronghold at the location.
    /// </summary>
    int[] areaUpkeep;

    /// <summary>
    /// List of items loaded from the catalogue file.
    /// </summary>
    List<item> ItemCatalogue;
    
    /// <summary>
    /// Gate read by OnGUI; until it is true, fields such as areaNames and areaSleepSpots are still
    /// null, so the report must not be drawn.
    /// </summary>
    bool dataIsLoaded = false;

    /// <summary>
    /// Total count of force challenges across all maps in the game.
    /// </summary>
    int forceChallenges = 0;

    /// <summary>
    /// Total number of guile challenges across all maps in the game.
    /// </summary>
    int guileChallenges = 0;
    
    /// <summary>
    /// Total count of magic challenges across all maps in the game.
    /// </summary>
    int magicChallenges = 0;

    // Meta variables
    Vector2 areaScroll = Vector2.zero;
    /// <summary>
    /// Scroll offsets live in fields so each scroll view keeps its position from one OnGUI call to
    /// the next; mainScroll wraps the whole 2000x1280 report.
    /// </summary>
    Vector2 creatureScroll = Vector2.zero;
    Vector2 itemScroll = Vector2.zero;
    Vector2 mainScroll = Vector2.zero;
    /// <summary>
    /// Holds one entry per catalogue item, in catalogue order. Lookups by name take the first
    /// match, so a repeated name only ever collects counts in its first entry.
    /// </summary>
    List<itemMetric> itemsList = new List<itemMetric>();
    /// <summary>
    /// actors and creaturesList are both built from the same roster files, but they are searched
    /// separately by name.
    /// </summary>
    List<actor> actors = new List<actor>();
    List<creatureMetric> creaturesList = new List<creatureMetric>();
    /// <summary>
    /// LoadData rewrites this at each stage so the user can see which step is running.
    /// </summary>
    string loadingText = "Metrics Data Loading, please wait";
    static Dictionary<string, int> fm;
    /// <summary>
    /// A 16x16 white texture made in SetupGraph, stretched to each bar's width when drawn.
    /// </summary>
    Texture2D GraphBar;
    /// <summary>
    /// Thirteen buckets, each five capacity values wide, covering 0 to 64; bucket i counts maps
    /// whose clamped capacity lies between 5i and 5i+4.
    /// </summary>
    int[] Ranges = new int[13];

    // Main functions
    private void Start()
    {
        // Loading runs as a coroutine so OnGUI can keep showing progress between its yields.
        StartCoroutine(LoadData());
        Screen.showCursor = true;
    }

    private void Update()
    {
    }

    private void OnGUI()
    {
        if (dataIsLoaded)
        {
            // The outer view opened here must be closed by the final EndScrollView, after the
            // three columns; each inner view is closed before the next one opens.
            mainScroll = GUI.BeginScrollView(new Rect(0, 0, Screen.width, Screen.height), mainScroll, new Rect(0, 0, 2000, 1280));
            int j = 0;
            int x = 0;
            int y = 0;

            GUI.Label(new Rect(10, 5, 200, 30), "Bastard Bonds Metrics");

            // Begin column 1

            y = 20;
            x = 10;
            // y is the row height of 20 used by every list, so here it also serves as the label
            // height.
            GUI.Label(new Rect(x, 24, 280, y), "Total Areas - " + areaNames.Length);

            // Content height is one 20-pixel row per area, so the scrollbar range matches the
            // rows.
            areaScroll = GUI.BeginScrollView(new Rect(x, 60, 560, 640), areaScroll, new Rect(0, 0, 180, areaNames.Length * y));
            j = 0;
            for (int i = 0; i < areaNames.Length; i++)
            {
                string temph = areaNames[i];
                GUI.Button(new Rect(0, j, 180, y), temph);
                // A value of 0 means LoadData found no codex capacity above 5 or hit an exception
                // for this map, so no stronghold is shown.
                if (areaSleepSpots[i] > 0)
                {
                    GUI.Button(new Rect(180, j, 120, y), "Capacity - " + areaSleepSpots[i]);
                    GUI.Button(new Rect(300, j, 180, y), "Upkeep - " + areaUpkeep[i]);
                }
                else
                {
                    GUI.Label(new Rect(180, j, 120, y), "No Stronghold");
                }
                j += y;
            }
            GUI.EndScrollView();

            int wh = 5;
            int hi = 740;
            for (int i = 0; i < Ranges.Length; i++)
            {
                // Row i is drawn 20 pixels below the previous one, starting at y 740; for example,
                // i = 2 is labelled "Range 10-14", and a count of 4 draws a bar 20 pixels wide.
                int ho = hi + (i * 20);
                GUI.Button(new Rect(wh, ho, 100, 20), "Range " + (i * 5) + "-" + ((i * 5) + 4));
                GUI.Button(new Rect(wh + 100, ho, 40, 20), Ranges[i].ToString());
                GUI.DrawTexture(new Rect(wh + 140, ho + 1, Ranges[i] * 5, 18), GraphBar);
            }

            // End column 1

            // Begin column 2

            x += 560;
            GUI.Label(new Rect(x, 24, 280, y), "Total Creatures - " + creaturesList.Count);

            creatureScroll = GUI.BeginScrollView(new Rect(x, 60, 340, 640), creatureScroll, new Rect(0, 0, 320, creaturesList.Count*20));
            j = 0;
            foreach (creatureMetric creat in creaturesList)
            {
                // Flags creatures with behaviour 1 or lower that no map's attendee grid ever
                // named.
                if (creat.timesPlaced == 0 && creat.behavior <= 1)
                {
                    GUI.Button(new Rect(0, j, 30, y), "!");
                }
                GUI.Button(new Rect(30, j, 130, y), creat.name);
                if (creat.behavior == 1)
                {
                    // Marks creatures whose behaviour value is exactly 1.
                    GUI.Button(new Rect(160, j, 30, y), "H");
                }
                GUI.Button(new Rect(190, j, 100, y), creat.dialogue);
                if (creat.timesPlaced > 0)
                {
                    GUI.Button(new Rect(290, j, 30, y), creat.timesPlaced.ToString());
                }

                j += y;
            }
            GUI.EndScrollView();
            // The force, guile and magic counters are shown under the labels Labour, Thwart and
            // Weave.
            GUI.Button(new Rect(560, 740, 150, 20), "Labour Challenges");
            GUI.Button(new Rect(710, 740, 40, 20), forceChallenges.ToString());
            GUI.Button(new Rect(560, 760, 150, 20), "Thwart Challenges");
            GUI.Button(new Rect(710, 760, 40, 20), guileChallenges.ToString());
            GUI.Button(new Rect(560, 780, 150, 20), "Weave Challenges");
            GUI.Button(new Rect(710, 780, 40, 20), magicChallenges.ToString());

            // End column 2

            // Begin column 3

            x += 370;
            // x is now 930 (10 + 560 + 370), placing the item column right of the creature column.
            GUI.Label(new Rect(x, 24, 280, y), "Total Items - " + itemsList.Count);
            itemScroll = GUI.BeginScrollView(new Rect(x, 60, 640, 640), itemScroll, new Rect(0, 0, 620, itemsList.Count * 20));

            j = 0;
            foreach (itemMetric im in itemsList)
            {
                // A craftable item gets one extra point, so it is not flagged even with no other
                // source; for example, found 0, dropped 0, craftable gives 1 and no "!".
                int totaltimes = im.timesDropped + im.timesFound + im.timesRansomed + im.timesBought;
                if (im.craftable)
                {
                    totaltimes += 1;
                }
                if (totaltimes == 0)
                {
                    GUI.Button(new Rect(0, j, 30, y), "!");
                }
                GUI.Button(new Rect(30, j, 150, y), im.name);
                if (im.timesFound > 0)
                {
                    GUI.Button(new Rect(180, j, 80, y), "Find " + im.timesFound);
                }
                if (im.timesDropped > 0)
                {
                    GUI.Button(new Rect(260, j, 80, y), "Drop " + im.timesDropped);
                }
                if (im.timesRansomed > 0)
                {
                    GUI.Button(new Rect(340, j, 80, y), "Ransom " + im.timesRansomed);
                }
                if (im.timesBought > 0)
                {
                    GUI.Button(new Rect(420, j, 80, y), "Buy " + im.timesBought);
                }
                if (im.craftable)
                {
                    GUI.Button(new Rect(500, j, 120, y), "Craftable");
                }

                j += y;
            }
            GUI.EndScrollView();
            // Closes mainScroll, opened at the top of the loaded branch.
            GUI.EndScrollView();

            // End column 3
        }
        else
        {
            // Shown until LoadData finishes; the text changes as each loading stage begins.
            GUI.Label(new Rect(10, 10, 600, 100), loadingText);
        }
    }

    // Subordinate functions
    private void CreateActorsList()
    {
        // Every file in NPCRoster is deserialized and cast to NPC, so a file of any other type
        // makes the cast throw and ends loading.
        string[] rosterList = Directory.GetFiles(Application.dataPath + "/../NPCRoster");
        NPC hold;
        foreach (string s in rosterList)
        {
            hold = (NPC)EasySerializer.DeserializeObjectFromFile(s);
            creatureMetric tempm = new creatureMetric();
            // Splitting on both separators covers paths that mix the "/" used to build the path
            // with the platform's own separator.
            string[] temps = s.Split('/', '\\');
            string tempn = temps[temps.Length - 1];
            // Takes the file name after the last separator and drops a 4-character suffix.
            tempm.name = tempn.Substring(0, tempn.Length - 4);
            tempm.behavior = hold.cBehaviour;
            tempm.intelligence = hold.cIntelligence;
            tempm.dialogue = hold.sDialogue;
            creaturesList.Add(tempm);

            // The actor keeps the bound items and skills that LoadData later uses for drop, ransom
            // and buy counts.
            actor holdact = new actor();
            holdact.name = tempm.name;
            holdact.behavior = hold.cBehaviour;
            holdact.boundItems = hold.boundItems;
            // cSkillList holds ints, and each one is cast to the skill enum; a null list adds no
            // skills.
            if (hold.cSkillList != null)
            {
                foreach (int k in hold.cSkillList)
                {
                    holdact.skills.Add((skill)k);
                }
            }
            actors.Add(holdact);
        }
    }

    private void CreateItemCatalogue()
    {
        // Starts empty, so if the CATALOGUE folder is missing, no items are tracked at all.
        ItemCatalogue = new List<item>();
        if (Directory.Exists(Application.dataPath + "/../CATALOGUE"))
            ItemCatalogue = (List<item>)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../CATALOGUE/cat.bbc");
        item nonfunc = new item();
        nonfunc.name = String.Empty;
        nonfunc.index = 224;
        nonfunc.slot = itemSlot.Potion;
        ItemCatalogue.Insert(0, nonfunc);
        ItemCatalogue.RemoveAt(0);
    }


    /// <summary>
    /// Linear search that returns the first actor whose name matches exactly, or -1; LoadData calls
    /// it twice per hit, once to test and once to index.
    /// </summary>
    private int GetActorIndex(string name)
    {
        int i = -1;
        for (int j = 0; j < actors.Count; j++)
        {
            if (actors[j].name == name)
            {
                i = j;
                break;
            }
        }

        return i;
    }
    /// <summary>
    /// Same first-match linear search over creaturesList; returns -1 when no creature has that
    /// name.
    /// </summary>
    private int GetCreatureIndex(string name)
    {
        int i = -1;
        for (int j = 0; j < creaturesList.Count; j++)
        {
            if (creaturesList[j].name == name)
            {
                i = j;
                break;
            }
        }
        return i;
    }

    /// <summary>
    /// Same first-match linear search over itemsList, with exact, case-sensitive name comparison.
    /// </summary>
    private int GetItemIndex(string name)
    {
        int i = -1;
        for (int j = 0; j < itemsList.Count; j++)
        {
            if (itemsList[j].name == name)
            {
                i = j;
                break;
            }
        }

        return i;
    }

    /// <summary>
    /// Must run after the map loop, because it reads the finished areaSleepSpots.
    /// </summary>
    private void SetupGraph()
    {
        GraphBar = new Texture2D(16, 16);
        for (int x = 0; x < GraphBar.height; x++)
        {
            for (int y = 0; y < GraphBar.height; y++)
            {
                GraphBar.SetPixel(y, x, Color.white);
            }
        }
        // Apply uploads the white pixels set above so DrawTexture shows them.
        GraphBar.Apply();
        foreach (int i in areaSleepSpots)
        {
            // Clamping to 0..62 keeps the bucket index within 0..12; for example, a capacity of 8
            // goes to bucket 1 and 100 clamps to 62, which goes to bucket 12. Maps without a
            // stronghold store 0 and land in bucket 0.
            int clamped = Mathf.Clamp(i, 0, 62);
            try
            {
                Ranges[clamped / 5]++;
            }
            catch
            {

            }
        }
    }

    // Support coroutines

    IEnumerator LoadData()
    {
        string baseText = "Metrics Data Loading, please wait" + "\n";

        loadingText = baseText + "Loading item catalogue";
        // Each zero-second wait yields for a frame, so the updated loadingText is drawn before the
        // next blocking step runs.
        yield return new WaitForSeconds(0f);
        CreateItemCatalogue();

        loadingText = baseText + "Parsing item catalogue ";
        yield return new WaitForSeconds(0f);
        // Each item starts with only its name and all counts at zero; the later passes fill them
        // in.
        foreach (item it in ItemCatalogue)
        {
            itemMetric imetric = new itemMetric();
            imetric.name = it.name;
            itemsList.Add(imetric);
        }


        loadingText = baseText + "Loading actors";
        yield return new WaitForSeconds(0f);
        CreateActorsList();

        loadingText = baseText + "Parsing crafting recipes ";
        yield return new WaitForSeconds(0f);
        // A recipe marks its output as craftable when that output matches an item name; outputs
        // with no matching item are ignored.
        foreach (SmithRecipe sr in LookupScript.recipes)
        {
            if (GetItemIndex(sr.output) >= 0)
            {
                itemsList[GetItemIndex(sr.output)].craftable = true;
            }
        }

        loadingText = baseText + "Parsing crafting recipes ";
        yield return new WaitForSeconds(0f);
        // Each bound item of an actor with behaviour 4 counts as one purchase source.
        foreach (actor act in actors)
        {
            if (act.behavior == 4)
            {
                foreach (string s in act.boundItems)
                {
                    if (GetItemIndex(s) >= 0)
                    {
                        itemsList[GetItemIndex(s)].timesBought++;
                    }
                }
            }
        }

        loadingText = baseText + "Parsing map inclusions ";
        yield return new WaitForSeconds(0f);

        // areaNames first holds full file paths; the loop below replaces each one with its bare
        // name, and those names are what OnGUI shows.
        areaNames = Directory.GetFiles(Application.dataPath + "/../MAPS");
        areaSleepSpots = new int[areaNames.Length];
        areaUpkeep = new int[areaNames.Length];
        SaveData checkFile = new SaveData();
        string path = Application.dataPath + "/../Core";
        // Only map files whose bare name matches a location in WDBase are analysed; all others
        // keep zero counts and no stronghold.
        WorldData WDBase = (WorldData)EasySerializer.DeserializeObjectFromFile(path + "/WDBase.bbw");
        List<DungeonDescription> codex = (List<DungeonDescription>)EasySerializer.DeserializeObjectFromFile(Application.dataPath + "/../Core/WDCodex.bbw");
        for (int i = 0; i < areaNames.Length; i++)
        {
            // Yields once per map file so the loading text can show which map is being parsed.
            loadingText = baseText + "Parsing map inclusions \n" + areaNames[i];
            yield return new WaitForSeconds(0f);
            // Splits on separators to strip the directory, then drops the last four characters (a
            // dot and a three-letter extension). The result must match LocationData.name exactly,
            // or the map gets no counts and no stronghold data.
            string[] hold = areaNames[i].Split('\\', '/');
            string forLoadFile = areaNames[i];
            areaNames[i] = hold[hold.Length - 1].Substring(0, hold[hold.Length - 1].Length - 4);

            // If several locations share a name, the map is loaded and counted once for each
            // match.
            foreach (LocationData ld in WDBase.Locations)
            {
                if (ld.name == areaNames[i])
                {
                    checkFile = (SaveData)EasySerializer.DeserializeObjectFromFile(forLoadFile);
                    try
                    {
                        // Any exception in this block skips everything after it, including the
                        // stronghold values, which stay 0, and only logs a message.
                        foreach (EventData ed in checkFile.eventsList)
                        {
                            // Both braces become separators, so nested blocks split into flat
                            // commands; for example, "if(x){spawnItem(Sword)}" gives "if(x)",
                            // "spawnItem(Sword)" and empty strings.
                            string temp = ed.script.Replace("{", ";");
                            temp = temp.Replace("}", ";");
                            string[] commands = temp.Split(';');
                            foreach (string s in commands)
                            {
                                string workingString = s.Replace("\n", String.Empty);
                                // The prefix match ignores case, but newlines are removed and
                                // spaces are not, so a leading space stops a match. The item name
                                // is the text between the first "(" and the next ")".
                                if (workingString.Length >= 9 && workingString.Substring(0, 9).ToLower() == "spawnitem")
                                {
                                    string spawnedItem = workingString.Split('(')[1];
                                    spawnedItem = spawnedItem.Split(')')[0];
                                    if (GetItemIndex(spawnedItem) >= 0)
                                    {
                                        itemsList[GetItemIndex(spawnedItem)].timesFound++;
                                    }

                                }
                                if (workingString.Length >= 9 && workingString.Substring(0, 9).ToLower() == "challenge")
                                {
                                    // The type is the text after the first "(" and before the
                                    // first "|"; for example, "challenge(weave|3)" counts as
                                    // magic. Any type not listed counts as force.
                                    string challengetype = workingString.Split('(')[1];
                                    challengetype = challengetype.Split('|')[0];
                                    switch (challengetype.ToLower())
                                    {
                                        case "force":
                                            forceChallenges++;
                                            break;
                                        case "guile":
                                        case "thwart":
                                            guileChallenges++;
                                            break;
                                        case "magic":
                                        case "weave":
                                            magicChallenges++;
                                            break;
                                        default:
                                            forceChallenges++;
                                            break;
                                    }
                                }
                            }
                        }
                        // If no codex entry has this map's name, the freshly built
                        // DungeonDescription is used instead.
                        DungeonDescription DDesc = new DungeonDescription();
                        foreach (DungeonDescription dd in codex)
                        {
                            if (dd.name == areaNames[i])
                            {
                                DDesc = dd;
                                break;
                            }
                        }
                        float factorA = 15f;
                        float factorB = 0.8f;
                        // Worked example: capacity 10 and averageDistance 100 give 10 × 15 × (1 +
                        // 5 × 0.8 + 0.5) = 150 × 5.5 = 825.
                        int maintainCost = (Mathf.CeilToInt(DDesc.capacity * factorA * (1f + (DDesc.capacity - 5) * factorB + DDesc.averageDistance / 200f)));
                        // Only a capacity above 5 counts as a stronghold; otherwise both values
                        // are stored as 0, which OnGUI treats as none.
                        if (DDesc.capacity > 5)
                        {
                            areaSleepSpots[i] = DDesc.capacity;
                            areaUpkeep[i] = maintainCost;
                        }
                        else
                        {
                            areaSleepSpots[i] = 0;
                            areaUpkeep[i] = 0;
                        }
                    }
                    catch
                    {
                        Debug.Log(checkFile.properName + " has no events.");
                    }

                    // This runs outside the try, so attendees are still counted when event parsing
                    // fails. Every cell of the grid is matched by name against actors and
                    // creatures.
                    string[,] sa = checkFile.attendee;
                    int xadjust = sa.GetLength(0);
                    int yadjust = sa.GetLength(1);
                    for (int j = 0; j < xadjust; j++)
                    {
                        for (int k = 0; k < yadjust; k++)
                        {
                            string s = sa[j, k];

                            if (GetActorIndex(s) >= 0)
                            {
                                actor holdact = actors[GetActorIndex(s)];
                                // Indexes boundItems[0] and boundItems[1], so each placed actor
                                // needs at least two bound items. The first counts as a drop for
                                // behaviour 1 or 2.
                                if (GetItemIndex(holdact.boundItems[0]) >= 0)
                                {
                                    if (holdact.behavior == 1 || holdact.behavior == 2)
                                    {
                                        itemsList[GetItemIndex(holdact.boundItems[0])].timesDropped++;
                                    }
                                }
                                if (GetItemIndex(holdact.boundItems[1]) >= 0)
                                {
                                    // The second item counts as ransomed only for behaviour 1
                                    // actors that have neither the Dauntless nor the Boss skill.
                                    if (!holdact.skills.Contains(skill.Dauntless) && !holdact.skills.Contains(skill.Boss) && holdact.behavior == 1)
                                    {
                                        itemsList[GetItemIndex(holdact.boundItems[1])].timesRansomed++;
                                    }
                                }
                            }
                            if (GetCreatureIndex(s) >= 0)
                            {
                                // Counts each grid cell that names the creature, so a creature
                                // listed twice on one map adds 2.
                                creaturesList[GetCreatureIndex(s)].timesPlaced++;
                            }
                        }
                    }
                }
            }
        }
        // Waits one 60th of a second before building the graph; dataIsLoaded is set last so OnGUI
        // never sees partly filled data.
        yield return new WaitForSeconds(oneFrame);

        SetupGraph();

        dataIsLoaded = true;
    }
}

/// <summary>
/// One per roster file; the creature column reads timesPlaced and behaviour to decide the "!" and
/// "H" markers.
/// </summary>
public class creatureMetric
{
    public string name;
    public int behavior;
    public int intelligence;
    public string dialogue;
    public int timesPlaced;
}

/// <summary>
/// One per catalogue item; these counters are the source counts shown in the item column.
/// </summary>
public class itemMetric
{
    public string name;
    public int timesFound;
    public int timesDropped;
    public int timesRansomed;
    public int timesBought;
    public bool craftable;
}
