/*
 * Adds a result-producing task on top of the base Task. Its constructors pass either a
 * parameterless or a state-taking function, with an optional cancellation token and creation
 * options, to the base constructor along with Current. When the task runs, the overridden
 * InvokeDelegate calls the stored function and saves its return value in Result. Every
 * ContinueWith overload leads to one of three full forms. Each wraps the callback in a closure
 * that captures this antecedent, builds a continuation task with converted options and the given
 * scheduler, registers it through the base ContinueWith(Task, options) and returns it.
 */
namespace System.Threading.Tasks
{
    public class Task<TResult> : Task
    {
        public Task(Func<TResult> function) :
            this(function, CancellationToken.None, TaskCreationOptions.None)
        {
        }

        public Task(Func<TResult> function, CancellationToken token) :
            this(function, token, TaskCreationOptions.None)
        {
        }

        public Task(Func<TResult> function, TaskCreationOptions creationOptions) :
            this(function, CancellationToken.None, creationOptions)
        {
        }

        /// <summary>
        /// All four function-only constructors end here. State is null, so InvokeDelegate takes its
        /// Func&lt;TResult&gt; branch.
        /// </summary>
        public Task(Func<TResult> function, CancellationToken token, TaskCreationOptions creationOptions) :
            base(function, null, Current, token, creationOptions)
        {
        }

        public Task(Func<object, TResult> function, object state) :
            this(function, state, CancellationToken.None, TaskCreationOptions.None)
        {
        }

        public Task(Func<object, TResult> function, object state, CancellationToken token) :
            this(function, state, token, TaskCreationOptions.None)
        {
        }

        public Task(Func<object, TResult> function, object state, TaskCreationOptions creationOptions) :
            this(function, state, CancellationToken.None, creationOptions)
        {
        }

        /// <summary>
        /// All state-taking constructors end here. The base stores the state object, and
        /// InvokeDelegate hands it back to the function as State.
        /// </summary>
        public Task(Func<object, TResult> function, object state, CancellationToken token, TaskCreationOptions creationOptions) :
            base(function, state, Current, token, creationOptions)
        {
        }

        public Task ContinueWith(Action<Task<TResult>> continueAction)
        {
            return ContinueWith(continueAction, CancellationToken.None, TaskContinuationOptions.None, null);
        }

        public Task ContinueWith(Action<Task<TResult>> continueAction, CancellationToken cancellationToken)
        {
            return ContinueWith(continueAction, cancellationToken, TaskContinuationOptions.None, null);
        }

        public Task ContinueWith(Action<Task<TResult>> continueAction, TaskContinuationOptions taskContinuationOptions)
        {
            return ContinueWith(continueAction, CancellationToken.None, taskContinuationOptions, null);
        }

        public Task ContinueWith(Action<Task<TResult>> continueAction, TaskScheduler scheduler)
        {
            return ContinueWith(continueAction, CancellationToken.None, TaskContinuationOptions.None, scheduler);
        }

        public Task ContinueWith(Action<Task<TResult>> continueAction, CancellationToken cancellationToken,
            TaskContinuationOptions continuationOptions,
            TaskScheduler scheduler)
        {
            // The closure passes this antecedent, so the callback can read its Result or status
            // when it runs.
            Action continuationAction = () => continueAction(this);

            //Create a task to handle continuation options.
            var continuationTask = new Task(continuationAction, null, Current, cancellationToken,
                continuationOptions.ToTaskCreationOptions()){Scheduler = scheduler};

            // The base ContinueWith receives both the built task and the untranslated continuation
            // options. The same task object is returned so callers can wait on it or chain from
            // it.
            ContinueWith(continuationTask, continuationOptions);

            return continuationTask;
        }

        /// <summary>
        /// Function continuations produce the same TResult as this antecedent, so they return
        /// Task&lt;TResult&gt; rather than a task of a new result type.
        /// </summary>
        public Task<TResult> ContinueWith(Func<Task<TResult>, TResult> continueFunction)
        {
            return ContinueWith(continueFunction, CancellationToken.None, TaskContinuationOptions.None, null);
        }

        public Task<TResult> ContinueWith(Func<Task<TResult>, TResult> continueFunction, CancellationToken
            cancellationToken)
        {
            return ContinueWith(continueFunction, cancellationToken, TaskContinuationOptions.None, null);  
        }

        public Task<TResult> ContinueWith(Func<Task<TResult>, TResult> continueFunction, 
            TaskContinuationOptions taskContinuationOptions)
        {
            return ContinueWith(continueFunction, CancellationToken.None, taskContinuationOptions, null);
        }

        public Task<TResult> ContinueWith(Func<Task<TResult>, TResult> continueFunction, TaskScheduler scheduler)
        {
            return ContinueWith(continueFunction, CancellationToken.None, TaskContinuationOptions.None, scheduler);
        }

        public Task<TResult> ContinueWith(Func<Task<TResult>, TResult> continueFunction, CancellationToken cancellationToken,
            TaskContinuationOptions continuationOptions,
            TaskScheduler scheduler)
        {
            // Wrapping the callback as Func<TResult> makes InvokeDelegate's first branch run it
            // and fill the continuation's own Result.
            Func<TResult> continuationFunction = () => continueFunction(this);

            //Create a task to handle continuation options.
            var continuationTask = new Task<TResult>(continuationFunction, cancellationToken, 
                continuationOptions.ToTaskCreationOptions()){Scheduler = scheduler};

            ContinueWith(continuationTask, continuationOptions);

            return continuationTask;
        }

        public Task<TResult> ContinueWith(Func<Task<TResult>, object, TResult> continueFunction, object state)
        {
            return ContinueWith(continueFunction, state, CancellationToken.None, TaskContinuationOptions.None, null);
        }

        public Task<TResult> ContinueWith(Func<Task<TResult>, object, TResult> continueFunction, object state, 
            CancellationToken cancellationToken)
        {
            return ContinueWith(continueFunction, state, cancellationToken, TaskContinuationOptions.None, null);
        }

        public Task<TResult> ContinueWith(Func<Task<TResult>, object, TResult> continueFunction, object state,
            TaskContinuationOptions taskContinuationOptions)
        {
            return ContinueWith(continueFunction, state, CancellationToken.None, taskContinuationOptions, null);
        }

        public Task<TResult> ContinueWith(Func<Task<TResult>, object, TResult> continueFunction, object state, 
            TaskScheduler scheduler)
        {
            return ContinueWith(continueFunction, state, CancellationToken.None, TaskContinuationOptions.None, scheduler);
        }

        public Task<TResult> ContinueWith(Func<Task<TResult>, object, TResult> continueFunction, object state, 
            CancellationToken cancellationToken, 
            TaskContinuationOptions continuationOptions, 
            TaskScheduler scheduler)
        {
            // The state given here becomes the continuation's State. InvokeDelegate's second
            // branch passes it back to this lambda, which forwards it to continueFunction as its
            // second argument.
            Func<object, TResult> continuationFunction = functionState => continueFunction(this, functionState);

            //Create a task to handle continuation options.
            var continuationTask = new Task<TResult>(continuationFunction, state, 
                cancellationToken, continuationOptions.ToTaskCreationOptions())
                                       {
                                           Scheduler = scheduler
                                       };

            ContinueWith(continuationTask, continuationOptions);

            return continuationTask;
        }

        private TResult _result;

        /// <summary>
        /// Set only inside InvokeDelegate. Reading it waits until the task has ended, and throws
        /// the task's AggregateException if the function threw.
        /// </summary>
        public TResult Result
        {
            get { Wait(); return _result; }
            private set { _result = value; }
        }

        /// <summary>
        /// One factory instance is shared per closed generic type; for example, all code using
        /// Task&lt;int&gt; shares Task&lt;int&gt;.Factory.
        /// </summary>
        public static readonly TaskFactory<TResult> Factory = new TaskFactory<TResult>();

        /// <summary>
        /// Creates the task and starts it at once on TaskScheduler.Default, so the returned task is
        /// already scheduled.
        /// </summary>
        public static Task<TResult> Run(Func<TResult> function)
        {
            var task = new Task<TResult>(function);
            task.Start(TaskScheduler.Default);
            return task;
        }

        public static Task<TResult> Run(Func<TResult> function, CancellationToken cancellationToken)
        {
            var task = new Task<TResult>(function, cancellationToken);
            task.Start(TaskScheduler.Default);
            return task;
        }

        /// <summary>
        /// Tries the parameterless shape first, then the state-taking shape. If Delegate is
        /// neither, nothing runs and Result is left unchanged. Exceptions from the function
        /// propagate out of this method to its caller.
        /// </summary>
        protected override void InvokeDelegate()
        {
            var func = Delegate as Func<TResult>;

            if (func != null)
            {
                TResult result = func();

                Result = result;
            }
            else
            {
                var stateFunc = Delegate as Func<object, TResult>;

                if (stateFunc != null)
                {
                    TResult result = stateFunc(State);

                    Result = result;
                }
            }
        }
    }
}
