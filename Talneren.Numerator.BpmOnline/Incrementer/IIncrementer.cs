/*
 * Computes a counter's next value from its current value and last write time.
 */
using System;

namespace Talneren.Numerator.BpmOnline.Incrementer
{
    public interface IIncrementer
    {
        int GetNextNumber(int currentNumber, DateTime lastUpdate);
    }
}
