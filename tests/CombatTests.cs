using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// J18, J19, J20, J30: encounters in MapExplore on Lukatt Road (a room with the Lukatt Guard in
/// sight of the start), after a new game with the player "Ash" and the rescuer Greave.
/// </summary>
public class CombatTests
{
	// What a new game leaves behind: the player's Roster portrait and the heroes in Paging.page.
	private static void NewGame(string dir, params string[] party)
	{
		byte[] record = new byte[180];
		record[0] = 3;
		for (int i = 5; i <= 10; i++)
		{
			record[i] = 3;
		}
		record[17] = 1;
		record[18] = 3;
		record[19] = 6;
		for (int i = 0; i < 40; i++)
		{
			record[20 + i * 4] = 255;
		}
		Texture2D portrait = new Texture2D(64, 64);
		for (int i = 0; i < 60; i++)
		{
			portrait.SetPixel(i % 2 * 63, i / 2, new Color32(record[i * 3], record[i * 3 + 1], record[i * 3 + 2], 255));
		}
		File.WriteAllBytes(Path.Combine(dir, "Roster/Ash.png"), portrait.EncodeToPNG());

		Paging.page = new Progress();
		Paging.page.party = new string[] { "Ash", string.Empty, string.Empty, string.Empty };
		foreach (string name in party)
		{
			SavedHero hero = new SavedHero();
			hero.name = name;
			hero.level = 1;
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
		return Engine.Objects.Select(o => o.GetComponent<MapExplore>()).First(m => m != null);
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
		return Actors().FirstOrDefault(a => a.name == "Lukatt Guard");
	}

	// The pointer over a map tile, from where the camera is now.
	private static string Tile(Point p)
	{
		Vector3 c = Camera.main.transform.position;
		return "mouse " + (int)(40 * (p.x - p.y) - c.x + Screen.width / 2) + " " + (int)(c.y + Screen.height / 2 - (20 * (p.x + p.y) + 20));
	}

	private static string RightClick(Session s, Point p)
	{
		s.Run(Tile(p));
		return s.Run("click right", "wait 2");
	}

	// Plays on until a hero holds the turn and the game waits for input.
	private static int HeroTurn(Session s)
	{
		for (int i = 0; i < 40 && !(Field<bool>("ready") && Field<bool>("turnBase") && Field<int>("whoseTurn") < 4); i++)
		{
			s.Run("wait 0.5");
		}
		return Field<int>("whoseTurn");
	}

	// Heroes out of the guard's reach wait on their own tile until one stands beside it.
	private static int HeroBesideTheGuard(Session s)
	{
		int h = HeroTurn(s);
		while ((int)Gmath.Hyp(Actors()[h].position, Guard().position) > 1)
		{
			RightClick(s, Actors()[h].position);
			h = HeroTurn(s);
		}
		return h;
	}

	[Fact]
	public void J18_FightBlastWaitRecklessAndTheKill()
	{
		using (Session s = Road(dir => NewGame(dir, "Ash", "Greave")))
		{
			// The guard saw the party: combat, a queue panel for each of the three.
			Assert.True(Field<bool>("turnBase"));
			Assert.Equal(3, Engine.Objects.Count(o => o.name == "QP"));
			Assert.Equal(new[] { 1, 0, 4 }, Field<List<int>>("ActiveRoster"));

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
			Input.SetKey(KeyCode.LeftShift, true);
			Assert.Contains("Reckless", s.Run("frames 2", "show"));
			RightClick(s, Guard().position);
			Input.SetKey(KeyCode.LeftShift, false);
			s.Run("frames 2");
			Assert.True(Actors()[h].risk > 0 || Field<List<int>>("FinishedRoster").Contains(h));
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
}
