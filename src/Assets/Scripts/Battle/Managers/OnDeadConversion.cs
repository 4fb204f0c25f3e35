/*
 * Builds a table that maps each source creature type to target types with integer weights, read
 * from a flat string-keyed config dictionary, and picks one target for a creature that died. Load
 * must run first: it clears the shared config table and refills it, and TryConvert only reads that
 * table. TryConvert returns CreatureType.None when the creature has no entries. Load returns the
 * instance, so it can be chained after construction.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OnDeadConversion
{
	public const CreatureTemplate.CreatureType DefaultCreature = CreatureTemplate.CreatureType.None;
	/// <summary>
	/// Keyed by source creature. Each value holds that creature's target types and their weights.
	/// </summary>
	Dictionary<CreatureTemplate.CreatureType, ConversionData> config = new Dictionary<CreatureTemplate.CreatureType, ConversionData>();

	class ConversionData
	{
		public ConversionData()
        {
			Chances = new Dictionary<CreatureTemplate.CreatureType, int>();
        }
		public Dictionary<CreatureTemplate.CreatureType, int> Chances { get; private set; }
	}

	public OnDeadConversion Load(Dictionary<string,object> dict)
	{
		config.Clear();
		object listValue;
		// The list key holds space-separated suffixes. For a suffix X, the entry is read from key
		// battleparam_onDeadConvertion_X.
		if (!dict.TryGetValue("battleparam_onDeadConvertion_List", out listValue))
			return this;
		var tokens = listValue.ToString().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
		foreach (var t in tokens)
		{
			object convValue;
			var name = "battleparam_onDeadConvertion_" + t;
			if (!dict.TryGetValue(name, out convValue))
			{
				Debug.LogWarning("Config key not found " + name);
				continue;
			}
			// An entry must be exactly three tokens: source, target and weight. A bad entry is
			// skipped, so one malformed line does not stop the rest from loading.
			var ctok = convValue.ToString().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
			if (ctok.Length != 3)
			{
				Debug.LogWarning("Config. Tokens count != 3 at " + name);
				continue;
			}

			CreatureTemplate.CreatureType source;
			if (!CreatureTemplate.ParseUnit(ctok[0], out source, true))
				continue;

			CreatureTemplate.CreatureType target;
			if (!CreatureTemplate.ParseUnit(ctok[1], out target, true))
				continue;

			int weight;
			if (!int.TryParse(ctok[2], out weight))
			{
				Debug.LogWarning("Config. Weight parse failed "+name);
				continue;
			}

			if (!config.ContainsKey(source))
				config.Add(source, new ConversionData());
			// A repeated source/target pair keeps the first weight; later ones are only logged.
			if (config[source].Chances.ContainsKey(target))
			{
				Debug.LogWarning("Config. Detected dublicate of target convertion at "+name);
				continue;
			}
			config[source].Chances.Add(target, weight);
		}
		return this;
	}

	public CreatureTemplate.CreatureType TryConvert(CreatureTemplate.CreatureType creature)
	{
		if (!config.ContainsKey(creature) || config[creature].Chances.Count<1)
			return CreatureTemplate.CreatureType.None;

		var data = config[creature];
		// The choice is delegated to DropManager.GenerateDrop, which gets index-based accessors
		// for keys and weights. ElementAt walks the dictionary on every call.
		var chance = DropManager.GenerateDrop(data.Chances.Count, i=>data.Chances.ElementAt(i).Key, i=>data.Chances.ElementAt(i).Value);
		return chance;
	}
}
