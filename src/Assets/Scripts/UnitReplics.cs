/*
 * A singleton table of chance-gated unit lines, keyed by event type. The constructor records for
 * each type a localization key prefix, a percent chance and the number of numbered keys that
 * exist. GetReplic rolls the chance, then returns a random line or null. The constructor queries
 * LocalizationManager, so localization must be ready when the instance is first created.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitReplics {
    private static UnitReplics instance = new UnitReplics();

    /// <summary>
    /// Holds one entry per ReplicType; all 13 members are added in the constructor. Indexing a type
    /// with no entry would throw.
    /// </summary>
    private SortedList<ReplicType, ReplicInfo> infos;

    public enum ReplicType {
        HumanReload,
        HumanMelee,
        HumanShoot,
        HumanDead,
        HumanMeleeKill,
        BanditReload,
        BanditMelee,
        BanditShoot,
        BanditDead,
        BanditMeleeKill,
        BanditYouShellNotPass,
        BanditTruckSpawner,
        SoldierCapSpecial,
    }

    private class ReplicInfo {
        public ReplicType Type { get; set; }

        public string Prefix { get; set; }

        /// <summary>
        /// Percent in 0..100. A value of 100 means the line is always chosen.
        /// </summary>
        public int Chance { get; set; }

        /// <summary>
        /// The number of consecutive keys prefix0, prefix1, … found in localization.
        /// </summary>
        public int Count { get; set; }
    }

    private UnitReplics() {
        this.infos = new SortedList<ReplicType, ReplicInfo>();

        this.AddInfo(new ReplicInfo {
            Type = ReplicType.HumanReload,
            Prefix = "replic.onreload",
            Chance = 5
        });

        this.AddInfo(new ReplicInfo {
            Type = ReplicType.HumanMelee,
            Prefix = "replic.onmelee",
            Chance = 2
        });

        this.AddInfo(new ReplicInfo {
            Type = ReplicType.HumanShoot,
            Prefix = "replic.aftershot",
            Chance = 4
        });

        this.AddInfo(new ReplicInfo {
            Type = ReplicType.HumanDead,
            Prefix = "replic.ondead",
            Chance = 2
        });

        this.AddInfo(new ReplicInfo {
            Type = ReplicType.HumanMeleeKill,
            Prefix = "replic.onmeleekill",
            Chance = 3
        });

        this.AddInfo(new ReplicInfo {
            Type = ReplicType.BanditReload,
            Prefix = "replic.b.onreload",
            Chance = 7
        });

        this.AddInfo(new ReplicInfo {
            Type = ReplicType.BanditMelee,
            Prefix = "replic.b.onmelee",
            Chance = 4
        });

        this.AddInfo(new ReplicInfo {
            Type = ReplicType.BanditShoot,
            Prefix = "replic.b.aftershot",
            Chance = 7
        });

        this.AddInfo(new ReplicInfo {
            Type = ReplicType.BanditDead,
            Prefix = "replic.b.ondead",
            Chance = 12
        });

        this.AddInfo(new ReplicInfo {
            Type = ReplicType.BanditMeleeKill,
            Prefix = "replic.b.onmeleekill",
            Chance = 4
        });

        this.AddInfo(new ReplicInfo {
            Type = ReplicType.BanditYouShellNotPass,
            Prefix = "replic.b.youShallNotPass",
            Chance = 100
        });

        this.AddInfo(new ReplicInfo {
            Type = ReplicType.BanditTruckSpawner,
            Prefix = "replic.b.truckSpawner",
            Chance = 100
        });

        this.AddInfo(new ReplicInfo {
            Type = ReplicType.SoldierCapSpecial,
            Prefix = "replic.h.soldierCap.special",
            Chance = 100
        });
    }

    public static UnitReplics Instance {
        get { return instance; }
    }

    /// <summary>
    /// Has no body. Calling it only makes sure the singleton has been created.
    /// </summary>
    public void Init() {
    }

    private void AddInfo(ReplicInfo info) {
        string prefix = info.Prefix;
        int count = 0;
        // Counting stops at the first missing index. With keys 0, 1 and 3, Count is 2 and key 3 is
        // never used.
        while (LocalizationManager.Instance.Contains(prefix + count)) {
            ++count;
        }

        info.Count = count;
        // SortedList.Add throws on a duplicate type, so each type may be registered once only.
        this.infos.Add(info.Type, info);
    }

    public string GetReplic(ReplicType type) {
        var info = this.infos[type];
        int roll = UnityEngine.Random.Range(0, 100);
        // The roll is 0..99, so Chance 5 passes only for rolls 0 to 4, which is 5%.
        if (info.Chance <= roll) {
            return null;
        }

        if (info.Count == 0) {
            Debug.LogWarning("Replic not found: " + type);
            return null;
        }

        // Picks uniformly among indices 0..Count-1 of the prefixed keys.
        int index = UnityEngine.Random.Range(0, info.Count);
        string replic = LocalizationManager.Instance.Get(info.Prefix + index);
        return replic;
    }
}
