// Stand-in for UnityEngine.Resources, AssetBundle, ScriptableObject and TextAsset (Unity engine). Data files load from the
// Resources folder beside the program (src/Resources); art has no files, so an asset that the game loads comes back blank.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Send(so, "Awake", null);
            Messages.Send(so, "OnEnable", null);
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    // Blank placeholders for assets that have no data.
    internal static class Assets
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        // The prefabs the host builds, by path or asset name.
        internal static readonly Dictionary<string, Func<Component>> prefabs = new Dictionary<string, Func<Component>>();

        internal static void Reset()
        {
            loaded.Clear();
            prefabs.Clear();
        }

        internal static Object Blank(Type type, string name)
        {
            Object asset;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                Cloner.FillBlanks(so, 1);
                if (Headless.Art.Sprites.TryGetValue(name, out var sprites)) FillSprites(so, sprites);
                if (Headless.Art.Prefabs.TryGetValue(name, out var prefabNames)) FillPrefabs(so, prefabNames);
                if (Headless.Art.Controllers.TryGetValue(name, out var controller)) Fill(so, typeof(RuntimeAnimatorController), controller);
                Messages.Send(so, "Awake", null);
                Messages.Send(so, "OnEnable", null);
                asset = so;
            }
            else
            {
                asset = (Object)Activator.CreateInstance(type, true);
                if (asset is Sprite sprite && Headless.Art.SpriteSizes.TryGetValue(name, out var size)) sprite.SetBlankSize(size);
            }
            asset.name = name;
            return asset;
        }

        static void FillSprites(ScriptableObject so, string[] names)
        {
            var sprites = names.Select(n => (Sprite)Blank(typeof(Sprite), n)).ToList();
            Fill(so, typeof(List<Sprite>), sprites);
            Fill(so, typeof(Sprite[]), sprites.ToArray());
        }

        static void FillPrefabs(ScriptableObject so, string[] names)
        {
            Fill(so, typeof(List<GameObject>), names.Select(n => Prefab(n, null)).ToList());
        }

        // Sets the asset's fields of the given type.
        static void Fill(ScriptableObject so, Type fieldType, object value)
        {
            foreach (var f in so.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                if (f.FieldType == fieldType) f.SetValue(so, value);
            }
        }

        // A prefab with no data: a blank object holding the asked component.
        static GameObject Prefab(string path, Type component)
        {
            var go = new GameObject(Path.GetFileName(path), Cloner.IsUI(component) ? new[] { typeof(RectTransform) } : new Type[0]);
            go.isPrefabAsset = true;
            if (component != null) Cloner.FillBlanks(go.AddComponent(component), 0);
            return go;
        }

        // Loads an asset by path: a data file, a prefab, or a blank placeholder; null for a missing data file.
        internal static Object Load(string path, Type type)
        {
            var key = path + "|" + type.FullName;
            if (loaded.TryGetValue(key, out var cached) && cached != null) return cached;
            Object asset;
            if (prefabs.TryGetValue(path, out var build) && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
            {
                var prefab = EngineLoop.BuildPrefab(build);
                asset = type == typeof(GameObject) ? prefab.gameObject : prefab.GetComponent(type);
            }
            else if (type == typeof(TextAsset) || type == typeof(Object))
            {
                asset = LoadText(path);
            }
            else if (type == typeof(GameObject))
            {
                asset = Prefab(path, null);
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                asset = Prefab(path, type).GetComponent(type);
            }
            else if (type.IsAbstract)
            {
                asset = null;
            }
            else
            {
                asset = Blank(type, Path.GetFileName(path));
            }
            if (asset != null) loaded[key] = asset;
            return asset;
        }

        static TextAsset LoadText(string path)
        {
            var folder = Path.Combine(Application.resourcesFolder, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(folder)) return null;
            var name = Path.GetFileName(path);
            var file = Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
            if (file == null) return null;
            var text = new TextAsset(File.ReadAllBytes(file));
            text.name = name;
            return text;
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            return Assets.Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Assets.Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            return Assets.Load(path, systemTypeInstance);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    // An asset bundle: its assets have no data and come back blank.
    public class AssetBundle : Object
    {
        bool unloaded;

        public static AssetBundle LoadFromFile(string path)
        {
            var bundle = new AssetBundle();
            bundle.name = Path.GetFileName(path);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)LoadAsset(name, typeof(T));
        }

        public Object LoadAsset(string name, Type type)
        {
            if (unloaded) throw new InvalidOperationException("AssetBundle " + this.name + " is unloaded");
            return Assets.Load(name, type);
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            unloaded = true;
        }
    }
}

namespace UnityEngine.Assertions
{
    // Unity's assertions; src/ imports the namespace and calls none of them.
    public static class Assert
    {
    }
}
