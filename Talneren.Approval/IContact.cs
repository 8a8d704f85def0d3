namespace Talneren.Approval
{
    /// <summary>
    /// Person taking part in a route or owning a document or activity.
    /// </summary>
    public interface IContact : IEntity
    {
    }
}
