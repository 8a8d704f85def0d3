namespace Talneren.Approval
{
    /// <summary>
    /// Role whose members an approval element may be given to.
    /// </summary>
    public interface IRole : IEntity
    {
    }
}
