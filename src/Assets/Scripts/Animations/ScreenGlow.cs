/*
 * Draws a frame-shaped glow along the rect edges. It is opaque white at the outer border and fades
 * to transparent at an inner border inset by shift. SetActive tints the material with the buff
 * color and shows or hides the object. While enabled, a looping yoyo tween fades the material
 * color's alpha to 0.2 and back.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ScreenGlow : Graphic
{
	Tween tween;

	[SerializeField]
	float shift = 20.0f;

	Color filledColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	Color alphaColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		// Edges are taken relative to the pivot, so a 100-wide rect with pivot x 0.5 spans -50 to
		// 50.
		var left = -rectTransform.pivot.x * rectTransform.rect.width;
		var right = (1.0f - rectTransform.pivot.x) * rectTransform.rect.width;
		var bottom = -rectTransform.pivot.y * rectTransform.rect.height;
		var top = (1.0f - rectTransform.pivot.y) * rectTransform.rect.height;

		vh.Clear();

		vh.AddVert(new Vector3(left, bottom), filledColor, new Vector2(0f, 0f));
		vh.AddVert(new Vector3(left + shift, bottom + shift), alphaColor, new Vector2(0f, 0f));
		vh.AddVert(new Vector3(left + shift, top - shift), alphaColor, new Vector2(0f, 0f));
		vh.AddVert(new Vector3(left, top), filledColor, new Vector2(0f, 0f));
		vh.AddVert(new Vector3(right, top), filledColor, new Vector2(0f, 0f));
		vh.AddVert(new Vector3(right - shift, top - shift), alphaColor, new Vector2(0f, 0f));
		vh.AddVert(new Vector3(right - shift, bottom + shift), alphaColor, new Vector2(0f, 0f));
		vh.AddVert(new Vector3(right, bottom), filledColor, new Vector2(0f, 0f));

		// Eight triangles join the outer corners 0, 3, 4 and 7 to the inner corners 1, 2, 5 and 6,
		// making four border strips and leaving the middle empty.
		vh.AddTriangle(0, 1, 2);
		vh.AddTriangle(2, 3, 0);

		vh.AddTriangle(3, 2, 4);
		vh.AddTriangle(4, 2, 5);
		vh.AddTriangle(5, 6, 4);
		vh.AddTriangle(6, 7, 4);
		vh.AddTriangle(7, 6, 0);
		vh.AddTriangle(1, 0, 6);
	}

	public void SetActive(bool isActive, BuffManager.Type buffType)
	{
		if (isActive)
		{
			var color = material.GetColor("_Color");
			color = Colors.BuffColors[buffType];
			color.a = 0.1f;
			material.SetColor("_Color", color);
		}

		gameObject.SetActive(isActive);
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		tween = material.DOFade(0.2f, "_Color", 1f).SetLoops(-1, LoopType.Yoyo);
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		if (tween != null)
		{
			tween.Kill();
			tween = null;
		}
	}
}
