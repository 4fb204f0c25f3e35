/*
 * Sets the attached camera's orthographic size to half the screen height divided by the battle
 * zoom.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MapEditorCameraScaler : MonoBehaviour
{
    void Start()
    {
        var camera = GetComponent<Camera>();
        camera.orthographicSize = Screen.height / (2 * ScreenUtils.GetZoomForBattleCamera());
    }
}
