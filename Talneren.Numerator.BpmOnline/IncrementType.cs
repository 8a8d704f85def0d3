/*
 * Lists increment modes; only the yearly mode is defined.
 */
namespace Talneren.Numerator.BpmOnline
{
    public enum IncrementType
    {
        Year = 0
    }
}
