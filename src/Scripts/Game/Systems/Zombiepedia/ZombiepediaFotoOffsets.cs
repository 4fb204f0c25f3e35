/*
 * Keeps a serialized list that maps creature types to the 2D offset of the unit on its zombiepedia
 * photo. Creatures not listed fall back to (-30, -110).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Настройки положения юньки на фотке
/// </summary>
public class ZombiepediaFotoOffsets : MonoBehaviour
{
    [Serializable]
    public class Relation
    {
        [SerializeField]
        private CreatureTemplate.CreatureType creature;
        [SerializeField]
        private Vector2 offset;

        //------------------
        // PROPERTIES
        //------------------

        public CreatureTemplate.CreatureType Creature
        {
            get { return creature; }
            set { creature = value; }
        }

        public Vector2 Offset
        {
            get { return offset; }
            set { offset = value; }
        }
    }

    private static readonly Vector2 DefaultOffset = new Vector2(-30, -110);

    [SerializeField]
    private List<Relation> offsets;

    /// <summary>
    /// Обновляем смещение для юньки
    /// </summary>
    public void UpdateOffset(CreatureTemplate.CreatureType creature, Vector2 offset)
    {
        if (!ZombiepediaManager.IsZombiepediaUnit(creature))
        {
            throw new InvalidOperationException("Not zombiepedia unit trying to update in offsets!");
        }

        // The lookup takes the first matching entry. With duplicates, only the first one is
        // updated and returned; a missing creature gets a new entry at the end.
        Relation relation = offsets.FirstOrDefault(c => c.Creature == creature);
        if (relation == null)
        {
            relation = new Relation();
            offsets.Add(relation);
        }

        relation.Creature = creature;
        relation.Offset = offset;
    }

    /// <summary>
    /// Смещение для юньки
    /// </summary>
    public Vector2 GetOffset(CreatureTemplate.CreatureType creature)
    {
        // Unlike UpdateOffset, there is no zombiepedia-unit check here: any creature that is not
        // listed gets DefaultOffset.
        var relation = offsets.FirstOrDefault(c => c.Creature == creature);
        if (relation == null)
        {
            return DefaultOffset;
        }

        return relation.Offset;
    }
}
