/*
 * Shows morale markers over a unit. Four independent flags (fear, rage, elite, zombie special) can
 * be on together, and the visuals are derived from them by priority. StartIndication and
 * StopIndication change one flag and rebuild the visuals only when it actually changes.
 * UpdateIndication toggles the whole object, then updates the glow color and its tween, the
 * rotating light (elite only), the fear or rage sprite (rage wins) and the elite sprite. The glow
 * tween belongs to this component and is killed when it is destroyed.
 */
using DG.Tweening;
using UnityEngine;

public class FearAndRageAnimation : MonoBehaviour

{
    [SerializeField] private Animator animator;

    [SerializeField] private Animator animatorLightRotation;
    [SerializeField] private SpriteRenderer spriteGlow;
    [SerializeField] private SpriteRenderer spriteFearOrRage;
    [SerializeField] private SpriteRenderer spriteElite;
    
    /// <summary>
    /// The one running glow tween. It is killed before a new one is assigned, and again in
    /// OnDestroy, so only one tween drives the alpha.
    /// </summary>
    private Tweener glowTween;

    private readonly Color colorGlowFear = new Color(0, 0, 1, 0.3f);
    private readonly Color colorGlowRage = new Color(1, 0, 0, 0.3f);
    /// <summary>
    /// Built from bytes; its alpha is 0.3 of 255, matching the 0.3 alpha of the other glow colors.
    /// </summary>
    private readonly Color colorGlowNecromancer = new Color32(0, 120, 252, (byte)Mathf.RoundToInt(255*0.3f));
    private readonly Color colorGlowElite = new Color(1, 0.8f, 0, 0.3f);

    private bool isFearActive;
    private bool isRageActive;
    private bool isEliteActive;
    private bool isNecromancerActive;

    /// <summary>
    /// The last applied visual states. They are compared with freshly computed ones, so clips and
    /// tweens restart only on a change.
    /// </summary>
    private AnimationType currentFearOrRageAnim;
    private AnimationType currentGlowColor;
    private bool isLoopingGlow;

    public enum AnimationType
    {
        None,
        Fear,
        Rage,
        Elite,
        ZombieSpecial,
    }
    
    void OnDestroy()
    {
        TweenUtils.KillAndNull(ref glowTween, false);
    }

    public void StartIndication(AnimationType type)
    {
        ChangeIndication(type, true);
    }

    public void StopIndication(AnimationType type)
    {
        if (animator == null || animatorLightRotation == null || spriteGlow == null || spriteFearOrRage == null || spriteElite == null) return;

        ChangeIndication(type, false);
    }

    private void ChangeIndication(AnimationType type, bool active)
    {
        // Does nothing when the flag already has the requested value, so repeated Start calls do
        // not restart animations.
        if (IsActive(type) == active) return;

        SetActive(type, active);
        UpdateIndication();
    }

    /// <summary>
    /// Every type except Fear, Rage and ZombieSpecial, None included, maps to the elite flag.
    /// SetActive uses the same mapping.
    /// </summary>
    private bool IsActive(AnimationType type)
    {
        switch (type)
        {
            case AnimationType.Fear: return isFearActive;
            case AnimationType.Rage: return isRageActive;
            case AnimationType.ZombieSpecial: return isNecromancerActive;
        }

        return isEliteActive;
    }

    private void SetActive(AnimationType type, bool active)
    {
        switch (type)
        {
            case AnimationType.Fear:
                isFearActive = active;
                break;
            case AnimationType.Rage:
                isRageActive = active;
                break;
            case AnimationType.ZombieSpecial:
                isNecromancerActive = active;
                break;
            default:
                isEliteActive = active;
                break;
        }
    }

    public void StopAllIndications()
    {
        if (!isFearActive && !isRageActive && !isEliteActive && !isNecromancerActive) return;
        
        isFearActive = false;
        isRageActive = false;
        isEliteActive = false;
        isNecromancerActive = false;
        UpdateIndication();
    }

    private AnimationType GetPreferredFearOrRageAnimation()
    {
        // Rage outranks Fear when both are on. Elite and ZombieSpecial never use this sprite.
        if (isRageActive) return AnimationType.Rage;
        if (isFearActive) return AnimationType.Fear;
        return AnimationType.None;
    }

    private void UpdateGlow()
    {
        // wasVisible is read before the color changes, so a switch between hidden and shown can be
        // detected. The color priority below is ZombieSpecial, Rage, Fear, Elite.
        bool wasVisible = spriteGlow.enabled;
        AnimationType newGlowColor;
        if (isNecromancerActive)
        {
            newGlowColor = AnimationType.ZombieSpecial;
        }
        else if (isRageActive)
        {
            newGlowColor = AnimationType.Rage;
        }
        else if (isFearActive)
        {
            newGlowColor = AnimationType.Fear;
        }
        else if (isEliteActive)
        {
            newGlowColor = AnimationType.Elite;
        }
        else
        {
            newGlowColor = AnimationType.None;
        }
        
        ChangeGlowColor(newGlowColor);

        bool forceChange = false;
        // Only Elite on its own gets a non-looping flash. A change between looping and flashing
        // forces a restart even while the glow stays visible, for example when Rage ends but Elite
        // stays on. While the glow is hidden, isLoopingGlow keeps its last value.
        if (currentGlowColor != AnimationType.None)
        {
            bool loop = newGlowColor != AnimationType.Elite;
            if (loop != isLoopingGlow)
            {
                forceChange = true;
                isLoopingGlow = loop;
            }
        }

        if (wasVisible != (currentGlowColor != AnimationType.None) || forceChange)
        {
            if (currentGlowColor != AnimationType.None)
            {
                spriteGlow.enabled = true;
                
                TweenUtils.KillAndNull(ref glowTween, false);
                if (isLoopingGlow)
                {
                    // Looping pulse: the alpha runs from 0.7 to 0.3 in one second and back,
                    // endlessly, on the fixed update.
                    var alphaCurrent = 0.7f;
                    spriteGlow.SetAlpha(alphaCurrent);
                    glowTween = DOTween.To(() => alphaCurrent, x =>
                        {
                            alphaCurrent = x;
                            spriteGlow.SetAlpha(alphaCurrent);
                        }, 0.3f, 1)
                        .SetUpdate(UpdateType.Fixed)
                        .SetLoops(-1, LoopType.Yoyo)
                        .SetEase(Ease.Linear);
                }
                else
                {
                    // Flash: the alpha goes from 0 to 1 in 0.5 s and back once (two yoyo loops, 1
                    // s in total). OnKill clears the field when it ends, and the sprite stays
                    // enabled afterwards.
                    var alpha = 0f;
                    spriteGlow.SetAlpha(0);
                    glowTween = DOTween.To(() => alpha, x =>
                        {
                            alpha = x;
                            spriteGlow.SetAlpha(alpha);

                        }, 1, 0.5f)
                        .SetUpdate(UpdateType.Fixed)
                        .SetLoops(2, LoopType.Yoyo)
                        .SetEase(Ease.Linear)
                        .OnKill(() => { glowTween = null; });
                }
            }
            else
            {
                spriteGlow.enabled = false;
                TweenUtils.KillAndNull(ref glowTween, false);
            }
        }
    }

    private void ChangeGlowColor(AnimationType newGlowColor)
    {
        // For None no case matches, so the sprite keeps its old color while UpdateGlow disables
        // it.
        if (newGlowColor == currentGlowColor) return;

        currentGlowColor = newGlowColor;
        
        switch (currentGlowColor)
        {
            case AnimationType.ZombieSpecial:
                spriteGlow.color = colorGlowNecromancer;
                break;
            case AnimationType.Elite:
                spriteGlow.color = colorGlowElite;
                break;
            case AnimationType.Fear:
                spriteGlow.color = colorGlowFear;
                break;
            case AnimationType.Rage:
                spriteGlow.color = colorGlowRage;
                break;
        }
    }

    private void UpdateRotatingLightAnimation()
    {
        // The appear clip plays only on the switch from off to on, not while the light stays on.
        bool active = animatorLightRotation.gameObject.activeSelf;
        bool newActive = isEliteActive;
        if (active != newActive)
        {
            animatorLightRotation.gameObject.SetActive(newActive);

            if (newActive)
            {
                animatorLightRotation.Play(ClipData.HashAppearLightRotation);
            }
        }
    }

    private void UpdateIndication()
    {
        // Deactivating this object hides every part at once. The parts below are still updated, so
        // they match the flags when the object is active again.
        bool active = isFearActive || isRageActive || isEliteActive || isNecromancerActive;
        gameObject.SetActive(active);
        
        UpdateGlow();
        UpdateRotatingLightAnimation();
        
        AnimationType newAnim = GetPreferredFearOrRageAnimation();
        if (currentFearOrRageAnim != newAnim)
        {
            currentFearOrRageAnim = newAnim;
            switch (newAnim)
            {
                case AnimationType.Fear:
                case AnimationType.Rage:
                    spriteFearOrRage.gameObject.SetActive(true);
                    // Layer 0 starts the fear or rage clip from its beginning, and layer 1 starts
                    // the shared appear clip.
                    animator.Play(newAnim == AnimationType.Fear ? ClipData.HashFear : ClipData.HashRage, 0, 0);
                    animator.Play(ClipData.HashAppear, 1, 0);
                    break;
                case AnimationType.None:
                    spriteFearOrRage.gameObject.SetActive(false);
                    break;
            }
        }

        bool spriteEliteActive = spriteElite.gameObject.activeSelf;
        if (spriteEliteActive != isEliteActive)
        {
            spriteElite.gameObject.SetActive(isEliteActive);
            if (isEliteActive)
            {
                // Turning the elite sprite on replays the same layer-1 appear clip on the shared
                // animator.
                animator.Play(ClipData.HashAppear, 1, 0);
            }
        }
    }
}
