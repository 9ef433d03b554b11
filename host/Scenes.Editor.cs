using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// The map editor: the camera and singletons, then MapEditor with its inspector fields.
	/// </summary>
	static partial void MapEditor()
	{
		Camera cam = Common(new Vector3(-2935, 180, -1));
		MapEditor m = Script<MapEditor>("MapEditor");
		m.MenuSkin = new GUISkin();
		m.cam = cam;
		// Tile sheet: props reach 51 cells of 40 across and rows up to 1063 + 41 high; icons are 15x15 cells of 17.
		m.mainImage = new Texture2D(2040, 1104);
		m.iconImage = new Texture2D(255, 256);
		m.palette = new Texture2D(140, 20);
		m.sleepLineMaterial = new Material("SleepLine");
		// Places of the event toggles in the Events tab (x and width of each).
		m.enablePos = 5;
		m.enableWidth = 70;
		m.walkablePos = 80;
		m.walkableWidth = 80;
		m.onPos = 165;
		m.onWidth = 40;
		m.telecapWidth = 90;
	}
}
