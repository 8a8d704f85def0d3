/*
 * Directed edge from one route node to another.
 */
namespace Talneren.Approval
{
    public interface ITransition
    {
        INode Start { get; }
        INode End { get; }
    }
}
