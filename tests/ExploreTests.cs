using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// J16, J17, J22-J27, J29: a level of MapExplore, entered as after a new game (the player "Ash"
/// and the rescuer Greave in The Stocks of Lukatt), driven by input lines.
/// </summary>
public class ExploreTests
{
	// What a new game leaves behind: the player's Roster portrait and both heroes in Paging.page.
	private static void NewGame(string dir)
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
		Paging.page.party = new string[] { "Ash", "Greave", string.Empty, string.Empty };
		SavedHero ash = new SavedHero();
		ash.name = "Ash";
		ash.crime = "Thief";
		ash.level = 1;
		ash.attack = ash.defense = ash.utility = ash.force = ash.guile = ash.magic = 3;
		SavedHero greave = new SavedHero();
		greave.name = "Greave";
		greave.level = 1;
		Paging.page.heroes.Add(ash);
		Paging.page.heroes.Add(greave);
		Paging.page.playedHeroes.Add("Ash");
		Paging.page.playedHeroes.Add("Greave");
		Paging.page.location = "The Stocks of Lukatt";
	}

	private static Session Level()
	{
		Session s = new Session(prepare: NewGame, scene: "MapExplore");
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

	// Moves the pointer to a tile and clicks there.
	private static string Go(Session s, int x, int y, bool right = false)
	{
		s.Run(Tile(x, y));
		return s.Run(right ? "click right" : "click", "wait 2");
	}

	private static MapExplore Explore()
	{
		return Engine.Objects.Select(o => o.GetComponent<MapExplore>()).First(m => m != null);
	}

	private static List<actor> Actors()
	{
		return (List<actor>)typeof(MapExplore).GetField("actors", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Explore());
	}

	private static object Call(string method, params object[] args)
	{
		return typeof(MapExplore).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(Explore(), args);
	}

	[Fact]
	public void J16_TheLevelLoadsWithHudPartyAndStartMessage()
	{
		using (Session s = Level())
		{
			string shown = s.Run("show");
			Assert.Contains("scene MapExplore", shown);
			Assert.Contains("Ash - Alleged", shown);
			Assert.Contains("Greave - Rescuer", shown);
			Assert.Contains("You wake in a cell of the Stocks of Lukatt", shown);
			Assert.DoesNotContain("Exception", s.Out);
			Assert.Equal("The Stocks of Lukatt", Paging.page.location);
		}
	}

	[Fact]
	public void J17_ClickWalksTheHeroAndTabSwitches()
	{
		using (Session s = Level())
		{
			s.Run("press Okay", "wait 1");
			Go(s, 12, 11);
			Assert.Equal(new Point(12, 11), Actors()[0].position);
			// Tab hands control to Greave; he walks where the click says.
			s.Run("key Tab", "wait 1");
			Go(s, 11, 13);
			Assert.Equal(new Point(11, 13), Actors()[1].position);
			Assert.Equal(new Point(12, 11), Actors()[0].position);
		}
	}

	[Fact]
	public void J22_LockedDoorNeedsAKeyAndUnlockSpendsIt()
	{
		using (Session s = Level())
		{
			s.Run("press Okay", "wait 1");
			Go(s, 13, 12);
			string refused = Go(s, 14, 12, true) + s.Run("show");
			Assert.Contains("Needs an ordinary key. You have none.", refused);
			Assert.DoesNotContain("\"Unlock\"", refused);
			s.Run("press Nevermind", "wait 1");

			Go(s, 12, 11);
			Go(s, 13, 10, true);
			s.Run("press Lift it", "wait 1", "press Okay", "wait 1");
			Assert.Equal(1, Paging.page.kNor);

			Go(s, 13, 12);
			Go(s, 14, 12, true);
			s.Run("press Unlock", "wait 2");
			Assert.Equal(0, Paging.page.kNor);
			Assert.Equal(8, MapExplore.activeFile.solidData[14, 12]);
			Go(s, 16, 12);
			Assert.Equal(new Point(16, 12), Actors()[0].position);
		}
	}
}
