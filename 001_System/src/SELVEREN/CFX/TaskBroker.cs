  /*
   * Runs a delegate on a given TaskScheduler and blocks the caller until it completes, handing
   * back the result in the function form.
   */
  using System;
  using System.Threading;
  using System.Threading.Tasks;

  namespace SELVEREN.CFX
  {
    public class TaskBroker
    {
      /// <summary>
      /// Set once in the constructor, which rejects null, so every RunTask call has a scheduler.
      /// </summary>
      readonly TaskScheduler _taskScheduler;

      public TaskBroker(global::System.Threading.Tasks.TaskScheduler taskScheduler)
      {
        if (taskScheduler == null)
          throw new ArgumentNullException("taskScheduler");

        _taskScheduler = taskScheduler;
      }

      public virtual void RunTask(Action action)
      {
        var task = Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);
        // Wait rethrows a failure of the action wrapped in an AggregateException.
        task.Wait();
      }

      public virtual T RunTask<T>(Func<T> function)
      {
        var task = Task<T>.Factory.StartNew(function, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);
        task.Wait();
        return task.Result;
      }
    }
}
