/*
 * Moves the camera's local position by the sum of two independent offsets, one for ground hits and
 * one for bullet shots. Each offset is driven by its own DOTween tween. A new shake of the same
 * kind kills the running one, and each tween's OnKill nulls its field so the next call can tell
 * whether one is still running.
 */
using DG.Tweening;
using UnityEngine;

public class CameraController : MonoBehaviour
{
	#region Bullet shot

	private const int BulletShotLength = 4;

	private const float DurationForward = 0.016f;
	private const float DurationBack = 0.096f;

	private Tween shakeOnGroundHit;
	private Tween shakeOnBulletShot;

	private Vector3 currentGroundHitOffset;
	private Vector3 currentBulletShotOffset;

	#endregion


	public void ShakeOnGroundHit(float duration, int multiplier = 1)
	{
		if (shakeOnGroundHit != null)
			TweenUtils.KillAndNull(ref shakeOnGroundHit, false);

		shakeOnGroundHit =
			DOTween.Shake(() => currentGroundHitOffset,
					x =>
					{
						currentGroundHitOffset = x;
						UpdatePosition();
					}, duration, new Vector3(2.5f, 5f, 0f) * multiplier, 20, 90, true)
				.OnKill(() => shakeOnGroundHit = null);
	}

	public void ShakeOnBulletShot()
	{
		if (shakeOnBulletShot != null)
			TweenUtils.KillAndNull(ref shakeOnBulletShot, false);

		// Pushes the camera 4 units in a random direction: an angle of 0 gives (4, 0, 0).
		float rad = UnityEngine.Random.Range(0f, 2 * Mathf.PI);
		var deltaOffset = new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0f) * BulletShotLength;
		// Starts from the current offset, so a shot fired before the last one settled pushes
		// further out.
		var nextOffset = currentBulletShotOffset + deltaOffset;

		shakeOnBulletShot = DOTween.Sequence()
			.Append(DOTween.To(() => currentBulletShotOffset,
						newOffset =>
						{
							currentBulletShotOffset = newOffset;
							UpdatePosition();
						}, nextOffset, DurationForward))
			.Append(DOTween.To(() => nextOffset,
					newOffset =>
					{
						currentBulletShotOffset = newOffset;
						UpdatePosition();
					}, Vector3.zero, DurationBack))
			.OnKill(() => shakeOnBulletShot = null);
	}

	private void UpdatePosition()
	{
		transform.localPosition = currentGroundHitOffset + currentBulletShotOffset;
	}

	public void StopShake()
	{
		// Stops only the ground-hit shake; OnDestroy also kills the bullet-shot tween.
		TweenUtils.KillAndNull(ref shakeOnGroundHit, true);
	}

	public void OnDestroy()
	{
		StopShake();
		TweenUtils.KillAndNull(ref shakeOnBulletShot, true);
	}
}
