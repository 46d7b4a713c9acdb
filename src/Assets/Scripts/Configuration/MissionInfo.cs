/*
 * Holds the configured values of one mission, such as its set, coin and XP amounts, zombie waves,
 * scenery names and unlock stars, plus data for an extra car, and turns the coin and XP amounts
 * into a reward for a won mission.
 */
using UnityEngine;

public class MissionInfo
{
	        public int Id { get; set; }
	        public bool IsAdditional { get; set; }
	        public int SetId { get; set; }
	        public bool IsEvent { get; set; }
	        public uint HP { get; set; }
	        public string InBattleReward { get; set; }
	        public int WaterDropInterval { get; set; }
	        public int WaterPerDrop { get; set; }
	        public int FirstCoins { get; set; }
	        public int NextCoins { get; set; }
	        public int FirstXP { get; set; }
	        public int NextXP { get; set; }
	        public string Badges { get; set; }
	        public string RewardItems { get; set; }
	        public string UnlockedUnit { get; set; }
	        public string ZombieStartWave { get; set; }
	        public string ZombieMainWave { get; set; }
	        public int MissionTimeSeconds { get; set; }
	        public string ZombieFinalWave { get; set; }
	        public string SpawnUnderTheRoad { get; set; }
	        public string ForegroundName { get; set; }
	        public string BackgroundName { get; set; }
	        public string ZombieSpawnDensity { get; set; }
	        public int NoiseLevel { get; set; }
	        public string NoiseDeck { get; set; }
	        public int UnlockStars { get; set; }
	        public int MissionComplexity { get; set; }

	        /// <summary>
	        /// Returns the backing ExtraCar and creates a new one if the field is null. The field
	        /// is initialized when the object is built, so callers get an object whose settable
	        /// properties they can fill in place.
	        /// </summary>
	        public ExtraCar ExtraCarInfo
	        {
	            get
	            {
	                if (extraCarInfo == null)
	                {
	                    extraCarInfo = new ExtraCar();
	                }
	                return extraCarInfo;
	            }
	        }

	        public class ExtraCar
	        {
	            public Vector3 Position { get; set; }
	            public string Name { get; set; }
	            public string ExtraWave { get; set; }
	            public string ExtraReward { get; set; }
	        }

	        ExtraCar extraCarInfo = new ExtraCar();

	        /// <summary>
	        /// Picks the first-win or the repeat amount for both coins and XP. For example, with
	        /// FirstCoins 100 and NextCoins 20, a first win gives 100 coins and each later win
	        /// gives 20. Coins are the only currency this method sets.
	        /// </summary>
	        public QuestReward GetReward(bool isFirstWin)
	        {
	            return new QuestReward()
	            {
	                Currencies =
	                {
	                    [InGameCurrencies.Coins] = isFirstWin ? FirstCoins : NextCoins,
	                },
	                XP = isFirstWin ? FirstXP : NextXP
	            };
	        }
	    }
