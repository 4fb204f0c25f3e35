/*
 * Declares the two strategies PossibleRewards uses: a generator called as Prepare, then Next for
 * each pick, then Complete, and a resolver.
 */
using System.Collections.Generic;

public partial class PossibleRewards
{
    public interface IGenerator
    {
        void Prepare(PossibleRewards rewards, DropManager.RandomSeed seed, int maxCount);
        ConfigData Next(PossibleRewards rewards);
        void Complete(PossibleRewards rewards);
    }

    public interface IResolver
    {
        List<QuestReward> Resolve(List<ConfigData> configData, DropManager.RandomSeed seed);
    }
}
