using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The console player: does the engine's part. Loads the boot scene, runs frames at 60 per
/// second of game time and plays the input lines of the README on the engine stand-in.
/// </summary>
public class GameHost
{
	public const float FrameTime = 1f / 60f;
	public bool Finished { get { return finished || Engine.QuitRequested; } }
	private bool finished;

	public GameHost(string dataFolder)
	{
		// As in a Unity build, the working folder is the game's folder: some paths are relative to it.
		Directory.SetCurrentDirectory(dataFolder);
		MakeEmptyFolders(".");
		Application.dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Data");
		Engine.SceneBuilder = Scenes.Build;
	}

	/// <summary>
	/// The empty folders a build ships, which the code lists without creating.
	/// </summary>
	public static void MakeEmptyFolders(string dataFolder)
	{
		foreach (string folder in new[] { "Roster", "Save", "Temp", "PCCustom/Nude" })
		{
			Directory.CreateDirectory(Path.Combine(dataFolder, folder));
		}
	}

	public void Start(string scene = "Initialize")
	{
		Engine.LoadLevel(scene);
		Frames(2);
	}

	public void Frames(int n)
	{
		for (int i = 0; i < n && !Engine.QuitRequested; i++)
		{
			Engine.Frame(FrameTime);
		}
	}

	public void Wait(float seconds)
	{
		Frames(Mathf.CeilToInt(seconds / FrameTime));
	}

	/// <summary>
	/// Plays one input line; returns what it prints (show), else an empty string.
	/// </summary>
	public string Run(string line)
	{
		string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#"))
		{
			return string.Empty;
		}
		string rest = line.Trim().Substring(w[0].Length).Trim();
		switch (w[0])
		{
		case "frames": Frames(int.Parse(w[1])); break;
		case "wait": Wait(Num(w[1])); break;
		case "key":
			Input.SetKey(Key(w[1]), true);
			Frames(1);
			Input.SetKey(Key(w[1]), false);
			Frames(1);
			break;
		case "keydown":
		case "keyup":
			Input.SetKey(Key(w[1]), w[0] == "keydown");
			Frames(1);
			break;
		case "hold":
			Input.SetKey(Key(w[1]), true);
			Wait(Num(w[2]));
			Input.SetKey(Key(w[1]), false);
			Frames(1);
			break;
		case "axis":
		{
			// The name may hold spaces ("Mouse X"); the value and the optional seconds close the line.
			float f;
			int n = w.Length - 1;
			while (n > 2 && float.TryParse(w[n - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out f))
			{
				n--;
			}
			string axis = string.Join(" ", w, 1, n - 1);
			Input.SetAxis(axis, Num(w[n]));
			if (n < w.Length - 1)
			{
				Wait(Num(w[n + 1]));
				Input.SetAxis(axis, 0);
			}
			Frames(1);
			break;
		}
		case "down":
		case "up":
			Input.SetMouseButton(w.Contains("right") ? 1 : 0, w[0] == "down");
			Frames(1);
			break;
		case "mouse":
			Input.SetMousePosition(new Vector3(Num(w[1]), Num(w[2]), 0));
			Frames(1);
			break;
		case "point": Point(rest); break;
		case "click":
		{
			int b = w.Contains("right") ? 1 : 0;
			string[] xy = w.Skip(1).Where(s => s != "right").ToArray();
			if (xy.Length == 2)
			{
				Input.SetMousePosition(new Vector3(Num(xy[0]), Num(xy[1]), 0));
				Frames(1);
			}
			Input.SetMouseButton(b, true);
			Frames(1);
			Input.SetMouseButton(b, false);
			Frames(1);
			break;
		}
		case "holdclick":
		{
			int b = w.Contains("right") ? 1 : 0;
			Input.SetMouseButton(b, true);
			Wait(Num(w[1]));
			Input.SetMouseButton(b, false);
			Frames(1);
			break;
		}
		case "press": Press(rest); break;
		case "button": GUI.Click(rest); Frames(2); break;
		case "type": GUI.Type(rest); Frames(2); break;
		case "show": return Show();
		case "quit": finished = true; break;
		default: return "unknown input: " + line + "\n";
		}
		return string.Empty;
	}

	private static float Num(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	private static KeyCode Key(string name)
	{
		return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
	}

	private static IEnumerable<GameObject> Visible()
	{
		return Engine.Objects.Where(o => o != null && o.activeInHierarchy);
	}

	private void Point(string name)
	{
		GameObject go = Visible().LastOrDefault(o => o.name == name);
		if (go == null)
		{
			Console.WriteLine("nothing named " + name);
			return;
		}
		Vector3 p = go.collider != null ? go.collider.bounds.center : go.renderer != null ? go.renderer.bounds.center : go.transform.position;
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(p));
		Frames(1);
	}

	/// <summary>
	/// Clicks the tk2dUIItem of the active object named so, or whose own or child TextMesh shows the text.
	/// </summary>
	private void Press(string name)
	{
		tk2dUIItem item = null;
		foreach (GameObject go in Visible())
		{
			tk2dUIItem u = go.GetComponent<tk2dUIItem>();
			if (u == null)
			{
				continue;
			}
			TextMesh tm = go.GetComponentInChildren<TextMesh>();
			if (go.name == name || (tm != null && tm.text != null && tm.text.Trim() == name))
			{
				item = u;
				break;
			}
		}
		if (item == null)
		{
			Console.WriteLine("nothing to press: " + name);
			return;
		}
		item.SimulateClick();
		Frames(1);
	}

	/// <summary>
	/// The scene name, then every visible text: TextMesh texts of active objects (screen position,
	/// origin bottom-left) and the controls of the last OnGUI (GUI rectangle, origin top-left).
	/// </summary>
	public string Show()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("scene ").Append(Engine.LoadedLevel).Append('\n');
		Camera cam = Camera.main;
		foreach (GameObject go in Visible())
		{
			TextMesh tm = go.GetComponent<TextMesh>();
			if (tm == null || string.IsNullOrEmpty(tm.text) || (go.renderer != null && !go.renderer.enabled))
			{
				continue;
			}
			Vector3 p = cam != null ? cam.WorldToScreenPoint(go.transform.position) : go.transform.position;
			if (p.x < 0 || p.y < 0 || p.x > Screen.width || p.y > Screen.height || p.z < 0)
			{
				continue;
			}
			sb.AppendFormat(CultureInfo.InvariantCulture, "text \"{0}\" at {1},{2}\n", tm.text.Replace("\n", "\\n"), (int)p.x, (int)p.y);
		}
		foreach (GUI.Record r in GUI.LastFrame)
		{
			sb.AppendFormat(CultureInfo.InvariantCulture, "gui {0} \"{1}\" at {2},{3}\n", r.kind, (r.text ?? string.Empty).Replace("\n", "\\n"), (int)r.rect.x, (int)r.rect.y);
		}
		return sb.ToString();
	}
}
