using System;
using UnityEngine;

public static class UnityComponentExtensions
{
	#region GetOrAddComponent Methods

	/// <summary>
	/// Get the current component in GameObject, if there is no component, it will be automatically added those Component
	/// </summary>
	/// <typeparam name="T">Type that inherits the component</typeparam>
	public static T GetOrAddComponent<T>(this Component component) where T : Component
	{
		var result = component.GetComponent<T>();
		// Unity's overloaded == counts a destroyed component as missing.
		if (result == null)
		{
			result = component.gameObject.AddComponent<T>();
		}
		return result;
	}

	#endregion
}
