using UnityEngine.UI;

// A RectMask2D left disabled in the prefab: the menus enable it only while their content slides in and out of view.
public class RectMask2DManual : RectMask2D
{
}
