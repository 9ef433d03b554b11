// Stand-in for the Unity engine that draws nothing: components, behaviours, transforms, coroutine handles.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject go;

		// A component made with new has no object yet; it gets a detached one (outside the scene) on
		// first use, so it works on its own.
		public GameObject gameObject
		{
			get
			{
				if ((object)go == null)
				{
					GameObject host = new GameObject(GetType().Name, false);
					host.Attach(this);
					foreach (RequireComponent req in GetType().GetCustomAttributes(typeof(RequireComponent), true))
						if (req.type != null && host.GetComponent(req.type) == null) host.AddComponent(req.type);
					OnAttached();
				}
				return go;
			}
		}

		public Transform transform { get { return gameObject.tf; } }
		public Renderer renderer { get { return gameObject.GetComponent<Renderer>(); } }
		public Camera camera { get { return gameObject.GetComponent<Camera>(); } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }

		internal override string GetName() { return gameObject.name; }
		internal override void SetName(string value) { gameObject.name = value; }

		internal virtual void OnAttached() { }
		internal virtual void OnDetached() { }
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;

		/// <summary>
		/// Setting enabled only stores the flag in this stub. Unity also calls OnEnable or
		/// OnDisable on the behaviour when the value changes while its object is active.
		/// </summary>
		public bool enabled { get { return enabledFlag; } set { enabledFlag = value; } }
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return Engine.StartCoroutine(this, methodName, false, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			return Engine.StartCoroutine(this, methodName, true, value);
		}

		// Stops the coroutines this behaviour started by that name.
		public void StopCoroutine(string methodName)
		{
			Engine.StopCoroutine(this, methodName);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal Coroutine waitingFor;
		internal Coroutine parent;
		internal double resumeAt;

		internal Coroutine() { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type type;

		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}

	// Rotation is kept but only Translate uses it; a child's world position is its parent's position
	// plus the parent's lossy scale times its local position.
	public class Transform : Component
	{
		[NonSerialized] internal Transform parentT;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		internal Vector3 localPos;
		internal Quaternion localRot = Quaternion.identity;
		internal Vector3 localScl = new Vector3(1f, 1f, 1f);

		internal Transform() { }

		public Vector3 position
		{
			get { return (object)parentT == null ? localPos : parentT.position + Vector3.Scale(parentT.lossyScale, localPos); }
			set { localPos = (object)parentT == null ? value : Divide(value - parentT.position, parentT.lossyScale); }
		}

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }

		internal Vector3 lossyScale { get { return (object)parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl); } }

		public Quaternion rotation
		{
			get { return (object)parentT == null ? localRot : parentT.rotation * localRot; }
			set { localRot = (object)parentT == null ? value : parentT.rotation.inverse * value; }
		}

		// Keeps the world position, rotation and scale, as Unity does.
		public Transform parent
		{
			get { return parentT; }
			set
			{
				if ((object)value == parentT) return;
				Vector3 pos = position, scl = lossyScale;
				Quaternion rot = rotation;
				bool wasActive = go.activeInHierarchy;
				if ((object)parentT != null) parentT.children.Remove(this);
				parentT = value;
				if ((object)value != null) value.children.Add(this);
				position = pos;
				rotation = rot;
				localScl = (object)parentT == null ? scl : Divide(scl, parentT.lossyScale);
				bool nowActive = go.activeInHierarchy;
				if (wasActive && !nowActive) Engine.Deactivated(go);
				if (!wasActive && nowActive) Engine.AwakeTree(go);
			}
		}

		// Moves along the object's own axes.
		public void Translate(Vector3 translation)
		{
			position = position + Quaternion.Rotate(rotation, translation);
		}

		internal Vector3 TransformPointUnrotated(Vector3 local)
		{
			return position + Vector3.Scale(lossyScale, local);
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}
	}
}
