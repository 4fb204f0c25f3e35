// The stand-in engine's blank art (no Unity counterpart): engine components of a prefab or scene object with no data get
// blank art (IBlankArt), and the host (example/ and tests) may give art the data it lacks: clips with a length and events,
// animator controllers made of them, the groups of a blank audio mixer, the sprites of a blank sprite list, and what a blank
// prefab or asset holds besides blank references.
using System;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    // An engine component that fills its empty art references (sprite, controller...) with blank art, as a prefab with data
    // would have them. Called where the engine fills the blanks of a prefab or scene object.
    internal interface IBlankArt
    {
        void FillBlankArt();
    }
}

namespace Headless
{
    public static class Art
    {
        // The groups a blank AudioMixer has, by name; the first is the root ("Master"), the others its children.
        public static string[] MixerGroups { get; set; } = { "Master" };

        // The blank sprites that a blank asset's sprite list (List<Sprite> or Sprite[]) holds, by the asset's name.
        public static Dictionary<string, string[]> Sprites { get; } = new Dictionary<string, string[]>();

        // What a blank object holding a T (a prefab, an asset, a prefab's or scene object's blank reference) holds, as its
        // file would: the host sets its fields or adds children. Runs after its empty references got blanks.
        public static void Build<T>(Action<T> build) where T : Object
        {
            builders[typeof(T)] = o => build((T)o);
        }

        static readonly Dictionary<Type, Action<Object>> builders = new Dictionary<Type, Action<Object>>();

        internal static void RunBuild(Object blank)
        {
            for (var t = blank.GetType(); t != null; t = t.BaseType)
            {
                if (!builders.TryGetValue(t, out var build)) continue;
                // One made at the blanks' depth limit gets its empty references first.
                if (blank is Component made) Cloner.FillBlanks(made, 0);
                build(blank);
            }
            // What the host added to a prefab is part of the prefab.
            if (blank is Component c && c.go.isPrefabAsset) MarkPrefab(c.transform);
        }

        static void MarkPrefab(Transform t)
        {
            t.go.isPrefabAsset = true;
            foreach (var child in t.children) MarkPrefab(child);
        }

        // A blank prefab holding a component of type T.
        public static T Prefab<T>() where T : Component
        {
            return (T)Assets.Load("Art.Prefab/" + typeof(T).Name, typeof(T));
        }

        public static AnimationClip Clip(string name, float length, bool loop = false, params AnimationEvent[] events)
        {
            var clip = new AnimationClip();
            clip.name = name;
            clip.clipLength = length;
            clip.wrapMode = loop ? WrapMode.Loop : WrapMode.Once;
            clip.events = events;
            return clip;
        }

        public static RuntimeAnimatorController Controller(string name, params AnimationClip[] clips)
        {
            return RuntimeAnimatorController.Make(name, clips);
        }

        // An event calling functionName on the animator's GameObject at the given time of the clip.
        public static AnimationEvent Event(float time, string functionName)
        {
            return new AnimationEvent { time = time, functionName = functionName };
        }
    }
}
