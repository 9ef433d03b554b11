/*
 * Builds the objects of a scene when the engine loads it by name. Build picks the scene's builder,
 * and every builder except Initialize's starts with Common, which makes the tagged camera, the
 * thirteen sprite collections and the helper singletons the scene scripts look up. The small
 * helpers below make blank prefabs, materials, sprite sheets and audio clips. Prefab gives each
 * BoxCollider a default size that later steps resize. The static sheet texture is made by the
 * first Collection call and shared by every later collection, including the ones Panels builds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What each Unity scene holds: the camera, the helper singletons and the scene's script with its
/// inspector fields, as blank placeholders of the sizes the code reads. A scene name with no
/// script here loads an empty scene.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// Called through Engine.SceneBuilder, which the GameHost constructor sets. Initialize gets
	/// only its own script, without the camera or singletons of Common.
	/// </summary>
	public static void Build(string name)
	{
		// The log line goes to standard output, the same stream as the replies to input lines, so
		// a scene change shows between them.
		Console.WriteLine("[scene] " + name);
		switch (name)
		{
		case "Initialize":
			Obj("Initialize").AddComponent<Initialize>();
			break;
		case "TitlePage":
			// The title page has no builder of its own: Common's camera goes straight to Title.
			Title(Common(new Vector3(640, 360, 0)));
			break;
		case "CharacterCreation3": CharacterCreation3(); break;
		case "CharacterCreationLight": CharacterCreationLight(); break;
		case "LoadFiles": LoadFiles(); break;
		case "SaveFiles": SaveFiles(); break;
		case "PartyOrganization": PartyOrganization(); break;
		case "Overworld": Overworld(); break;
		case "MapExplore": MapExplore(); break;
		case "LevelUp": LevelUp(); break;
		case "Cutscene": Cutscene(); break;
		case "GameOver": GameOver(); break;
		case "MapEditor": MapEditor(); break;
		case "CharacterCreation2": CharacterCreation2(); break;
		case "Metrics": Metrics(); break;
		case "NameBrain": NameBrain(); break;
		}
	}

	// Each scene's builder lives in its own file (Scenes.<Area>.cs); a scene without one loads empty.
	static partial void CharacterCreation3();
	static partial void CharacterCreationLight();
	static partial void LoadFiles();
	static partial void SaveFiles();
	static partial void PartyOrganization();
	static partial void Overworld();
	static partial void MapExplore();
	static partial void LevelUp();
	static partial void Cutscene();
	static partial void GameOver();
	static partial void MapEditor();
	static partial void CharacterCreation2();
	static partial void Metrics();
	static partial void NameBrain();

	private static void Title(Camera cam)
	{
		Dust();
		TitlePage t = Script<TitlePage>("TitlePage");
		t.cam = cam;
		t.titleBGMat = Mat("TitleBG", 1280, 720);
		t.titleLogoMat = Mat("TitleLogo", 512, 256);
		t.titleCensoredMat = Mat("TitleCensored", 1280, 720);
		t.titleSongIndex = 0;
	}

	// Placeholder sizes: every collection holds this many blank 16x16 sprites, more than any index the code uses.
	private const int SpritesPerCollection = 2048;
	private const int Collections = 13;

	/// <summary>
	/// The camera and the helper singletons that every playing scene holds. Returns the camera.
	/// </summary>
	private static Camera Common(Vector3 camPos)
	{
		GameObject camObj = Obj("Main Camera");
		// Camera.main, which GameHost.Point and Show use to turn world positions into screen
		// positions, finds the camera by this tag.
		camObj.tag = "MainCamera";
		camObj.transform.position = camPos;
		Camera cam = camObj.AddComponent<Camera>();

		// Thirteen collections give indexes 0-12, so both SpriteCollections values, 7 and 11,
		// exist. Sprite and Icons below are handed this same array object.
		tk2dSpriteCollectionData[] collections = new tk2dSpriteCollectionData[Collections];
		for (int i = 0; i < Collections; i++)
		{
			collections[i] = Collection("Collection" + i, SpritesPerCollection);
		}

		Sprite sprite = Script<Sprite>("Sprite");
		sprite.sprite = Prefab("sprite", typeof(MeshRenderer), typeof(tk2dSprite));
		sprite.animatedSprite = Prefab("animatedSprite", typeof(MeshRenderer), typeof(tk2dSprite), typeof(tk2dSpriteAnimator));
		sprite.spriteCollections = collections;
		sprite.spriteAnimation = new tk2dSpriteAnimation();

		Icons icons = Script<Icons>("Icons");
		icons.icon = Prefab("icon", typeof(MeshRenderer), typeof(tk2dSprite));
		icons.spriteCollections = collections;

		PixelGUI pg = Script<PixelGUI>("PixelGUI");
		pg.Padding = new Vector3(8, 8, 0);
		pg.textField = Prefab("textField", typeof(MeshRenderer), typeof(TextMesh));
		pg.frame = Prefab("frame", typeof(MeshRenderer), typeof(tk2dSlicedSprite));
		pg.GUIButton = WithText(Prefab("GUIButton", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BoxCollider), typeof(tk2dUIItem)), 1, 64, 32);
		pg.GUITitlebar = WithText(Prefab("GUITitlebar", typeof(MeshRenderer), typeof(tk2dSprite)), 1, 128, 32);
		pg.GUIMessage = WithText(Prefab("GUIMessage", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BoxCollider)), 2, 512, 200);
		pg.GUIMiniMap = Prefab("GUIMiniMap", typeof(MeshRenderer), typeof(tk2dSprite));
		pg.InventoryPanel = Prefab("InventoryPanel", typeof(MeshRenderer), typeof(tk2dSprite));
		pg.DDIcon = Prefab("DDIcon", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BoxCollider), typeof(ItemSlotScript));
		pg.DDCarry = Prefab("DDCarry", typeof(MeshRenderer), typeof(tk2dSprite), typeof(ItemFloatingScript));
		pg.GUISquarePanel = WithText(Prefab("GUISquarePanel", typeof(MeshRenderer), typeof(tk2dSprite)), 1, 64, 32);
		pg.GUIChallengeButton = WithText(Prefab("GUIChallengeButton", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BoxCollider), typeof(tk2dUIItem)), 1, 64, 32);
		// No WithText here: this prefab carries its own TextMesh, and its collider keeps Prefab's
		// default 64x32.
		pg.GUIFollowButton = Prefab("GUIFollowButton", typeof(MeshRenderer), typeof(TextMesh), typeof(tk2dSprite), typeof(BoxCollider), typeof(tk2dUIItem));
		pg.QueueArrow = Prefab("QueueArrow", typeof(MeshRenderer), typeof(tk2dSlicedSprite));
		pg.MainMenuButton = WithText(Prefab("MainMenuButton", typeof(MeshRenderer), typeof(BoxCollider), typeof(tk2dUIItem)), 1, 300, 32);
		// The option choices sit 120 apart: each one's collider takes only the clicks on that choice.
		pg.MainMenuAdjust = WithText(Prefab("MainMenuAdjust", typeof(MeshRenderer), typeof(BoxCollider), typeof(tk2dUIItem)), 1, 100, 32);
		// The quick panel holds three text children and then eight sprite children, under an
		// object carrying LOC.
		GameObject quick = Prefab("QuickPanel", typeof(LOC));
		for (int i = 0; i < 3; i++)
		{
			Child(quick, Prefab("QuickText" + i, typeof(MeshRenderer), typeof(TextMesh)));
		}
		for (int i = 0; i < 8; i++)
		{
			Child(quick, Prefab("QuickSprite" + i, typeof(MeshRenderer), typeof(tk2dSprite)));
		}
		pg.QuickPanel = quick;

		Effects fx = Script<Effects>("Effects");
		fx.EffectList = new List<GameObject>();
		// 105 effects cover indexes 0-104. EffectType.RedMapFade (104) is the highest named one,
		// and the condition markers of effectIndex sit at 89-102.
		for (int i = 0; i < 105; i++)
		{
			fx.EffectList.Add(Prefab("Effect" + i, typeof(MeshRenderer), typeof(tk2dSprite), typeof(ParticleSystem)));
		}
		fx.effects = Obj("effects");

		GAudio audio = Script<GAudio>("GAudio");
		// 40 music tracks of 120 s and 256 sound effects of 0.5 s. The named SFX indexes (4 and
		// 55-57) all fall inside.
		audio.MUSIC = Clips("Music", 40, 120f);
		audio.SFX = Clips("SFX", 256, 0.5f);

		return cam;
	}

	private static void Dust()
	{
		Obj("DUST").AddComponent<ParticleSystem>();
	}

	private static GameObject Obj(string name)
	{
		return new GameObject(name);
	}

	/// <summary>
	/// A scene object holding the script; its fields are set before the scene's Awake calls run.
	/// </summary>
	private static T Script<T>(string name) where T : MonoBehaviour
	{
		return Obj(name).AddComponent<T>();
	}

	private static GameObject Prefab(string name, params Type[] components)
	{
		GameObject go = Engine.MakePrefab(name);
		foreach (Type t in components)
		{
			go.AddComponent(t);
		}
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box != null)
		{
			// This is the default for any collider. WithText and the scene builders that need
			// another size set it afterwards, so their change has to come after this call.
			box.size = new Vector3(64, 32, 1);
		}
		return go;
	}

	private static void Child(GameObject parent, GameObject child)
	{
		child.transform.parent = parent.transform;
	}

	/// <summary>
	/// Gives a prefab n child text labels and a collider of the given size round its origin.
	/// </summary>
	private static GameObject WithText(GameObject go, int n, float w, float h)
	{
		for (int i = 0; i < n; i++)
		{
			// GameHost.Press finds buttons through GetComponentInChildren<TextMesh>, so these
			// labels let a button be pressed by the text it shows. On a prefab without a
			// BoxCollider, w and h go unused.
			Child(go, Prefab(go.name + "Text" + i, typeof(MeshRenderer), typeof(TextMesh)));
		}
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box != null)
		{
			box.size = new Vector3(w, h, 1);
		}
		return go;
	}

	private static Material Mat(string name, int w, int h)
	{
		Material m = new Material(name);
		m.mainTexture = new Texture2D(w, h);
		return m;
	}

	private static Texture2D sheet;

	private static tk2dSpriteCollectionData Collection(string name, int count)
	{
		string[] names = new string[count];
		Rect[] rects = new Rect[count];
		Vector2[] anchors = new Vector2[count];
		for (int i = 0; i < count; i++)
		{
			names[i] = name + "_" + i;
			// Cells run 64 to a row. For example, sprite 130 sits at ((130 % 64)*16, (130 /
			// 64)*16) = (32, 32) and is anchored at its centre (8, 8).
			rects[i] = new Rect((i % 64) * 16, (i / 64) * 16, 16, 16);
			anchors[i] = new Vector2(8, 8);
		}
		// Only the first call creates the sheet, sized from its count: 2048 sprites give 1024 by
		// 16*(32+1) = 528 pixels. Later collections reuse it, and so does Panels, which therefore
		// needs Common to have run first.
		if (sheet == null)
		{
			sheet = new Texture2D(1024, 16 * (count / 64 + 1));
		}
		return tk2dSpriteCollectionData.CreateFromTexture(sheet, tk2dSpriteCollectionSize.PixelsPerMeter(1), names, rects, anchors);
	}

	private static AudioClip[] Clips(string name, int n, float length)
	{
		AudioClip[] clips = new AudioClip[n];
		for (int i = 0; i < n; i++)
		{
			clips[i] = new AudioClip(name + i, length);
		}
		return clips;
	}
}
