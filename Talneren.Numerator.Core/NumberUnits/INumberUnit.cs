/*
 * One piece of a generated number, whose GetValue returns its text.
 */
namespace Talneren.Numerator.Core.NumberUnits
{
    public interface INumberUnit
    {
        string GetValue();

    }
}
