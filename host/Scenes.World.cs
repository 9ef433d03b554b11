using UnityEngine;

/// <summary>
/// The world map scene: its perspective camera (the 1280x720 map lies 620 units ahead at one unit a
/// pixel; zoomed in, the camera moves to z 310) and OverworldScript with its inspector fields.
/// </summary>
public static partial class Scenes
{
	static partial void Overworld()
	{
		Camera cam = Common(Vector3.zero);
		cam.perspective = 620f;
		OverworldScript o = Script<OverworldScript>("Overworld");
		o.cam = cam;
		// The map base (its texture gives the clicked cell), the cloud shadow and the upper clouds.
		o.mats = new Material[] { Mat("OverworldMap", 1280, 720), Mat("OverworldCloudsShadow", 1280, 720), Mat("OverworldCloudsUpper", 764, 408) };
		o.skin = new GUISkin();
		// Ten 16x16 palette cells, one pixel apart, from x 1 and y 1.
		o.largeIcons = new Texture2D(171, 18);
		o.LRMat = Mat("LineRenderer", 16, 16);
		o.cameraTransition = Mat("CameraTransition", 512, 256);
		o.helpScreen = Mat("OverworldHelp", 1280, 720);
		o.baseMat = Mat("PanelMinimap", 160, 160);
	}
}
