using UnityEngine;

/// <summary>
/// The story scenes: level-up points (LevelUp), cutscenes (Cutscene) and the game over screen
/// (GameOver).
/// </summary>
public static partial class Scenes
{
	static partial void LevelUp()
	{
		Camera cam = Common(new Vector3(640, 360, 0));
		LevelUp l = Script<LevelUp>("LevelUp");
		l.cam = cam;
		l.bgMat = Mat("LevelUpBG", 1280, 720);
		l.olMat = Mat("LevelUpOverlay", 1280, 720);
		l.boMat = Mat("LevelUpBlackout", 4, 4);
		l.customCharShader = Shader.Find("CustomChar");
		l.panelHighlight = Prefab("PanelHighlight", typeof(ParticleSystem));
		l.panelFlashH = Prefab("PanelFlashH", typeof(ParticleSystem));
		l.panelFlashV = Prefab("PanelFlashV", typeof(ParticleSystem));
		l.smallSpark = Prefab("SmallSpark", typeof(ParticleSystem));
	}

	// Pictures 0-71: the scene pictures and, from 9 on, three per ally (portrait, epilogue, allied epilogue).
	private const int CutscenePictures = 72;

	static partial void Cutscene()
	{
		Camera cam = Common(new Vector3(640, 360, 0));
		Cutscene c = Script<Cutscene>("Cutscene");
		c.cam = cam;
		c.boMat = Mat("CutsceneBlackout", 4, 4);
		c.cutsceneMats = new Material[CutscenePictures];
		for (int i = 0; i < CutscenePictures; i++)
		{
			c.cutsceneMats[i] = Mat("Cutscene" + i, 1280, 720);
		}
	}

	static partial void GameOver()
	{
		Camera cam = Common(new Vector3(640, 360, 0));
		Dust();
		GameOverScript g = Script<GameOverScript>("GameOver");
		g.cam = cam;
		g.titleBGMat = Mat("TitleBG", 1280, 720);
		g.titleSongIndex = 0;
	}
}
