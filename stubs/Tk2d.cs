// Stand-in for 2D Toolkit that draws nothing: sprites, sprite collections, animators, buttons and UI items.
using System;
using UnityEngine;

public sealed class tk2dSpriteCollectionSize
{
	internal float pixelsPerMeter;

	tk2dSpriteCollectionSize() { }

	public static tk2dSpriteCollectionSize PixelsPerMeter(float pixelsPerMeter)
	{
		return new tk2dSpriteCollectionSize { pixelsPerMeter = pixelsPerMeter };
	}
}

// uvs run bottom-left, bottom-right, top-left, top-right. size is in world units (16x16 when a
// definition says nothing).
[Serializable]
public class tk2dSpriteDefinition
{
	public string name = "";
	public Vector2[] uvs = new Vector2[4];
	internal Vector2 size = new Vector2(16f, 16f);
	// The object's place in the sprite, in world units from its top-left corner.
	internal Vector2 anchor = new Vector2(8f, 8f);
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
	public Material material;
	public Texture[] textures = new Texture[0];

	// One definition per rect (texture pixels, origin bottom-left), named from names[]; its world
	// size is the rect's size divided by the pixels per meter.
	public static tk2dSpriteCollectionData CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, string[] names, Rect[] regions, Vector2[] anchors)
	{
		GameObject go = new GameObject("SpriteCollection");
		tk2dSpriteCollectionData data = go.AddComponent<tk2dSpriteCollectionData>();
		float ppm = size == null || size.pixelsPerMeter <= 0f ? 1f : size.pixelsPerMeter;
		float tw = texture == null || texture.width == 0 ? 1f : texture.width;
		float th = texture == null || texture.height == 0 ? 1f : texture.height;
		data.spriteDefinitions = new tk2dSpriteDefinition[regions.Length];
		for (int i = 0; i < regions.Length; i++)
		{
			Rect r = regions[i];
			float u0 = r.x / tw, v0 = r.y / th, u1 = (r.x + r.width) / tw, v1 = (r.y + r.height) / th;
			data.spriteDefinitions[i] = new tk2dSpriteDefinition
			{
				name = names != null && i < names.Length ? names[i] : "",
				uvs = new Vector2[] { new Vector2(u0, v0), new Vector2(u1, v0), new Vector2(u0, v1), new Vector2(u1, v1) },
				size = new Vector2(r.width / ppm, r.height / ppm),
				anchor = anchors != null && i < anchors.Length ? new Vector2(anchors[i].x / ppm, anchors[i].y / ppm) : new Vector2(r.width / ppm / 2f, r.height / ppm / 2f),
			};
		}
		data.textures = new Texture[] { texture };
		data.material = new Material("SpriteCollection");
		data.material.mainTexture = texture;
		return data;
	}

	internal int IndexOf(string name)
	{
		for (int i = 0; i < spriteDefinitions.Length; i++)
			if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name) return i;
		return -1;
	}
}

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class tk2dBaseSprite : MonoBehaviour
{
	tk2dSpriteCollectionData collection;
	int id;
	Color col = Color.white;
	Vector3 scl = new Vector3(1f, 1f, 1f);

	public tk2dSpriteCollectionData Collection
	{
		get { return collection; }
		set
		{
			collection = value;
			Renderer r = GetComponent<Renderer>();
			if (value != null && r != null && value.material != null) r.sharedMaterial = value.material;
		}
	}

	public Color color { get { return col; } set { col = value; } }
	public Vector3 scale { get { return scl; } set { scl = value; } }
	public bool FlipY
	{
		get { return scl.y < 0f; }
		set { if (value != FlipY) scl.y = -scl.y; }
	}

	public int spriteId { get { return id; } set { id = value; } }

	public void SetSprite(int newSpriteId) { id = newSpriteId; }

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		Collection = newCollection;
		id = newSpriteId;
	}

	// False (and nothing changes) when the collection has no sprite of that name.
	public bool SetSprite(string spriteName)
	{
		int i = collection == null ? -1 : collection.IndexOf(spriteName);
		if (i < 0) return false;
		id = i;
		return true;
	}

	public bool UsesSpriteCollection(tk2dSpriteCollectionData spriteCollection)
	{
		return collection == spriteCollection;
	}

	internal tk2dSpriteDefinition Definition
	{
		get
		{
			if (collection == null || id < 0 || id >= collection.spriteDefinitions.Length) return null;
			return collection.spriteDefinitions[id];
		}
	}

	// The definition's size times scale, placed by its anchor (centred when it has none).
	internal virtual void LocalBox(out Vector3 min, out Vector3 max)
	{
		tk2dSpriteDefinition d = Definition;
		Vector2 s = d == null ? new Vector2(16f, 16f) : d.size;
		Vector2 a = d == null ? new Vector2(8f, 8f) : d.anchor;
		float sx = Math.Abs(scl.x), sy = Math.Abs(scl.y);
		min = new Vector3(-a.x * sx, -a.y * sy, 0f);
		max = new Vector3((s.x - a.x) * sx, (s.y - a.y) * sy, 0f);
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

// Anchored at its top-left corner (the game's world runs y downward): it covers dimensions x 2 from
// the object, times scale.
public class tk2dSlicedSprite : tk2dBaseSprite
{
	Vector2 dims = new Vector2(50f, 50f);

	public Vector2 dimensions { get { return dims; } set { dims = value; } }

	internal override void LocalBox(out Vector3 min, out Vector3 max)
	{
		min = Vector3.zero;
		max = new Vector3(Math.Abs(dims.x * 2f * scale.x), Math.Abs(dims.y * 2f * scale.y), 0f);
	}
}

public class tk2dSpriteAnimation : MonoBehaviour
{
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	// The clip asked for last.
	internal string clipName;

	public void Play(string name) { clipName = name; }
}

public class tk2dButton : MonoBehaviour
{
	public string buttonDownSprite = "";
	public string buttonUpSprite = "";
	public string buttonPressedSprite = "";
	public float targetScale = 1.1f;

	// As tk2d does: a button without a collider gets a box fitted to its sprite.
	void Start()
	{
		if (gameObject.collider == null)
		{
			BoxCollider box = gameObject.AddComponent<BoxCollider>();
			Vector3 size = box.size;
			size.z = 0.2f;
			box.size = size;
		}
	}
}

// OnClickUIItem is raised when the left button goes down and comes up over this item's collider.
public class tk2dUIItem : MonoBehaviour
{
	public event Action<tk2dUIItem> OnClickUIItem;

	// For the host.
	public void SimulateClick()
	{
		if (OnClickUIItem == null || !enabled) return;
		try { OnClickUIItem(this); }
		catch (Exception e) { Engine.Report(e); }
	}
}
