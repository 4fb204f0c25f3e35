using UnityEngine.UI;

// A grid whose rows draw right to left: GridLayoutGroupExtensions.AddChildRenderOrderRightToLeft puts each new child first in its row.
public class GridLayoutGroupReverse : GridLayoutGroup
{
}
