/*
 * Drives the battle rain visual. Init spawns the rain effect, and when the weather string names a
 * puddle mask sprite it keeps a water reflection under every live unit. The per-update handler
 * assigns reflections to units and moves them along with their units. The unit-removed handler
 * returns reflections to a pool of disabled objects for reuse. Dispose detaches both handlers and
 * unloads the rain sounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RainEffect : IDisposable
{
    public const float TimeToStopBurning = 0.5f;

    private FxRain fxRain;

    /// <summary>
    /// Holds the reflection shown for each unit. It is created only when a puddle mask is found,
    /// and the handlers that read it are subscribed only in that case.
    /// </summary>
    private Dictionary<ICommonBehaviour, FxReflections> reflectionsDict;
    /// <summary>
    /// Pool of deactivated reflections taken from removed units; these are reused before any new
    /// one is instantiated.
    /// </summary>
    private List<FxReflections> disabledReflections;

    public RainEffect()
    {
    }

    public static bool Active
    {
        get { return GameController.Instance != null && GameController.Instance.Weather != null && GameController.Instance.Weather.RainEffect.EffectActive; }
    }

    public bool EffectActive
    {
        get { return fxRain != null; }
    }

    public RainEffect Init(bool isRain, Transform rainEffectTransform, string weather)
    {
        // Clears whatever an earlier Init left under the transform, so initialising again does not
        // stack rain effects.
        rainEffectTransform.DestroyChilds();

        if (!isRain || GameController.Instance == null)
        {
            return this;
        }

        fxRain = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxRain, rainEffectTransform, false);
        SoundManager.Instance.TryPlayOn<SoundsRain>(m => m.PlayRain());

        var weatherMissionParallax = GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle(GameController.Settings.Mission.SetId.ToString()).Parallax;

        Sprite maskSprite = null;

        // The second space-separated token names the mask sprite, so "a b" looks up sprite "b". A
        // single token means no reflections and a null puddle mask.
        var weatherArray = weather.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (weatherArray.Length > 1 && weatherMissionParallax.TryGetSprite(weatherArray[1], out maskSprite))
        {
            reflectionsDict = new Dictionary<ICommonBehaviour, FxReflections>();
            disabledReflections = new List<FxReflections>();

            Game.Instance.Updated += OnGameUpdated;
            GameController.Instance.UnitRegister.UnitRemoved += OnUnitRemoved;
        }

        fxRain.PuddleMask = maskSprite;
        return this;
    }

    private void OnGameUpdated()
    {
        foreach (var item in GameController.Instance.UnitRegister.Units)
        {
            var unit = item as CommonUnitBehaviour;
            if (unit == null || unit.IsDead || unit.BattleUnit == null)
            {
                continue;
            }

            FxReflections refl = null;
            // A unit with no reflection takes the oldest pooled one, which is reactivated and
            // already parented, or else a new instance. The animator offset is copied only at this
            // moment, not on every update.
            if (!reflectionsDict.TryGetValue(item, out refl))
            {
                if (disabledReflections.Count > 0)
                {
                    refl = disabledReflections[0];
                    disabledReflections.RemoveAt(0);
                    refl.gameObject.SetActive(true);
                }
                else
                {
                    refl = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxReflectionsPrefab);
                    refl.transform.SetParent(fxRain.ParentForReflections, false);
                }

                reflectionsDict[item] = refl;
                refl.ReflectionsAnimator.transform.localPosition = unit.BattleUnit.AnimatorSprite.transform.localPosition;
            }

            refl.gameObject.transform.position = item.XYZ;
            refl.gameObject.transform.localScale = item.Scale;
        }
    }

    private void OnUnitRemoved(ICommonBehaviour died)
    {
        FxReflections refl = null;
        if (reflectionsDict.TryGetValue(died, out refl))
        {
            refl.gameObject.SetActive(false);
            disabledReflections.Add(refl);

            reflectionsDict.Remove(died);
        }
    }

    #region IDisposable
    
    public void Dispose()
    {
        // Each singleton is checked because it may already be gone at teardown. Removing a handler
        // that was never added has no effect.
        if (Game.Instance != null)
        {
            Game.Instance.Updated -= OnGameUpdated;
        }

        if (GameController.Instance != null)
        {
            GameController.Instance.UnitRegister.UnitRemoved -= OnUnitRemoved;
        }

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.UnLoad(SoundManager.SoundBundle.SoundsRain);
        }
    }
    
    #endregion
}
