/*
 * Anything stored with a Guid identity, such as documents, activities and approval elements.
 */
using System;

namespace Talneren.Approval
{
    public interface IEntity
    {
        Guid Id { get; }
    }
}
