/*
 * Animates rewards as sprites flying across the UI to where each kind is kept, crediting them from
 * their stash as the sprites land. Each public Animate method picks an icon, a destination and
 * either a per-piece callback (currency, XP, stamina) or a completion action (boxes, packs).
 * Animate splits the amount into at most MaxPieces flights, and Fly tweens one image with DOTween
 * and destroys it on landing. GiveRewardByShopBundle instead builds a reward from the bundle info
 * and lets FlyingRewardAnimator ask for start positions per reward type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// Rewards flying over the screen to where they are kept (bars, buttons); what was given into a stash shows up as it lands.
public class FlyingMoney : MonoBehaviour
{
    /// <summary>
    /// Seconds each piece takes from start to destination.
    /// </summary>
    private const float FlyTime = 0.6f;
    /// <summary>
    /// Stagger between consecutive pieces: piece 9 starts 0.45 s after piece 0.
    /// </summary>
    private const float PieceDelay = 0.05f;
    /// <summary>
    /// Caps the flying images per animation; a larger amount is spread over this many pieces.
    /// </summary>
    private const int MaxPieces = 10;

    /// <summary>
    /// Bit flags that can be combined: SkipDelay launches all pieces at once, and SkipExplosion
    /// drops the burst at the start.
    /// </summary>
    [Flags]
    public enum Options
    {
        None = 0,
        SkipDelay = 1,
        SkipExplosion = 2
    }

    /// <summary>
    /// Receives the share of the amount that one landed piece carries.
    /// </summary>
    public delegate void AnimationStepCompletedCallback(int amount);

    // A point on the screen: a graphic's centre (shifted) or a fixed world position.
    public class AnimPosition
    {
        /// <summary>
        /// When set, Position follows this graphic and is read at the moment it is queried.
        /// </summary>
        private readonly Graphic graphic;
        private readonly Vector2 localShift;
        private readonly Vector3 position;

        /// <summary>
        /// If a graphic is given as well, Position uses the graphic and ignores this position.
        /// </summary>
        public AnimPosition(Vector3 position, Graphic graphic = null)
        {
            this.position = position;
            this.graphic = graphic;
        }

        public AnimPosition(Graphic graphic, Vector2 localShift = default(Vector2))
        {
            this.graphic = graphic;
            this.localShift = localShift;
        }

        public Vector3 Position
        {
            // The rect centre plus the shift is taken in the graphic's local space and turned into
            // world space.
            get { return graphic != null ? graphic.transform.TransformPoint(graphic.rectTransform.rect.center + localShift) : position; }
        }
    }

    [SerializeField] private Image prefabFlyingImage;
    [SerializeField] private SpriteHolder paintsHolder;
    [SerializeField] private SpriteHolder shopBoxesHolder;
    [SerializeField] private Graphic experienceDestination;
    [SerializeField] private FlyingMoneyExplosion prefabExplosion;

    public SpriteHolder PaintsHolder { get { return paintsHolder; } }

    public Sprite GetIcon_Currency(InGameCurrencies currency)
    {
        // The sprite is looked up from bar_{0} and the lowercased currency name.
        return Game.Instance.RewardResources.BarIcons.GetSprite("bar_{0}", currency.ToString().ToLowerInvariant());
    }

    public void AnimateCurrency(AnimPosition start, AnimPosition end, int amount, InGameCurrencies currency, Action onComplete,
        Options options, AnimationStepCompletedCallback stepCompleted)
    {
        // A null end means the currency's bar icon, or the shop button for currencies without a
        // bar.
        var destination = end ?? new AnimPosition(GetCurrencyDestination(currency));
        Animate(start, destination, GetIcon_Currency(currency), amount, step =>
        {
            // Each landing piece first moves its share out of the stash, then reports the same
            // share to the caller.
            MoneyManager.Instance.AddCurrencyFromStash(currency, step);
            if (stepCompleted != null)
                stepCompleted(step);
        }, onComplete, options);
    }

    public void AnimateCoins(Vector3 start, int amount)
    {
        AnimateCurrency(new AnimPosition(start), null, amount, InGameCurrencies.Coins, null, Options.None, null);
    }

    public void AnimateCoins(Image start, int amount)
    {
        AnimateCurrency(new AnimPosition(start), null, amount, InGameCurrencies.Coins, null, Options.None, null);
    }

    public void AnimateBadges(Vector3 start, int amount)
    {
        AnimateCurrency(new AnimPosition(start), null, amount, InGameCurrencies.Badges, null, Options.None, null);
    }

    public void AnimateExperience(AnimPosition start, int amount, Action onComplete, Options options)
    {
        var icon = Game.Instance.RewardResources.BarIcons.GetSprite("bar_xp");
        Animate(start, new AnimPosition(experienceDestination), icon, amount, step => RankStorage.Instance.AddXPFromStash(step), onComplete, options);
    }

    public void AnimateStamina(AnimPosition start, int amount, Action onComplete, Options options)
    {
        var destination = new AnimPosition(MenuManager.Instance.FuelBar.Icon);
        Animate(start, destination, MenuManager.Instance.FuelBar.Icon.sprite, amount, step => StaminaManager.Instance.AddFromStash(step), onComplete, options);
    }

    public void AnimateStamina(Vector3 start, int amount)
    {
        AnimateStamina(new AnimPosition(start), amount, null, Options.None);
    }

    public void AnimateShopBoxes(Shop.Box box, AnimPosition start, int amount, Action onComplete, Options options)
    {
        var destination = new AnimPosition(MenuManager.Instance.BottomButtonsPanel.ShopButton.image);
        // Boxes are not credited per piece. After the last piece lands, the shop's event-pack
        // notifications resume, then the caller's completion runs.
        Animate(start, destination, shopBoxesHolder.GetSprite("box_" + box), amount, null, () =>
        {
            Shop.Instance.ResumeEventPacksChanged();
            if (onComplete != null)
                onComplete();
        }, options);
    }

    public void AnimatePacks(Vector3 start, int amount, Sprite sprite)
    {
        var destination = new AnimPosition(MenuManager.Instance.BottomButtonsPanel.ShopButton.image);
        // Same as the boxes: no per-piece crediting, and landing resumes the shop's event-pack
        // notifications.
        Animate(new AnimPosition(start), destination, sprite, amount, null, Shop.Instance.ResumeEventPacksChanged, Options.None);
    }

    public void AnimateItems(AnimPosition start, AnimPosition end, List<Sprite> sprites, Action onComplete, Options options = Options.None)
    {
        // One piece flies per sprite instead of splitting an amount. The count is shared by the
        // closures and counts down to a single completion call.
        var pieces = sprites.Count;
        // With no sprites, the completion runs at once so callers are not left waiting.
        if (pieces == 0)
        {
            if (onComplete != null)
                onComplete();
            return;
        }

        for (int i = 0; i < sprites.Count; i++)
        {
            Fly(start, end, sprites[i], i, options, () =>
            {
                pieces--;
                if (pieces == 0 && onComplete != null)
                    onComplete();
            });
        }
    }

    public void AnimateItems(Vector3 start, Image destination, List<Sprite> sprites, Action onComplete = null, Options options = Options.None)
    {
        AnimateItems(new AnimPosition(start), new AnimPosition(destination), sprites, onComplete, options);
    }

    public void AnimateItems(Image start, Vector3 destination, List<Sprite> sprites, Action onComplete = null)
    {
        AnimateItems(new AnimPosition(start), new AnimPosition(destination), sprites, onComplete);
    }

    // Animates what the bought bundle gave (Shop gave it into the stash): currencies, packs and paints.
    public void GiveRewardByShopBundle(Shop.ShopBundleType bundle, Shop.ShopBundleInfo info, Button buttonBuy, RewardPanel currencyRewardPanel,
        Image milPacksStart, Image legBoxesStart, Transform paintsStart, Action onComplete = null)
    {
        // Starts from the bundle's currencies and adds its boxes and the paints it unlocks, so a
        // single reward animation covers all of them.
        var reward = info.Currencies.Clone();
        reward.Packs[Shop.Box.Shop_Box1] = info.MilPacks;
        reward.Packs[Shop.Box.LegBox] = info.LegBoxes;
        reward.Paints = new HashSet<PaintManager.Paint>(Shop.Instance.GetPaintsUnlockingByShopBundle(bundle));

        Game.Instance.FlyingRewardAnimator.AnimateReward(reward, (rewardType, positions) =>
        {
            switch (rewardType)
            {
                // Boxes and paints start from their own UI spots. Every other reward type starts
                // at the reward panel if one is given, else at the buy button.
                case RewardType.ShopBox1:
                    positions.StartPosition = new AnimPosition(milPacksStart);
                    break;
                case RewardType.LegBox:
                    positions.StartPosition = new AnimPosition(legBoxesStart);
                    break;
                case RewardType.Paints:
                    positions.StartPosition = new AnimPosition(paintsStart.position);
                    break;
                default:
                    positions.StartPosition = currencyRewardPanel != null
                        ? new AnimPosition(currencyRewardPanel.transform.position)
                        : new AnimPosition(buttonBuy.image);
                    break;
            }
        }, onComplete);
    }

    private Graphic GetCurrencyDestination(InGameCurrencies currency)
    {
        switch (currency)
        {
            case InGameCurrencies.Coins:
                return MenuManager.Instance.CoinsBar.Icon;
            case InGameCurrencies.Prem:
                return MenuManager.Instance.PremBar.Icon;
            default:
                // Currencies other than Coins and Prem fly to the shop button.
                return MenuManager.Instance.BottomButtonsPanel.ShopButton.image;
        }
    }

    // Splits the amount into pieces that fly one after another; each landing piece reports its share.
    private void Animate(AnimPosition start, AnimPosition end, Sprite sprite, int amount, Action<int> stepCompleted, Action onComplete, Options options)
    {
        // Zero or negative amounts animate nothing but still complete.
        if (amount <= 0)
        {
            if (onComplete != null)
                onComplete();
            return;
        }

        // At most MaxPieces pieces, and fewer when the amount is smaller, so each piece carries at
        // least 1.
        var pieces = Mathf.Min(amount, MaxPieces);
        var landed = 0;
        for (int i = 0; i < pieces; i++)
        {
            // The first amount % pieces pieces get one extra, so the shares sum to amount: 23 over
            // 10 pieces gives three pieces of 3 and seven of 2.
            var share = amount / pieces + (i < amount % pieces ? 1 : 0);
            Fly(start, end, sprite, i, options, () =>
            {
                if (stepCompleted != null)
                    stepCompleted(share);
                // Completion fires once, when the last piece lands, after that piece's share was
                // reported.
                landed++;
                if (landed == pieces && onComplete != null)
                    onComplete();
            });
        }
    }

    private void Fly(AnimPosition start, AnimPosition end, Sprite sprite, int index, Options options, Action landed)
    {
        var image = Instantiate(prefabFlyingImage, transform, false);
        image.sprite = sprite;
        image.gameObject.SetActive(true);
        // A null start makes the piece begin at its destination.
        var startPosition = start != null ? start.Position : end.Position;
        image.transform.position = startPosition;

        // Only the first piece of a batch gets the explosion, placed at the start position.
        if ((options & Options.SkipExplosion) == 0 && index == 0)
        {
            var explosion = Instantiate(prefabExplosion, transform, false);
            explosion.transform.position = startPosition;
        }

        var delay = (options & Options.SkipDelay) != 0 ? 0f : index * PieceDelay;
        // The end point is read now, when Fly is called, not after the delay; a target that moves
        // during the flight is not followed.
        image.transform.DOMove(end.Position, FlyTime)
            .SetDelay(delay)
            .SetEase(Ease.InQuad)
            .OnComplete(() =>
            {
                // The image is destroyed before the callback runs.
                Destroy(image.gameObject);
                landed();
            });
    }
}
