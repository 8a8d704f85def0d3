/*
 * Entry node of a route; starting from it launches each Action step linked directly from it and
 * puts the document into approval.
 */
using System.Collections.Generic;

namespace Talneren.Approval
{
    public class StartNode : INode
    {
        public StartNode()
        {
            Type = NodeType.Start;
        }

        public NodeType Type { get; }

        public IList<ITransition> Inputs { get; } = new List<ITransition>();

        public IList<ITransition> Outputs { get; } = new List<ITransition>();
    }
}
