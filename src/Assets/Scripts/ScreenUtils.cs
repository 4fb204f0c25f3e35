/*
 * Converts screen sizes and touches into game units. It provides integer zoom factors for the
 * battle camera, HUD and splash, the HUD size and iOS safe-area insets in HUD units, and touch
 * positions mapped onto the battle plane. The HUD values divide by GetZoomForHUD. Touch mapping
 * adds a finger offset that is computed once from DPI and the battle zoom.
 */
using System;
using Plugins;
using UnityEngine;

public static class ScreenUtils
{
    public enum Edge { Left, Top, Right, Bottom };

    public const int MinHUDHeight = 320;

    public static int GetZoomForBattleCamera()
    {
        var width = Screen.width;
        var height = Screen.height;

        var realWidth = 766;
        var realHeight = 410;

        // Ceiling division picks the smallest integer zoom whose 766×410 area covers the screen.
        // For 1920×1080, 1919/766+1 = 3 and 1079/410+1 = 3, so the zoom is 3.
        int xZoom = (width - 1) / realWidth + 1;
        int yZoom = (height - 1) / realHeight + 1;

        int zoom = Math.Max(xZoom, yZoom);

        return zoom;
    }

    public static int GetZoomForHUD()
    {

        int currHeight = Screen.height;
        int minHeight = MinHUDHeight;
        // Heights from 600 to 639 divide by 300 instead, so 620 gives zoom 2 rather than 1.
        // Heights below minHeight get zoom 1.
        if (currHeight >= 600 && currHeight < 640)
        {
            minHeight = 300;
        }

        return currHeight >= minHeight ? currHeight / minHeight : 1;

    }

    public static int GetSafeAreaInsetForHUD(Edge edge)
    {
        var safeArea = Game.Instance.IOSMyAppController.GetSafeAreaInset(edge);

        var platformIOSScreenWidth = Plugins.IOSUIScreen.GetWidth();
        var platformIOSScreenHeight = Plugins.IOSUIScreen.GetHeight();
        var platformIOSMaxScreenSide = Math.Max(platformIOSScreenWidth, platformIOSScreenHeight);
        var unityScreenMaxSide = Math.Max(Screen.width, Screen.height);
        // Integer ratio of Unity's longer screen side to the longer side reported by IOSUIScreen;
        // for example, 1334/667 = 2. An inset of 20 then becomes 40, and 20 at HUD zoom 2.
        var screenScale = unityScreenMaxSide / platformIOSMaxScreenSide;

        safeArea = (safeArea * screenScale) / GetZoomForHUD();
        return safeArea;
    }

    public static int GetZoomForSplash()
    {
        var platformIOSScreenWidth = Plugins.IOSUIScreen.GetWidth();
        var platformIOSScreenHeight = Plugins.IOSUIScreen.GetHeight();

        var platformIOSMaxScreenSide = Math.Max(platformIOSScreenWidth, platformIOSScreenHeight);
        var unityScreenMaxSide = Math.Max(Screen.width, Screen.height);
        var screenScale = unityScreenMaxSide / platformIOSMaxScreenSide;
        var isFour = platformIOSMaxScreenSide < 736;
        // With sides 1334 and 667, the scale is 2 and 667 is below 736, so the zoom is 4.
        var zoom = isFour ? screenScale * 2 : screenScale * 4;

        IOSLogger.Log("GetZoomForSplash returns " + zoom);
        return zoom;
    }

    /// <summary>
    /// Высота экрана в координатах интерфейса.
    /// </summary>
    public static int GetHUDHeight()
    {
        int zoom = GetZoomForHUD();
        // For example, a height of 1080 at zoom 3 gives 360 interface units.
        return Screen.height / zoom;
    }

    /// <summary>
    /// Ширина экрана в координатах интерфейса.
    /// </summary>
    public static int GetHUDWidth()
    {
        int zoom = GetZoomForHUD();
        return Screen.width / zoom;
    }

    static float? distanceToFinger;

    private static float GetFingerDistance()
    {
        // Computed on the first call and cached for the rest of the run. The value is 80 scaled by
        // DPI relative to 326, then divided by the battle zoom; DPI 326 and zoom 2 give 40.
        if (!distanceToFinger.HasValue)
        {
            // рассчитать расстояние
            const float fingerHalf = 80;
            float ppi = DpiManager.DPI;
            const float iphone4PPI = 326;
            var d = fingerHalf * (ppi / iphone4PPI);

            //расчитать в координатах игры
            float zoom = ScreenUtils.GetZoomForBattleCamera();
            d = d / zoom;

            Debug.LogFormat("dpi:{0} battleZoom:{1} distanceToFinger:{2}", ppi, zoom, d);
            distanceToFinger = d;
        }

        return distanceToFinger.Value;
    }

    public static void TouchPointToBattlePoint(Camera camera, Vector3 touchPoint, bool correctForFinger,
        out Vector3 clampedBattlePoint,
        out Vector3 nonclampedBattlePoint,
        float itemMinDistX, float itemMaxDistX, float battleY)
    {
        // метод вычисляет позицию точки касания на сцене

        var fingerDistance = correctForFinger ? GetFingerDistance() : 0;

        var correctedTouchPoin = camera.ScreenToWorldPoint(touchPoint);
        // Raising the point by the finger distance aims above the fingertip.
        correctedTouchPoin += new Vector3(0, fingerDistance, 0);

        var p1 = correctedTouchPoin - new Vector3(0, battleY, 0);
        // Height above battleY becomes depth at twice its value, so a point 10 units above gives z
        // 20.
        var z = p1.y / 0.5f;

        correctedTouchPoin.y = battleY;
        correctedTouchPoin.z = z;

        nonclampedBattlePoint = correctedTouchPoin;

        clampedBattlePoint = correctedTouchPoin;
        clampedBattlePoint.x = Mathf.Clamp(clampedBattlePoint.x, itemMinDistX, itemMaxDistX);
        // Only the clamped copy is limited to the item x range and to depth 0–92.
        clampedBattlePoint.z = Mathf.Clamp(clampedBattlePoint.z, 0, 92);
    }

    public static void ScreenToBattlePointForBillManualShoot(Camera camera, Vector3 touchPoint, out Vector3 battlePoint)
    {
        var point = camera.ScreenToWorldPoint(touchPoint);
        // The point is lowered by 30 before its height becomes depth, so world y 50 gives z 40.
        // The y value is then flattened to 0.
        var point2 = point + new Vector3(0, -30f, 0);
        var y = point2.y / 0.5f;

        point2.y = 0;
        battlePoint = point2;
        battlePoint.z = Mathf.Clamp(y, 0, 92);
    }

}
