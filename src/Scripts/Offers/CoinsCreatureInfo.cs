/*
 * Describes one target unit of an offer, which is either a fixed unit type or a random pick. The
 * constructor validates a fixed type: it must parse, and its buy condition must be in coins.
 * CanBuyOfferUnit tells whether the target can currently be offered. Get resolves the target to a
 * concrete type when the offer activates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CoinsCreatureInfo
{
    private bool random;

    private CreatureTemplate.CreatureType creature;

    /// <summary>
    /// The literal RANDOM_COINS marks a random target and skips parsing. Any other string must name
    /// a unit that is bought with coins, otherwise the constructor throws.
    /// </summary>
    public CoinsCreatureInfo(string unitStr)
    {
        random = false;
        creature = CreatureTemplate.CreatureType.None;

        if ("RANDOM_COINS".Equals(unitStr))
        {
            random = true;
            return;
        }

        bool parseResult = CreatureTemplate.ParseUnit(unitStr, out creature);
        if (parseResult == false)
            throw new Exception("Failed to parse unit for rank offer: " + unitStr);

        var creatureTemplate = UnitsManager.Instance.GetCreature(creature);
        if (creatureTemplate.BuyCondition == null || creatureTemplate.BuyCondition.Currency != InGameCurrencies.Coins)
            throw new Exception("Can't use unit, coins unlock is null. " + creature);
    }

    public bool Random
    {
        get
        {
            return random;
        }
    }

    public bool CanBuyOfferUnit()
    {
        var unitsAvailableForOffers = OffersManager.Instance.GetUnitsAvailableForOffers();
        // A random target only needs some unit to be available for offers, while a fixed one needs
        // its own type in that set.
        if (random)
            return unitsAvailableForOffers.Any();

        return unitsAvailableForOffers.Any(c => c.UnitId == creature);
    }

    public CreatureTemplate.CreatureType Get(IEnumerable<CreatureTemplate> availableForRandom)
    {
        if (random)
            return GetRandom(availableForRandom);

        return creature;
    }

    /// <summary>
    /// Returns None when the pool is null or empty. The integer overload of Range excludes its
    /// upper bound, so a pool of 4 yields an index from 0 to 3.
    /// </summary>
    private CreatureTemplate.CreatureType GetRandom(IEnumerable<CreatureTemplate> availableForRandom)
    {
        if (availableForRandom == null)
            return CreatureTemplate.CreatureType.None;

        var list = availableForRandom.Select(t => t.UnitId).ToList();

        if (list.Count == 0)
            return CreatureTemplate.CreatureType.None;

        return list[UnityEngine.Random.Range(0, list.Count)];
    }
}
