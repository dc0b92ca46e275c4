using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Lornetec.Tabs.Avalonia.Reorder;
using Xunit;

namespace Lornetec.Shell.Tests
{
    /// <summary>
    /// The tab strip's reordering rule: a dragged tab takes a neighbour's place once its centre
    /// reaches the neighbour's centre, and the move is applied to the items source.
    /// </summary>
    public class TabReorderRuleTests
    {
        private static readonly double[] Centers = { 100, 200, 300, 400 };

        [Theory]
        [InlineData(0, 199, 0)]   // short of the next centre: stays
        [InlineData(0, 200, 1)]   // at the next centre: takes its place
        [InlineData(0, 230, 1)]   // past 200, short of 300
        [InlineData(0, 999, 3)]   // past every centre: last slot
        [InlineData(3, 300, 2)]   // leftward at the previous centre
        [InlineData(3, 301, 3)]   // leftward short of it
        [InlineData(2, -50, 0)]   // past every centre leftward: first slot
        public void DraggedTabMovesWhenItsCentreReachesANeighboursCentre(int dragIndex, double draggedCenter, int expected)
        {
            Assert.Equal(expected, TabReorderCalculator.ComputeTargetIndex(Centers, dragIndex, draggedCenter));
        }

        [Fact]
        public void DropIndexIsAppliedAsOneMoveOnAnObservableStrip()
        {
            var tabs = new ObservableCollection<string> { "a", "b", "c", "d" };
            var changes = new List<NotifyCollectionChangedAction>();
            tabs.CollectionChanged += (_, e) => changes.Add(e.Action);

            var target = TabReorderCalculator.ComputeTargetIndex(Centers, 0, 310);
            TabItemsMover.Move(tabs, 0, target);

            Assert.Equal(new[] { "b", "c", "a", "d" }, tabs);
            Assert.Equal(new[] { NotifyCollectionChangedAction.Move }, changes);
        }

        [Fact]
        public void StaleOrOutOfRangeIndicesLeaveTheStripAlone()
        {
            var tabs = new List<string> { "a", "b", "c" };

            TabItemsMover.Move(tabs, 1, 1);
            TabItemsMover.Move(tabs, 0, 3);
            TabItemsMover.Move(tabs, -1, 0);
            Assert.Equal(new[] { "a", "b", "c" }, tabs);

            TabItemsMover.Move(tabs, 2, 0);
            Assert.Equal(new[] { "c", "a", "b" }, tabs);
        }
    }
}
