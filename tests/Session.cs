using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the program on a temporary copy of game/: starts the host in the boot scene and
/// plays input lines as a user types them. Out holds what the program printed (errors too).
/// </summary>
public sealed class Session : IDisposable
{
	public readonly string Data;
	public readonly GameHost Host;
	private readonly StringWriter output = new StringWriter();
	private readonly TextWriter console = Console.Out;
	private readonly TextWriter errors = Console.Error;

	public Session(Action<string> prepare = null, string scene = "Initialize")
	{
		Data = Path.Combine(Path.GetTempPath(), "bbtest-" + Guid.NewGuid().ToString("N"));
		Copy(Path.Combine(RepoRoot(), "game"), Data);
		GameHost.MakeEmptyFolders(Data);
		if (prepare != null)
		{
			prepare(Data);
		}
		Console.SetOut(output);
		Console.SetError(output);
		Host = new GameHost(Data);
		Host.Start(scene);
	}

	public string Out { get { return output.ToString(); } }

	/// <summary>
	/// Plays the lines; returns what they printed (show output and log lines).
	/// </summary>
	public string Run(params string[] lines)
	{
		int from = output.GetStringBuilder().Length;
		foreach (string line in lines)
		{
			output.Write(Host.Run(line));
		}
		return output.ToString().Substring(from);
	}

	/// <summary>
	/// Writes a roster portrait carrying the 180-byte character record in its columns 0 and 63,
	/// in clear pixels, as character creation writes it.
	/// </summary>
	public static void Portrait(string file, byte[] record)
	{
		UnityEngine.Texture2D t = new UnityEngine.Texture2D(64, 64);
		for (int i = 0; i < 60; i++)
		{
			t.SetPixel(63 * (i % 2), i / 2, new UnityEngine.Color32(record[i * 3], record[1 + i * 3], record[2 + i * 3], 0));
		}
		System.IO.File.WriteAllBytes(file, t.EncodeToPNG());
	}

	/// <summary>
	/// The roster portrait a new game leaves for its player "Ash".
	/// </summary>
	public static void Ash(string dir)
	{
		byte[] record = new byte[180];
		record[0] = 3;
		for (int i = 5; i <= 10; i++)
		{
			record[i] = 3;
		}
		record[17] = 1;
		record[18] = 3;
		record[19] = 6;
		for (int i = 0; i < 40; i++)
		{
			record[20 + i * 4] = 255;
		}
		Portrait(Path.Combine(dir, "Roster/Ash.png"), record);
	}

	/// <summary>
	/// The input line that puts the pointer over a level's map tile, from where the camera is now
	/// (the inverse of MapExplore's cursor rule).
	/// </summary>
	public static string Tile(int x, int y)
	{
		UnityEngine.Vector3 c = UnityEngine.Camera.main.transform.position;
		float wx = 40 * (x - y);
		float wy = 20 * (x + y) + 20;
		return "mouse " + (int)(wx - c.x + UnityEngine.Screen.width / 2) + " " + (int)(c.y + UnityEngine.Screen.height / 2 - wy);
	}

	/// <summary>
	/// The input line that puts the pointer over a HUD or panel object, which must be on screen.
	/// </summary>
	public static string Over(UnityEngine.Component c)
	{
		UnityEngine.Vector3 p = UnityEngine.Camera.main.WorldToScreenPoint(c.transform.position);
		Assert.InRange(p.x, 0, UnityEngine.Screen.width);
		Assert.InRange(p.y, 0, UnityEngine.Screen.height);
		return "mouse " + (int)p.x + " " + (int)p.y;
	}

	public string File(string relative)
	{
		return Path.Combine(Data, relative);
	}

	public void Dispose()
	{
		Console.SetOut(console);
		Console.SetError(errors);
		UnityEngine.Engine.LoadLevel("Empty");
		try { Directory.Delete(Data, true); } catch (IOException) { }
		// The next session starts as the program does: no hero queued for LevelUp, no cutscene queued.
		Paging.HOHero = new System.Collections.Generic.List<holdoverHero>();
		Paging.LoadScene = cutscene.None;
	}

	private static string RepoRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "game")) || !Directory.Exists(Path.Combine(dir, "src")))
		{
			dir = Path.GetDirectoryName(dir);
		}
		return dir;
	}

	private static void Copy(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
		{
			Directory.CreateDirectory(d.Replace(from, to));
		}
		foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
		{
			System.IO.File.Copy(f, f.Replace(from, to));
		}
	}
}
