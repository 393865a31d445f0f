/*
 * Checks that removing the marked duplicates edits the shared id map in place and drops only the
 * groups left empty, with one Remove event at that group's index. The remaining groups are kept
 * and nothing stays marked.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using FTM.UI.ExDuplicates.Collections;
using Xunit;

namespace FTM.UI.ExDuplicates.Tests
{
	public class FtmDuplicatesCollectionTests
	{
		[Fact]
		public void Remove_DropsAGroupLeftEmpty_AtItsIndex_AndEditsTheIdMap()
		{
			var ids = new Dictionary<int, List<int>> { [1] = new List<int> { 2, 9 }, [3] = new List<int> { 4, 5 }, [6] = new List<int> { 7 } };
			var collection = new FtmDuplicatesCollection(ids, id => $"#{id}");
			var groups = collection.ToList();
			var events = new List<NotifyCollectionChangedEventArgs>();
			collection.CollectionChanged += (sender, e) => events.Add(e);
			// This marks both duplicates of origin 3 and duplicate 2 of origin 1. Origin 3's group
			// is left empty, and origin 1's group keeps only 9, which raises no event.
			foreach (var duplicate in groups[1].Duplicates.Concat(groups[0].Duplicates.Take(1)))
				duplicate.MustBeDeleted = true;

			Assert.True(collection.Remove(collection.GetSelectedItems()));

			var removed = Assert.Single(events);
			Assert.Equal(NotifyCollectionChangedAction.Remove, removed.Action);
			Assert.Equal(1, removed.OldStartingIndex);
			Assert.Same(groups[1], removed.OldItems[0]);
			Assert.Equal(new[] { 1, 6 }, ids.Keys);
			Assert.Equal(new[] { 9 }, ids[1]);
			Assert.Equal(new[] { 9 }, collection[0].Duplicates.Select(d => d.Id));
			Assert.Same(groups[2], collection[1]);
			Assert.Empty(collection.GetSelectedItems());
		}
	}
}
