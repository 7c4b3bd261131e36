/*
 * Counts kills, deaths and the current win streak; each call changes one counter and none
 * schedules an action.
 */
using MessagePack;
using DraviBex.SharedLogicBase;

namespace DraviBex.SharedLogic.Modules
{
    [MessagePackObject]
    public class GameStatisticsModuleState
    {
        [Key(0)]
        public int Kills;

        [Key(1)]
        public int Deaths;

        [Key(2)]
        public int WinStreak;
    }

    public class GameStatisticsModule : SharedLogicModule<GameStatisticsModuleState>
    {
        internal void AddKill()
        {
            State.Kills++;
        }

        internal void AddDeath()
        {
            State.Deaths++;
        }

        internal void ContinueWinStreak()
        {
            State.WinStreak++;
        }

        /// <summary>
        /// Only the streak goes back to zero; nothing here lowers Kills or Deaths.
        /// </summary>
        internal void ResetWinStreak()
        {
            State.WinStreak = 0;
        }
    }
}
