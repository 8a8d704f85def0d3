/*
 * Kinds of route node, which decide how the engine treats each one.
 */
namespace Talneren.Approval
{
    public enum NodeType
    {
        Start,
        End,
        Action,
        Logical
    }
}
