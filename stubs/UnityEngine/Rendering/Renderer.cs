// Stand-in for UnityEngine.Renderer and SpriteRenderer (Unity engine): what a renderer shows (sprite, color, materials,
// sorting) kept as plain state; nothing is drawn. A renderer of a prefab or scene object with no data shows a blank sprite.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        static Material defaultMaterial;

        [SerializeField] bool enabledValue = true;
        [SerializeField] Material sharedMaterialValue;
        [SerializeField] int sortingOrderValue;
        [SerializeField] string sortingLayerNameValue = "Default";
        // The renderer already made its own copy of the shared material (Renderer.material).
        [NonSerialized] bool ownsMaterial;

        protected Renderer()
        {
        }

        internal static Material DefaultMaterial
        {
            get
            {
                if (defaultMaterial == null)
                {
                    defaultMaterial = new Material(Shader.Find("Sprites/Default"));
                    defaultMaterial.name = "Sprites-Default";
                }
                return defaultMaterial;
            }
        }

        public bool enabled
        {
            get { return enabledValue; }
            set { enabledValue = value; }
        }

        public bool isVisible
        {
            // Unity reports whether any camera sees the renderer, but this stub has no cameras: an
            // enabled renderer on an object that is active in the hierarchy counts as visible.
            get { return enabledValue && !isDestroyed && go != null && go.activeInHierarchy; }
        }

        public Material sharedMaterial
        {
            get { return sharedMaterialValue; }
            set
            {
                sharedMaterialValue = value;
                ownsMaterial = false;
            }
        }

        // The renderer's own copy of its material, made on first use, as Unity does.
        public Material material
        {
            get
            {
                if (sharedMaterialValue == null) return null;
                if (!ownsMaterial)
                {
                    var copy = new Material(sharedMaterialValue);
                    copy.name = sharedMaterialValue.name + " (Instance)";
                    sharedMaterialValue = copy;
                    ownsMaterial = true;
                }
                return sharedMaterialValue;
            }
            set
            {
                sharedMaterialValue = value;
                ownsMaterial = true;
            }
        }

        /// <summary>
        /// Only one material slot is kept. An array that is set keeps only its first entry, whereas
        /// Unity keeps every material in the array.
        /// </summary>
        public Material[] sharedMaterials
        {
            get { return sharedMaterialValue == null ? new Material[0] : new[] { sharedMaterialValue }; }
            set { sharedMaterial = value == null || value.Length == 0 ? null : value[0]; }
        }

        public Material[] materials
        {
            get { return sharedMaterialValue == null ? new Material[0] : new[] { material }; }
            set { material = value == null || value.Length == 0 ? null : value[0]; }
        }

        public int sortingOrder
        {
            get { return sortingOrderValue; }
            set { sortingOrderValue = value; }
        }

        public string sortingLayerName
        {
            get { return sortingLayerNameValue; }
            set { sortingLayerNameValue = value ?? "Default"; }
        }

        public virtual Bounds bounds
        {
            // This returns a zero-size box at the object's position, unlike Unity, which gives the
            // world box around what the renderer draws.
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    public sealed class SpriteRenderer : Renderer, IBlankArt
    {
        [SerializeField] Sprite spriteValue;
        [SerializeField] Color colorValue = Color.white;
        [SerializeField] bool flipXValue;
        [SerializeField] bool flipYValue;
        [SerializeField] SpriteDrawMode drawModeValue;
        [SerializeField] Vector2 sizeValue;

        SpriteRenderer()
        {
            sharedMaterial = DefaultMaterial;
        }

        void IBlankArt.FillBlankArt()
        {
            if (spriteValue == null) spriteValue = (Sprite)Assets.Blank(typeof(Sprite), name);
        }

        public Sprite sprite
        {
            get { return spriteValue; }
            set
            {
                spriteValue = value;
                if (value != null) sizeValue = new Vector2(value.rect.width / value.pixelsPerUnit, value.rect.height / value.pixelsPerUnit);
            }
        }

        public Color color
        {
            get { return colorValue; }
            set { colorValue = value; }
        }

        public bool flipX
        {
            get { return flipXValue; }
            set { flipXValue = value; }
        }

        public bool flipY
        {
            get { return flipYValue; }
            set { flipYValue = value; }
        }

        public SpriteDrawMode drawMode
        {
            get { return drawModeValue; }
            set { drawModeValue = value; }
        }

        public Vector2 size
        {
            get { return sizeValue; }
            set { sizeValue = value; }
        }

        // The sprite's bounds placed by the transform.
        public override Bounds bounds
        {
            get
            {
                if (spriteValue == null) return new Bounds(transform.position, Vector3.zero);
                var local = spriteValue.bounds;
                var scale = transform.lossyScale;
                // Rotation is not taken into account: the box keeps the sprite's own size, scaled,
                // whereas Unity's world bounds grow to enclose a rotated sprite.
                var size = Vector3.Scale(local.size, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z)));
                return new Bounds(transform.TransformPoint(local.center), size);
            }
        }
    }
}
