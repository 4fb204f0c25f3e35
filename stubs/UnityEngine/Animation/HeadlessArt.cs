// The stand-in engine's blank art (no Unity counterpart): engine components of a prefab or scene object with no data get
// blank art (IBlankArt), and the host (example/ and tests) may give art the data it lacks: clips with a length and events,
// animator controllers made of them, the groups of a blank audio mixer, the sprites of a blank sprite list and their
// sizes, the prefabs of a blank prefab list, the controller of a blank asset.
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

        // The size in pixels (at a pixel a unit, as the game's art has it) of a blank sprite, by its name: blank sprites
        // are otherwise empty.
        public static Dictionary<string, Vector2> SpriteSizes { get; } = new Dictionary<string, Vector2>();

        // The animator controller that a blank asset's controller field holds, by the asset's name.
        public static Dictionary<string, RuntimeAnimatorController> Controllers { get; } = new Dictionary<string, RuntimeAnimatorController>();

        // The blank prefabs that a blank asset's prefab list (List<GameObject>) holds, by the asset's name.
        public static Dictionary<string, string[]> Prefabs { get; } = new Dictionary<string, string[]>();

        // A blank asset, as the engine makes for art with no data (its references blank), for the host to give data.
        public static T Blank<T>(string name) where T : ScriptableObject
        {
            return (T)Assets.Blank(typeof(T), name);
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
