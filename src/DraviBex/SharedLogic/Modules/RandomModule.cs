using System;
using System.Collections.Generic;
using MessagePack;
using DraviBex.SharedLogicBase;

namespace DraviBex.SharedLogic.Modules
{
    [MessagePackObject]
    public class RandomModuleState
    {
        [Key(0)]
        public int Seed;
    }

    /// <summary>
    /// Draws from the seed kept in the state, so the client and the server draw the same numbers.
    /// </summary>
    public class RandomModule : SharedLogicModule<RandomModuleState>
    {
        public override void MakeDefaultState()
        {
            State = new RandomModuleState { Seed = new System.Random().Next() };
        }

        /// <summary>
        /// A double in [0, 1); moves the seed on.
        /// </summary>
        internal double Random()
        {
            State.Seed = (int)((State.Seed * 1103515245L + 12345) % 2147483648L);
            return State.Seed / 2147483648.0;
        }

        /// <summary>
        /// Max is excluded.
        /// </summary>
        internal int RandomInt(int min, int max)
        {
            return min + (int)(Random() * (max - min));
        }

        internal T ChooseByRandom<T>(IEnumerable<T> items, Func<T, int> weight)
        {
            return items.ChooseByPredefinedRandom(weight, Random());
        }
    }
}
