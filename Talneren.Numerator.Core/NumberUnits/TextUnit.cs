/*
 * Passes literal or column text through unchanged as one part of a number.
 */
namespace Talneren.Numerator.Core.NumberUnits
{
    public class TextUnit : INumberUnit
    {
        private readonly string _text;

        public TextUnit(string text)
        {
            _text = text;
        }

        public string GetValue()
        {
            return _text;
        }
    }
}
