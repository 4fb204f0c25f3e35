using DG.Tweening;
using UnityEngine;

// Shown on a unit while an offer gives a discount on it; it may pulse to draw the eye.
public class OfferIndicator : MonoBehaviour
{
    private Tween pulse;

    public void Init(CreatureTemplate.CreatureType unitId, bool animate)
    {
        var hasDiscount = OffersManager.Instance.GetDiscountInfo(unitId) != null;
        gameObject.SetActive(hasDiscount);

        TweenUtils.KillAndNull(ref pulse);
        transform.localScale = Vector3.one;
        if (hasDiscount && animate)
        {
            pulse = transform.DOScale(1.15f, 0.4f)
                .SetLoops(-1, LoopType.Yoyo)
                .OnKill(() => pulse = null);
        }
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref pulse);
    }
}
