/*
 * Switches UI elements between a normal and a grayed-out look, optionally also toggling whether a
 * Selectable can be used.
 */
using UnityEngine;
using UnityEngine.UI;

// Greys out UI elements (every graphic under them gets a grayscale material) and makes them not interactable.
public static class Disabler
{
    private static Material grayscaleMaterial;

    private static Material GrayscaleMaterial
    {
        // Made on first use and then shared by every call that passes no material of its own.
        get { return grayscaleMaterial ?? (grayscaleMaterial = new Material(Shader.Find("UI/Grayscale"))); }
    }

    public static void SetUIElementGrayscale(Transform element, bool grayscale, Material material = null)
    {
        // includeInactive is true, so hidden children are switched too and look right when they
        // are shown later.
        foreach (var graphic in element.GetComponentsInChildren<Graphic>(true))
        {
            // Null puts back each graphic's default material.
            graphic.material = grayscale ? (material ?? GrayscaleMaterial) : null;
        }
    }

    public static void SetUIElementInteractableOrGrayscale(Selectable element, bool interactable, Material material = null)
    {
        element.interactable = interactable;
        SetUIElementGrayscale(element.transform, !interactable, material);
    }
}
