using System.Collections.Generic;
using UnityEngine;

// When each hire button can be used again: the unit's cooldown runs from its last hire, faster while the energy drink buff is on.
public class CooldownManager
{
    private const float BuffCooldownMultiplier = 0.5f;

    private readonly Dictionary<CreatureTemplate.CreatureType, float> lastCallTimes = new Dictionary<CreatureTemplate.CreatureType, float>();

    public bool IsBuffActive { get; private set; }

    public void UpdateLastCallTime(CreatureTemplate.CreatureType unitId)
    {
        lastCallTimes[unitId] = Time.fixedTime;
    }

    public void ForceCooldownEnd(CreatureTemplate.CreatureType unitId)
    {
        lastCallTimes.Remove(unitId);
    }

    public void SetBuffActive(bool isActive)
    {
        IsBuffActive = isActive;
    }

    public float GetCooldownSeconds(CreatureTemplate.CreatureType unitId)
    {
        var template = UnitsManager.Instance.GetCreature(unitId);
        float seconds = template != null ? (float)template.Cooldown.TotalSeconds : 0f;
        return IsBuffActive ? seconds * BuffCooldownMultiplier : seconds;
    }

    // 0 right after a hire, 1 when the button can be used again.
    public float GetProgress(CreatureTemplate.CreatureType unitId)
    {
        float lastCallTime;
        if (!lastCallTimes.TryGetValue(unitId, out lastCallTime))
        {
            return 1f;
        }

        float cooldown = GetCooldownSeconds(unitId);
        return cooldown <= 0f ? 1f : Mathf.Clamp01((Time.fixedTime - lastCallTime) / cooldown);
    }

    public bool IsOnCooldown(CreatureTemplate.CreatureType unitId)
    {
        return GetProgress(unitId) < 1f;
    }
}
