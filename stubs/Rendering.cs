// Stand-in for the Unity engine that draws nothing: textures, materials, meshes, renderers, text meshes, lines, particles.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum FilterMode { Point = 0 }

	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7 }

	public enum TextAlignment { Left = 0, Center = 1, Right = 2 }

	public sealed class GL
	{
		/// <summary>
		/// Does nothing in this stub, unlike Unity, where passing true makes later rendering invert
		/// backface culling.
		/// </summary>
		public static void SetRevertBackfacing(bool revertBackFaces) { }
	}

	public sealed class Shader : Object
	{
		static readonly System.Collections.Generic.Dictionary<string, Shader> shaders = new System.Collections.Generic.Dictionary<string, Shader>();

		Shader() { }

		// The same name gives the same shader.
		public static Shader Find(string name)
		{
			Shader s;
			// Any name gives a shader here, even one no shader has, unlike Unity's Shader.Find,
			// which returns null when no shader of that name exists.
			if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Texture : Object
	{
		internal int w, h;

		internal Texture() { }

		public int width { get { return w; } }
		public int height { get { return h; } }
		public FilterMode filterMode { get; set; }
	}

	// Pixels are kept as 8-bit RGBA like Unity's default format; row 0 is the bottom row.
	public sealed class Texture2D : Texture
	{
		Color32[] px;

		public Texture2D(int width, int height)
		{
			w = width;
			h = height;
			px = new Color32[width * height];
		}

		/// <summary>
		/// Every coordinate wraps by modulo, so GetPixel, SetPixel and GetPixelBilinear always
		/// repeat. Unity instead clamps or repeats according to the texture's wrap mode. For
		/// example, with a width of 4, x = -1 gives 3 and x = 5 gives 1.
		/// </summary>
		int Index(int x, int y)
		{
			x %= w; if (x < 0) x += w;
			y %= h; if (y < 0) y += h;
			return y * w + x;
		}

		// Coordinates outside the texture repeat.
		public Color GetPixel(int x, int y) { return px[Index(x, y)]; }
		public void SetPixel(int x, int y, Color color) { px[Index(x, y)] = color; }

		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * w - 0.5f, fy = v * h - 0.5f;
			int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
			float tx = fx - x0, ty = fy - y0;
			Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
			Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
			return Color.Lerp(a, b, ty);
		}

		public Color[] GetPixels()
		{
			Color[] r = new Color[px.Length];
			for (int i = 0; i < px.Length; i++) r[i] = px[i];
			return r;
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			Color[] r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					r[j * blockWidth + i] = px[(y + j) * w + x + i];
			return r;
		}

		public void SetPixels(Color[] colors)
		{
			if (colors.Length < px.Length) throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
			for (int i = 0; i < px.Length; i++) px[i] = colors[i];
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					px[(y + j) * w + x + i] = colors[j * blockWidth + i];
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors.Length < px.Length) throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");
			Array.Copy(colors, px, px.Length);
		}

		void CheckBlock(int x, int y, int bw, int bh)
		{
			if (x < 0 || y < 0 || bw < 0 || bh < 0 || x + bw > w || y + bh > h)
				throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + bw + " > " + w + " or " + y + " + " + bh + " > " + h + ")");
		}

		/// <summary>
		/// Does nothing in this stub, unlike Unity, where Apply uploads the pixels changed by
		/// SetPixel or SetPixels to the GPU. Reads here go straight to the pixel array, so changes
		/// show without Apply.
		/// </summary>
		public void Apply() { }

		// Takes the size of the image; PNG rows run top down, texture rows bottom up.
		public bool LoadImage(byte[] data)
		{
			ImageResult img;
			try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			if (img == null) return false;
			w = img.Width;
			h = img.Height;
			px = new Color32[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int s = ((h - 1 - y) * w + x) * 4;
					px[y * w + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
				}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			byte[] data = new byte[w * h * 4];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					Color32 c = px[y * w + x];
					int d = ((h - 1 - y) * w + x) * 4;
					data[d] = c.r; data[d + 1] = c.g; data[d + 2] = c.b; data[d + 3] = c.a;
				}
			return WritePng(data, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha);
		}

		internal static byte[] WritePng(byte[] data, int width, int height, StbImageWriteSharp.ColorComponents components)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				new ImageWriter().WritePng(data, width, height, components, ms);
				return ms.ToArray();
			}
		}
	}

	public class Material : Object
	{
		Color col = Color.white;
		Texture tex;
		Vector2 texOffset;
		Vector2 texScale = new Vector2(1f, 1f);
		Shader sh;

		/// <summary>
		/// Here the string only becomes the material's name, with the colour white and no shader.
		/// Unity's Material(string) constructor instead builds the material from shader source
		/// text.
		/// </summary>
		public Material(string name) { this.name = name; }

		public Material(Material source)
		{
			name = source.name;
			col = source.col;
			tex = source.tex;
			texOffset = source.texOffset;
			texScale = source.texScale;
			sh = source.sh;
		}

		internal Material() { }

		public Color color { get { return col; } set { col = value; } }
		public Texture mainTexture { get { return tex; } set { tex = value; } }
		public Vector2 mainTextureOffset { get { return texOffset; } set { texOffset = value; } }
		public Vector2 mainTextureScale { get { return texScale; } set { texScale = value; } }
		public Shader shader { get { return sh; } set { sh = value; } }
	}

	// The getters hand out copies of the arrays, as Unity's do.
	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		Vector3[] norms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		int[] tris = new int[0];
		Color32[] cols = new Color32[0];

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public int[] triangles { get { return (int[])tris.Clone(); } set { tris = value == null ? new int[0] : (int[])value.Clone(); } }
		public Color32[] colors32 { get { return (Color32[])cols.Clone(); } set { cols = value == null ? new Color32[0] : (Color32[])value.Clone(); } }

		internal Vector3[] rawVertices { get { return verts; } }
		internal Vector2[] rawUV { get { return uvs; } }
		internal int[] rawTriangles { get { return tris; } }

		internal bool LocalBounds(out Vector3 min, out Vector3 max)
		{
			min = max = Vector3.zero;
			if (verts.Length == 0) return false;
			min = max = verts[0];
			foreach (Vector3 v in verts)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			return true;
		}

		internal Mesh Copy()
		{
			Mesh m = new Mesh { verts = verts, norms = norms, uvs = uvs, tris = tris, cols = cols };
			m.name = name + " Instance";
			return m;
		}
	}

	// mesh hands out this filter's own copy of a shared mesh, as Unity does.
	public sealed class MeshFilter : Component
	{
		Mesh shared;
		[NonSerialized] bool owned;

		public Mesh mesh
		{
			get
			{
				if (shared == null) { shared = new Mesh(); owned = true; }
				else if (!owned) { shared = shared.Copy(); owned = true; }
				return shared;
			}
			set { shared = value; owned = true; }
		}

		public Mesh sharedMesh { get { return shared; } set { shared = value; owned = false; } }
	}

	// material hands out this renderer's own copy of a shared material, as Unity does.
	public class Renderer : Component
	{
		bool enabledFlag = true;
		Material shared;
		[NonSerialized] bool owned;

		public bool enabled { get { return enabledFlag; } set { enabledFlag = value; } }
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }

		public Material material
		{
			get
			{
				if (shared != null && !owned) { shared = new Material(shared); shared.name += " (Instance)"; owned = true; }
				return shared;
			}
			set { shared = value; owned = true; }
		}

		public Material sharedMaterial { get { return shared; } set { shared = value; owned = false; } }

		public Material[] materials
		{
			get { Material m = material; return m == null ? new Material[0] : new Material[] { m }; }
		}

		// World bounds: text, then sprite, then mesh, else a unit box at the object.
		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				Vector3 min, max;
				TextMesh tm = GetComponent<TextMesh>();
				tk2dBaseSprite sp = GetComponent<tk2dBaseSprite>();
				MeshFilter mf = GetComponent<MeshFilter>();
				if (tm != null) tm.LocalBox(out min, out max);
				else if (sp != null) sp.LocalBox(out min, out max);
				else if (mf == null || mf.sharedMesh == null || !mf.sharedMesh.LocalBounds(out min, out max))
				{
					min = new Vector3(-0.5f, -0.5f, -0.5f);
					max = new Vector3(0.5f, 0.5f, 0.5f);
				}
				return WorldBox(t, min, max, tm != null || sp != null);
			}
		}

		internal static Bounds WorldBox(Transform t, Vector3 min, Vector3 max, bool unsignedScale)
		{
			Vector3 s = unsignedScale ? Vector3.Abs(t.lossyScale) : t.lossyScale;
			Vector3 p = t.position;
			Vector3 a = p + Vector3.Scale(s, min), b = p + Vector3.Scale(s, max);
			return Bounds.FromMinMax(Vector3.Min(a, b), Vector3.Max(a, b));
		}
	}

	public sealed class MeshRenderer : Renderer
	{
	}

	// Starts with a default particle material, as Unity's does.
	sealed class ParticleSystemRenderer : Renderer
	{
		/// <summary>
		/// The renderer gets a material only when none was set before it was attached, so a
		/// material that is already assigned is kept.
		/// </summary>
		internal override void OnAttached()
		{
			if (sharedMaterial == null) sharedMaterial = new Material("Default-Particle");
		}
	}

	// Text is measured as monospace cells of 8 by 16 units; the anchor places the box in the game's
	// y-down world (Upper = the box starts at the object and grows toward +y).
	[RequireComponent(typeof(MeshRenderer))]
	public sealed class TextMesh : Component
	{
		string textValue = "";
		Color col = Color.white;
		TextAnchor anchorValue = TextAnchor.UpperLeft;
		TextAlignment align = TextAlignment.Left;
		float spacing = 1f;

		public string text { get { return textValue; } set { textValue = value ?? ""; } }
		public Color color { get { return col; } set { col = value; } }
		public TextAnchor anchor { get { return anchorValue; } set { anchorValue = value; } }
		public TextAlignment alignment { get { return align; } set { align = value; } }
		public float lineSpacing { get { return spacing; } set { spacing = value; } }

		internal void LocalBox(out Vector3 min, out Vector3 max)
		{
			string[] lines = textValue.Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Math.Max(longest, l.TrimEnd('\r').Length);
			float bw = longest * 8f, bh = lines.Length * 16f;
			int col = (int)anchorValue % 3, row = (int)anchorValue / 3;
			float x0 = col == 0 ? 0f : (col == 1 ? -bw / 2f : -bw);
			float y0 = row == 0 ? 0f : (row == 1 ? -bh / 2f : -bh);
			min = new Vector3(x0, y0, 0f);
			max = new Vector3(x0 + bw, y0 + bh, 0f);
		}
	}

	public sealed class LineRenderer : Renderer
	{
		Vector3[] points = new Vector3[0];
		Color startColor = Color.white, endColor = Color.white;
		float startWidth = 1f, endWidth = 1f;

		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetVertexCount(int count) { Array.Resize(ref points, Math.Max(0, count)); }

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= points.Length) { Console.Error.WriteLine("LineRenderer.SetPosition index out of bounds!"); return; }
			points[index] = position;
		}
	}

	// Stores its settings; it is alive while emitting or looping.
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public sealed class ParticleSystem : Component
	{
		bool emission = true, looping = true;
		float gravity, rotation;
		Color color = Color.white;

		public bool enableEmission { get { return emission; } set { emission = value; } }
		public bool loop { get { return looping; } set { looping = value; } }
		public float gravityModifier { get { return gravity; } set { gravity = value; } }
		public Color startColor { get { return color; } set { color = value; } }
		public float startRotation { get { return rotation; } set { rotation = value; } }

		/// <summary>
		/// Reports only the two settings and counts no particles, unlike Unity's IsAlive, which is
		/// also true while particles are still alive. For example, with emission and looping both
		/// off, this returns false at once.
		/// </summary>
		public bool IsAlive() { return emission || looping; }
	}
}
