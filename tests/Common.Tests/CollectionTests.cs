/*
 * Checks that ObservableCollectionAdv inserts a range at a given index with a single Reset
 * notification per call, and that Sort orders its items ascending.
 */
using System.Collections.Specialized;
using Common.WPF;
using Xunit;

namespace Common.Tests
{
    public class CollectionTests
    {
        [Fact]
        public void InsertRangeKeepsOrderWithOneNotification()
        {
            var collection = new ObservableCollectionAdv<string> { "a", "d" };
            var notifications = 0;
            collection.CollectionChanged += (sender, e) =>
            {
                notifications++;
                Assert.Equal(NotifyCollectionChangedAction.Reset, e.Action);
            };

            // Inserting at index 1 places "b" and "c" between "a" and "d"; inserting at Count
            // appends. Each call raises exactly one Reset, so two calls give two notifications.
            collection.InsertRange(1, new[] { "b", "c" });
            collection.InsertRange(collection.Count, new[] { "e" });

            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, collection);
            Assert.Equal(2, notifications);
        }

        [Fact]
        public void SortOrdersItems()
        {
            var collection = new ObservableCollectionAdv<int> { 3, 1, 2 };

            collection.Sort();

            Assert.Equal(new[] { 1, 2, 3 }, collection);
        }
    }
}
