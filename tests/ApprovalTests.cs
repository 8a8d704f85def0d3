/*
 * Drives ApprovalEngine over an in-memory document, route and feed. After each start, approve,
 * reject, restart or stop, the tests check the document status, the status of each route element,
 * the open activities, the history and the feed messages. xUnit builds a new instance for every
 * test, so each test begins with a fresh document and engine. Each test builds its route through
 * Route before calling Approve or Reject, because those helpers index the snapshot that Route
 * takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BPMSoft.Core.Entities;
using Talneren.Approval;
using Xunit;

public class ApprovalTests
{
    private readonly MemoryDocument _document = new MemoryDocument("DOC-1", new MemoryEntity(Guid.NewGuid()));
    private readonly MemorySocialUtils _socialUtils = new MemorySocialUtils();
    private readonly ApprovalEngine _engine;
    /// <summary>
    /// Snapshot of the route's elements, taken by Route. It is kept because the document's own
    /// Elements list is emptied once the document is approved, while the tests keep indexing
    /// elements by position.
    /// </summary>
    private List<MemoryApprovalElement> _elements;

    public ApprovalTests()
    {
        _engine = MemoryRoute.Engine(_document, _socialUtils);
    }

    private StartNode Route(StartNode start)
    {
        // The route is built while StartFrom's argument is evaluated, so this snapshot is taken
        // before the engine runs and keeps the route's element order.
        _elements = _document.Elements.ToList();
        return start;
    }

    private void Approve(int element, string comment = "")
    {
        // Acts through the activity the document holds open for that element; OpenActivity gives
        // null for an element that has none, as later tests assert.
        _engine.Approve(_document.OpenActivity(_elements[element]), comment);
    }

    private void Reject(int element, string comment)
    {
        _engine.NotApprove(_document.OpenActivity(_elements[element]), comment);
    }

    private string ToWorkComment()
    {
        // The activity tied to no element is the one that sends the document back to work. Single
        // fails the test when there is none or more than one.
        return _document.Activities.Single(a => a.ApprovalElement == null).Comment;
    }

    [Fact]
    public void StartFromStartPutsFirstElementInProcess()
    {
        ICollection<Entity> activities = _engine.StartFrom(Route(MemoryRoute.Sequential(_document, 2)));
        Assert.Equal(DocumentStatus.Approval, _document.Status);
        Assert.Equal(new[] { ApprovalStatus.InProcess, ApprovalStatus.NotStarted }, _elements.Select(e => e.Status));
        Assert.Same(_elements[0], ((IActivity)activities.Single()).ApprovalElement);
        // The deadline is set before this line runs, so it must fall in the last hour before 24
        // hours from now, in UTC.
        Assert.InRange(_elements[0].Deadline, DateTime.UtcNow.AddHours(23), DateTime.UtcNow.AddHours(24));
        Assert.Equal(1, _elements[0].Cycle);
    }

    [Fact]
    public void ApprovingTheLastElementApprovesTheDocumentAndMovesTheRoundToHistory()
    {
        _engine.StartFrom(Route(MemoryRoute.Sequential(_document, 2)));
        Approve(0);
        Assert.Equal(ApprovalStatus.InProcess, _elements[1].Status);
        Assert.Equal(DocumentStatus.Approval, _document.Status);
        Approve(1, "fine");
        Assert.Equal(DocumentStatus.None, _document.Status);
        Assert.True(_document.IsApproved);
        Assert.Empty(_document.Elements);
        Assert.Equal(new[] { "Step 1", "Step 2" }, _document.History.Where(h => h.Cycle == 1).Select(h => h.Title));
        // Approve(0) had no comment, so Single also checks that it posted no feed message and that
        // only the commented final approval did.
        Assert.Contains("fine", _socialUtils.Messages.Single());
    }

    [Fact]
    public void RejectionSendsTheDocumentToWorkWithTheComment()
    {
        _engine.StartFrom(Route(MemoryRoute.Sequential(_document, 2)));
        Reject(0, "fix the totals");
        Assert.Equal(DocumentStatus.NeedWork, _document.Status);
        Assert.False(_document.IsApproved);
        Assert.Equal(ApprovalStatus.NotStarted, _elements[1].Status);
        MemoryActivity toWork = _document.Activities.Single(a => a.ApprovalElement == null);
        Assert.Equal(("fix the totals", _document.Owner), (toWork.Comment, toWork.Owner));
        // Element 1 was never started, yet both elements are written to the history of cycle 1.
        Assert.Equal(2, _document.History.Count(h => h.Cycle == 1));
    }

    [Fact]
    public void JoinOpensOnlyWhenAllSiblingsArePositive()
    {
        _engine.StartFrom(Route(MemoryRoute.Parallel(_document, 2, false)));
        // Parallel places its siblings first and the joining element after them, so index 2 waits
        // for both.
        Assert.Equal(new[] { ApprovalStatus.InProcess, ApprovalStatus.InProcess, ApprovalStatus.NotStarted }, _elements.Select(e => e.Status));
        Approve(1);
        Assert.Equal(ApprovalStatus.NotStarted, _elements[2].Status);
        Approve(0);
        Assert.Equal(ApprovalStatus.InProcess, _elements[2].Status);
        Approve(2);
        Assert.True(_document.IsApproved);
    }

    [Fact]
    public void WaitAllWaitsForEverySiblingAndJoinsTheRejectionComments()
    {
        _engine.StartFrom(Route(MemoryRoute.Parallel(_document, 3, true)));
        // With waitAll a rejection does not end the block: the document stays in approval and the
        // third sibling keeps its open activity until it answers.
        Reject(0, "no budget");
        Approve(1);
        Assert.Equal(DocumentStatus.Approval, _document.Status);
        Assert.NotNull(_document.OpenActivity(_elements[2]));
        Reject(2, "wrong date");
        Assert.Equal(DocumentStatus.NeedWork, _document.Status);
        // Each rejection comment is added after a line break, so the text starts with one. When
        // the block ends on an approval, as in the next test, the single comment comes without it.
        Assert.Equal("\nno budget\nwrong date", ToWorkComment());
        // Index 3 is the element after the block; a rejected block leaves it unstarted.
        Assert.Equal(ApprovalStatus.NotStarted, _elements[3].Status);
    }

    [Fact]
    public void WaitAllEndingWithAnApprovalGivesTheRejectionComment()
    {
        _engine.StartFrom(Route(MemoryRoute.Parallel(_document, 2, true)));
        Reject(0, "no budget");
        Approve(1, "ok");
        Assert.Equal(DocumentStatus.NeedWork, _document.Status);
        Assert.Equal("no budget", ToWorkComment());
    }

    [Fact]
    public void FeedMessagesCarryTheCommentAsText()
    {
        _engine.StartFrom(Route(MemoryRoute.Parallel(_document, 2, true)));
        Approve(0, "<b>ok</b>");
        Reject(1, "costs < 5 & <i>late</i>");
        // Messages follow the order of the actions. Each ends with a heading paragraph and then
        // the comment with <, > and & escaped, so markup in a comment shows as text.
        Assert.EndsWith("<p>Согласовано с комментарием:</p>&lt;b&gt;ok&lt;/b&gt;", _socialUtils.Messages[0]);
        Assert.EndsWith("<p>Не согласовано с комментарием:</p>costs &lt; 5 &amp; &lt;i&gt;late&lt;/i&gt;", _socialUtils.Messages[1]);
    }

    [Fact]
    public void WithoutWaitAllOneRejectionStopsTheBlock()
    {
        _engine.StartFrom(Route(MemoryRoute.Parallel(_document, 2, false)));
        Reject(0, "no budget");
        Assert.Equal(DocumentStatus.NeedWork, _document.Status);
        Assert.Equal(ApprovalStatus.NotStarted, _elements[1].Status);
        // Without waitAll, the sibling still in process is reset and loses its open activity.
        Assert.Null(_document.OpenActivity(_elements[1]));
        Assert.Equal("no budget", ToWorkComment());
    }

    [Fact]
    public void RestartingARejectedElementDeletesTheElementsBeforeIt()
    {
        _engine.StartFrom(Route(MemoryRoute.Sequential(_document, 3)));
        Approve(0);
        Reject(1, "fix");
        _engine.StartFrom(_elements[1]);
        Assert.Equal(DocumentStatus.Approval, _document.Status);
        // Restarting from the rejected element drops the approved element before it and counts a
        // second cycle.
        Assert.Equal(new[] { _elements[1], _elements[2] }, _document.Elements);
        Assert.Equal(ApprovalStatus.InProcess, _elements[1].Status);
        Assert.False(_elements[1].IsTemplateRoute);
        Assert.Equal(2, _elements[1].Cycle);
    }

    [Fact]
    public void RestartingAParallelElementRestartsOnlyItsUnapprovedSiblings()
    {
        _engine.StartFrom(Route(MemoryRoute.Parallel(_document, 3, true)));
        Approve(0);
        Reject(1, "no");
        Reject(2, "no");
        _engine.StartFrom(_elements[1]);
        // Only the rejected siblings restart; the approved element 0 keeps its status.
        Assert.Equal(new[] { ApprovalStatus.Approved, ApprovalStatus.InProcess, ApprovalStatus.InProcess }, _elements.Take(3).Select(e => e.Status));
        // With the third argument true, the approved sibling is put back in process as well.
        _engine.StartFrom(_elements[1], false, true);
        Assert.Equal(ApprovalStatus.InProcess, _elements[0].Status);
    }

    [Fact]
    public void StopReturnsTheDocumentToDraft()
    {
        _engine.StartFrom(Route(MemoryRoute.Sequential(_document, 2)));
        _engine.Stop();
        Assert.Equal(DocumentStatus.Draft, _document.Status);
        Assert.Null(_document.OpenActivity(_elements[0]));
    }
}
