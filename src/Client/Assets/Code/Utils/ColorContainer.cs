/*
 * Looks up a color by name in a list set in the inspector. It returns the first match, or, when
 * none matches or the list is null, the default color with a logged warning.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ColorContainer : MonoBehaviour
{
	[Serializable]
	public class NamedColor
	{
		[SerializeField]
		string name = "Unknown";

		[SerializeField]
		Color32 color = Color.red;

		public string Name => name;

		public Color32 Value => color;
	}

	[SerializeField]
	List<NamedColor> colors;

	[SerializeField]
	Color32 defaultColor;

	public Color GetColor(string name)
	{
		Color targetColor = defaultColor;
		bool found = false;

		if (colors != null) {
			// With duplicate names, the earliest entry wins.
			foreach (var namedColor in colors) {
				if (namedColor.Name == name) {
					targetColor = namedColor.Value;
					found = true;
					break;
				}
			}
		}

		if (!found) {
			Debug.LogWarning("Color not found: " + name);
		}

		return targetColor;
	}
}
