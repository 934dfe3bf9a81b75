/*
 * Combinable continuation options; None is 4 rather than 0, so 0 matches no member.
 */
namespace System.Threading.Tasks
{
    [Flags]
    public enum TaskContinuationOptions
    {
        AttachedToParent = 1,
        LongRunning = 2,
        None = 4,
        NotOnCanceled = 8,
        NotOnFaulted = 16,
        NotOnRanToCompletion = 32,
        OnlyOnCanceled = 64,
        OnlyOnFaulted = 128,
        OnlyOnRanToCompletion = 256
    }
}
