using UnityEngine;

/// <summary>
/// The developer tools: the character and NPC editor, the content report and the name generator.
/// </summary>
public static partial class Scenes
{
	static partial void CharacterCreation2()
	{
		Common(new Vector3(640, 360, 0));
		CharacterCreation2 c = Script<CharacterCreation2>("CharacterCreation2");
		c.bgCheckerboardMat = Mat("Checkerboard", 16, 16);
		c.skin = new GUISkin();
		c.paletteSwatch = new Texture2D(16, 16);
		// A colour ramp, so that a click on the palette picks a colour.
		c.palette = new Texture2D(64, 32);
		for (int y = 0; y < 32; y++)
		{
			for (int x = 0; x < 64; x++)
			{
				c.palette.SetPixel(x, y, new Color(x / 63f, y / 31f, 1f - x / 63f, 1f));
			}
		}
		c.paletteGrid = new Texture2D(64, 32);
		// 48x32 outfit cells of 40x64; the body sheet holds 51 cells of 40x64 a row, 32 rows;
		// the silhouettes are 24 cells; monster variations reach 17 cells of 120x64 a row and
		// 6 rows of 240x64 cells below 512.
		c.outfitOverlay = new Texture2D(1920, 2048);
		c.bodyBlackout = new Texture2D(960, 64);
		c.base01 = new Texture2D(2040, 2048);
		c.lightPalette = new Texture2D(64, 32);
		c.lightSwatch = new Texture2D(20, 20);
		c.backdrop = new Texture2D(64, 64);
		c.monsterOverlay = new Texture2D(2040, 896);
	}

	static partial void Metrics()
	{
		Common(new Vector3(640, 360, 0));
		Script<LookupScript>("LookupScript");
		Script<Metrics>("Metrics");
	}

	static partial void NameBrain()
	{
		Common(new Vector3(640, 360, 0));
		NameBrain n = Script<NameBrain>("NameBrain");
		n.bgCheckerboardMat = Mat("Checkerboard", 16, 16);
		n.skin = new GUISkin();
	}
}
