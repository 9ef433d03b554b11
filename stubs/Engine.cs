// Stand-in for the Unity engine that draws nothing: the driver the host calls (frames, scenes, prefabs) and the coroutine scheduler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		// Called with the scene name when a level loads; the host creates that scene's objects.
		public static Action<string> SceneBuilder;

		public static string LoadedLevel { get; private set; } = "";
		public static bool QuitRequested { get; internal set; }

		internal static bool makingPrefab;
		internal static double now;
		static List<GameObject> scene = new List<GameObject>();
		static bool sceneDirty;
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Object> destroyQueue = new List<Object>();
		static string pendingLevel;
		static GameObject hovered, mouseDownOn;
		static tk2dUIItem pressedItem;

		public static IEnumerable<GameObject> Objects { get { return SceneObjects().ToArray(); } }

		internal static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject g in scene)
				if (!g.destroyed) yield return g;
		}

		internal static void Register(GameObject g) { scene.Add(g); }

		// A GameObject outside the scene: not found, not updated; Instantiate copies it into the scene.
		public static GameObject MakePrefab(string name)
		{
			makingPrefab = true;
			try { return new GameObject(name); }
			finally { makingPrefab = false; }
		}

		// At once: every scene object is destroyed (OnDestroy called), coroutines end, then the
		// SceneBuilder makes the new scene. Called by the host it is a fresh start: no quit request,
		// no key or button held, no axis set, no queued GUI click or typing.
		public static void LoadLevel(string name)
		{
			QuitRequested = false;
			Input.Reset();
			GUI.ResetQueue();
			Load(name);
		}

		static void Load(string name)
		{
			pendingLevel = null;
			destroyQueue.Clear();
			foreach (GameObject g in scene.ToArray())
				if (!g.destroyed) DestroyNow(g);
			scene.Clear();
			sceneDirty = false;
			foreach (Coroutine c in coroutines) c.done = true;
			coroutines.Clear();
			hovered = mouseDownOn = null;
			pressedItem = null;
			GUI.NewScene();
			LoadedLevel = name;
			if (SceneBuilder != null) SceneBuilder(name);
		}

		internal static void QueueLevel(string name) { pendingLevel = name; }

		public static void Frame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			now += deltaTime;
			Time.time = (float)now;

			GameObject[] objs = SceneObjects().ToArray();
			foreach (GameObject g in objs)
				foreach (MonoBehaviour mb in Behaviours(g))
					if (!mb.started && mb.awoken && mb.enabled && !g.destroyed && g.activeInHierarchy)
					{
						mb.started = true;
						object r = Call(mb, "Start");
						if (r is IEnumerator e) StartCoroutine(mb, e, null);
					}
			MouseEvents();
			// Only Start, Update and LateUpdate run in a frame here. Unity also calls FixedUpdate
			// on its fixed timestep, which this stub does not.
			foreach (GameObject g in objs)
				foreach (MonoBehaviour mb in Behaviours(g))
					if (mb.started && mb.enabled && !g.destroyed && g.activeInHierarchy) Call(mb, "Update");

			RunCoroutines();

			objs = SceneObjects().ToArray();
			foreach (GameObject g in objs)
				foreach (MonoBehaviour mb in Behaviours(g))
					if (mb.started && mb.enabled && !g.destroyed && g.activeInHierarchy) Call(mb, "LateUpdate");

			GUI.RunFrame(objs);

			while (destroyQueue.Count > 0)
			{
				Object[] batch = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
			if (sceneDirty)
			{
				scene.RemoveAll(g => g.destroyed);
				coroutines.RemoveAll(c => c.done);
				sceneDirty = false;
			}
			if (pendingLevel != null) Load(pendingLevel);
			Input.EndFrame();
		}

		static readonly MonoBehaviour[] none = new MonoBehaviour[0];

		static MonoBehaviour[] Behaviours(GameObject g)
		{
			foreach (Component c in g.components)
				if (c is MonoBehaviour) return g.components.OfType<MonoBehaviour>().ToArray();
			return none;
		}

		// ---- lifecycle ----

		static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (methodCache.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && (found == null || m.GetParameters().Length < found.GetParameters().Length)) found = m;
				if (found != null) break;
			}
			methodCache[(type, name)] = found;
			return found;
		}

		// Runs a message method (private ones too); an exception is reported and the frame goes on.
		internal static object Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null || m.GetParameters().Length != 0) return null;
			return Invoke(mb, m, null);
		}

		static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try { return m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
			return null;
		}

		internal static void Report(Exception e)
		{
			Console.Error.WriteLine(e);
		}

		internal static void Awake(MonoBehaviour mb)
		{
			if (mb.awoken) return;
			mb.awoken = true;
			Call(mb, "Awake");
		}

		internal static void AwakeTree(GameObject g)
		{
			if (!g.inScene || !g.activeInHierarchy) return;
			// Only Awake is called here. Unity also calls OnEnable on each enabled behaviour right
			// after its Awake.
			foreach (MonoBehaviour mb in Behaviours(g)) Awake(mb);
			foreach (Transform child in g.tf.children.ToArray()) AwakeTree(child.go);
		}

		// Deactivating an object stops the coroutines of its behaviours and those of its children.
		internal static void Deactivated(GameObject g)
		{
			HashSet<GameObject> tree = new HashSet<GameObject>();
			Collect(g, tree);
			// Coroutines are stopped, but no OnDisable is called here, unlike Unity, which calls
			// OnDisable on the enabled behaviours of a deactivated object.
			foreach (Coroutine c in coroutines)
				if (!c.done && tree.Contains(c.owner.go)) c.done = true;
			sceneDirty = true;
		}

		static void Collect(GameObject g, HashSet<GameObject> set)
		{
			set.Add(g);
			foreach (Transform child in g.tf.children) Collect(child.go, set);
		}

		internal static void QueueDestroy(Object o)
		{
			if (!o.destroyed && !destroyQueue.Contains(o)) destroyQueue.Add(o);
		}

		static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject g)
			{
				foreach (Transform child in g.tf.children.ToArray()) DestroyNow(child.go);
				foreach (Component c in g.components.ToArray()) DestroyComponent(c);
				g.destroyed = true;
				if ((object)g.tf.parentT != null) g.tf.parentT.children.Remove(g.tf);
				sceneDirty = true;
			}
			else if (o is Transform) Console.Error.WriteLine("Destroying the transform component is not allowed.");
			else if (o is Component c)
			{
				DestroyComponent(c);
				if ((object)c.go != null) c.go.components.Remove(c);
			}
			else o.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			// Unity calls OnDisable before OnDestroy on an active behaviour; this stub calls only
			// OnDestroy.
			if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
			c.destroyed = true;
			c.OnDetached();
			foreach (Coroutine co in coroutines)
				if (co.owner == (object)c) co.done = true;
			sceneDirty = true;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			if (routine == null) { c.done = true; return c; }
			if (!owner.gameObject.activeInHierarchy)
			{
				Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				c.done = true;
				return c;
			}
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, string methodName, bool hasValue, object value)
		{
			MethodInfo m = FindMethod(owner.GetType(), methodName);
			if (m == null)
			{
				Console.Error.WriteLine("Coroutine '" + methodName + "' couldn't be started!");
				return new Coroutine { owner = owner, done = true };
			}
			ParameterInfo[] ps = m.GetParameters();
			object[] args = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
				args[i] = i == 0 && hasValue ? value : (ps[i].HasDefaultValue ? ps[i].DefaultValue : null);
			return StartCoroutine(owner, Invoke(owner, m, args) as IEnumerator, methodName);
		}

		internal static void StopCoroutine(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in coroutines)
				if (c.owner == (object)owner && c.methodName == methodName) c.done = true;
		}

		// Advances a coroutine to its next yield and records what it waits for.
		static void Step(Coroutine c)
		{
			if (c.done) return;
			if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; return; }
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Report(e); more = false; }
			if (!more) { Finish(c); return; }
			object y = c.routine.Current;
			c.waitingFor = null;
			c.resumeAt = 0;
			if (y is WaitForSeconds w) c.resumeAt = Math.Max(now + w.seconds - 1e-6, now + 1e-9);
			else if (y is IEnumerator nested)
			{
				Coroutine child = new Coroutine { owner = c.owner, routine = nested, parent = c };
				c.waitingFor = child;
				coroutines.Add(child);
				Step(child);
			}
			else if (y is Coroutine other && !other.done)
			{
				c.waitingFor = other;
				other.parent = c;
			}
			else c.resumeAt = now + 1e-9;
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			sceneDirty = true;
			Coroutine p = c.parent;
			if (p != null && !p.done && p.waitingFor == c)
			{
				p.waitingFor = null;
				Step(p);
			}
		}

		static void RunCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.waitingFor != null)
				{
					if (!c.waitingFor.done) continue;
					c.waitingFor = null;
				}
				else if (now < c.resumeAt) continue;
				Step(c);
			}
		}

		// ---- pointer ----

		static void MouseEvents()
		{
			GameObject over = null;
			Camera cam = Camera.main;
			RaycastHit hit;
			if (cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit)) over = hit.collider.gameObject;
			if (over != (object)hovered)
			{
				if (hovered != null) Send(hovered, "OnMouseExit");
				hovered = over;
				if (over != null) Send(over, "OnMouseEnter");
			}
			if (over != null) Send(over, "OnMouseOver");
			// No OnMouseDrag or OnMouseUpAsButton is sent in this stub. Unity sends OnMouseDrag
			// while the button is held after OnMouseDown, and OnMouseUpAsButton when the button is
			// released over the same collider.
			if (Input.GetMouseButtonDown(0) && over != null)
			{
				mouseDownOn = over;
				Send(over, "OnMouseDown");
			}
			if (Input.GetMouseButtonUp(0) && mouseDownOn != null)
			{
				Send(mouseDownOn, "OnMouseUp");
				mouseDownOn = null;
			}

			tk2dUIItem item = over != null ? over.GetComponent<tk2dUIItem>() : null;
			if (item != null && !item.enabled) item = null;
			if (Input.GetMouseButtonDown(0)) pressedItem = item;
			if (Input.GetMouseButtonUp(0))
			{
				if (item != null && pressedItem == item) item.SimulateClick();
				pressedItem = null;
			}
		}

		static void Send(GameObject g, string message)
		{
			if (g.destroyed || !g.activeInHierarchy) return;
			foreach (MonoBehaviour mb in Behaviours(g))
				if (mb.awoken && !mb.destroyed) Call(mb, message);
		}
	}
}
