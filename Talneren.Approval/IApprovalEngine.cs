/*
 * Drives a document's approval: start a route from a node, record one approval or rejection, or
 * stop it.
 */
using System.Collections;
using System.Collections.Generic;
using BPMSoft.Core.Entities;

namespace Talneren.Approval
{
    public interface IApprovalEngine
    {
        ICollection<Entity> StartFrom(INode node, bool isProcess, bool useApprovedElementOnRouteRestart);
        void Approve(IActivity activity, string comment);
        void NotApprove(IActivity activity, string comment);
        void Stop();
    }
}
