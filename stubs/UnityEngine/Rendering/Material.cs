// Stand-in for UnityEngine.Material and Shader (Unity engine): shaders are names, materials keep the
// properties set on them (colors, floats, vectors, textures, matrices, keywords); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        // A blank shader (the engine's placeholder for art with no data).
        internal Shader()
        {
        }

        // Shaders have no files here: every name finds a blank shader of that name.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Any non-empty name always yields a shader here, even one that matches no shader,
            // whereas Unity's Shader.Find returns null for a shader it cannot find.
            if (!found.TryGetValue(name, out var shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                found[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name ?? "", out var id))
                {
                    id = propertyIds.Count + 1;
                    propertyIds[name ?? ""] = id;
                }
                return id;
            }
        }

        public int renderQueue
        {
            // This is fixed at 2000 for every shader here; in Unity it comes from the shader's
            // Queue tag, so a transparent shader reports 3000.
            get { return 2000; }
        }

    }

    // The properties of a material, by property id.
    internal class MaterialProperties
    {
        internal Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal Dictionary<int, float> floats = new Dictionary<int, float>();
        internal Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        internal Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();

        internal MaterialProperties Copy()
        {
            return new MaterialProperties
            {
                vectors = new Dictionary<int, Vector4>(vectors),
                floats = new Dictionary<int, float>(floats),
                textures = new Dictionary<int, Texture>(textures),
                matrices = new Dictionary<int, Matrix4x4>(matrices)
            };
        }

        internal bool Has(int id)
        {
            return vectors.ContainsKey(id) || floats.ContainsKey(id) || textures.ContainsKey(id) || matrices.ContainsKey(id);
        }
    }

    public class Material : Object
    {
        static readonly int ColorId = Shader.PropertyToID("_Color");
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        MaterialProperties properties = new MaterialProperties();
        HashSet<string> keywords = new HashSet<string>();
        Shader materialShader;
        int queue = -1;

        // A blank material (the engine's placeholder for art with no data).
        internal Material()
        {
        }

        public Material(Shader shader)
        {
            materialShader = shader;
            name = shader == null ? "" : shader.name;
        }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            CopyFrom(source);
            name = source.name;
        }

        void CopyFrom(Material source)
        {
            materialShader = source.materialShader;
            properties = source.properties.Copy();
            keywords = new HashSet<string>(source.keywords);
            queue = source.queue;
        }

        internal override Object CloneAsset()
        {
            var copy = (Material)base.CloneAsset();
            copy.CopyFrom(this);
            return copy;
        }

        public Shader shader
        {
            get { return materialShader; }
            set { materialShader = value; }
        }

        public Color color
        {
            get { return GetColor(ColorId); }
            set { SetColor(ColorId, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(MainTexId); }
            set { SetTexture(MainTexId, value); }
        }

        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        public int renderQueue
        {
            get { return queue >= 0 ? queue : materialShader == null ? 2000 : materialShader.renderQueue; }
            set { queue = value; }
        }

        public int passCount
        {
            // Every material reports one pass here; in Unity the count comes from the passes of
            // its shader.
            get { return 1; }
        }

        public string[] shaderKeywords
        {
            get { return keywords.ToArray(); }
            set { keywords = new HashSet<string>(value ?? new string[0]); }
        }

        public void EnableKeyword(string keyword)
        {
            keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return keywords.Contains(keyword);
        }

        // The shader has no data, so a property is known once it has been set.
        public bool HasProperty(string name)
        {
            return HasProperty(Shader.PropertyToID(name));
        }

        public bool HasProperty(int nameID)
        {
            return properties.Has(nameID);
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            properties = mat.properties.Copy();
            keywords = new HashSet<string>(mat.keywords);
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public void SetColor(int nameID, Color value)
        {
            properties.vectors[nameID] = value;
        }

        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }

        public Color GetColor(int nameID)
        {
            if (properties.vectors.TryGetValue(nameID, out var v)) return v;
            return nameID == ColorId ? Color.white : default(Color);
        }

        public void SetVector(string name, Vector4 value)
        {
            SetVector(Shader.PropertyToID(name), value);
        }

        public void SetVector(int nameID, Vector4 value)
        {
            properties.vectors[nameID] = value;
        }

        public Vector4 GetVector(string name)
        {
            return GetVector(Shader.PropertyToID(name));
        }

        public Vector4 GetVector(int nameID)
        {
            return properties.vectors.TryGetValue(nameID, out var v) ? v : default(Vector4);
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            properties.floats[nameID] = value;
        }

        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }

        public float GetFloat(int nameID)
        {
            return properties.floats.TryGetValue(nameID, out var v) ? v : 0f;
        }

        public void SetInt(string name, int value)
        {
            SetFloat(name, value);
        }

        public void SetInt(int nameID, int value)
        {
            SetFloat(nameID, value);
        }

        public int GetInt(string name)
        {
            return (int)GetFloat(name);
        }

        public int GetInt(int nameID)
        {
            return (int)GetFloat(nameID);
        }

        public void SetTexture(string name, Texture value)
        {
            SetTexture(Shader.PropertyToID(name), value);
        }

        public void SetTexture(int nameID, Texture value)
        {
            properties.textures[nameID] = value;
        }

        public Texture GetTexture(string name)
        {
            return GetTexture(Shader.PropertyToID(name));
        }

        public Texture GetTexture(int nameID)
        {
            return properties.textures.TryGetValue(nameID, out var t) ? t : null;
        }

        public void SetMatrix(string name, Matrix4x4 value)
        {
            SetMatrix(Shader.PropertyToID(name), value);
        }

        public void SetMatrix(int nameID, Matrix4x4 value)
        {
            properties.matrices[nameID] = value;
        }

        public Matrix4x4 GetMatrix(string name)
        {
            return GetMatrix(Shader.PropertyToID(name));
        }

        public Matrix4x4 GetMatrix(int nameID)
        {
            return properties.matrices.TryGetValue(nameID, out var m) ? m : default(Matrix4x4);
        }

        public bool SetPass(int pass)
        {
            // Nothing is set up for drawing, and any pass index returns true; Unity activates that
            // pass of the material's shader for rendering.
            return true;
        }
    }
}
