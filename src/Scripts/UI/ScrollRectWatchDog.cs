/*
 * Passes ScrollWatchDogAbstract the velocity of the ScrollRect that Awake finds on this
 * GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectWatchDog : ScrollWatchDogAbstract {
	ScrollRect scrollView;
	protected override void Awake() {
		base.Awake();
		scrollView = GetComponent<ScrollRect>();
	}

	protected override Vector2 GetScrollVelocity() {
		return scrollView.velocity;
	}
}
