using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class UnitReplics
{
	public enum ReplicType
    {
        HumanReload,
        HumanMelee,
        HumanShoot,
        HumanDead,
        HumanMeleeKill,

        HumanStartPVP,

        BanditReload,
        BanditMelee,
        BanditShoot,
        BanditDead,
        BanditMeleeKill,
        BanditYouShellNotPass,
        BanditTruckSpawner,

        SoldierCapSpecial,

        Radio,
    }

    public class ReplicInfo
    {
        public ReplicType Type { get; set; }
        public string Prefix { get; set; }
        public int Count { get; set; }
        public int Chance { get; set; }                   
    }

    private SortedList<ReplicType, ReplicInfo> infos;   
    private static UnitReplics instance = new UnitReplics();

    private UnitReplics()
    {
        this.infos = new SortedList<ReplicType, ReplicInfo>();

        AddInfo(new ReplicInfo() { Type = ReplicType.HumanStartPVP, Prefix = "replic.onStartPVP", Chance = GameController.Settings.Mode == GameController.Mode.PvP ? 1 : 0 });

        AddInfo(new ReplicInfo() { Type = ReplicType.HumanReload, Prefix = "replic.onreload", Chance = GameController.Settings.Mode == GameController.Mode.PvP ? 10 : 5 });
        AddInfo(new ReplicInfo() { Type = ReplicType.HumanMelee, Prefix = "replic.onmelee", Chance = GameController.Settings.Mode == GameController.Mode.PvP ? 4 : 2 });
        AddInfo(new ReplicInfo() { Type = ReplicType.HumanShoot, Prefix = "replic.aftershot", Chance = GameController.Settings.Mode == GameController.Mode.PvP ? 8 : 4 });
        AddInfo(new ReplicInfo() { Type = ReplicType.HumanDead, Prefix = "replic.ondead", Chance = GameController.Settings.Mode == GameController.Mode.PvP ? 4 : 2 });
        AddInfo(new ReplicInfo() { Type = ReplicType.HumanMeleeKill, Prefix = "replic.onmeleekill", Chance = GameController.Settings.Mode == GameController.Mode.PvP ? 6 : 3 });
        
        AddInfo(new ReplicInfo() { Type = ReplicType.BanditReload, Prefix = "replic.b.onreload", Chance = 7 });
        AddInfo(new ReplicInfo() { Type = ReplicType.BanditMelee, Prefix = "replic.b.onmelee", Chance = 4 });        
        AddInfo(new ReplicInfo() { Type = ReplicType.BanditShoot, Prefix = "replic.b.aftershot", Chance = 7 });        
        AddInfo(new ReplicInfo() { Type = ReplicType.BanditDead, Prefix = "replic.b.ondead", Chance = 12 });
        AddInfo(new ReplicInfo() { Type = ReplicType.BanditMeleeKill, Prefix = "replic.b.onmeleekill", Chance = 4 });
        AddInfo(new ReplicInfo() { Type = ReplicType.BanditYouShellNotPass, Prefix = "replic.b.youShallNotPass", Chance = 100 });
        AddInfo(new ReplicInfo() { Type = ReplicType.BanditTruckSpawner, Prefix = "replic.b.truckSpawner", Chance = 100 });

	    AddInfo(new ReplicInfo { Type = ReplicType.SoldierCapSpecial, Prefix = "replic.h.soldierCap.special", Chance = 100 });

	    AddInfo(new ReplicInfo { Type = ReplicType.Radio, Prefix = "replic.radio", Chance = 100 });
    }

    public static UnitReplics Instance
    {
        get
        {
            return instance;
        }
    }

    public SortedList<ReplicType, ReplicInfo> Infos
    {
        get
        {
            return this.infos;
        }
    }

    public void Init()
    {        
    }
  
    private void AddInfo(ReplicInfo info)
    {
        var p = info.Prefix; var i = 0;
        for (; LocalizationManager.Instance.Contains(p + i); i++)
            ;
        info.Count = i;

        this.infos.Add(info.Type, info);
    }

    public string GetReplic(ReplicType type)
    {
        var info = this.infos[type];

        if (info.Chance <= UnityEngine.Random.Range(0, 100))
            return null;

        if (info.Count == 0)
        {
            UnityEngine.Debug.LogWarning("Replic not found: " + type);
            return null;
        }

        var index = UnityEngine.Random.Range(0, info.Count);
        var replic = LocalizationManager.Instance.Get(info.Prefix + index);

        return replic;
    }
    public string GetReplic(ReplicType type, int index)
    {
#if UNITY_EDITOR        
        var info = this.infos[type];
        if (index >= info.Count)
            UnityEngine.Debug.LogError("replic not exists (type/index/count): " + type + '/' + index + '/' + info.Count);
#endif
        
        return LocalizationManager.Instance.Get(this.infos[type].Prefix + index);
    }
}
