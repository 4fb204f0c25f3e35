/*
 * On enable, switches the assigned image's sprite texture to bilinear filtering, but only on one
 * exact Unity version; on any other version it logs a warning and changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class BilinearTexturesFix : MonoBehaviour
{
	private bool IsBugVersion
	{
		get { return Application.unityVersion.Equals("2018.2.18f1"); }
	}

	[SerializeField]
	private Image image;

	private void OnEnable()
	{
		if (!IsBugVersion)
		{
			Debug.LogWarning("BilinearTexturesFix: check current unity for bug, than delete BilinearTexturesFix or fix version", gameObject);
			return;
		}

		if (image == null || image.sprite == null || image.sprite.texture == null)
		{
			return;
		}

		image.sprite.texture.filterMode = FilterMode.Bilinear;
	}
}
