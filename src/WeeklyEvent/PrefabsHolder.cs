/*
 * Serialized asset holding a list of prefabs that callers look up by exact, case-sensitive name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PrefabsHolder : ScriptableObject
{
	[SerializeField]
	private string folderPath;

	[SerializeField]
	private List<GameObject> prefabs;

	public GameObject GetPrefab(string prefabName)
	{
		// Returns the first match; a missing name logs an error and returns null.
		GameObject gameObject = this.prefabs.Find((GameObject s) => s.name.Equals(prefabName, StringComparison.Ordinal));
		if (gameObject == null)
		{
			Debug.LogError("Prefab not found: " + prefabName, this);
		}
		return gameObject;
	}
}
