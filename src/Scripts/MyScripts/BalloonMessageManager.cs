/*
 * Creates balloon messages from one prefab and places them. SpawnBalloon parents a balloon under a
 * UI transform, offset toward the chosen corner. SpawnBalloonAtMap puts a balloon at a world
 * position on the map GUI and scales it there. CheckBalloon keeps a caller-held balloon reference
 * in step with whether a balloon is currently wanted.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BalloonMessageManager : MonoBehaviour
{
    [SerializeField] private BalloonMessage prefabMessage;

    /// <summary>
    /// An overlap of float.MinValue means "use the default offset": 4 units for Bottom and 3 for
    /// every other corner. Left and Bottom push in the negative direction. For example, Left with
    /// overlap 5 gives (-5, 0), and Bottom with float.MinValue gives (0, -4). With a null parent,
    /// the balloon is still initialised but is neither parented nor offset.
    /// </summary>
    public BalloonMessage SpawnBalloon(string message, Transform parent, Corners.CornerType cornerType, bool closeOnClick, float overlap, bool closeOnScroll, bool fitToScreen = false)
    {
        BalloonMessage balloon = Instantiate(prefabMessage);

        if (parent != null)
        {
            RectTransform balloonTransform = (RectTransform)balloon.transform;
            // worldPositionStays false keeps the prefab's local layout, so the anchoredPosition
            // set below is measured inside the parent.
            balloonTransform.SetParent(parent, worldPositionStays: false);

            Vector2 anchoredPosition;
            switch (cornerType)
            {
                case Corners.CornerType.Left:
                    anchoredPosition = new Vector2(-(overlap == float.MinValue ? 3f : overlap), 0f);
                    break;
                case Corners.CornerType.Right:
                    anchoredPosition = new Vector2((overlap == float.MinValue ? 3f : overlap), 0f);
                    break;
                case Corners.CornerType.Bottom:
                    anchoredPosition = new Vector2(0f, -(overlap == float.MinValue ? 4f : overlap));
                    break;
                default:
                    anchoredPosition = new Vector2(0f, (overlap == float.MinValue ? 3f : overlap));
                    break;
            }
            balloonTransform.anchoredPosition = anchoredPosition;
        }
        balloon.Init(cornerType, message, closeOnClick, true, closeOnScroll, fitToScreen);
        return balloon;
    }

    /// <summary>
    /// Shorthand for a bottom balloon that closes on click, uses the default 4-unit offset, does
    /// not close on scroll and does not fit to the screen.
    /// </summary>
    public BalloonMessage SpawnBalloon(string message, Transform parent)
    {
        return SpawnBalloon(message, parent, Corners.CornerType.Bottom, true, float.MinValue, false);
    }

    public BalloonMessage SpawnBalloonAtMap(string message, Vector3 position, Corners.CornerType cornerType)
    {
        BalloonMessage balloon = Instantiate(prefabMessage);
        balloon.Init(cornerType, message, false, true, false, false);

        var balloonTransform = ((RectTransform)balloon.transform);
        balloonTransform.position = position;
        // The scale is the HUD zoom divided by the map's scale factor on x and y, with z kept at
        // 1. For example, a zoom of 2 and a factor of 4 give 0.5.
        float scale = ScreenUtils.GetZoomForHUD() / MapController.Instance.ScaleFactor;
        balloonTransform.localScale = new Vector3(scale, scale, 1f);
        // Position and scale are set before parenting, and worldPositionStays true keeps the world
        // position just assigned.
        balloonTransform.SetParent(MapController.Instance.MapGUI, true);

        MapController.Instance.UpdateSiblingByZ(MapController.Instance.MapGUI);

        return balloon;
    }

    /// <summary>
    /// Closes and clears a balloon that is no longer needed. It calls the spawner only when a
    /// balloon is needed and none is held. In the other two cases the reference is left as it is,
    /// so calling this every frame spawns at most once.
    /// </summary>
    public void CheckBalloon(bool needBalloon, ref BalloonMessage currentMessage, Func<BalloonMessage> balloonSpawner)
    {
        if (!needBalloon && currentMessage != null)
        {
            currentMessage.Close();
            currentMessage = null;
        }

        if (needBalloon && currentMessage == null)
        {
            currentMessage = balloonSpawner();
        }
    }
}
