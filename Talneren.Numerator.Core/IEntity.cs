/*
 * Contract for a record whose column display values can be placed into generated numbers.
 */
namespace Talneren.Numerator.Core
{
    public interface IEntity
    {
        object Get<T>(string column);
        string GetDisplayColumnValue(string column);
    }
}
