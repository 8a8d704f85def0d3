/*
 * One configured part of a number, where only the properties its Type uses matter.
 */
namespace Talneren.Numerator.Core.Settings
{
    public class NumberPart
    {
        public NumberPartType Type { get; set; }
        public string Text { get; set; }
        public int Length { get; set; }
        public string Column { get; set; }
        public INumberStorage NumberStorage { get; set; }
    }
}
