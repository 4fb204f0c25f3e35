/*
 * Contract for reading saved data. Ten typed LoadItem overloads and one generic overload each take
 * an item name and a default value, return the value through an out parameter and report a bool.
 * EnterSubtree takes an item name and an optional array index that defaults to -1, LeaveSubtree
 * takes no arguments, and two integer version properties are exposed.
 */
using System;
using Newtonsoft.Json.Linq;

namespace SaveGame
{
    public interface ILoader
    {
        int LoaderVersion { get; }

        int LoadedVersion { get; }

        bool LoadItem(string itemName, out int value, int defaultValue);

        bool LoadItem(string itemName, out DateTime value, DateTime defaultValue);

        bool LoadItem(string itemName, out TimeSpan value, TimeSpan defaultValue);

        bool LoadItem(string itemName, out float value, float defaultValue);

        bool LoadItem(string itemName, out bool value, bool defaultValue);

        bool LoadItem(string itemName, out long value, long defaultValue);

        bool LoadItem(string itemName, out ulong value, ulong defaultValue);

        bool LoadItem(string itemName, out string value, string defaultValue);

        bool LoadItem(string itemName, out JObject value, JObject defaultValue);

        bool LoadItem(string itemName, out JArray value, JArray defaultValue);

        bool LoadItem<T>(string itemName, out T value, T defaultValue);

        bool LoadFromStorage();

        void EnterSubtree(string itemName, int arrayElement = -1);

        void LeaveSubtree();
    }
}
