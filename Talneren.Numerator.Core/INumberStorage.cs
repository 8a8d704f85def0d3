/*
 * Source of sequence values: UnitsCreator uses each IncrementNumber result as one number part.
 */
namespace Talneren.Numerator.Core
{
    public interface INumberStorage
    {
        string Id { get; }

        int IncrementNumber();
    }
}
