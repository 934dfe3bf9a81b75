/*
 * Runs a delegate once on a scheduler and tracks progress in interlocked integer fields: a raw
 * status, a completed flag and a count of pending work that attached children add to. The
 * scheduler calls Execute to run the delegate and then TryCompleteTask to finish. Completion
 * signals the wait handle if one was made, passes completion on to the parent and hands registered
 * continuations to RunContinuation, which starts those matching the outcome. A static map from
 * managed thread id to the running task backs Current, which constructors use as the parent. Waits
 * pass completion predicates to Spins.SpinWait instead of blocking on the handle.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace System.Threading.Tasks
{
	public class Task : IAsyncResult, IDisposable
	{
		/// <summary>
		/// Attached children, which waits also require to be completed.
		/// </summary>
		private readonly List<Task> _childTasks = new List<Task>();
		private readonly object _continuationLock = new object();
		/// <summary>
		/// Entries are added and snapshotted under _continuationLock, and each one's Processed flag
		/// makes sure it is handed to RunContinuation only once.
		/// </summary>
		private readonly List<Continuation> _continuations = new List<Continuation>();
		private readonly object _handleLock = new object();
		/// <summary>
		/// This holds exceptions from this task and also, through TryExecuteTask, from its attached
		/// children.
		/// </summary>
		internal AggregateException _exception;
		protected readonly Delegate Delegate;
		public static readonly TaskFactory Factory = new TaskFactory(TaskScheduler.Default);
		/// <summary>
		/// Maps a managed thread id to the task executing on that thread. Every access locks the
		/// dictionary itself.
		/// </summary>
		internal static Dictionary<int, Task> InternalCurrentTasks = new Dictionary<int, Task>();
		protected readonly object State;
		/// <summary>
		/// Start sets this to 1 and each attached child adds one. Each TryCompleteTask lowers it,
		/// and completion happens at zero. Example: a task that attaches two children while running
		/// goes 1→3, its own finish brings it to 2, and the children's finishes bring it to 1 and
		/// then 0.
		/// </summary>
		private int _countToCompletion;
		private bool _disposed;
		/// <summary>
		/// Set once the exception has been read or rethrown by a wait. The finalizer checks it.
		/// </summary>
		private bool _exceptionAccessed;
		private ManualResetEvent _handle;
		/// <summary>
		/// The raw value behind Status. Start moves it from 0 to 1, Execute moves it from 1 to 2,
		/// and Execute writes 4 when it sees cancellation.
		/// </summary>
		private int _internalStatus;
		/// <summary>
		/// Holds 0 or 1 and is flipped exactly once, by TryCompleteTask.
		/// </summary>
		private int _isCompleted;
		private TaskStatus _status;

		public Task(Action action)
			: this(action, CancellationToken.None, TaskCreationOptions.None)
		{
		}

		public Task(Action action, CancellationToken token)
			: this(action, token, TaskCreationOptions.None)
		{
		}

		public Task(Action action, TaskCreationOptions creationOptions)
			: this(action, CancellationToken.None, creationOptions)
		{
		}

		public Task(Action action, CancellationToken token, TaskCreationOptions creationOptions)
			: this(action, null, Task.Current, token, creationOptions)
		{
		}

		public Task(Action<object> action, object state)
			: this(action, state, CancellationToken.None, TaskCreationOptions.None)
		{
		}

		public Task(Action<object> action, object state, CancellationToken token)
			: this(action, state, token, TaskCreationOptions.None)
		{
		}

		public Task(Action<object> action, object state, TaskCreationOptions creationOptions)
			: this(action, state, CancellationToken.None, creationOptions)
		{
		}

		public Task(Action<object> action, object state, CancellationToken token, TaskCreationOptions creationOptions)
			: this(action, state, Task.Current, token, creationOptions)
		{
		}

		internal Task()
		{
		}

		/// <summary>
		/// The public constructors pass Task.Current here, so AttachedToParent links the new task
		/// to whichever task is executing on the constructing thread. Without that flag, or with no
		/// such task, the new task stays independent.
		/// </summary>
		internal Task(Delegate action, object state, Task parentTask, CancellationToken token, TaskCreationOptions creationOptions)
		{
			this.CreationOptions = creationOptions;
			this.Delegate = action;
			this.State = state;
			this.CancellationToken = token;
			this.AsyncState = null;
			this.CompletedSynchronously = false;
			this._status = TaskStatus.Created;

			if (creationOptions.HasFlags(TaskCreationOptions.AttachedToParent) && parentTask != null)
				parentTask.AttachChild(this);
		}

		/// <summary>
		/// Rethrows the stored exception if no code read Exception or had a wait rethrow it.
		/// Dispose suppresses this finalizer.
		/// </summary>
		~Task()
		{
			if (_exception != null && !_exceptionAccessed)
				throw _exception;
		}

		public static Task Current
		{
			get
			{
				lock (InternalCurrentTasks)
					return InternalCurrentTasks.TryGetValue(Thread.CurrentThread.ManagedThreadId, out var task) ? task : null;
			}
		}

		public object AsyncState { get; private set; }

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				// The handle is created lazily, already signalled if the task is done.
				// TryCompleteTask sets _isCompleted before taking this lock and then sets any
				// existing handle, so the handle ends up signalled whether it is made before or
				// after completion.
				lock (_handleLock)
					return _handle ?? (_handle = new ManualResetEvent(Interlocked.CompareExchange(ref _isCompleted, 1, 1) == 1));
			}
		}

		public bool CompletedSynchronously { get; private set; }

		public TaskCreationOptions CreationOptions { get; private set; }

		public CancellationToken CancellationToken { get; private set; }

		public AggregateException Exception
		{
			get
			{
				// Reading marks the exception as observed so the finalizer will not throw it.
				_exceptionAccessed = true;
				return _exception;
			}
			internal set { _exception = value; }
		}

		public bool IsCompleted
		{
			// CompareExchange with equal comparand and value reads the flag atomically without
			// changing it.
			get { return Interlocked.CompareExchange(ref _isCompleted, 1, 1) == 1; }
		}

		public TaskStatus Status
		{
			get
			{
				// This is an atomic read, with the raw int mapped onto TaskStatus.
				var val = Interlocked.CompareExchange(ref _internalStatus, 0, 0);
				return (TaskStatus) Enum.ToObject(typeof (TaskStatus), val);
			}
			internal set { Interlocked.Exchange(ref _internalStatus, (int) value); }
		}

		internal Task Parent { set; get; }

		internal TaskScheduler Scheduler { get; set; }

		public static Task Delay(TimeSpan delay, CancellationToken cancellationToken)
		{
			// The delay is rounded up to whole milliseconds, so 1.2 ms becomes 2.
			return Delay((int)Math.Ceiling(delay.TotalMilliseconds), cancellationToken);
		}

		public static Task Delay(TimeSpan delay)
		{
			return Delay(delay, CancellationToken.None);
		}

		public static Task Delay(int millisecondsDelay, CancellationToken cancellationToken)
		{
			// The task's body spin-waits on whatever thread runs it and stops early once the token
			// is cancelled. The task then completes normally.
			Task task = new Task(() =>
				                     {
					                     Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(millisecondsDelay),
						                                    () => cancellationToken.IsCancellationRequested);
				                     });

			task.Start(TaskScheduler.Default);
			return task;
		}

		public static Task Delay(int millisecondsDelay)
		{
			return Delay(millisecondsDelay, CancellationToken.None);
		}

		public static Task Run(Action action)
		{
			var task = new Task(action);
			task.Start(TaskScheduler.Default);
			return task;
		}

		public static Task Run(Action action, CancellationToken cancellationToken)
		{
			var task = new Task(action, cancellationToken);
			task.Start(TaskScheduler.Default);
			return task;
		}

		public static bool WaitAll(Task[] tasks)
		{
			return WaitAll(tasks, -1);
		}

		public static bool WaitAll(Task[] tasks, CancellationToken token)
		{
			return WaitAll(tasks, -1, token);
		}

		public static bool WaitAll(Task[] tasks, int millisecondsTimeout, CancellationToken token)
		{
			// This returns whether all tasks completed, so cancellation yields false rather than
			// an exception.
			Func<bool> predicate = () => tasks.All(t => t.IsCompleted) || token.IsCancellationRequested;
			Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(millisecondsTimeout), predicate);
			return tasks.All(t => t.IsCompleted);
		}

		public static bool WaitAll(Task[] tasks, int millisecondsTimeout)
		{
			Func<bool> predicate = () => tasks.All(t => t.IsCompleted);
			Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(millisecondsTimeout), predicate);
			return predicate();
		}

		public static bool WaitAll(Task[] tasks, TimeSpan timeout)
		{
			return WaitAll(tasks, (int)Math.Ceiling(timeout.TotalMilliseconds));
		}

		public static bool WaitAny(Task[] tasks)
		{
			return WaitAny(tasks, -1);
		}

		public static bool WaitAny(Task[] tasks, CancellationToken token)
		{
			return WaitAny(tasks, -1, token);
		}

		public static bool WaitAny(Task[] tasks, int millisecondsTimeout, CancellationToken token)
		{
			// This returns whether any task completed, not which one.
			Func<bool> predicate = () => tasks.Any(t => t.IsCompleted) || token.IsCancellationRequested;
			Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(millisecondsTimeout), predicate);
			return tasks.Any(t => t.IsCompleted);
		}

		public static bool WaitAny(Task[] tasks, int millisecondsTimeout)
		{
			Func<bool> predicate = () => tasks.Any(t => t.IsCompleted);
			Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(millisecondsTimeout), predicate);
			return predicate();
		}

		public static bool WaitAny(Task[] tasks, TimeSpan timeout)
		{
			return WaitAny(tasks, (int)Math.Ceiling(timeout.TotalMilliseconds));
		}

		public Task ContinueWith(Action<Task> continueAction)
		{
			return ContinueWith(continueAction, CancellationToken.None, TaskContinuationOptions.None, null);
		}

		public Task ContinueWith(Action<Task> continueAction, CancellationToken cancellationToken)
		{
			return ContinueWith(continueAction, cancellationToken, TaskContinuationOptions.None, null);
		}

		public Task ContinueWith(Action<Task> continueAction, TaskContinuationOptions taskContinuationOptions)
		{
			return ContinueWith(continueAction, CancellationToken.None, taskContinuationOptions, null);
		}

		public Task ContinueWith(Action<Task> continueAction, TaskScheduler scheduler)
		{
			return ContinueWith(continueAction, CancellationToken.None, TaskContinuationOptions.None, scheduler);
		}

		public Task ContinueWith(Action<Task> continueAction, CancellationToken cancellationToken,
		                         TaskContinuationOptions continuationOptions, TaskScheduler scheduler)
		{
			// The closure passes this antecedent to the callback. The new task's parent is the
			// task currently running, not the antecedent. A null Scheduler makes RunContinuation
			// fall back to the antecedent's scheduler.
			var action = new Action(() => continueAction(this));
			var task = new Task(action, null, Task.Current, cancellationToken, continuationOptions.ToTaskCreationOptions());
			task.Scheduler = scheduler;

			// Registers the continuation, which runs at once if this task has already completed.
			ContinueWith(task, continuationOptions);
			return task;
		}

		public Task ContinueWith(Action<Task, object> continueAction, object state)
		{
			return ContinueWith(continueAction, state, CancellationToken.None, TaskContinuationOptions.None, null);
		}

		public Task ContinueWith(Action<Task, object> continueAction, object state, CancellationToken cancellationToken)
		{
			return ContinueWith(continueAction, state, cancellationToken, TaskContinuationOptions.None, null);
		}

		public Task ContinueWith(Action<Task, object> continueAction, object state, TaskContinuationOptions taskContinuationOptions)
		{
			return ContinueWith(continueAction, state, CancellationToken.None, taskContinuationOptions, null);
		}

		public Task ContinueWith(Action<Task, object> continueAction, object state, TaskScheduler scheduler)
		{
			return ContinueWith(continueAction, state, CancellationToken.None, TaskContinuationOptions.None, scheduler);
		}

		public Task ContinueWith(Action<Task, object> continueAction, object state, CancellationToken cancellationToken,
		                         TaskContinuationOptions continuationOptions, TaskScheduler scheduler)
		{
			// The caller's state travels as the new task's State, and InvokeDelegate passes it
			// back in.
			var action = new Action<object>(actionState => continueAction(this, actionState));
			var task = new Task(action, state, Task.Current, cancellationToken, continuationOptions.ToTaskCreationOptions());
			task.Scheduler = scheduler;

			ContinueWith(task, continuationOptions);
			return task;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void RunSynchronously()
		{
			RunSynchronously(TaskScheduler.Current);
		}

		public void RunSynchronously(TaskScheduler scheduler)
		{
			// The scheduler may run the task inline. Otherwise Wait spins until it completes and
			// rethrows any stored exception.
			Start(scheduler);
			if (!IsCompleted)
				Wait();
		}

		public void Start()
		{
			Start(TaskScheduler.Default);
		}

		public void Start(TaskScheduler scheduler)
		{
			// Only a task whose raw status is still 0 can start, so a second Start throws.
			var status = Interlocked.CompareExchange(ref _internalStatus, 1, 0);
			if (status != 0)
				throw new InvalidOperationException("The task is not in a valid state to be started.");

			// One unit stands for the task's own work, and attached children add theirs.
			_countToCompletion = 1;
			scheduler.ExecuteOrQueueTask(this);
		}

		public bool Wait(int timeout)
		{
			return InternalWait(timeout, CancellationToken.None);
		}

		public bool Wait(CancellationToken token)
		{
			return InternalWait(-1, token);
		}

		public bool Wait(int millisecondsTimeout, CancellationToken token)
		{
			return InternalWait(millisecondsTimeout, token);
		}

		public void Wait()
		{
			Wait(-1);
		}

		internal void AddException(Exception exception)
		{
			// The first exception is wrapped using its own message. Later ones are merged through
			// Combine.
			var value = _exception != null
				            ? _exception.Combine(exception)
				            : new AggregateException(exception.Message, exception);
			this._exception = value;
		}

		internal bool Execute()
		{
			// Moving the status from 1 to 2 makes the delegate run at most once, and only after
			// Start.
			var origStatus = Interlocked.CompareExchange(ref _internalStatus, 2, 1);
			if (origStatus != 1)
				return false;

			// If cancellation is seen before the run, the delegate is skipped. It still returns
			// true so the scheduler completes the task.
			if (CancellationToken.IsCancellationRequested)
			{
				_internalStatus = 4;
				return true;
			}

			// Exceptions escape to TryExecuteTask, which records them on this task and its parent.
			InvokeDelegate();

			if (CancellationToken.IsCancellationRequested)
			{
				_internalStatus = 4;
				return true;
			}

			return true;
		}

		internal void TryCompleteTask()
		{
			int result = Interlocked.Decrement(ref _countToCompletion);
			if (result <= 0)
			{
				// Only the first caller past zero performs the completion steps.
				var orig = Interlocked.CompareExchange(ref _isCompleted, 1, 0);
				if (orig != 0)
					return; // Work was already completed

				lock (_handleLock)
					if (_handle != null)
						_handle.Set();

				// Completing consumes one unit of the parent's count.
				if (Parent != null)
					Parent.TryCompleteTask();

				List<Continuation> selected = new List<Continuation>();

				// Continuations are snapshotted under the lock and run outside it, so a
				// continuation can register further continuations without deadlocking.
				lock (_continuationLock)
				{
					foreach (var continuation in _continuations.Where(continuation => !continuation.Processed))
					{
						selected.Add(continuation);
						continuation.Processed = true;
					}
				}

				foreach (var continuation in selected)
				{
					RunContinuation(continuation.Task, continuation.ContinuationOptions);
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (_handleLock)
					this._disposed = true;
				if (_handle != null)
				{
					_handle.Close();
				}
			}
		}

		/// <summary>
		/// Tries an Action first, then an Action&lt;object&gt; given State. Any other delegate type
		/// does nothing. Derived classes can override this.
		/// </summary>
		protected virtual void InvokeDelegate()
		{
			var actionDelegate = Delegate as Action;
			if (actionDelegate != null)
			{
				actionDelegate.Invoke();
				return;
			}

			var actionWithStateDelegate = Delegate as Action<object>;
			if (actionWithStateDelegate != null)
				actionWithStateDelegate.Invoke(State);
		}

		protected void ContinueWith(Task task, TaskContinuationOptions continuationOptions)
		{
			bool execute = false;
			Continuation continuation;
			// Adding and checking IsCompleted under the same lock as TryCompleteTask's snapshot
			// means each continuation is handed to RunContinuation exactly once, whether it is
			// registered before or after completion.
			lock (_continuationLock)
			{
				continuation = new Continuation
					               {
						               Task = task,
						               ContinuationOptions = continuationOptions
					               };
				_continuations.Add(continuation);

				if (IsCompleted)
				{
					execute = true;
					continuation.Processed = true;
				}
			}

			if (execute)
				RunContinuation(task, continuationOptions);
		}

		/// <summary>
		/// Called from the child's constructor. It raises this task's count so the parent completes
		/// only after the child's TryCompleteTask.
		/// </summary>
		private void AttachChild(Task task)
		{
			_childTasks.Add(task);
			task.Parent = this;

			Interlocked.Increment(ref _countToCompletion);
		}

		private bool InternalWait(int timeout, CancellationToken token)
		{
			var waitTasks = new List<Task>{this};
			waitTasks.AddRange(_childTasks);

			// Fast path: up to ten yields, returning as soon as the task and all its children have
			// completed.
			for (var i = 0; i < 10; i++)
			{
				Thread.Sleep(0);
				
				if (IsCompleted)
				{
					if (_childTasks.All(t => t.IsCompleted))
					{
						if (_exception != null)
						{
							_exceptionAccessed = true;
							throw _exception;
						}

						return true;
					}
				}
			}

			// Spins on the task itself until it completes, the token is cancelled or the budget
			// runs out.
			var spins = Spins.FromTime(timeout);
			var remainder = Spins.SpinWait(Thread.CurrentThread, spins,() => IsCompleted || token.IsCancellationRequested);

			// Timeout or cancellation before the task completes gives false without throwing.
			if (!IsCompleted)
			{
				return false;
			}
			// The difference between the spin budget and SpinWait's return value becomes the
			// budget for waiting on the children. At zero or below, the children are checked only
			// once.
			var newTimeout = spins - remainder;
			bool success;
			if (newTimeout <= 0)
			{
				success = _childTasks.All(t => t.IsCompleted);
			}
			else
			{
				Spins.SpinWait(Thread.CurrentThread,newTimeout, () => _childTasks.All(t => t.IsCompleted) || token.IsCancellationRequested);
				success = _childTasks.All(t => t.IsCompleted);
			}

			// The stored exception, including any from children, is rethrown only once everything
			// has completed.
			if (success && _exception != null)
			{
                _exceptionAccessed = true;
                throw _exception;
			}

			return success;
		}

		private void RunContinuation(Task continuationTask, TaskContinuationOptions continuationOptions)
		{
		    // Matching checks can only set the decision to run. The NotOn checks come afterwards,
		    // so they override. Example: a canceled antecedent with OnlyOnCanceled|NotOnCanceled
		    // is skipped.
		    var ShouldRunTask = false;
            var taskStatus = Status;

		    if (continuationOptions.HasFlags(TaskContinuationOptions.None))
		    {
		        ShouldRunTask = true;
		    }
            if (taskStatus == TaskStatus.RanToCompletion && !continuationOptions.HasFlags(TaskContinuationOptions.OnlyOnCanceled) && !continuationOptions.HasFlags(TaskContinuationOptions.OnlyOnFaulted))
            {
                ShouldRunTask = true;
            }
            if (taskStatus == TaskStatus.Canceled && continuationOptions.HasFlags(TaskContinuationOptions.OnlyOnCanceled))
            {
                ShouldRunTask = true;
            }
            if (taskStatus == TaskStatus.Faulted && continuationOptions.HasFlags(TaskContinuationOptions.OnlyOnFaulted))
            {
                ShouldRunTask = true;
            }
            if (taskStatus == TaskStatus.RanToCompletion && continuationOptions.HasFlags(TaskContinuationOptions.OnlyOnRanToCompletion))
            {
                ShouldRunTask = true;
            }

            if (taskStatus == TaskStatus.Canceled && continuationOptions.HasFlags(TaskContinuationOptions.NotOnCanceled))
            {
                ShouldRunTask = false;
            }
            if (taskStatus == TaskStatus.Faulted && continuationOptions.HasFlags(TaskContinuationOptions.NotOnFaulted))
            {
                ShouldRunTask = false;
            }
            if (taskStatus == TaskStatus.RanToCompletion && continuationOptions.HasFlags(TaskContinuationOptions.NotOnRanToCompletion))
            {
                ShouldRunTask = false;
            }
            
            if (ShouldRunTask) {
		        try {
		            if (continuationTask.Scheduler == null)
		            {
		                // With no scheduler of its own, the continuation uses the antecedent's
		                // scheduler, then the default.
		                continuationTask.Start(Scheduler ?? TaskScheduler.Default);
		            } else
		            {
		                continuationTask.Start(continuationTask.Scheduler);
		            }
		        } catch (Exception)
		        {		            
		            // If Start throws, for instance because the task was already started, the
		            // continuation is marked Faulted and completed so its own waiters and
		            // continuations still finish.
		            continuationTask.Status = TaskStatus.Faulted;
		            continuationTask.TryCompleteTask();
		        }
		    } else {
		        // A skipped continuation is still completed, as RanToCompletion, without running
		        // its delegate.
		        continuationTask.Status = TaskStatus.RanToCompletion;
		        continuationTask.TryCompleteTask();
		    }
		}

		private class Continuation
		{
			public TaskContinuationOptions ContinuationOptions { get; set; }
			public bool Processed { get; set; }
			public Task Task { get; set; }
		}
	}
}
