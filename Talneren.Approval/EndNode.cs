/*
 * Terminal node of a route; a step linked directly to one counts as the last step, so approving it
 * approves the document.
 */
using System.Collections.Generic;

namespace Talneren.Approval
{
    public class EndNode : INode
    {
        public EndNode()
        {
            Type = NodeType.End;
        }

        public NodeType Type { get; }
        public IList<ITransition> Inputs { get; } = new List<ITransition>();

        public IList<ITransition> Outputs { get; } = new List<ITransition>();
    }
}
