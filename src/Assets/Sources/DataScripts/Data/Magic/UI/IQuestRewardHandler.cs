/*
 * Callback contract with one method per reward kind, so quest reward handling can route XP,
 * stamina, currency, items, car parts, packs, buffs and paints.
 */
using UnityEngine;

public interface IQuestRewardHandler
{
    void HandleRewardXP(int xp);

    void HandleRewardStamina(int stamina);

    void HandleRewardCurrency(InGameCurrencies currency, int count);

    void HandleRewardItem(CollectableItem item, int count);

    void HandleRewardCarPart(CarPartId part, int count);

    void HandlePacks(Shop.Box pack, int count);

    void HandleBuff(BuffManager.Type buff, int count);

    /// <summary>
    /// Receives only a count, with no specific buff named.
    /// </summary>
    void HandleRandomBuffs(int count);

    void HandlePaint(PaintManager.Paint paint);

    void HandleRandomPaints(int count);

    /// <summary>
    /// Receives the random element object itself rather than an item and a count.
    /// </summary>
    void HandleRandomItem(QuestReward.RandomElement e);
}
