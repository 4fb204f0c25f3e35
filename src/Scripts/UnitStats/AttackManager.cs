/*
 * Routes attacks to the target's Attacked method using one shared AttackOptions instance. DoAttack
 * clears the shared options, lets the caller fill them through setOptions, then passes them to the
 * target along with the damage data. A second AttackOptions construction throws, so the static
 * field here holds the only instance, and its contents describe only the attack in progress.
 */
using System.Collections.Generic;

public class AttackManager {
    public static bool DoAttack(ICommonBehaviour dealer, ICommonBehaviour target, int damage, DamageType dmgType, int dmgDirX,
        System.Action<AttackOptions> setOptions = null) {
        // Clearing first keeps options from the previous attack out of this one. setOptions runs
        // before the null-target check, so it is still called when the attack then throws.
        options.Clear();
        if (setOptions != null) {
            setOptions(options);
        }

        if (target == null) {
            throw new System.Exception("AttackManager can't attack target who == null");
        }

        var success = target.Attacked(dealer, damage, dmgType, dmgDirX, options);
        return success;
    }

    static AttackOptions options = new AttackOptions();
}

public class AttackOptions {
    public AttackOptions() {
        if (optionsCreated) {
            throw new System.Exception("Shouldn't create AttackOptions - use AttackManager");
        }
        this.Clear();
        optionsCreated = true;
    }
    static bool optionsCreated;

    public object this[AttackOption option] {
        set {
            // Unlike AoeOptions, setting an option that already exists overwrites it.
            this.savedOptions[option] = value;
        }
    }

    public void Clear() {
        this.savedOptions = new Dictionary<AttackOption, object>();
    }

    public T TryGet<T>(AttackOption option) {
        return this.TryGet(option, default(T));
    }

    /// <summary>
    /// A missing option returns defaultValue. A present value of the wrong type throws, or returns
    /// default(T) rather than defaultValue when exceptionOnInvalidType is false.
    /// </summary>
    public T TryGet<T>(AttackOption option, T defaultValue, bool exceptionOnInvalidType = true) {
        object value;
        var gotValue = this.savedOptions.TryGetValue(option, out value);
        if (gotValue) {
            if (value is T) {
                return (T)value;
            } else {
                if (exceptionOnInvalidType) {
                    throw new System.Exception("Trying to get AttackOption, but reqested type is invalid: " + option);
                } else {
                    return default(T);
                }
            }
        } else {
            return defaultValue;
        }
    }

    Dictionary<AttackOption, object> savedOptions;
}
