using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Encounters in MapExplore on Lukatt Road (a room with the Lukatt Guard in
/// sight of the start), after a new game with the player "Ash" and the rescuer Greave.
/// </summary>
public class CombatTests
{
	// What a new game leaves behind: the player's Roster portrait and the heroes in Paging.page.
	private static void NewGame(string dir, params string[] party)
	{
		Session.Ash(dir);

		Paging.page = new Progress();
		Paging.page.party = new string[] { "Ash", string.Empty, string.Empty, string.Empty };
		foreach (string name in party)
		{
			SavedHero hero = new SavedHero();
			hero.name = name;
			hero.level = 1;
			hero.crime = "Rescuer";
			if (name == "Ash")
			{
				hero.crime = "Thief";
				hero.attack = hero.defense = hero.utility = hero.force = hero.guile = hero.magic = 3;
			}
			Paging.page.heroes.Add(hero);
			Paging.page.playedHeroes.Add(name);
		}
		if (party.Length > 1)
		{
			Paging.page.party[1] = party[1];
		}
		Paging.page.location = "Lukatt Road";
	}

	// Lukatt Road as the shipped file has it, with the change a test needs.
	private static void EditMap(string dir, System.Action<SaveData> edit)
	{
		string path = Path.Combine(dir, "MAPS/Lukatt Road.bbm");
		SaveData map = (SaveData)EasySerializer.DeserializeObjectFromFile(path);
		edit(map);
		EasySerializer.SerializeObjectToFile(map, path);
	}

	private static Session Road(System.Action<string> prepare)
	{
		Session s = new Session(prepare: prepare, scene: "MapExplore");
		s.Run("frames 1");
		// The guard is the slowest in the queue, so the heroes open each round.
		foreach (actor a in Actors().Skip(4))
		{
			a.guile = 1;
		}
		s.Run("wait 1");
		return s;
	}

	private static MapExplore Explore()
	{
		return Engine.Objects.Select(o => o.GetComponent<MapExplore>()).FirstOrDefault(m => m != null);
	}

	private static T Field<T>(string name)
	{
		return (T)typeof(MapExplore).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Explore());
	}

	private static object Call(string method, params object[] args)
	{
		return typeof(MapExplore).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Explore(), args);
	}

	private static List<actor> Actors()
	{
		return Field<List<actor>>("actors");
	}

	private static actor Guard()
	{
		return Actors().Skip(4).FirstOrDefault(a => a.name == "Lukatt Guard");
	}

	private static string RightClick(Session s, Point p)
	{
		// The camera glides after whoever acts; the pointer follows until it settles.
		string at = string.Empty;
		for (int i = 0; i < 60 && at != Session.Tile(p.x, p.y); i++)
		{
			at = Session.Tile(p.x, p.y);
			s.Run(at, "frames 3");
		}
		return s.Run("click right", "wait 2");
	}

	// Plays on, while the combat lasts, until a hero holds the turn and the game waits for input.
	private static int HeroTurn(Session s)
	{
		for (int i = 0; i < 40 && Explore() != null && Field<bool>("turnBase") && !(Field<bool>("ready") && Field<int>("whoseTurn") < 4); i++)
		{
			s.Run("wait 0.5");
		}
		return Explore() == null ? -1 : Field<int>("whoseTurn");
	}

	// The game asks for a clear line both ways before an attack.
	private static bool InSight(Point a, Point b)
	{
		return (bool)Call("ClearPathBetween", a, b, false) && (bool)Call("ClearPathBetween", b, a, false);
	}

	// Heroes out of the guard's reach (or with a bandmate in the line) wait on their own tile
	// until one stands beside it.
	private static int HeroBesideTheGuard(Session s)
	{
		int h = HeroTurn(s);
		while ((int)Gmath.Hyp(Actors()[h].position, Guard().position) > 1 || !InSight(Actors()[h].position, Guard().position))
		{
			RightClick(s, Actors()[h].position);
			h = HeroTurn(s);
		}
		return h;
	}

	[Fact]
	public void FightBlastWaitRecklessAndTheKill()
	{
		using (Session s = Road(dir => NewGame(dir, "Ash", "Greave")))
		{
			// The guard saw the party: combat, a queue panel for each of the three.
			Assert.True(Field<bool>("turnBase"));
			Assert.Equal(3, Engine.Objects.Count(o => o.name == "QP"));

			// Greave, a caster now, blasts the guard from afar; the turn goes on to Ash.
			int h = HeroTurn(s);
			Assert.Equal(1, h);
			Actors()[1].skills.Add(skill.Arcus);
			int hp = Guard().HP;
			string blast = RightClick(s, Guard().position) + s.Run("show");
			Assert.True(Guard().HP < hp || blast.Contains("Ward") || blast.Contains("Miss"));
			Assert.Contains(1, Field<List<int>>("FinishedRoster"));

			// Ash waits on his own tile and takes a defensive stance; the guard's turn follows.
			Assert.Equal(0, HeroTurn(s));
			Point from = Guard().position;
			RightClick(s, Actors()[0].position);
			Assert.Contains(Actors()[0].conditions, c => c.thisCondition == condition.Defense);

			// The guard's AI walks it up to the party.
			HeroTurn(s);
			Assert.NotEqual(from, Guard().position);

			// A reckless (Shift) attack sends the hero to the back of the queue for another action.
			h = HeroBesideTheGuard(s);
			Assert.Contains("Reckless", s.Run("keydown LeftShift", "frames 2", "show"));
			RightClick(s, Guard().position);
			s.Run("keyup LeftShift", "frames 2");
			Assert.True(Actors()[h].risk > 0);
			Assert.Contains(h, Field<List<int>>("ActiveRoster"));

			// The last blow: the guard drops its shiv, the XP bonus grows and combat ends.
			Guard().HP = 1;
			h = HeroBesideTheGuard(s);
			Point fell = Guard().position;
			RightClick(s, fell);
			s.Run("wait 2");
			Assert.Null(Guard());
			Assert.Equal(1, Paging.page.enemiesKilled);
			Assert.Contains(MapExplore.activeFile.floatingList, f => f.thisItem.name == "Rusty Shiv" && f.position.Equals(fell));
			Assert.True(Explore().XPBonus >= 0.1f);
			Assert.False(Field<bool>("turnBase"));
			Assert.Equal(0, Engine.Objects.Count(o => o.name == "QP"));
			Assert.DoesNotContain("Exception", s.Out);
		}
	}

	[Fact]
	public void TheLeaderDiesAndTheGameIsOver()
	{
		using (Session s = Road(dir => NewGame(dir, "Ash")))
		{
			Actors()[0].HP = 1;
			// Ash stands his ground until the guard's blow lands.
			for (int i = 0; i < 12 && HeroTurn(s) == 0; i++)
			{
				RightClick(s, Actors()[0].position);
			}
			Assert.Contains("[scene] GameOver", s.Out);
			Assert.True(File.Exists(s.File("Temp/GOS.png")));
			Assert.True(Paging.page.heroes.Single(h => h.name == "Ash").incapacitated);
			Assert.DoesNotContain("Exception", s.Out);
		}
	}

	[Fact]
	public void AHesitantEnemyIsReleasedOrRecruited()
	{
		// A second guard, the deserter, stands in the room as well.
		using (Session s = Road(dir =>
		{
			NewGame(dir, "Ash", "Greave");
			File.Copy(Path.Combine(dir, "NPCRoster/Lukatt Guard.npc"), Path.Combine(dir, "NPCRoster/Lukatt Deserter.npc"));
			EditMap(dir, map => map.attendee[15, 13] = "Lukatt Deserter");
		}))
		{
			// Hesitant, as the AI leaves a beaten enemy; guards and heroes are intelligent and can talk.
			actor deserter = Actors().Single(a => a.name == "Lukatt Deserter");
			Call("AddCondition", deserter, condition.Hesitant);
			HeroTurn(s);
			string intro = RightClick(s, deserter.position) + s.Run("show");
			Assert.Contains("You will not take me back to that cell.", intro);
			Assert.Contains("Negotiate", intro);
			Assert.Contains("Go, then.", s.Run("press Release", "wait 1", "show"));
			s.Run("press Okay", "wait 2");
			Assert.DoesNotContain(Actors(), a => a.name == "Lukatt Deserter");
			Assert.Equal(1, Paging.page.enemiesSpared);

			// The guard is offered ransom or recruitment; recruited, it joins the band.
			for (int i = 0; i < 10 && Guard() != null; i++)
			{
				int h = HeroTurn(s);
				if (!(bool)Call("ClearPathBetween", Guard().position, Actors()[h].position, false))
				{
					RightClick(s, Actors()[h].position);
					continue;
				}
				Call("AddCondition", Guard(), condition.Hesitant);
				RightClick(s, Guard().position);
				string offer = s.Run("press Negotiate", "wait 1", "show");
				Assert.Contains("Ransom", offer);
				string answer = s.Run("press Recruit", "wait 1", "show");
				s.Run("press Okay", "wait 1", "press Join Now", "wait 2");
				Assert.True(answer.Contains("Fine. I will follow you.") == (Guard() == null));
			}
			Assert.Contains(Paging.page.heroes, h => h.name == "Lukatt Guard");
			Assert.Equal("Lukatt Guard", Actors()[2].name);
			Assert.DoesNotContain("Exception", s.Out);
		}
	}

	// Walks the leader up to the named actor (who may wander) and right-clicks it until it talks.
	private static string TalkTo(Session s, string name)
	{
		string talk = string.Empty;
		for (int i = 0; i < 8 && !Field<bool>("suspend"); i++)
		{
			Point p = Actors().Single(x => x.name == name).position;
			Point me = Actors()[0].position;
			if ((int)Gmath.Hyp(me, p) > 1)
			{
				Point beside = me.x != p.x ? new Point(p.x + System.Math.Sign(me.x - p.x), p.y) : new Point(p.x, p.y + System.Math.Sign(me.y - p.y));
				s.Run(Session.Tile(beside.x, beside.y), "click", "wait 3");
			}
			else
			{
				talk = RightClick(s, p) + s.Run("show");
			}
		}
		return talk;
	}

	[Fact]
	public void TamsinInTheMarketTalksAndJoinsTheBand()
	{
		using (Session s = Road(dir =>
		{
			NewGame(dir, "Ash", "Greave");
			Paging.page.location = "Lukatt Market";
		}))
		{
			Assert.False(Field<bool>("turnBase"));
			Assert.Contains("Keep your voice down.", TalkTo(s, "Tamsin"));
			Assert.Contains("The guards sleep after the bell.", s.Run("press Chat", "wait 1", "show"));
			Assert.Contains("Take me with you?", s.Run("press Recruit", "wait 1", "show"));
			Assert.Contains("Lead the way.", s.Run("press Accept", "wait 1", "show"));
			s.Run("press Okay", "wait 1", "press Join Now", "wait 2");
			Assert.Contains(Paging.page.heroes, h => h.name == "Tamsin");
			Assert.Equal("Tamsin", Actors()[2].name);
			Assert.Contains("Tamsin - Deserter", s.Run("show"));
			Assert.Equal(0.1f, Explore().XPBonus, 3);
			Assert.DoesNotContain("Exception", s.Out);
		}
	}

	[Fact]
	public void LeavingTheMarketWithARecruitSellsWhatTheQuartermasterHolds()
	{
		// The stronghold's provisioner already hired, a potion put up for sale.
		using (Session s = Road(dir =>
		{
			NewGame(dir, "Ash", "Greave");
			Paging.page.location = "Lukatt Market";
			Paging.page.locationState.Add(new LocationPagingData { name = "Lukatt Market", level = 1, status = 1 });
			Paging.page.serviceProviders.Add(new SavedHero { name = "Can", crime = "Provisioner" });
			Paging.page.sale[0] = "Healing Potion";
		}))
		{
			TalkTo(s, "Hollis");
			s.Run("press Chat", "wait 1", "press Recruit", "wait 1", "press Accept", "wait 1", "press Okay", "wait 1", "press Join Now", "wait 2");
			Assert.Contains(Paging.page.heroes, h => h.name == "Hollis");
			foreach (int x in new[] { 13, 16 })
			{
				s.Run(Session.Tile(x, 12), "click", "wait 3");
			}
			string shown = RightClick(s, new Point(17, 12)) + s.Run("press Exit Area");
			for (int i = 0; i < 40 && !shown.Contains("[scene]"); i++)
			{
				shown += s.Run("wait 0.5", "show");
			}
			Assert.Contains("Can's sales efforts", shown);
			// A potion sells four times in five, for half its price.
			bool sold = shown.Contains("Healing Potion - Sold!\\n60$");
			Assert.True(sold || shown.Contains("Healing Potion - No Sale"));
			Assert.Equal(sold ? 60 : 0, Paging.page.Money);
			Assert.Equal(sold ? null : "Healing Potion", Paging.page.sale[0]);
		}
	}

	[Fact]
	public void ClearingLukattRoadGivesANewBandALevel()
	{
		// Entered from the world map, which records the place at the band's level.
		using (Session s = Road(dir =>
		{
			NewGame(dir, "Ash", "Greave");
			Paging.page.locationState.Add(new LocationPagingData { name = "Lukatt Road", level = 1, status = 1 });
		}))
		{
			// Every foe of the road, the guard and the footpads in the side rooms, falls as a blow kills it.
			List<actor> foes = Actors().Skip(4).Where(a => a.behavior >= 6 && a.behavior != 8).ToList();
			foreach (actor a in foes)
			{
				a.HP = 0;
			}
			while ((bool)Call("CheckForDeath"))
			{
			}
			Assert.Equal(7, Paging.page.enemiesKilled);
			// Held Delete skips walking every tile: the area is secured and the bonus grows by half.
			s.Run("wait 3", "hold Delete 3", "wait 2");
			Assert.InRange(Explore().XPBonus, 1.05f, 1.06f);
			// Six tiles a move: to the door in three.
			foreach (int x in new[] { 17, 23, 24 })
			{
				s.Run(Session.Tile(x, 12), "click", "wait 3");
			}
			string log = RightClick(s, new Point(25, 12)) + s.Run("press Exit Area");
			for (int i = 0; i < 20 && !log.Contains("[scene] LevelUp"); i++)
			{
				log += s.Run("wait 1");
			}
			Assert.Contains("Unspent : 1", s.Run("wait 2", "show"));
			Assert.All(Paging.page.heroes, h => Assert.Equal(2, (int)h.level));
		}
	}

	[Fact]
	public void ABandmateAtTheStrongholdTalksAndIsDismissed()
	{
		// Lukatt Road held as the band's stronghold, with three sleeping spots in place of its own.
		using (Session s = Road(dir =>
		{
			NewGame(dir, "Ash", "Greave", "Borgnina");
			Paging.page.heroes[2].trust = 1;
			LocationPagingData road = new LocationPagingData();
			road.name = "Lukatt Road";
			road.status = 3;
			Paging.page.locationState.Add(road);
			EditMap(dir, map =>
			{
				map.attendee[15, 11] = null;
				for (int x = 0; x < 160; x++)
				{
					for (int y = 0; y < 160; y++)
					{
						if (map.specialData[x, y] >= 200)
						{
							map.specialData[x, y] = 0;
						}
					}
				}
				map.specialData[12, 10] = 201;
				map.specialData[13, 12] = 202;
				map.specialData[12, 13] = 203;
			});
		}))
		{
			Assert.Equal(string.Empty, Paging.page.party[1]);
			Assert.Contains("What do you need?", TalkTo(s, "Borgnina"));
			// The chat with a trusted bandmate sets up the campfire conversation.
			Assert.Contains("We should keep moving.", s.Run("press Chat", "wait 1", "show"));
			Assert.Equal("Borgnina", Paging.page.conversationWith);
			Assert.Contains("Then I go my own way.", s.Run("press Dismiss", "wait 1", "show"));
			Assert.Contains("As you say.", s.Run("press Dismiss", "wait 1", "show"));
			s.Run("press Okay", "wait 2");
			Assert.DoesNotContain(Paging.page.heroes, h => h.name == "Borgnina");
			Assert.DoesNotContain(Actors(), a => a.name == "Borgnina");
			Assert.Equal(1, Paging.page.alliesAbandoned);
			Assert.DoesNotContain("Exception", s.Out);
		}
	}

	// An attack of hero on the guard, begun as a right-click begins it; the guard's HP lost.
	private static int Attack(Session s, int hero, int seed, out string shown, string action = "ActionFight")
	{
		int before = Guard().HP;
		UnityEngine.Random.seed = seed;
		Explore().StartCoroutine((System.Collections.IEnumerator)Call(action, hero, Actors().IndexOf(Guard()), false));
		UnityEngine.Random.seed = System.Environment.TickCount;
		shown = s.Run("wait 0.5", "show");
		s.Run("wait 1");
		return before - Guard().HP;
	}

	[Fact]
	public void Rule_ACriticalDoublesTheDamageAndAddsTheBlow()
	{
		using (Session s = Road(dir => NewGame(dir, "Ash", "Greave")))
		{
			HeroTurn(s);
			Guard().HPMax = Guard().HP = 200;
			string shown;
			// The same dice, once with a plain weapon and once with one that always strikes a critical.
			int plain = Attack(s, 1, 11, out shown);
			Assert.Contains("\"" + plain + "\"", shown);
			Assert.DoesNotContain("Critical", shown);
			item blade = new item();
			blade.name = "Keen Blade";
			blade.slot = itemSlot.Weapon;
			blade.effects.Add(new itemEffect(ItPow.Threat, 100));
			blade.effects.Add(new itemEffect(ItPow.Critical, 100));
			Actors()[1].weapon = blade;
			int critical = Attack(s, 1, 11, out shown);
			// +100% and a blow of 2 + level/2 before the percentage: (d + 2 + 0) * 2 + 4 against d + 2.
			Assert.Equal(2 * (plain + (int)(Actors()[1].level / 2f)) + 4, critical);
			Assert.Contains("Critical " + critical, shown);
		}
	}

	[Fact]
	public void Rule_ABlastAgainstAStrongerWardKeepsTheWorseRoll()
	{
		using (Session s = Road(dir => NewGame(dir, "Ash", "Greave")))
		{
			HeroTurn(s);
			Guard().HPMax = Guard().HP = 200;
			// The guard's magic x defense is more than twice Greave's magic x attack: the worst of
			// three rolls (at least 1), and the 2 that a blast at 100% adds.
			Guard().magic = Guard().defense = 40;
			string shown;
			Assert.InRange(Attack(s, 1, 11, out shown, "ActionBlast"), 3, 200);
		}
	}

	[Fact]
	public void Rule_PoisonHurtsAtTheTurnsEndAndEndsWithTheCombat()
	{
		using (Session s = Road(dir => NewGame(dir, "Ash", "Greave")))
		{
			actor greave = Actors()[1];
			Assert.Equal(1, HeroTurn(s));
			Call("AddCondition", greave, condition.Poison);
			RightClick(s, greave.position);
			// A tenth of the most HP, at least one, when the poisoned actor's turn ends.
			Assert.Equal(greave.HPMax - System.Math.Max(1, greave.HPMax / 10), greave.HP);

			// The guard, nearly dead and poisoned, falls to it at the end of its own turn.
			Guard().HP = 1;
			for (int i = 0; i < 8 && Guard() != null; i++)
			{
				if (!Guard().conditions.Any(c => c.thisCondition == condition.Poison))
				{
					Call("AddCondition", Guard(), condition.Poison);
				}
				RightClick(s, Actors()[HeroTurn(s)].position);
			}
			Assert.Null(Guard());
			s.Run("wait 1");
			Assert.False(Field<bool>("turnBase"));
			Assert.DoesNotContain(greave.conditions, c => c.thisCondition == condition.Poison);
			Assert.DoesNotContain("Exception", s.Out);
		}
	}

	[Fact]
	public void Rule_TurnsGoByGuileAndEndCombatTurnHandsTheTurnOn()
	{
		using (Session s = Road(dir => NewGame(dir, "Ash", "Greave")))
		{
			List<int> order = new List<int>(Field<List<int>>("ActiveRoster"));
			Assert.Equal(new[] { 0, 1, 4 }, order.OrderBy(i => i));
			Assert.True(Actors()[order[0]].guile >= Actors()[order[1]].guile && Actors()[order[1]].guile >= Actors()[order[2]].guile);
			int first = HeroTurn(s);
			Assert.Equal(order[0], first);
			int second = order[1];

			// Waiting ends the turn: the hero leaves the active roster, marked TurnOver.
			RightClick(s, Actors()[first].position);
			Assert.Equal(second, Field<int>("whoseTurn"));
			Assert.Equal(new[] { first }, Field<List<int>>("FinishedRoster"));
			Assert.Contains(Actors()[first].conditions, c => c.thisCondition == condition.TurnOver);

			// Once all have acted the round starts over, the first hero free of TurnOver.
			RightClick(s, Actors()[second].position);
			Assert.Equal(first, HeroTurn(s));
			Assert.DoesNotContain(Actors()[first].conditions, c => c.thisCondition == condition.TurnOver);
		}
	}
}
