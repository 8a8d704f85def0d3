/*
 * Document under approval; the engine resets its approval state on start and sets Status and
 * IsApproved as the route ends.
 */
using System;

namespace Talneren.Approval
{
    public interface IDocument : IEntity
    {
        DocumentStatus Status { get; set; }

        IContact Owner { get; }
        IEntity Account { get; }
        bool IsApproved { get; set; }
        DateTime Date { get; set; }

        string Number { get; }

        string TemplateName { get; set; }

        void ResetApproveState();
    }
}
