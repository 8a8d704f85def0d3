/*
 * Kinds of number parts that UnitsCreator turns into formatting units.
 */
namespace Talneren.Numerator.Core.Settings
{
    public enum NumberPartType
    {
        Text,
        Year4,
        Year2,
        Month2,
        DayOfMonth2,
        SequenceNumber,
        ColumnValue,
        /// <summary>
        /// Handled the same as SequenceNumber by UnitsCreator.
        /// </summary>
        SequenceNumberByColumn
    }
}
