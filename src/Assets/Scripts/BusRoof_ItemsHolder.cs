using System.Collections.Generic;
using UnityEngine;

// What lies on the bus roof (coins, fuel cans, items): each shows when the player has enough of it.
public class BusRoof_ItemsHolder : MonoBehaviour
{
    public enum ItemType
    {
        coins,
        fuel,
        items,
    }

    [SerializeField] private List<BusRoof_Item> items;

    public void Init(BusSkin skin, int? money, int? stamina, int? itemsCount)
    {
        foreach (var item in items)
        {
            item.transform.SetParent(skin.GetLayer(item.Layer).transform, true);
            item.CheckShowing(money, stamina, itemsCount);
        }
    }
}
