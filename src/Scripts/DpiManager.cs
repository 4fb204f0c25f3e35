/*
 * Lazily created singleton MonoBehaviour that supplies a DPI value. In the editor a nonzero
 * serialized override wins; otherwise Screen.dpi is used, or, when that reports 0, 326 on iPhone
 * or Android and 96 elsewhere. CreateInstance depends on Unity running Awake while the new
 * GameObject gets its component, which sets instance before the method returns.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DpiManager : MonoBehaviour
{

	public const float BaseDPI = 326f;

	static DpiManager instance;

	[HideInInspector]
	[SerializeField]
	int editorDPIOverride;

	public static DpiManager Instance
	{
		get
		{
			// Reading Instance creates the object when none is registered.
			return instance ?? CreateInstance();
		}
	}

	public static float DPI
	{
		get
		{
			float dpi = 0f;
			if (Application.isEditor) dpi = Instance.EditorDPIOverride;

			if (dpi == 0)
			{

				dpi = Screen.dpi;

				if (dpi == 0)
				{
					var platform = Application.platform;

					dpi = platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.Android ? BaseDPI : 96f;
				}
			}

			return dpi;
		}
	}

	public int EditorDPIOverride
	{
		get
		{
			return editorDPIOverride;
		}
		set
		{
			if (value == editorDPIOverride) return;
			editorDPIOverride = value;
		}
	}

	static DpiManager CreateInstance()
	{
		new GameObject("DpiManager", typeof(DpiManager));
		// The instance will be set in the DpiManager Awake method.
		return instance;
	}

	void Awake()
	{
		if (instance != null)
		{
			// A second copy destroys itself, so only the first one stays registered and survives
			// scene loads.
			Destroy(gameObject);
			return;
		}

		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy()
	{
		// Only the registered instance clears the static, so a destroyed duplicate leaves the live
		// one in place.
		if (ReferenceEquals(instance, this)) instance = null;
	}

}
