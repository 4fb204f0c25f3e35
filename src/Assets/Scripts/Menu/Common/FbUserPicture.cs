/*
 * Shows a picture for the given Facebook id, starting a load when the storage has none yet and
 * swapping the picture in when its load event arrives.
 */
using UnityEngine;
using UnityEngine.UI;

// A Facebook user's picture from FbPicturesStorage: the default sprite until the picture is loaded.
public class FbUserPicture : MonoBehaviour
{
	[SerializeField] private Image image;
	[SerializeField] private Sprite defaultSprite;

	private string fbid;

	private void OnEnable()
	{
		// Subscribed only while enabled, so a picture that loads while the object is disabled is
		// not applied.
		FacebookManager.FbPicturesStorage.PictureLoaded += OnPictureLoaded;
	}

	private void OnDisable()
	{
		FacebookManager.FbPicturesStorage.PictureLoaded -= OnPictureLoaded;
	}

	public void Init(string fbid)
	{
		this.fbid = fbid;

		Sprite picture = FacebookManager.FbPicturesStorage.GetPicture(fbid);
		image.sprite = picture != null ? picture : defaultSprite;

		if (picture == null)
		{
			// Loads only when the storage has no picture yet.
			FacebookManager.FbPicturesStorage.LoadPicture(fbid);
		}
	}

	private void OnPictureLoaded(string loadedFbid)
	{
		// The event fires for every loaded picture, so only the one for this id is applied.
		if (loadedFbid == fbid)
		{
			image.sprite = FacebookManager.FbPicturesStorage.GetPicture(fbid);
		}
	}
}
