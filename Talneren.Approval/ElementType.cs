/*
 * Kinds of route step; each decides which positive and negative status the engine records.
 */
namespace Talneren.Approval
{
	public enum ElementType
	{
		Approval,
		ToDo,
		Reading,
		Signing
	}
}
