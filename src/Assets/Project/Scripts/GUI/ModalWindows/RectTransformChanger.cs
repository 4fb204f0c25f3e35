/*
 * Keeps a list of position, size and scale presets for one RectTransform. Setting RectParamsIndex
 * copies a preset onto the rect. Reading it returns the first preset whose position equals the
 * rect's local position, or 0 when no preset matches, so presets that share a position can't be
 * told apart. AddCurrentRectParam appends the rect's current values as a new preset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RectTransformChanger : MonoBehaviour
{
    [Serializable]
    private class RectParams
    {
        [SerializeField]
        private Vector3 position;

        [Tooltip("Order - width and height")]
        [SerializeField]
        private Vector2 dimension;

        [SerializeField]
        private Vector3 scale;

        public Vector3 Position
        {
            get
            {
                return position;
            }

            set
            {
                position = value;
            }
        }

        /// <summary>
        /// The backing field is a Vector2, so a set drops z and a get returns z as 0.
        /// </summary>
        public Vector3 Dimension
        {
            get
            {
                return dimension;
            }

            set
            {
                dimension = value;
            }
        }

        public Vector3 Scale
        {
            get
            {
                return scale;
            }

            set
            {
                scale = value;
            }
        }
    }

    [SerializeField]
    private RectTransform rect;

    [SerializeField]
    private List<RectParams> rectParams;

    public int RectParamsIndex
    {
        get
        {
            var pos = rect.localPosition;
            var index = rectParams.FindIndex(rp => rp.Position == pos);
            return index >= 0 ? index : 0;
        }

        set
        {
            // The index must lie within the list, or the indexer throws.
            rect.localPosition = rectParams[value].Position;
            rect.sizeDelta = rectParams[value].Dimension;
            rect.localScale = rectParams[value].Scale;
        }
    }

    public void AddCurrentRectParam()
    {
        rectParams.Add(new RectParams
            {
                Position = rect.localPosition,
                Dimension = rect.sizeDelta,
                Scale = rect.localScale
            });
    }
}
