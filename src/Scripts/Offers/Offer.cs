/*
 * Holds one configured offer with its unlock rules, target units, discount and duration. It also
 * holds its saved progress: no Save means never activated, a Save that is not Passed means in
 * progress, and a Passed Save means finished. Events from unlockers and from unit claims re-run
 * UpdateActiveCheckAll. That method first expires the offer by time, then checks targets and every
 * unlocker, and raises ActiveChanged only when Active flips. The save must be loaded before either
 * check method runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Offer
{
    public event Action<Offer> ActiveChanged = (Offer a) => { };

    private readonly int id;

    /// <summary>
    /// Reads the keys offer_id_unlockers, offer_id_targets, offer_id_discount and
    /// offer_id_duration. Unlocker instances are shared between offers, so each offer keeps its own
    /// per-unlocker parameters in Config.CustomData. A name listed twice makes data.Add throw on
    /// the repeated key.
    /// </summary>
    public Offer(CommonReader reader, Dictionary<string, object> dict, int id, Dictionary<string, OfferUnlocker> unlockers, int defaultDiscount, TimeSpan defaultDuration)
    {
        this.id = id;
        Config = new ConfigInfo();

        var unlockerList = GetConfigValue(reader, dict, id, "unlockers").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        foreach (var unlocker in unlockerList)
        {
            if (!unlockers.ContainsKey(unlocker))
                throw new Exception("Not found offer unlocker: " + unlocker + "; Offer: " + id);

            Config.Unlockers.Add(unlockers[unlocker]);
        }

        var targetList = GetConfigValue(reader, dict, id, "targets").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        foreach (var target in targetList)
        {
            Config.Targets.Add(new CoinsCreatureInfo(target));
        }

        var configDiscount = reader.GetValue(dict, "offer_" + id + "_discount", defaultDiscount, false);
        Config.Discount = new DiscountInfo(Convert.ToInt32(configDiscount));

        // A missing duration falls back to the default, and a configured value is read as minutes.
        var configDuration = reader.GetValue(dict, "offer_" + id + "_duration", null, false);
        if (configDuration == null)
            Config.Duration = defaultDuration;
        else
            Config.Duration = OffersManager.ParseConfigTime(Convert.ToSingle(configDuration));

        foreach (var unlocker in Config.Unlockers)
        {
            unlocker.LoadCustomOfferData(reader, dict, id, Config.CustomData);
            unlocker.ExpectChanges += UnlockerChanged;
        }

        UnitsManager.Instance.UnitClaimed += OnNewUnitCanBeHired;
        Active = false;
    }

    public ConfigInfo Config { get; private set; }
    public SaveInfo Save { get; private set; }
    public bool Active { get; private set; }
    public int Id { get { return id; } }

    public void CleanSave()
    {
        Active = false;
        Save = null;
    }

    public void LoadSave(SaveInfo info)
    {
        Save = info;
    }

    /// <summary>
    /// Claiming a unit can change which targets are available, so the whole check runs again.
    /// </summary>
    private void OnNewUnitCanBeHired(CreatureTemplate.CreatureType creature)
    {
        UpdateActiveCheckAll();
    }

    private void UnlockerChanged(OfferUnlocker unlocker)
    {
        UpdateActiveCheckAll();
    }

    private string GetConfigValue(CommonReader reader, Dictionary<string, object> dict, int id, string key)
    {
        return reader.GetValue(dict, "offer_" + id + "_" + key, null, true).ToString();
    }

    public bool HaveActivations()
    {
        return Save != null;
    }

    public bool IsPassed()
    {
        return HaveActivations() && Save.Passed;
    }

    public bool IsOfferInProgress()
    {
        return HaveActivations() && !Save.Passed;
    }

    /// <summary>
    /// Deadline is the activation time plus the duration. Activated at 10:00 for 60 minutes and
    /// checked at 10:45, the result is 15 minutes. When time-based deactivation is off, an overdue
    /// deadline reports zero instead of a negative span.
    /// </summary>
    public TimeSpan GetRemainingTime()
    {
        if (!IsOfferInProgress())
            return TimeSpan.Zero;

        var time = ConfigAndDateLoader.Instance.NTPBasedDate;
        var deadline = Save.LastActivation + Config.Duration;
        if (OffersManager.Instance.DenyDeactivationByTime && deadline < time)
            return TimeSpan.Zero;

        return deadline - time;
    }

    public void UpdateActiveCheckAll()
    {
        if (SaveGame.SaveGameService.Instance.IsLoaded == false)
            throw new Exception("Game was not loaded before Offer.UpdateActiveCheckAll(); Offer.id: " + id);

        //Durations
        if (UpdateActiveCheckDuration())
            return;

        bool isActive = true;

        // База героев
        bool wasNone = !HaveActivations() || IsPassed();
        if (wasNone)
        {
            // Если ни разу не активировалось, проверяем что хотя бы один герой доступен для разблокировки
            isActive = Config.Targets.Any(c => c.CanBuyOfferUnit());
        }
        else
        {
            // В ином случае - проверяем, что все уже заранее выбранные герои остались
            var willBeOfferTargets = OffersManager.Instance.GetUnitsAvailableForOffers();
            // An offer that is already running keeps its chosen units, so it stays valid while any
            // of those units is still available.
            isActive = willBeOfferTargets.Any(u => Save.SelectedTemplates.Contains(u.UnitId));
        }

        // Чек-апы - все условия неактивирующие оффер - должны вернуть true
        if (isActive)
        {
            foreach (var unlocker in Config.Unlockers)
            {
                if (!unlocker.IsOfferUnlocked(this))
                {
                    isActive = false;
                    break;
                }
            }
        }

        // Триггерим если было изменение
        if (isActive == Active)
            return;

        // Активация
        if (isActive)
        {
            // A new Save is made only for a fresh or passed offer. An in-progress Save that was
            // loaded from disk keeps its activation time and chosen units. Each target adds one
            // type, which is None when a random target finds an empty pool.
            if (HaveActivations() == false || IsOfferInProgress() == false)
            {
                Save = new SaveInfo(id, ConfigAndDateLoader.Instance.NTPBasedDate);
                foreach (var c in Config.Targets)
                    Save.SelectedTemplates.Add(c.Get(OffersManager.Instance.GetUnitsAvailableForOffers()));
                SpecialQuestManager.Instance.OffersQuest.ResetQuest();
            }
        }
        // Деактивация
        else
        {
            // Deactivation through the unlocker checks stamps the current time, which later feeds
            // the cooldown calculation.
            Save.Passed = true;
            Save.LastPassedTime = ConfigAndDateLoader.Instance.NTPBasedDate;
        }

        Active = isActive;
        ActiveChanged(this); // Триггерим изменение
    }

    public bool HaveUnlocker<T>()
    {
        return Config.Unlockers.Any(i => i is T);
    }

    /// <summary>
    /// Reports a discount only while the offer is active and one of its chosen units appears in the
    /// given list.
    /// </summary>
    public bool HaveAnyDiscount(IEnumerable<CreatureTemplate> availableUnits)
    {
        if (Active == false)
            return false;

        return availableUnits.Any(u => Save.SelectedTemplates.Contains(u.UnitId));
    }

    public DiscountInfo GetDiscountInfo(CreatureTemplate.CreatureType unitType)
    {
        if (Active == false)
            return null;

        if (Save.SelectedTemplates.Contains(unitType) == false)
            return null;

        return Config.Discount;
    }

    /// <summary>
    /// Returns true only when this call deactivated the offer.
    /// </summary>
    public bool UpdateActiveCheckDuration()
    {
        if (SaveGame.SaveGameService.Instance.IsLoaded == false)
            throw new Exception("Game was not loaded before Offer.UpdateActiveCheckDuration(); Offer.id: " + id);

        if (OffersManager.Instance.DenyDeactivationByTime) // Durations are disabled
            return false;

        if (!HaveActivations() || IsPassed()) //No need for checks
            return false;

        if (!Active) // Not active already
            return false;

        bool isPassed = true;

        // Check duration
        var time = ConfigAndDateLoader.Instance.NTPBasedDate;
        var deadline = Save.LastActivation + Config.Duration;
        isPassed = (deadline <= time);

        if (!isPassed)
            return false;

        // Deactivate
        Active = false;
        Save.Passed = true;
        // The deadline is stored rather than the current time, so a check run late does not push
        // the cooldown back. With activation at 10:00, a duration of 60 minutes and a check at
        // 11:20, the stored value is 11:00.
        Save.LastPassedTime = deadline;
        ActiveChanged(this);
        return true;
    }

    /// <summary>
    /// Detaches the handlers added in the constructor, so a discarded offer stops reacting to
    /// shared unlockers and to unit claims.
    /// </summary>
    public void Unsubscribe()
    {
        foreach (var unlocker in Config.Unlockers)
            unlocker.ExpectChanges -= UnlockerChanged;

        UnitsManager.Instance.UnitClaimed -= OnNewUnitCanBeHired;
    }

    public class ConfigInfo
    {
        public ConfigInfo()
        {
            Unlockers = new List<OfferUnlocker>();
            Targets = new List<CoinsCreatureInfo>();
            CustomData = new Dictionary<OfferUnlocker, object>();
        }

        public List<OfferUnlocker> Unlockers { get; set; }
        public List<CoinsCreatureInfo> Targets { get; set; }
        public Dictionary<OfferUnlocker, object> CustomData { get; set; }
        public DiscountInfo Discount { get; set; }
        public TimeSpan Duration { get; set; }
    }

    /// <summary>
    /// Saved per-offer progress, serialized to and from JSON by the manager through its public
    /// get/set properties.
    /// </summary>
    public class SaveInfo
    {
        public SaveInfo(int id, DateTime lastActivation)
        {
            Id = id;
            LastActivation = lastActivation;
            SelectedTemplates = new List<CreatureTemplate.CreatureType>();
            Passed = false;
            LastPassedTime = DateTime.MinValue;
        }

        public int Id
        {
            get;
            set;
        }

        public DateTime LastActivation
        {
            get;
            set;
        }

        public List<CreatureTemplate.CreatureType> SelectedTemplates
        {
            get;
            set;
        }

        public bool Passed
        {
            get;
            set;
        }

        public DateTime LastPassedTime
        {
            get;
            set;
        }
    }
}
