/*
 * Command-line demos of the approval engine on an in-memory document. Sequential and Parallel
 * check the arguments and build a route with MemoryRoute. Run starts that route, then feeds one
 * decision per element in route order by completing the element's open activity and calling
 * Approve or NotApprove. Finally it prints each element's status, the document's state, the last
 * to-work activity and the history count. Usage errors and unknown decisions return 1; a full run
 * returns 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talneren.Approval;

/// <summary>
/// approval-sequential &lt;decision&gt;...; approval-parallel [--wait-all] &lt;decision&gt;... (a decision
/// is approve, approve:&lt;comment&gt; or reject:&lt;comment&gt;)
/// </summary>
static class ApprovalExample
{
    public static int Sequential(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: approval-sequential <decision> [<decision> ...]  (approve, approve:<comment>, reject:<comment>; one per step)");
            return 1;
        }
        var document = new MemoryDocument("DOC-1", new MemoryEntity(Guid.NewGuid()));
        // One step per decision, indexed 1 to n in the order given.
        StartNode start = MemoryRoute.Sequential(document, args.Length);
        return Run(document, start, args);
    }

    public static int Parallel(string[] args)
    {
        bool waitAll = args.Length > 0 && args[0] == "--wait-all";
        string[] decisions = waitAll ? args.Skip(1).ToArray() : args;
        // Two parallel elements plus Final need three decisions. For example, "--wait-all approve
        // approve reject:no" gives waitAll true and three decisions.
        if (decisions.Length < 3)
        {
            Console.Error.WriteLine("usage: approval-parallel [--wait-all] <decision> <decision> [...] <decision for Final>  (two or more parallel elements, then Final)");
            return 1;
        }
        var document = new MemoryDocument("DOC-1", new MemoryEntity(Guid.NewGuid()));
        // The last decision belongs to Final, so "approve approve reject:no" builds two parallel
        // elements.
        StartNode start = MemoryRoute.Parallel(document, decisions.Length - 1, waitAll);
        return Run(document, start, decisions);
    }

    /// <summary>
    /// Starts the route from Start, then takes each element's decision in route order.
    /// </summary>
    private static int Run(MemoryDocument document, StartNode start, string[] decisions)
    {
        var socialUtils = new MemorySocialUtils();
        ApprovalEngine engine = MemoryRoute.Engine(document, socialUtils);
        // ToList copies the references in save order, which is the order the decisions refer to.
        // The copy keeps them for printing even if the engine clears document.Elements.
        List<MemoryApprovalElement> elements = document.Elements.ToList();
        engine.StartFrom(start);
        for (int i = 0; i < decisions.Length; i++)
        {
            // The string is split at the first colon only, so a comment may contain colons; plain
            // "approve" gets an empty comment.
            string[] decision = decisions[i].Split(new[] { ':' }, 2);
            string comment = decision.Length > 1 ? decision[1] : "";
            if (decision[0] != "approve" && decision[0] != "reject")
            {
                Console.Error.WriteLine("unknown decision: " + decisions[i]);
                return 1;
            }
            MemoryActivity activity = document.OpenActivity(elements[i]);
            // An element whose activity was never created or was already closed (e.g. canceled) is
            // reported and its decision is skipped.
            if (activity == null)
            {
                Console.WriteLine("{0}: no open activity, decision \"{1}\" not taken", elements[i].Title, decisions[i]);
                continue;
            }
            activity.Complete(decision[0] == "approve" ? "Approved" : "NotApproved");
            if (decision[0] == "approve")
            {
                engine.Approve(activity, comment);
            }
            else
            {
                engine.NotApprove(activity, comment);
            }
        }
        foreach (MemoryApprovalElement element in elements)
        {
            Console.WriteLine("{0}: {1}{2}", element.Title, element.Status,
                string.IsNullOrWhiteSpace(element.Comment) ? "" : " (" + element.Comment + ")");
        }
        Console.WriteLine("document: {0}, IsApproved {1}", document.Status, document.IsApproved);
        // The to-work activity is the one with no element; LastOrDefault picks the newest.
        MemoryActivity toWork = document.Activities.LastOrDefault(a => a.ApprovalElement == null);
        Console.WriteLine("to-work activity: " + (toWork == null ? "none" : "\"" + toWork.Comment.Replace("\n", "\\n") + "\""));
        Console.WriteLine("history: {0} record(s)", document.History.Count);
        return 0;
    }
}
