/*
 * Each test starts a fresh Session in the default Initialize boot scene and waits for the title
 * page. It then drives the menu by button label or screen position. Results are checked through
 * the show output, files in the session's data copy, or the host's Finished flag.
 */
using System.IO;
using Xunit;

/// <summary>
/// The title page, driven by input lines as a user types them.
/// </summary>
public class TitleTests
{
	/// <summary>
	/// StartShowsTheMainMenu expects each of these six labels as a text object.
	/// </summary>
	private static readonly string[] Menu = { "Start New Character", "Character Template", "Load Game", "Options", "Credits", "Quit" };

	[Fact]
	public void StartShowsTheMainMenu()
	{
		using (Session s = new Session())
		{
			string shown = s.Run("wait 5", "show");
			Assert.Contains("scene TitlePage", shown);
			foreach (string b in Menu)
			{
				Assert.Contains("text \"" + b + "\"", shown);
			}
			Assert.Contains("v1.0 Demo", shown);
		}
	}

	[Fact]
	public void OptionsAreWrittenAndReadBackAtTheNextStart()
	{
		using (Session s = new Session())
		{
			// Each choice is clicked where it is shown: music -, audio Never, visual Combat, Devil, Grouped, On, Rushed.
			s.Run("wait 5", "press Options", "wait 3", "click 380 550", "click 560 426", "click 440 346", "click 500 266",
				"click 940 426", "click 780 346", "click 900 266", "press Back to Main Menu", "wait 3");
			// The config is read straight from the session's data copy, so the asserts check what
			// was written to disk, not what is held in memory.
			config saved = (config)EasySerializer.DeserializeObjectFromFile(s.File("Config/BastardBondsConfig.bbc"));
			// One press of music minus is expected to leave 0.9, and effects stay at 1. The float
			// asserts compare to 3 decimal places.
			Assert.Equal(0.9f, saved.musicVolume, 3);
			Assert.Equal(1f, saved.effectsVolume, 3);
			Assert.Equal(2, saved.turnAlertAudio);
			Assert.Equal(1, saved.turnAlertVisual);
			Assert.True(saved.originalTitle && saved.inventoryGrouped && saved.textStatusUpdate && saved.fastMovement);

			// A second host on the same data folder starts from the boot scene. It must read the
			// written file back, which its options page shows as 90%.
			GameHost again = new GameHost(s.Data);
			again.Start();
			again.Run("wait 5");
			again.Run("press Options");
			again.Run("wait 3");
			Assert.Contains("text \"90%\"", again.Show());
		}
	}

	[Fact]
	public void CreditsShowTheCreditsFileUntilAClick()
	{
		using (Session s = new Session())
		{
			// The first line of the shipped credits file is the marker: it must appear after
			// Credits and be gone after one click.
			string line = File.ReadAllLines(s.File("Documents/Credits.txt"))[0];
			Assert.Contains(line, s.Run("wait 5", "press Credits", "wait 3", "show"));
			Assert.DoesNotContain(line, s.Run("click", "wait 3", "show"));
		}
	}

	[Fact]
	public void QuitEndsTheProgram()
	{
		using (Session s = new Session())
		{
			s.Run("wait 5", "press Quit", "wait 3");
			Assert.True(s.Host.Finished);
		}
	}

	[Fact]
	public void PWritesAScreenshot()
	{
		using (Session s = new Session())
		{
			s.Run("wait 1", "key P");
			Assert.True(File.Exists(s.File("Screenshots/Title_0.png")));
		}
	}

	[Theory]
	[InlineData("Start New Character", "CharacterCreation3")]
	[InlineData("Character Template", "CharacterCreationLight")]
	[InlineData("Load Game", "LoadFiles")]
	public void MenuButtonsLoadTheirScenes(string button, string scene)
	{
		using (Session s = new Session())
		{
			// Each row's button must log the scene it loads.
			Assert.Contains("[scene] " + scene, s.Run("wait 5", "press " + button, "wait 4"));
		}
	}
}
