/*
 * A step of an approval route that is both a stored entity and a graph node. The engine sets its
 * Status, Contact, Comment, FactDate and Deadline, the last being Duration hours after start, and
 * persists each change through Save.
 */
using System;

namespace Talneren.Approval
{
	public interface IApprovalElement : IEntity, INode
	{
		int Index { get; }

		IContact Contact { get; set; }

		IContact Substituted { get; set; }

		IGroup Group { get; }

		Guid ActivityCategoryId { get; }

		IRole Role { get; }

		int Duration { get; }

		int Cycle { get; set; }

		string Title { get; }

		bool IsTemplateRoute { get; set; }

		ApprovalStatus Status { get; set; }

		ElementType ElementType { get; set; }

		string Comment { get; set; }

		DateTime Deadline { get; set; }

		DateTime FactDate { get; set; }

		bool IsProcess { get; set; }
		
		Guid ProcessUId { get; set; }

		bool WaitAllBeforeStop { get; set; }

		void Save();

		void Delete();
	}
}
