/*
 * Exercises the aliased task library: tasks on the default scheduler, a dedicated thread scheduler
 * used through TaskBroker, and a synchronization-context scheduler. It also covers continuations,
 * faults, cancellation, timeouts and attached children. Every test blocks on a result or on a
 * bounded wait, so a hang shows up as a failed assertion after the timeout. Types named like their
 * System.Threading.Tasks counterparts come from the library through the alias, while Thread,
 * ManualResetEvent and Interlocked are the framework's.
 */
extern alias lib;
using System.Linq;
using System.Threading;
using Xunit;
using Task = lib::System.Threading.Tasks.Task;
using TaskScheduler = lib::System.Threading.Tasks.TaskScheduler;
using TaskStatus = lib::System.Threading.Tasks.TaskStatus;
using TaskCreationOptions = lib::System.Threading.Tasks.TaskCreationOptions;
using TaskContinuationOptions = lib::System.Threading.Tasks.TaskContinuationOptions;
using CancellationToken = lib::System.Threading.CancellationToken;
using CancellationTokenSource = lib::System.Threading.CancellationTokenSource;
using AggregateException = lib::System.AggregateException;
using OperationCanceledException = lib::System.OperationCanceledException;
using SynchronizationContext = lib::System.Threading.SynchronizationContext;
using DedicatedTaskScheduler = lib::SELVEREN.CFX.DedicatedTaskScheduler;
using TaskBroker = lib::SELVEREN.CFX.TaskBroker;

namespace SELVEREN.Tests.Part001
{
    // Job 1: run, continue, wait for and cancel work as tasks on the default, dedicated and
    // synchronization-context schedulers.
    public class TaskTests
    {
        [Fact]
        public void TasksRunContinueAndWaitOnTheDefaultDedicatedAndContextSchedulers()
        {
            var slow = lib::System.Threading.Tasks.Task<int>.Run(() => { Thread.Sleep(100); return 40; });
            // The continuation reads t.Result only after slow ends, giving 40 + 2 = 42, and
            // blocking on next.Result means slow has finished before its status is checked.
            var next = slow.ContinueWith(t => t.Result + 2);
            Assert.Equal(42, next.Result);
            Assert.Equal(TaskStatus.RanToCompletion, slow.Status);

            // The scheduler owns a thread, which the try/finally disposes even when an assertion
            // fails.
            var scheduler = new DedicatedTaskScheduler(ThreadPriority.Normal, true, "test");
            try
            {
                var broker = new TaskBroker(scheduler);
                // RunTask runs the function on the scheduler's thread and returns its result, so
                // the thread id seen inside matches ThreadId.
                Assert.Equal(scheduler.ThreadId, broker.RunTask(() => Thread.CurrentThread.ManagedThreadId));
                var ran = 0;
                // RunTask with an action also waits for it, so ran is already 1 straight after the
                // call.
                broker.RunTask(() => { ran++; });
                Assert.Equal(1, ran);
            }
            finally
            {
                scheduler.Dispose();
            }

            var onContext = 0;
            var task = new Task(() => Interlocked.Increment(ref onContext));
            // Starts the task on a scheduler built from the test thread's current context, and the
            // bounded wait keeps a stuck post from hanging the test.
            task.Start(TaskScheduler.FromCurrentSynchronizationContext());
            Assert.True(task.Wait(5000));
            Assert.Equal(1, onContext);
        }

        [Fact]
        public void ResultWaitsForTheFunctionToEnd()
        {
            var task = lib::System.Threading.Tasks.Task<int>.Run(() => { Thread.Sleep(200); return 7; });
            Assert.Equal(7, task.Result);
        }

        [Fact]
        public void AFaultSurfacesAsAggregateExceptionAndPicksTheContinuation()
        {
            var task = Task.Run(() => { throw new System.InvalidOperationException("boom"); });
            // Wait rethrows the fault wrapped in an AggregateException whose single inner
            // exception is the original.
            var error = Assert.Throws<AggregateException>(() => task.Wait(5000));
            Assert.IsType<System.InvalidOperationException>(error.InnerExceptions.Single());
            Assert.Equal(TaskStatus.Faulted, task.Status);

            // Only the OnlyOnFaulted continuation runs its body, yet WaitAll still returns true,
            // so the skipped one counts as ended too.
            var onFault = task.ContinueWith(t => { }, TaskContinuationOptions.OnlyOnFaulted);
            var onSuccess = task.ContinueWith(t => { }, TaskContinuationOptions.OnlyOnRanToCompletion);
            Assert.True(Task.WaitAll(new[] { onFault, onSuccess }, 5000));
            Assert.Equal(TaskStatus.RanToCompletion, onFault.Status);

            var failing = lib::System.Threading.Tasks.Task<int>.Run(() => { throw new System.ArgumentException(); });
            // Reading Result of a faulted task throws the same kind of wrapper.
            Assert.Throws<AggregateException>(() => failing.Result);
        }

        [Fact]
        public void CancellationStopsWorkBeforeAndWhileItRuns()
        {
            var source = new CancellationTokenSource();
            // The token is cancelled before Run, so the task goes straight to Canceled and its
            // delegate never runs.
            source.Cancel();
            var neverRun = false;
            var early = Task.Run(() => neverRun = true, source.Token);
            Assert.True(early.Wait(5000));
            Assert.Equal(TaskStatus.Canceled, early.Status);
            Assert.False(neverRun);
            Assert.True(new CancellationToken(true).IsCancellationRequested);
            // A factory built with the cancelled token cancels its tasks the same way.
            var byFactory = new lib::System.Threading.Tasks.TaskFactory(source.Token).StartNew(() => { neverRun = true; }, TaskCreationOptions.None);
            Assert.True(byFactory.Wait(5000));
            Assert.Equal(TaskStatus.Canceled, byFactory.Status);
            Assert.False(neverRun);

            var running = new CancellationTokenSource();
            var started = new ManualResetEvent(false);
            var token = running.Token;
            // The token is checked inside the loop but not passed to Run; cancelling makes the
            // next check throw, and Wait surfaces that as an OperationCanceledException inside an
            // AggregateException.
            var loop = Task.Run(() =>
            {
                started.Set();
                while (true)
                {
                    token.ThrowIfCancellationRequested();
                    Thread.Sleep(5);
                }
            });
            // Waiting for started ensures cancellation arrives while the loop runs rather than
            // before it starts.
            Assert.True(started.WaitOne(5000));
            running.Cancel();
            var error = Assert.Throws<AggregateException>(() => loop.Wait(5000));
            Assert.IsType<OperationCanceledException>(error.InnerExceptions.Single());

            var stopping = new CancellationTokenSource();
            var polled = stopping.Token;
            // The event is reused, so it is cleared before the second loop sets it.
            started.Reset();
            // Here the token is given to Run and the loop simply returns once it sees
            // cancellation, and the test expects Canceled rather than RanToCompletion for that
            // ending.
            var polling = Task.Run(() => { started.Set(); while (!polled.IsCancellationRequested) Thread.Sleep(5); }, polled);
            Assert.True(started.WaitOne(5000));
            stopping.Cancel();
            Assert.True(polling.Wait(5000));
            Assert.Equal(TaskStatus.Canceled, polling.Status);
        }

        [Fact]
        public void WaitsHonourTheirTimeoutsAndATaskStartsOnce()
        {
            var gate = new ManualResetEvent(false);
            var blocked = Task.Run(() => gate.WaitOne(5000));
            // blocked holds on the gate for up to 5 s, so a 50 ms wait returns false, and WaitAll
            // also returns false while one task is unfinished.
            Assert.False(blocked.Wait(50));
            Assert.False(Task.WaitAll(new[] { blocked, Task.Run(() => { }) }, 50));
            // Opening the gate lets blocked end well inside the 5 s wait.
            gate.Set();
            Assert.True(blocked.Wait(5000));
            // A task that has already been started cannot be started again.
            Assert.Throws<System.InvalidOperationException>(() => blocked.Start());
        }

        [Fact]
        public void BothAttachedChildrenEndBeforeTheirParent()
        {
            var second = false;
            var parent = Task.Run(() =>
            {
                // Both children are attached, so parent's Wait returns only after the 200 ms child
                // has set second, and the assertion on second depends on that.
                new Task(() => { }, TaskCreationOptions.AttachedToParent).Start();
                new Task(() => { Thread.Sleep(200); second = true; }, TaskCreationOptions.AttachedToParent).Start();
            });
            Assert.True(parent.Wait(5000));
            Assert.True(second);
        }
    }
}
