namespace Talneren.Approval
{
    /// <summary>
    /// Group of participants an approval element may be given to.
    /// </summary>
    public interface IGroup : IEntity
    {
    }
}
