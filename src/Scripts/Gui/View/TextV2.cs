using System;
using System.Collections.Generic;
using DAZW;
using PRILEVIO.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;



#if UNITY_EDITOR
using UnityEditor;
#endif

[AddComponentMenu("UI/TextV2", 12)]
public class TextV2 : MaskableGraphic, ILayoutElement
{
	static protected Material s_DefaultText = null;

	public bool DenyFontReplacing { get; set; }

	[SerializeField]
	private BMFont m_bmFont;

	[NonSerialized] protected bool m_DisableFontTextureRebuiltCallback;

	[SerializeField]
	private FontDataV2 m_FontData = FontDataV2.defaultFontData;

	[TextArea(3, 10)]
	[SerializeField]
	protected string m_Text = String.Empty;

	private string m_TruncatedText = string.Empty;

	private List<UIVertex> verts = new List<UIVertex>();
	readonly UIVertex[] m_TempVerts = new UIVertex[4];

	protected TextV2()
	{
	}

	protected override void OnEnable()
	{
		TryReplaceFont();
		base.OnEnable();
	}

	private void TryReplaceFont()
	{
		if (DenyFontReplacing || Game.Instance == null) return;
		m_bmFont = Game.Instance.FontsController.GetCurrentOverrideFont(m_bmFont);
	}

	public override Texture mainTexture
	{
		get
		{
			if (m_bmFont != null && m_bmFont.Material != null && m_bmFont.Material.mainTexture != null)
			{
				return m_bmFont.Material.mainTexture;
			}
			if (m_Material != null)
				return m_Material.mainTexture;
			return base.mainTexture;
		}
	}

	public BMFont font
	{
		get { return m_bmFont; }
		set
		{
			if (m_bmFont == value)
			{
				return;
			}

			m_bmFont = value;
			TryReplaceFont();
			SetAllDirty();
		}
	}

	public virtual string text
	{
		get { return m_Text; }
		set
		{
			if (this == null) return;

			if (String.IsNullOrEmpty(value))
			{
				if (String.IsNullOrEmpty(m_Text))
					return;
				m_Text = "";
				m_TruncatedText = "";
				SetVerticesDirty();
			}
			else if (m_Text != value)
			{
				m_Text = value;
				m_TruncatedText = GetTruncatedText(value);
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}
	}

	private string GetTruncatedText(string fullText)
	{
		if (horizontalOverflow != HorizontalWrapModeV2.TruncateAndAddDots) return fullText;

		if (IsTextFitting(fullText)) return fullText;

		var test = fullText;

		while (true)
		{
			if (test.Length == 0)
			{
				return GetFittingTextWithoutDots(fullText);
			}

			test = test.Substring(0, test.Length - 1);
			var testWithDots = test + "...";

			if (IsTextFitting(testWithDots)) return testWithDots;
		}
	}

	private string GetFittingTextWithoutDots(string fullText)
	{
		var result = string.Empty;

		for (int i = 1; i < fullText.Length; i++)
		{
			var test = fullText.Substring(0, i);
			if (IsTextFitting(test))
			{
				result = test;
			}
			else
			{
				return result;
			}
		}


		return string.Empty;
	}

	private bool IsTextFitting(string textToTry)
	{
		float width = rectTransform.rect.width * pixelsPerUnit;

		float targetWidth = m_bmFont.GetPreferredWidth(textToTry, alignment);

		return targetWidth <= width;
	}

	public TextAnchor alignment
	{
		get { return m_FontData.alignment; }
		set
		{
			if (this == null) return;

			if (m_FontData.alignment == value)
				return;

			m_FontData.alignment = value;

			SetVerticesDirty();
			SetLayoutDirty();
		}
	}

	public bool alignByGeometry
	{
		get { return m_FontData.alignByGeometry; }
		set
		{
			if (this == null) return;

			if (m_FontData.alignByGeometry == value)
				return;

			m_FontData.alignByGeometry = value;
			SetVerticesDirty();
		}
	}

	public HorizontalWrapModeV2 horizontalOverflow
	{
		get { return m_FontData.horizontalOverflow; }
		set
		{
			if (this == null) return;

			if (m_FontData.horizontalOverflow == value)
				return;

			m_FontData.horizontalOverflow = value;
			SetVerticesDirty();
			SetLayoutDirty();
		}
	}

	public float lineSpacing
	{
		get { return m_FontData.lineSpacing; }
		set
		{
			if (this == null) return;

			if (m_FontData.lineSpacing == value)
				return;

			m_FontData.lineSpacing = value;
			SetVerticesDirty();
			SetLayoutDirty();
		}
	}

	public float pixelsPerUnit
	{
		get
		{
			var localCanvas = canvas;
			if (!localCanvas)
				return 1;
			// Without a bitmap font, use one pixel per pixel on the screen.
			if (m_bmFont == null)
				return localCanvas.scaleFactor;
			return 1;
		}
	}

	protected override void UpdateGeometry()
	{
		if (m_bmFont == null) return;

		base.UpdateGeometry();
	}

	public TextGenerationSettings GetGenerationSettings(Vector2 extents)
	{
		var settings = new TextGenerationSettings();

		settings.generationExtents = extents;

		HorizontalWrapMode hwm = m_FontData.horizontalOverflow == HorizontalWrapModeV2.TruncateAndAddDots
			? HorizontalWrapMode.Overflow
			: (HorizontalWrapMode) m_FontData.horizontalOverflow;

		settings.textAnchor = m_FontData.alignment;
		settings.alignByGeometry = m_FontData.alignByGeometry;
		settings.scaleFactor = pixelsPerUnit;
		settings.color = color;
		settings.font = null;
		settings.pivot = rectTransform.pivot;
		settings.richText = m_FontData.richText;
		settings.lineSpacing = m_FontData.lineSpacing;
		settings.fontStyle = m_FontData.fontStyle;
		settings.resizeTextForBestFit = m_FontData.bestFit;
		settings.updateBounds = false;
		settings.horizontalOverflow = hwm;
		settings.verticalOverflow = m_FontData.verticalOverflow;
		return settings;
	}

	public static Vector2 GetTextAnchorPivot(TextAnchor anchor)
	{
		switch (anchor)
		{
			case TextAnchor.LowerLeft:
				return new Vector2(0, 0);
			case TextAnchor.LowerCenter:
				return new Vector2(0.5f, 0);
			case TextAnchor.LowerRight:
				return new Vector2(1, 0);
			case TextAnchor.MiddleLeft:
				return new Vector2(0, 0.5f);
			case TextAnchor.MiddleCenter:
				return new Vector2(0.5f, 0.5f);
			case TextAnchor.MiddleRight:
				return new Vector2(1, 0.5f);
			case TextAnchor.UpperLeft:
				return new Vector2(0f, 1f);
			case TextAnchor.UpperCenter:
				return new Vector2(0.5f, 1f);
			case TextAnchor.UpperRight:
				return new Vector2(1f, 1f);
			default:
				return Vector2.zero;
		}
	}

	protected override void OnPopulateMesh(VertexHelper toFill)
	{
		if (m_bmFont == null)
		{
			return;
		}

		// Apply the offset to the vertices
		IList<UIVertex> verts = this.verts;
		float unitsPerPixel = 1 / pixelsPerUnit;

		Vector2 extents = rectTransform.rect.size;

		var settings = GetGenerationSettings(extents);

		m_TruncatedText = GetTruncatedText(m_Text);

		var text = horizontalOverflow == HorizontalWrapModeV2.TruncateAndAddDots ? m_TruncatedText : m_Text;

		if (!settings.richText)
		{
			m_bmFont.FillVerts(text, settings, (List<UIVertex>)verts);
		}
		else
		{
			m_bmFont.FillVertsColored(text, settings, (List<UIVertex>)verts);
		}

		int vertCount = verts.Count;

		Vector2 roundingOffset;

		if (verts.Count <= 0)
		{
			roundingOffset = new Vector2(0, 0)*unitsPerPixel;
		}
		else
		{
			roundingOffset = new Vector2(verts[0].position.x, verts[0].position.y)*unitsPerPixel;
		}
		roundingOffset = PixelAdjustPoint(roundingOffset) - roundingOffset;
		toFill.Clear();
		if (roundingOffset != Vector2.zero)
		{
			for (int i = 0; i < vertCount; ++i)
			{
				int tempVertsIndex = i & 3;
				m_TempVerts[tempVertsIndex] = verts[i];
				m_TempVerts[tempVertsIndex].position *= unitsPerPixel;
				m_TempVerts[tempVertsIndex].position.x += roundingOffset.x;
				m_TempVerts[tempVertsIndex].position.y += roundingOffset.y;
				if (tempVertsIndex == 3)
					toFill.AddUIVertexQuad(m_TempVerts);
			}
		}
		else
		{
			for (int i = 0; i < vertCount; ++i)
			{
				int tempVertsIndex = i & 3;
				m_TempVerts[tempVertsIndex] = verts[i];
				m_TempVerts[tempVertsIndex].position *= unitsPerPixel;
				if (tempVertsIndex == 3)
					toFill.AddUIVertexQuad(m_TempVerts);
			}
		}
	}

	#region ILayoutElement






	public virtual void CalculateLayoutInputHorizontal()
	{
	}

	public virtual void CalculateLayoutInputVertical()
	{
	}

	public virtual float minWidth
	{
		get { return 0; }
	}

	public virtual float preferredWidth
	{
		get
		{
			if (m_bmFont == null) return 0f;

			return m_bmFont.GetPreferredWidth(m_Text, alignment)/pixelsPerUnit;

		}
	}

	public virtual float flexibleWidth
	{
		get { return -1; }
	}

	public virtual float minHeight
	{
		get { return 0; }
	}

	public virtual float preferredHeight
	{
		get
		{
			if (m_bmFont == null) return 0f;

			bool wrap = horizontalOverflow == HorizontalWrapModeV2.Wrap;
			
			float b = m_bmFont.GetPreferredHeight(m_Text, alignment, (int)lineSpacing, wrap, rectTransform.rect.width*pixelsPerUnit);

			return b/pixelsPerUnit;
		}
	}

	public virtual float flexibleHeight
	{
		get { return -1; }
	}

	public virtual int layoutPriority
	{
		get { return 0; }
	}
	#endregion
}
