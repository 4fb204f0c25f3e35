/*
 * Spawns cross sprites as debug marks. SpawnDebugCross and ShowForUnitCollider check IsOn first
 * and return early, so nothing is created in production or while the local setting is off.
 * ShowForDropArea builds on SpawnDebugCross, and SpawnCross creates every cross, optionally fading
 * it out and destroying it. Instance is created lazily on first use.
 */
using DG.Tweening;
using UnityEngine;

// Debug marks in battle (crosses at points, around areas and at units' colliders), shown only while the debug effects are on.
public class BattleDebugEffects
{
    private const float FadeDelay = 2f;
    private const float FadeTime = 1f;
    private const int AreaCrossesCount = 8;

    private static BattleDebugEffects instance;

    public static BattleDebugEffects Instance
    {
        get { return instance ?? (instance = new BattleDebugEffects()); }
    }

    private static bool IsOn
    {
        get { return !Game.IsProduction && Settings.Instance.LocalSave.IsDebugEffectsOn; }
    }

    public void SpawnDebugCross(Vector3 xyz, Transform parent, Color color, bool fade)
    {
        if (!IsOn)
        {
            return;
        }

        // The caller's y is replaced by the value ApplySpriteOffsetY gives for the depth z.
        xyz.y = ApplySpriteOffsetY.Get(xyz.z);
        SpawnCross(xyz, parent, color, fade);
    }

    public void ShowForDropArea(Vector3 center, Transform parent, bool fade, int radius, Color color)
    {
        SpawnDebugCross(center, parent, color, fade);
        // A radius of zero or less marks only the centre.
        if (radius <= 0)
        {
            return;
        }

        for (int i = 0; i < AreaCrossesCount; i++)
        {
            // Eight crosses at equal steps of 2π/8 around the centre. For example, i = 2 gives
            // angle π/2, so that cross sits at center + (0, 0, radius).
            float angle = i * Mathf.PI * 2f / AreaCrossesCount;
            SpawnDebugCross(center + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius), parent, color, fade);
        }
    }

    public void ShowForUnitCollider(CreatureTemplate.CreatureType unitType, BattleUnit unit)
    {
        if (!IsOn)
        {
            return;
        }

        Color color = UnitsManager.IsZombie(unitType) ? Color.red : Color.yellow;
        float radius = unit.CapsuleCollider.radius;
        // Positions are local to the sprite container: one cross on each side at ± the collider
        // radius, slightly toward negative z. These crosses never fade.
        SpawnCross(new Vector3(-radius, 0f, -0.01f), unit.SpriteContainer.transform, color, false);
        SpawnCross(new Vector3(radius, 0f, -0.01f), unit.SpriteContainer.transform, color, false);
    }

    private static void SpawnCross(Vector3 localPosition, Transform parent, Color color, bool fade)
    {
        SpriteRenderer cross = Object.Instantiate(GameController.Instance.BattleEffects.RedCrossPrefab);
        cross.transform.SetParent(parent, false);
        cross.transform.localPosition = localPosition;
        cross.color = color;

        if (fade)
        {
            // Fading crosses stay fully visible for FadeDelay (2 s), fade to transparent over
            // FadeTime (1 s) and are then destroyed. Crosses that don't fade are not destroyed
            // here.
            DOTween.ToAlpha(() => cross.color, c => cross.color = c, 0f, FadeTime)
                .SetDelay(FadeDelay)
                .OnComplete(() => Object.Destroy(cross.gameObject));
        }
    }
}
