using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// J21 (trade with a merchant, a locksmith and a blacksmith) and J28 (run the stronghold) in
/// MapExplore, on a small map written in the prepare step with the game's own saved types.
/// </summary>
public class TradeTests
{
	private const string Map = "Trade Post";

	// The trade post: a walled room, the party starting at (12,12) with the merchant east, the
	// locksmith west and the blacksmith south of it, and sleeping spots along the far wall.
	private static void TradePost(string dir, bool stronghold)
	{
		List<item> catalogue = (List<item>)EasySerializer.DeserializeObjectFromFile(Path.Combine(dir, "CATALOGUE/cat.bbc"));
		item knife = new item();
		knife.name = "Worn Knife";
		knife.index = 2;
		knife.slot = itemSlot.Weapon;
		item dagger = new item();
		dagger.name = "Dagger";
		dagger.index = 3;
		dagger.slot = itemSlot.Weapon;
		catalogue.Add(knife);
		catalogue.Add(dagger);
		EasySerializer.SerializeObjectToFile(catalogue, Path.Combine(dir, "CATALOGUE/cat.bbc"));

		Sheet(dir, "Guard", "Mercer", 4, "Healing Potion", "Stale Bread");
		Sheet(dir, "Guard", "Lockwood", 7);
		Sheet(dir, "Guard", "Smithy", 9);

		ushort[,] floor = new ushort[160, 160];
		ushort[,] solid = new ushort[160, 160];
		ushort[,] special = new ushort[160, 160];
		for (int x = 9; x <= 17; x++)
		{
			for (int y = 9; y <= 17; y++)
			{
				floor[x, y] = 1;
				if (x == 9 || x == 17 || y == 9 || y == 17)
				{
					solid[x, y] = 1;
				}
			}
		}
		for (int i = 0; i < 6; i++)
		{
			special[10 + i, 16] = (ushort)(201 + i);
		}
		SaveData map = new SaveData();
		map.properName = Map;
		map.floorData = floor;
		map.solidData = solid;
		map.specialData = special;
		map.attendee = new string[160, 160];
		map.attendee[13, 12] = "Mercer";
		map.attendee[11, 12] = "Lockwood";
		map.attendee[12, 13] = "Smithy";
		map.lightR = map.lightG = map.lightB = 1;
		map.eventsList = new List<EventData>();
		map.floatingList = new List<FloatingItem>();
		map.doorSwitchList = new List<EventBinding>();
		map.startX = 12;
		map.startY = 12;
		EasySerializer.SerializeObjectToFile(map, Path.Combine(dir, "MAPS/" + Map + ".bbm"));

		List<DungeonDescription> codex = (List<DungeonDescription>)EasySerializer.DeserializeObjectFromFile(Path.Combine(dir, "Core/WDCodex.bbw"));
		DungeonDescription den = new DungeonDescription();
		den.name = Map;
		den.capacity = 6;
		den.averageDistance = 3;
		codex.Add(den);
		EasySerializer.SerializeObjectToFile(codex, Path.Combine(dir, "Core/WDCodex.bbw"));

		Paging.page = new Progress();
		Paging.page.party = new string[] { "Greave", "Moria", string.Empty, string.Empty };
		foreach (string name in new[] { "Greave", "Moria" })
		{
			SavedHero hero = new SavedHero();
			hero.name = name;
			hero.crime = "Rescuer";
			hero.level = 1;
			if (name == "Greave")
			{
				hero.inventory = new List<string> { "Worn Knife", "Worn Knife", "Stale Bread" };
			}
			Paging.page.heroes.Add(hero);
			Paging.page.playedHeroes.Add(name);
		}
		Paging.page.location = Map;
		Paging.page.Money = 150;
		if (stronghold)
		{
			LocationPagingData place = new LocationPagingData();
			place.name = Map;
			place.status = 3;
			Paging.page.locationState.Add(place);
		}
	}

	// An NPC sheet copied from a shipped one, with its behaviour code and bound wares.
	private static void Sheet(string dir, string from, string name, int behaviour, params string[] wares)
	{
		NPC sheet = (NPC)EasySerializer.DeserializeObjectFromFile(Path.Combine(dir, "NPCRoster/Lukatt " + from + ".npc"));
		sheet.cBehaviour = behaviour;
		sheet.boundItems = new string[8];
		for (int i = 0; i < 8; i++)
		{
			sheet.boundItems[i] = i < wares.Length ? wares[i] : string.Empty;
		}
		EasySerializer.SerializeObjectToFile(sheet, Path.Combine(dir, "NPCRoster/" + name + ".npc"));
	}

	private static Session Post(bool stronghold = false)
	{
		Session s = new Session(prepare: dir => TradePost(dir, stronghold), scene: "MapExplore");
		s.Run("wait 2");
		return s;
	}

	// The pointer over a map tile, from where the camera is now (the inverse of MapExplore's cursor rule).
	private static string Tile(int x, int y)
	{
		Vector3 c = Camera.main.transform.position;
		float wx = 40 * (x - y);
		float wy = 20 * (x + y) + 20;
		return "mouse " + (int)(wx - c.x + Screen.width / 2) + " " + (int)(c.y + Screen.height / 2 - wy);
	}

	// Right-clicks the trader on a tile, then Chat and Trade.
	private static string Trade(Session s, int x, int y)
	{
		s.Run(Tile(x, y), "click right", "wait 1", "press Chat", "wait 1", "press Trade", "wait 1");
		return s.Run("show");
	}

	private static MapExplore Explore()
	{
		return Engine.Objects.Select(o => o.GetComponent<MapExplore>()).First(m => m != null);
	}

	private static T Field<T>(string name)
	{
		return (T)typeof(MapExplore).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Explore());
	}

	// The pointer over a HUD or panel object.
	private static string Over(Component c)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(c.transform.position);
		return "mouse " + (int)p.x + " " + (int)p.y;
	}

	[Fact]
	public void Scratch2()
	{
		using (Session s = Post())
		{
			Paging.page.Money = 1200;
			string o = Trade(s, 11, 12);
			o += s.Run("press 0", "wait 1", "show");
			o += "MONEY " + Paging.page.Money + " KEYS " + Paging.page.kNor + Paging.page.kRar + Paging.page.kPre + "\n";
			o += s.Run("press 1", "wait 1");
			o += "MONEY " + Paging.page.Money + " KEYS " + Paging.page.kNor + Paging.page.kRar + Paging.page.kPre + "\n";
			o += s.Run("press Done", "wait 1", "press Okay", "wait 1", "show");
			if (GameObject.Find("LookupScript") == null) new GameObject("LookupScript").AddComponent<LookupScript>();
			o += "RECIPES " + LookupScript.recipes.Count + "\n";
			statblock hud = Field<statblock[]>("sb")[0];
			o += "PACK " + string.Join(",", Field<List<actor>>("actors")[0].pack.Select(p => p.name)) + "\n";
			o += Trade(s, 12, 13);
			ItemSlotScript[] smith = Field<ItemSlotScript[]>("smith");
			o += s.Run(Over(hud.itemPanels[0]), "click", "wait 0.2", Over(smith[0]), "click", "wait 0.2", Over(hud.itemPanels[1]), "click", "wait 0.2", Over(smith[1]), "click", "wait 0.5", "show");
			o += "SMITH " + smith[0].thisItem.name + "," + smith[1].thisItem.name + " HAND " + ItemFloatingScript.thisItem.name + "\n";
			o += s.Run("press Combine", "wait 1", "show");
			o += "SMITH " + smith[0].thisItem.name + "," + smith[1].thisItem.name + " HAND " + ItemFloatingScript.thisItem.name + "\n";
			o += s.Run(Over(hud.itemPanels[0]), "click", "wait 0.2", Over(hud.itemPanels[2]), "click", "wait 0.2", Over(smith[0]), "click", "wait 0.2");
			o += s.Run(Over(hud.itemPanels[0]), "click", "wait 0.2", Over(smith[1]), "click", "wait 0.5", "press Combine", "wait 0.5", "show");
			o += "SMITH " + smith[0].thisItem.name + "," + smith[1].thisItem.name + " HAND " + ItemFloatingScript.thisItem.name + "\n";
			o += s.Run("press Done", "wait 1", "show");
			o += "FLOOR " + string.Join(",", MapExplore.activeFile.floatingList.Select(f => f.thisItem.name + "@" + f.position.x + "," + f.position.y)) + "\n";
			o += "PACK " + string.Join(",", Field<List<actor>>("actors")[0].pack.Select(p => p.name)) + "\n";
			System.IO.File.WriteAllText("/tmp/trade-scratch3.txt", o);
		}
	}

	[Fact]
	public void Scratch()
	{
		using (Session s = Post())
		{
			var traces = new List<string>();
			System.AppDomain.CurrentDomain.FirstChanceException += (a, e) => { if (e.Exception is System.IndexOutOfRangeException && traces.Count < 3) traces.Add(System.Environment.StackTrace); };
			string o = Trade(s, 13, 12);
			o += s.Run("press 0", "wait 1", "show");
			o += "MONEY " + Paging.page.Money + " HAND " + ItemFloatingScript.thisItem.name + "\n";
			o += s.Run("press 1", "wait 1", "show");
			o += "MONEY " + Paging.page.Money + " HAND " + ItemFloatingScript.thisItem.name + "\n";
			o += s.Run("press 1", "wait 1", "show");
			o += "MONEY " + Paging.page.Money + " HAND " + ItemFloatingScript.thisItem.name + "\n";
			o += s.Run(Over(Field<statblock[]>("sb")[0].itemPanels[0]), "click", "wait 1");
			o += "PACK " + string.Join(",", Field<List<actor>>("actors")[0].pack.Select(p => p.name)) + " HAND " + ItemFloatingScript.thisItem.name + "\n";
			o += s.Run("press Done", "wait 1", "show", "press Okay", "wait 1", "show");
			System.IO.File.WriteAllText("/tmp/trade-scratch2.txt", o + string.Join("\n----\n", traces));
			System.IO.File.WriteAllText("/tmp/trade-scratch.txt", s.Out);
		}
	}
}
