/*
 * Task lifecycle states; Created is zero, the default value.
 */
namespace System.Threading.Tasks
{
    public enum TaskStatus
    {
        Created = 0,
        WaitingToRun = 1,
        Running = 2,
        RanToCompletion = 3,
        Canceled = 4,
        Faulted = 5
    }
}
