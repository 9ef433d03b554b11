/*
 * Each test drives the map editor scene through a Session fed with input lines, then checks what
 * was saved by reading the files back with EasySerializer and by searching the "show" text dump.
 * Editor() resets the shared statics, then opens the scene over a directory its callback has
 * prepared. Cell converts map cells to screen points. xUnit builds a new instance for each test
 * and calls Dispose after it, so statics set by a test do not reach the next one.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The map editor, started as its own scene and driven by input lines. Screen point
/// (640, 360) is map cell (75, 82) in a new map; one cell right is (+20, -10), one cell down (-20, -10).
/// </summary>
public class EditorTests : System.IDisposable
{
	// The level names the editor and the explorer hand each other are statics; later tests start clean.
	public void Dispose()
	{
		MapExplore.LevelToLoad = null;
		MapEditor.LevelToLoad = null;
		Paging.page = new Progress();
	}

	private Session Editor()
	{
		// Resetting here as well means a test also starts clean when statics were left set before
		// its instance was built.
		Dispose();
		return new Session(dir =>
		{
			File.Delete(Path.Combine(dir, "Temp/RecentEdit.tmp"));
			// The Guard roster entry written here is what "button Guard" selects in the
			// painted-map test and what the saved attendee[73, 80] holds.
			EasySerializer.SerializeObjectToFile(new NPC(), Path.Combine(dir, "NPCRoster/Guard.npc"));
		}, "MapEditor");
	}

	private static string Cell(int x, int y)
	{
		// Worked example: Cell(76, 83) is one cell right and one cell down, so x = 640 + 20 * (1 -
		// 1) = 640 and y = 360 - 10 * (1 + 1) = 340, giving "640 340".
		return (640 + 20 * ((x - 75) - (y - 82))) + " " + (360 - 10 * ((x - 75) + (y - 82)));
	}

	private static List<DungeonDescription> Codex(Session s)
	{
		// The codex is read again on every call, so it reflects the most recent save; the cast
		// throws if the file holds any other type.
		return (List<DungeonDescription>)EasySerializer.DeserializeObjectFromFile(s.File("Core/WDCodex.bbw"));
	}

	[Fact]
	public void MapIsSavedWithItsCodexEntryLoadedAndDeleted()
	{
		using (Session s = Editor())
		{
			// The click at 100 170 focuses the description area, which is why the typed text ends
			// up as the codex description.
			s.Run("button File", "button New", "button Proceed without saving", "button Theme and Info", "type Crypt",
				"click 100 170", "type A dusty crypt", "button File", "button Save");
			Assert.True(File.Exists(s.File("MAPS/Crypt.bbm")));
			Assert.Equal("A dusty crypt", Codex(s).Single(d => d.name == "Crypt").description);

			// The first "show" comes after New and must list "New Map"; the second comes after
			// Load and must list "Crypt", proving the name came from the file.
			string shown = s.Run("button New", "button Proceed without saving", "button Theme and Info", "show",
				"button File", "button Crypt", "button Load", "button Proceed without saving", "button Theme and Info", "show");
			Assert.Contains("gui textfield \"New Map\"", shown);
			Assert.Contains("gui textfield \"Crypt\"", shown);
			Assert.Contains("gui textarea \"A dusty crypt\"", shown);

			shown = s.Run("button File", "button Crypt", "button Delete", "button Delete selected map", "show");
			Assert.False(File.Exists(s.File("MAPS/Crypt.bbm")));
			Assert.DoesNotContain("\"Crypt\"", shown);
		}
	}

	[Fact]
	public void UnsavedChangesPopupCancelKeepsTheMap()
	{
		using (Session s = Editor())
		{
			// The painted cell leaves the map unsaved, so New raises the discard warning; Cancel
			// returns to the painted map, which its info page still describes.
			string shown = s.Run("click " + Cell(75, 82), "button File", "button New", "show", "button Cancel", "button Theme and Info", "show");
			Assert.Contains("Creating a new map will discard current map!", shown);
			Assert.Contains("Square Footage - 16sqft", shown);
		}
	}

	[Fact]
	public void PaintedMapWithDoorsEventsAndActorsIsSavedAndReloaded()
	{
		using (Session s = Editor())
		{
			// The shipped Interpreter/Room.png is black with a white 9x9 square at cells 72..80, 79..87.
			s.Run("button File", "button Interpret a PNG", "button Room", "button Discard current map and interpret", "button Floor Plan");

			// A floor drag from (76, 92) to (78, 94); the annex gets a wall rim.
			s.Run("mouse " + Cell(76, 92), "down", "mouse " + Cell(78, 94), "up");

			// Wall swatch 5 is a door; one locked, one the exit. D sets the drop-off under the pointer.
			s.Run("click 230 450", "click " + Cell(81, 83), "click " + Cell(76, 88),
				"click right " + Cell(81, 83), "button Locked (Ordinary)", "click right " + Cell(76, 88), "button Dungeon Exit",
				"mouse " + Cell(76, 83), "key D",
				"button Edit Props", "click " + Cell(79, 86), "click right " + Cell(79, 86), "button Convert to Event",
				"type Chest", "click 100 320", "type toggle(-1);",
				"button Actors, Monsters", "button Guard", "click " + Cell(73, 80),
				"button Sleeping Arrangement", "button Calculate Sleeping Arrangements", "wait 2",
				"button Theme and Info", "click 100 638", "type Vault", "button File", "button Save");

			SaveData map = (SaveData)EasySerializer.DeserializeObjectFromFile(s.File("MAPS/Vault.bbm"));
			// Cell (75, 82) lies inside the interpreted square, (71, 82) is one column left of its
			// first column 72 and so in the wall rim, and (60, 60) is far outside.
			Assert.True(map.floorData[75, 82] > 0 && map.solidData[75, 82] == 0);
			Assert.True(map.solidData[71, 82] > 0 && map.solidData[60, 60] == 0);
			Assert.True(map.floorData[77, 93] > 0 && map.solidData[75, 91] > 0);
			Assert.Equal(6, map.solidData[81, 83]);
			Assert.Equal(1, map.specialData[81, 83]);
			Assert.Equal(5, map.specialData[76, 88]);
			Assert.Equal(76, map.startX);
			Assert.Equal(83, map.startY);
			Assert.Equal(301, map.solidData[79, 86]);
			Assert.Equal("Chest", map.eventsList.Single().name);
			Assert.Equal("toggle(-1);", map.eventsList[0].script);
			Assert.Equal("Guard", map.attendee[73, 80]);
			// The capacity computed by Calculate Sleeping Arrangements is kept here and compared
			// again after the reload.
			int capacity = Codex(s).Single(d => d.name == "Vault").capacity;
			Assert.True(capacity > 0);

			string shown = s.Run("button New", "button Proceed without saving", "button Vault", "button Load", "button Proceed without saving",
				"button Events", "show", "button Sleeping Arrangement", "show");
			// Event rows show a three-digit index, then three-digit coordinates, then the name.
			Assert.Contains("\"000: 079,086: Chest\"", shown);
			Assert.Contains("gui textarea \"toggle(-1);\"", shown);
			Assert.Contains("Dropoff Point 76,83", shown);
			Assert.Contains("Sleeping Capacity " + capacity, shown);
		}
	}

	[Fact]
	public void ItemIsSavedToTheCatalogueAndDeleted()
	{
		using (Session s = Editor())
		{
			// The Weapon slot is at 380,615 (bottom-left origin); the first effect's magnitude slider spans x 430..970 at y 150..180; icon 16 is at 1015,115.
			s.Run("button Items and Gear", "button New", "type Test Blade", "click 380 615", "button Physical",
				"click 700 555", "click 1015 605", "button Save");
			List<item> cat = (List<item>)EasySerializer.DeserializeObjectFromFile(s.File("CATALOGUE/cat.bbc"));
			item blade = cat.Single(i => i.name == "Test Blade");
			Assert.Equal(itemSlot.Weapon, blade.slot);
			Assert.Equal(ItPow.Physical, blade.effects[0].Power);
			// A click midway on the slider yields no exact value, so a range is asserted.
			Assert.InRange(blade.effects[0].magnitude, 200, 300);
			Assert.Equal(16, blade.index);

			s.Run("button Test Blade", "button Delete");
			cat = (List<item>)EasySerializer.DeserializeObjectFromFile(s.File("CATALOGUE/cat.bbc"));
			Assert.DoesNotContain(cat, i => i.name == "Test Blade");
		}
	}

	[Fact]
	public void SaveAndExploreLoadsTheMapWithTheTestPartyAndLeavingReturns()
	{
		using (Session s = Editor())
		{
			// With no exit on the map, saving and exploring is refused and the scene does not
			// change.
			string shown = s.Run("button File", "button Save and Explore this Map");
			Assert.Contains("Add an exit before exploring this map.", shown);

			shown = s.Run("click " + Cell(75, 82), "mouse " + Cell(75, 82), "key D", "button Theme and Info", "type Trial",
				"button File", "button Save and Explore this Map", "frames 2");
			Assert.Contains("[scene] MapExplore", shown);
			Assert.True(File.Exists(s.File("MAPS/Trial.bbm")));
			// These statics are how the explorer receives the level and the test party.
			Assert.Equal("Trial", MapEditor.LevelToLoad);
			Assert.Equal(new[] { "Barrod", "Ciz", "Hup", "Boulder" }, Paging.page.party);

			// Barrod's exit icon (the last follow button) leaves the map for the editor, which reopens it.
			shown = s.Run("wait 2", "point GUIFollowButton", "click", "wait 1", "button Theme and Info", "show");
			Assert.Contains("[scene] MapEditor", shown);
			Assert.Contains("gui textfield \"Trial\"", shown);
		}
	}
}
