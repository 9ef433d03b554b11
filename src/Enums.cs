/// <summary>
/// Item powers. Saved as numbers inside items, so append new values at the end. None is 0 so an
/// unset effect has no power. The item editor lists the first 56 numbers.
/// </summary>
public enum ItPow
{
	None = 0,
	Cursed = 1,
	Lucky = 2,
	Unlucky = 3,
	Luxblade = 4,
	Maxblade = 5,
	Nixblade = 6,
	Poxblade = 7,
	Rexblade = 8,
	Luxmana = 9,
	Maxmana = 10,
	Nixmana = 11,
	Poxmana = 12,
	Rexmana = 13,
	Luxalign = 14,
	Maxalign = 15,
	Nixalign = 16,
	Poxalign = 17,
	Rexalign = 18,
	Normalize = 19,
	Threat = 20,
	Critical = 21,
	Evasion = 22,
	Protection = 23,
	Regeneration = 24,
	Risk = 25,
	Riskbreak = 26,
	RiskSpell = 27,
	RiskStrike = 28,
	Wasting = 29,
	Warding = 30,
	Healing = 31,
	Magical = 32,
	Physical = 33,
	Valuable = 34,
	Illumination = 35,
	Load = 36,
	Movement = 37,
	Reach = 38,
	PoisonStrike = 39,
	DazeStrike = 40,
	NexusStrike = 41,
	TangleStrike = 42,
	PainStrike = 43,
	Countermaster = 44,
	BladeCircle = 45,
	BladeSweep = 46,
	Wrack = 47,
	Lifeguard = 48,
	Halex = 49,
	Solaris = 50,
	Bifrost = 51,
	Gustomancy = 52
}

/// <summary>
/// Normal is 0, so a new PersonalCondition holds no condition.
/// </summary>
public enum condition
{
	Normal = 0,
	Daze,
	Defense,
	Entangle,
	Focus,
	Fumble,
	Grace,
	Hesitant,
	Invulnerable,
	InvulnerableDone,
	InvulnerableWane,
	Lucky,
	Unlucky,
	Meteoric,
	Nexus,
	Pain,
	Poison,
	Rage,
	Shadowcloak,
	TurnOver,
	Vigor
}

public enum magicType
{
	Lux,
	Max,
	Nix,
	Pox,
	Rex,
	Arcus
}

/// <summary>
/// Parsed by name from map scripts (givekey), ignoring case.
/// </summary>
public enum key
{
	Normal,
	Rare,
	Precious
}

/// <summary>
/// Exactly eight values, listed by number in the item editor and saved inside items.
/// </summary>
public enum itemSlot
{
	Weapon = 0,
	Armour = 1,
	Accessory = 2,
	Potion = 3,
	Food = 4,
	Supplies = 5,
	Junk = 6,
	Artifact = 7
}

/// <summary>
/// The nine trait products, in the order of the skill groups.
/// </summary>
public enum Stat
{
	Fight,
	Guard,
	Labour,
	Hunt,
	Dodge,
	Thwart,
	Blast,
	Ward,
	Weave
}

/// <summary>
/// None is 0, meaning no cutscene is waiting. The others are parsed by name from map scripts.
/// </summary>
public enum cutscene
{
	None = 0,
	Catastrophy,
	EndingLeave,
	EndingStay,
	FirstEscape,
	Limbo,
	MarchMarina,
	NextMorning,
	Resupply,
	Reunion,
	Template,
	TrustConversation,
	Voyage
}

/// <summary>
/// LocationPagingData.status read as a value. 0 is a place never entered, 1 entered but not
/// secured, 2 secured, 3 the player's stronghold, 4 closed to the player, 5 secured once and
/// repopulated since, 6 repopulated and left unsecured again.
/// </summary>
public enum DungeonStatus
{
	Unexplored = 0,
	Discovered = 1,
	Secured = 2,
	Stronghold = 3,
	Visited = 4,
	Reclaimed = 5,
	PlayerDead = 6
}

/// <summary>
/// Saved inside EventData.
/// </summary>
public enum EType
{
	Torch = 0
}

/// <summary>
/// Indexes into Effects.EffectList. Index 3 is the left blood splash, so BlawdRight sits beside
/// it; the condition markers follow the last effect the code uses by number (88).
/// </summary>
public enum effectIndex
{
	BlawdRight = 4,
	QueueMarker = 5,
	DefenseMod = 89,
	FumbleMod = 90,
	HesitantMod = 91,
	InvulnerableMod = 92,
	DazeMod = 93,
	PainMod = 94,
	NexusMod = 95,
	PoisonMod = 96,
	EntangleMod = 97,
	GraceMod = 98,
	RageMod = 99,
	FocusMod = 100,
	ShadowcloakMod = 101,
	VigorMod = 102
}

/// <summary>
/// Indexes into Sprite.spriteCollections.
/// </summary>
public enum SpriteCollections
{
	UIElements = 7,
	Unknown = 11
}

/// <summary>
/// Indexes into GAudio.SFX.
/// </summary>
public enum SoundEffects
{
	Click = 4
}

/// <summary>
/// Icon indexes of items; none is the icon of the empty item.
/// </summary>
public enum itemName
{
	none = 224
}

/// <summary>
/// Named sounds, indexes into GAudio.SFX.
/// </summary>
public enum GSFX
{
	MapClash = 55,
	EncounterCorners = 56,
	MapFade = 57
}

/// <summary>
/// Name pools for generated names. Each name is a folder under Documents holding
/// generatedmen.txt and generatedwomen.txt. Common (3) is the default.
/// </summary>
public enum nameFlavor
{
	Simple = 0,
	Rough = 1,
	Soft = 2,
	Common = 3,
	Noble = 4,
	Foreign = 5,
	Ancient = 6,
	Bestial = 7,
	Monstrous = 8,
	Mechanical = 9,
	Ethereal = 10
}

/// <summary>
/// actor.behavior values that the combat code names. 1 is an actor busy moving or attacking; 9 an
/// enemy that has noticed the party and leads the fight.
/// </summary>
public static class Behavior
{
	public const int Attacking = 1;
	public const int LeadingAttack = 9;
}

/// <summary>
/// Indexes into Effects.EffectList, after those of effectIndex.
/// </summary>
public static class EffectType
{
	public const int VioletOutlineMulti = 103;
	public const int RedMapFade = 104;
}

/// <summary>
/// Text sizes for AddFloatingText.
/// </summary>
public static class FloatingTextTypes
{
	public const int Notification = 1;
}

/// <summary>
/// Item effect values compared with itemEffect.Power.
/// </summary>
public static class eItemEffect
{
	public const ItPow None = ItPow.None;
}
