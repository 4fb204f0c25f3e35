/*
 * Shows or hides one roof decoration, depending on whether the player's coins, stamina or total
 * item count reaches minConditionToAppear. Each optional argument replaces the live manager value
 * for its type.
 */
using System.Linq;
using UnityEngine;

public class BusRoof_Item : MonoBehaviour
{
    [SerializeField] private BusRoof_ItemsHolder.ItemType type;
    [SerializeField] private int minConditionToAppear;
    [SerializeField] private CarLayer.LayerType layer;

    public BusRoof_ItemsHolder.ItemType Type
    {
        get { return type; }
    }

    public CarLayer.LayerType Layer
    {
        get { return layer; }
    }

    public void CheckShowing(int? money = null, int? stamina = null, int? items = null)
    {
        var show = false;
        // A type that matches no case keeps show false, so the object is hidden. For coins with a
        // threshold of 100 and money passed as 80, the object is hidden; at 100 it is shown.
        switch (type)
        {
            case BusRoof_ItemsHolder.ItemType.coins:
                show = minConditionToAppear <= (money == null ? MoneyManager.Instance.Coins : money.Value);
                break;
            case BusRoof_ItemsHolder.ItemType.fuel:
                show = minConditionToAppear <= (stamina == null ? StaminaManager.Instance.Stamina : stamina.Value);
                break;
            case BusRoof_ItemsHolder.ItemType.items:
                // Without an override, the count is the sum of Count over all available inventory
                // entries.
                show = minConditionToAppear <= (items == null ? ItemStorage.Instance.AvailableInventory.Sum(x => x.Count) : items.Value);
                break;
        }

        gameObject.SetActive(show);
    }
}
