/*
 * Upgrade-cabinet slot holding a collectable item, with its sprite named by the item's Id. Lock
 * and Unlock flip the close icon, replacer and Locked flag together, and InitCollectableItemSlot
 * stores the slot's identity before the base Init. At most one tutorial balloon is tracked:
 * showing again warns and returns until Hide closes and forgets it.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class CollectableItemSlot : UpgradeItemSlot<CollectableItem>
{
    private Transform balloonHolder;
    private BalloonMessage tutorialUpgradeMessage;

    public object EssenceId { get; private set; }
    public int SlotIndex { get; private set; }

    public void Lock()
    {
        CloseIcon.gameObject.SetActive(false);
        Replacer.enabled = true;
        Locked = true;
    }

    public void Unlock()
    {
        CloseIcon.gameObject.SetActive(true);
        Replacer.enabled = false;
        Locked = false;
    }

    public void InitCollectableItemSlot(SpriteHolder spriteHolderItems, object essenceId, int slotIndex, Transform balloonHolder = null)
    {
        EssenceId = essenceId;
        SlotIndex = slotIndex;
        // Defaults to null when not passed and is later handed to SpawnBalloon.
        this.balloonHolder = balloonHolder;
        Init(spriteHolderItems);
    }

    protected override string GetSpriteName()
    {
        return Item.Id;
    }

    public void ShowUpgradeTutorialBalloon()
    {
        if (tutorialUpgradeMessage != null)
        {
            Debug.LogWarning("Trying to show tutorial balloon while balloon already exists", this);
            return;
        }

        var balloonMsgManager = MapController.Instance.BalloonMsgManager;
        var tutorMsg = LocalizationManager.Instance.Get("gui.balloon.upgradetutorial.btn.slot");
        tutorialUpgradeMessage = balloonMsgManager.SpawnBalloon(tutorMsg, balloonHolder, Corners.CornerType.Bottom, true, 3f, false, false);
    }
    public void HideUpgradeTutorialBalloon()
    {
        if (tutorialUpgradeMessage == null)
        {
            return;
        }
        tutorialUpgradeMessage.Close();
        // Clearing the reference lets ShowUpgradeTutorialBalloon spawn a new balloon next time.
        tutorialUpgradeMessage = null;
    }
}
