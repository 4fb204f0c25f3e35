using UnityEngine;

public class DoNotDestroy : MonoBehaviour
{
	private DoNotDestroy instance;
	
	private void Awake()
	{
		if (instance != null)
		{
			Destroy(gameObject);
		}
		else
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
	}
}
