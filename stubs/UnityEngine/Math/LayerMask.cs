// Stand-in for UnityEngine.LayerMask (Unity's core module): layer names to indices, as the project's layer settings would give them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // Unity's built-in layers; a name not met before takes the next free user layer (8 to 31), as if the project defined it.
        private static readonly List<string> Names = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null
        };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            int index = Names.IndexOf(layerName);
            if (index < 0 && Names.Count < 32)
            {
                Names.Add(layerName);
                index = Names.Count - 1;
            }
            return index;
        }
    }
}
