/*
 * Combinable task creation options; None is 1, so 0 names no member.
 */
namespace System.Threading.Tasks
{
    [Flags]
    public enum TaskCreationOptions
    {
        None = 1,
        LongRunning = 2,
        AttachedToParent = 4,
        PreferFairness = 8
    }
}
