/*
 * Lists the three states an activity can be in, from to-do to completed.
 */
namespace Talneren.Approval
{
	public enum ActivityStatus
	{
		Todo,
		InWork,
		Completed
	}
}
