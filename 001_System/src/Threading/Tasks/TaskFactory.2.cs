/*
 * Creates result-producing tasks and starts them before returning: the short StartNew overload
 * forwards to the full one with no cancellation, no options and the default scheduler, and the
 * full one checks the function, builds the task and starts it on the given scheduler.
 */
namespace System.Threading.Tasks
{
    /// <summary>
    /// Starts result-producing tasks, as <see cref="Task{TResult}.Factory"/>.
    /// </summary>
    public class TaskFactory<TResult>
    {
        public Task<TResult> StartNew(Func<TResult> function)
        {
            return StartNew(function, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        public Task<TResult> StartNew(Func<TResult> function, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            if (function == null)
                throw new ArgumentNullException("function");

            var task = new Task<TResult>(function, cancellationToken, creationOptions);
            // The task is already started on return, so calling Start on it again throws.
            task.Start(scheduler);
            return task;
        }
    }
}
