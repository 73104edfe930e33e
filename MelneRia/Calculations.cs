using System;

namespace MelneRia
{
    public static class Calculations
    {
        /// <summary>
        /// Rounds to the nearest multiple of divisibility, halves away from zero: 124 by 5 gives
        /// 125, 122 gives 120. A divisibility of 0 or less returns the value unchanged.
        /// </summary>
        public static double RoundDivisibility(double value, int divisibility)
        {
            if (divisibility <= 0)
                return value;
            return Math.Round(value / divisibility, MidpointRounding.AwayFromZero) * divisibility;
        }
    }
}
