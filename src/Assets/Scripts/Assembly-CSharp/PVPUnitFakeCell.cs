/*
 * A display-only slot that mirrors PVPManager's saved unit at one fixed index. It shows that unit
 * on Init and refreshes on each menu state change, hiding the image for None. It takes no input.
 */
using System;
using Regiment;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class PVPUnitFakeCell : MonoBehaviour
{
    [SerializeField] Image unitImage;
    [SerializeField] SpriteHolder units;

    /// <summary>The older leaderboard's view of deck cell index: it shows the saved unit when the menu switches.</summary>
    public void Init(PVPMenu menu, int index)
    {
        // index must be inside SavedUnits; the lambda captures it and stays subscribed to the
        // menu.
        SetValue(PVPManager.Instance.SavedUnits[index]);
        menu.StateChanged += (state, instantly) => SetValue(PVPManager.Instance.SavedUnits[index]);
    }

    public void SetValue(CreatureTemplate.CreatureType creatureType)
    {
        if (creatureType == CreatureTemplate.CreatureType.None)
        {
            unitImage.sprite = null;
            unitImage.gameObject.SetActive(false);
        }
        else
        {
            unitImage.sprite = units.GetSprite(creatureType.ToString());
            unitImage.gameObject.SetActive(true);
        }
    }
}
