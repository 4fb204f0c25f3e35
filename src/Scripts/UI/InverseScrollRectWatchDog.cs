/*
 * Passes ScrollWatchDogAbstract the velocity of the InverseScrollRect that Awake finds on this
 * GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class InverseScrollRectWatchDog : ScrollWatchDogAbstract {
	InverseScrollRect scrollView;
	protected override void Awake() {
		base.Awake();
		scrollView = GetComponent<InverseScrollRect>();
	}

	protected override Vector2 GetScrollVelocity() {
		return scrollView.velocity;
	}
}
