using UnityEngine;

namespace Plugins
{
    // The app controller's safe area insets (the notch and the home indicator), in pixels from each edge.
    public class IOSMyAppController
    {
        public int GetSafeAreaInset(ScreenUtils.Edge edge)
        {
            var area = Screen.safeArea;
            switch (edge)
            {
                case ScreenUtils.Edge.Left:
                    return Mathf.RoundToInt(area.xMin);
                case ScreenUtils.Edge.Right:
                    return Mathf.RoundToInt(Screen.width - area.xMax);
                case ScreenUtils.Edge.Bottom:
                    return Mathf.RoundToInt(area.yMin);
                default:
                    return Mathf.RoundToInt(Screen.height - area.yMax);
            }
        }
    }
}
