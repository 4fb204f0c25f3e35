/*
 * Every LoadItem reads from the object on top of the subtree stack. The constructor pushes an
 * empty object, so loads made before LoadFromStorage, or without a file, return defaults.
 * LoadFromStorage reads the file's version and replaces the stack with the file's "items" object.
 * EnterSubtree and LeaveSubtree must be called in pairs to read nested objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SaveGame
{
    // Loads items from a JSON file that JsonSaver wrote; an item that is missing gives its default value.
    public class JsonLoader : ILoader
    {
        private readonly string path;
        private readonly Stack<JObject> subtrees = new Stack<JObject>();

        public JsonLoader(string path, int version)
        {
            this.path = path;
            LoaderVersion = version;
            // Matches LoaderVersion until a file is read.
            LoadedVersion = version;
            subtrees.Push(new JObject());
        }

        public int LoaderVersion { get; private set; }

        public int LoadedVersion { get; private set; }

        public bool LoadItem(string itemName, out int value, int defaultValue) { return LoadItem<int>(itemName, out value, defaultValue); }
        public bool LoadItem(string itemName, out DateTime value, DateTime defaultValue) { return LoadItem<DateTime>(itemName, out value, defaultValue); }
        public bool LoadItem(string itemName, out TimeSpan value, TimeSpan defaultValue) { return LoadItem<TimeSpan>(itemName, out value, defaultValue); }
        public bool LoadItem(string itemName, out float value, float defaultValue) { return LoadItem<float>(itemName, out value, defaultValue); }
        public bool LoadItem(string itemName, out bool value, bool defaultValue) { return LoadItem<bool>(itemName, out value, defaultValue); }
        public bool LoadItem(string itemName, out long value, long defaultValue) { return LoadItem<long>(itemName, out value, defaultValue); }
        public bool LoadItem(string itemName, out ulong value, ulong defaultValue) { return LoadItem<ulong>(itemName, out value, defaultValue); }
        public bool LoadItem(string itemName, out string value, string defaultValue) { return LoadItem<string>(itemName, out value, defaultValue); }
        public bool LoadItem(string itemName, out JObject value, JObject defaultValue) { return LoadItem<JObject>(itemName, out value, defaultValue); }
        public bool LoadItem(string itemName, out JArray value, JArray defaultValue) { return LoadItem<JArray>(itemName, out value, defaultValue); }

        public bool LoadItem<T>(string itemName, out T value, T defaultValue)
        {
            var token = subtrees.Peek()[itemName];
            // A missing key and an explicit JSON null both give the default and false.
            if (token == null || token.Type == JTokenType.Null)
            {
                value = defaultValue;
                return false;
            }

            value = token.ToObject<T>();
            return true;
        }

        public bool LoadFromStorage()
        {
            if (!File.Exists(path))
                return false;

            JObject root;
            // Dates stay as strings here and are converted when an item is read with
            // ToObject<DateTime>.
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None })
                root = JObject.Load(reader);
            LoadedVersion = (int)root["version"];
            // Drops the empty placeholder or any subtrees entered earlier.
            subtrees.Clear();
            subtrees.Push((JObject)root["items"]);
            return true;
        }

        public void EnterSubtree(string itemName, int arrayElement = -1)
        {
            var token = subtrees.Peek()[itemName];
            // EnterSubtree("units", 2) enters the third element; a non-array or an out-of-range
            // index gives null here.
            if (arrayElement >= 0)
            {
                var array = token as JArray;
                token = array != null && arrayElement < array.Count ? array[arrayElement] : null;
            }

            // Anything that isn't an object becomes an empty object, so reads inside it return
            // defaults instead of failing.
            subtrees.Push(token as JObject ?? new JObject());
        }

        public void LeaveSubtree()
        {
            // Each EnterSubtree needs exactly one LeaveSubtree; an extra Pop removes the root, and
            // the next Peek throws.
            subtrees.Pop();
        }
    }
}
