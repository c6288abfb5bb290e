/*
 * Tests of the list types ArrayList<T>, ArrayListSlim<T> and MapArrayList<TKey, TValue>, and of
 * Compare2Lists<T>, each test building its own lists. The shared Unsorted array and the Descending
 * comparer feed the sorting tests, and the expected arrays trace each operation's result. Only the
 * lock test starts a second thread; it holds the list's lock so the list's own calls time out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HelperLibrary.ScheduleEngine;
using Xunit;

namespace HelperLibrary.Tests
{
    public class CollectionTests
    {
        /// <summary>
        /// Seven distinct numbers; sorted they give 1, 2, 3, 5, 7, 8, 9, so 4 and 6 are absent and
        /// each value's index is known.
        /// </summary>
        private static readonly int[] Unsorted = { 5, 1, 9, 3, 7, 2, 8 };

        /// <summary>
        /// Swapping the operands reverses the order, so lists sorted with it run from 9 down to 1.
        /// </summary>
        private class Descending : IComparer<int>
        {
            public int Compare(int x, int y) { return y.CompareTo(x); }
        }

        [Fact]
        public void TypedList_RaisesEvents_BinaryAdds_QueuesStacksAndSearches()
        {
            ArrayList<int> list = new ArrayList<int>();
            List<string> events = new List<string>();
            list.ItemInserted += e => events.Add("+" + e.Tag);
            list.ItemRemoved += e => events.Add("-" + e.Tag);

            // Each BinaryAdd puts the item at its sorted place, so the list is sorted after every
            // step and raises seven ItemInserted events.
            foreach (int i in Unsorted) list.BinaryAdd(i);
            Assert.Equal(new[] { 1, 2, 3, 5, 7, 8, 9 }, list.ToArray());
            // 7 is at index 4 of 1, 2, 3, 5, 7, 8, 9, and 5 at index 3.
            Assert.Equal(4, list.BinarySearch(7));
            Assert.Equal(3, list.Search(5));

            // Enqueue adds a second 5, and RemoveDuplicate takes it out again, so the list goes
            // back to seven items.
            list.Enqueue(5);
            list.Sort();
            list.RemoveDuplicate();
            Assert.Equal(new[] { 1, 2, 3, 5, 7, 8, 9 }, list.ToArray());
            Assert.Equal(1, list.Dequeue());
            list.Push(10);
            Assert.Equal(10, list.Pop());
            // Skip(7) passes over the BinaryAdd inserts; Sort adds no event, RemoveDuplicate
            // removes one 5, and Dequeue removes the 1 it returns.
            Assert.Equal(new[] { "+5", "-5", "-1", "+10", "-10" }, events.Skip(7));

            // Items of another type, and null, are added silently and can still be removed.
            list.AddRange(new object[] { "text", null });
            list.RemoveAt(list.Count - 1);
            list.Clear();
            Assert.Empty(list);
        }

        [Fact]
        public void BinaryAdd_WithComparer_KeepsListSorted()
        {
            ArrayList<int> list = new ArrayList<int>();
            foreach (int i in Unsorted) list.BinaryAdd(i, System.Collections.Generic.Comparer<int>.Default);
            Assert.Equal(new[] { 1, 2, 3, 5, 7, 8, 9 }, list.ToArray());

            ArrayListSlim<int> slim = new ArrayListSlim<int>();
            // With Descending, BinaryAdd on the slim list keeps the order from high to low.
            foreach (int i in Unsorted) slim.BinaryAdd(i, new Descending());
            Assert.Equal(new[] { 9, 8, 7, 5, 3, 2, 1 }, slim.ToArray());
        }

        [Fact]
        public void ThreadSafeList_CancelledInsertingAddsNothing()
        {
            ArrayListSlim<int> list = new ArrayListSlim<int>();
            int inserted = 0;
            // Negative items are cancelled, so only the 1 reaches the list and raises Inserted.
            list.Inserting += (s, e) => e.Cancel = e.Tag < 0;
            list.Inserted += (s, e) => inserted++;

            list.Add(1);
            list.Add(-1);
            list.Insert(0, -2);
            // A cancelled BinaryAdd returns -1 rather than an index.
            Assert.Equal(-1, list.BinaryAdd(-3));
            Assert.Equal(new[] { 1 }, list.ToArray());
            Assert.Equal(1, inserted);
        }

        [Fact]
        public void ThreadSafeList_RemoveSaysWhetherTheItemWasThere()
        {
            // The same checks run on a list from each of the two constructors.
            foreach (ArrayListSlim<int> list in new[] { new ArrayListSlim<int>(), new ArrayListSlim<int>(true, 100) })
            {
                foreach (int i in new[] { 1, 2, 3 }) list.Add(i);
                int removed = 0;
                list.Removed += (s, e) => removed++;
                // Removing an absent item returns false, raises no Removed and leaves the items as
                // they were.
                Assert.False(list.Remove(99));
                Assert.Equal(0, removed);
                Assert.Equal(new[] { 1, 2, 3 }, list.ToArray());
                Assert.True(list.Remove(2));
                Assert.Equal(new[] { 1, 3 }, list.ToArray());
            }
        }

        [Fact]
        public void ThreadSafeList_LockHeldElsewhere_TimesOut()
        {
            ArrayListSlim<int> list = new ArrayListSlim<int>(true, 100);
            list.Add(1);
            using (ManualResetEvent held = new ManualResetEvent(false))
            using (ManualResetEvent release = new ManualResetEvent(false))
            {
                // The holder takes the write lock and keeps it until release is set, so every list
                // call made meanwhile must wait for it.
                Thread holder = new Thread(() => { list.ArrayLock.EnterWriteLock(); held.Set(); release.WaitOne(); list.ArrayLock.ExitWriteLock(); });
                holder.Start();
                // Waiting for held ensures the lock is taken before Add is tried.
                held.WaitOne();
                TimeoutException ex = Assert.Throws<TimeoutException>(() => list.Add(2));
                Assert.Equal(ArrayListSlim<int>.TimeoutMsg, ex.Message);
                // A read through the indexer waits for the lock too, and times out the same way.
                Assert.Throws<TimeoutException>(() => { int x = list[0]; });
                release.Set();
                // After the holder has let go of the lock and ended, Add works again.
                holder.Join();
            }
            list.Add(2);
            Assert.Equal(2, list.Count);
        }

        [Fact]
        public void ThreadSafeList_EnumeratesARangeOrToTheEnd()
        {
            ArrayListSlim<int> list = new ArrayListSlim<int>();
            for (int i = 0; i < 6; i++) list.Add(i * 10);

            Assert.Equal(new[] { 0, 10, 20, 30, 40, 50 }, list.ToList());

            // Index 2 and count 3 give the items at indexes 2, 3 and 4.
            IEnumerator<int> range = list.GetEnumerator(2, 3);
            List<int> seen = new List<int>();
            while (range.MoveNext()) seen.Add(range.Current);
            Assert.Equal(new[] { 20, 30, 40 }, seen);

            // Reset goes back to the start index of the range, not to index 0.
            range.Reset();
            Assert.True(range.MoveNext());
            Assert.Equal(20, range.Current);

            // A count of -1 reads from index 4 up to the list's end.
            IEnumerator<int> toEnd = list.GetEnumerator(4, -1);
            seen.Clear();
            while (toEnd.MoveNext()) seen.Add(toEnd.Current);
            Assert.Equal(new[] { 40, 50 }, seen);

            // CopyTo writes the list after arrayIndex, and refuses a copy past the array's end.
            int[] copy = new int[7];
            list.CopyTo(copy, 1);
            // copy[0] keeps its default 0, and the six items fill indexes 1 to 6.
            Assert.Equal(new[] { 0, 0, 10, 20, 30, 40, 50 }, copy);
            // Four items from array index 1 need five slots, and the array has four.
            Assert.Throws<ProgramException>(() => list.CopyTo(0, new int[4], 1, 4));
        }

        [Fact]
        public void ThreadSafeList_SortsAndSearchesWithAComparer()
        {
            ArrayListSlim<int> list = new ArrayListSlim<int>(Unsorted);
            list.Sort(new Descending());
            Assert.Equal(new[] { 9, 8, 7, 5, 3, 2, 1 }, list.ToArray());
            // In 9, 8, 7, 5, 3, 2, 1, 5 is at index 3 and 2 at index 5; Search gives -1 for an
            // absent 4.
            Assert.Equal(3, list.BinarySearch(5, new Descending()));
            Assert.Equal(5, list.Search(2, new Descending()));
            Assert.Equal(-1, list.Search(4, new Descending()));
        }

        [Fact]
        public void KeyValueList_OrdersByKeyWithNullFirst_FindsAndRemovesByKey()
        {
            MapArrayList<string, int> map = new MapArrayList<string, int>();
            map.Add("b", 2);
            map.Add(null, 0);
            map.Add("a", 1);
            // MapItem compares keys with the default comparer, so the null key sorts before "a".
            map.Sort();
            Assert.Equal(new[] { null, "a", "b" }, map.ToArray().Select(m => m.Key));

            // The cast picks the key overload for a null key.
            Assert.Equal(0, map.BinarySearch((string)null));
            Assert.Equal(2, map.BinarySearch("b"));
            Assert.True(map.BinarySearch("c") < 0);

            // "c" sorts after "b", so BinaryAdd puts it at index 3 and returns that index.
            Assert.Equal(3, map.BinaryAdd("c", 3));
            Assert.Equal(1, map.Search("a"));
            Assert.True(map.Remove("a"));
            Assert.False(map.Remove("x"));
            // Removing "a" leaves the values of the keys null, "b" and "c".
            Assert.Equal(new[] { 0, 2, 3 }, map.ToArray().Select(m => m.Value));
        }

        [Fact]
        public void Compare2Lists_SortsItemsIntoFourLists()
        {
            ArrayListSlim<ScheduleBase> a = new ArrayListSlim<ScheduleBase>();
            ArrayListSlim<ScheduleBase> b = new ArrayListSlim<ScheduleBase>();
            // The expected results treat schedules with the same ID as the same key, and those
            // that also share a name as Equals.
            a.Add(new ScheduleOnStartup(1) { ScheduleName = "one" });
            a.Add(new ScheduleOnStartup(2) { ScheduleName = "two" });
            a.Add(new ScheduleOnStartup(3) { ScheduleName = "three" });
            b.Add(new ScheduleOnStartup(4) { ScheduleName = "four" });
            b.Add(new ScheduleOnStartup(3) { ScheduleName = "THREE" });
            b.Add(new ScheduleOnStartup(2) { ScheduleName = "two" });

            Compare2Lists<ScheduleBase> compare = new Compare2Lists<ScheduleBase>();
            // Analyze makes new result lists and works on a copy of B, so a second run gives the
            // same four lists.
            for (int run = 0; run < 2; run++)
            {
                compare.Analyze(a, b);
                Assert.Equal(new[] { 1 }, compare.NewListA.Select(s => s.ScheduleID));
                Assert.Equal(new[] { 4 }, compare.NewListB.Select(s => s.ScheduleID));
                Assert.Equal(new[] { "three" }, compare.UnmatchedListA.Select(s => s.ScheduleName));
                Assert.Equal(new[] { "THREE" }, compare.UnmatchedListB.Select(s => s.ScheduleName));
            }
        }
    }
}
