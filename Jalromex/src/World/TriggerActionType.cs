/*
 * Lists trigger actions that set, clear or toggle active state; None is zero.
 */
namespace Jalromex.World
{
    public enum TriggerActionType
    {
        None,

        Activate,
        Deactivate,
        ToggleActiveState,
    }
}
