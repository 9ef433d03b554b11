using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Trade with a merchant, a locksmith and a blacksmith, and running the stronghold, in
/// MapExplore, on a small map written in the prepare step with the game's own saved types.
/// </summary>
public class TradeTests
{
	private const string Map = "Trade Post";

	// The trade post: a walled room, the party starting at (12,12) with the shipped merchant east,
	// locksmith west and blacksmith south of it, and sleeping spots along the far wall.
	private static void TradePost(string dir, bool stronghold)
	{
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
			hero.attack = hero.defense = hero.utility = hero.force = hero.guile = hero.magic = 20;
			hero.inventory = name == "Greave" ? new List<string> { "Worn Knife", "Worn Knife" } : new List<string> { "Stale Bread", string.Empty };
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
			foreach (string crime in new[] { "Provisioner", "Porter" })
			{
				SavedHero provider = new SavedHero();
				provider.name = crime + " Jo";
				provider.crime = crime;
				provider.level = 1;
				Paging.page.serviceProviders.Add(provider);
			}
			Paging.page.stash[0] = "Stale Bread";
		}
	}

	private static Session Post(bool stronghold = false)
	{
		Session s = new Session(prepare: dir => TradePost(dir, stronghold), scene: "MapExplore");
		s.Run("wait 2");
		return s;
	}

	// Right-clicks the trader on a tile, then Chat and Trade.
	private static string Trade(Session s, int x, int y)
	{
		s.Run(Session.Tile(x, y), "click right", "wait 1", "press Chat", "wait 1", "press Trade", "wait 1");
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

	// The pack slot of a hero's HUD block.
	private static ItemSlotScript Pack(int hero, int slot)
	{
		return Field<statblock[]>("sb")[hero].itemPanels[slot].GetComponent<ItemSlotScript>();
	}

	private static ItemSlotScript Slot(string array, int i)
	{
		return Field<ItemSlotScript[]>(array)[i];
	}

	[Fact]
	public void MerchantSellsIntoThePackAndClosesToTheMap()
	{
		using (Session s = Post())
		{
			string panel = Trade(s, 13, 12);
			Assert.Contains("\"Mercer\"", panel);
			Assert.Contains("\"Healing Potion\"", panel);
			Assert.Contains("\"121$\"", panel);
			Assert.Contains("\"Stale Bread\"", panel);
			Assert.Contains("\"23$\"", panel);

			s.Run("press 1", "wait 0.5");
			Assert.Equal(127, Paging.page.Money);
			Assert.Equal("Stale Bread", ItemFloatingScript.thisItem.name);
			s.Run(Session.Over(Pack(1, 1)), "click", "wait 0.5");
			Assert.Equal("Stale Bread", Field<List<actor>>("actors")[1].pack[1].name);

			string map = s.Run("press Done", "wait 1", "press Okay", "wait 1", "show");
			Assert.DoesNotContain("\"Buy\"", map);
			Assert.Contains("\"127$\"", map);
			Assert.False(Field<bool>("suspend"));
		}
	}

	[Fact]
	public void ShopRefusesWithoutMoneyOrRoom()
	{
		using (Session s = Post())
		{
			Trade(s, 13, 12);
			s.Run("press 0", "wait 0.5");
			Assert.Equal(29, Paging.page.Money);
			Assert.Equal("Healing Potion", ItemFloatingScript.thisItem.name);
			// 29$ left: the potion's Buy is greyed out and does nothing.
			s.Run("press 0", "wait 0.5");
			Assert.Equal(29, Paging.page.Money);
			// The bread is affordable, but the hand still holds the potion.
			string full = s.Run("press 1", "wait 0.2", "show");
			Assert.Contains("Hands Full!", full);
			Assert.Equal(29, Paging.page.Money);
			Assert.Equal("Healing Potion", ItemFloatingScript.thisItem.name);
		}
	}

	[Fact]
	public void LocksmithSellsKeysItCanBePaidFor()
	{
		using (Session s = Post())
		{
			Paging.page.Money = 1200;
			string panel = Trade(s, 11, 12);
			Assert.Contains("\"Normal Key\"", panel);
			Assert.Contains("\"Rare Key\"", panel);
			Assert.Contains("\"1000$\"", panel);
			s.Run("press 0", "wait 0.5");
			Assert.Equal(1, Paging.page.kNor);
			Assert.Equal(700, Paging.page.Money);
			// A rare key costs 1000: refused.
			s.Run("press 1", "wait 0.5");
			Assert.Equal(0, Paging.page.kRar);
			Assert.Equal(700, Paging.page.Money);
			string map = s.Run("press Done", "wait 1", "press Okay", "wait 1", "show");
			Assert.DoesNotContain("\"Normal Key\"", map);
		}
	}

	[Fact]
	public void BlacksmithCombinesByRecipeAndRefusesOtherPairs()
	{
		using (Session s = Post())
		{
			Assert.Contains("\"Forge\"", Trade(s, 12, 13));
			s.Run(Session.Over(Pack(0, 0)), "click", "wait 0.2", Session.Over(Slot("smith", 0)), "click", "wait 0.2");
			s.Run(Session.Over(Pack(0, 1)), "click", "wait 0.2", Session.Over(Slot("smith", 1)), "click", "wait 0.5");
			Assert.Contains("\"Worn Knife\"", s.Run("show"));
			s.Run("press Combine", "wait 0.5");
			Assert.Equal("Dagger", ItemFloatingScript.thisItem.name);
			Assert.Equal(string.Empty, Slot("smith", 0).thisItem.name);

			// A dagger and a loaf of bread make nothing.
			s.Run(Session.Over(Slot("smith", 0)), "click", "wait 0.2", Session.Over(Pack(1, 0)), "click", "wait 0.2", Session.Over(Slot("smith", 1)), "click", "wait 0.5");
			string refused = s.Run("press Combine", "wait 0.2", "show");
			Assert.Contains("Unsuccessful", refused);
			Assert.Equal("Dagger", Slot("smith", 0).thisItem.name);
			Assert.Equal("Stale Bread", Slot("smith", 1).thisItem.name);

			// Done leaves what is still on the forge at the leader's feet.
			s.Run("press Done", "wait 1", "press Okay", "wait 1");
			Assert.Contains(MapExplore.activeFile.floatingList, f => f.thisItem.name == "Dagger" && f.position.Equals(new Point(12, 12)));
			Assert.Contains(MapExplore.activeFile.floatingList, f => f.thisItem.name == "Stale Bread");
		}
	}

	[Fact]
	public void StrongholdManagementHiresAndCancelsServices()
	{
		using (Session s = Post(true))
		{
			string manage = s.Run("key C", "wait 1", "show");
			foreach (string label in new[] { "Manpower", "Upkeep", "Surplus", "Capacity", "Vacancy", "Potential Services", "Quartermaster\\nMax 1", "None" })
			{
				Assert.Contains("\"" + label + "\"", manage);
			}
			// Quartermaster and Porter hired; the greyed Quartermaster leaves the press to the
			// hired one, which cancels it.
			s.Run("press servicepanel0", "wait 0.5", "press servicepanel5", "wait 0.5");
			Assert.Contains("\"Porter\\n400\"", s.Run("show"));
			s.Run("press servicepanel0", "wait 0.5", "key C", "wait 1");
			Assert.Equal(new[] { "Porter" }, Paging.page.selectedServices);
			Assert.DoesNotContain("\"Manpower\"", s.Run("show"));
		}
	}

	[Fact]
	public void ChosenServicesAreHiredOnTheReturnAfterExperience()
	{
		// Quartermaster and porter chosen, none hired yet; the band comes back from an area that gave experience.
		using (Session s = new Session(prepare: dir =>
		{
			TradePost(dir, true);
			Paging.page.serviceProviders.Clear();
			Paging.page.selectedServices.Add("Quartermaster");
			Paging.page.selectedServices.Add("Porter");
			Paging.page.stage = true;
		}, scene: "MapExplore"))
		{
			string inventory = s.Run("wait 2", "key F", "wait 1", "show");
			Assert.Contains(Paging.page.serviceProviders[0].crime, new[] { "Denmother", "Barkeep", "Provisioner" });
			Assert.Contains(Paging.page.serviceProviders[1].crime, new[] { "Lug", "Porter", "Courier", "Manservant", "Aide", "Strongman" });
			foreach (string label in new[] { "Quartermaster", "Try to Sell", "Porter" })
			{
				Assert.Contains("\"" + label + "\"", inventory);
			}
			Assert.False(Paging.page.stage);
		}
	}

	[Fact]
	public void ABandLargerThanTheCampDropsItsServicesAndStillLoads()
	{
		// Eight heroes come back to a camp of six sleeping spots with a porter chosen.
		using (Session s = new Session(prepare: dir =>
		{
			TradePost(dir, true);
			for (int i = 0; i < 6; i++)
			{
				Paging.page.heroes.Add(new SavedHero { name = "Hand " + i, crime = "Rescuer", level = 1 });
			}
			Paging.page.selectedServices.Add("Porter");
			Paging.page.stage = true;
		}, scene: "MapExplore"))
		{
			Assert.Contains("text \"Greave - ", s.Run("wait 2", "show"));
			Assert.Empty(Paging.page.selectedServices);
			Assert.DoesNotContain("Exception", s.Out);
		}
	}

	[Fact]
	public void StrongholdInventoryMovesItemsBetweenStashQuartermasterSaleAndPorter()
	{
		using (Session s = Post(true))
		{
			string inventory = s.Run("key F", "wait 1", "show");
			foreach (string label in new[] { "Stash", "Quartermaster", "Try to Sell", "Porter" })
			{
				Assert.Contains("\"" + label + "\"", inventory);
			}
			// Left click picks the left hero, right click the right one.
			tk2dSprite[] people = Field<tk2dSprite[]>("peopleSlice");
			s.Run(Session.Over(people[0]), "click", "wait 0.5", Session.Over(people[1]), "click right", "wait 0.5");
			Assert.Equal("Greave", Field<TextMesh>("LSLabel").text);
			Assert.Equal("Moria", Field<TextMesh>("RSLabel").text);
			Assert.Equal("Worn Knife", Slot("itemCache", 3).thisItem.name);

			// The stash loaf dragged to the quartermaster.
			s.Run(Session.Over(Slot("stash", 0)), "down", "wait 0.2", Session.Over(Slot("qm", 0)), "up", "wait 0.2");
			// A knife taken from Greave's pack (the pack is laid out again as it leaves) and put
			// up for sale; the other one given to the porter.
			s.Run(Session.Over(Slot("itemCache", 3)), "down", "wait 0.2", Session.Over(Slot("sale", 0)), "up", "click", "wait 0.2");
			s.Run(Session.Over(Slot("itemCache", 4)), "down", "wait 0.2", Session.Over(Slot("porterInventory", 0)), "up", "click", "wait 0.2");
			s.Run("key F", "wait 1");
			Assert.Equal(string.Empty, Paging.page.stash[0]);
			Assert.Equal("Stale Bread", Paging.page.qm[0]);
			Assert.Equal("Worn Knife", Paging.page.sale[0]);
			Assert.Equal("Worn Knife", Paging.page.porterInventory[0]);
			Assert.DoesNotContain("Worn Knife", Paging.page.heroes[0].inventory);
		}
	}
}
