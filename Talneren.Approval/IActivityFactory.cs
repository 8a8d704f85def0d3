/*
 * Creates the tasks for a route step, and a rework task carrying the rejection comment when
 * approval fails.
 */
using System.Collections.Generic;
using BPMSoft.Core.Entities;

namespace Talneren.Approval
{
    public interface IActivityFactory
    {
        ICollection<Entity> CreateRouteActivities(IApprovalElement element, bool isProcces);
        IActivity CreateToWorkActivity(string comment);

        void CancelActivities(IApprovalElement element);
    }
}
