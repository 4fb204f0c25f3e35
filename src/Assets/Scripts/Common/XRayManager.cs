/*
 * Keeps per-type stats for battle specials read from configuration, and tracks whether a special
 * is running. LoadItems reads a section for each SpecialsType, named by the item prefix plus the
 * lowercase enum name. It takes ActionTime, Damage and BaseDamage from that section and stores
 * them in Specials, skipping types with no section. ActivateSpecial sets the active flag and
 * raises SpecialActivated with the battle point. DeactivateSpecial and InitForBattle clear the
 * flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class XRayManager : CommonReader
{
    /// <summary>
    /// Starting from an empty delegate lets Invoke run with no subscribers without a null check.
    /// </summary>
    public event Action<XRayManager.SpecialsType, Vector3> SpecialActivated = delegate (XRayManager.SpecialsType a, Vector3 b) { };

    private static XRayManager instance = new XRayManager();

    private Dictionary<XRayManager.SpecialsType, XRayManager.SpecialsInfo> specials;

    private bool isSpecialActive;

    public static XRayManager Instance
    {
        get
        {
            return instance;
        }
    }

    public Dictionary<XRayManager.SpecialsType, XRayManager.SpecialsInfo> Specials
    {
        get
        {
            return specials;
        }
    }

    public bool IsSpecialActive
    {
        get
        {
            return isSpecialActive;
        }
    }

    private XRayManager() : base("special_")
    {

    }

    public override void ClearLoadedItems()
    {
        // This creates the dictionary LoadItems adds to, so it must run before LoadItems.
        // Dictionary.Add throws if a type is loaded twice without clearing in between.
        specials = new Dictionary<XRayManager.SpecialsType, XRayManager.SpecialsInfo>();
    }
    public override bool LoadItems(Dictionary<string, object> dict)
    {
        foreach (XRayManager.SpecialsType specType in Enum.GetValues(typeof(XRayManager.SpecialsType)))
        {
            Dictionary<string, object> values = GetValues(dict, ItemPrefix + specType.ToString().ToLowerInvariant(), false);
            if (values == null)
            {
                continue;
            }

            // Convert throws if a section lacks one of these keys or holds a value that cannot be
            // converted.
            float actionTime = Convert.ToSingle(values["ActionTime"]);
            int damage = Convert.ToInt32(values["Damage"]);
            int damageToBase = Convert.ToInt32(values["BaseDamage"]);

            XRayManager.SpecialsInfo info = new XRayManager.SpecialsInfo(actionTime, damage, damageToBase);

            specials.Add(specType, info);
        }

        // Returns true no matter how many special types had a section.
        return true;
    }

    public void ActivateSpecial(XRayManager.SpecialsType type, Vector3 battlePoint)
    {
        isSpecialActive = true;

        SpecialActivated.Invoke(type, battlePoint);
    }


    public void DeactivateSpecial()
    {
        isSpecialActive = false;
    }

    public void InitForBattle()
    {
        isSpecialActive = false;
    }

    public enum SpecialsType
    {
        Default = 0,
        Minigun = 1,
        Grenade = 2
    }

    public class SpecialsInfo
    {
        public SpecialsInfo(float actionTime, int damage, int damageToBase)
        {
            ActionTime = actionTime;
            Damage = damage;
            DamageToBase = damageToBase;
        }

        public float ActionTime { get; private set; }
        public int Damage { get; private set; }
        public int DamageToBase { get; private set; }
    }
}
