// Stand-in for the Unity engine that draws nothing: colliders, ray casts against their bounds, cameras.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		Collider hitCollider;
		Vector2 uv;

		internal RaycastHit(Collider collider, Vector2 textureCoord) { hitCollider = collider; uv = textureCoord; }

		public Collider collider { get { return hitCollider; } }
		public Transform transform { get { return hitCollider == null ? null : hitCollider.transform; } }
		public Vector2 textureCoord { get { return uv; } }
	}

	public class Collider : Component
	{
		internal static readonly List<Collider> all = new List<Collider>();
		bool enabledFlag = true;

		public bool enabled { get { return enabledFlag; } set { enabledFlag = value; } }

		internal override void OnAttached() { all.Add(this); }
		internal override void OnDetached() { all.Remove(this); }

		// World bounds, as the ray casts see them.
		public Bounds bounds { get { return WorldBounds(); } }

		internal virtual Bounds WorldBounds()
		{
			Renderer r = GetComponent<Renderer>();
			return r != null ? r.bounds : Renderer.WorldBox(transform, new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f), false);
		}

		internal virtual Vector2 TextureCoord(Vector3 point, Bounds b)
		{
			return new Vector2(b.size.x == 0f ? 0f : (point.x - b.min.x) / b.size.x, b.size.y == 0f ? 0f : (point.y - b.min.y) / b.size.y);
		}
	}

	// center and size are local: scaled by the object's lossy scale. Added to an object that shows
	// something, it takes the size of that, as Unity fits it to the mesh.
	public sealed class BoxCollider : Collider
	{
		Vector3 c;
		Vector3 s = new Vector3(1f, 1f, 1f);

		public Vector3 center { get { return c; } set { c = value; } }
		public Vector3 size { get { return s; } set { s = value; } }

		internal override void OnAttached()
		{
			base.OnAttached();
			Renderer r = GetComponent<Renderer>();
			if (r == null) return;
			Transform t = transform;
			Bounds b = r.bounds;
			Vector3 ls = t.lossyScale;
			c = Divide(b.center - t.position, ls);
			s = Divide(b.size, Vector3.Abs(ls));
		}

		internal override Bounds WorldBounds()
		{
			Transform t = transform;
			Vector3 ls = t.lossyScale;
			return new Bounds(t.position + Vector3.Scale(ls, c), Vector3.Abs(Vector3.Scale(ls, s)));
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}
	}

	// Bounds from the mesh's vertices; the texture coordinate is interpolated over the triangle hit.
	public sealed class MeshCollider : Collider
	{
		Mesh meshValue;

		public Mesh sharedMesh { get { return meshValue; } set { meshValue = value; } }

		internal override void OnAttached()
		{
			base.OnAttached();
			MeshFilter mf = GetComponent<MeshFilter>();
			if (mf != null) meshValue = mf.sharedMesh;
		}

		internal override Bounds WorldBounds()
		{
			Vector3 min, max;
			if (meshValue == null || !meshValue.LocalBounds(out min, out max)) return base.WorldBounds();
			return Renderer.WorldBox(transform, min, max, false);
		}

		internal override Vector2 TextureCoord(Vector3 point, Bounds b)
		{
			if (meshValue != null)
			{
				Vector3[] v = meshValue.rawVertices;
				Vector2[] uv = meshValue.rawUV;
				int[] tri = meshValue.rawTriangles;
				if (uv.Length == v.Length && v.Length > 0)
				{
					Transform t = transform;
					Vector3 ls = t.lossyScale, p = point - t.position;
					float px = ls.x == 0f ? 0f : p.x / ls.x, py = ls.y == 0f ? 0f : p.y / ls.y;
					for (int i = 0; i + 2 < tri.Length; i += 3)
					{
						Vector3 a = v[tri[i]], bb = v[tri[i + 1]], cc = v[tri[i + 2]];
						float d = (bb.y - cc.y) * (a.x - cc.x) + (cc.x - bb.x) * (a.y - cc.y);
						if (Math.Abs(d) < 1e-9f) continue;
						float wa = ((bb.y - cc.y) * (px - cc.x) + (cc.x - bb.x) * (py - cc.y)) / d;
						float wb = ((cc.y - a.y) * (px - cc.x) + (a.x - cc.x) * (py - cc.y)) / d;
						float wc = 1f - wa - wb;
						const float e = -1e-4f;
						if (wa >= e && wb >= e && wc >= e)
						{
							Vector2 ua = uv[tri[i]], ub = uv[tri[i + 1]], uc = uv[tri[i + 2]];
							return new Vector2(ua.x * wa + ub.x * wb + uc.x * wc, ua.y * wa + ub.y * wb + uc.y * wc);
						}
					}
				}
			}
			return base.TextureCoord(point, b);
		}
	}

	public sealed class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Raycast(ray, out hitInfo, float.PositiveInfinity);
		}

		// The nearest enabled collider of an active scene object whose world bounds the ray enters; a
		// ray starting inside a box hits it at once. On equal distance the later collider wins.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			Collider best = null;
			float bestT = float.PositiveInfinity;
			Bounds bestBounds = new Bounds();
			Collider.all.RemoveAll(c => c.destroyed);
			foreach (Collider c in Collider.all)
			{
				if (!c.enabled || !c.gameObject.inScene || !c.gameObject.activeInHierarchy) continue;
				Bounds b = c.WorldBounds();
				float t;
				if (!Enter(ray, b, out t) || t > distance || t > bestT) continue;
				best = c;
				bestT = t;
				bestBounds = b;
			}
			if (best == null) return false;
			Vector3 dir = ray.direction / Math.Max(ray.direction.magnitude, 1e-12f);
			Vector3 point = ray.origin + dir * bestT;
			hitInfo = new RaycastHit(best, best.TextureCoord(point, bestBounds));
			return true;
		}

		static bool Enter(Ray ray, Bounds b, out float t)
		{
			Vector3 o = ray.origin, d = ray.direction / Math.Max(ray.direction.magnitude, 1e-12f);
			Vector3 min = b.min, max = b.max;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			float[] oa = { o.x, o.y, o.z }, da = { d.x, d.y, d.z }, mina = { min.x, min.y, min.z }, maxa = { max.x, max.y, max.z };
			t = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(da[i]) < 1e-9f)
				{
					if (oa[i] < mina[i] || oa[i] > maxa[i]) return false;
					continue;
				}
				float t1 = (mina[i] - oa[i]) / da[i], t2 = (maxa[i] - oa[i]) / da[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				tmin = Math.Max(tmin, t1);
				tmax = Math.Min(tmax, t2);
			}
			if (tmax < Math.Max(tmin, 0f)) return false;
			t = Math.Max(tmin, 0f);
			return true;
		}
	}

	// Every camera draws world y downward at one unit a pixel: screen (sx, sy) is world
	// (x - W/2 + sx, y + H/2 - sy) around the camera's position, the offsets divided by zoom.
	public sealed class Camera : Behaviour
	{
		static readonly List<Camera> all = new List<Camera>();

		// Stand-in extra for the Overworld's perspective zoom; 1 = the mapping above.
		public float zoom = 1f;
		// Stand-in extra for a perspective camera: the distance ahead at which one unit is one pixel
		// (0 = none). Offsets at distance d then scale by perspective / d, and rays leave the camera.
		public float perspective = 0f;
		Matrix4x4 projection = Matrix4x4.identity;

		internal override void OnAttached() { all.Add(this); }
		internal override void OnDetached() { all.Remove(this); }

		public Matrix4x4 projectionMatrix { get { return projection; } set { projection = value; } }
		public void ResetProjectionMatrix() { projection = Matrix4x4.identity; }
		public void ResetWorldToCameraMatrix() { }

		// The first active camera tagged MainCamera, else the first active camera.
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera c in all)
				{
					if (c.destroyed || !c.enabled || !c.gameObject.inScene || !c.gameObject.activeInHierarchy) continue;
					if (c.gameObject.tag == "MainCamera") return c;
					if (first == null) first = c;
				}
				return first;
			}
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 p = transform.position;
			float z = zoom == 0f ? 1f : zoom;
			if (perspective > 0f) return new Ray(p, new Vector3((position.x - Screen.width / 2f) / z, (Screen.height / 2f - position.y) / z, perspective));
			return new Ray(new Vector3(p.x + (position.x - Screen.width / 2f) / z, p.y + (Screen.height / 2f - position.y) / z, p.z), new Vector3(0f, 0f, 1f));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 p = transform.position;
			float z = zoom == 0f ? 1f : zoom;
			if (perspective > 0f && position.z != p.z) z *= perspective / (position.z - p.z);
			return new Vector3(Screen.width / 2f + (position.x - p.x) * z, Screen.height / 2f - (position.y - p.y) * z, position.z - p.z);
		}
	}
}
