/*
 * Builds hero actors from serialized roster files and copies actors into the saved page data. It
 * also handles most turn-time bookkeeping on the shared `actors` list: conditions with their
 * effects and sounds, floating labels, key and money gains, combat queue panels, turn alerts and
 * damage. `AssignNameToMonster` draws a name that is not already in use, and `AssignSkills`
 * derives passive skills and the stats that depend on them. Many methods read `whoseTurn` to place
 * feedback on the acting actor, and several write into the shared `Paging.page` state.
 * `ButtonHandler_BuyItem` spends money in the shop panel and moves the bought item into the
 * floating hand slot.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public partial class MapExplore : MonoBehaviour {

	/// <summary>
	/// Unity calls this when the window gains or loses focus, so losing focus sets `paused` and
	/// regaining it clears it.
	/// </summary>
	void OnApplicationFocus(bool focusStatus)
	{
		paused = !focusStatus;
	}
	
	// add two colors together
	Color32 AddColor(Color32 c1, Color32 c2)
	{
		// Sums the red, green and blue channels, clamping each at 255; alpha comes from c1 alone.
		// For example, red 200 + 100 gives 300, which clamps to 255. The channels are bytes, so a
		// sum can never fall below the lower bound of 0.
		return new Color32((byte)(int)Mathf.Clamp(c1.r+c2.r, 0,255),(byte)(int)Mathf.Clamp(c1.g+c2.g, 0,255),(byte)(int)Mathf.Clamp(c1.b+c2.b, 0,255),(byte)(int)Mathf.Clamp(c1.a, 0,255));
	}

	/// <summary>
	/// Reads every file in the NPCRoster folder beside the data folder and deserializes each one
	/// into an `NPC`. It then turns that into an `actor`, which is appended to `Hero`, and records
	/// the actor's name in `UniquePeople`.
	/// </summary>
	void AddHeroes()
	{
		actor player;
		
		// this is the folder name in docs
        string[] RosterDirectories = Directory.GetFiles(Application.dataPath + "/../NPCRoster");
		string[] DialogueDirectories = Directory.GetFiles(Application.dataPath + "/../Dialogue");

		string[] files;
		// Reduces each dialogue path to a bare file name. It splits on both slash kinds so either
		// path style works, keeps the last segment, then trims four characters, which assumes a
		// dot plus a three-letter extension.
		for (int i = 0; i < DialogueDirectories.Length; i++)
		{
		files=DialogueDirectories[i].Split(new char[]{'/', '\\'});
		DialogueDirectories[i] = files[files.Length-1];
		// This drops the last 4 characters of the file name.
		DialogueDirectories[i] = DialogueDirectories[i].Substring(0,DialogueDirectories[i].Length-4);
		}


		for (int i = 0; i < RosterDirectories.Length; i++)
		{
		
		//start makin actors;
		NPC tN = (NPC)EasySerializer.DeserializeObjectFromFile(RosterDirectories[i]);
		player = new actor();
		
		files = RosterDirectories[i].Split(new char[]{'/', '\\'});
		// The actor's name is the roster file name without its folder or extension, so renaming a
		// roster file renames the hero.
		player.name = (files[files.Length-1]);
		// This drops the last 4 characters (the extension).
		player.name = player.name.Substring(0,player.name.Length-4);
		UniquePeople.Add(player.name);
		player.crime = tN.sCrime;
		// Any nonzero `cGuilt` or `cPlea` counts as true.
		if (tN.cGuilt == 0){player.guilt = false; }
		else {player.guilt = true;}
		
		if (tN.cPlea == 0){player.plea = false;}
		else {player.plea = true;}
		
		// Maps roster behaviour codes onto actor behaviour values. Codes 1 to 3 give 6 to 8, codes
		// 4 to 10 are shifted by 18 (4 gives 22, 10 gives 28), 11 gives 50, and 0 or any unlisted
		// code gives 5.
		switch (tN.cBehaviour) {
		default: player.behavior = 5; break;
		case 1: player.behavior = 6; break;
		case 2: player.behavior = 7; break;
		case 3: player.behavior = 8; break;
		case 4:
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
		case 10:
		player.behavior = 18+tN.cBehaviour;break;
		case 11: player.behavior = 50; break; // adventurers cant disengage from combat, stronghold managers can.
		}
		
		player.intelligence = tN.cIntelligence;
		player.baseReach = tN.cReach;
		player.pAttack = tN.cAttackPriority;
		player.pDefense = tN.cDefensePriority;
		player.pUtility = tN.cUtilityPriority;
		player.pForce = tN.cForcePriority;
		player.pGuile = tN.cGuilePriority;
		player.pMagic = tN.cMagicPriority;
		player.gender = tN.cGender;
		player.race = tN.sRace;
		player.size = tN.cSize;
		player.idleLoop = tN.cIdle;
		// The portrait collection is twice the size, so size 1 uses collection 2.
		player.portraitCollection = 0+tN.cSize * 2;
		player.smallVariation = tN.cVariationSmall;
		player.largeVariation = tN.cVariationLarge;
		player.variationState = tN.variationState;
		player.nameFlavor = tN.cNameFlavor;
		player.alignment = tN.cAlignment;
		// Size-0 actors get a skin id offset by a band number. The band is cSkin/27 + 1, clamped
		// to 1–4, and the id becomes cSkin + band*24. For example, cSkin 30 gives band 2 and id
		// 78, and cSkin 0 gives band 1 and id 24.
		if (player.size == 0)
		{
		int var = (tN.cSkin / 27) + 1;
		int id = tN.cSkin;
		var = Mathf.Clamp(var, 1,4);
		id += (var  * 24);
		player.portraitIndex = id;
		} else {
		player.portraitIndex = tN.cSkin;
		}
	
		// Takes the first `DialogueList` entry whose name matches the roster's dialogue name. If
		// nothing matches, `dialogueIndex` is left as it was.
		for (int ii = 0; ii < DialogueList.Count; ii++)
		{
			if (DialogueList[ii].name == tN.sDialogue)
			{
			player.dialogueIndex = ii;
			break;
			}
		}
		
		player.baseCarry = tN.cCarry;
		player.baseMove =  tN.cMovement;
		// This clamped value replaces the unclamped reach assigned earlier, so reach always ends
		// in the 1–6 range.
		player.baseReach = Mathf.Clamp(tN.cReach,1,6);
		// Roster light channels are floats scaled by 255 into bytes, and alpha is fixed at 255.
		player.lightColor = new Color32((byte)(tN.cLightColorR*255f),(byte)(tN.cLightColorG*255f),(byte)(tN.cLightColorB*255f),(byte)255);
		player.lightRange = tN.cLightRange;
		player.skills = new List<skill>();
		// A null skill list leaves the actor with an empty list rather than null, and each stored
		// int is cast straight to the `skill` enum.
		if (tN.cSkillList != null)
		foreach(int skindex in tN.cSkillList)
		{
		player.skills.Add((skill)skindex);
		}
		
		// The array is shared by reference with the deserialized NPC; a missing one is replaced
		// with eight empty slot names.
		player.boundItems=tN.boundItems;
		if (tN.boundItems == null)
		{
		player.boundItems=(new string[] {string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty});
		}
		
		Hero.Add(player);
		}
	}
	/// <summary>
	/// Snapshots an actor's identity and core stats into a new `SavedHero` appended to
	/// `Paging.page.heroes` on every call. The name goes into `playedHeroes` only once, and
	/// `portraitIndex` is stored under `monsterSkin`.
	/// </summary>
	void AddHeroToPagingFile(actor a)
	{
		
		SavedHero hero = new SavedHero();
		hero.name = a.name;
		hero.crime = a.crime;
		hero.variant = a.variationState;
		hero.level = a.level;
		hero.gender = a.gender;
		hero.alignment = a.alignment;
		hero.intelligence = a.intelligence;
		hero.monsterSkin = a.portraitIndex;
		
		hero.force = a.force;
		hero.guile = a.guile;
		hero.magic = a.magic;
		hero.attack = a.attack;
		hero.defense = a.defense;
		hero.utility = a.utility;
		Paging.page.heroes.Add(hero);
		if (!Paging.page.playedHeroes.Contains(hero.name))
		{
		Paging.page.playedHeroes.Add(hero.name);
		}

	}

	void AddCondition(actor a, condition c)
	{
		bool dupe = false;
		// If the actor already holds this condition, nothing is added, so conditions never stack.
		foreach(PersonalCondition pc in a.conditions)
		{
			if (pc.thisCondition == c)
			{
			dupe = true;
			break;
			}
		}
		
		PersonalCondition newcondition = new PersonalCondition();
			newcondition.thisCondition = c;
		if (!dupe)
		{
		
		
		// Most cases spawn the matching effect 32 units below the actor's position, parented to
		// its mini so it follows the figure. They show a label only when status text is enabled in
		// the config. Only Defense, Fumble, Hesitant and Invulnerable also play a sound. TurnOver,
		// and any condition not listed here, is recorded with no visual.
		switch(c)
		{
			case condition.Defense:
				newcondition.visualEffect = effects.spawnEffect((int)effectIndex.DefenseMod,GetCoordsFromPoint(a.position,100f)+new Vector3(0,-32f,0),false,true);
				newcondition.visualEffect.gameObject.transform.parent = a.mini.transform;
				if (Paging.cfg.textStatusUpdate)
				{
				AddFloatingText("Defense",a.position,Color.white,1);
				}
				gaudio.PlaySFX(17, 0.7f, 1f, 0.0f, 0.0f, 1);
			break;
			case condition.Fumble:
				newcondition.visualEffect = effects.spawnEffect((int)effectIndex.FumbleMod,GetCoordsFromPoint(a.position,100f)+new Vector3(0,-32f,0),false,true);
				newcondition.visualEffect.gameObject.transform.parent = a.mini.transform;
				if (Paging.cfg.textStatusUpdate)
				{
				AddFloatingText("Fumble",a.position,Color.white,1);
				}
				gaudio.PlaySFX(18, 0.6f, 1, 0.0f, 0.0f, 1);
			break;
			case condition.Hesitant:
				newcondition.visualEffect = effects.spawnEffect((int)effectIndex.HesitantMod,GetCoordsFromPoint(a.position,100f)+new Vector3(0,-32f,0),false,true);
				newcondition.visualEffect.gameObject.transform.parent = a.mini.transform;
				if (Paging.cfg.textStatusUpdate)
				{
				AddFloatingText("Hesitate",a.position,Color.white,1);
				}
				gaudio.PlaySFX(35, 0.6f, 1f, 0.0f, 0.0f, 1);
			break;
			case condition.Invulnerable:
				newcondition.visualEffect = effects.spawnEffect((int)effectIndex.InvulnerableMod,GetCoordsFromPoint(a.position,100f)+new Vector3(0,-32f,0),false,true);
				newcondition.visualEffect.gameObject.transform.parent = a.mini.transform;
				if (Paging.cfg.textStatusUpdate)
				{
				AddFloatingText("Invulnerable",a.position,Color.white,1);
				}
				gaudio.PlaySFX(37, 0.6f, 1f, 0.0f, 0.0f, 1);
			break;
			case condition.TurnOver:
			break;
			case condition.Daze:
				newcondition.visualEffect = effects.spawnEffect((int)effectIndex.DazeMod,GetCoordsFromPoint(a.position,100f)+new Vector3(0,-32f,0),false,true);
				newcondition.visualEffect.gameObject.transform.parent = a.mini.transform;
				if (Paging.cfg.textStatusUpdate)
				{
				AddFloatingText("Daze",a.position,Color.white,1);
				}
			break;
			case condition.Pain:
				newcondition.visualEffect = effects.spawnEffect((int)effectIndex.PainMod,GetCoordsFromPoint(a.position,100f)+new Vector3(0,-32f,0),false,true);
				newcondition.visualEffect.gameObject.transform.parent = a.mini.transform;
				if (Paging.cfg.textStatusUpdate)
				{
				AddFloatingText("Pain",a.position,Color.white,1);
				}
			break;
			case condition.Nexus:
				newcondition.visualEffect = effects.spawnEffect((int)effectIndex.NexusMod,GetCoordsFromPoint(a.position,100f)+new Vector3(0,-32f,0),false,true);
				newcondition.visualEffect.gameObject.transform.parent = a.mini.transform;
				if (Paging.cfg.textStatusUpdate)
				{
				AddFloatingText("Nexus",a.position,Color.white,1);
				}
			break;
			case condition.Poison:
				newcondition.visualEffect = effects.spawnEffect((int)effectIndex.PoisonMod,GetCoordsFromPoint(a.position,100f)+new Vector3(0,-32f,0),false,true);
				newcondition.visualEffect.gameObject.transform.parent = a.mini.transform;
				if (Paging.cfg.textStatusUpdate)
				{
				AddFloatingText("Poison",a.position,Color.white,1);
				}
			break;
			case condition.Entangle:
				newcondition.visualEffect = effects.spawnEffect((int)effectIndex.EntangleMod,GetCoordsFromPoint(a.position,100f)+new Vector3(0,-32f,0),false,true);
				newcondition.visualEffect.gameObject.transform.parent = a.mini.transform;
				if (Paging.cfg.textStatusUpdate)
				{
				AddFloatingText("Entangle",a.position,Color.white,1);
				}
			break;
			case condition.Grace:
				newcondition.visualEffect = effects.spawnEffect((int)effectIndex.GraceMod,GetCoordsFromPoint(a.position,100f)+new Vector3(0,-32f,0),false,true);
				newcondition.visualEffect.gameObject.transform.parent = a.mini.transform;
				if (Paging.cfg.textStatusUpdate)
				{
				AddFloatingText("Grace",a.position,Color.white,1);
				}
			break;
			case condition.Rage:
				newcondition.visualEffect = effects.spawnEffect((int)effectIndex.RageMod,GetCoordsFromPoint(a.position,100f)+new Vector3(0,-32f,0),false,true);
				newcondition.visualEffect.gameObject.transform.parent = a.mini.transform;
				if (Paging.cfg.textStatusUpdate)
				{
				AddFloatingText("Rage",a.position,Color.white,1);
				}
			break;
			case condition.Focus:
				newcondition.visualEffect = effects.spawnEffect((int)effectIndex.FocusMod,GetCoordsFromPoint(a.position,100f)+new Vector3(0,-32f,0),false,true);
				newcondition.visualEffect.gameObject.transform.parent = a.mini.transform;
				if (Paging.cfg.textStatusUpdate)
				{
				AddFloatingText("Focus",a.position,Color.white,1);
				}
			break;
			case condition.Shadowcloak:
				newcondition.visualEffect = effects.spawnEffect((int)effectIndex.ShadowcloakMod,GetCoordsFromPoint(a.position,100f)+new Vector3(0,-32f,0),false,true);
				newcondition.visualEffect.gameObject.transform.parent = a.mini.transform;
				if (Paging.cfg.textStatusUpdate)
				{
				AddFloatingText("Shadow Cloak",a.position,Color.white,1);
				}
			break;
			case condition.Vigor:
				newcondition.visualEffect = effects.spawnEffect((int)effectIndex.VigorMod,GetCoordsFromPoint(a.position,100f)+new Vector3(0,-32f,0),false,true);
				newcondition.visualEffect.gameObject.transform.parent = a.mini.transform;
				if (Paging.cfg.textStatusUpdate)
				{
				AddFloatingText("Vigor",a.position,Color.white,1);
				}
			break;
		}
		// The condition is added whichever branch ran, including ones that set no visual effect.
		a.conditions.Add(newcondition);
		}
	}

	// add floating text visual to where actor is.
	void AddFloatingText(string label, Vector3 coordinates, Color col, int size = 2, float life = 1.5f, int verticalOffset = 0, bool attach = false)
	{
		textFloat tf = new textFloat();
		Vector3 jitter = Vector3.zero;
		// The integer overload gives x in [-10, 10) and y in [-20, 20). z steps back by one per
		// label already in the list, so stacked labels get distinct depths.
		jitter = new Vector3(Random.Range(-10, 10), Random.Range(-20, 20),floatingTextList.Count*-1);
		// The label sits 56 units below the given point, shifted by `verticalOffset`, so
		// `AddMoney`'s offset of 60 lands it 4 units above.
		tf.textMesh = PGUI.MakeLabel(label, coordinates+new Vector3(0,-56+verticalOffset,-10f)+jitter, label, size, 1000, false, TextAnchor.LowerCenter);
		tf.textMesh.alignment = TextAlignment.Center;
		tf.textMesh.color = col;
		tf.color = col;
		tf.life = life;
		tf.size = size;
		if (attach)
		{
		// Attached labels are parented to the camera and move with the view instead of staying at
		// a world spot.
		tf.textMesh.transform.parent = cam.transform;
		}
		floatingTextList.Add(tf);
	}

	// overload of the above one for a grid point.
	void AddFloatingText(string label, Point coordinates, Color col, int size = 2, float life = 1.5f, int verticalOffset = 0, bool attach = false)
	{
		// Converts the grid point to world coordinates with a factor of 10, where `AddCondition`'s
		// effects use 100.
		AddFloatingText(label,GetCoordsFromPoint(coordinates,10f),col,size,life,verticalOffset,attach);
	}
	
	// add key to user.
	void AddKey(key k, int amount)
	{
		// Each key count is clamped to 0–99, so a negative amount removes keys and 98 + 5 stops at
		// 99. The label is shown over the current-turn actor even for a key value with no case
		// here.
		switch(k)
		{
		case key.Normal:
		Paging.page.kNor = Mathf.Clamp(Paging.page.kNor+amount, 0,99);
		break;
		case key.Rare:
		Paging.page.kRar = Mathf.Clamp(Paging.page.kRar+amount, 0,99);
		break;
		case key.Precious:
		Paging.page.kPre = Mathf.Clamp(Paging.page.kPre+amount, 0,99);
		break;
		}
		AddFloatingText(k.ToString()+" Key", actors[whoseTurn].position, Color.white);
	}
	
	// add money to user.
	void AddMoney(int amount)
	{
		// Money has no clamp, so a negative amount can take the balance below zero; the label is
		// raised 60 units.
		Paging.page.Money = Paging.page.Money+(amount);
		AddFloatingText("$"+amount.ToString(), actors[whoseTurn].position, Color.white,2,1.5f,60);
	}

	// Add a numbered panel on the queue for the next turn.
	void AddQueuePanel(int index)
	{
		// Builds one queue entry, a panel with a gauge and a copy of the actor's mini portrait,
		// anchored to the camera's lower-left corner via `screenhalf`, and appends it to
		// `CombatQueue`.
		queuePanel qp = new queuePanel();
		int paddingA = 266;
		int paddingB = 20;

		// Actors with a nonzero size use the next panel sprite (267 instead of 266) and a wider
		// 40-unit offset for the gauge and portrait.
		if (actors[index].size > 0)
		{
		paddingA+=1;
		paddingB = 40;

		}


		int offSet = 0;

		qp.panel = sprite.MakeSprite("QP", cam.transform.position - screenhalf + new Vector3(72 + offSet, 2f, 10f), (int)SpriteCollections.UIElements, paddingA, Color.white, 0.5F);
		// Behaviour 9 actors get a red-tinted panel.
		if (actors[index].behavior == 9) {qp.panel.color = new Color(1f,0.5f,0.5f);}
		qp.panel.transform.parent = cam.transform;
		qp.index = index;
		qp.gauge = sprite.MakeSprite("gauge", qp.panel.transform.position + new Vector3(paddingB - 16, 63f, -1f), (int)SpriteCollections.UIElements, dot, Color.white, 0.5f);
		qp.gauge.transform.parent = qp.panel.transform;
		// add mini copy
		int collection = actors[index].portraitCollection;
		int portraitid = actors[index].portraitIndex;
			if (actors[index].mini.UsesSpriteCollection(sprite.spriteCollections[(int)SpriteCollections.Unknown])){collection = (int)SpriteCollections.Unknown;}

		portraitid = actors[index].mini.spriteId;
		qp.mini = sprite.MakeSprite("QPMini", qp.panel.transform.position + new Vector3(paddingB, 50f, -1f), collection, portraitid, Color.white, 0.5f);
		qp.mini.transform.parent = qp.panel.transform;
		// An actor whose name appears in the mod list takes the sprite at that list index from the
		// mod sprite collection; with repeated names, the last match wins.
		for (int i = 0; i < Paging.modlist.Count; i++)
		{
			if (actors[index].name == Paging.modlist[i])
			{
			qp.mini.SetSprite(Paging.modsprites, i);
			}
		}
        CombatQueue.Add(qp);
	}

	void AlertForTurn()
	{
			// Setting 0 always alerts and setting 1 alerts only in turn-based mode. The pitch
			// rises by 0.1 per turn index modulo 4, so turn 6 plays at 1.2.
			if (Paging.cfg.turnAlertAudio == 0 || (Paging.cfg.turnAlertAudio == 1 && turnBase)){
			gaudio.PlaySFX(4,0.4f,1f+(whoseTurn %4)*0.1f,0f,0f,1);}
			// A short dim light flash is queued at the acting actor's grid cell regardless of the
			// alert settings.
			light l = new light();
			l.life = 0.4f;
			l.range = 3;
			l.color = new Color32(50,50,50,255);
			l.grid = actors[whoseTurn].position;
			lightList.Add(l);
			if (Paging.cfg.turnAlertVisual == 0 || (Paging.cfg.turnAlertVisual == 1 && turnBase))
			{
			Vector3 pos = actors[whoseTurn].mini.transform.position;
			activeEffects.Add(effects.spawnEffect((int)effectIndex.QueueMarker,new Vector3(pos.x,pos.y-100f,80f),false,true));
			}
	}

	// Show damage to an actor, play the sound, shake the screen
	void ApplyDamage(int actorIndex, int damage, int rotation = 0, bool critical = false, float risk = 0.0f, bool evade = false, bool warded = false) {

		// The label text is captured before an evade zeroes the damage, and the "Critical" prefix
		// applies only to positive damage. Camera shake is then requested for any non-negative
		// damage, zero included.
		string text = damage.ToString();
		if (critical && damage > 0) text = "Critical " + text;

		if (evade) 
		{
			damage = 0;
		}

		// shake stuff
		if (damage >= 0)
			triggerCameraShake = true;
		light l = new light();
		l.life = 0.5f;
		l.range = 8;
		l.color = new Color32(100,100,100,255);
		l.grid = actors[actorIndex].position;
		lightList.Add(l);
		Color col = Color.white;
		// Picks the sound and label in priority order. An evade shows "Miss", positive damage
		// keeps the number, a ward shows "Ward", and anything else, zero or negative, shows
		// "Guard".
		if (evade) 
		{
			gaudio.PlaySFX(8, 0.8f, 1.4f, 0.4f, 0f, 1);
			text = "Miss";
		}
		else if (damage > 0) {
			gaudio.PlaySFX(12, 0.8f, 1f, 0.4f, 0f, 1);
		}
		else if (warded) {
			gaudio.PlaySFX(14, 1f, 1.1f, 0.0f, 0f, 1);
			text = "Ward";
		}
		else {
			gaudio.PlaySFX(20, 0.8f, 1f, 0.4f, 0f, 1);
			text = "Guard";
		}
		// Invulnerability is checked after the label is chosen and overrides it, so even a miss
		// reads "Invulnerable" and deals nothing.
		bool invulnerable = false;
		foreach(PersonalCondition pc in actors[actorIndex].conditions)
		{
			if (pc.thisCondition == condition.Invulnerable)
			{
			invulnerable = true;
			break;
			}
		}

		if (invulnerable){damage = 0;text = "Invulnerable";}
		// A warded, unevaded hit on a Gustomancy actor drops a random Food item at its cell. This
		// needs at least one Food item in `ItemCatalogue`.
		if (warded && !evade && actors[actorIndex].skills.Contains(skill.Gustomancy))
		{
		List<item> arts = new List<item>();
				foreach(item i in ItemCatalogue)
				{
				if (i.slot == itemSlot.Food){arts.Add(i);}
				}
		DropItem(arts[Random.Range(0,arts.Count)],actors[actorIndex].position);
		}

		// Health ratios before and after the hit drive the Indomitable check below.
		float prevHealth = actors[actorIndex].HP * 1f / (actors[actorIndex].HPMax * 1f);
		// damage
		AddFloatingText(text, actors[actorIndex].position, col);
		// HP is clamped to 0–HPMax, so negative damage heals up to the cap. For example, HP 10,
		// damage -5 and HPMax 12 give 12.
		actors[actorIndex].HP = Mathf.Clamp(actors[actorIndex].HP - (int)damage, 0, actors[actorIndex].HPMax);
		actors[actorIndex].risk = Mathf.Clamp(actors[actorIndex].risk + risk, 0f, 1f);
		float currentHealth = actors[actorIndex].HP * 1f / (actors[actorIndex].HPMax * 1f);
		
		bool indomDone = false; 
		foreach(PersonalCondition pc in actors[actorIndex].conditions)
		{
			if (pc.thisCondition == condition.InvulnerableDone)
			{
			indomDone = true;
			}
		}

		// Indomitable fires only when this hit crosses the halfway mark in turn-based mode and no
		// InvulnerableDone condition is present. With HPMax 20, going from HP 12 (0.6) to 9 (0.45)
		// triggers it. `AddCondition` refuses duplicates.
		if (actors[actorIndex].skills.Contains(skill.Indomitable) && prevHealth > 0.5f && currentHealth <= 0.5f && indomDone == false && turnBase) {
		AddCondition(actors[actorIndex], condition.Invulnerable);
		}

		// Blawd
		if (actors[actorIndex].HP < actors[actorIndex].HPMax / 2f)
		{
		Vector3 pos = actors[actorIndex].mini.transform.position;
		// Below half health a blood effect spawns under the mini, using index 3 by default or the
		// right-facing variant when the roll of 0–99 exceeds 50.
		int ind = 3;
		int randomdir = Random.Range(0,100);
		if (randomdir > 50)
		{
		ind =  (int)effectIndex.BlawdRight;
		}
		activeEffects.Add(effects.spawnEffect((int)ind,new Vector3(pos.x,pos.y-52f,10f),false,true));
		}
	}
	
	// assign a random name that no hero or saved hero already has
	string AssignNameToMonster(actor a)
	{
		string[] tempMasters;
		// The name file is chosen by the `nameFlavor` enum name as a folder and by gender, where 1
		// reads the women's list and any other value reads the men's list.
		string fileIndex = ((nameFlavor)a.nameFlavor).ToString();
		
		switch (a.gender) {
			case 1: tempMasters = File.ReadAllLines(Application.dataPath + "/../Documents/" + fileIndex + "/generatedwomen.txt"); break;
		 	default : tempMasters = File.ReadAllLines(Application.dataPath + "/../Documents/" + fileIndex + "/generatedmen.txt"); break;
		}
		
		
		string rng = tempMasters[(int)Mathf.Round(Random.Range(0, tempMasters.Length - 1))];
		// Normalises case so "aLDRIC" becomes "Aldric".
		rng = rng.Substring(0, 1).ToUpper() + rng.Substring(1,rng.Length-1).ToLower();

		
		bool dupe = false;
		
		// A name counts as taken if any current hero, service provider or saved hero already has
		// it.
		foreach(actor h in Hero)
		{
			string name = h.name;
			if (name == rng)
			{
			dupe = true;
			break;
			}
		}
		
		foreach(SavedHero h in Paging.page.serviceProviders)
		{
			if (h.name == rng)
			{
			dupe = true;
			break;
			}
		}
		
		foreach(SavedHero h in Paging.page.heroes)
		{
			if (h.name == rng)
			{
			dupe = true;
			break;
			}
		}
		// Redraws and repeats the same three checks on every new draw until a name matches none of
		// them.
		while(dupe)
		{
		rng = tempMasters[(int)Mathf.Round(Random.Range(0, tempMasters.Length - 1))];
		rng = rng.Substring(0, 1).ToUpper() + rng.Substring(1,rng.Length-1).ToLower();

			bool hero = false;
			bool SP = false;
			bool save = false;
			foreach(actor h in Hero)
			{
				string name = h.name;
				if (name == rng)
				{
				hero = true;
				break;
				}
			}
			
			foreach(SavedHero h in Paging.page.serviceProviders)
			{
				if (h.name == rng)
				{
				SP = true;
				break;
				}
			}
			
			foreach(SavedHero h in Paging.page.heroes)
			{
				if (h.name == rng)
				{
				save = true;
				break;
				}
			}
			if (!hero && !SP && !save)
			{
			dupe = false;
			}
		}


		// The chosen name is written onto the actor as well as returned.
		a.name = rng;
		return rng;
	}

	// give actors passive skills
	void AssignSkills(int index)
	{

		// core 3 stats
		
		int[] thresholds = new int[]{50,120,280,600,1200,2600};
		// Each stat product below owns a block of seven skill ids starting at 2 and stepping by 7.
		// Only the first six ids in each block are granted here, one per threshold reached.
		int offset = 2; // none and innocent are 0 and 1
		int statistic;
		
		// For example, attack 12 and force 15 give 180, which passes 50 and 120, so skills 2 and 3
		// are added; skills already held are not repeated.
		statistic = actors[index].attack * actors[index].force;
		
		for (int j = 0; j < 6; j++)
		{
			if (statistic >= thresholds[j] && !actors[index].skills.Contains((skill)((int)offset+j)))
			{
			actors[index].skills.Add((skill)((int)offset+j));
			}
		}
		
		// Moves to the next block, so the nine attack/defense/utility by force/guile/magic
		// products start at 2, 9, 16 and so on up to 58.
		offset += 7;
		statistic = actors[index].defense * actors[index].force;
		
		for (int j = 0; j < 6; j++)
		{
			if (statistic >= thresholds[j] && !actors[index].skills.Contains((skill)((int)offset+j)))
			{
			actors[index].skills.Add((skill)((int)offset+j));
			}
		}
		
		offset += 7;
		statistic = actors[index].utility * actors[index].force;
		
		for (int j = 0; j < 6; j++)
		{
			if (statistic >= thresholds[j] && !actors[index].skills.Contains((skill)((int)offset+j)))
			{
			actors[index].skills.Add((skill)((int)offset+j));
			}
		}
		
		
		
		offset += 7;
		statistic = actors[index].attack * actors[index].guile;
		
		for (int j = 0; j < 6; j++)
		{
			if (statistic >= thresholds[j] && !actors[index].skills.Contains((skill)((int)offset+j)))
			{
			actors[index].skills.Add((skill)((int)offset+j));
			}
		}
		
		offset += 7;
		statistic = actors[index].defense * actors[index].guile;
		
		for (int j = 0; j < 6; j++)
		{
			if (statistic >= thresholds[j] && !actors[index].skills.Contains((skill)((int)offset+j)))
			{
			actors[index].skills.Add((skill)((int)offset+j));
			}
		}
		
		offset += 7;
		statistic = actors[index].utility * actors[index].guile;
		
		for (int j = 0; j < 6; j++)
		{
			if (statistic >= thresholds[j] && !actors[index].skills.Contains((skill)((int)offset+j)))
			{
			actors[index].skills.Add((skill)((int)offset+j));
			}
		}
		
		
		offset += 7;
		statistic = actors[index].attack * actors[index].magic;
		
		for (int j = 0; j < 6; j++)
		{
			if (statistic >= thresholds[j] && !actors[index].skills.Contains((skill)((int)offset+j)))
			{
			actors[index].skills.Add((skill)((int)offset+j));
			}
		}
		
		offset += 7;
		statistic = actors[index].defense * actors[index].magic;
		
		for (int j = 0; j < 6; j++)
		{
			if (statistic >= thresholds[j] && !actors[index].skills.Contains((skill)((int)offset+j)))
			{
			actors[index].skills.Add((skill)((int)offset+j));
			}
		}
		
		offset += 7;
		statistic = actors[index].utility * actors[index].magic;
		
		for (int j = 0; j < 6; j++)
		{
			if (statistic >= thresholds[j] && !actors[index].skills.Contains((skill)((int)offset+j)))
			{
			actors[index].skills.Add((skill)((int)offset+j));
			}
		}
		
		offset+=7;
		
		
		// Vestiges go here
		
		if (actors[index].intelligence == 0)
		{
			// Only actors with intelligence 0 get a background skill. Guilty actors get one chosen
			// by crime name, inserted at the front of the list, and crimes not listed get none.
			// Innocent actors get Innocent.
			if (actors[index].guilt)
			{
				switch (actors[index].crime)
				{
				case "Murderer":
				case "Assaulter":
				case "Rioter":
				if (!actors[index].skills.Contains(skill.Violent))
				{
				actors[index].skills.Insert(0,skill.Violent);
				}
				break;
				case "Thief":
				case "Bandit":
				case "Racketeer":
				case "Profiteer":
				
				if (!actors[index].skills.Contains(skill.Frugal))
				{
				actors[index].skills.Insert(0,skill.Frugal);
				}
				break;
				case "Heretic":
				case "Apostate":
				case "Blasphemer":
				case "Desecrator":
				if (!actors[index].skills.Contains(skill.Godless))
				{
				actors[index].skills.Insert(0,skill.Godless);
				}
				break;
				case "Miscegenator":
				case "Indecent":
				case "Buggerer":
				if (!actors[index].skills.Contains(skill.Impassioned))
				{
				actors[index].skills.Insert(0,skill.Impassioned);
				}
				break;
				case "Conspirator":
				case "Traitor":
				case "Deserter":
				case "Vandal":
				if (!actors[index].skills.Contains(skill.Detached))
				{
				actors[index].skills.Insert(0,skill.Detached);
				}
				break;
				case "Fraudster":
				case "Blackmailer":
				case "Forger":
				case "Quack":
				if (!actors[index].skills.Contains(skill.Opportunist))
				{
				actors[index].skills.Insert(0,skill.Opportunist);
				}
				break;
				case "Rapist":
				case "Kidnapper":
				case "Slaver":
				if (!actors[index].skills.Contains(skill.Heartless))
				{
				actors[index].skills.Insert(0,skill.Heartless);
				}
				break;
				case "Arsonist":
				case "Maledicus":
				case "Necromancer":
				case "Cannibal":
				if (!actors[index].skills.Contains(skill.Touched))
				{
				actors[index].skills.Insert(0,skill.Touched);
				}
				break;
				}
			}
			else
			{
				if (!actors[index].skills.Contains(skill.Innocent))
				{
				actors[index].skills.Insert(0,skill.Innocent);
				}
			}
		}
		
	// MAXHP
		if (actors[index].skills.Contains(skill.Longevity))
		{
		// HPMax is changed in place rather than rebuilt, so repeated calls compound. The order
		// matters: level bonuses are added first, then the Robust, Leviathan and Fragile
		// multipliers truncate in turn. After that come Boss, the +15 for actor 0, and finally
		// Helpless forcing 1. For example, 20 HP at level 4 with Healthy and Robust gives 24 and
		// then 36.
		actors[index].HPMax += (int)actors[index].level;
		}

		if (actors[index].skills.Contains(skill.Healthy))
		{
		actors[index].HPMax += (int)actors[index].level;
		}

		if (actors[index].skills.Contains(skill.Innocent))
		{
		actors[index].HPMax += (int)actors[index].level;
		}

		if (actors[index].skills.Contains(skill.Robust))
		{
		actors[index].HPMax = (int)(actors[index].HPMax * 1.5f);
		}

		if (actors[index].skills.Contains(skill.Leviathan))
		{
		actors[index].HPMax = (int)(actors[index].HPMax * 3f);
		}

		if (actors[index].skills.Contains(skill.Fragile))
		{
		actors[index].HPMax = (int)(actors[index].HPMax * 0.5f);
		}

		if (actors[index].skills.Contains(skill.Boss))
		{
		actors[index].HPMax = (int)(actors[index].HPMax + (10f * actors[index].level));
		}

		if (index == 0)
		{
		actors[index].HPMax += 15;
		}

		if (actors[index].skills.Contains(skill.Helpless))
		{
		actors[index].HPMax = 1;
		}

		// HP is refilled to the new maximum, so this call also fully heals.
		actors[index].HP = actors[index].HPMax;
		

	// baseCarry
		
		actors[index].baseCarry = 2;

		if (actors[index].skills.Contains(skill.Mule))
		{
		// Carry starts at 2 and gains one each for Mule, Extra Pockets and Magic Bag. `useCarry`
		// copies it before PackMule forces both values to 5.
		actors[index].baseCarry +=1;
		}

		if (actors[index].skills.Contains(skill.ExtraPockets))
		{
		actors[index].baseCarry +=1;
		}

		if (actors[index].skills.Contains(skill.MagicBag))
		{
		actors[index].baseCarry +=1;
		}

		actors[index].useCarry = actors[index].baseCarry;

		if (actors[index].skills.Contains(skill.PackMule))
		{
		actors[index].baseCarry = 5;
		actors[index].useCarry = 5;
		}
		actors[index].baseCarry = Mathf.Clamp(actors[index].baseCarry, 2,5);
		
	// find baseMove
		
		if (actors[index].skills.Contains(skill.Fleet))
		{
		// Fleet increments the stored `baseMove`, so each call adds one more.
		actors[index].baseMove++;
		}
		
		actors[index].useMove = actors[index].baseMove;

		if (actors[index].skills.Contains(skill.Lambent))
		{
		// Lambent replaces the roster light with mid-grey at range 9.
		actors[index].lightColor = (Color32)new Color(0.5f, 0.5f, 0.5f);
		actors[index].lightRange = 9;
		}
	}

	// generic button handler, logs the click.
	public void ButtonHandler(tk2dUIItem u)
	{
		// Only logs; it changes no state.
		Debug.Log("Button Click");
	}
	
	// handle button events for buying this when we come from the shop panel class.
	public void ButtonHandler_BuyItem(tk2dUIItem u)
	{
		// prevent ifem taking if we already have an item in our hand
		if (ItemFloatingScript.thisItem.name == string.Empty)
		{
		// The button object's name must be an integer slot index into the shop actor's bound
		// items.
		int index = int.Parse(u.gameObject.name);
		string thisItem = actors[shop.actorIndex].boundItems[index];
		item tempItem = GetItem(thisItem);
		Point posS = actors[whoseTurn].position;
		gaudio.PlaySFX(10, 0.6f, 1f, 0.2f, 0, 1);
		
		if (ItemFloatingScript.thisItem.name == string.Empty)
		{
		ItemFloatingScript.thisItem = tempItem;
		ItemFloatingScript.thisSprite.SetSprite(tempItem.index);
		}
		else
		{
		DropItem(tempItem,posS);
		}
		
		// Any service provider with crime Arbiter, Auditor or Debutante gives a 20% discount
		// inside a stronghold, so a price of 50 becomes 40.
		int price = GetItemPrice(thisItem);
		bool lo = false;
		foreach(SavedHero s in Paging.page.serviceProviders)
		{
		if (s.crime == "Arbiter" || s.crime == "Auditor" || s.crime == "Debutante"){lo = true;}
		}
		if (lo && isStronghold)
		{
		price = (int)(price * 0.8f);
		}

		
		Paging.page.Money -= price;
		
		// Re-evaluates all eight shop slots against the new balance. Filled slots the player can
		// no longer afford are greyed, with their button text hidden and input disabled, and
		// affordable slots are restored.
		for (int i = 0; i < 8; i++)
		{
	
			if (!Gmath.StringIsEmpty(shop.merch[i].name))
			{
			if (Paging.page.Money < shop.merch[i].price)
			{
				
				
				shop.merch[i].nameLabel.color = Color.grey;
				shop.merch[i].priceLabel.color = Color.grey;

				shop.merch[i].button.GetComponentInChildren<TextMesh>().renderer.enabled = false;
				shop.merch[i].button.GetComponent<tk2dUIItem>().enabled = false;

			}
			else
			{
				shop.merch[i].nameLabel.color = Color.white;
				shop.merch[i].priceLabel.color = Color.white;
				shop.merch[i].button.GetComponentInChildren<TextMesh>().renderer.enabled = true;
				shop.merch[i].button.GetComponent<tk2dUIItem>().enabled = true;
			}
			}
		}
		}
		else AddFloatingText("Hands Full!", actors[whoseTurn].position, Color.white,1,1f,-20);
	
	}
}
