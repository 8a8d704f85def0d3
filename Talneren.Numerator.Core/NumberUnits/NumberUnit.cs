/*
 * Formats an integer, zero-padded to a minimum width when a nonzero length is given.
 */
namespace Talneren.Numerator.Core.NumberUnits
{
    public class NumberUnit : INumberUnit
    {
        private readonly int _number;
        private readonly int _length;

        public NumberUnit(int number, int length)
        {
            _number = number;
            _length = length;
        }

        public string GetValue()
        {
            if (_length == 0)
            {
                return _number.ToString();
            }
            else
            {
                // A pattern of length zeros pads to at least that width: 42 with length 5 gives
                // "00042", while wider numbers are not cut.
                return _number.ToString(new string('0', _length));
            }
        }
    }
}
