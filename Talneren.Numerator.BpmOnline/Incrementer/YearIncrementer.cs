/*
 * Restarts the counter at 1 when its last write falls in an earlier UTC year than now, and
 * otherwise adds one.
 */
using System;

namespace Talneren.Numerator.BpmOnline.Incrementer
{
    public class YearIncrementer : IIncrementer
    {
        public int GetNextNumber(int currentNumber, DateTime lastUpdate)
        {
            if (lastUpdate.Year < DateTime.UtcNow.Year)
            {
                return 1;
            }

            return currentNumber + 1;
        }
    }
}
