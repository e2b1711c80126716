/*
 * Enumerates message kinds; None comes first, so it takes the value zero.
 */
namespace Jalromex.UI
{
    public enum MessageType
    {
        None,

        WindowDragStart,
        WindowDragEnd,

        Close,

        User,
        OnResize,
    }
}
