using UnityEngine;
using UnityEngine.UI;

public static class ImageExtensions
{
	// Shows the sprite at its own size.
	public static void SetSprite(this Image image, Sprite sprite)
	{
		image.sprite = sprite;
		image.SetNativeSize();
	}
}
