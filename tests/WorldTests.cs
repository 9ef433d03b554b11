/*
 * These tests build a small four-place world and a two-hero band before the Overworld starts.
 * Input lines then drive zoom, pan, travel, entering, claiming and the menu buttons. Start fills
 * Paging.page and passes World as the prepare step, so the world files replace the shipped ones in
 * the temporary copy before the host loads them. The asserts read back Paging.page, the camera,
 * the info panel title found through Engine.Objects, and the files the scene saves.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The world map (Overworld), started as a game in progress and driven by input lines.
/// The tests write their own small world, so that its rules (links, capacity) are fixed. The
/// panel's Enter Location and Claim Stronghold labels sit at the bottom right (1180,40 and
/// 1180,110); Save, Party, Return to Stronghold and Quit to Title along the top.
/// </summary>
public class WorldTests
{
	private const string Stocks = "The Stocks of Lukatt";
	private const string Road = "Lukatt Road";
	private const string Mill = "Old Mill";
	private const string Tower = "Far Tower";

	/// <summary>
	/// Four places: the Stocks (40,22) - the Road (44,22) - the Mill (48,24), and the Tower (36,18)
	/// with no link. Each has a codex entry and a map file.
	/// </summary>
	private static void World(string dir)
	{
		WorldData wd = new WorldData();
		LocationData stocks = Place(wd, Stocks, 40, 22);
		LocationData road = Place(wd, Road, 44, 22);
		LocationData mill = Place(wd, Mill, 48, 24);
		Place(wd, Tower, 36, 18);
		// The links form a chain from the Stocks through the Road to the Mill, and the Tower stays
		// unreachable.
		Link(stocks, road);
		Link(road, mill);
		Directory.CreateDirectory(Path.Combine(dir, "Core"));
		Directory.CreateDirectory(Path.Combine(dir, "MAPS"));
		EasySerializer.SerializeObjectToFile(wd, Path.Combine(dir, "Core/WDBase.bbw"));
		List<DungeonDescription> codex = new List<DungeonDescription>();
		foreach (LocationData ld in wd.Locations)
		{
			DungeonDescription dd = new DungeonDescription();
			dd.name = ld.name;
			dd.capacity = 6;
			// Every place gets capacity 6, which the Road's panel shows as Supports 6. Each also
			// gets a description, which the zoom test looks for.
			dd.averageDistance = 200;
			dd.description = "About " + ld.name + ".";
			codex.Add(dd);
			string map = Path.Combine(dir, "MAPS", ld.name + ".bbm");
			// Map files already in the shipped game folder are kept, and only missing ones are
			// created, as empty files.
			if (!File.Exists(map))
			{
				File.WriteAllBytes(map, new byte[0]);
			}
		}
		EasySerializer.SerializeObjectToFile(codex, Path.Combine(dir, "Core/WDCodex.bbw"));
		// Save/bnl starts with one name, so the enter test can see Ardent and Bram appended after
		// it.
		File.WriteAllLines(Path.Combine(dir, "Save/bnl"), new[] { "Somebody" });
	}

	private static LocationData Place(WorldData wd, string name, int x, int y)
	{
		LocationData ld = new LocationData();
		ld.name = name;
		ld.coordinates.x = x;
		ld.coordinates.y = y;
		wd.Locations.Add(ld);
		return ld;
	}

	private static void Link(LocationData a, LocationData b)
	{
		// Each side stores the other's coordinates, so the link works from both ends.
		a.link.Add(b.coordinates);
		b.link.Add(a.coordinates);
	}

	/// <summary>
	/// A band of two that has left the prison and stands at the given place; the Road is secured
	/// (level 3, partly explored), the Tower has the given status.
	/// </summary>
	private static Session Start(string at, int towerStatus = 2)
	{
		// Paging.page must be filled before the Session is created, because the Session
		// constructor starts the Overworld scene.
		Progress p = new Progress();
		p.heroes.Add(Hero("Ardent"));
		p.heroes.Add(Hero("Bram"));
		p.party[0] = "Ardent";
		p.party[1] = "Bram";
		p.location = at;
		LocationPagingData road = new LocationPagingData();
		road.name = Road;
		road.status = 2;
		road.level = 3;
		for (int i = 0; i < 20; i++)
		{
			// Index 80 * 160 + 70 + i marks row 80, columns 70 to 89, of a 160-wide minimap. The
			// zoom test therefore finds pixel (75,80) explored and (75,81), one row over, not
			// explored.
			road.minimap[80 * 160 + 70 + i] = true;
		}
		p.locationState.Add(road);
		LocationPagingData tower = new LocationPagingData();
		tower.name = Tower;
		tower.status = towerStatus;
		p.locationState.Add(tower);
		Paging.page = p;
		return new Session(World, "Overworld");
	}

	private static SavedHero Hero(string name)
	{
		SavedHero h = new SavedHero();
		h.name = name;
		h.level = 3;
		h.alignment = 1;
		h.utility = 12;
		h.force = 10;
		return h;
	}

	/// <summary>Turns an input axis for a few frames, as the mouse wheel or a stick does.</summary>
	private static void Axis(Session s, string axis, float value, int frames = 1)
	{
		// frames - 1 extra frames run between setting the axis and setting it back to 0. With the
		// default of 1, the middle line asks for 0 frames.
		s.Run("axis " + axis + " " + value, "frames " + (frames - 1), "axis " + axis + " 0");
	}

	/// <summary>The text of the info panel's title.</summary>
	private static string PanelTitle()
	{
		foreach (GameObject o in Engine.Objects)
		{
			// Checking the parent's name restricts the match to the info panel's own Title object.
			if (o.name == "Title" && o.transform.parent != null && o.transform.parent.name == "InfoPanel")
			{
				return o.GetComponent<TextMesh>().text;
			}
		}
		// Returns null when the panel's title object is not present.
		return null;
	}

	private static LocationPagingData State(string name)
	{
		// Find returns null for a place with no saved state, such as the Stocks or the Mill here.
		return Paging.page.locationState.Find(l => l.name == name);
	}

	[Fact]
	public void ZoomPanAndTheInfoPanel()
	{
		using (Session s = Start(Road))
		{
			// At the screen centre and before any zoom, the place name is not shown. One wheel
			// step then zooms in on the Road and opens its panel.
			s.Run("wait 1", "mouse 640 360");
			Assert.DoesNotContain("Lukatt Road", s.Run("show"));
			Axis(s, "Mouse ScrollWheel", 1);
			string shown = s.Run("wait 1.5", "show");
			Assert.Contains("text \"Lukatt Road\"", shown);
			Assert.Contains("About Lukatt Road.", shown);
			Assert.Contains("Level 3\\nDefensible Location\\n\\nSupports 6\\nBand of 2\\n\\nUpkeep 219\\nManpower 576", shown);
			Texture2D minimap = (Texture2D)GameObject.Find("PanelMinimap").renderer.material.mainTexture;
			Assert.Equal(1f, minimap.GetPixel(75, 80).a);
			Assert.Equal(0f, minimap.GetPixel(75, 81).a);

			float x = Camera.main.transform.position.x;
			Axis(s, "Horizontal", 1, 10);
			// Ten frames of full Horizontal input are expected to move the camera 40 units along
			// x.
			Assert.Equal(x + 40, Camera.main.transform.position.x, 2);

			// Z zooms fully out, with camera z between 0 and 1, and hides the panel. A left click
			// zooms back in to about 309, and a right click closes the panel again.
			Assert.DoesNotContain("Lukatt Road", s.Run("key Z", "wait 1.5", "show"));
			Assert.InRange(Camera.main.transform.position.z, 0f, 1f);
			Assert.Contains("Lukatt Road", s.Run("click", "wait 1.5", "show"));
			Assert.InRange(Camera.main.transform.position.z, 309f, 310f);
			Assert.DoesNotContain("Lukatt Road", s.Run("click right", "wait 1.5", "show"));
		}
	}

	[Fact]
	public void TravelGoesLinkByLinkAndNotToAnUnlinkedPlace()
	{
		using (Session s = Start(Stocks))
		{
			// Clicking the unlinked Tower changes nothing: both the location and the panel stay on
			// the Stocks.
			s.Run("wait 1", "mouse 640 360", "key Z", "wait 1.5", "point " + Tower, "click", "wait 1");
			Assert.Equal(Stocks, Paging.page.location);
			Assert.Equal(Stocks, PanelTitle());

			s.Run("point " + Mill, "click");
			// The location switches to the Mill at once, while the panel title steps through each
			// place on the path. Recording only the changes over 90 frames gives the route Stocks,
			// Road, Mill.
			Assert.Equal(Mill, Paging.page.location);
			List<string> seen = new List<string>();
			for (int i = 0; i < 90; i++)
			{
				s.Run("frames 1");
				if (seen.Count == 0 || seen[seen.Count - 1] != PanelTitle())
				{
					seen.Add(PanelTitle());
				}
			}
			Assert.Equal(new[] { Stocks, Road, Mill }, seen);
			// The Mill has no saved state, so its panel reads Unexplored Location.
			Assert.Contains("Unexplored Location", s.Run("wait 1", "show"));
		}
	}

	[Fact]
	public void EnterLocationSavesAndLoadsTheMap()
	{
		using (Session s = Start(Road))
		{
			// Entering writes the autosave, appends the party to bnl and adds one to timeServed;
			// each of these is checked below.
			string log = s.Run("wait 1", "mouse 640 360", "key Z", "wait 1.5", "click 1180 40", "wait 3");
			Assert.Contains("[scene] MapExplore", log);
			Progress saved = (Progress)EasySerializer.DeserializeObjectFromFile(s.File("Save/autosave"));
			Assert.Equal(Road, saved.location);
			Assert.Equal(new[] { "Somebody", "Ardent", "Bram" }, File.ReadAllLines(s.File("Save/bnl")));
			Assert.Equal(1, Paging.page.timeServed);
		}
	}

	[Fact]
	public void ClaimMovesTheStrongholdAndReturnTravelsThere()
	{
		// Status 3 on the Tower puts the stronghold there, so claiming the Road must move it. The
		// Road becomes 3, the Tower drops to 2, and strongholdsHeld reads 1.
		using (Session s = Start(Road, 3))
		{
			Assert.Contains("Claim\\nStronghold", s.Run("wait 1", "mouse 640 360", "key Z", "wait 1.5", "show"));
			s.Run("click 1180 110", "wait 2");
			Assert.Equal(3, State(Road).status);
			Assert.Equal(2, State(Tower).status);
			Assert.Equal(1, Paging.page.strongholdsHeld);
			// The stronghold's label takes the name of the leader, Ardent.
			Assert.Contains("Ardent's Stronghold", s.Run("show"));

			// Travelling to the Mill and then pressing Return to Stronghold must bring the band
			// back to the Road.
			s.Run("point " + Mill, "click", "wait 2");
			Assert.Equal(Mill, PanelTitle());
			s.Run("point Return", "click", "wait 2");
			Assert.Equal(Road, Paging.page.location);
			Assert.Equal(Road, PanelTitle());
		}
	}

	[Theory]
	[InlineData("point Save", "SaveFiles")]
	[InlineData("key F5", "SaveFiles")]
	[InlineData("point Party", "PartyOrganization")]
	[InlineData("mouse 100 705", "TitlePage")]
	public void SavePartyAndQuitToTitle(string input, string scene)
	{
		using (Session s = Start(Stocks))
		{
			// Quit to Title at 100,705 needs a held click of 1.5 seconds, while the other inputs
			// take a plain click.
			Assert.Contains("[scene] " + scene, s.Run("wait 1", input, scene == "TitlePage" ? "holdclick 1.5" : "click", "wait 2"));
		}
	}
}
