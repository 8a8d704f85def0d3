/*
 * Graph node with incoming and outgoing transitions, the shape every route step shares.
 */
using System.Collections.Generic;

namespace Talneren.Approval
{
    public interface INode
    {
        NodeType Type { get; }
        IList<ITransition> Inputs { get; }
        IList<ITransition> Outputs { get; }
    }
}
