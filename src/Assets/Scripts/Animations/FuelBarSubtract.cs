/*
 * Shows a floating "-count" label that rises 40 units over 0.5 s and fades out from 0.25 s to 0.65
 * s. PlaySubtractAnimation resets alpha and position, then restarts one reusable sequence that is
 * built in Awake and killed on destroy.
 */
using DG.Tweening;
using UnityEngine;

public class FuelBarSubtract : MonoBehaviour
{

	[SerializeField]
	TextV2 countToSubstract;

	[SerializeField]
	CanvasGroup canvasGroup;

	Vector3 initialPos;

	Sequence subtractAnim;


	void Awake()
	{
		initialPos = transform.localPosition;

		// AutoKill off keeps the sequence alive for repeated Restart calls, and SetUpdate(true)
		// makes it ignore time scale.
		subtractAnim = DOTween.Sequence()
			.SetAutoKill(false)
			.SetUpdate(true)
			.Pause();

		subtractAnim.Insert(0.0f, transform.DOLocalMoveY(initialPos.y - 40.0f, 0.5f));
		subtractAnim.Insert(0.25f, canvasGroup.DOFade(0.0f, 0.4f));
	}

	void OnDestroy()
	{
		subtractAnim.Kill();
	}

	public void PlaySubtractAnimation(int count)
	{
		countToSubstract.text = "-" + count;
		canvasGroup.alpha = 1.0f;
		transform.localPosition = initialPos;

		subtractAnim.Restart();
	}
}
