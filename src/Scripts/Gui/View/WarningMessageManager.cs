/*
 * Singleton entry point for warning popups. It moves its parent to the last sibling so the popup
 * draws on top, passes the text and time to its single WarningMessage, and plays the warning
 * sound.
 */
using UnityEngine;

public class WarningMessageManager : MonoBehaviour
{
	private const float MessageHeight = 25f;
	private const float MessageStartPosY = 40f;

	[SerializeField]
	private WarningMessage message;

	public static WarningMessageManager Instance { get; private set; }

	public void ShowMessage(string messageText, float showTime = 0.5f)
	{
		Debug.LogFormat("WarningMessageManager.ShowMessage '{0}'", messageText);
		transform.parent.SetAsLastSibling();
		message.Init(messageText, showTime);
		SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.PlayWarning());
	}

	void Awake()
	{
		Instance = this;

		// The popup stays hidden until the first ShowMessage call.
		message.gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		Instance = null;
	}
}
