/*
 * Directed edge between two nodes; LinkNodes builds one and adds it to both ends, so the start's
 * Outputs and the end's Inputs stay consistent.
 */
namespace Talneren.Approval
{
	public class Transition : ITransition
	{
		public Transition(INode start, INode end)
		{
			this.Start = start;
			this.End = end;
		}

		public INode Start { get; }

		public INode End { get; }

		public static ITransition LinkNodes(INode start, INode end)
		{
			Transition trans = new Transition(start, end);
			start.Outputs.Add(trans);
			end.Inputs.Add(trans);

			return trans;
		}
	}
}
