using System;
using System.IO;
using DesertWars;
using DesertWars.GameSparksIntergration;
using DraviBex.SharedLogic.Modules;
using DraviBex.SharedLogicBase;
using S;
using Xunit;

// SharedLogicSettings.IsDebug is static: the tests that set it must not run beside the others.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DesertWars.SharedLogic.Tests
{
    /// <summary>
    /// Joins the logic as the host does: the shipped definitions, a saved state and the store stand-in.
    /// </summary>
    internal static class Game
    {
        public static readonly DateTime T0 = new DateTime(2026, 12, 14, 10, 0, 0);

        public static SharedLogicCore Start(byte[] savedState = null, GameSparksIapValidator validator = null, Action<DesertWarsDefinitions> change = null)
        {
            var definitions = DesertWarsDefinitions.Load(Path.Combine(AppContext.BaseDirectory, "Definitions.json"));
            change?.Invoke(definitions);
            return new SharedLogicCore(definitions, savedState, validator ?? new GameSparksIapValidator());
        }

        public static MoneyModuleState Money(this SharedLogicCore core)
        {
            return core.GetModule<MoneyModule>().State;
        }

        public static object Battle(this SharedLogicCore core, DateTime time, bool victory, int kills = 0, bool isPremium = false)
        {
            var result = new BattleResult { GameMode = "TeamDeathmatch", Victory = victory, Destroyed = kills };
            return core.Process(new BattleResultsModule_RegisterResult { battleResult = result, isPremium = isPremium }, time);
        }
    }
}
