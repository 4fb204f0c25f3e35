/*
 * Plays a frame-by-frame sprite animation on a SpriteRenderer, optionally recoloring every frame
 * by swapping exact RGB values. Init builds a sprite collection from a SpriteHolder, either
 * reading its sprites directly or creating repainted copies on new textures, and first frees the
 * previous collection's repainted textures. Update or FixedUpdate, chosen by updateType, feeds
 * elapsed time into CommonUpdate. While Playing is true, CommonUpdate advances frames, raises
 * LastFrameReached once per run and raises OnAnimationEvent on listed frames. Awake calls Init
 * when an original is assigned; otherwise Init must run before Reset, which reads the collection.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RepaintableAnimation : UnityEngine.MonoBehaviour {
	public enum UpdateType {
		deltaTime,
		fixedDeltaTime
	}

	[SerializeField]
	private SpriteHolder original;

	[SerializeField]
	float frameSeconds = 1f;

	[SerializeField]
	UpdateType updateType = UpdateType.fixedDeltaTime;

	[SerializeField]
	List<ColorPair> colors;

	[SerializeField]
	SpriteRenderer spriteRenderer;

	[SerializeField]
	bool loop;

	/// <summary>
	/// Values are compared against the frame counter right after it is incremented, before looping
	/// or clamping, so 0 never matches.
	/// </summary>
	[SerializeField]
	List<int> onFrameEvents;
	public event Action<RepaintableAnimation> OnAnimationEvent = delegate {};

	[SerializeField]
	bool useOriginalSprites = false;

	interface ISpriteCollection {
		int Count { get; }
		Sprite GetSprite(int index);
		void Clear();
	}

	bool playing;
	public bool Playing {
		get {
			return playing;
		}
		set {
			playing = value;
		}
	}

	int frame;
	bool lastFrameReached;
	public bool Ended {
		get {
			// True once a non-looping animation sits on its last index, for example frame 3 of 4;
			// a looping animation never ends.
			return !loop && !(frame < spritesCollection.Count - 1);
		}
	}

	public event Action LastFrameReached = delegate {};

	float deltaTime;
	ISpriteCollection spritesCollection;

	/// <summary>
	/// Matches on RGB only and keeps the source pixel's alpha; the first enumerated entry with
	/// matching RGB wins, and unmatched pixels pass through unchanged.
	/// </summary>
	static Color32 ReplaceColor(Color32 check, Dictionary<Color32, Color32> repaintColors) {
		foreach (KeyValuePair<Color32, Color32> pair in repaintColors) {
			Color32 key = pair.Key;
			Color32 val = pair.Value;
			if (check.r == key.r && check.g == key.g && check.b == key.b) {
				return new Color32(val.r, val.g, val.b, check.a);
			}
		}
		return check;
	}

	public static Sprite Repaint(Dictionary<Color32, Color32> repaintColors, Sprite originalSprite, Vector2 pivot) {
		// Reading a pixel throws UnityException when the texture isn't CPU-readable, and that case
		// yields null instead of a sprite.
		try {
			originalSprite.texture.GetPixel(0, 0);
		} catch (UnityException) {
			Debug.LogWarning("Repaintable animation: sprite is not readable");
			return null;
		}

		// The sprite may be a sub-rectangle of a larger texture, so only its rect is copied; a
		// 32x32 sprite at (64,0) copies columns 64..95 into a new 32x32 texture.
		var spriteRect = originalSprite.rect;
		var sx = Mathf.RoundToInt(spriteRect.x);
		var sy = Mathf.RoundToInt(spriteRect.y);
		var sw = Mathf.RoundToInt(spriteRect.width);
		var sh = Mathf.RoundToInt(spriteRect.height);
		Texture2D customTexture = new Texture2D(sw, sh, TextureFormat.ARGB32, false);
		customTexture.filterMode = FilterMode.Point; // only ANDROID fix
		var colors = originalSprite.texture.GetPixels(sx, sy, sw, sh);
		for (int i = 0, l = colors.Length; i < l; i++) {
			colors[i] = ReplaceColor(colors[i], repaintColors);
		}
		customTexture.SetPixels(colors);
		customTexture.Apply();
		// The new texture holds only this sprite, so its rect starts at the origin; keeping
		// pixelsPerUnit keeps the world size equal to the original.
		Sprite newSprite = Sprite.Create(customTexture, new Rect(0, 0, sw, sh), pivot, originalSprite.pixelsPerUnit);
		return newSprite;
	}

	[Serializable]
	public class ColorPair {
		[SerializeField]
		Color32 colorFrom;

		public Color32 ColorFrom {
			get {
				return colorFrom;
			}
		}

		[SerializeField]
		Color32 colorTo;

		public Color32 ColorTo {
			get {
				return colorTo;
			}
		}

		/// <summary>
		/// When several pairs share a source color, the first one in the list is kept and later
		/// duplicates are ignored.
		/// </summary>
		public static Dictionary<Color32, Color32> ConvertToDictionary(List<ColorPair> list) {
			var result = new Dictionary<Color32, Color32>();
			foreach(var pair in list) {
				if (!result.ContainsKey(pair.ColorFrom)) {
					result.Add(pair.ColorFrom, pair.ColorTo);
				}
			}
			return result;
		}
	}

	private void Awake() {
		if (original != null) {
			Init(original);
		}
	}

	/// <summary>
	/// Stops playback and rewinds before swapping collections, clearing the old one first so
	/// textures from an earlier Init are destroyed. The renderer shows frame 0, or nothing for an
	/// empty holder.
	/// </summary>
	public void Init(SpriteHolder spritesOriginal) {
		Playing = false;
		frame = 0;
		lastFrameReached = false;
		deltaTime = 0f;
		
		spriteRenderer.sprite = null;
		if (spritesCollection != null) {
			spritesCollection.Clear();
			spritesCollection = null;
		}

		if (useOriginalSprites) {
			spritesCollection = new SpritesCollectionHolder(spritesOriginal);
		} else {
			spritesCollection = new RepaintedSpritesCollection(spritesOriginal, colors);
		}

		if (spritesCollection.Count > 0) {
			spriteRenderer.sprite = spritesCollection.GetSprite(0);
		}
	}

	/// <summary>
	/// Stops and rewinds, showing the first frame immediately.
	/// </summary>
	public void Reset() {
		Playing = false;
		frame = 0;
		lastFrameReached = false;
		deltaTime = 0f;
		if (spritesCollection.Count > 0) {
			spriteRenderer.sprite = spritesCollection.GetSprite(0);
		}
	}

	/// <summary>
	/// Rewinds and plays, but leaves the renderer unchanged until the next CommonUpdate sets the
	/// sprite.
	/// </summary>
	public void Restart() {
		Playing = true;
		frame = 0;
		lastFrameReached = false;
		deltaTime = 0f;
	}

	class SpritesCollectionHolder : ISpriteCollection {
		SpriteHolder spritesOriginal;

		public SpritesCollectionHolder(SpriteHolder spritesOriginal) {
			this.spritesOriginal = spritesOriginal;
		}

		public int Count {
			get {
				return spritesOriginal.Count;
			}
		}

		/// <summary>
		/// The sprites belong to the SpriteHolder, so nothing is destroyed here.
		/// </summary>
		public void Clear() {

		}

		public Sprite GetSprite(int index) {
			return spritesOriginal[index];
		}
	}

	class RepaintedSpritesCollection : ISpriteCollection {
		Sprite[] spritesRepainted;

		public RepaintedSpritesCollection(SpriteHolder spritesOriginal, List<ColorPair> colors) {
			Dictionary<Color32, Color32> repaintColors = ColorPair.ConvertToDictionary(colors);
			spritesRepainted = new Sprite[spritesOriginal.Count];
			for(int i = 0; i < spritesOriginal.Count; i ++) {
				// A frame from a non-readable texture becomes null here, and Clear skips such
				// entries.
				spritesRepainted[i] = Repaint(repaintColors, spritesOriginal[i], new Vector2(0.5f, 0.5f));
			}
		}

		public int Count {
			get {
				return spritesRepainted.Length;
			}
		}

		public Sprite GetSprite(int index) {
			return spritesRepainted[index];
		}

		public void Clear() {
			if (spritesRepainted != null) {
				foreach (Sprite sprite in spritesRepainted) {
					if (sprite == null) {
						continue;
					}
					// Repaint created one texture per sprite, so each texture is destroyed along
					// with its sprite before an asset unload is requested for the next frame.
					UnityEngine.Object.Destroy(sprite.texture);
					UnityEngine.Object.Destroy(sprite);
				}
				Game.Instance.UnloadUnusedAssetsInNextFrame();
			}
		}
	}

	void CommonUpdate(float time) {
		if (!Playing || spritesCollection == null || spritesCollection.Count == 0) {
			return;
		}
		deltaTime += time;
		// A zero frame length would keep the while loop below from ever finishing, so a
		// non-positive value is reset to one second.
		if (frameSeconds <= 0f) {
			Debug.LogWarning("Incorrect frame seconds! " + frameSeconds, this);
			frameSeconds = 1f;
		}
		// Several frames can advance in one tick: with frameSeconds 0.1 and 0.25 s accumulated,
		// two frames advance and 0.05 s carries over.
		while(deltaTime >= frameSeconds) {
			deltaTime -= frameSeconds;
			frame ++;

			// Fires once per Init, Reset or Restart when the counter reaches the last index, even
			// for looping animations.
			if (!lastFrameReached && frame >= spritesCollection.Count - 1) {
				lastFrameReached = true;
				LastFrameReached();
			}

			if (onFrameEvents.Contains(frame)) {
				OnAnimationEvent.Invoke(this);
			}
			
			// With 4 frames, looping wraps 4 back to 0; otherwise the counter is held at index 3.
			if (loop) {
				frame = frame % spritesCollection.Count;
			} else {
				if (frame >= spritesCollection.Count) {
					frame = spritesCollection.Count - 1;
				}
			}
		}
		spriteRenderer.sprite = spritesCollection.GetSprite(frame);
	}

	void FixedUpdate() {
		if (updateType == UpdateType.fixedDeltaTime) {
			CommonUpdate(Time.fixedDeltaTime);
		}
	}

	void Update() {
		if (updateType == UpdateType.deltaTime) {
			CommonUpdate(Time.deltaTime);
		}
	}
}
