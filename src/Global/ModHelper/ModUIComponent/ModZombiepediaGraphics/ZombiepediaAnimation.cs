/*
 * UpdateVerticies builds a strip of quads for the page mesh. It bends the strip by an angle taken
 * from the scroll value or the stored rotating value, and shrinks far columns for perspective.
 * Init sets the size used, and SetFade tints every vertex toward a colour.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The mesh of a zombiepedia page turning on the spine of the book: value 1 lies flat, value 0 stands upright.
/// </summary>
[Serializable]
public class ZombiepediaAnimation {
	public const float DefaultCurl = 0.35f;

	private const int Columns = 12;
	private const float Perspective = 600f;

	[SerializeField]
	private float curl = DefaultCurl;

	private int width;
	private int height;
	private bool leftPage;
	private float pageRotatingValue = 1f;
	private float fade;
	private Color fadeColor = Color.black;

	public void Init(int width, int height, bool leftPage, float curl = DefaultCurl) {
		this.width = width;
		this.height = height;
		this.leftPage = leftPage;
		this.curl = curl;
	}

	public void SetPageRotatingValue(float value) {
		pageRotatingValue = Mathf.Clamp01(value);
	}

	public void SetFade(float value, Color color) {
		fade = Mathf.Clamp01(value);
		fadeColor = color;
	}

	public void UpdateVerticies(VertexHelper vh, float scrollValue, bool usePageRotatingValue) {
		vh.Clear();
		float value = usePageRotatingValue ? pageRotatingValue : Mathf.Clamp01(scrollValue);
		float angle = (1f - value) * 90f * Mathf.Deg2Rad;
		Color32 color = Color.Lerp(Color.white, fadeColor, fade);
		float step = (float)width / Columns;
		float x = 0f;
		float z = 0f;
		for (int i = 0; i <= Columns; i++) {
			if (i > 0) {
				// Columns further from the spine tilt more, capped at 90°. At 45° with curl 0.35,
				// the last column turns about 45 × 1.335 ≈ 60°.
				float a = Mathf.Min(angle * (1f + curl * (i - 0.5f) / Columns), 90f * Mathf.Deg2Rad);
				x += Mathf.Cos(a) * step;
				z += Mathf.Sin(a) * step;
			}
			// A depth of 600 halves the size, so the page narrows as it rises.
			float scale = Perspective / (Perspective + z);
			float u = (float)i / Columns;
			float px = x * scale;
			float halfHeight = height * 0.5f * scale;
			if (leftPage) {
				// The left page mirrors x and u across its width.
				px = width - px;
				u = 1f - u;
			}
			vh.AddVert(new Vector3(px, height * 0.5f - halfHeight), color, new Vector2(u, 0f));
			vh.AddVert(new Vector3(px, height * 0.5f + halfHeight), color, new Vector2(u, 1f));
			if (i > 0) {
				// Vertices come in bottom and top pairs at 2i and 2i+1. Each step adds two
				// triangles joining the previous pair, for 26 vertices and 24 triangles in all.
				int v = i * 2;
				vh.AddTriangle(v - 2, v - 1, v + 1);
				vh.AddTriangle(v + 1, v, v - 2);
			}
		}
	}
}
