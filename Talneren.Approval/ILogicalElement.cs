/*
 * Marker for join nodes; a step whose first output reaches one is treated as parallel.
 */
namespace Talneren.Approval
{
	public interface ILogicalElement : INode
	{
	}
}
