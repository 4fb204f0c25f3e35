/*
 * Stores one lamp's brightness clamped to 0..1 and shows it as the lit image's alpha; setting 1.4
 * stores and shows 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class RouletteLamp : MonoBehaviour
{
    public float Lighting
    {
        get { return lighting; }
        set
        {
            lighting = Mathf.Clamp01(value);
            imageOn.SetAlpha(lighting);
        }
    }

    [SerializeField] private Image imageOn;
    
    private float lighting;

    public RectTransform Rect
    {
        get { return (RectTransform) transform; }
    }
}
