/*
 * One barricade level record, filled once from a config dictionary and read-only afterwards.
 */
using System.Collections.Generic;

class WeeklyEventBarricadeLevel
{
    public int Level { get; private set; }

    public string Reward { get; private set; }

    public int BanditBillCooldown { get; private set; }

    public string Wave { get; private set; }

    public int BaseHP { get; private set; }

    public int BanditBillDamage { get; private set; }

    public int BanditBillShootingDuration { get; private set; }

    /// <summary>
    /// Every key must be present, or the indexer throws KeyNotFoundException. Numbers go through
    /// Convert.ToInt32, and the Wave property reads the "MainWave" key.
    /// </summary>
    public static WeeklyEventBarricadeLevel Parse(Dictionary<string, object> dict)
    {
        return new WeeklyEventBarricadeLevel()
        {
            BaseHP = System.Convert.ToInt32(dict["BaseHP"]),
            BanditBillCooldown = System.Convert.ToInt32(dict["BanditBillCooldown"]),
            Level = System.Convert.ToInt32(dict["Level"]),
            Reward = dict["Reward"].ToString(),
            Wave = dict["MainWave"].ToString(),
            BanditBillDamage = System.Convert.ToInt32(dict["BanditBillDamage"]),
            BanditBillShootingDuration = System.Convert.ToInt32(dict["BanditBillShootingDuration"]),
        };
    }
}
