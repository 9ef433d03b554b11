/*
 * Each test sets the static entry state before it creates the Session. That state is Paging.page
 * through Band, plus Paging.HOHero and Paging.LoadScene where a test needs them. The Session
 * constructor starts the scene at once, and the scene reads that state as it starts. The asserts
 * then read the same statics back to see what the scene changed. Session.Dispose resets HOHero and
 * LoadScene, and Band resets LoadScene, so no test inherits a queued hero or cutscene from an
 * earlier one.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>
/// The story scenes (LevelUp, Cutscene, GameOver), started through their real entry
/// states (Paging.HOHero, Paging.page, Paging.LoadScene) and driven by input lines as a user types them.
/// </summary>
public class StoryTests
{
	/// <summary>
	/// A band of two: the leader Ada and her rescuer Bram, who may lie injured.
	/// </summary>
	private static void Band(string location, bool bramInjured = false)
	{
		Paging.page = new Progress();
		Paging.page.heroes.Add(new SavedHero { name = "Ada", crime = "Convicted Thief" });
		Paging.page.heroes.Add(new SavedHero { name = "Bram", crime = "Forger", incapacitated = bramInjured });
		// An injured Bram stays in heroes but is left out of the party, so the NextMorning test
		// can see him put back into slot 1.
		Paging.page.party = new[] { "Ada", bramInjured ? "" : "Bram", "", "" };
		Paging.page.location = location;
		// Band leaves no cutscene pending, so a test that wants one must set LoadScene after
		// calling Band.
		Paging.LoadScene = cutscene.None;
	}

	private static holdoverHero Risen(string name, float from, float to)
	{
		// All six stats start at 1 and skills start empty, so any raise shows as a stat above 1.
		// The tests expect Risen("Ada", 1, 3) to open with two unspent points.
		return new holdoverHero { name = name, preXP = from, postXP = to, attack = 1, defense = 1, utility = 1, force = 1, guile = 1, magic = 1, skills = new List<int>() };
	}

	/// <summary>
	/// LevelUp reads the monster sheet that MapExplore writes before every level-up.
	/// </summary>
	private static void MonsterSheet(string data)
	{
		File.Copy(Path.Combine(data, "CustomSprites/AA-CustomSprites.png"), Path.Combine(data, "CustomSprites/AA-CustomMonsters.png"));
	}

	[Fact]
	public void LevelUpSpendsEachHerosPointsThenPlaysThePendingCutscene()
	{
		Band("Forfshire Overwatch");
		// Two heroes are queued with Ada first, and the NextMorning cutscene is queued to follow
		// the last of them.
		Paging.HOHero = new List<holdoverHero> { Risen("Ada", 1, 3), Risen("Bram", 1, 2) };
		Paging.LoadScene = cutscene.NextMorning;
		using (Session s = new Session(MonsterSheet, "LevelUp"))
		{
			Assert.Contains("Unspent : 2", s.Run("wait 4", "show"));
			// Spending one of Ada's two points on hit_0 is expected to show Fight at 4. Refund
			// then returns the point, so both directions are checked.
			string shown = s.Run("point hit_0", "click", "wait 1", "show");
			Assert.Contains("Unspent : 1", shown);
			Assert.Contains("Fight\\n4", shown);
			Assert.Contains("Unspent : 2", s.Run("press Refund", "wait 1", "show"));
			// hit_4 is clicked twice to spend both points, and Continue stores Ada and brings up
			// Bram. The asserts below expect defense and guile at 3 and force unchanged at 1.
			s.Run("point hit_4", "click", "wait 1", "click", "wait 1", "press Continue", "wait 2");
			Assert.Equal(3, Paging.page.heroes[0].defense);
			Assert.Equal(3, Paging.page.heroes[0].guile);
			Assert.Equal(1, Paging.page.heroes[0].force);
			Assert.Contains("Bram Level 2", s.Run("show"));
			// Bram's point goes to hit_8. Once the queue is empty, the pending cutscene loads and
			// HOHero is left empty.
			Assert.Contains("[scene] Cutscene", s.Run("point hit_8", "click", "wait 1", "press Continue", "wait 4"));
			Assert.Equal(2, Paging.page.heroes[1].magic);
			Assert.Empty(Paging.HOHero);
		}
	}

	[Fact]
	public void ContinueIsRefusedWhilePointsRemain()
	{
		Band("Forfshire Overwatch");
		Paging.HOHero = new List<holdoverHero> { Risen("Ada", 1, 3) };
		// The value is read before the session starts, so the assert below can show that the
		// refused Continue wrote nothing back to the saved hero.
		int attack = Paging.page.heroes[0].attack;
		using (Session s = new Session(MonsterSheet, "LevelUp"))
		{
			s.Run("wait 4", "point hit_0", "click", "wait 1", "press Continue", "wait 2");
			Assert.Single(Paging.HOHero);
			Assert.Equal(attack, Paging.page.heroes[0].attack);
			// X turns the panel over and brings the same hero back with the points unspent.
			Assert.Contains("Unspent : 2", s.Run("key X", "wait 2", "show"));
		}
	}

	[Fact]
	public void NextMorningTurnsItsPagesHealsTheRescuerAndGoesToTheOverworld()
	{
		// Bram starts injured and out of the party, and the cutscene is expected to restore him on
		// a later page.
		Band("Forfshire Overwatch", bramInjured: true);
		Paging.LoadScene = cutscene.NextMorning;
		using (Session s = new Session(scene: "Cutscene"))
		{
			string first = s.Run("wait 3", "key Return", "show");
			Assert.Contains("neck marks you as a Thief forever.", first);
			Assert.Contains("Bram seems to be doing much", s.Run("key Return", "key Return", "show"));
			// By the page that names Bram, he is already healed, back in party slot 1, and the
			// pending cutscene is cleared. All of this happens before the remaining pages are
			// turned.
			Assert.False(Paging.page.heroes[1].incapacitated);
			Assert.Equal("Bram", Paging.page.party[1]);
			Assert.Equal(cutscene.None, Paging.LoadScene);
			string rest = s.Run("click", "click", "wait 1", "key Return", "wait 1", "key Return", "wait 3");
			Assert.Contains("[scene] Overworld", rest);
		}
	}

	[Fact]
	public void GameOverNamesTheDeadLeaderAndReturnsToTitle()
	{
		Band("Forfshire Overwatch");
		using (Session s = new Session(scene: "GameOver"))
		{
			// A click while the buttons still slide in, before the text is written, does nothing.
			Assert.DoesNotContain("[scene]", s.Run("wait 1.5", "press Return to Title", "wait 2"));
			// Ada is first in both heroes and party, and her name is expected in the epitaph once
			// the text has been written.
			Assert.Contains("Ada is dead.\\nJustice has been served.", s.Run("wait 5", "show"));
			Assert.Contains("[scene] TitlePage", s.Run("press Return to Title", "wait 3"));
			Assert.DoesNotContain("Exception", s.Out);
		}
	}

	[Fact]
	public void ContinueLoadsTheAutosaveIntoTheOverworld()
	{
		Band("Forfshire Overwatch");
		Progress saved = new Progress();
		saved.heroes.Add(new SavedHero { name = "Ada" });
		saved.party = new[] { "Ada", "", "", "" };
		saved.location = "Forfshire Overwatch";
		// Money 77 marks the autosave, so the assert below can tell the loaded save apart from the
		// band that Band built.
		saved.Money = 77;
		using (Session s = new Session(d => EasySerializer.SerializeObjectToFile(saved, Path.Combine(d, "Save/autosave")), "GameOver"))
		{
			Assert.Contains("[scene] Overworld", s.Run("wait 5", "press Continue", "wait 3"));
			Assert.Equal(77, Paging.page.Money);
		}
	}

	[Fact]
	public void ContinueInThePrisonRevivesBothHeroesAndReplaysIt()
	{
		Band("The Stocks of Lukatt", bramInjured: true);
		// With both heroes incapacitated in the prison, Continue is expected to replay MapExplore
		// instead of going to the Overworld, and to clear both flags.
		Paging.page.heroes[0].incapacitated = true;
		using (Session s = new Session(scene: "GameOver"))
		{
			Assert.Contains("[scene] MapExplore", s.Run("wait 5", "press Continue", "wait 1"));
			Assert.False(Paging.page.heroes[0].incapacitated);
			Assert.False(Paging.page.heroes[1].incapacitated);
		}
	}

	[Fact]
	public void BackQuoteOpensTheDeveloperMenuWhoseButtonsLoadTheirScenes()
	{
		Band("Forfshire Overwatch");
		using (Session s = new Session(scene: "GameOver"))
		{
			string shown = s.Run("wait 5", "key BackQuote", "show");
			Assert.Contains("gui label \"Developer Menu\"", shown);
			Assert.Contains("gui button \"Map Editor\"", shown);
			// The button is pressed by its Map Generator label and is expected to load the
			// MapCreation scene.
			Assert.Contains("[scene] MapCreation", s.Run("button Map Generator", "wait 1"));
		}
	}
}
