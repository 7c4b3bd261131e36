/*
 * Wraps a few System.Math calls and adds a weighted pick driven by a caller-supplied number, so
 * the same number always picks the same item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraviBex.SharedLogicBase
{
    public static class LordaraMathf
    {
        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }

        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }

        public static float Clamp(float value, float min, float max)
        {
            return Math.Clamp(value, min, max);
        }

        public static int RoundToInt(float value)
        {
            // Math.Round sends halves to the even neighbour: 2.5 gives 2, 3.5 gives 4.
            return (int)Math.Round(value);
        }
    }

    public static class ChooseByPredefinedRandomExtension
    {
        /// <summary>
        /// Weighted pick: random in [0, 1) falls on one item's share of the total weight.
        /// </summary>
        public static T ChooseByPredefinedRandom<T>(this IEnumerable<T> items, Func<T, int> weight, double random)
        {
            var list = items.ToList();
            // With weights 1 and 3 and random 0.3, point is 1.2; subtracting 1 leaves 0.2,
            // subtracting 3 goes below 0, so the second item wins.
            double point = random * list.Sum(weight);
            foreach (var item in list)
            {
                point -= weight(item);
                if (point < 0)
                    return item;
            }
            // Reached when point never drops below zero, as with all weights 0; an empty list
            // throws here.
            return list.Last();
        }
    }
}
