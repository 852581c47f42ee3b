/*
 * Checks that WorkQueue runs no more items at once than ConcurrentLimit, that one item's exception
 * marks only that item Failing, and that waiting items start by priority. TestItem records start
 * order and peak concurrency in statics, which each test resets first. Parallel test runs are
 * disabled for the assembly, so these statics are not shared between tests running at the same
 * time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace LotusNotesAgent.Tests
{
    public class WorkQueueTests
    {
        private class TestItem : WorkItem
        {
            /// <summary>
            /// Counts items currently inside Perform; it and MaxRunning change only under the lock
            /// on Started, so the recorded peak holds across worker threads.
            /// </summary>
            private static int _running;
            public static int MaxRunning;
            public static readonly List<string> Started = new List<string>();
            public string Name;
            public Exception Failure;
            /// <summary>
            /// Set by default so Perform passes straight through; a test gives an unset event to
            /// hold an item until it releases it.
            /// </summary>
            public ManualResetEventSlim Release = new ManualResetEventSlim(true);

            public override void Perform()
            {
                lock (Started)
                {
                    Started.Add(Name);
                    MaxRunning = Math.Max(MaxRunning, ++_running);
                }
                Release.Wait();
                // Keeps each item running long enough for items to overlap, so the limit is
                // actually reached.
                Thread.Sleep(100);
                lock (Started)
                {
                    _running--;
                }
                // Thrown only after the running count is lowered, so a failing item does not raise
                // the peak seen by later items.
                if (Failure != null)
                {
                    throw Failure;
                }
            }
        }

        /// <summary>
        /// Polls every 20 ms and fails the test after ten seconds instead of hanging.
        /// </summary>
        private static void WaitUntilEmpty(WorkQueue queue)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (queue.Count > 0)
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "The queue did not empty.");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void RunsAtMostTheLimitAtOnceAndAFailureStopsNoOther()
        {
            WorkQueue queue = new WorkQueue { ConcurrentLimit = 2 };
            InvalidOperationException failure = new InvalidOperationException("boom");
            TestItem[] items = { new TestItem { Name = "a" }, new TestItem { Name = "b", Failure = failure }, new TestItem { Name = "c" }, new TestItem { Name = "d" } };
            TestItem.MaxRunning = 0;

            foreach (TestItem item in items)
            {
                queue.Add(item);
            }
            Assert.Equal(4, queue.Count);
            WaitUntilEmpty(queue);

            // A peak of exactly 2 shows the limit was reached and never passed.
            Assert.Equal(2, TestItem.MaxRunning);
            Assert.Equal(WorkItemState.Failing, items[1].State);
            Assert.Same(failure, items[1].FailedException);
            Assert.All(new[] { items[0], items[2], items[3] }, i => Assert.Equal(WorkItemState.Completed, i.State));
        }

        [Fact]
        public void TheHighestPriorityRunsFirst()
        {
            WorkQueue queue = new WorkQueue { ConcurrentLimit = 1 };
            TestItem blocker = new TestItem { Name = "blocker", Release = new ManualResetEventSlim(false) };
            lock (TestItem.Started)
            {
                TestItem.Started.Clear();
            }

            queue.Add(blocker);
            queue.Add(new TestItem { Name = "low", Priority = ThreadPriority.BelowNormal });
            queue.Add(new TestItem { Name = "high", Priority = ThreadPriority.Highest });
            queue.Add(new TestItem { Name = "normal" });
            blocker.Release.Set();
            WaitUntilEmpty(queue);

            // The blocker holds the only slot until the other three are queued, so their order
            // comes from Priority alone. The item left at its default priority runs between
            // Highest and BelowNormal.
            Assert.Equal(new[] { "blocker", "high", "normal", "low" }, TestItem.Started);
        }
    }
}
