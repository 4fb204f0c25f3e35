/*
 * Shows a mission's earned stars over a dark backing, with the second star swapped for a skull on
 * boss missions. Init stores the count and boss flag, then either hides the object for zero or
 * shows the stars without animation. Animate, run as a coroutine, hides everything and reveals the
 * stars one at a time before showing the backing again. It relies on the animators that Awake
 * caches.
 */
using System.Collections;
using UnityEngine;

public class EmptyStar : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer star1;

    [SerializeField]
    private SpriteRenderer star2;

    [SerializeField]
    private SpriteRenderer star3;

    [SerializeField]
    private SpriteRenderer blackStars;

    [SerializeField]
    private Sprite skullSprite;

    private Animator firstAnimator;
    private Animator secondAnimator;
    private Animator thirdAnimator;

    private int starCount;
    private bool isBossMission;

    private void Awake()
    {
        firstAnimator = star1.GetComponent<Animator>();
        secondAnimator = star2.GetComponent<Animator>();
        thirdAnimator = star3.GetComponent<Animator>();
        blackStars.gameObject.SetActive(false);
    }

    public void Init(int stars, bool isBossMission)
    {
        starCount = stars;
        this.isBossMission = isBossMission;

        if (starCount == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        // A negative count leaves the object active but turns on no star.
        if (starCount > 0)
        {
            ActivateStars(starCount);
        }
    }
    
    /// <summary>
    /// This only switches parts on, so a star left active by an earlier call stays active. With
    /// nonEmptyCount 2 on a boss mission, star1 and star2 show, and star2 becomes the skull at y
    /// 11.
    /// </summary>
    private void ActivateStars(int nonEmptyCount)
    {
        blackStars.gameObject.SetActive(true);

        if (nonEmptyCount > 0)
        {
            star1.gameObject.SetActive(true);
        }

        if (nonEmptyCount > 1)
        {
            star2.gameObject.SetActive(true);
            Vector3 starPos = star2.transform.localPosition;

            if (isBossMission)
            {
                // The animator is turned off while the skull sprite is shown without animation.
                // Animate enables it again before playing the Skull state.
                secondAnimator.enabled = false;
                star2.sprite = skullSprite;
                starPos.y = 11f;
            }
            else
            {
                starPos.y = 1f;
            }

            star2.transform.localPosition = starPos;
        }

        if (nonEmptyCount > 2)
        {
            star3.gameObject.SetActive(true);
        }
    }

    public IEnumerator Animate()
    {
        blackStars.gameObject.SetActive(false);
        star1.gameObject.SetActive(false);
        star2.gameObject.SetActive(false);
        star3.gameObject.SetActive(false);

        // Star1 appears after this pause whatever the count, and each further star follows 0.3
        // seconds later. Three stars finish 0.5 + 0.3 + 0.3 + 0.3 = 1.4 seconds after the start.
        yield return new WaitForSeconds(0.5f);

        star1.gameObject.SetActive(true);
        firstAnimator.Play("Stars");
        yield return new WaitForSeconds(0.3f);

        if (starCount >= 2)
        {
            star2.gameObject.SetActive(true);
            secondAnimator.enabled = true;
            secondAnimator.Play(isBossMission ? "Skull" : "Stars");
            yield return new WaitForSeconds(0.3f);

            if (starCount >= 3)
            {
                star3.gameObject.SetActive(true);
                thirdAnimator.Play("Stars");
                yield return new WaitForSeconds(0.3f);
            }
        }

        blackStars.gameObject.SetActive(true);
    }
}
