/*
 * Asset holding shared materials. Init publishes it as Instance, which stays null until Init runs.
 */
using UnityEngine;

public class Materials : ScriptableObject
{
    [SerializeField]
    private Material uiGrayscaleGreenish;

    public static Materials Instance { get; private set; }

    public Material UIGrayscaleGreenish
    {
        get
        {
            return uiGrayscaleGreenish;
        }
    }

    public void Init()
    {
        Instance = this;
    }
}
