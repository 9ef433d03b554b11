// Stand-in for the Unity engine that draws nothing: Object (fake null, Destroy, Instantiate) and GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objectName = "";

		public string name { get { return GetName(); } set { SetName(value); } }

		internal virtual string GetName() { return objectName; }
		internal virtual void SetName(string value) { objectName = value; }

		// A destroyed object compares equal to null, as in Unity.
		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}

		public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// Carried out at the end of the frame.
		public static void Destroy(Object obj)
		{
			if ((object)obj != null) Engine.QueueDestroy(obj);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			// In this stub a null original throws NullReferenceException inside CloneAsset, while
			// Unity throws an ArgumentException for a null object to instantiate.
			return Cloner.Instantiate(original, position, rotation);
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform tf;
		internal bool activeFlag = true;
		// Scene objects are updated and found; prefabs and the hosts of detached components are not.
		internal bool inScene;
		string tagValue = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, !Engine.makingPrefab) { }

		internal GameObject(string name, bool scene)
		{
			this.name = name;
			inScene = scene;
			tf = new Transform();
			Attach(tf);
			if (scene) Engine.Register(this);
		}

		/// <summary>
		/// Any string is accepted as a tag in this stub, while Unity throws when the tag is not
		/// defined in its tag manager.
		/// </summary>
		public string tag { get { return tagValue; } set { tagValue = value; } }

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return tf; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public bool activeSelf { get { return activeFlag; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = tf; (object)t != null; t = t.parentT)
					if (!t.go.activeFlag) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (activeFlag == value) return;
			bool before = activeInHierarchy;
			activeFlag = value;
			bool after = activeInHierarchy;
			if (before && !after) Engine.Deactivated(this);
			if (!before && after) Engine.AwakeTree(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (req.type != null && GetComponent(req.type) == null) AddComponent(req.type);
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			c.OnAttached();
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && inScene && activeInHierarchy) Engine.Awake(mb);
			return c;
		}

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T t) return t;
			return default(T);
		}

		// Only active objects are searched, this one included.
		public T GetComponentInChildren<T>()
		{
			if (!activeInHierarchy) return default(T);
			return FindInChildren<T>(this);
		}

		static T FindInChildren<T>(GameObject g)
		{
			if (!g.activeFlag) return default(T);
			T own = g.GetComponent<T>();
			if (own != null) return own;
			foreach (Transform child in g.tf.children)
			{
				T found = FindInChildren<T>(child.go);
				if (found != null) return found;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			List<T> list = new List<T>();
			if (activeInHierarchy) CollectInChildren(this, list);
			return list.ToArray();
		}

		static void CollectInChildren<T>(GameObject g, List<T> list)
		{
			if (!g.activeFlag) return;
			foreach (Component c in g.components)
				if (c is T t) list.Add(t);
			foreach (Transform child in g.tf.children) CollectInChildren(child.go, list);
		}

		// Active scene objects only; "a/b" names a child b of an object a.
		public static GameObject Find(string name)
		{
			string[] parts = name.Split('/');
			foreach (GameObject g in Engine.SceneObjects())
			{
				if (g.name != parts[parts.Length - 1] || !g.activeInHierarchy) continue;
				Transform t = g.tf;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0 && match; i--)
				{
					t = t.parentT;
					match = (object)t != null && t.go.name == parts[i];
				}
				if (match) return g;
			}
			return null;
		}
	}

	// Instantiate: copies a hierarchy the way Unity's serializer does. Each copied component is a new
	// instance (its own field initialisers run), then receives the original's serialized fields: public
	// fields of the game's types, all fields of the engine's types, with arrays, lists and
	// [Serializable] classes copied and references into the copied hierarchy pointed at the copies.
	static class Cloner
	{
		internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component comp) source = comp.gameObject;
			if ((object)source == null) return CloneAsset(original);

			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var copies = new List<GameObject>();
			GameObject root = CopyTree(source, null, map, copies);
			root.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
			root.tf.parentT = null;
			root.tf.position = position;
			root.tf.rotation = rotation;
			foreach (GameObject g in copies)
				if (g.activeInHierarchy)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour mb) Engine.Awake(mb);
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<GameObject> copies)
		{
			GameObject g = new GameObject(source.name, true);
			g.activeFlag = source.activeFlag;
			g.tag = source.tag;
			map[source] = g;
			map[source.tf] = g.tf;
			g.tf.localPos = source.tf.localPos;
			g.tf.localRot = source.tf.localRot;
			g.tf.localScl = source.tf.localScl;
			if (parent != null)
			{
				g.tf.parentT = parent;
				parent.children.Add(g.tf);
			}
			copies.Add(g);
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				g.Attach(copy);
				map[c] = copy;
			}
			foreach (Component c in g.components)
				if (!(c is Transform)) c.OnAttached();
			foreach (Transform child in source.tf.children) CopyTree(child.go, g.tf, map, copies);
			return g;
		}

		static Object CloneAsset(Object original)
		{
			Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
			CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static readonly object Skip = new object();
		static readonly Assembly EngineAssembly = typeof(Object).Assembly;

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
		{
			for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == EngineAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					// Non-public fields of game types are never copied in this stub, even when
					// marked with [SerializeField], while Unity's Instantiate copies such fields.
					if (!engine && (!f.IsPublic || f.IsInitOnly)) continue;
					object v = CopyValue(f.GetValue(from), map, engine, depth);
					if (v != Skip && !(f.IsInitOnly && !engine)) f.SetValue(to, v);
				}
			}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, bool engine, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (depth > 7) return Skip;
			if (v is Array a)
			{
				Array copy = (Array)a.Clone();
				if (a.Rank == 1 && !t.GetElementType().IsValueType)
					for (int i = 0; i < a.Length; i++)
					{
						object e = CopyValue(a.GetValue(i), map, engine, depth + 1);
						copy.SetValue(e == Skip ? a.GetValue(i) : e, i);
					}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v)
				{
					object c = CopyValue(e, map, engine, depth + 1);
					list.Add(c == Skip ? e : c);
				}
				return list;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System") && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object copy = Activator.CreateInstance(t, true);
				CopyFields(v, copy, map, depth + 1);
				return copy;
			}
			return engine ? v : Skip;
		}
	}
}
