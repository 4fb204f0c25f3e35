using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// A progress bar whose fill grows smoothly to a new value, with a glow on the moving edge while it fills.
public class BarFillingEffect : MonoBehaviour
{
    private const float FillTime = 0.5f;

    [SerializeField] private Image fill;
    [SerializeField] private GameObject glow;

    private Tweener tween;

    public void SetValue(float value)
    {
        TweenUtils.KillAndNull(ref tween);
        glow.SetActive(true);
        tween = DOTween.To(() => fill.fillAmount, v => fill.fillAmount = v, value, FillTime)
            .SetEase(Ease.OutQuad)
            .OnComplete(() => glow.SetActive(false))
            .OnKill(() => tween = null);
    }

    public void SetDirectValue(float value)
    {
        TweenUtils.KillAndNull(ref tween);
        glow.SetActive(false);
        fill.fillAmount = value;
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref tween);
    }
}
