/*
 * Flies every child outward from the centre when the object is enabled, each along its own evenly
 * spaced direction, over two seconds. The last child's tween deactivates the object, and disabling
 * snaps all children back to the local origin, ready for the next enable.
 */
using DG.Tweening;
using UnityEngine;

public class CargoBlow : MonoBehaviour
{
	private const int BlowWidth = 480;
	private const int BlowHeight = 320;
	Vector3 e = Vector3.zero;
   float distance;
   int partsCount;

   private void Awake()
   {
      partsCount = transform.childCount;
      // Half of the 480x320 diagonal plus 200: sqrt(230400 + 102400) ≈ 576.9, plus 200, halved
      // gives ≈ 388.4.
      distance = (Mathf.Sqrt(BlowWidth * BlowWidth + BlowHeight * BlowHeight) + 200f) / 2;
   }

   private void OnEnable()
   {
      int i = 0;
      foreach (Transform item in transform)
      {
         // Child 0 goes to (0,1), straight up, and later children step clockwise by 360/partsCount
         // degrees. With 4 children the second goes to (1,0).
         e.x = Mathf.Sin(i * 2 * Mathf.PI / partsCount);
         e.y = Mathf.Cos(i * 2 * Mathf.PI / partsCount);

			Tweener currentTween = item.transform.DOLocalMove(e * distance, 2f).SetEase(Ease.OutExpo);
			if (i == partsCount - 1)
         {
            currentTween.OnComplete(() => { gameObject.SetActive(false); });
         }
         
         i++;
      }
   }

   private void OnDisable()
   {
      foreach (Transform item in transform)
      {
         item.transform.localPosition = Vector3.zero;
      }
   }
}
