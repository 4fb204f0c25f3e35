/*
 * Builds one JSON tree in memory from SaveItem calls and writes it to the file at path only when
 * SaveToStorage is called. A stack of JObjects picks where items go: SaveItem writes into the top
 * object, EnterSubtree pushes a nested object or array element, and LeaveSubtree pops it.
 * EnterSubtree and LeaveSubtree are meant to be called in pairs, so that later items land in the
 * right object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SaveGame
{
    // Saves items into a JSON tree and writes it to a file: { "version": ..., "items": { ... } }.
    public class JsonSaver : ISaver
    {
        private readonly string path;
        private readonly JObject items = new JObject();
        /// <summary>
        /// Top is the object that SaveItem writes into; the bottom entry is always items.
        /// </summary>
        private readonly Stack<JObject> subtrees = new Stack<JObject>();

        public JsonSaver(string path, int version)
        {
            this.path = path;
            SaverVersion = version;
            // The root is pushed first so that SaveItem works before any EnterSubtree call;
            // popping it too leaves an empty stack, and Peek then throws.
            subtrees.Push(items);
        }

        public int SaverVersion { get; private set; }

        private void Save(string itemName, JToken value)
        {
            // A repeated name in the same object replaces the earlier value, so the last call
            // wins.
            subtrees.Peek()[itemName] = value;
        }

        public void SaveItem(string itemName, int value) { Save(itemName, value); }
        public void SaveItem(string itemName, DateTime value) { Save(itemName, value); }
        public void SaveItem(string itemName, TimeSpan value) { Save(itemName, new JValue(value)); }
        public void SaveItem(string itemName, float value) { Save(itemName, value); }
        public void SaveItem(string itemName, bool value) { Save(itemName, value); }
        public void SaveItem(string itemName, long value) { Save(itemName, value); }
        public void SaveItem(string itemName, ulong value) { Save(itemName, value); }
        public void SaveItem(string itemName, string value) { Save(itemName, value); }
        public void SaveItem(string itemName, JObject value) { Save(itemName, value); }
        public void SaveItem(string itemName, JArray value) { Save(itemName, value); }

        public void SaveToStorage()
        {
            var root = new JObject { { "version", SaverVersion }, { "items", items } };
            // Creates the savegame folder if it is missing and does nothing if it exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Replaces the whole file; nothing is written before this call.
            File.WriteAllText(path, root.ToString(Formatting.Indented));
        }

        /// <summary>
        /// With arrayElement 2 under a name that holds nothing, a new array gets three empty
        /// objects and the third is pushed. A value that is not an object, or not an array, is
        /// replaced.
        /// </summary>
        public void EnterSubtree(string itemName, int arrayElement = -1)
        {
            var current = subtrees.Peek();
            JObject subtree;
            if (arrayElement < 0)
            {
                subtree = current[itemName] as JObject;
                if (subtree == null)
                    current[itemName] = subtree = new JObject();
            }
            else
            {
                var array = current[itemName] as JArray;
                if (array == null)
                    current[itemName] = array = new JArray();
                while (array.Count <= arrayElement)
                    array.Add(new JObject());
                // The element must be an object, or this cast throws.
                subtree = (JObject)array[arrayElement];
            }

            subtrees.Push(subtree);
        }

        public void LeaveSubtree()
        {
            subtrees.Pop();
        }
    }
}
