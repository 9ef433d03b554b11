using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The character creation scenes: the trial of a new game (CharacterCreation3) and the template
/// maker (CharacterCreationLight).
/// </summary>
public static partial class Scenes
{
	static partial void CharacterCreation3()
	{
		Camera cam = Common(new Vector3(640, 360, 0));
		ClickableSprites();
		CharacterCreation3 c = Script<CharacterCreation3>("CharacterCreation3");
		c.cam = cam;
		c.clothingSwatch = Swatch();
		c.swatchGrid = new Texture2D(64, 64);
		c.pip = new Texture2D(16, 16);
		c.base01 = new Texture2D(2040, 2048);
		c.outfitOverlay = new Texture2D(1920, 2048);
		c.backdrop = new List<Texture2D> { new Texture2D(64, 64) };
		c.backdropOverlay = new Texture2D(64, 64);
		c.bgMat = Mat("CreationBG", 1280, 720);
		c.olMat = Mat("CreationOverlay", 1280, 720);
		c.boMat = Mat("CreationBlackout", 4, 4);
		// Slots 0-130 of the aptitude panel; the coordinates place slots 0-20 on the back pane.
		c.LevelUpGameObject = new GameObject[131];
		c.LevelUpCoordinates = PanelCoordinates(436);
		c.panelHighlight = Prefab("PanelHighlight", typeof(ParticleSystem));
		c.panelFlashH = Prefab("PanelFlashH", typeof(ParticleSystem));
		c.panelFlashV = Prefab("PanelFlashV", typeof(ParticleSystem));
		c.smallSpark = Prefab("SmallSpark", typeof(ParticleSystem));
	}

	static partial void CharacterCreationLight()
	{
		Camera cam = Common(new Vector3(640, 360, 0));
		ClickableSprites();
		CharacterCreationLight c = Script<CharacterCreationLight>("CharacterCreationLight");
		c.cam = cam;
		c.clothingSwatch = Swatch();
		c.swatchGrid = new Texture2D(64, 64);
		c.pip = new Texture2D(16, 16);
		c.base01 = new Texture2D(2040, 2048);
		c.outfitOverlay = new Texture2D(1920, 2048);
		c.backdrop = new List<Texture2D> { new Texture2D(64, 64) };
		c.backdropOverlay = new Texture2D(64, 64);
		c.bgMat = Mat("CreationBG", 1280, 720);
		c.olMat = Mat("CreationOverlay", 1280, 720);
		c.boMat = Mat("CreationBlackout", 4, 4);
		c.LevelUpGameObject = new GameObject[131];
		c.panelHighlight = Prefab("PanelHighlight", typeof(ParticleSystem));
		c.panelFlashH = Prefab("PanelFlashH", typeof(ParticleSystem));
		c.panelFlashV = Prefab("PanelFlashV", typeof(ParticleSystem));
		c.smallSpark = Prefab("SmallSpark", typeof(ParticleSystem));
	}

	/// <summary>
	/// The swatches, mannequins and panel cells of these scenes are sprite buttons: the sprite
	/// prefab carries a collider of the sprite's size so that the mouse can click them.
	/// </summary>
	private static void ClickableSprites()
	{
		GameObject prefab = Prefab("sprite", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BoxCollider));
		prefab.GetComponent<BoxCollider>().size = new Vector3(16, 16, 1);
		GameObject.Find("Sprite").GetComponent<Sprite>().sprite = prefab;
	}

	/// <summary>
	/// The clothing palette: 8 columns of 10 distinct colours.
	/// </summary>
	private static Texture2D Swatch()
	{
		Texture2D t = new Texture2D(8, 10);
		for (int x = 0; x < 8; x++)
		{
			for (int y = 0; y < 10; y++)
			{
				t.SetPixel(x, y, new Color32((byte)(x * 32), (byte)(y * 25), (byte)(255 - x * 16 - y), 255));
			}
		}
		return t;
	}

	/// <summary>
	/// Positions of the aptitude panel's slots 0-20 on its back pane: level, alignment, HP, move,
	/// carry, unspent, refund on the left; Force/Guile/Magic label the rows and Attack/Defense/Utility
	/// the columns of the 3x3 trait grid (238 across, 174 down), whose origin is (gridX, 190).
	/// </summary>
	private static Vector3[] PanelCoordinates(float gridX)
	{
		Vector3[] c = new Vector3[21];
		c[0] = new Vector3(16, 16, -1);
		c[1] = new Vector3(48, 96, -1);
		c[8] = new Vector3(16, 160, -1);
		c[9] = new Vector3(16, 192, -1);
		c[10] = new Vector3(16, 224, -1);
		c[13] = new Vector3(16, 400, -1);
		c[14] = new Vector3(16, 440, -1);
		for (int i = 0; i < 3; i++)
		{
			c[15 + i] = new Vector3(gridX - 250, 190 + 174 * i, -1);
			c[18 + i] = new Vector3(gridX + 238 * i, 130, -1);
		}
		return c;
	}
}
