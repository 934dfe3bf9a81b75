  /*
   * Creates and starts tasks, filling any argument a caller leaves out from the cancellation
   * token, creation options and scheduler fixed when the factory is constructed. Every StartNew
   * overload funnels into one of four full forms, one per delegate shape: Action, Action<object>
   * with state, Func<TResult>, and Func<object, TResult> with state. Each full form rejects a null
   * delegate, builds the task unstarted and starts it on the chosen scheduler. The constructors
   * chain into the four-argument one, whose defaults are CancellationToken.None, no options and
   * TaskScheduler.Default. TaskContinuationOptionsExtensions tests flag sets and maps continuation
   * options onto creation options.
   */
  using System;
  using System.Threading;

  namespace System.Threading.Tasks
  {
    public class TaskFactory
    {
      /// <summary>
      /// Token used by overloads that take none. It cannot change after construction because the
      /// setter is private.
      /// </summary>
      public CancellationToken CancellationToken { get; private set; }

      public Task StartNew(Action action)
      {
        // Each shorter overload takes the missing token, options or scheduler from the factory's
        // properties and delegates to the full form with the same delegate shape.
        return StartNew(action, this.CancellationToken , CreationOptions, Scheduler);
      }

      public Task StartNew(Action action, CancellationToken cancellationToken)
      {
        return StartNew(action, cancellationToken, CreationOptions, Scheduler);
      }

      public Task StartNew(Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions)
      {
        return StartNew(action, cancellationToken, creationOptions, Scheduler);
      }

      public Task StartNew(Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
      {
        // The delegate is checked before the task is built, so a null never reaches the Task
        // constructor.
        if (action == null)
          throw new ArgumentNullException("action");

        // The task is built unstarted and then handed to the scheduler, so it is already queued
        // when the caller receives it.
        var task = new Task(action, cancellationToken, creationOptions);
        task.Start(scheduler);

        return task;
      }

      /// <summary>
      /// Overrides only the creation options; the token and scheduler still come from the factory.
      /// </summary>
      public Task StartNew(Action action, TaskCreationOptions creationOptions)
      {
        return StartNew(action, this.CancellationToken, creationOptions, Scheduler);
      }

      /// <summary>
      /// The state object is passed unchanged to the delegate as its single argument.
      /// </summary>
      public Task StartNew(Action<object> action, object state)
      {
        return StartNew(action, state, this.CancellationToken, CreationOptions, Scheduler);
      }

      public Task StartNew(Action<object> action, object state, CancellationToken cancellationToken)
      {
        return StartNew(action, state, cancellationToken, CreationOptions, Scheduler);
      }

      public Task StartNew(Action<object> action, object state, CancellationToken  cancellationToken, TaskCreationOptions creationOptions)
      {
        return StartNew(action, state, cancellationToken, creationOptions, Scheduler);
      }

      public Task StartNew(Action<object> action, object state, CancellationToken  cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
      {
        if (action == null)
          throw new ArgumentNullException("action");

        var task = new Task(action, state, cancellationToken, creationOptions);
        // A scheduler passed explicitly is not checked here; a null one reaches Task.Start, which
        // throws ArgumentNullException.
        task.Start(scheduler);

        return task;
      }

      public Task StartNew(Action<object> action, object state, TaskCreationOptions creationOptions)
      {
        return StartNew(action, state, this.CancellationToken, creationOptions, Scheduler);
      }

      /// <summary>
      /// The declared return type is plain Task, so a caller must cast to Task&lt;TResult&gt; to
      /// read Result.
      /// </summary>
      public Task StartNew<TResult>(Func<TResult> function)
      {
        return StartNew<TResult>(function, this.CancellationToken, CreationOptions, Scheduler);
      }

      public Task StartNew<TResult>(Func<TResult> function, CancellationToken cancellationToken)
      {
        return StartNew<TResult>(function, cancellationToken, CreationOptions, Scheduler);
      }

      public Task StartNew<TResult>(Func<TResult> function, CancellationToken cancellationToken, TaskCreationOptions creationOptions)
      {
        return StartNew<TResult>(function, cancellationToken, creationOptions, Scheduler);
      }

      public Task StartNew<TResult>(Func<TResult> function, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
      {
        if (function == null)
          throw new ArgumentNullException("function");

        // The task built here is a Task<TResult> that carries the function's result, even though
        // the method returns it as Task.
        var task = new Task<TResult>(function, cancellationToken, creationOptions);
        task.Start(scheduler);

        return task;
      }

      public Task StartNew<TResult>(Func<TResult> function, TaskCreationOptions creationOptions)
      {
        return StartNew<TResult>(function, this.CancellationToken, creationOptions, Scheduler);
      }

      public Task StartNew<TResult>(Func<object, TResult> function, object state)
      {
        return StartNew<TResult>(function, state, this.CancellationToken, CreationOptions, Scheduler);
      }

      public Task StartNew<TResult>(Func<object, TResult> function, object state, CancellationToken cancellationToken)
      {
        return StartNew<TResult>(function, state, cancellationToken, CreationOptions, Scheduler);
      }

      public Task StartNew<TResult>(Func<object, TResult> function, object state, CancellationToken cancellationToken, TaskCreationOptions creationOptions)
      {
        return StartNew<TResult>(function, state, cancellationToken, creationOptions, Scheduler);
      }

      public Task StartNew<TResult>(Func<object, TResult> function, object state, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
      {
        if (function == null)
          throw new ArgumentNullException("function");

        // Same pattern as the parameterless function form, with state passed to the function on
        // each run.
        var task = new Task<TResult>(function, state, cancellationToken, creationOptions);
        task.Start(scheduler);

        return task;
      }

      public Task StartNew<TResult>(Func<object, TResult> function, object state, TaskCreationOptions creationOptions)
      {
        return StartNew<TResult>(function, state, this.CancellationToken, creationOptions, Scheduler);
      }

      /// <summary>
      /// Set only by the constructors and readable afterwards.
      /// </summary>
      public TaskContinuationOptions ContinuationOptions { get; private set; }

      public TaskCreationOptions CreationOptions { get; private set; }

      public TaskScheduler Scheduler { get; private set; }

      /// <summary>
      /// Default factory with no token, no options and TaskScheduler.Default.
      /// </summary>
      public TaskFactory()
        : this(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default)
      {
      }

      public TaskFactory(CancellationToken cancellationToken)
        : this(cancellationToken, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default)
      { 
      }

      public TaskFactory(TaskCreationOptions creationOptions, TaskContinuationOptions continuationOptions)
        : this(CancellationToken.None, creationOptions, continuationOptions, TaskScheduler.Default)
      {
      }

      public TaskFactory(TaskScheduler scheduler)
        : this(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, scheduler)
      {
      }
  
      /// <summary>
      /// All other constructors end here. Rejecting a null scheduler guarantees the short StartNew
      /// overloads always have one to pass on.
      /// </summary>
      public TaskFactory(CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskContinuationOptions continuationOptions, TaskScheduler scheduler)
      {
        if (scheduler == null)
          throw new ArgumentNullException("scheduler");

        CancellationToken  = cancellationToken;
        CreationOptions    = creationOptions;
        ContinuationOptions = continuationOptions;
        Scheduler          = scheduler;
      }
    }

    public static class TaskContinuationOptionsExtensions
    {
      /// <summary>
      /// True only when every bit in flags is also set in options. With flags None the result is
      /// always true, since (x &amp; 0) == 0.
      /// </summary>
      public static bool HasFlags(this TaskContinuationOptions options, TaskContinuationOptions flags)
      {
        return (options & flags) == flags;
      }

      /// <summary>
      /// Only AttachedToParent and LongRunning are carried over and other flags are dropped, so
      /// AttachedToParent | ExecuteSynchronously maps to AttachedToParent.
      /// </summary>
      public static TaskCreationOptions ToTaskCreationOptions(this TaskContinuationOptions options)
      {
        TaskCreationOptions taskCreationOptions = TaskCreationOptions.None;

        if (options.HasFlags(TaskContinuationOptions.AttachedToParent))
          taskCreationOptions |= TaskCreationOptions.AttachedToParent;

        if (options.HasFlags(TaskContinuationOptions.LongRunning)) 
          taskCreationOptions |= TaskCreationOptions.LongRunning;

        return taskCreationOptions;
      }
    }
}
