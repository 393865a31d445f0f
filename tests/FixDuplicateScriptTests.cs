using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Xunit;

namespace FTM.UI.ExDuplicates.Tests
{
	/// <summary>
	/// Runs the FixDuplicateScript resource as ExactDuplicatesViewModel.FindDuplicates does: one
	/// command on the tree's connection, inside a transaction that is then rolled back.
	/// </summary>
	public class FixDuplicateScriptTests
	{
		private const string Rows = @"
INSERT INTO Person VALUES (1, 'Smith', 'John', 'M', NULL), (2, ' Smith ', 'John ', 'M', NULL), (3, 'Smith', 'John', 'M', NULL),
	(4, 'Smith', 'John', 'F', NULL), (5, 'Brown', 'Ann', 'F', NULL), (6, 'Brown', 'Ann', 'F', 'S-6'), (7, 'Brown', 'Ann', 'F', NULL),
	(8, 'Brown', 'Ann', 'F', NULL);
INSERT INTO Fact VALUES (10, 1, 'Birth', '1900', 'London', 1, NULL), (11, 2, 'Birth', '1900', 'London', 1, NULL),
	(12, 3, 'Birth', '1901', 'London', 1, NULL), (13, 4, 'Birth', '1900', 'London', 1, NULL),
	(14, 5, 'Burial', '1950', 'York', 1, NULL), (15, 5, 'Burial', '1950', 'York', 0, 'S-15'), (16, 6, 'Burial', '1950', 'York', 1, NULL),
	(17, 7, 'Burial', '1950', 'York', 1, NULL), (18, 7, 'Death', '1950', NULL, 1, NULL), (19, 7, 'Death', '1950', NULL, 0, NULL),
	(20, 7, 'Death', '1950', 'York', 0, NULL), (21, 8, 'Burial', '1950', 'York', 1, NULL);
INSERT INTO Source VALUES (30, 'Census', 'p. 4', NULL), (31, 'Census', 'p. 4', NULL), (32, 'Census', 'p. 5', NULL), (33, 'Census', 'p. 4', NULL),
	(34, 'Register', 'p. 1', NULL), (35, 'Register', 'p. 1', 'S-35'), (36, 'Will', NULL, 'S-36'), (37, 'Will', NULL, NULL);";

		private static Dictionary<string, string> FindDuplicates(TestTree tree)
		{
			var tables = new[] { "SyncPersonsDuplicates", "OtherPersonsDuplicates", "SyncFactDuplicates", "OtherFactDuplicates", "SyncSourceDuplicates", "OtherSourceDuplicates" };
			var found = new Dictionary<string, string>();
			var queue = tree.Database.LongOperationsDatabaseQueue;
			queue.ExecuteAsync(conn =>
			{
				using var transaction = queue.BeginTransaction();
				using (var command = new SQLiteCommand(Properties.Resources.FixDuplicateScript, conn))
					command.ExecuteNonQuery();
				foreach (var table in tables)
				{
					var rows = tree.Database.Query($"select * from {table} order by minID, 1");
					found[table] = string.Join(" ", rows.Select(row => $"{row[0]}>{row[1]}"));
				}
				transaction.Rollback();
			}).Wait();
			return found;
		}

		[Fact]
		public void FindsAGroupOfEachKind_LeavingOutTheOriginalAndNearMisses()
		{
			var found = FindDuplicates(new TestTree(Rows));

			// Person 2 matches 1 once trimmed; 3 (another birth date), 4 (another sex) and 7 (more
			// facts) are near misses. Fact 20 has another place than 18 and 19.
			Assert.Equal("2>1", found["OtherPersonsDuplicates"]);
			Assert.Equal("19>18", found["OtherFactDuplicates"]);
			Assert.Equal("31>30 33>30", found["OtherSourceDuplicates"]);
		}

		[Fact]
		public void GroupsWithASyncIdOnAnyRecord_GoToTheSyncTables()
		{
			var found = FindDuplicates(new TestTree(Rows));

			// The SyncID is on a duplicate (6, 15, 35) or on the original (36).
			Assert.Equal("6>5 8>5", found["SyncPersonsDuplicates"]);
			Assert.Equal("15>14", found["SyncFactDuplicates"]);
			Assert.Equal("35>34 37>36", found["SyncSourceDuplicates"]);
		}

		[Fact]
		public void TheRollback_LeavesTheTreeUnchanged()
		{
			var tree = new TestTree(Rows);
			string People() => string.Join("|", tree.Database.Query("select * from Person").Select(row => string.Join(",", row)));
			var before = People();

			var first = FindDuplicates(tree);

			Assert.Equal(before, People());
			Assert.Contains("2, Smith ,John ,", before);
			// A second run finds the same: the tables of the first were rolled back with it.
			Assert.Equal(first, FindDuplicates(tree));
		}
	}
}
