/*
 * Document approval states: the engine sets Approval on start, None on approval, NeedWork on
 * rejection, and Draft on stop.
 */
namespace Talneren.Approval
{
    public enum DocumentStatus
    {
        None,
        Approval,
        NeedWork,
        Draft
    }
}
