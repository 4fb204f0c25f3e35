/*
 * Base for config readers that take values from a parsed key-to-object dictionary. Every lookup
 * goes through TryGetDictionaryValue, where a build-mode key can override the plain one. Missing
 * keys give a default or null and may log a warning. Subclasses implement LoadItems and
 * ClearLoadedItems, and ParseIncrementValues reads entries named ItemPrefix plus 1, 2, 3 and so
 * on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class CommonReader
{
    public string ItemPrefix { get; private set; }

    public CommonReader(string itemPrefix)
    {
        ItemPrefix = itemPrefix;
    }

    /// <summary>
    /// A found value that is not a nested dictionary makes the cast throw. The warning is logged
    /// only when all four flags are true.
    /// </summary>
    public static Dictionary<string, object> GetValues(Dictionary<string, object> dict, string key, bool warn = true, bool needLog = true, bool firstTime = true, bool firstEmptyLineBegin = true)
    {
        object values;
        if (TryGetDictionaryValue(dict,key,out values))
            return (Dictionary<string, object>)values;
        if (warn && needLog && firstTime && firstEmptyLineBegin)
            Debug.LogWarning(string.Format("key {0} not found", key));
        return null;
    }

    public static bool TryGetDictionaryValue(Dictionary<string, object> dict, string keyWithoutSuffix, out object value)
    {
        // Example: in development, "quest_1" first tries "quest_1@dev", then "quest_1". Production
        // testing is checked before development.
        if (Game.IsProductionTesting)
        {
             if (dict.TryGetValue(keyWithoutSuffix + KeySuffixProdTest, out value))
                return true;
        }
        else if (Game.IsDevelopment)
        {
            if (dict.TryGetValue(keyWithoutSuffix + KeySuffixDev, out value))
                return true;
        }
        return dict.TryGetValue(keyWithoutSuffix, out value);
    }

    const string KeySuffixDev = "@dev";
    const string KeySuffixProdTest = "@prodtest";

    /// <summary>
    /// The default reports nothing loaded.
    /// </summary>
    public virtual bool LoadItems(Dictionary<string,object> dict)
    {
        return false;
    }

    public virtual void PostLoadItems()
    {
        
    }

    /// <summary>
    ///     Use LoadItems
    /// </summary>
    [Obsolete("Use LoadItems instead")]
    public virtual bool LoadItem(string unparsedKey, object value)
    {
        return true;
    }

    public abstract void ClearLoadedItems();

    protected object GetPrefixedValue(Dictionary<string, object> dict, string keyToPrefix, object defaultValue = null, bool warn = true)
    {
        return GetValue(dict, ItemPrefix + keyToPrefix, defaultValue, warn);
    }
    
    protected int GetPrefixedIntValue(Dictionary<string, object> dict, string keyToPrefix, object defaultValue, bool warn = true)
    {
        return Convert.ToInt32(GetPrefixedValue(dict, keyToPrefix, defaultValue, warn));
    }

    protected bool ParseIncrementValues<T>(Dictionary<string, object> dict, Func<int, Dictionary<string, object>, T> parse, Action<T> add)
    {
        for (int i = 1; ; i++)
        {
            // Only a missing first entry warns, since a missing later index just ends the list.
            var values = GetValues(dict, ItemPrefix + i, i == 1);
            if (values == null)
                return i > 1;
            add(parse(i, values));
        }
    }

    /// <summary>
    /// Returns the stored object unconverted, and callers convert it themselves.
    /// </summary>
    public object GetValue(Dictionary<string, object> dict, string key, object defaultValue, bool warn = true)
    {
        object value;
        if (TryGetDictionaryValue(dict, key, out value))
            return value;
        if (warn)
            Debug.LogWarning(string.Format("key {0} not found", key));
        return defaultValue;
    }
}
