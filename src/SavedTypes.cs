using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// A new item is an empty slot: no name, the empty icon 224, no effects.
/// </summary>
[Serializable]
public class item
{
    public string name = string.Empty;
    public int index = 224;
    public itemSlot slot = itemSlot.Potion;
    public List<itemEffect> effects = new List<itemEffect>();
}

[Serializable]
public class itemEffect
{
    public ItPow Power;
    public int magnitude;

    public itemEffect()
    {
    }

    public itemEffect(ItPow p, int m)
    {
        Power = p;
        magnitude = m;
    }
}

/// <summary>
/// A hero as kept in the progress file. Gear and pack hold item names; empty names are empty
/// slots.
/// </summary>
[Serializable]
public class SavedHero
{
    public string name;
    public string crime;
    public float level;
    public float trust;
    public int alignment;
    public int attack;
    public int defense;
    public int utility;
    public int force;
    public int guile;
    public int magic;
    public int gender;
    public int intelligence;
    public int monsterSkin;
    public int variant;
    public int timesHealed;
    public bool incapacitated;

    public string weapon = string.Empty;
    public string armour = string.Empty;
    public string accessory = string.Empty;
    public List<string> inventory = new List<string>();
}

/// <summary>
/// The state of one location, kept in Progress.locationState. The lists stay null until the
/// party leaves the location for the first time.
/// </summary>
[Serializable]
public class LocationPagingData
{
    public string name;
    public int level;
    public int status;
    public int countDown;
    /// <summary>
    /// One flag per cell of the 160 by 160 map: true once revealed.
    /// </summary>
    public bool[] minimap = new bool[25600];
    public List<specialDataPage> specialDataList;
    public List<EventBinding> doorSwitchList;
    public List<EventDataPage> eventsList;
    public List<attendeePage> attendeeList;
    public float ambientR;
    public float ambientG;
    public float ambientB;
}

[Serializable]
public class specialDataPage
{
    public ushort index;
    public Point position;
}

/// <summary>
/// A place on the world map, its icon and the coordinates of the places it links to.
/// </summary>
[Serializable]
public class LocationData
{
    public string name;
    public Vec2 coordinates = new Vec2();
    public int icon;
    public List<Vec2> link = new List<Vec2>();
    public int status;
}

[Serializable]
public class Vec2
{
    public int x;
    public int y;
}

[Serializable]
public class Vec3
{
    public float x;
    public float y;
    public float z;
}

/// <summary>
/// Core/LUCO.bbd: the level-up screen's object positions and how many objects it has.
/// </summary>
[Serializable]
public class levelUpInfo
{
    public Vec3[] LUCO;
    public int LUGOLength;
}

/// <summary>
/// Core/tempLUCO.bbd: the level-up object positions used by the template maker.
/// </summary>
[Serializable]
public class LUCO
{
    public Vec3[] dat;
}

/// <summary>
/// Core/WDBase.bbw: every location placed on the world map.
/// </summary>
[Serializable]
public class WorldData
{
    public List<LocationData> Locations = new List<LocationData>();
}

/// <summary>
/// A sheet of NPCRoster; the NPC's name is the file name.
/// </summary>
[Serializable]
public class NPC
{
    public string sCrime;
    public string sDialogue;
    public string sRace;
    public string[] boundItems;
    public List<int> cSkillList;

    public int cGuilt;
    public int cPlea;
    public int cBehaviour;
    public int cIntelligence;
    public int cAlignment;
    public int cMovement;
    public int cReach;
    public int cCarry;
    public int cGender;
    public int cSize;
    public int cIdle;
    public int cSkin;
    public int cVariationLarge;
    public int cVariationSmall;
    public int variationState;
    public int cNameFlavor;
    public int cLightRange;
    public float cLightColorR;
    public float cLightColorG;
    public float cLightColorB;

    public byte cAttackPriority;
    public byte cDefensePriority;
    public byte cUtilityPriority;
    public byte cForcePriority;
    public byte cGuilePriority;
    public byte cMagicPriority;
}
