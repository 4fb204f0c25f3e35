/*
 * Shows the player's noise level as a colored bar whose width scales with the noise. The panel
 * fades in when noise is high and out when it is low, and it plays a looping flash while the noise
 * manager reports a cooldown. Awake builds reusable paused tweens, Start hooks the noise and
 * battle-end events (or disables the object in PvP), and Update polls the manager every frame.
 * When the battle ends, all tweens are killed and the panel fades out and deactivates.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class NoiseUI : MonoBehaviour 
{
    /// <summary>
    /// The show and hide thresholds differ, so between 0.2 and 0.65 the panel keeps its current
    /// state instead of flickering.
    /// </summary>
    private const float AlphaShowNoiseAmount = 0.65f;
    private const float AlphaHideNoiseAmount = 0.2f;

    private static readonly Color32 Color1 = Color.green;
    private static readonly Color32 Color2 = Color.yellow;
    private static readonly Color32 ColorMax = Color.red;


    [SerializeField]
    private Image imageRedGlow;

    [SerializeField]
    private RectTransform imageFrontMask;

    [SerializeField]
    private Image imageFront;


    private CanvasGroup canvasGroup;

    private NoiseManager noiseManager;

    private bool isVisible;



    private Tweener tweenerAlphaShow;

    private Tweener tweenerAlphaHide;

    private Sequence sequenceCooldown;

    private bool isAnimatingCooldown;

    private GameController gameController;

    private bool isBattleEnded;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;

        imageRedGlow.color = new Color(1f, 1f, 1f, 0f);

        // AutoKill off keeps these tweens reusable for every show and hide. OnKill clears the
        // field so that later kills skip it.
        tweenerAlphaShow = canvasGroup
            .DOFade(1f, 0.5f)
            .SetAutoKill(false)
            .Pause()
            .OnKill(() => { tweenerAlphaShow = null; });

        tweenerAlphaHide = canvasGroup
            .DOFade(0f, 0.5f)
            .SetAutoKill(false)
            .Pause()
            .OnKill(() => { tweenerAlphaHide = null; });


        // One loop lasts 0.9 s: the glow and the front image both rise over 0.3 s and fade over
        // 0.6 s. The loop repeats until it is paused or killed.
        sequenceCooldown = DOTween.Sequence()
            .SetLoops(-1)
            .Pause()
            .OnKill(() => { sequenceCooldown = null; })
            .Append(imageRedGlow.DOFade(1f, 0.3f)) //start red glow
            .Append(imageRedGlow.DOFade(0f, 0.6f)) //end red glow 
            .Insert(0f, imageFront.DOFade(1f, 0.3f)) //start fill front
            .Insert(0.3f, imageFront.DOFade(0f, 0.6f)); //end fill front
    }

    private void Start()
    {
        if(GameController.Settings.Mode == GameController.Mode.PvP)
        {
            // An inactive object gets no Update calls, so the unset noiseManager is never read in
            // PvP.
            gameObject.SetActive(false);
            return;
        }

        gameController = GameController.Instance;

        gameController.BattleEnded += OnBattleEnded;

        noiseManager = gameController.NoiseManager;

        noiseManager.CooldownEnded += OnCooldownEnded;
    }

    private void OnDestroy()
    {
        StopTweeners();

        if (noiseManager != null)
        {
            noiseManager.CooldownEnded -= OnCooldownEnded;
        }

        if (gameController != null)
        {
            gameController.BattleEnded -= OnBattleEnded;
        }
    }

    private void StopTweeners()
    {
        if (tweenerAlphaShow != null)
        {
            tweenerAlphaShow.Kill();
        }

        if (tweenerAlphaHide != null)
        {
            tweenerAlphaHide.Kill();
        }

        if (sequenceCooldown != null)
        {
            sequenceCooldown.Kill();
        }
    }

    private void Update()
    {
        if(isBattleEnded)
        {
            return;
        }


        if (noiseManager.IsCooldown)
        {
            AlphaShow();

            StartAnimatingCooldown();
        }
        else
        {
            Color32 color;


            var noiseAmount = noiseManager.Noise / noiseManager.MaxNoise;
            
            CheckAlphaShowHide(noiseAmount);

            // For example, noise 0.75 blends yellow and red halfway, and the mask gets three
            // quarters of the front image's width.
            if (noiseAmount < 0.5f)
            {
                color = Color32.Lerp(Color1, Color2, noiseAmount * 2f);
            }
            else
            {
                color = Color32.Lerp(Color2, ColorMax, (noiseAmount - 0.5f) * 2f);
            }

            imageFront.color = color;


            var size = imageFront.rectTransform.sizeDelta;

            size.x *= noiseAmount;

            imageFrontMask.sizeDelta = size;
        }
    }

    private void CheckAlphaShowHide(float amount)
    {
        if(amount >= AlphaShowNoiseAmount)
        {
            AlphaShow();
        }
        else if (amount <= AlphaHideNoiseAmount)
        {
            AlphaHide();
        }
    }

    private void AlphaShow()
    {
        if (isVisible)
        {
            return;
        }

        isVisible = true;

        tweenerAlphaHide.Pause();

        // Starting from the current alpha avoids a jump when a hide fade is interrupted partway.
        tweenerAlphaShow.ChangeStartValue(canvasGroup.alpha);
        tweenerAlphaShow.Play();
    }

    private void AlphaHide()
    {
        if (!isVisible)
        {
            return;
        }

        // A hide cannot interrupt a running fade-in. Because Update calls this every frame, the
        // hide starts once the fade-in finishes, provided noise is still low.
        if (tweenerAlphaShow.IsPlaying()) 
        {
            return;
        }

        isVisible = false;

        tweenerAlphaHide.ChangeStartValue(canvasGroup.alpha);
        tweenerAlphaHide.Play();
    }


    private void StartAnimatingCooldown()
    {
        if (isAnimatingCooldown)
        {
            return;
        }

        isAnimatingCooldown = true;

        imageRedGlow.color = new Color(1f, 1f, 1f, 0f);

        // The bar is drawn at full width but transparent, so the sequence's fade supplies all of
        // its visibility.
        imageFrontMask.sizeDelta = imageFront.rectTransform.sizeDelta;
        imageFront.color = new Color(1f, 1f, 1f, 0f);

        sequenceCooldown.Restart();
    }

    private void StopAnimatingCooldown()
    {
        sequenceCooldown.Pause();

        imageRedGlow.color = new Color(1f, 1f, 1f, 0f);

        isAnimatingCooldown = false;
    }

    private void OnCooldownEnded()
    {
        StopAnimatingCooldown();

        // Redrawing now replaces the full-width transparent cooldown look with the current noise
        // bar in this same frame.
        Update();
    }

    private void OnBattleEnded()
    {
        isBattleEnded = true;

        StopTweeners();
        
        // This fade is a new auto-killed tween, separate from the ones just killed, and it
        // deactivates the panel when done.
        canvasGroup.DOFade(0f, 0.5f)
            .OnComplete(() => { gameObject.SetActive(false); });
    }
}
