/*
 * Shows a unit's sprite: Init takes it from the humans holder when UnitsManager.IsHumanPerson is
 * true, else from the battle-items holder, looked up by the enum name.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewUnitPanel : MonoBehaviour {

    [SerializeField]
    SpriteHolder spriteHolderHumans;
    [SerializeField]
    SpriteHolder spriteHolderBattleItems;
    [SerializeField]
    Image imageUnit;

    public void Init(CreatureTemplate.CreatureType unitId)
    {
        var spriteHolder = UnitsManager.IsHumanPerson((CreatureTemplate.CreatureType)unitId) ? spriteHolderHumans : spriteHolderBattleItems;
        imageUnit.sprite = spriteHolder.GetSprite(unitId.ToString());
    }
}
