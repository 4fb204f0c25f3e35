/*
 * Sets the sibling CanvasScaler's scale factor from ScreenUtils.GetZoomForHUD on Awake and again
 * on each Game.Instance.ScreenResizing event until destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasHUDScaler : MonoBehaviour
{
	private void Awake()
	{
		ApplyHUDScale();
		
		Game.Instance.ScreenResizing += ApplyHUDScale;
	}

	private void OnDestroy()
	{
		Game.Instance.ScreenResizing -= ApplyHUDScale;
	}
	
	private void ApplyHUDScale()
	{
		var canvasScaler = GetComponent<CanvasScaler>();
		int scaleFactor = ScreenUtils.GetZoomForHUD();
		canvasScaler.scaleFactor = scaleFactor;
	}
}
