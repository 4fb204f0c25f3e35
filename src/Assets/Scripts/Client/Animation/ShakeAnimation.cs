/*
 * Jolts a transform a small distance in a random direction and eases it back, once per loop, all
 * in one DOTween sequence. Calling Shake again first kills any running sequence, and the kill
 * callback clears the field.
 */
using DG.Tweening;
using UnityEngine;

public class ShakeAnimation
{
   /// <summary>
   /// 15 / 5 gives a 3-unit local offset.
   /// </summary>
   private const float ShakeDistance = 15 / 5f;
   private const float ShakeDuration1 = 0.05f;
   private const float ShakeDuration2 = 0.05f;

   private Sequence shakeSequence;

   public void Shake(Transform content, Vector3 initialPosition, int loops = 1)
   {
      TweenUtils.KillAndNull(ref shakeSequence, false);
      shakeSequence = DOTween.Sequence().OnKill(() => shakeSequence = null);

      for (int i = 0; i < loops; i++)
      {
         AppendShake(content, initialPosition);
      }
   }

   private void AppendShake(Transform content, Vector3 initialPosition)
   {
      float angle = Random.Range(0, 360);
      Vector3 offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * ShakeDistance;
      Vector3 shakePosition = initialPosition + offset;

      shakeSequence.Append(content.DOLocalMove(shakePosition, ShakeDuration1));
      // Each loop takes 0.1s: 0.05s out, then 0.05s back with InQuad easing.
      shakeSequence.Append(content.DOLocalMove(initialPosition, ShakeDuration2).SetEase(Ease.InQuad));
   }

}
