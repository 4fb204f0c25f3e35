/*
 * Next must follow Prepare, which splits the configs into the guaranteed queue and the weighted
 * pool and stores the seed; Complete clears all three.
 */
using System.Collections.Generic;
using System.Linq;

// Fills a shop box: its guaranteed rewards first, then rewards drawn by weight from the rest.
public class PackRewardsGenerator : PossibleRewards.IGenerator
{
    private Queue<PossibleRewards.ConfigData> guaranteed;
    private List<PossibleRewards.ConfigData> random;
    private DropManager.RandomSeed seed;

    public void Prepare(PossibleRewards rewards, DropManager.RandomSeed seed, int maxCount)
    {
        // Only the first maxCount guaranteed configs are queued, e.g. three with maxCount 2 queue
        // the first two; the pool takes every non-guaranteed one.
        guaranteed = new Queue<PossibleRewards.ConfigData>(rewards.Data.Where(r => r.Guaranteed).Take(maxCount));
        random = rewards.Data.Where(r => !r.Guaranteed).ToList();
        this.seed = seed;
    }

    public PossibleRewards.ConfigData Next(PossibleRewards rewards)
    {
        if (guaranteed.Count > 0)
        {
            return guaranteed.Dequeue();
        }

        if (random.Count == 0)
        {
            return null;
        }

        // The pool is not shrunk, so the same reward can be drawn again.
        return DropManager.Instance.GenerateBySeed(random.Count, i => random[i], i => random[i].Weight, seed);
    }

    public void Complete(PossibleRewards rewards)
    {
        guaranteed = null;
        random = null;
        seed = DropManager.RandomSeed.None;
    }
}
