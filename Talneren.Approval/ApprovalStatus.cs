/*
 * Statuses an approval element moves through, with positive and negative outcomes paired per
 * element type.
 */
namespace Talneren.Approval
{
	public enum ApprovalStatus
	{
		NotStarted,
		InProcess,
		Approved,
		NotApproved,
		Postponed,
		Completed,
		NotCompleted,
		Familiarized,
		NotFamiliarized,
		Signed,
		NotSigned
	}
}
