/*
 * On Awake, initialises the battle scroller with false, the background manager and the main
 * camera.
 */
using UnityEngine;

public class MapEditorController : MonoBehaviour
{
    [SerializeField] private ScrollBattle scroller;
    [SerializeField] private BackgroundManager backgroundManager;
    [SerializeField] private Camera mainCamera;

    void Awake()
    {
        scroller.Init(false, backgroundManager, mainCamera);
    }
}
