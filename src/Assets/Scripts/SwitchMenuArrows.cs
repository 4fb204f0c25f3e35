/*
 * Places the left and right menu arrows once at start, either centred in the gap between the menu
 * background's edge and the HUD canvas edge, or nudged inward by the safe-area insets.
 */
using UnityEngine;

public class SwitchMenuArrows : MonoBehaviour {
	[SerializeField]
	private RectTransform menuBackround;

	[SerializeField]
	private RectTransform leftArrow;
	[SerializeField]
	private RectTransform rightArrow;

	[SerializeField]
    private bool autoPositionArrows = true;

	private void Start() {
        InitArrowsPosition();
    }

	private void InitArrowsPosition() {
		if (autoPositionArrows || Utils.Platform.IsWSA) {
			var rectTransform = (RectTransform)MapController.Instance.CanvasHUD.transform;
			var rightBorder = rectTransform.sizeDelta.x / 2;
			var menuBackgroundRightBorder = menuBackround.sizeDelta.x / 2;
			// The arrow sits halfway between the two edges; e.g. HUD width 1000 and menu width 600
			// give edges 500 and 300, so the arrows go at -400 and +400.
			var pos = menuBackgroundRightBorder + ((rightBorder - menuBackgroundRightBorder) / 2);

			leftArrow.localPosition = new Vector3(-pos, 0);
			rightArrow.localPosition = new Vector3(pos, 0);
		} else {
			int padLeft = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Left);
			int padRight = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Right);

			leftArrow.SetAnchoredPosX(leftArrow.anchoredPosition.x + padLeft);
			rightArrow.SetAnchoredPosX(rightArrow.anchoredPosition.x - padRight);
        }
	}
}
