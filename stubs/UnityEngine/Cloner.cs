// Stand-in for Unity's serialization as Instantiate and scene loading use it (Unity engine): copies a GameObject with its
// children and serialized fields (references inside the copy point at the copy), and gives the serialized references of a
// scene object or prefab that has no data blank objects, as a prefab with empty children would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const int MaxBlankDepth = 4;
        static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var asset = original.CloneAsset();
                Messages.Send(asset, "Awake", null);
                return asset;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copies = new List<GameObject>();
            var copyRoot = CopyTree(sourceGo.transform, map, copies);
            copyRoot.go.name = sourceGo.name + "(Clone)";
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map, from.GetType());
            }

            if (position.HasValue)
            {
                copyRoot.localPosition = position.Value;
                copyRoot.localRotation = rotation.Value;
            }
            if (parent != null)
            {
                copyRoot.parentTransform = parent;
                parent.children.Add(copyRoot);
                if (position.HasValue)
                {
                    copyRoot.position = position.Value;
                    copyRoot.rotation = rotation.Value;
                }
                else if (worldPositionStays)
                {
                    copyRoot.position = sourceGo.transform.position;
                    copyRoot.rotation = sourceGo.transform.rotation;
                }
            }
            foreach (var go in copies)
            {
                foreach (var c in go.components)
                {
                    if (!(c is Transform)) EngineLoop.OnComponentAdded(c, false);
                }
            }
            if (copyRoot.go.activeInHierarchy) EngineLoop.AwakenTree(copyRoot);
            return (Object)map[original];
        }

        static Transform CopyTree(Transform source, Dictionary<object, object> map, List<GameObject> copies)
        {
            var src = source.go;
            var go = new GameObject(src.name, source is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            go.activeSelfFlag = src.activeSelfFlag;
            go.tag = src.tag;
            go.layer = src.layer;
            copies.Add(go);
            map[src] = go;
            map[source] = go.transform;
            go.transform.CopyFrom(source);
            go.transform.parentTransform = null;
            foreach (var c in src.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = go;
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.children)
            {
                var childCopy = CopyTree(child, map, copies);
                childCopy.parentTransform = go.transform;
                go.transform.children.Add(childCopy);
            }
            return go.transform;
        }

        // The fields Unity would serialize: public or [SerializeField], not [NonSerialized], of a type it can serialize.
        // The engine's own components keep all their state.
        static FieldInfo[] SerializedFields(Type type)
        {
            if (serializedFields.TryGetValue(type, out var found)) return found;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    var engineOwn = t.Assembly == engineAssembly;
                    if (!engineOwn && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!engineOwn && !CanSerialize(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            found = list.ToArray();
            serializedFields[type] = found;
            return found;
        }

        static bool CanSerialize(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && CanSerializeElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return CanSerializeElement(t.GetGenericArguments()[0]);
            return CanSerializeElement(t);
        }

        static bool CanSerializeElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsGenericType || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray || t == typeof(decimal) || t == typeof(DateTime)) return false;
            return t.IsSerializable;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, Type type)
        {
            foreach (var f in SerializedFields(type))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (var i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (type.IsValueType && type.Assembly == engineAssembly) return value;
            if (!type.IsSerializable || typeof(Delegate).IsAssignableFrom(type)) return value;
            if (map.TryGetValue(value, out var done)) return done;
            var clone = type.IsValueType ? value : Activator.CreateInstance(type, true);
            map[value] = clone;
            CopyFields(value, clone, map, type);
            return clone;
        }

        // Fills the null serialized references of a scene object's or prefab's component with blank objects.
        internal static void FillBlanks(object target, int depth)
        {
            FillBlanks(target, target as Component, depth);
        }

        // The types being filled on the current path: a reference back to one of them stays null, as a cycle would.
        static readonly HashSet<Type> filling = new HashSet<Type>();

        static void FillBlanks(object target, Component owner, int depth)
        {
            var type = target.GetType();
            (target as IBlankArt)?.FillBlankArt();
            if (type.Assembly == engineAssembly || !filling.Add(type)) return;
            try
            {
                foreach (var f in SerializedFields(type))
                {
                    var value = f.GetValue(target);
                    if (value != null && !(value is Object existing && existing == null)) continue;
                    var blank = Blank(f.FieldType, f.Name, owner, depth);
                    if (blank != null) f.SetValue(target, blank);
                }
            }
            finally
            {
                filling.Remove(type);
            }
        }

        // A UI component, or a game's component that holds UI elements, is part of a UI: its object has a RectTransform,
        // as a UI prefab's has.
        internal static bool IsUI(Type component)
        {
            if (component == null || !typeof(Component).IsAssignableFrom(component)) return false;
            return IsUIType(component) || (component.Assembly != engineAssembly && SerializedFields(component).Any(f => IsUIType(f.FieldType)));
        }

        static bool IsUIType(Type type)
        {
            if (type == typeof(RectTransform)) return true;
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.Namespace == "UnityEngine.UI") return true;
            }
            return false;
        }

        static object Blank(Type t, string name, Component owner, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (t.IsValueType || t.IsAbstract || depth >= MaxBlankDepth || filling.Contains(t)) return null;
            if (!typeof(Object).IsAssignableFrom(t))
            {
                if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
                var plain = Activator.CreateInstance(t, true);
                FillBlanks(plain, owner, depth + 1);
                return plain;
            }
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                // A scene object's or prefab's reference is a blank child; an asset's (ScriptableObject) is a blank prefab, and
                // so is a reference named as a prefab (prefabCard, chestPrefab), which the code instantiates.
                var rect = t == typeof(RectTransform) || (owner != null && owner.transform is RectTransform) || IsUI(t);
                var child = new GameObject(name, rect ? new[] { typeof(RectTransform) } : new Type[0]);
                var prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
                child.isPrefabAsset = owner == null || owner.go.isPrefabAsset || prefab;
                if (owner != null && !prefab)
                {
                    child.transform.parentTransform = owner.transform;
                    owner.transform.children.Add(child.transform);
                }
                if (t == typeof(GameObject)) return child;
                if (typeof(Transform).IsAssignableFrom(t)) return child.transform;
                var c = child.AddComponent(t);
                FillBlanks(c, c, prefab ? 0 : depth + 1);
                Headless.Art.RunBuild(c);
                return c;
            }
            return Assets.Blank(t, name);
        }
    }
}
