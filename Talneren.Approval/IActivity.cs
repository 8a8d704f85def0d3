/*
 * Task given to a person for one approval element; on an answer the engine reads its owner and its
 * element.
 */
namespace Talneren.Approval
{
    public interface IActivity : IEntity
    {
        IApprovalElement ApprovalElement { get; }
        IDocument Document { get; }
        IContact Owner { get; }
        string Result { get; }
    }
}
