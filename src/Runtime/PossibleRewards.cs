/*
 * Holds a reward table read from config keys and draws reward entries from it through pluggable
 * strategies. Init sets the load mode and an empty list, LoadItems fills it, and GenerateList runs
 * the assigned IGenerator as Prepare, then one Next per requested entry, then Complete. Resolve
 * then hands the picked entries to the assigned IResolver to turn them into QuestReward objects.
 * HaveGuaranteed is set while loading and checked by both built-in generators, which reject such
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public partial class PossibleRewards: CommonReader
{
    public enum LoadMode {
        None,
        SimpleList,
        RewardWeightColumns
    }

    /// <summary>
    /// The reward is cloned when stored and again on every read of Reward, so callers can change
    /// what they get without touching the table.
    /// </summary>
    public class ConfigData {    
        public ConfigData(int id, QuestReward reward, int weight, bool guaranteed) {
            this.ID = id;
            this.Reward = reward.Clone();
            this.Weight = weight;
            this.Guaranteed = guaranteed;
        }
        public int ID { get; private set; }
        private QuestReward reward;
        public QuestReward Reward {
            get { return reward.Clone(); }
            private set { reward = value; }
        }
        public int Weight { get; private set; }
        public bool Guaranteed { get; private set; }
    }

    public class SimpleResolver: IResolver
    {
        public bool ExcludeItems { get; set; }
        /// <summary>
        /// Each Reward read is already a fresh clone, so resolving it in place leaves the config
        /// entry unchanged. The list of rewards resolved so far is passed to QuestReward.Resolve
        /// only when ExcludeItems is set or the reward has nonzero RandomPaints; otherwise null is
        /// passed.
        /// </summary>
        public List<QuestReward> Resolve(List<ConfigData> configData, DropManager.RandomSeed seed) {
            List<QuestReward> rewards = configData.Select(c => c.Reward).ToList();
            List<QuestReward> resolved = new List<QuestReward>(rewards.Count);
            foreach (var reward in rewards) {
                if (ExcludeItems || reward.RandomPaints != 0)
                    reward.Resolve(seed, resolved);
                else
                    reward.Resolve(seed, null);
                resolved.Add(reward);
            }
            return resolved;
        }
    }

    /// <summary>
    /// Draws from the full table on every Next without removing anything, so one GenerateList call
    /// can return the same entry more than once.
    /// </summary>
    public class SimpleRewardGenerator: IGenerator
    {
        DropManager.RandomSeed seed;
        public SimpleRewardGenerator() {}
        public void Prepare(PossibleRewards rewards, DropManager.RandomSeed seed, int maxCount) {
            if (rewards.HaveGuaranteed)
                throw new Exception("Generator does not support guaranteed rewards");
            this.seed = seed;
        }
        /// <summary>
        /// Passes each entry's Weight and the seed kept by Prepare to DropManager.GenerateBySeed,
        /// which returns the chosen ConfigData directly.
        /// </summary>
        public ConfigData Next(PossibleRewards rewards) {
            return DropManager.Instance.GenerateBySeed(rewards.Count,
                    (i) => rewards.RewardAt(i),
                    (i) => rewards.RewardAt(i).Weight, seed
                );
        }
        public void Complete(PossibleRewards rewards) {
            seed = DropManager.RandomSeed.None;
        }
    }

    /// <summary>
    /// Draws from a private copy of the table and removes each pick, so one GenerateList call never
    /// repeats an entry.
    /// </summary>
    public class StashRewardGenerator: IGenerator
    {
        private List<ConfigData> rewardsStash;
        private DropManager.RandomSeed seed;
        public StashRewardGenerator() {}
        public void Prepare(PossibleRewards rewards, DropManager.RandomSeed seed, int maxCount) {
            if (rewards.HaveGuaranteed)
                throw new Exception("Generator does not support guaranteed rewards");
            rewardsStash = new List<ConfigData>(rewards.Data);
            this.seed = seed;
        }
        /// <summary>
        /// Next throws when called without Prepare or after Complete, and also once more entries
        /// are requested than the table holds. For example, asking for 4 entries from a 3-entry
        /// table throws on the fourth call.
        /// </summary>
        public ConfigData Next(PossibleRewards rewards) {
            if (rewardsStash == null)
                throw new Exception(DebugUtils.Trace("Stash is null"));
            if (rewardsStash.Count == 0)
                throw new Exception(DebugUtils.Trace("Stash is empty"));
            var index = DropManager.Instance.GenerateBySeed(rewardsStash.Count,
                    (i) => i,
                    (i) => rewardsStash[i].Weight, seed
                );
            var ret = rewardsStash[index];
            rewardsStash.RemoveAt(index);
            return ret;
        }
        public void Complete(PossibleRewards rewards) {
            rewardsStash = null;
            seed = DropManager.RandomSeed.None;
        }
    }


    public IEnumerable<ConfigData> Data { get { return data; } }
    public IEnumerable<QuestReward> QuestRewardsClone { get { return data.Select(c => c.Reward.Clone()); } }
    public int Count { get { return data.Count; } }
    public bool HaveGuaranteed { get; private set; }
    public IGenerator Generator { get; set; }
    public IResolver Resolver { get; set; }
    List<ConfigData> data;
    /// <summary>
    /// Exposed only while GenerateList is running and set back to null when it returns.
    /// </summary>
    public List<ConfigData> InternalTempStash { get; private set; }
    LoadMode loadMode;

    public PossibleRewards(string itemPrefix): base(itemPrefix) {
    }

    /// <summary>
    /// Must be called before LoadItems, which adds to the list created here.
    /// </summary>
    public void Init(LoadMode loadMode) {
        data = new List<ConfigData>();
        this.loadMode = loadMode;
    }

    public ConfigData RewardAt(int index) {
        return data[index];
    }

    /// <summary>
    /// Keys are numbered from 1, since index is raised before use. With prefix "R", it reads "R_1",
    /// "R_2" and so on, and stops at the first missing key; if "R_3" is absent, two entries with
    /// IDs 1 and 2 are loaded. LoadMode.None reaches the default case and throws on the first pass.
    /// </summary>
    public override bool LoadItems(Dictionary<string, object> dict) {
        int index = 0;
        do {
            index++;
            switch (loadMode) {
            case LoadMode.RewardWeightColumns:
                {
                    var row = GetValues(dict, string.Format("{0}_{1}", ItemPrefix, index), false);
                    if (row == null)
                        return true;
                    object weight;
                    // A row without Weight counts as weight 1, and a row without Guaranteed counts
                    // as not guaranteed.
                    if (!row.TryGetValue("Weight", out weight))
                        weight = 1;
                    object guaranteed;
                    if (!row.TryGetValue("Guaranteed", out guaranteed))
                        guaranteed = false;
                    PushData(index, row["Reward"], weight, guaranteed);
                }
                break;
            
            case LoadMode.SimpleList:
                {
                    var item = GetValue(dict, string.Format("{0}_{1}", ItemPrefix, index), null, false);
                    if (item == null)
                        return true;
                    PushData(index, item, 1, false);
                }
                break;

            default:
                throw new Exception(string.Format("Unexpected load mode: {0}", loadMode));                
            }
        } while (true);
    }

    /// <summary>
    /// Every value is turned into a string before parsing, so a weight that is not an integer makes
    /// Convert.ToInt32 throw. HaveGuaranteed stays set until ClearLoadedItems runs.
    /// </summary>
    void PushData(int id, object reward, object weight, object guaranteed) {
        var configData = new ConfigData(id, QuestReward.Parse(reward.ToString(), null), 
            Convert.ToInt32(weight.ToString()), 
            Convert.ToBoolean(guaranteed.ToString())
        );

        if (configData.Guaranteed)
            HaveGuaranteed = true;

        data.Add(configData);
    }

    public override void ClearLoadedItems ()
    {
        HaveGuaranteed = false;
        data.Clear();
    }

    /// <summary>
    /// First throws if the generator returned null, because the list is then empty.
    /// </summary>
    public ConfigData GenerateOne(DropManager.RandomSeed seed) {
        var generated = GenerateList(1, seed);
        return generated.First();
    }

    public List<ConfigData> GenerateList(int count, DropManager.RandomSeed seed) {
        InternalTempStash = new List<ConfigData>();
        Generator.Prepare(this, seed, count);
        for (int i = 0; i < count; ++i) {
            var config = Generator.Next(this);
            // Null results are dropped, so the returned list can be shorter than count.
            if (config != null) {
                InternalTempStash.Add(config);
            }
        }
        Generator.Complete(this);
        var result = InternalTempStash;
        InternalTempStash = null;
        return result;
    }

    public List<QuestReward> Resolve(List<ConfigData> configData, DropManager.RandomSeed seed) {
        return Resolver.Resolve(configData, seed);
    }
}
