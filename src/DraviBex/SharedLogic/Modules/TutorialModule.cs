/*
 * Stores tutorial progress as a raw step number plus one-way flags; properties expose the flags
 * read-only. Three setters are shared commands, and the others can only be called from code.
 * Migrate turns a Version 0 state, which has only StepId, into flags by step thresholds, then
 * marks Version 1 so it runs only once.
 */
using UnityDI;
using MessagePack;
using DraviBex.SharedLogicBase;

namespace DraviBex.SharedLogic.Modules
{
    #region State
    [MessagePackObject(false)]
    public class TutorialState
    {
        [Key(0)]
        public int StepId;

        [Key(1)]
        public bool TutorialMissionFinished;

        [Key(2)]
        public bool FirstBattleFinished;

        /// <summary>
        /// 0 marks a state written before the flags existed; Migrate raises it to 1.
        /// </summary>
        [Key(3)]
        public int Version;

        [Key(4)]
        public bool ChestOpened;

        [Key(5)]
        public bool ShotgunUnlocked;

        [Key(6)]
        public bool WentToBattleWithShotgun;

        [Key(7)]
        public bool LookedAtCareerGoals;
    }
    #endregion

    #region Module
    public class TutorialModule : SharedLogicModule<TutorialState>
    {
        [Dependency]
        MoneyModule _moneyModule;
        [Dependency]
        ChestSlotsModule _chestSlots;

        public TutorialModule()
        {
        }

        public bool TutorialMissionFinished { get { return State.TutorialMissionFinished; } }
        public bool FirstBattleFinished     { get { return State.FirstBattleFinished;     } }
        public bool ChestOpened             { get { return State.ChestOpened;             } }
        public bool ShotgunUnlocked         { get { return State.ShotgunUnlocked;         } }
        public bool WentToBattleWithShotgun { get { return State.WentToBattleWithShotgun; } }
        public bool LookedAtCareerGoals     { get { return State.LookedAtCareerGoals;     } }
        /// <summary>
        /// Only the setters tagged SharedCommand have matching S message classes; none of the
        /// setters ever clears a flag.
        /// </summary>
        [SharedCommand]
        internal void SetTutorialMissionFinished() { State.TutorialMissionFinished = true; }
        internal void SetFirstBattleFinished()     { State.FirstBattleFinished     = true; }
        internal void SetChestOpened()             { State.ChestOpened             = true; }
        internal void SetShotgunUnlocked()         { State.ShotgunUnlocked         = true; }
        [SharedCommand]
        internal void SetWentToBattleWithShotgun() { State.WentToBattleWithShotgun = true; }
        [SharedCommand]
        internal void SetLookedAtCareerGoals()     { State.LookedAtCareerGoals     = true; }

        internal override void Migrate()
        {
            // StepId 10, for example, sets ChestOpened (over 1) and ShotgunUnlocked (over 8) but
            // not WentToBattleWithShotgun (needs over 11) or LookedAtCareerGoals (needs over 12).
            // StepId itself is left as it was.
            if (State.Version == 0)
            {
                if (State.StepId > 1)
                    SetChestOpened();
                if (State.StepId > 8)
                    SetShotgunUnlocked();
                if (State.StepId > 11)
                    SetWentToBattleWithShotgun();
                if (State.StepId > 12)
                    SetLookedAtCareerGoals();

                // Set after the flags, so calling Migrate again skips the whole block.
                State.Version = 1;
            }
        }
    }
    #endregion
}

namespace S
{
    [MessagePack.MessagePackObject(false)]
    public class TutorialModule_SetTutorialMissionFinished
    {
    }

    [MessagePack.MessagePackObject(false)]
    public class TutorialModule_SetWentToBattleWithShotgun
    {
    }

    [MessagePack.MessagePackObject(false)]
    public class TutorialModule_SetLookedAtCareerGoals
    {
    }
}
