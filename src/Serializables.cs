/*
 * Plain data types meant for binary serialization: settings, dialogue text, dungeon info, map
 * saves, map events and overall game progress. The classes and structs are marked [Serializable],
 * and every type reachable from their fields must be serializable too. Constructors and field
 * initializers set defaults only for newly created objects. BinaryFormatter restores stored field
 * values without running them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Game settings. A loaded copy keeps its saved fullscreen value rather than the true initializer.
/// </summary>
[Serializable]
public class config
{
    public float musicVolume;
    public float effectsVolume;
    public bool fullscreen = true;
    public int turnAlertAudio;
    public int turnAlertVisual;
    public bool inventoryGrouped;
    public bool textStatusUpdate;
    public bool fastMovement;
    public bool originalTitle;
}

/// <summary>
/// A character's dialogue lines grouped by stance, followed by paired banter lines for specific
/// situations.
/// </summary>
[Serializable]
public class Dialogue
{
    public string name;

    public string hostileIntro;
    public string hostileRelease;
    public string hostileRansomSuccess;
    public string hostileRansomFailure;
    public string hostileRecruitSuccess;
    public string hostileRecruitFailure;

    public string neutralIntro;
    public string neutralChat;
    public string neutralRecruit;
    public string neutralAccept;
    public string neutralRefuse;

    public string civilIntro;
    public string civilChat;
    public string civilDismiss;
    public string civilYes;
    public string civilNo;

    public string trustIntro;
    public string trustChat;
    public string trustDismiss;
    public string trustYes;
    public string trustNo;
    public string trustCampfire;

    public string banterGeneral1;
    public string banterGeneral2;

    public string banterEvent1;
    public string banterEvent2;

    public string banterEasyfight1;
    public string banterEasyfight2;

    public string banterHardfight1;
    public string banterHardfight2;

    public string banterHardfriend1;
    public string banterHardfriend2;

    public string banterHardrival1;
    public string banterHardrival2;

    public string banterFrienddies1;
    public string banterFrienddies2;

    public string banterRivaldies1;
    public string banterRivaldies2;
    
}

/// <summary>
/// The same fields as Dialogue up to trustCampfire but without the banter pairs, so data saved in
/// this shape can be read separately.
/// </summary>
[Serializable]
public class DialogueLegacy1
{
    public string name;

    public string hostileIntro;
    public string hostileRelease;
    public string hostileRansomSuccess;
    public string hostileRansomFailure;
    public string hostileRecruitSuccess;
    public string hostileRecruitFailure;

    public string neutralIntro;
    public string neutralChat;
    public string neutralRecruit;
    public string neutralAccept;
    public string neutralRefuse;

    public string civilIntro;
    public string civilChat;
    public string civilDismiss;
    public string civilYes;
    public string civilNo;

    public string trustIntro;
    public string trustChat;
    public string trustDismiss;
    public string trustYes;
    public string trustNo;
    public string trustCampfire;
}

/// <summary>
/// Both strings start empty rather than null; the ints start at 0.
/// </summary>
[Serializable]
public class DungeonDescription
{
    public string name = string.Empty;
    public int capacity;
    public int averageDistance;
    public string description = string.Empty;
}

/// <summary>
/// One map. The ushort grids hold floor, solid and special layers, and attendee is a string grid.
/// </summary>
[Serializable]
public class SaveData
{
    public string properName;
    public ushort[,] floorData;
    public int floorTheme;
    public ushort[,] solidData;
    public ushort[,] specialData;
    public string[,] attendee;
    public int wallTheme;
    public int music;
    public int SFX;
    public float lightR;
    public float lightG;
    public float lightB;
    public int visuals;
    public List<EventData> eventsList;
    public List<FloatingItem> floatingList;
    public List<EventBinding> doorSwitchList;
    /// <summary>
    /// Start coordinates are bytes, so they range from 0 to 255.
    /// </summary>
    public byte startX;
    public byte startY;
}

[Serializable]
public class EventData
{
    public string name;
    public byte lightR;
    public byte lightG;
    public byte lightB;
    public int lightRange;
    public int val;
    public bool walkable;
    public bool mustTouch;
    public bool invisible;
    public bool stepOn;
    public bool on;
    public bool enabled;
    public Point position;
    public int specialEffects;
    public string script;
    public EType type;

    /// <summary>
    /// Defaults for a new event: light range 6, enabled and on, type Torch, position (0, 0), and
    /// empty rather than null strings.
    /// </summary>
    public EventData()
    {
        name = string.Empty;
        lightR = 0;
        lightG = 0;
        lightB = 0;
        lightRange = 6;
        val = 0;
        walkable = false;
        invisible = false;
        mustTouch = false;
        stepOn = false;
        position = new Point(0, 0);
        enabled = true;
        on = true;
        specialEffects = 0;
        script = string.Empty;
        type = EType.Torch;
    }
}

[Serializable]
public class EventDataPage
{
    public EventData ED;
    public int skin;

    /// <summary>
    /// Every page starts with a fresh EventData and skin 431.
    /// </summary>
    public EventDataPage()
    {
        ED = new EventData();
        skin = 431;
    }
}

[Serializable]
public class FloatingItem
{
    public item thisItem;

    public Point position;
    /// <summary>
    /// The sprite is a scene object, so it is skipped when saving and is null after loading until
    /// reassigned.
    /// </summary>
    [System.NonSerialized]
    public tk2dSprite thisSprite;
}

/// <summary>
/// A value type, so copies are independent of each other.
/// </summary>
[Serializable]
public struct Point
{
    public Point(int x1, int y1)
    {
        x = x1;
        y = y1;
    }
    public int x;
    public int y;
}

/// <summary>
/// Whole-game progress: currency counters, party and hero rosters, location states, item arrays and
/// statistics.
/// </summary>
[Serializable]
public class Progress
{
    public int kNor;
    public int kRar;
    public int kPre;
    public int Money;
    public float time;

    /// <summary>
    /// Four party entries, set to empty strings by the constructor.
    /// </summary>
    public string[] party = new string[4];
    public List<SavedHero> heroes = new List<SavedHero>();
    public List<string> playedHeroes = new List<string>();

    public string location;
    public List<LocationPagingData> locationState = new List<LocationPagingData>();
    /// <summary>
    /// These arrays have fixed sizes of 8, 25 and 12, with 100 for qm. Their elements start as
    /// null, not empty.
    /// </summary>
    public string[] stash = new string[8];
    public string[] qm = new string[100];
    public string[] sale = new string[25];
    public string[] porterInventory = new string[12];

    public string conversationWith = string.Empty;

    public List<string> selectedServices;
    public List<SavedHero> serviceProviders = new List<SavedHero>();

    public bool stage;
    public bool spawn;

    public int timeServed;
    public int enemiesKilled;
    public int enemiesSpared;
    public int alliesInjured;
    public int alliesAbandoned;
    public int alliesTrusted;
    public int strongholdsHeld;
    public int assaultsCommitted;
    public int mapSteps;
    public float stoneGrowth;

    public Progress()
    {
        kNor = 0;
        kRar = 0;
        kPre = 0;
        Money = 0;
        time = 0;

        party[0] = string.Empty;
        party[1] = string.Empty;
        party[2] = string.Empty;
        party[3] = string.Empty;

        // The starting location name must match the locationState entry added below, which has
        // status 4.
        location = "The Stocks of Lukatt";

        LocationPagingData lpd = new LocationPagingData();
        lpd.name = "The Stocks of Lukatt";
        lpd.status = 4;
        locationState.Add(lpd);

        // Created here rather than by an initializer, so only constructed objects get a non-null
        // list.
        selectedServices = new List<string>();

        timeServed = 0;
        enemiesKilled = 0;
        enemiesSpared = 0;
        alliesInjured = 0;
        alliesAbandoned = 0;
        alliesTrusted = 0;
        strongholdsHeld = 0;
        assaultsCommitted = 0;
        mapSteps = 0;
        // Every other statistic starts at 0, but stoneGrowth starts at 0.1.
        stoneGrowth = 0.1f;
    }
}

/// <summary>
/// Links a map position to an event by integer index.
/// </summary>
[Serializable]
public struct EventBinding
{
    public EventBinding(Point p, int be)
    {
        this.position = p;
        this.boundEvent = be;
    }

    public Point position;
    public int boundEvent;
}
