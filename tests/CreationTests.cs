/*
 * Drives the game through Session with scripted input lines, then checks the results in three
 * places: the text that "show" prints, private fields read by reflection, and the 180-byte record
 * that Record pulls out of a roster portrait PNG. Shared step arrays bring each test to the trial
 * or to the template maker. Points builds the repeated presses that spend aptitude points. Each
 * test owns its Session in a using block, and the order of lines in a Run matters, because the
 * waits give scenes time to load before the next press.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Character creation, the new game's trial (CharacterCreation3) and the template maker
/// (CharacterCreationLight), driven by input lines as a user types them.
/// </summary>
public class CreationTests
{
	// Title -> the trial's appearance panel: the intro texts typed out and clicked past.
	private static readonly string[] NewCharacter = { "wait 5", "press Start New Character", "wait 8", "key Return", "wait 4", "key Return", "wait 3" };
	/// <summary>
	/// Reaches the template maker's first panel from the title; unlike NewCharacter it has no intro
	/// text to click past.
	/// </summary>
	private static readonly string[] Template = { "wait 5", "press Character Template", "wait 6" };

	/// <summary>
	/// Repeats a press and a one-second wait n times and flattens them, so Points("hit_0", 3) gives
	/// six lines: press, wait, press, wait, press, wait. An n of zero gives an empty array.
	/// </summary>
	private static string[] Points(string cell, int n)
	{
		return Enumerable.Repeat(new[] { "press " + cell, "wait 1" }, n).SelectMany(l => l).ToArray();
	}

	/// <summary>
	/// The 180-byte record the roster portrait carries in its columns 0 and 63, read as the game
	/// reads it.
	/// </summary>
	private static byte[] Record(string file)
	{
		// The 4x4 size is only a starting size, because LoadImage replaces it with the PNG's own
		// dimensions.
		Texture2D t = new Texture2D(4, 4);
		t.LoadImage(File.ReadAllBytes(file));
		byte[] y = new byte[180];
		// Sixty pixels of three bytes each fill the 180 bytes. Even i reads column 0 and odd i
		// reads column 63, both on row i / 2, so i = 5 reads column 63, row 2, into bytes 15 to
		// 17.
		for (int i = 0; i < 60; i++)
		{
			Color32 c = (Color32)t.GetPixel(63 * (i % 2), i / 2);
			y[i * 3] = c.r;
			y[1 + i * 3] = c.g;
			y[2 + i * 3] = c.b;
		}
		return y;
	}

	[Fact]
	public void NewGameWritesTheRosterRecordAndStartsTheStoryWithTheRescuer()
	{
		using (Session s = new Session())
		{
			string log = s.Run(NewCharacter);
			log += s.Run("press Wom2", "click 155 477", "press mannequin", "press Proceed with the Trial", "wait 4",
				"type Bob", "press Proceed with the Trial", "wait 5", "press Murder", "wait 6",
				"press Tell the court I have not committed murder.", "wait 8",
				"key Return", "wait 5", "key Return", "wait 4", "key Return", "wait 6", "key Return", "wait 6",
				"key Return", "wait 10", "key Return", "wait 6", "key Return", "wait 4", "key Return", "wait 4", "key Return", "wait 6",
				"press No, I am not a murderer.", "wait 14", "key Return", "wait 3");
			// Ten points are unspent after the trial, and the six presses on hit_0 and four on
			// hit_4 below spend exactly those ten before the escape.
			Assert.Contains("text \"Unspent : 10\"", s.Run("press Escape from your cell", "wait 3", "show"));
			log += s.Run(Points("hit_0", 6));
			log += s.Run(Points("hit_4", 4));
			log += s.Run("press Escape from your cell", "wait 6", "press Violent", "wait 6", "key Return", "wait 4");

			byte[] r = Record(s.File("Roster/Bob.png"));
			Assert.Equal(new byte[] { 0, 0, 0 }, r.Take(3));
			Assert.Equal(20, r.Skip(5).Take(6).Sum(b => b));
			Assert.Equal(new byte[] { 1, 0 }, r.Skip(11).Take(2));
			Assert.Equal(2 * 4, r[15]);
			Assert.Equal(11, r[16]);
			Assert.Equal(2, r[17]);
			Assert.Equal(63, r[20]);
			Assert.Equal(128, r[24]);

			// After the escape both heroes exist and lead the party, with the new character first.
			Assert.Equal(new[] { "Bob", "Greave" }, Paging.page.heroes.Select(h => h.name));
			Assert.Equal(new[] { "Bob", "Greave" }, Paging.page.party.Take(2));
			Assert.Equal("Alleged Murderer", Paging.page.heroes[0].crime);
			Assert.Equal("The Stocks of Lukatt", Paging.page.location);
			// log collects the output of every Run, so this shows that the story scene was entered
			// at some point after creation.
			Assert.Contains("[scene] MapExplore", log);
		}
	}

	[Fact]
	public void LoadOutfitCopiesBodySkinAndOutfitFromARosterPortrait()
	{
		// Builds a portrait record by hand instead of through the trial; Session.Portrait writes
		// it into the PNG columns that Record reads.
		byte[] record = new byte[180];
		record[12] = 1;
		record[17] = 3;
		record[15] = 2 * 4 + 1;
		record[14] = 4;
		record[20] = 5;
		record[21] = 10;
		record[22] = 20;
		record[23] = 30;
		// Every four-byte slot from 24 to 176 holds 128, and the first assertions find only the
		// piece at 20 in outfitPieces. Setting byte 24 to 7 later is what adds the second piece.
		for (int i = 1; i < 40; i++)
		{
			record[20 + i * 4] = 128;
		}
		// prepare runs before the game starts, so Tia.png is already on the roster list that Load
		// Outfit shows.
		using (Session s = new Session(prepare: dir => Session.Portrait(Path.Combine(dir, "Roster/Tia.png"), record)))
		{
			s.Run(NewCharacter);
			s.Run("press Load Outfit", "wait 1", "press Tia", "wait 1");
			string shown = s.Run("show");

			CharacterCreation3 cc = GameObject.Find("CharacterCreation3").GetComponent<CharacterCreation3>();
			Assert.Equal(15, Field<int>(cc, "CCBody"));
			Assert.Equal(2, Field<int>(cc, "CCSkin"));
			Assert.Equal(1, Field<int>(cc, "CCHue"));
			Assert.Equal(new[] { 5 }, Field<List<int>>(cc, "outfitPieces"));
			Assert.Contains("text \"Bandana\"", shown);

			// The template maker loads a second piece dyed pure black with its colour.
			record[24] = 7;
			// Overwrites the same portrait, so the template maker's list loads the changed record.
			Session.Portrait(s.File("Roster/Tia.png"), record);
			// Holding Escape for three seconds returns to the title, which is where the Template
			// steps expect to start.
			s.Run("hold Escape 3", "wait 1");
			s.Run(Template.Concat(new[] { "press Load Outfit", "wait 1", "press Tia", "wait 1" }).ToArray());
			CharacterCreationLight cl = GameObject.Find("CharacterCreationLight").GetComponent<CharacterCreationLight>();
			Assert.Equal(new[] { 5, 7 }, Field<List<int>>(cl, "outfitPieces"));
			Assert.Equal(2, Field<List<Color>>(cl, "outfitColors").Count);
			// s.Out holds the game's whole output, so an exception logged anywhere during either
			// load fails the test.
			Assert.DoesNotContain("Exception", s.Out);
		}
	}

	[Fact]
	public void TemplateWritesTheRosterPortraitAndReturnsToTheTitle()
	{
		using (Session s = new Session())
		{
			string log = s.Run(Template);
			log += s.Run("press Orc3", "press Next Step", "wait 4", "type Tia", "press Submit this Name", "wait 4",
				"press Heresy", "wait 4", "press Tell the court I have committed heresy.", "wait 4",
				"press It is true. I am a heretic.", "wait 3");
			// Every aptitude label and cell of the pane is on screen.
			string pane = s.Run("show");
			foreach (string label in new[] { "Force", "Attack", "Utility", "Labour", "Thwart", "Weave" })
			{
				// Each label is followed by an escaped newline and the value 1 in the shown text.
				Assert.Contains("text \"" + label + "\\n1\"", pane);
			}
			List<GameObject> cells = Engine.Objects.Where(o => o != null && o.name.StartsWith("hit_")).ToList();
			Assert.NotEmpty(cells);
			// WorldToScreenPoint gives pixels, so every aptitude cell must land within the
			// screen's width.
			Assert.All(cells, o => Assert.InRange(Camera.main.WorldToScreenPoint(o.transform.position).x, 0, Screen.width));
			log += s.Run(Points("hit_2", 10));
			log += s.Run("press Escape from your cell", "wait 4", "press Timid", "wait 5");

			byte[] r = Record(s.File("Roster/Tia.png"));
			Assert.Equal(new byte[] { 2, 1, 1 }, r.Take(3));
			Assert.Equal(new byte[] { 10, 10 }, r.Skip(7).Take(2));
			Assert.Equal(10, r[16]);
			Assert.Equal(3, r[17]);
			// Searching only after the template maker's scene line ensures that this title load
			// comes after creation, not the title seen at start. If that line is missing, IndexOf
			// gives -1 and Substring throws.
			Assert.Contains("[scene] TitlePage", log.Substring(log.IndexOf("[scene] CharacterCreationLight")));
		}
	}

	[Fact]
	public void HeldEscapeReturnsToTheTitleAndTheScreenshotKeysWriteFiles()
	{
		using (Session s = new Session())
		{
			s.Run(NewCharacter);
			// F1 in the trial and P in the template maker each write exactly one screenshot, and
			// the two are told apart by their file prefix.
			Assert.Contains("[scene] TitlePage", s.Run("key F1", "hold Escape 3", "wait 1"));
			Assert.Contains("[scene] TitlePage", s.Run(Template.Concat(new[] { "key P", "hold Escape 3", "wait 1" }).ToArray()));
			Assert.Single(Directory.GetFiles(s.File("Screenshots"), "Creation_*.png"));
			Assert.Single(Directory.GetFiles(s.File("Screenshots"), "Template_*.png"));
		}
	}

	[Fact]
	public void NamesOfNPCsAndPCRandomAreRefused()
	{
		// An empty Greave.npc is all it takes for the name to be refused.
		using (Session s = new Session(prepare: dir => File.WriteAllText(Path.Combine(dir, "NPCRoster/Greave.npc"), string.Empty)))
		{
			s.Run(Template);
			s.Run("press Next Step", "wait 4");
			// The name is typed in lower case and is still refused, and it is then expected among
			// the lines of Save/bnl.
			string refused = s.Run("type greave", "press Submit this Name", "wait 8", "show");
			Assert.Contains("notorious", refused);
			Assert.DoesNotContain("text \"Heresy\"", refused);
			Assert.Contains("Greave", File.ReadAllLines(s.File("Save/bnl")));

			// key Return submits like the button. PCRandom is refused with no NPC file behind it,
			// while Tia is accepted.
			Assert.DoesNotContain("text \"Heresy\"", s.Run("type PCRandom", "key Return", "wait 8", "show"));
			Assert.Contains("text \"Heresy\"", s.Run("type Tia", "key Return", "wait 4", "show"));
		}
	}

	[Fact]
	public void EscapeFromTheCellIsRefusedWhilePointsRemain()
	{
		using (Session s = new Session())
		{
			s.Run(Template);
			s.Run("press Next Step", "wait 4", "type Tia", "press Submit this Name", "wait 4", "press Random", "wait 4",
				"press guilty", "wait 4", "press guilty", "wait 3");
			// Nine presses leave one of the ten points unspent, so the escape is refused and the
			// next panel's Timid choice never shows.
			s.Run(Points("hit_0", 9));
			string shown = s.Run("press Escape from your cell", "wait 3", "show");
			Assert.Contains("text \"Unspent Points : 1\"", shown);
			Assert.DoesNotContain("text \"Timid\"", shown);
		}
	}

	/// <summary>
	/// Reads a private instance field by name. A wrong name makes GetField return null and the call
	/// throw, and a wrong T fails the cast.
	/// </summary>
	private static T Field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}
}
