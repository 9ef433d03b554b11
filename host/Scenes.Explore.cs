using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// The level scene: the camera and singletons, then MapExplore with its inspector fields.
	/// </summary>
	static partial void MapExplore()
	{
		Common(Vector3.zero);
		// The minimap and the effects are read through their renderers' materials.
		PixelGUI pg = GameObject.Find("PixelGUI").GetComponent<PixelGUI>();
		pg.GUIMiniMap.GetComponent<MeshRenderer>().sharedMaterial = Mat("MiniMap", 160, 160);
		// Labels carry LOC (the HUD animates one); the follow-style icons carry a tk2dButton.
		if (pg.textField.GetComponent<LOC>() == null)
		{
			pg.textField.AddComponent<LOC>();
		}
		if (pg.GUIFollowButton.GetComponent<tk2dButton>() == null)
		{
			pg.GUIFollowButton.AddComponent<tk2dButton>();
		}
		// Item slots sit 36 apart: their colliders must not overlap.
		pg.DDIcon.GetComponent<BoxCollider>().size = new Vector3(32, 32, 1);
		foreach (GameObject fx in GameObject.Find("Effects").GetComponent<Effects>().EffectList)
		{
			fx.GetComponent<MeshRenderer>().sharedMaterial = new Material("Effect");
		}
		// The smithing recipes come from the scene's LookupScript.
		Script<LookupScript>("LookupScript");
		MapExplore m = Script<MapExplore>("MapExplore");
		m.MenuSkin = new GUISkin();
		// The HUD pieces 0-27 are placed inside each hero's 320-wide block, eight a row (the camera
		// turns world y down the screen, so the block sits at the screen's foot).
		m.HudCoords = new Vector3[33];
		for (int i = 0; i < 28; i++)
		{
			m.HudCoords[i] = new Vector3(20 + 36 * (i % 8), 20 + 30 * (i / 8), 0);
		}
		// The money and key counters, from the camera centre: below the minimap.
		m.HudCoords[28] = new Vector3(480, -40, 0);
		// The pack, which MakeInventoryPanel shifts by half a screen twice: its slots sit on top of the
		// hero's block, 200 px in, at the height of the grouped packs.
		m.HudCoords[32] = new Vector3(840, 384, 0);
		m.customCharShader = Shader.Find("CustomChar");
		m.floorMat = Mat("Floor", 1024, 1024);
		m.wallMat = Mat("Wall", 1024, 1024);
		m.propMat = Mat("Prop", 1024, 1024);
		// Body cells: 51 (40 wide) a row, 32 rows of 64; variations 17 (120 wide) a row, 16 rows.
		m.charBase = new Texture2D(2048, 2048);
		m.monsterVariations = new Texture2D(2048, 1024);
		m.cameraTransition = Mat("CameraTransition", 64, 64);
		m.helpScreen = new Material[4];
		for (int i = 0; i < 4; i++)
		{
			m.helpScreen[i] = Mat("HelpScreen" + i, 1280, 720);
		}
	}
}
