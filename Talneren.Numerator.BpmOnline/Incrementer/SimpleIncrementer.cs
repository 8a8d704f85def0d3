/*
 * Always advances the counter by one, whenever it was last written.
 */
using System;

namespace Talneren.Numerator.BpmOnline.Incrementer
{
    public class SimpleIncrementer : IIncrementer
    {
        public int GetNextNumber(int currentNumber, DateTime lastUpdate)
        {
            return currentNumber + 1;
        }
    }
}
