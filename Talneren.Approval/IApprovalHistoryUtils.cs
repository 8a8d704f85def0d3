/*
 * Persistence side of approval: numbered cycles, history of route elements, and stopping and
 * cancelling tasks. The engine moves elements to history on final approval but copies them on
 * rejection, in both cases for the current cycle.
 */
using System;

namespace Talneren.Approval
{
    public interface IApprovalHistoryUtils
    {
        void MoveApprovalElementsToHistory(int cycle, IDocument doc, IApprovalElement element);
        void CopyApprovalElementsToHistory(int cycle, IDocument doc, IApprovalElement element);
        int GetLastCycle(IDocument doc);
        int GetCurrentCycle(IDocument doc);
        void UpdateApprovalElementsCycle(IDocument doc);
        void StopApproval(IDocument document);
        void StopApprovalByIndex(Guid documentId, int index);
        void CancelActivities(IDocument document, bool all = true);
        void CancelApprovalPath(IDocument document);
        void CancelGroupActivities(Guid activityId, Guid approvalElementId);
    }
}
