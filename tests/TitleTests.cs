using System.IO;
using Xunit;

/// <summary>
/// J1-J4, J44: the title page, driven by input lines as a user types them.
/// </summary>
public class TitleTests
{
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
			s.Run("wait 5", "press Options", "wait 3", "press -", "press Rushed", "press Off", "press Back to Main Menu", "wait 3");
			config saved = (config)EasySerializer.DeserializeObjectFromFile(s.File("Config/BastardBondsConfig.bbc"));
			Assert.Equal(0.9f, saved.musicVolume, 3);
			Assert.True(saved.fastMovement);
			Assert.False(saved.textStatusUpdate);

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
			Assert.Contains("[scene] " + scene, s.Run("wait 5", "press " + button, "wait 4"));
		}
	}
}
