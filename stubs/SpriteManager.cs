// Stand-in for the community SpriteManager sprite batcher (SpriteManager, LinkedSpriteManager,
// Sprite). This is a stand-in, not the plug-in: nothing is batched or drawn. Each manager keeps its
// sprites (client object, size, atlas rect, colour, draw layer, hidden flag) and Report() lists the
// visible ones for the host's `screen` command. Positions are read live from the client transforms,
// so linked and unlinked sprites behave alike.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpriteManager : MonoBehaviour {
	const float ScreenW = 480f;
	const float ScreenH = 320f;

	// Live managers in creation order, for Report().
	static readonly List<SpriteManager> managers = new List<SpriteManager>();

	public Material material;

	readonly List<Sprite> sprites = new List<Sprite>();

	void Awake() {
		Register();
	}

	void Register() {
		if (!managers.Contains(this)) managers.Add(this);
	}

	public Sprite AddSprite(GameObject client, float width, float height, int leftPixelX, int bottomPixelY, int pixelWidth, int pixelHeight, bool billboarded) {
		Register();
		Sprite s = new Sprite();
		s.manager = this;
		s.client = client;
		s.SetSizeXY(width, height);
		s.lowerLeftUV = PixelCoordToUVCoord(new Vector2(leftPixelX, bottomPixelY));
		s.uvDimensions = PixelSpaceToUVSpace(pixelWidth, pixelHeight);
		sprites.Add(s);
		return s;
	}

	public void RemoveSprite(Sprite sprite) {
		sprites.Remove(sprite);
	}

	public void HideSprite(Sprite sprite) {
		sprite.hidden = true;
	}

	public void ShowSprite(Sprite sprite) {
		sprite.hidden = false;
	}

	public void SortDrawingOrder() {
		// List.Sort is not stable; OrderBy is.
		List<Sprite> sorted = sprites.OrderBy(s => s.drawLayer).ToList();
		sprites.Clear();
		sprites.AddRange(sorted);
	}

	// Atlas pixel (origin top-left, y down) to UV (origin bottom-left).
	public Vector2 PixelCoordToUVCoord(Vector2 xy) {
		return new Vector2(xy.x / TextureWidth(), 1f - xy.y / TextureHeight());
	}

	public Vector2 PixelSpaceToUVSpace(int x, int y) {
		return new Vector2(x / TextureWidth(), y / TextureHeight());
	}

	float TextureWidth() {
		return (material != null && material.mainTexture != null) ? material.mainTexture.width : 1024f;
	}

	float TextureHeight() {
		return (material != null && material.mainTexture != null) ? material.mainTexture.height : 1024f;
	}

	// One line per visible sprite: "MANAGER SPRITE x,y,w,h layer L", rect in bottom-left screen
	// pixels. Managers in creation order, sprites by draw layer; destroyed ones are skipped.
	public static List<string> Report() {
		List<string> lines = new List<string>();
		// Keep the managers the engine still has (Engine.Reset forgets objects without destroying them).
		List<UnityEngine.Object> live = new List<UnityEngine.Object>(Resources.FindObjectsOfTypeAll(typeof(SpriteManager)));
		managers.RemoveAll(m => m == null || m.gameObject == null || !live.Contains(m));
		foreach (SpriteManager m in managers) {
			Vector3 mp = m.transform.position;
			Vector3 ms = m.transform.localScale;
			foreach (Sprite s in m.sprites.OrderBy(s => s.drawLayer)) {
				if (s.hidden || s.color.a <= 0.01f || s.client == null) continue;
				Transform t = s.client.transform;
				float w = Math.Abs(s.width * t.localScale.x * ms.x);
				float h = Math.Abs(s.height * t.localScale.y * ms.y);
				float left = mp.x + t.position.x * ms.x - w / 2f;
				float bottom = mp.y + t.position.y * ms.y - h / 2f;
				if (left >= ScreenW || bottom >= ScreenH || left + w <= 0f || bottom + h <= 0f) continue;
				lines.Add(string.Format("{0} {1} {2},{3},{4},{5} layer {6}", m.gameObject.name, s.client.name,
					Round(left), Round(bottom), Round(w), Round(h), s.drawLayer));
			}
		}
		return lines;
	}

	static int Round(float v) {
		return (int)Math.Floor(v + 0.5f);
	}
}

// Its sprites follow their client transforms; the base class already reads them live.
public class LinkedSpriteManager : SpriteManager {
}

public class Sprite {
	public SpriteManager manager;
	public GameObject client;
	public Color color = Color.white;
	public bool hidden;

	float w;
	float h;

	public float width { get { return w; } }
	public float height { get { return h; } }
	public int drawLayer { get; set; }
	public Vector2 lowerLeftUV { get; set; }
	public Vector2 uvDimensions { get; set; }

	public void SetColor(Color c) {
		color = c;
	}

	public void SetSizeXY(float width, float height) {
		w = width;
		h = height;
	}

	public void SetDrawLayer(int layer) {
		drawLayer = layer;
	}

	// The real batcher rebuilds the vertices from the client transform here; this stand-in reads
	// the transform when reporting, so there is nothing to do.
	public void Transform() {
	}
}
