/*
 * Tests the library's own concurrent collections and helpers: BlockingCollection, ConcurrentStack,
 * Lazy, Tuple, ThreadLocal and ObserverList. They are reached through the lib alias so they are
 * not mixed up with the BCL types of the same names. Behaviour across threads is driven by plain
 * threads and by LaterOnAnotherThread, which acts after 200 ms so the test thread is already
 * blocked. LastItemQueue hooks TryTake so that an item and completion arrive between a failed take
 * and the check that follows it.
 */
extern alias lib;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using ConcurrentStack = lib::System.Collections.Concurrent.ConcurrentStack<int>;
using ObserverList = lib::System.ObserverList<int>;
using Lazy = lib::System.Lazy<int>;
using Tuple = lib::System.Tuple<string>;
using ThreadLocal = lib::System.ThreadLocal<int>;

namespace SELVEREN.Tests.Part001
{
    // Job 2: hand items between threads and keep shared state.
    public class CollectionTests
    {
        /// <summary>
        /// A capacity of 0 means unbounded; any other value becomes the bound.
        /// </summary>
        private static lib::System.Collections.Concurrent.BlockingCollection<int> NewQueue(int capacity = 0)
        {
            // As the track writer builds it: over the BCL queue.
            return capacity == 0
                ? new lib::System.Collections.Concurrent.BlockingCollection<int>(new ConcurrentQueue<int>())
                : new lib::System.Collections.Concurrent.BlockingCollection<int>(new ConcurrentQueue<int>(), capacity);
        }

        [Fact]
        public void ItemsPassBetweenThreadsAndSharedStateHolds()
        {
            var queue = NewQueue();
            var consumed = new List<int>();
            // The consumer ends only after CompleteAdding and an empty queue, which is what lets
            // the Join return.
            var consumer = new Thread(() => consumed.AddRange(queue.GetConsumingEnumerable()));
            consumer.Start();
            for (var i = 1; i <= 100; i++) queue.Add(i);
            queue.CompleteAdding();
            Assert.True(consumer.Join(10000));
            // The queue keeps FIFO order, so the items come out as 1 to 100.
            Assert.Equal(Enumerable.Range(1, 100), consumed);

            var stack = new ConcurrentStack();
            // The parallel pushes land in any order, so they are compared after sorting.
            Enumerable.Range(1, 3).AsParallel().ForAll(stack.Push);
            Assert.Equal(new[] { 1, 2, 3 }, stack.OrderBy(i => i));
            stack.Push(4);
            // Enumerating the stack must give the same order as its ToArray snapshot.
            Assert.Equal(stack.ToArray(), stack);
            Assert.Equal(4, stack.First());
            // A BlockingCollection over the stack takes from the top, so it returns the last
            // pushed item, 4, and leaves 3 items.
            Assert.Equal(4, new lib::System.Collections.Concurrent.BlockingCollection<int>(stack).Take());
            Assert.Equal(3, stack.Count);

            var created = 0;
            // Interlocked counts factory runs; eight parallel reads all getting 1, with created at
            // 1, show the factory ran exactly once.
            var lazy = new Lazy(() => Interlocked.Increment(ref created));
            Assert.False(lazy.IsValueCreated);
            var values = Enumerable.Range(0, 8).AsParallel().Select(_ => lazy.Value).ToArray();
            Assert.All(values, v => Assert.Equal(1, v));
            Assert.Equal(1, created);

            Assert.Equal("a", new Tuple("a").Item1);

            var local = new ThreadLocal();
            local.SetValue(5);
            var other = -1;
            var thread = new Thread(() => other = local.Value);
            thread.Start();
            thread.Join();
            Assert.Equal(5, local.Value);
            // The value was set on the test thread only, so the other thread sees the default 0.
            Assert.Equal(0, other);
        }

        [Fact]
        public void BoundsTimeoutsAndCompletionAreKept()
        {
            var queue = NewQueue(1);
            Assert.True(queue.TryAdd(1, 100));
            // With capacity 1 the queue is full, so the second add gives up after 60 ms.
            Assert.False(queue.TryAdd(2, 60));
            Assert.Equal(1, queue.Take());
            Assert.False(queue.TryTake(out var none, 60));
            queue.CompleteAdding();
            Assert.Throws<System.InvalidOperationException>(() => queue.Add(3));
            Assert.Empty(queue.GetConsumingEnumerable());
            Assert.Throws<System.InvalidOperationException>(() => queue.Take());
            // Once adding is complete and the queue is empty, an infinite TryTake returns false
            // instead of blocking.
            Assert.False(queue.TryTake(out none, -1));

            // The last item and the completion arrive between a failed take and the check after it.
            var late = new LastItemQueue();
            // Owner is set after construction because the queue needs the collection it backs.
            late.Owner = new lib::System.Collections.Concurrent.BlockingCollection<int>(late);
            // The enumeration must still yield 7, so after a failed take it has to look again
            // before treating the collection as finished.
            Assert.Equal(new[] { 7 }, late.Owner.GetConsumingEnumerable());
        }

        private sealed class LastItemQueue : ConcurrentQueue<int>, IProducerConsumerCollection<int>
        {
            public lib::System.Collections.Concurrent.BlockingCollection<int> Owner;
            private bool _added;

            /// <summary>
            /// BlockingCollection calls TryTake through the interface. The first take that fails
            /// adds 7 and completes adding, only once, and still returns false.
            /// </summary>
            bool IProducerConsumerCollection<int>.TryTake(out int item)
            {
                if (TryDequeue(out item)) return true;
                if (!_added)
                {
                    _added = true;
                    Owner.Add(7);
                    Owner.CompleteAdding();
                }
                return false;
            }
        }

        [Fact]
        public void AZeroTimeoutTriesOnceAndMinusOneWaitsForTheOtherThread()
        {
            var queue = NewQueue();
            // A zero timeout tries once and succeeds because the queue has room.
            Assert.True(queue.TryAdd(5, 0));
            Assert.Equal(5, queue.Take());

            // The token is never cancelled; it only selects the overloads that take one.
            var token = new lib::System.Threading.CancellationTokenSource().Token;
            var bounded = NewQueue(2);
            Assert.True(bounded.TryAdd(1, 0, token));
            Assert.True(bounded.TryAdd(2, -1, token));
            Assert.Equal(new[] { 1, 2 }, bounded.ToArray());

            // Full: -1 waits until a consumer takes an item, then adds.
            LaterOnAnotherThread(() => bounded.Take());
            // The queue holds 2 of 2, so this waits until the delayed Take frees a slot.
            Assert.True(bounded.TryAdd(3, -1));
            LaterOnAnotherThread(() => bounded.Take());
            Assert.True(bounded.TryAdd(4, -1, token));
            // The two delayed takes removed 1 and 2, leaving 3 and 4 in order.
            Assert.Equal(new[] { 3, 4 }, bounded.ToArray());

            // Empty: -1 waits until a producer adds an item.
            var empty = NewQueue(1);
            LaterOnAnotherThread(() => empty.Add(7));
            // The queue is empty, so this waits until the delayed Add supplies 7.
            Assert.True(empty.TryTake(out var item, -1));
            Assert.Equal(7, item);
            LaterOnAnotherThread(() => empty.Add(8));
            Assert.True(empty.TryTake(out item, -1, token));
            Assert.Equal(8, item);
        }

        private static void LaterOnAnotherThread(System.Action action)
        {
            // The 200 ms delay lets the caller reach its wait first; the thread is not joined.
            new Thread(() => { Thread.Sleep(200); action(); }).Start();
        }

        [Fact]
        public void StackCopyToAnArrayLeavesTheSlotsAroundTheItems()
        {
            var stack = new ConcurrentStack();
            for (var i = 1; i <= 3; i++) stack.Push(i);
            // Typed as System.Array so the call binds to the CopyTo overload that takes an Array.
            System.Array target = new[] { 9, 9, 9, 9, 9 };
            stack.CopyTo(target, 1);
            // Items are copied top first from index 1, as 3, 2 and 1, leaving the 9s at indexes 0
            // and 4.
            Assert.Equal(new[] { 9, 3, 2, 1, 9 }, target);
        }

        [Fact]
        public void ObserversHearEachValueUntilTheyUnsubscribeAndCompletionOnce()
        {
            var list = new ObserverList();
            var first = new Recorder();
            var second = new Recorder();
            var subscription = list.AddObserver(first);
            list.AddObserver(second);
            list.OnNext(1);
            // Disposing the subscription removes first, so only second hears the later calls.
            subscription.Dispose();
            list.OnNext(2);
            list.OnError(new System.Exception("x"));
            list.Dispose();
            // The second Dispose must not complete again, so done appears once.
            list.Dispose();
            Assert.Equal(new[] { "1" }, first.Seen);
            Assert.Equal(new[] { "1", "2", "error", "done" }, second.Seen);
            // A null observer is refused, even after the list has been disposed.
            Assert.Throws<System.ArgumentNullException>(() => list.AddObserver(null));
        }

        private class Recorder : System.IObserver<int>
        {
            /// <summary>
            /// Records each call as a string in order: the value, "error" or "done".
            /// </summary>
            public readonly List<string> Seen = new List<string>();
            public void OnNext(int value) { Seen.Add(value.ToString()); }
            public void OnError(System.Exception error) { Seen.Add("error"); }
            public void OnCompleted() { Seen.Add("done"); }
        }
    }
}
