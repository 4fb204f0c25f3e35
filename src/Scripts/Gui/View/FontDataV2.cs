/*
 * Serializable text layout settings that Unity stores with the component that owns them and that a
 * text component reads when it lays its glyphs out. Every property passes straight through to its
 * serialized field, with no range checks and no change notification. A caller that edits a
 * property must therefore get the text rebuilt itself. defaultFontData is the usual starting value
 * for a new instance.
 */
using System;
using DAZW;
using UnityEngine;

namespace PRILEVIO.UI
{
    // How a TextV2 lays its text out (Unity's FontData for bitmap fonts, with truncation with dots).
    [Serializable]
    public class FontDataV2
    {
        [SerializeField] private TextAnchor m_Alignment;
        [SerializeField] private bool m_AlignByGeometry;
        [SerializeField] private HorizontalWrapModeV2 m_HorizontalOverflow;
        [SerializeField] private VerticalWrapMode m_VerticalOverflow;
        [SerializeField] private float m_LineSpacing;
        [SerializeField] private bool m_RichText;
        [SerializeField] private FontStyle m_FontStyle;
        [SerializeField] private bool m_BestFit;

        /// <summary>
        /// Builds a new object on every read, so a caller can change the result without touching
        /// anyone else's copy. The fields not set here, alignByGeometry and bestFit, stay false.
        /// </summary>
        public static FontDataV2 defaultFontData
        {
            get
            {
                return new FontDataV2
                {
                    m_Alignment = TextAnchor.UpperLeft,
                    m_HorizontalOverflow = HorizontalWrapModeV2.Wrap,
                    m_VerticalOverflow = VerticalWrapMode.Truncate,
                    m_LineSpacing = 1f,
                    m_RichText = true,
                    m_FontStyle = FontStyle.Normal
                };
            }
        }

        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public bool alignByGeometry { get { return m_AlignByGeometry; } set { m_AlignByGeometry = value; } }
        public HorizontalWrapModeV2 horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }
        public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { m_VerticalOverflow = value; } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
        public bool richText { get { return m_RichText; } set { m_RichText = value; } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public bool bestFit { get { return m_BestFit; } set { m_BestFit = value; } }
    }
}
