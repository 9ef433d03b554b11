/*
 * Drives the editor scenes through Session input lines, then checks both what "show" prints for
 * the GUI and the files the tools write, reading them back with EasySerializer. Catalogue, Pack,
 * Content and Npc write serialized fixtures into the data directory from Session's prepare
 * callback, so each scene finds them when it starts. Editor fields are reached by fixed pointer
 * clicks, and typing only lands after such a click, so each "type" line follows one of the field
 * constants.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The developer tools (character and NPC editor, content report, name generator),
/// driven by input lines as a user types them. Text fields take typing after a click in them.
/// </summary>
public class DevToolsTests
{
	// Pointer positions (screen pixels, origin bottom-left) of the editor's fields and sliders.
	private const string NameField = "click 100 655";
	private const string CrimeSlider = "click 100 625";
	private const string NpcCrimeField = "click 100 590";
	private const string PackNameField = "click 100 610";
	/// <summary>
	/// The hostile intro field sits in the right-hand column at x 500, while the other fields share
	/// x 100 and differ only in height.
	/// </summary>
	private const string HostileIntroField = "click 500 675";

	private static void Catalogue(string data, params string[] names)
	{
		Directory.CreateDirectory(Path.Combine(data, "CATALOGUE"));
		// Only "Worn Knife" gets the weapon slot, and every other name becomes a potion. The list
		// is written as the single file CATALOGUE/cat.bbc, replacing any earlier one.
		List<item> cat = names.Select(n => new item { name = n, slot = n == "Worn Knife" ? itemSlot.Weapon : itemSlot.Potion }).ToList();
		EasySerializer.SerializeObjectToFile(cat, Path.Combine(data, "CATALOGUE/cat.bbc"));
	}

	private static void Pack(string data, string name)
	{
		Directory.CreateDirectory(Path.Combine(data, "Dialogue"));
		// Writes a named dialogue pack to Dialogue/<name>.bbd.
		EasySerializer.SerializeObjectToFile(new Dialogue { name = name }, Path.Combine(data, "Dialogue", name + ".bbd"));
	}

	[Fact]
	public void PlayerIsSavedToTheRosterAndLoadedBack()
	{
		// The Plain pack is written before the scene starts.
		using (Session s = new Session(prepare: d => Pack(d, "Plain"), scene: "CharacterCreation2"))
		{
			// No grid appears before anything is saved, and after Save Current exactly one grid
			// line is expected.
			Assert.DoesNotContain("gui grid", s.Run("wait 1", "show"));
			s.Run(NameField, "type Brom", CrimeSlider, "button Appearance", "button ---", "click 541 558", "button Basics", "button Save Current");
			Assert.True(File.Exists(s.File("Roster/Brom.png")));
			Assert.Single(s.Run("show").Split('\n'), l => l.StartsWith("gui grid"));

			// Another name and a moved slider come first, so loading Brom must visibly restore the
			// name, the crime and the Collar grid.
			s.Run(NameField, "type Other", "click 11 625", "button Appearance", "button New", "button Basics", "button Brom", "button Load Selected", "wait 1");
			string basics = s.Run("show");
			Assert.Contains("gui textfield \"Brom\"", basics);
			Assert.Contains("Convicted of Banditry", basics);
			Assert.Contains("gui grid \"Collar\"", s.Run("button Appearance", "show"));
		}
	}

	[Fact]
	public void AnUnnamedCharacterNeedsANameBeforeSaving()
	{
		using (Session s = new Session(scene: "CharacterCreation2"))
		{
			// Both modes refuse the save in the same way while the name is unset.
			foreach (string mode in new[] { "Player", "Developer" })
			{
				string shown = s.Run("button " + mode, "button Needs a Name", "button Save Current", "show");
				Assert.Contains("gui button \"Needs a Name\"", shown);
				Assert.DoesNotContain("Save Current", shown);
			}
			// Neither a roster portrait nor an NPC file is written under the unset name.
			Assert.False(File.Exists(s.File("Roster/Unnamed Bastard.png")));
			Assert.False(File.Exists(s.File("NPCRoster/Unnamed Bastard.npc")));
		}
	}

	[Fact]
	public void NpcIsSavedToTheRosterAndLoadedBack()
	{
		using (Session s = new Session(prepare: d => Catalogue(d, "Healing Herb", "Worn Knife"), scene: "CharacterCreation2"))
		{
			s.Run("wait 1", "button Developer", NameField, "type Gorbag", NpcCrimeField, "type Poaching", "button Merchant", "button Animal",
				"click 199 410", "click 99 375", "click 74 318", "button Ransom / Shop 2", "button Worn Knife",
				"button Progression", "click 100 611", "button PackMule", "button Assign Skill", "button Basics", "button Save Current");
			// The saved NPC is read straight from its file, so these checks see what was written
			// rather than the editor's state.
			NPC npc = (NPC)EasySerializer.DeserializeObjectFromFile(s.File("NPCRoster/Gorbag.npc"));
			Assert.Equal("Poaching", npc.sCrime);
			Assert.Equal(4, npc.cBehaviour);
			Assert.Equal(1, npc.cIntelligence);
			Assert.Equal(10, npc.cMovement);
			Assert.Equal(10, npc.cLightRange);
			Assert.NotEqual(0.1f, npc.cLightColorR);
			Assert.Equal(1, npc.cAttackPriority);
			// Index 1 of boundItems is the slot picked with the Ransom / Shop 2 button.
			Assert.Equal("Worn Knife", npc.boundItems[1]);
			// The skill list holds the enum's int value, the same way Npc below stores skills.
			Assert.Equal(new List<int> { (int)skill.PackMule }, npc.cSkillList);

			// The fields are overwritten first, so loading Gorbag has to restore them.
			s.Run(NameField, "type Other", NpcCrimeField, "type Nothing", "button Gorbag", "button Load Selected");
			string shown = s.Run("show");
			Assert.Contains("gui textfield \"Gorbag\"", shown);
			Assert.Contains("gui textfield \"Poaching\"", shown);
			Assert.Contains("Movement 10", shown);
			Assert.Contains("gui grid \"Worn Knife\" at 1100,", shown);
			Assert.Contains("gui button \"PackMule\"", s.Run("button Progression", "show"));
		}
	}

	[Fact]
	public void DialoguePackIsSavedAndLoadedBack()
	{
		using (Session s = new Session(scene: "CharacterCreation2"))
		{
			s.Run("wait 1", "button Dialogue", PackNameField, "type Grumbles", HostileIntroField, "type Give me your gold.", "button Save Pack");
			Dialogue pack = (Dialogue)EasySerializer.DeserializeObjectFromFile(s.File("Dialogue/Grumbles.bbd"));
			Assert.Equal("Give me your gold.", pack.hostileIntro);

			// Button X clears the intro from the screen, and loading the saved pack brings it back
			// into the text area.
			Assert.DoesNotContain("Give me your gold.", s.Run("button X", "show"));
			Assert.Contains("gui textarea \"Give me your gold.\"", s.Run("button Grumbles", "button Load Pack", "show"));
		}
	}

	[Fact]
	public void MetricsShowsAreasCreaturesAndItems()
	{
		// Content empties and refills the data directories, so the totals below count only its
		// fixtures: two maps, four NPCs and four catalogue items.
		using (Session s = new Session(prepare: Content, scene: "Metrics"))
		{
			string shown = s.Run("wait 2", "show");
			// Both map files are counted, including Ruins, which the world does not list.
			Assert.Contains("Total Areas - 2", shown);
			Assert.Contains("\"Capacity - 10\"", shown);
			Assert.Contains("\"Upkeep - 825\"", shown);
			Assert.Contains("\"No Stronghold\"", shown);
			Assert.Contains("Total Creatures - 4", shown);
			Assert.Contains("Total Items - 4", shown);
			// Each creature gets a button, including Lonely, which no map places.
			foreach (string b in new[] { "Goblin", "Trader", "Lonely", "Drop 2", "Find 1" })
			{
				Assert.Contains("gui button \"" + b + "\"", shown);
			}
			Assert.Contains("gui button \"2\" at 860,80", shown);

			// The item sources further right show once the page is scrolled (its bottom scrollbar).
			shown = s.Run("click 1264 8", "show");
			foreach (string b in new[] { "Ransom 2", "Buy 1", "Craftable" })
			{
				Assert.Contains("gui button \"" + b + "\"", shown);
			}
		}
	}

	// A cave (in the world, capacity 10) where a hostile goblin stands twice, a boss whose knife is
	// no ransom stands once and a dagger lies, a ruin the world does not list, a trader selling a
	// key and a creature placed nowhere.
	private static void Content(string data)
	{
		// Deleting and recreating these four directories removes any content already in them, so
		// only what this method writes is reported.
		foreach (string dir in new[] { "MAPS", "NPCRoster", "CATALOGUE", "Core" })
		{
			if (Directory.Exists(Path.Combine(data, dir)))
			{
				Directory.Delete(Path.Combine(data, dir), true);
			}
			Directory.CreateDirectory(Path.Combine(data, dir));
		}
		Catalogue(data, "Healing Herb", "Worn Knife", "Dagger", "Rusty Key");
		// Every boundItems array here has eight entries, with the given names first and the rest
		// empty. The Goblin, for example, gets two names plus six empties.
		string[] none = Enumerable.Repeat(string.Empty, 8).ToArray();
		Npc(data, "Goblin", 1, new[] { "Healing Herb", "Worn Knife" }.Concat(none.Skip(2)).ToArray());
		Npc(data, "Trader", 4, new[] { "Rusty Key" }.Concat(none.Skip(1)).ToArray());
		Npc(data, "Lonely", 0, none);
		// The Chief's first slot is empty and the knife sits in slot 1, and the Boss skill is
		// added.
		Npc(data, "Chief", 1, new[] { string.Empty, "Worn Knife" }.Concat(none.Skip(2)).ToArray(), skill.Boss);
		// Cave's 4x4 attendee grid places the Goblin in two cells and the Chief in one, and the
		// other cells stay null.
		string[,] attendee = new string[4, 4];
		attendee[1, 1] = "Goblin";
		attendee[2, 3] = "Goblin";
		attendee[3, 3] = "Chief";
		// The chest's script spawns the Dagger, which is how an item comes to lie in the cave.
		EventData chest = new EventData { script = "spawnItem(Dagger);\nchallenge(thwart|5)" };
		EasySerializer.SerializeObjectToFile(new SaveData { properName = "Cave", attendee = attendee, eventsList = new List<EventData> { chest } }, Path.Combine(data, "MAPS/Cave.bbm"));
		EasySerializer.SerializeObjectToFile(new SaveData { properName = "Ruins", attendee = new string[4, 4], eventsList = new List<EventData>() }, Path.Combine(data, "MAPS/Ruins.bbm"));
		// The world lists only Cave, and the codex gives Cave a capacity of 10.
		WorldData world = new WorldData();
		world.Locations.Add(new LocationData { name = "Cave" });
		EasySerializer.SerializeObjectToFile(world, Path.Combine(data, "Core/WDBase.bbw"));
		EasySerializer.SerializeObjectToFile(new List<DungeonDescription> { new DungeonDescription { name = "Cave", capacity = 10, averageDistance = 100 } }, Path.Combine(data, "Core/WDCodex.bbw"));
	}

	private static void Npc(string data, string name, int behaviour, string[] items, params skill[] skills)
	{
		// Every NPC gets the dialogue name Plain and its skills as ints, and the file is written
		// to NPCRoster/<name>.npc.
		NPC npc = new NPC { cBehaviour = behaviour, boundItems = items, sDialogue = "Plain", cSkillList = skills.Select(k => (int)k).ToList() };
		EasySerializer.SerializeObjectToFile(npc, Path.Combine(data, "NPCRoster", name + ".npc"));
	}

	[Fact]
	public void NameBrainAcceptsRejectsAndSavesNames()
	{
		using (Session s = new Session(scene: "NameBrain"))
		{
			string shown = s.Run("wait 1", "button Work on Men's Names", "wait 1", "show");
			Assert.Contains("Total Words 20", shown);
			// The first generated name is the label drawn at 90,180, and its text sits between the
			// first pair of quotes.
			string first = shown.Split('\n').First(l => l.StartsWith("gui label") && l.EndsWith("at 90,180")).Split('"')[1];

			// Two accepts and one reject leave two names generated, because the rejected name is
			// not counted.
			Assert.Contains("Names Generated so far 2", s.Run("button Accept", "button Accept", "button Reject", "show"));
			s.Run("button Save Generated Names");
			// The saved file holds one line per accepted name, and its first line must be the name
			// shown first.
			string[] saved = File.ReadAllLines(s.File("WordSamples/generatedmen.txt"));
			Assert.Equal(2, saved.Length);
			Assert.Equal(first, saved[0]);
		}
	}
}
