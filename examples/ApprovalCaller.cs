using System;
using System.Collections.Generic;
using System.Linq;
using BPMSoft.Core.Entities;
using Talneren.Approval;

// The caller's part for the approval engine (010) in its plainest form: the document, its route
// elements, activities, history and feed kept in memory. The tests use these too.

/// <summary>
/// A contact, group or role: only its identity.
/// </summary>
public class MemoryEntity : IContact, IGroup, IRole
{
    public static readonly MemoryEntity None = new MemoryEntity(Guid.Empty);

    public MemoryEntity(Guid id)
    {
        Id = id;
    }

    public Guid Id { get; }
}

/// <summary>
/// The document with its records: saved route elements of the current round, activities, history.
/// </summary>
public class MemoryDocument : IDocument
{
    public MemoryDocument(string number, IContact owner)
    {
        Id = Guid.NewGuid();
        Number = number;
        Owner = owner;
        Status = DocumentStatus.Draft;
    }

    public Guid Id { get; }

    public DocumentStatus Status { get; set; }

    public IContact Owner { get; }

    public IEntity Account { get; set; }

    public bool IsApproved { get; set; }

    public DateTime Date { get; set; }

    public string Number { get; }

    public string TemplateName { get; set; }

    public List<MemoryApprovalElement> Elements { get; } = new List<MemoryApprovalElement>();

    public List<MemoryActivity> Activities { get; } = new List<MemoryActivity>();

    public List<MemoryHistoryRecord> History { get; } = new List<MemoryHistoryRecord>();

    public void ResetApproveState()
    {
        IsApproved = false;
    }

    /// <summary>
    /// The element's activity still to be done, or null.
    /// </summary>
    public MemoryActivity OpenActivity(IApprovalElement element)
    {
        return Activities.FirstOrDefault(a => a.ApprovalElement == element && a.Status != ActivityStatus.Completed);
    }
}

/// <summary>
/// A route element; Save keeps it among the document's records, Delete removes it.
/// </summary>
public class MemoryApprovalElement : IApprovalElement
{
    private readonly MemoryDocument _document;

    public MemoryApprovalElement(MemoryDocument document, string title, IContact contact, int index)
    {
        _document = document;
        Id = Guid.NewGuid();
        Title = title;
        Contact = contact;
        Index = index;
    }

    public Guid Id { get; }

    public NodeType Type { get; } = NodeType.Action;

    public IList<ITransition> Inputs { get; } = new List<ITransition>();

    public IList<ITransition> Outputs { get; } = new List<ITransition>();

    public int Index { get; }

    public IContact Contact { get; set; }

    public IContact Substituted { get; set; }

    public IGroup Group { get; set; } = MemoryEntity.None;

    public Guid ActivityCategoryId { get; set; }

    public IRole Role { get; set; } = MemoryEntity.None;

    public int Duration { get; set; } = 24;

    public int Cycle { get; set; }

    public string Title { get; }

    public bool IsTemplateRoute { get; set; } = true;

    public ApprovalStatus Status { get; set; }

    public ElementType ElementType { get; set; }

    public string Comment { get; set; }

    public DateTime Deadline { get; set; }

    public DateTime FactDate { get; set; }

    public bool IsProcess { get; set; }

    public Guid ProcessUId { get; set; }

    public bool WaitAllBeforeStop { get; set; }

    public void Save()
    {
        if (!_document.Elements.Contains(this))
        {
            _document.Elements.Add(this);
        }
    }

    public void Delete()
    {
        _document.Elements.Remove(this);
    }
}

/// <summary>
/// An activity (a record, so the engine can hand it back as an entity); Comment holds its text.
/// </summary>
public class MemoryActivity : Entity, IActivity
{
    public MemoryActivity(IDocument document, IApprovalElement approvalElement, IContact owner, string comment)
        : base(null, null)
    {
        Id = Guid.NewGuid();
        Document = document;
        ApprovalElement = approvalElement;
        Owner = owner;
        Comment = comment;
    }

    public Guid Id { get; }

    public IApprovalElement ApprovalElement { get; }

    public IDocument Document { get; }

    public IContact Owner { get; }

    public string Comment { get; }

    public ActivityStatus Status { get; set; }

    public string Result { get; set; }

    public void Complete(string result)
    {
        Status = ActivityStatus.Completed;
        Result = result;
    }
}

public class MemoryActivityFactory : IActivityFactory
{
    private readonly MemoryDocument _document;

    public MemoryActivityFactory(MemoryDocument document)
    {
        _document = document;
    }

    /// <summary>
    /// One activity for the element's participant.
    /// </summary>
    public ICollection<Entity> CreateRouteActivities(IApprovalElement element, bool isProcces)
    {
        var activity = new MemoryActivity(_document, element, element.Contact, "");
        _document.Activities.Add(activity);
        return new List<Entity> { activity };
    }

    /// <summary>
    /// The activity that sends the document back to its owner for rework.
    /// </summary>
    public IActivity CreateToWorkActivity(string comment)
    {
        var activity = new MemoryActivity(_document, null, _document.Owner, comment);
        _document.Activities.Add(activity);
        return activity;
    }

    public void CancelActivities(IApprovalElement element)
    {
        foreach (MemoryActivity activity in _document.Activities.Where(a => a.ApprovalElement == element && a.Status != ActivityStatus.Completed))
        {
            activity.Complete("Canceled");
        }
    }
}

public class MemoryHistoryRecord
{
    public int Cycle { get; set; }

    public string Title { get; set; }
}

/// <summary>
/// Rounds (cycles) of the document's route and their history.
/// </summary>
public class MemoryApprovalHistoryUtils : IApprovalHistoryUtils
{
    private readonly MemoryDocument _document;

    public MemoryApprovalHistoryUtils(MemoryDocument document)
    {
        _document = document;
    }

    public void MoveApprovalElementsToHistory(int cycle, IDocument doc, IApprovalElement element)
    {
        CopyApprovalElementsToHistory(cycle, doc, element);
        _document.Elements.Clear();
    }

    public void CopyApprovalElementsToHistory(int cycle, IDocument doc, IApprovalElement element)
    {
        foreach (MemoryApprovalElement e in _document.Elements)
        {
            _document.History.Add(new MemoryHistoryRecord { Cycle = cycle, Title = e.Title });
        }
    }

    public int GetLastCycle(IDocument doc)
    {
        return _document.History.Count == 0 ? 0 : _document.History.Max(h => h.Cycle);
    }

    public int GetCurrentCycle(IDocument doc)
    {
        return _document.Elements.Count == 0 ? GetLastCycle(doc) : _document.Elements.Max(e => e.Cycle);
    }

    /// <summary>
    /// The current elements start the round after the last one in history.
    /// </summary>
    public void UpdateApprovalElementsCycle(IDocument doc)
    {
        int cycle = GetLastCycle(doc) + 1;
        foreach (MemoryApprovalElement e in _document.Elements)
        {
            e.Cycle = cycle;
        }
    }

    public void StopApproval(IDocument document)
    {
        foreach (MemoryApprovalElement e in _document.Elements.Where(e => e.Status == ApprovalStatus.InProcess))
        {
            e.Status = ApprovalStatus.NotStarted;
        }
        CancelActivities(document);
    }

    /// <summary>
    /// Stops the elements of one step (a parallel block shares its index) still in process.
    /// </summary>
    public void StopApprovalByIndex(Guid documentId, int index)
    {
        foreach (MemoryApprovalElement e in _document.Elements.Where(e => _document.Id == documentId && e.Index == index && e.Status == ApprovalStatus.InProcess))
        {
            e.Status = ApprovalStatus.NotStarted;
        }
    }

    /// <summary>
    /// Cancels the open route activities; all also cancels the others (to-work).
    /// </summary>
    public void CancelActivities(IDocument document, bool all = true)
    {
        foreach (MemoryActivity activity in _document.Activities.Where(a => a.Status != ActivityStatus.Completed && (all || a.ApprovalElement != null)))
        {
            activity.Complete("Canceled");
        }
    }

    public void CancelApprovalPath(IDocument document)
    {
        StopApproval(document);
        _document.Elements.Clear();
    }

    public void CancelGroupActivities(Guid activityId, Guid approvalElementId)
    {
        foreach (MemoryActivity activity in _document.Activities.Where(a => a.Id != activityId && a.ApprovalElement != null
            && a.ApprovalElement.Id == approvalElementId && a.Status != ActivityStatus.Completed))
        {
            activity.Complete("Canceled");
        }
    }
}

/// <summary>
/// The document's feed.
/// </summary>
public class MemorySocialUtils : ISocialUtils
{
    public List<string> Messages { get; } = new List<string>();

    public void AddMessage(string text, IDocument document, Guid contactId)
    {
        Messages.Add(document.Number + " " + contactId + ": " + text);
    }
}

/// <summary>
/// Routes built the way the caller builds them from its records, linked with Transition.LinkNodes.
/// </summary>
public static class MemoryRoute
{
    /// <summary>
    /// Start → Step 1 → … → Step n → End.
    /// </summary>
    public static StartNode Sequential(MemoryDocument document, int count)
    {
        var start = new StartNode();
        INode previous = start;
        for (int i = 1; i <= count; i++)
        {
            var element = NewElement(document, "Step " + i, i);
            Transition.LinkNodes(previous, element);
            previous = element;
        }
        Transition.LinkNodes(previous, new EndNode());
        return start;
    }

    /// <summary>
    /// Start → Parallel 1 … Parallel n (one step) → join → Final → End.
    /// </summary>
    public static StartNode Parallel(MemoryDocument document, int count, bool waitAll)
    {
        var start = new StartNode();
        var join = new LogicalElement();
        for (int i = 1; i <= count; i++)
        {
            var element = NewElement(document, "Parallel " + i, 1);
            element.WaitAllBeforeStop = waitAll;
            Transition.LinkNodes(start, element);
            Transition.LinkNodes(element, join);
        }
        var final = NewElement(document, "Final", 2);
        Transition.LinkNodes(join, final);
        Transition.LinkNodes(final, new EndNode());
        return start;
    }

    private static MemoryApprovalElement NewElement(MemoryDocument document, string title, int index)
    {
        var element = new MemoryApprovalElement(document, title, new MemoryEntity(Guid.NewGuid()), index);
        element.Save();
        return element;
    }

    public static ApprovalEngine Engine(MemoryDocument document, MemorySocialUtils socialUtils)
    {
        return new ApprovalEngine(document, new MemoryActivityFactory(document), new MemoryApprovalHistoryUtils(document), socialUtils);
    }
}
