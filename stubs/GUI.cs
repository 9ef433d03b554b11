// Stand-in for the Unity engine that draws nothing: immediate-mode GUI that records its controls and takes clicks and typing from the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, Repaint = 7, Used = 12 }

	public sealed class Event
	{
		static Event currentEvent = new Event { type = EventType.Repaint };

		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public Vector2 mousePosition { get; set; }

		public static Event current { get { return currentEvent; } internal set { currentEvent = value; } }
	}

	public sealed class GUISkin : Object
	{
	}

	// OnGUI runs once for each input event of the frame (key pressed, button down, button up), then
	// once more for Repaint; the Repaint pass is the one recorded. A click queued with Click goes to
	// the first control of the next frame that shows its text; text queued with Type goes to the
	// focused field (named by FocusControl/SetNextControlName in the previous frame, else the one the
	// pointer went down in, else the first drawn). Pointer clicks work too: button down and up inside
	// the same control; a slider takes the value under the pointer where it goes down.
	public class GUI
	{
		public delegate void WindowFunction(int id);

		public class Record
		{
			public string kind;
			public string text;
			public Rect rect;

			public override string ToString() { return kind + " \"" + text + "\" " + rect; }
		}

		public static List<Record> LastFrame { get; private set; } = new List<Record>();

		static List<Record> recording;
		static readonly Stack<Vector2> offsets = new Stack<Vector2>();
		static Vector2 offset;
		static readonly Stack<Rect?> clips = new Stack<Rect?>();
		static Rect? clip;
		static string queuedClick, queuedText, click, typed;
		static string nextName, focused = "";
		static List<string> fieldNames = new List<string>(), lastFieldNames = new List<string>();
		static int fieldCount, clickedField = -1;
		static bool typedDone;
		static string hotKind;
		static Rect hotRect;
		static GUISkin skinValue = new GUISkin();

		public static GUISkin skin { get { return skinValue; } set { skinValue = value ?? new GUISkin(); } }

		public static void Click(string text) { queuedClick = text; }

		// A new scene starts with no focused field and no pressed control.
		internal static void NewScene() { focused = ""; clickedField = -1; hotKind = null; }
		public static void Type(string text) { queuedText = text; }

		internal static void ResetQueue() { queuedClick = queuedText = null; LastFrame = new List<Record>(); }

		internal static void RunFrame(GameObject[] objs)
		{
			List<MonoBehaviour> targets = new List<MonoBehaviour>();
			foreach (GameObject g in objs)
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour mb && Engine.FindMethod(mb.GetType(), "OnGUI") != null) targets.Add(mb);

			click = queuedClick; queuedClick = null;
			typed = queuedText; queuedText = null;
			typedDone = false;
			fieldNames = new List<string>();
			Vector2 mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			List<Event> events = new List<Event>();
			foreach (KeyCode k in Input.KeysDown) events.Add(new Event { type = EventType.KeyDown, keyCode = k, mousePosition = mouse });
			for (int b = 0; b < 3; b++)
			{
				if (Input.GetMouseButtonDown(b)) events.Add(new Event { type = EventType.MouseDown, mousePosition = mouse });
				if (Input.GetMouseButtonUp(b)) events.Add(new Event { type = EventType.MouseUp, mousePosition = mouse });
			}
			// No Layout pass is run here. Unity calls OnGUI with a Layout event before each of the
			// other events.
			events.Add(new Event { type = EventType.Repaint, mousePosition = mouse });
			List<Record> frame = new List<Record>();
			foreach (Event e in events)
			{
				Event.current = e;
				recording = e.type == EventType.Repaint ? frame : null;
				fieldCount = 0;
				foreach (MonoBehaviour mb in targets)
				{
					if (mb.destroyed || !mb.started || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
					offsets.Clear();
					offset = Vector2.zero;
					clips.Clear();
					clip = null;
					nextName = null;
					Engine.Call(mb, "OnGUI");
				}
			}
			recording = null;
			click = typed = null;
			LastFrame = frame;
			lastFieldNames = fieldNames;
		}

		static Rect Place(Rect r) { return new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height); }

		static string TakeName()
		{
			string n = nextName;
			nextName = null;
			return n;
		}

		// Controls outside the visible part of a scroll view are neither listed nor reached by the pointer.
		static bool Hidden(Rect placed)
		{
			if (!clip.HasValue) return false;
			Rect c = clip.Value;
			return placed.xMax <= c.x || placed.x >= c.xMax || placed.yMax <= c.y || placed.y >= c.yMax;
		}

		static void Note(string kind, string text, Rect placed)
		{
			if (recording != null && !Hidden(placed)) recording.Add(new Record { kind = kind, text = text ?? "", rect = placed });
		}

		// True when the host's queued click names this text, or the pointer went down and up inside it.
		static bool Clicked(string kind, string text, Rect placed)
		{
			if (click != null && text != null && click == text) { click = null; return true; }
			Event e = Event.current;
			if (Hidden(placed)) return false;
			if (e.type == EventType.MouseDown && placed.Contains(e.mousePosition)) { hotKind = kind; hotRect = placed; }
			if (e.type == EventType.MouseUp && placed.Contains(e.mousePosition) && hotKind == kind && SameRect(hotRect, placed))
			{
				hotKind = null;
				return true;
			}
			return false;
		}

		static bool SameRect(Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }

		public static void Label(Rect position, string text) { TakeName(); Note("label", text, Place(position)); }
		public static void Box(Rect position, string text) { TakeName(); Note("box", text, Place(position)); }
		public static void DrawTexture(Rect position, Texture image) { TakeName(); }

		public static bool Button(Rect position, string text)
		{
			TakeName();
			Rect p = Place(position);
			Note("button", text, p);
			return Clicked("button", text, p);
		}

		public static bool Button(Rect position, Texture image)
		{
			TakeName();
			Rect p = Place(position);
			string text = image == null ? "" : image.name;
			Note("button", text, p);
			return Clicked("button", text, p);
		}

		public static bool Toggle(Rect position, bool value, string text)
		{
			TakeName();
			Rect p = Place(position);
			Note("toggle", text, p);
			return Clicked("toggle", text, p) ? !value : value;
		}

		public static int Toolbar(Rect position, int selected, string[] texts)
		{
			return Grid("toolbar", position, selected, texts, texts.Length);
		}

		public static int Toolbar(Rect position, int selected, Texture[] images)
		{
			return Grid("toolbar", position, selected, Names(images), images.Length);
		}

		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount)
		{
			return Grid("grid", position, selected, texts, xCount);
		}

		public static int SelectionGrid(Rect position, int selected, Texture[] images, int xCount)
		{
			return Grid("grid", position, selected, Names(images), xCount);
		}

		static string[] Names(Texture[] images)
		{
			string[] names = new string[images.Length];
			for (int i = 0; i < images.Length; i++) names[i] = images[i] == null ? "" : images[i].name;
			return names;
		}

		static int Grid(string kind, Rect position, int selected, string[] texts, int xCount)
		{
			TakeName();
			if (texts.Length == 0) return selected;
			Rect p = Place(position);
			int cols = Math.Max(1, xCount), rows = (texts.Length + cols - 1) / cols;
			float cw = p.width / cols, ch = p.height / rows;
			int result = selected;
			for (int i = 0; i < texts.Length; i++)
			{
				Rect cell = new Rect(p.x + (i % cols) * cw, p.y + (i / cols) * ch, cw, ch);
				Note(kind, texts[i], cell);
				if (Clicked(kind, texts[i], cell)) result = i;
			}
			return result;
		}

		public static string TextField(Rect position, string text) { return Field("textfield", position, text); }
		public static string TextArea(Rect position, string text) { return Field("textarea", position, text); }

		static string Field(string kind, Rect position, string text)
		{
			// Key presses do not edit a field in this stub; its text changes only to the whole
			// string queued with Type. Unity's field edits its text by the keys typed while it has
			// focus.
			string n = TakeName();
			fieldNames.Add(n ?? "");
			int index = fieldCount++;
			Event e = Event.current;
			if (e.type == EventType.MouseDown && Place(position).Contains(e.mousePosition))
			{
				focused = n ?? "";
				clickedField = n == null ? index : -1;
			}
			if (typed != null && !typedDone)
			{
				bool named = focused != "" && lastFieldNames.Contains(focused);
				if (named ? n == focused : clickedField < 0 || index == clickedField)
				{
					text = typed;
					typedDone = true;
				}
			}
			Note(kind, text, Place(position));
			return text;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			TakeName();
			Rect p = Place(position);
			Event e = Event.current;
			// Only the pointer going down moves this slider. Unity's slider also follows the
			// pointer while it is dragged.
			if (e.type != EventType.MouseDown || !p.Contains(e.mousePosition)) return value;
			return leftValue + Mathf.Clamp01((e.mousePosition.x - p.x) / p.width) * (rightValue - leftValue);
		}

		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue)
		{
			TakeName();
			Rect p = Place(position);
			Event e = Event.current;
			if (e.type != EventType.MouseDown || !p.Contains(e.mousePosition)) return value;
			return topValue + Mathf.Clamp01((e.mousePosition.y - p.y) / p.height) * (bottomValue - topValue);
		}
		/// <summary>
		/// These scrollbars ignore the pointer and return the value unchanged, unlike Unity's,
		/// which move with clicks and drags.
		/// </summary>
		public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue) { TakeName(); return value; }
		public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue) { TakeName(); return value; }

		public static void SetNextControlName(string name) { nextName = name; }
		public static void FocusControl(string name) { focused = name ?? ""; clickedField = -1; }
		public static string GetNameOfFocusedControl() { return focused; }

		public static void BeginGroup(Rect position)
		{
			// A group here only moves its content and sets no clip, so controls outside its
			// rectangle are still listed and clickable. Unity clips a group's contents to its
			// rectangle.
			offsets.Push(offset);
			offset = new Vector2(offset.x + position.x, offset.y + position.y);
		}

		public static void EndGroup() { if (offsets.Count > 0) offset = offsets.Pop(); }

		// Content drawn at viewRect coordinates appears at position, moved by the scroll position.
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			TakeName();
			Rect visible = Place(position);
			scrollPosition = Scrollbars(visible, scrollPosition, viewRect);
			clips.Push(clip);
			clip = clip.HasValue ? Intersect(clip.Value, visible) : visible;
			offsets.Push(offset);
			offset = new Vector2(offset.x + position.x - viewRect.x - scrollPosition.x, offset.y + position.y - viewRect.y - scrollPosition.y);
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			if (offsets.Count > 0) offset = offsets.Pop();
			if (clips.Count > 0) clip = clips.Pop();
		}

		// Where the content is larger than the view, a scrollbar 15 pixels wide runs along the right
		// (or bottom) edge; the pointer going down on it scrolls to that point and uses the event.
		const float Bar = 15;

		static Vector2 Scrollbars(Rect p, Vector2 scroll, Rect view)
		{
			Event e = Event.current;
			Vector2 m = e.mousePosition;
			if (e.type != EventType.MouseDown || !p.Contains(m) || (clip.HasValue && !clip.Value.Contains(m))) return scroll;
			bool vertical = view.height > p.height, horizontal = view.width > p.width;
			float w = p.width - (vertical ? Bar : 0), h = p.height - (horizontal ? Bar : 0);
			if (vertical && m.x >= p.xMax - Bar && m.y < p.y + h)
			{
				scroll.y = Mathf.Clamp01((m.y - p.y) / h) * (view.height - h);
				e.type = EventType.Used;
			}
			else if (horizontal && m.y >= p.yMax - Bar && m.x < p.x + w)
			{
				scroll.x = Mathf.Clamp01((m.x - p.x) / w) * (view.width - w);
				e.type = EventType.Used;
			}
			return scroll;
		}

		static Rect Intersect(Rect a, Rect b)
		{
			float x = Math.Max(a.x, b.x), y = Math.Max(a.y, b.y);
			return new Rect(x, y, Math.Max(0, Math.Min(a.xMax, b.xMax) - x), Math.Max(0, Math.Min(a.yMax, b.yMax) - y));
		}

		// Windows sit in screen coordinates; their function draws relative to the window.
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			TakeName();
			Note("window", text, clientRect);
			Vector2 saved = offset;
			Rect? savedClip = clip;
			int depth = offsets.Count, clipDepth = clips.Count;
			offset = new Vector2(clientRect.x, clientRect.y);
			// The window's contents are not clipped here, while Unity clips them to the window's
			// rectangle.
			clip = null;
			// The window function runs at once, inside this call. Unity calls it separately, after
			// the OnGUI that declares the window.
			func(id);
			while (offsets.Count > depth) offsets.Pop();
			while (clips.Count > clipDepth) clips.Pop();
			offset = saved;
			clip = savedClip;
			return clientRect;
		}
	}
}
