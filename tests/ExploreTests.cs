using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// A level of MapExplore, entered as after a new game (the player "Ash"
/// and the rescuer Greave in The Stocks of Lukatt), driven by input lines.
/// </summary>
public class ExploreTests
{
	// What a new game leaves behind: the player's Roster portrait and both heroes in Paging.page.
	private static void NewGame(string dir)
	{
		Session.Ash(dir);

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

	private static void Image(string dir, string file, int width, int height, Color color)
	{
		Texture2D t = new Texture2D(width, height);
		t.SetPixels(Enumerable.Repeat(color, width * height).ToArray());
		Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file)));
		File.WriteAllBytes(Path.Combine(dir, file), t.EncodeToPNG());
	}

	private static Session Level()
	{
		Session s = new Session(prepare: NewGame, scene: "MapExplore");
		s.Run("wait 2");
		return s;
	}

	// Moves the pointer to a tile and clicks there.
	private static string Go(Session s, int x, int y, bool right = false)
	{
		s.Run(Session.Tile(x, y));
		return s.Run(right ? "click right" : "click", "wait 3");
	}

	// With a key in hand: through the locked door, the lever, and down the corridor to the yard.
	// Returns what the screen showed, every half second, on the way down the corridor.
	private static string WalkToTheYard(Session s)
	{
		Paging.page.kNor = 1;
		s.Run("press Okay", "wait 1");
		Go(s, 13, 12);
		Go(s, 14, 12, true);
		s.Run("press Unlock", "wait 2");
		Go(s, 19, 12);
		Go(s, 20, 13);
		Go(s, 21, 14, true);
		s.Run("press Okay", "wait 2");
		string shown = string.Empty;
		foreach (int x in new[] { 25, 31, 37, 43 })
		{
			s.Run(Session.Tile(x, 12), "click");
			for (int i = 0; i < 6; i++)
			{
				shown += s.Run("wait 0.5", "show");
			}
		}
		return shown;
	}

	private static MapExplore Explore()
	{
		return Engine.Objects.Select(o => o.GetComponent<MapExplore>()).First(m => m != null);
	}

	private static List<actor> Actors()
	{
		return (List<actor>)typeof(MapExplore).GetField("actors", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Explore());
	}

	private static T Field<T>(string name)
	{
		return (T)typeof(MapExplore).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Explore());
	}

	private static statblock Hud(int hero)
	{
		return Field<statblock[]>("sb")[hero];
	}

	private static object Call(string method, params object[] args)
	{
		return typeof(MapExplore).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(Explore(), args);
	}

	[Fact]
	public void TheLevelLoadsWithHudPartyAndStartMessage()
	{
		// A red mod sprite whose alternate in Nude is not 80x64: its alternate slot copies the red
		// sprite.
		using (Session s = new Session(prepare: dir =>
		{
			NewGame(dir);
			Paging.modsprites = null;
			Image(dir, "PCCustom/Zed.png", 80, 64, Color.red);
			Image(dir, "PCCustom/Nude/Zed.png", 40, 40, Color.blue);
		}, scene: "MapExplore"))
		{
			s.Run("wait 2");
			Texture2D sheet = new Texture2D(4, 4);
			sheet.LoadImage(File.ReadAllBytes(s.File("CustomSprites/AA-ModSprites.png")));
			Assert.Equal(Color.red, sheet.GetPixel(100 % 12 * 80, 100 / 12 * 64));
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
	public void ClickWalksTheHeroAndTabSwitches()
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
			// 1 takes Ash back; F stops the others following, so Greave stays behind.
			s.Run("key Alpha1", "wait 1", "key F", "wait 0.5");
			Go(s, 13, 12);
			Assert.Equal(new Point(13, 12), Actors()[0].position);
			Assert.Equal(new Point(11, 13), Actors()[1].position);
			// F again, and C calls him over to the leader.
			s.Run("key F", "wait 0.5", "key C", "wait 3");
			Assert.True(Gmath.Hyp(Actors()[1].position, Actors()[0].position) < 2);
		}
	}

	[Fact]
	public void LockedDoorNeedsAKeyAndUnlockSpendsIt()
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

	[Fact]
	public void PickUpEquipDropAndDrink()
	{
		using (Session s = Level())
		{
			s.Run("press Okay", "wait 1");
			// R searches: every item on the floor flashes.
			int before = Engine.Objects.Count(o => o.name == "Effect");
			s.Run("key R");
			Assert.True(Engine.Objects.Count(o => o.name == "Effect") >= before + MapExplore.activeFile.floatingList.Count);
			// The shiv: picked up from the floor, dragged onto the weapon slot.
			Go(s, 10, 12);
			Go(s, 10, 13, true);
			Assert.Equal("Rusty Shiv", ItemFloatingScript.thisItem.name);
			s.Run(Session.Over(Hud(0).weapon), "click", "wait 1");
			Assert.Equal("Rusty Shiv", Actors()[0].weapon.name);
			Assert.DoesNotContain(MapExplore.activeFile.floatingList, f => f.thisItem.name == "Rusty Shiv");

			// Taken off again and dropped where the hero stands.
			s.Run(Session.Over(Hud(0).weapon), "click", "wait 1");
			Assert.Equal("Rusty Shiv", ItemFloatingScript.thisItem.name);
			Go(s, 10, 11, true);
			Assert.Contains(MapExplore.activeFile.floatingList, f => f.thisItem.name == "Rusty Shiv" && f.position.Equals(new Point(10, 12)));
			Assert.Equal(string.Empty, Actors()[0].weapon.name);

			// The potion: into the pack, then drunk by holding the right button on it.
			Go(s, 11, 12);
			Go(s, 12, 13, true);
			s.Run(Session.Over(Hud(0).itemPanels[0]), "click", "wait 1");
			Assert.Equal("Healing Potion", Actors()[0].pack[0].name);
			Actors()[0].HP -= 12;
			int hurt = Actors()[0].HP;
			s.Run("holdclick 1 right", "wait 1");
			Assert.Equal(hurt + 10, Actors()[0].HP);
			Assert.Equal(string.Empty, Actors()[0].pack[0].name);
		}
	}

	[Fact]
	public void EventsRunTheirScripts()
	{
		using (Session s = Level())
		{
			// The start event spawned two items and showed its message.
			Assert.Contains(MapExplore.activeFile.floatingList, f => f.thisItem.name == "Healing Potion");
			s.Run("press Okay", "wait 1");
			// A choice refused stops the script; accepted, it gives the key and disables the event.
			Go(s, 12, 11);
			string choice = Go(s, 13, 10, true) + s.Run("show");
			Assert.Contains("A stone in the wall is loose.", choice);
			s.Run("press Leave it", "wait 1");
			Assert.Equal(0, Paging.page.kNor);
			Go(s, 13, 10, true);
			s.Run("press Lift it", "wait 1");
			Assert.Contains("Under the stone lies an ordinary key.", s.Run("show"));
			s.Run("press Okay", "wait 1");
			Assert.Equal(1, Paging.page.kNor);
			Assert.False(MapExplore.activeFile.eventsList[1].enabled);

			// The lever opens the mechanism door.
			Go(s, 13, 12);
			Go(s, 14, 12, true);
			s.Run("press Unlock", "wait 2");
			Go(s, 19, 12);
			Go(s, 20, 13);
			Go(s, 21, 14, true);
			s.Run("press Okay", "wait 2");
			Assert.Equal(8, MapExplore.activeFile.solidData[22, 12]);
		}
	}

	[Fact]
	public void ChallengeDiceThenRewardOrDamage()
	{
		using (Session s = Level())
		{
			s.Run("press Okay", "wait 1");
			Paging.page.kNor = 1;
			Go(s, 13, 12);
			Go(s, 14, 12, true);
			s.Run("press Unlock", "wait 2");
			// Greave, who can labour, takes on the crate.
			Go(s, 16, 12);
			s.Run("key Tab", "wait 1");
			Go(s, 15, 11);
			Go(s, 19, 11);
			int hp = Actors()[1].HP;
			string dice = Go(s, 20, 10, true) + s.Run("show");
			Assert.Equal(new Point(19, 11), Actors()[1].position);
			Assert.Contains("Labour", dice);
			Assert.Contains("Clicks Left", dice);
			// The dice are clicked as a user does, until the clicks run out.
			foreach (int i in new[] { 0, 5, 10 })
			{
				s.Run(Session.Over(Field<GameObject[]>("challengeButtons")[i].transform), "click", "wait 0.3");
			}
			string end = s.Run("wait 4", "show");
			bool rewarded = MapExplore.activeFile.floatingList.Any(f => f.thisItem.name == "Stale Bread");
			Assert.True(rewarded ? end.Contains("The crate splits open.") : Actors()[1].HP < hp);
		}
	}

	[Fact]
	public void NoEnemyAndTheMapRevealedSecuresTheArea()
	{
		using (Session s = Level())
		{
			string before = s.Run("wait 3", "show");
			Assert.DoesNotContain("Area Secured", before);
			Assert.Null(Field<GameObject>("exitIcon"));
			string after = WalkToTheYard(s);
			Assert.Contains("Area Secured", after);
			s.Run("wait 2");
			Assert.NotNull(Field<GameObject>("exitIcon"));

			// The yard's grate is another way out: its script quits to the escape cutscene.
			Go(s, 45, 11);
			Go(s, 45, 10, true);
			string grate = s.Run("press Climb down");
			for (int i = 0; i < 8; i++)
			{
				grate += s.Run("wait 0.5");
			}
			Assert.Contains("[scene] Cutscene", grate);
		}
	}

	[Fact]
	public void LeavingRecordsTheLocationAndMovesOn()
	{
		using (Session s = Level())
		{
			// A band staged by earlier experience, with a wounded bandmate outside the party: leaving
			// gives it a healing challenge.
			SavedHero bram = new SavedHero { name = "Bram", crime = "Forger", incapacitated = true };
			Paging.page.heroes.Add(bram);
			Paging.page.stage = true;
			WalkToTheYard(s);
			Go(s, 46, 12);
			string ask = Go(s, 47, 12, true) + s.Run("show");
			Assert.Contains("Leave The Stocks of Lukatt?", ask);
			// The exit screens pass (no fight, so no experience), then the one click of the healing.
			string next = s.Run("press Exit Area");
			for (int i = 0; i < 6; i++)
			{
				next += s.Run("wait 0.5", "show");
			}
			Assert.Contains("No Experience Awarded", next);
			Assert.Contains("Healing Bram", next);
			next += s.Run("press GUIChallengeButton", "wait 0.3", "show");
			for (int i = 0; i < 12; i++)
			{
				next += s.Run("wait 0.5", "show");
			}
			Assert.True(bram.incapacitated ? bram.timesHealed == 1 && next.Contains("Bram's condition has not changed.") : next.Contains("Bram has recovered!"));
			LocationPagingData stocks = Paging.page.locationState.Single(l => l.name == "The Stocks of Lukatt");
			// A new game holds the prison with status 4, which leaving keeps.
			Assert.Equal(4, stocks.status);
			Assert.True(stocks.minimap[12 + 12 * 160]);
			Assert.Contains(stocks.specialDataList, d => d.index == 10000 && d.position.Equals(new Point(14, 12)));
			Assert.Contains(stocks.eventsList, e => e.ED.name == "Lever" && !e.ED.enabled);
			Assert.Equal(0, Paging.page.kNor);
			// The heroes are written back: Greave's rolled stats are kept.
			Assert.True(Paging.page.heroes.Single(h => h.name == "Greave").attack > 0);
			// The first escape from the prison is followed by its cutscene.
			Assert.Contains("[scene] Cutscene", next);
		}
	}

	[Fact]
	public void HelpSkillsTooltipAndEscapeToTitle()
	{
		using (Session s = Level())
		{
			s.Run("press Okay", "wait 1");
			// H held: the help page comes up over the map (opaque), and goes when H is let go.
			MeshFilter help = Engine.Objects.First(o => o.name == "Help").GetComponent<MeshFilter>();
			s.Run("keydown H", "wait 0.2");
			Assert.Equal(255, help.mesh.colors32[0].a);
			s.Run("keyup H", "wait 0.2");
			Assert.Equal(0, help.mesh.colors32[0].a);

			// K brings the skills panel forward, K again puts it back.
			s.Run("key K", "wait 0.5");
			Assert.Equal(30, Field<tk2dSprite>("skillsPanel").transform.position.z);
			s.Run("key K", "wait 0.5");
			Assert.Equal(-10, Field<tk2dSprite>("skillsPanel").transform.position.z);

			// Hovering an item in the pack names it in the detail panel.
			Go(s, 12, 13, true);
			s.Run(Session.Over(Hud(0).itemPanels[0]), "click", "wait 0.5", "mouse 640 400", "wait 0.5");
			string tip = s.Run(Session.Over(Hud(0).itemPanels[0]), "wait 0.5", "show");
			Assert.Contains("text \"Healing Potion\"", tip);

			// Escape held counts down, then the title page loads.
			Assert.Contains("Quit to Title in 3", s.Run("keydown Escape", "wait 0.5", "show"));
			string title = s.Run("wait 2", "keyup Escape");
			Assert.Contains("[scene] TitlePage", title);
		}
	}

	[Fact]
	public void GetPathGoesRoundTheWallThroughTheOpenDoor()
	{
		using (Session s = Level())
		{
			MapExplore.activeFile.solidData[14, 12] = 8;
			actor ash = Actors()[0];
			ash.position = new Point(13, 11);
			moveSet ms = (moveSet)Call("GetMoveSet", ash);
			List<Point> path = (List<Point>)Call("GetPath", ms, new Point(15, 11));
			// Destination first, start last: four steps by the door, none through the wall.
			Assert.Equal(new[] { new Point(15, 11), new Point(15, 12), new Point(14, 12), new Point(13, 12), new Point(13, 11) }, path);
			Assert.DoesNotContain(new Point(14, 11), ms.range);
		}
	}

	[Fact]
	public void HealActorStopsAtMaximum()
	{
		using (Session s = Level())
		{
			actor ash = Actors()[0];
			ash.HP = ash.HPMax - 3;
			Call("HealActor", 0, 10);
			Assert.Equal(ash.HPMax, ash.HP);
		}
	}

	[Fact]
	public void GetItemPriceAddsSlotAndEffects()
	{
		using (Session s = Level())
		{
			// Potion 100 + healing 10, times 1.1; weapon 30 + physical 2, times 1.2.
			Assert.Equal(121, (int)Call("GetItemPrice", "Healing Potion"));
			Assert.Equal(38, (int)Call("GetItemPrice", "Rusty Shiv"));
		}
	}

	[Fact]
	public void FindValidSpaceSkipsWallsEventsAndActors()
	{
		using (Session s = Level())
		{
			// Beside the wall: the loose stone's tile is taken, so the hall side is nearest.
			Assert.Equal(new Point(15, 10), (Point)Call("FindValidSpace", new Point(14, 10), true));
			Point ash = Actors()[0].position;
			Point free = (Point)Call("FindValidSpace", ash, true);
			Assert.NotEqual(ash, free);
			Assert.True(Gmath.Hyp(ash, free) < 1.5f);
		}
	}
}
