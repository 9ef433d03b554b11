using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The saved-game scenes (LoadFiles, SaveFiles) and the party scene (PartyOrganization).
/// </summary>
public static partial class Scenes
{
	static partial void LoadFiles()
	{
		Camera cam = Common(new Vector3(640, 360, 0));
		SlotPanels();
		LoadFiles l = Script<LoadFiles>("LoadFiles");
		l.cam = cam;
		l.LRMat = new Material("LR");
		l.cameraTransition = Mat("CameraTransition", 64, 64);
		l.basicMat = new Material("Basic");
		l.CharacterTemplate = new Texture2D(64, 64);
	}

	static partial void SaveFiles()
	{
		Camera cam = Common(new Vector3(640, 360, 0));
		SlotPanels();
		SaveFiles s = Script<SaveFiles>("SaveFiles");
		s.cam = cam;
		s.LRMat = new Material("LR");
		s.cameraTransition = Mat("CameraTransition", 64, 64);
		s.basicMat = new Material("Basic");
		s.CharacterTemplate = new Texture2D(64, 64);
		s.backdropOverlay = new Texture2D(64, 64);
		s.backdrop = new List<Texture2D> { new Texture2D(64, 64) };
		s.charBase = new Texture2D(2048, 2048);
		s.charOL = new Texture2D(2048, 2048);
	}

	static partial void PartyOrganization()
	{
		Camera cam = Common(new Vector3(640, 360, 0));
		// The party slots (351) and roster slots (352) at the size they are drawn, centred, so
		// that a click on one reaches its button.
		Panels(new Dictionary<int, Rect> { { 351, new Rect(0, 0, 300, 100) }, { 352, new Rect(0, 0, 240, 50) } }, true);
		PartyOrganization p = Script<PartyOrganization>("PartyOrganization");
		p.cam = cam;
		p.LRMat = new Material("LR");
		p.cameraTransition = Mat("CameraTransition", 64, 64);
		p.basicMat = new Material("Basic");
		p.CharacterTemplate = new Texture2D(64, 64);
		p.charBase = new Texture2D(2048, 2048);
		p.charOL = new Texture2D(2048, 2048);
		p.monsterVariations = new Texture2D(2048, 1024);
		p.CustomCharShader = Shader.Find("CustomChar");
	}

	// The save-slot panel (sprite 299) is drawn 600 by 160 from its top-left corner, where the
	// hold outline is traced.
	private static void SlotPanels()
	{
		Panels(new Dictionary<int, Rect> { { 299, new Rect(0, 0, 600, 160) } }, false);
	}

	/// <summary>
	/// Collection 7 again, with the given sprites at their drawn sizes (centred, or anchored at the
	/// top-left corner) instead of the blank 16x16 placeholders.
	/// </summary>
	private static void Panels(Dictionary<int, Rect> sized, bool centred)
	{
		string[] names = new string[SpritesPerCollection];
		Rect[] rects = new Rect[SpritesPerCollection];
		Vector2[] anchors = new Vector2[SpritesPerCollection];
		for (int i = 0; i < SpritesPerCollection; i++)
		{
			names[i] = "Collection7_" + i;
			rects[i] = new Rect((i % 64) * 16, (i / 64) * 16, 16, 16);
			anchors[i] = new Vector2(8, 8);
			Rect r;
			if (sized.TryGetValue(i, out r))
			{
				rects[i] = r;
				anchors[i] = centred ? new Vector2(r.width / 2, r.height / 2) : Vector2.zero;
			}
		}
		GameObject.Find("Sprite").GetComponent<Sprite>().spriteCollections[7] = tk2dSpriteCollectionData.CreateFromTexture(sheet, tk2dSpriteCollectionSize.PixelsPerMeter(1), names, rects, anchors);
	}
}
