using System.Collections.Generic;

// Reads a discount sequence from the config.
public interface IConfigLoader
{
	Discount.ISequence Load(Dictionary<string, object> dict, Discount.Sequence sequence);
}
