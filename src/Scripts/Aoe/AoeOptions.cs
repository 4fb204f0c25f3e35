/*
 * Write-once option bag keyed by an enum, which stores values as objects and reads them back with
 * a type check.
 */
using System;
using System.Collections.Generic;

public class AoeOptions<TEnum> {
    public AoeOptions() {
        this.options = new Dictionary<TEnum, object>();
    }

    /// <summary>
    /// Setting a key that is already present throws instead of overwriting. There is no getter, so
    /// all reads go through TryGetOption.
    /// </summary>
    public object this[TEnum option] {
        set {
            try {
                this.options.Add(option, value);
            } catch (ArgumentException) {
                throw new Exception("AoeEffectOption already exists: " + option);
            }
        }
    }

    /// <summary>
    /// A missing key, or a stored value that is not a T, throws when mustHave is true and otherwise
    /// returns false with x left at defaultValue. For example, an int stored and read as float
    /// fails the is-check, because a boxed int is not a float.
    /// </summary>
    public bool TryGetOption<T>(TEnum option, out T x, T defaultValue, bool mustHave = true) {
        x = defaultValue;
        object optionObj;
        var success = this.options.TryGetValue(option, out optionObj);
        if (!success) {
            if (mustHave) {
                throw new Exception("AoeEffect must have option " + option);
            } else {
                return false;
            }
        }
        if (!(optionObj is T)) {
            if (mustHave) {
                throw new Exception("AoeEffect invalid type for option " + option);
            } else {
                return false;
            }
        }
        x = (T)optionObj;
        return true;
    }

    private Dictionary<TEnum, object> options;
}
