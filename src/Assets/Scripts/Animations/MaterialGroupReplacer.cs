/*
 * Swaps the material on every Graphic under this object, inactive ones included, while the
 * component is enabled. It puts the previous materials back when the component is disabled, and it
 * also runs in edit mode. Setting Material while enabled restores and then reapplies, so the new
 * material takes effect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class MaterialGroupReplacer : MonoBehaviour
{
	[SerializeField]
	Material materialToSet;
	bool isEnabled;

	static List<Graphic> tempList = new List<Graphic>();

	Dictionary<Graphic, Material> savedMaterials = new Dictionary<Graphic, Material>();

	public Material Material
	{
		set
		{
			materialToSet = value;
			if (isEnabled)
			{
				ActivateGrayscale(false);
				ActivateGrayscale(true);
			}
		}
	}

	void OnEnable()
	{
		isEnabled = true;
		ActivateGrayscale(true);
	}

	void OnDisable()
	{
		ActivateGrayscale(false);
		isEnabled = false;
	}

	void ActivateGrayscale(bool value)
	{
		if (value)
		{
			ApplyGrayscaleMaterial();
		}
		else
		{
			RestoreMaterials();
		}
	}

	void ApplyGrayscaleMaterial()
	{
		GetComponentsInChildren(true, tempList);
		foreach (var graphic in tempList)
		{
			// Stores null for graphics on their default material, so restoring falls back to the
			// default instead of pinning it.
			var savedMat = graphic.material != graphic.defaultMaterial
				? graphic.material : null;
			savedMaterials.Add(graphic, savedMat);
			graphic.material = materialToSet;
		}
		tempList.Clear();
	}

	void RestoreMaterials()
	{
		foreach (var pair in savedMaterials)
		{
			var graphic = pair.Key;
			// Skips graphics destroyed since the swap.
			if (graphic == null)
			{
				continue;
			}

			var savedMat = pair.Value;
			graphic.material = savedMat;
		}
		savedMaterials.Clear();
	}
}
