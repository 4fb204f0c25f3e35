/*
 * Destroys a Unity object: deferred Destroy while playing, DestroyImmediate otherwise (such as
 * edit mode), and nothing for null.
 */
using UnityEngine;

public static class UnityObjectExtensions
{
	/// <remarks>https://answers.unity.com/questions/1080251/destroy-an-execption-child-was-having-wrong-parent.html</remarks>
	public static void DestroyUniversal(this Object obj)
	{
		if (obj == null)
		{
			return;
		}

		if (Application.isPlaying)
		{
			Object.Destroy(obj);
		}
		else
		{
			Object.DestroyImmediate(obj);
		}
	}
}
