using System.IO;
using FTM.Data.DF.SQLiteImpl;
using FTM.Data.NextDB;

namespace FTM.UI.ExDuplicates.Tests
{
	/// <summary>
	/// An in-memory tree of stubs/tree.sql holding the given rows, opened as the host opens a tree.
	/// </summary>
	internal sealed class TestTree
	{
		public TestTree(string rows)
		{
			Database = new SQLiteDatabaseManager(":memory:");
			Database.Execute(File.ReadAllText("tree.sql") + rows);
			DataService = new DataService(Database);
		}

		public SQLiteDatabaseManager Database { get; }
		public DataService DataService { get; }
	}
}
