/*
 * Runs a document's approval over a graph of start, action, logical and end nodes. StartFrom
 * resets the document and launches the first steps. Each later Approve or NotApprove records one
 * person's answer on its element. It then waits, moves on to the next steps, approves the
 * document, or sends it back for rework. Parallel branches meet at a logical node, and checks on
 * that node's inputs decide when a branch group is finished. The shared document's Status and
 * IsApproved are changed in place, while tasks, history and messages go through the injected
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BPMSoft.Core.Entities;

namespace Talneren.Approval
{
	public class ApprovalEngine : IApprovalEngine
	{
		private readonly IDocument _document;
		private readonly IActivityFactory _activityFactory;
		private readonly IApprovalHistoryUtils _approvalHistoryUtils;
		private readonly ISocialUtils _socialUtils;

		public ApprovalEngine(IDocument document, IActivityFactory activityFactory,
			IApprovalHistoryUtils approvalHistoryUtils, ISocialUtils socialUtils)
		{
			_document = document;
			_activityFactory = activityFactory;
			_approvalHistoryUtils = approvalHistoryUtils;
			_socialUtils = socialUtils;
		}

		public ICollection<Entity> StartFrom(INode node, bool isProcess = false, bool useApprovedElementOnRouteRestart = false)
		{
			ICollection<Entity> result = new List<Entity>();
			// Approval state is cleared and the cycle renewed before anything starts, so this also
			// happens when the node is neither a start nor an action and nothing is launched.
			_document.ResetApproveState();
			_approvalHistoryUtils.UpdateApprovalElementsCycle(_document);

			if (node.Type == NodeType.Start)
			{
				// A start node with no outputs leaves the document status unchanged and returns an
				// empty list.
				if (node.Outputs.Count > 0)
				{
					// Each Action output is started, and result gathers the activities of all of them.
					foreach (ITransition transition in node.Outputs)
					{
						if (transition.End.Type == NodeType.Action)
						{
							IApprovalElement approvalElement = (IApprovalElement)transition.End;
							result = result.Concat(StartApprovalForElement(approvalElement, isProcess)).ToList();
						}
					}
					_document.Status = DocumentStatus.Approval;
				}
			}
			else if (node.Type == NodeType.Action)
			{
				IApprovalElement approvalElement = (IApprovalElement)node;
				// A restart on a parallel step also relaunches its sibling branches, not only this
				// step.
				if (IsParallel(approvalElement))
				{
					result = StartParallelApprove(approvalElement, useApprovedElementOnRouteRestart);
				}
				else
				{
					result = StartApprovalForElement(approvalElement, isProcess);
				}
				_document.Status = DocumentStatus.Approval;
			}

			return result;
		}

		private ICollection<Entity> StartParallelApprove(IApprovalElement element, bool useApprovedElementOnRouteRestart)
		{
			ICollection<Entity> result = new List<Entity>();
			try
			{
				// Siblings are all nodes reached from this element's first predecessor; for a
				// start node A with outputs B and C, restarting C finds both B and C.
				List<INode> outputNodes = element.Inputs[0].Start.Outputs.Select(x => x.End).ToList();
				foreach (INode node in outputNodes)
				{
					if (node.Type != NodeType.Action)
					{
						continue;
					}

					// With the flag set, every Action sibling starts again, including those
					// already approved.
					if (useApprovedElementOnRouteRestart)
					{
						var approvalStartElement = (IApprovalElement)node;
						result = result.Concat(StartApprovalForElement(approvalStartElement)).ToList();
						continue;
					}

					// Otherwise, siblings that already hold a positive outcome are kept and only
					// the rest are relaunched.
					switch (((IApprovalElement)node).Status)
					{
						case ApprovalStatus.Approved:
						case ApprovalStatus.Completed:
						case ApprovalStatus.Familiarized:
						case ApprovalStatus.Signed:
							continue;
						default:
							var approvalElement = (IApprovalElement)node;
							result = result.Concat(StartApprovalForElement(approvalElement)).ToList();
							break;
					}
				}
			}
			catch when (element.Inputs.Count == 0)
			{
				// Reached only when something above throws and the element has no inputs; then
				// only this element is started.
				result = StartApprovalForElement(element);
			}
			return result;
		}

		private ICollection<Entity> StartApprovalForElement(IApprovalElement element, bool isProcces = false)
		{
			// When a rejected step restarts, every Action step upstream is deleted, and the
			// siblings sharing its first predecessor are marked as no longer template routes.
			if (element.Status == ApprovalStatus.NotApproved)
			{
				DeletePrevElements(element);
				foreach (ITransition item in element.Inputs[0].Start.Outputs)
				{
					// item.Start is always that same predecessor, so this marks all siblings,
					// element included, or none when the predecessor is a start node.
					if (!(item.Start is StartNode))
					{
						IApprovalElement approvalElement = (IApprovalElement)item.End;
						approvalElement.IsTemplateRoute = false;
						approvalElement.Save();
					}
				}
			}
			// The deadline is Duration hours from now in UTC; for example, Duration 24 started at
			// 10:00 gives 10:00 the next day.
			element.Deadline = DateTime.UtcNow.AddHours(element.Duration);
			element.Status = ApprovalStatus.InProcess;
			element.Comment = " ";
			element.Save();

			return _activityFactory.CreateRouteActivities(element, isProcces);
		}

		private void DeletePrevElements(INode element)
		{
			// Walks every path back toward the start and deletes each Action step it meets; start
			// and logical nodes are passed through but not deleted.
			foreach (ITransition input in element.Inputs)
			{
				if (input.Start.Type == NodeType.Action)
				{
					IApprovalElement approvalElement = (IApprovalElement)input.Start;
					approvalElement.Delete();
				}

				DeletePrevElements(input.Start);
			}
		}

		private void ApproveDocument(IApprovalElement element)
		{
			// On full approval the status becomes None, the approved flag is set, and the route is
			// moved, not copied, into history for the current cycle.
			_document.Status = DocumentStatus.None;
			_document.IsApproved = true;
			int cycle = _approvalHistoryUtils.GetCurrentCycle(_document);
			_approvalHistoryUtils.MoveApprovalElementsToHistory(cycle, _document, element);
		}

		private static ApprovalStatus GetPositiveApprovalStatus(ElementType elementType)
		{
			switch (elementType)
			{
				case ElementType.ToDo:
					return ApprovalStatus.Completed;
				case ElementType.Reading:
					return ApprovalStatus.Familiarized;
				case ElementType.Signing:
					return ApprovalStatus.Signed;
				default:
					return ApprovalStatus.Approved;
			}
		}

		private static ApprovalStatus GetNegativeApprovalStatus(ElementType elementType)
		{
			switch (elementType)
			{
				case ElementType.ToDo:
					return ApprovalStatus.NotCompleted;
				case ElementType.Reading:
					return ApprovalStatus.NotFamiliarized;
				case ElementType.Signing:
					return ApprovalStatus.NotSigned;
				default:
					return ApprovalStatus.NotApproved;
			}
		}

		public void Approve(IActivity activity, string comment)
		{
			IApprovalElement element = activity.ApprovalElement;
			element.Status = GetPositiveApprovalStatus(element.ElementType);
			element.Contact = activity.Owner;
			element.Comment = comment;
			element.FactDate = DateTime.UtcNow;
			element.Save();

			// Only steps with a group or role assigned have group tasks to cancel; a step with
			// neither skips this.
			if (element.Group.Id != System.Guid.Empty || element.Role.Id != System.Guid.Empty)
			{
				_approvalHistoryUtils.CancelGroupActivities(activity.Id, element.Id);
			}

			if (!string.IsNullOrEmpty(comment))
			{
				// The comment is HTML-encoded before it follows the fixed markup, so its text
				// shows literally in the message.
				_socialUtils.AddMessage("<p>Согласовано с комментарием:</p>" + System.Net.WebUtility.HtmlEncode(comment), _document, element.Contact.Id);
			}

			// A waiting step acts only when its branch group settles. A rejection with no sibling
			// still in process ends in final rejection, and all-positive inputs move on. Any other
			// mix does nothing yet.
			if (element.WaitAllBeforeStop)
			{
				// The first output of a waiting step is cast to a logical node, so any other node
				// type there makes the cast throw.
				ILogicalElement logicalBottom = (ILogicalElement)element.Outputs[0].End;
				if (HasAnyElementNotApproved(logicalBottom) && IsAllParallelDone(logicalBottom))
				{
					FinalNotApprove(element, comment);
				}
				else if (IsAllParallelApproved(logicalBottom))
				{
					if (IsLastElement(element))
					{
						ApproveDocument(element);
					}
					else
					{
						ContinueToNextElement(element);
					}
				}
			}
			else
			{
				// A step with no outputs records its answer and stops there.
				if (element.Outputs.Count > 0)
				{
					if (IsLastElement(element))
					{
						ApproveDocument(element);
					}
					else
					{
						ContinueToNextElement(element);
					}
				}
			}
		}

		private void ContinueToNextElement(IApprovalElement element)
		{
			foreach (ITransition transition in element.Outputs)
			{
				// The next Action steps start at once, and the tasks they create are not returned.
				if (transition.End.Type == NodeType.Action)
				{
					IApprovalElement approvalElement = (IApprovalElement)transition.End;
					StartApprovalForElement(approvalElement);
				}
				else if (transition.End.Type == NodeType.Logical)
				{
					ILogicalElement logicalElement = (ILogicalElement)transition.End;
					// A join is passed only when every Action input holds a positive outcome, so
					// the last parallel approver is the one that moves the route on.
					if (IsAllParallelApproved(logicalElement))
					{
						foreach (ITransition logicalOutput in logicalElement.Outputs)
						{
							if (logicalOutput.End.Type == NodeType.Action)
							{
								IApprovalElement approvalElement = (IApprovalElement)logicalOutput.End;
								StartApprovalForElement(approvalElement);
							}
							else if (logicalOutput.End.Type == NodeType.End)
							{
								// A join that leads to an end node approves the document, with the
								// current element passed on to history.
								ApproveDocument(element);
							}
						}
					}
				}
			}
		}

		private bool IsAllParallelApproved(ILogicalElement node)
		{
			// Non-Action inputs are ignored, and a join with no Action inputs counts as all
			// approved.
			foreach (ITransition transition in node.Inputs)
			{
				if (transition.Start.Type == NodeType.Action)
				{
					IApprovalElement approvalElement = (IApprovalElement)transition.Start;
					if (approvalElement.Status != ApprovalStatus.Approved && approvalElement.Status != ApprovalStatus.Familiarized && approvalElement.Status != ApprovalStatus.Completed
						&& approvalElement.Status != ApprovalStatus.Signed)
					{
						return false;
					}
				}
			}

			return true;
		}

		private bool IsAllParallelDone(ILogicalElement node)
		{
			foreach (ITransition transition in node.Inputs)
			{
				if (transition.Start.Type == NodeType.Action)
				{
					IApprovalElement approvalElement = (IApprovalElement)transition.Start;
					// Only InProcess counts as unfinished; NotStarted or Postponed inputs count as
					// done.
					if (approvalElement.Status == ApprovalStatus.InProcess)
					{
						return false;
					}
				}
			}

			return true;
		}

		private bool IsLastElement(INode node)
		{
			var output = node.Outputs.FirstOrDefault(t => t.End.Type == NodeType.End);
			if (output != null)
			{
				return true;
			}
			return false;
		}

		public void SimpleSaving(IActivity activity, string comment)
		{
			// Saves the answerer, comment and time without changing the status or moving the
			// route.
			IApprovalElement element = activity.ApprovalElement;
			element.Contact = activity.Owner;
			element.Comment = comment;
			element.FactDate = DateTime.UtcNow;
			element.Save();
		}

		private bool HasAnyElementNotApproved(ILogicalElement node)
		{
			foreach (ITransition transition in node.Inputs)
			{
				if (transition.Start.Type == NodeType.Action)
				{
					IApprovalElement approvalElement = (IApprovalElement)transition.Start;
					if (approvalElement.Status == ApprovalStatus.NotApproved || approvalElement.Status == ApprovalStatus.NotFamiliarized ||
						approvalElement.Status == ApprovalStatus.NotCompleted || approvalElement.Status == ApprovalStatus.NotSigned)
					{
						return true;
					}
				}
			}

			return false;
		}

		public void NotApprove(IActivity activity, string comment)
		{
			IApprovalElement element = activity.ApprovalElement;
			element.Status = GetNegativeApprovalStatus(element.ElementType);
			element.Contact = activity.Owner;
			element.Comment = comment;
			element.FactDate = DateTime.UtcNow;
			element.Save();

			// Waiting steps keep their group tasks open on rejection.
			if ((element.Group.Id != System.Guid.Empty || element.Role.Id != System.Guid.Empty) && !element.WaitAllBeforeStop)
			{
				_approvalHistoryUtils.CancelGroupActivities(activity.Id, element.Id);
			}

			if (IsParallel(element))
			{
				// With waiting, each rejection is posted as a message, and the final rejection
				// waits until no sibling is still in process.
				if (element.WaitAllBeforeStop)
				{
					_socialUtils.AddMessage("<p>Не согласовано с комментарием:</p>" + System.Net.WebUtility.HtmlEncode(comment), _document, element.Contact.Id);
					if (IsAllParallelDone((ILogicalElement)element.Outputs[0].End))
					{
						FinalNotApprove(element, comment);
					}
				}
				else
				{
					// Without waiting, one rejection stops the parallel branches by element index
					// and cancels open tasks before the final rejection.
					_approvalHistoryUtils.StopApprovalByIndex(activity.Document.Id, element.Index);
					_approvalHistoryUtils.CancelActivities(_document, false);
					FinalNotApprove(element, comment);
				}
			}
			else
			{
				// A sequential step's rejection ends the route at once.
				FinalNotApprove(element, comment);
			}
		}

		private List<string> GetAllComments(ILogicalElement node)
		{
			// Collects, in input order, the comments of the join's Action inputs that hold a
			// negative outcome.
			List<string> result = new List<string>();
			foreach (ITransition transition in node.Inputs)
			{
				if (transition.Start.Type == NodeType.Action)
				{
					IApprovalElement approvalElement = (IApprovalElement)transition.Start;
					if (approvalElement.Status == ApprovalStatus.NotApproved || approvalElement.Status == ApprovalStatus.NotFamiliarized ||
						approvalElement.Status == ApprovalStatus.NotCompleted || approvalElement.Status == ApprovalStatus.NotSigned)
					{
						result.Add(approvalElement.Comment);
					}
				}
			}

			return result;
		}

		private void FinalNotApprove(IApprovalElement element, string comment)
		{
			// Rejection sends the document back for work, and the route is copied, not moved, to
			// history.
			_document.IsApproved = false;
			_document.Status = DocumentStatus.NeedWork;
			try
			{
				// Any failure while gathering sibling comments, such as a step with no outputs, is
				// swallowed and the caller's comment is kept.
				ILogicalElement logicalElement = element.Outputs[0].End as ILogicalElement;
				if (logicalElement != null)
				{
					List<string> comments = GetAllComments(logicalElement);
					// With two or more rejections each comment is joined with a leading newline,
					// e.g. "\na\nb"; with one, that rejection's comment is kept.
					if (comments.Count > 1)
					{
						comment = "";
						foreach (string c in comments)
						{
							comment = comment + "\n" + c;
						}
					}
					else if (comments.Count == 1)
					{
						comment = comments[0];
					}
				}
			}
			catch (Exception)
			{
			}

			_activityFactory.CreateToWorkActivity(comment);
			int cycle = _approvalHistoryUtils.GetCurrentCycle(_document);
			_approvalHistoryUtils.CopyApprovalElementsToHistory(cycle, _document, element);
		}

		private static bool IsParallel(IApprovalElement element)
		{
			// A step counts as parallel only when its first output ends at a logical node; later
			// outputs are not checked.
			if (element.Outputs.Count > 0)
			{
				INode output = element.Outputs[0].End;
				if (output.Type == NodeType.Logical)
				{
					return true;
				}
			}

			return false;
		}

		public void Stop()
		{
			_approvalHistoryUtils.StopApproval(_document);
			_document.Status = DocumentStatus.Draft;
		}
	}
}
