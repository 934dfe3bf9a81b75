using System.Collections.Generic;
using System.Threading;

namespace System.Threading.Tasks
{
    internal class ThreadPoolTaskScheduler : TaskScheduler
    {
        // By default thread pool doesn't limit concurrency
        public override int MaximumConcurrencyLevel { get { return Int32.MaxValue; } }

        private readonly List<Task> _queuedTasks = new List<Task>();
        private readonly object _taskLock = new object();

        protected override void QueueTask(Task task)
        {
            lock (_taskLock)
            {
                _queuedTasks.Add(task);
            }
            ThreadPool.QueueUserWorkItem(RunTask, task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            List<Task> copy;
            lock(_taskLock)
            {
                copy = new List<Task>(_queuedTasks);
            }
            return copy;
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviuslyQueued)
        {
            // If the parent task is launched with this scheduler (it is running in the local thread)
            // it is cheapper to run the child inline than queue
            if (task.Parent != null && task.Parent.Scheduler.Id == this.Id)
            {
                RunTask(task);
                return true;
            }
            return false;
        }

		private void RunTask (object context)
		{
			Task task = context as Task;
			if (task == null)
				return;

			RunTask (task);
		}
		
        private void RunTask(Task task)
        {
            lock (_taskLock)
            {
                if (_queuedTasks.Contains(task))
                    _queuedTasks.Remove(task);
            }
            TryExecuteTask(task);
        }
    }
}
