/*
 * Logical join node; the engine checks all Action steps feeding it before moving past it.
 */
using System.Collections.Generic;

namespace Talneren.Approval
{
	public class LogicalElement : ILogicalElement
	{
		public LogicalElement()
		{
			Type = NodeType.Logical;
		}

		public NodeType Type { get; }

		public IList<ITransition> Inputs { get; } = new List<ITransition>();

		public IList<ITransition> Outputs { get; } = new List<ITransition>();
	}
}
