/*
 * Parses one deck token. A whole number becomes a delay of that many seconds; any other text must
 * name a creature type. If it does not, the text is logged and null is returned. Delay items carry
 * CreatureType.None, and creature items carry DelaySec -1.
 */
using UnityEngine;

public class DeckItem
{
    public enum ItemType
    {
        Creature,
        Delay
    }

    public static DeckItem FromString(string s)
    {
        var d = 0;
        if (int.TryParse(s, out d))
            return new DeckItem { Type = ItemType.Delay, CreatureType = CreatureTemplate.CreatureType.None, DelaySec = d };

        CreatureTemplate.CreatureType creature;
        if (!CreatureTemplate.ParseUnit(s, out creature, true))
        {
            Debug.Log(string.Format("Can not parse {0} as creature", s));
            return null;
        }
        return new DeckItem { Type = ItemType.Creature, CreatureType = creature, DelaySec = -1 };
    }

    public ItemType Type { get; private set; }
    public CreatureTemplate.CreatureType CreatureType { get; private set; }
    public int DelaySec { get; private set; }
}
