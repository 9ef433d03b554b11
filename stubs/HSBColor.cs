// Stand-in utility beside the Unity engine stand-in (draws nothing): a colour as hue, saturation, brightness (HSV) and alpha, each 0..1.
using System;
using UnityEngine;

public struct HSBColor
{
	public float h, s, b, a;

	HSBColor(float h, float s, float b, float a) { this.h = h; this.s = s; this.b = b; this.a = a; }

	public static HSBColor FromColor(Color color)
	{
		float max = Math.Max(color.r, Math.Max(color.g, color.b));
		float min = Math.Min(color.r, Math.Min(color.g, color.b));
		float delta = max - min;
		float hue = 0f;
		if (delta > 0f)
		{
			if (max == color.r) hue = (color.g - color.b) / delta;
			else if (max == color.g) hue = (color.b - color.r) / delta + 2f;
			else hue = (color.r - color.g) / delta + 4f;
			hue /= 6f;
			if (hue < 0f) hue += 1f;
		}
		return new HSBColor(hue, max > 0f ? delta / max : 0f, max, color.a);
	}

	public Color ToColor()
	{
		if (s <= 0f) return new Color(b, b, b, a);
		float h6 = (h - (float)Math.Floor(h)) * 6f;
		int sector = (int)Math.Floor(h6) % 6;
		float f = h6 - (float)Math.Floor(h6);
		float p = b * (1f - s), q = b * (1f - s * f), t = b * (1f - s * (1f - f));
		switch (sector)
		{
			case 0: return new Color(b, t, p, a);
			case 1: return new Color(q, b, p, a);
			case 2: return new Color(p, b, t, a);
			case 3: return new Color(p, q, b, a);
			case 4: return new Color(t, p, b, a);
			default: return new Color(b, p, q, a);
		}
	}

	// Hue turns the shorter way round the circle. A black colour takes the other's hue and
	// saturation, a grey one its hue, so fading from them does not pass through other hues.
	public static HSBColor Lerp(HSBColor from, HSBColor to, float t)
	{
		t = Mathf.Clamp(t, 0f, 1f);
		if (from.b <= 0f) { from.h = to.h; from.s = to.s; }
		else if (from.s <= 0f) from.h = to.h;
		if (to.b <= 0f) { to.h = from.h; to.s = from.s; }
		else if (to.s <= 0f) to.h = from.h;
		float d = to.h - from.h;
		if (d > 0.5f) d -= 1f;
		else if (d < -0.5f) d += 1f;
		float hue = from.h + d * t;
		hue -= (float)Math.Floor(hue);
		return new HSBColor(hue, from.s + (to.s - from.s) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
	}
}
