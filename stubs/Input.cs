// Stand-in for the Unity engine that draws nothing: input set by the host, screen, application, time, log.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
		BackQuote = 96, B = 98, C = 99, D = 100, F = 102, H = 104, K = 107, P = 112, R = 114, S = 115, W = 119, X = 120, Z = 122,
		Delete = 127, Insert = 277, PageUp = 280, PageDown = 281, F1 = 282, F5 = 286,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
	}

	// The host sets keys, buttons, the pointer and axes; the down/up edges last one frame.
	public sealed class Input
	{
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
		static readonly bool[] buttons = new bool[3], buttonsDown = new bool[3], buttonsUp = new bool[3];
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Vector3 pointer;

		public static void SetKey(KeyCode k, bool down)
		{
			if (down && keys.Add(k)) keysDown.Add(k);
			if (!down && keys.Remove(k)) keysUp.Add(k);
		}

		public static void SetMouseButton(int b, bool down)
		{
			if (down && !buttons[b]) buttonsDown[b] = true;
			if (!down && buttons[b]) buttonsUp[b] = true;
			buttons[b] = down;
		}

		public static void SetMousePosition(Vector3 p) { pointer = p; }

		public static void SetAxis(string name, float v) { axes[name] = v; }

		public static Vector3 mousePosition { get { return pointer; } }

		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
		public static bool GetMouseButton(int button) { return buttons[button]; }
		public static bool GetMouseButtonDown(int button) { return buttonsDown[button]; }
		public static bool GetMouseButtonUp(int button) { return buttonsUp[button]; }

		/// <summary>
		/// An axis that was never set reads as 0 here, while Unity throws an ArgumentException for
		/// an axis name it has not set up.
		/// </summary>
		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		/// <summary>
		/// Gives the same value as GetAxis here, with no smoothing; in Unity GetAxis smooths
		/// keyboard axes and GetAxisRaw does not.
		/// </summary>
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
		public static bool GetButton(string buttonName) { return GetAxis(buttonName) != 0f; }

		internal static IEnumerable<KeyCode> KeysDown { get { return keysDown; } }

		internal static void Reset()
		{
			keys.Clear();
			axes.Clear();
			for (int i = 0; i < 3; i++) buttons[i] = false;
			EndFrame();
		}

		internal static void EndFrame()
		{
			keysDown.Clear();
			keysUp.Clear();
			for (int i = 0; i < 3; i++) buttonsDown[i] = buttonsUp[i] = false;
		}
	}

	public sealed class Screen
	{
		static int w = 1280, h = 720;

		public static int width { get { return w; } }
		public static int height { get { return h; } }
		public static bool fullScreen { get; set; }
		public static bool showCursor { get; set; } = true;

		/// <summary>
		/// Width and height change at once here; Unity carries out a resolution switch only when
		/// the current frame ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			w = width;
			h = height;
			fullScreen = fullscreen;
		}
	}

	public sealed class Application
	{
		static string data = Path.Combine(AppContext.BaseDirectory, "Data");

		// The setter is for the host.
		public static string dataPath { get { return data; } set { data = value; } }
		public static int targetFrameRate { get; set; } = -1;

		// Carried out at the end of the frame.
		public static void LoadLevel(string name) { Engine.QueueLevel(name); }

		public static void Quit() { Engine.QuitRequested = true; }

		// Nothing is drawn, so the shot is a black picture of the screen's size.
		public static void CaptureScreenshot(string filename)
		{
			try
			{
				byte[] black = new byte[Screen.width * Screen.height * 3];
				File.WriteAllBytes(filename, Texture2D.WritePng(black, Screen.width, Screen.height, StbImageWriteSharp.ColorComponents.RedGreenBlue));
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				Console.Error.WriteLine("Failed to store screen shot (" + filename + "): " + e.Message);
			}
		}
	}

	public sealed class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	public sealed class Debug
	{
		public static void Log(object message) { Console.WriteLine(message == null ? "Null" : message.ToString()); }
	}
}
