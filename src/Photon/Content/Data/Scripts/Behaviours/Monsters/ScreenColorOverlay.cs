using UnityEngine;

// The colour the camera's picture is multiplied by: white leaves the picture as it is.
public class ScreenColorOverlay : MonoBehaviour
{
    public Color overlayColor = Color.white;
}
