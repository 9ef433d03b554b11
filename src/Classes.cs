/*
 * Defines the mutable actor record with its default stats, gear and lists, plus a small wrapper
 * that pairs a condition with a GameObject. The actor constructor fills every collection and gear
 * slot, so a new instance starts with none of them null.
 */
using System.Collections.Generic;
using UnityEngine;

public class actor {
	public string name;
	public int nameFlavor;
	public string crime;
	public bool guilt;
	public bool plea;
	public int behavior;
	public int intelligence;
	public int gender;
	public string race;
	public int body;
	public int skin;
	public int size;
	public int dialogueIndex;
	public int idleLoop;
	public float[] timer;
	public int alignment;
	public float level;
	public int HP;
	public int HPMax;
	public int HPSlip;
	public float risk;
	public bool guard;
	public int force;
	public float pForce;
	public int guile;
	public float pGuile;
	public int magic;
	public float pMagic;
	public int attack;
	public float pAttack;
	public int defense;
	public float pDefense;
	public int utility;
	public float pUtility;
	public int baseCarry;
	public int useCarry;
	public int baseMove;
	public int useMove;
	public int baseReach;
	public int useReach;
	public int portraitCollection;
	public int portraitIndex;
	public int smallVariation;
	public int largeVariation;
	public string[] boundItems;
	public int variationState;
	public Point position;
	public tk2dSprite mini;
	public Color32 lightColor;
	public int lightRange;
	public int lightBoost;
	public List<item> pack;
	public item weapon;
	public item armour;
	public item accessory;
	public List<PersonalCondition> conditions;
	public List<skill> skills;
	
	/// <summary>
	/// Defaults are 10 of 10 HP, level 50, and 0.33 for each of the six p-weights. Base and use
	/// values start equal (carry 2, move 6, reach 1).
	/// </summary>
	public actor() {
		this.name = "";
		this.nameFlavor = 3;
		this.crime = "Criminal";
		this.guilt = false;
		plea = false;
		this.alignment = 0;
		this.behavior = 0;
		this.intelligence = 0;
		this.gender = 0;
		this.race = "Human";
		this.body = 0;
		this.skin = 0;
		this.size = 0;
		this.dialogueIndex = 0;
		this.idleLoop = 0;
		timer = new float[3];
		
		this.level = 50;
		this.HP = 10;
		this.HPMax = 10;
		this.HPSlip = 0;
		this.pForce = 0.33f;
		this.pGuile = 0.33f;
		this.pMagic = 0.33f;
		this.pAttack = 0.33f;
		this.pDefense = 0.33f;
		this.pUtility = 0.33f;
		this.risk = 0;
		this.guard = true;
		this.force = 5;
		this.guile = 4;
		this.magic = 4;
		this.attack = 5;
		this.defense = 4;
		this.utility = 4;
		this.baseCarry = 2;
		this.useCarry = 2;
		this.baseMove = 6;
		this.useMove = 6;
		this.baseReach = 1;
		this.useReach = 1;
		// smallVariation, largeVariation and variationState start at -1, unlike the other ints,
		// which start at 0 or a positive value.
		this.smallVariation = -1;
		this.largeVariation = -1;
		// Holds eight slots, each an empty string rather than null, so entries can be compared
		// without null checks.
		boundItems = new string[]{string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty};
		this.variationState = -1;
		this.portraitCollection = 0;
		this.portraitIndex = 0;
		
		this.pack = new List<item>();
		
		// Each gear slot holds a fresh item instead of null.
		this.weapon = new item ();
		this.armour = new item ();
		this.accessory = new item ();
		this.lightColor = new Color32(30, 30, 30, 255);
		this.lightRange = 6;
		this.lightBoost = 0;
		this.position = new Point(0,0);
		conditions = new List<PersonalCondition>();
		skills = new List<skill>();
	}
}

public class PersonalCondition {
	public condition thisCondition;
	public GameObject visualEffect;
	
	/// <summary>
	/// Starts in condition.Normal. Calling new GameObject() adds an empty object to the open scene
	/// on each construction, so every PersonalCondition owns one scene object.
	/// </summary>
	public PersonalCondition() {
		this.thisCondition = condition.Normal;
		this.visualEffect = new GameObject();
	}
}
