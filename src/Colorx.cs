/*
 * Blends two colors by interpolating their HSBColor forms instead of their RGB channels.
 */
using UnityEngine;

public class Colorx {

	public static Color Slerp(Color a, Color b, float t) {
		HSBColor x = HSBColor.FromColor(a);
		HSBColor y = HSBColor.FromColor(b);
		return HSBColor.Lerp(x,y,t).ToColor();
	}

}
