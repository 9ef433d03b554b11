using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Saving, loading and choosing the party, driven by input lines as a user types them.
/// </summary>
public class SaveTests
{
	private static SavedHero Hero(string name, string crime, float level, bool incapacitated = false)
	{
		SavedHero h = new SavedHero();
		h.name = name;
		h.crime = crime;
		h.level = level;
		h.incapacitated = incapacitated;
		return h;
	}

	/// <summary>
	/// A game in progress: four heroes, the first two in the party, the third incapacitated.
	/// </summary>
	private static void GameInProgress()
	{
		Paging.page = new Progress();
		Paging.page.heroes.Add(Hero("Ada", "Thief", 3));
		Paging.page.heroes.Add(Hero("Bram", "Forger", 1));
		Paging.page.heroes.Add(Hero("Cole", "Smuggler", 2, true));
		Paging.page.heroes.Add(Hero("Dax", "Poacher", 1));
		Paging.page.party = new[] { "Ada", "Bram", "", "" };
		Paging.page.location = "Lukatt Road";
	}

	/// <summary>
	/// Roster/<hero>.png as character creation leaves it: a 64x64 portrait whose columns 0 and 63
	/// carry the 180-byte record (gender 11, race 12, skin 15, body 17, outfit layers from 19) in
	/// clear pixels.
	/// </summary>
	private static void Roster(string data)
	{
		foreach (SavedHero h in Paging.page.heroes)
		{
			byte[] record = new byte[180];
			record[15] = 5;
			record[17] = 2;
			for (int i = 0; i < 40; i++)
			{
				record[20 + i * 4] = 255;
			}
			Session.Portrait(Path.Combine(data, "Roster", h.name + ".png"), record);
		}
	}

	[Fact]
	public void ASaveIsReadBackWithTheSameHeroesPartyAndLocation()
	{
		GameInProgress();
		using (Session s = new Session(prepare: Roster, scene: "SaveFiles"))
		{
			string shown = s.Run("wait 1", "point SaveFile3", "holdclick 0.7", "show");
			Assert.Contains("SAVE COMPLETE!", shown);
			Assert.Contains("Ada   00:00:0", shown);
			Assert.Contains("\\nLevel 3 Thief\\nBand of 4\\nLukatt Road", shown);
			Assert.True(File.Exists(s.File("Save/3.png")));
			Assert.Equal(new[] { "Ada", "Bram", "Cole", "Dax" }, File.ReadAllLines(s.File("Save/bnl")));
			Assert.Contains("[scene] Overworld", s.Run("press Return", "wait 2"));

			Paging.page = new Progress();
			s.Host.Start("TitlePage");
			Assert.Contains("Level 3 Thief", s.Run("wait 5", "press Load Game", "wait 4", "show"));
			Assert.Contains("[scene] Overworld", s.Run("point SaveFile3", "holdclick 0.7", "wait 2"));
			Assert.Equal(new[] { "Ada", "Bram", "Cole", "Dax" }, Paging.page.heroes.Select(h => h.name));
			Assert.Equal(new[] { "Ada", "Bram", "", "" }, Paging.page.party);
			Assert.Equal("Lukatt Road", Paging.page.location);
		}
	}

	[Fact]
	public void LoadListsEmptyAndUnreadableSlotsAndLoadsNeither()
	{
		GameInProgress();
		using (Session s = new Session(prepare: dir =>
		{
			File.WriteAllText(Path.Combine(dir, "Save", "save1"), "torn");
			// A whole save whose portrait is missing is still listed.
			EasySerializer.SerializeObjectToFile(Paging.page, Path.Combine(dir, "Save", "save2"));
		}, scene: "TitlePage"))
		{
			string shown = s.Run("wait 5", "press Load Game", "wait 4", "show");
			Assert.Contains("\\nIncomplete Data.\\nUnable to load.", shown);
			Assert.Contains("\\nLevel 3 Thief\\nBand of 4\\nLukatt Road", shown);
			Assert.Equal(6, shown.Split("\"\\nNew Save\"").Length - 1);
			string held = s.Run("point SaveFile1", "holdclick 1", "point SaveFile0", "holdclick 1", "wait 1");
			Assert.DoesNotContain("[scene]", held);
			Assert.Equal("Ada", Paging.page.heroes[0].name);
			Assert.Contains("[scene] TitlePage", s.Run("press Return", "wait 2"));
		}
	}

	[Fact]
	public void ClickingRosterAndPartySlotsChangesTheParty()
	{
		GameInProgress();
		using (Session s = new Session(prepare: Roster, scene: "PartyOrganization"))
		{
			Assert.Contains("\"Dax\\nLv 1 Poacher\"", s.Run("wait 1", "show"));
			// Dax's roster entry, then Bram's party slot.
			s.Run("click 856 530", "click 482 600");
			Assert.Equal(new[] { "Ada", "", "Dax", "" }, Paging.page.party);
			Assert.Contains("[scene] Overworld", s.Run("press Return", "wait 2"));
		}
	}

	[Fact]
	public void TheLeaderAndIncapacitatedHeroesAreRefused()
	{
		GameInProgress();
		using (Session s = new Session(prepare: Roster, scene: "PartyOrganization"))
		{
			// The leader's party slot, the leader's roster entry, then Cole's roster entry.
			s.Run("wait 1", "click 172 600", "click 136 530", "click 636 530");
			Assert.Equal(new[] { "Ada", "Bram", "", "" }, Paging.page.party);
		}
	}
}
