using MessagePack;

namespace S
{
    [MessagePackObject(false)]
    public class BattleResult
    {
        [Key(0)]
        public string GameMode;
        [Key(1)]
        public bool Victory;
        [Key(2)]
        public bool FirstVictory;
        [Key(3)]
        public int Destroyed;
        [Key(4)]
        public int Deaths;
        [Key(5)]
        public int Collected;
        [Key(6)]
        public int BoxesSmashed;
        [Key(7)]
        public int EnemyTeamKills;
        [Key(8)]
        public int KillUnderBonus;
        [Key(9)]
        public int RamKills;
        [Key(10)]
        public int FlightDamages;
        [Key(11)]
        public bool MostKills;
        [Key(12)]
        public bool MostPickups;
        [Key(13)]
        public bool MVP;

        /// <summary>
        /// Shallow copy. Every field is a string, an int or a bool, so the copy shares nothing mutable.
        /// </summary>
        public BattleResult Copy()
        {
            return this.MemberwiseClone() as BattleResult;
        }
    }
}
