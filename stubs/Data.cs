/*
 * Stand-in for the host program's data layer (FTM.Data), which is not part of this repository: it
 * opens a tree file of stubs/tree.sql with System.Data.SQLite and reads, links and deletes its
 * records, with only the members that the plug-in calls.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using FTM.Data.DF;
using FTM.Data.DF.Database.Entities;
using FTM.Data.DF.SQLiteImpl;
using FTM.Shared.Interfaces;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace FTM.Data.DF
{
	public interface IDatabaseManager
	{
	}
}

namespace FTM.Data.DF.SQLiteImpl
{
	public interface ISQLiteDatabaseManager : IDatabaseManager
	{
		DatabaseQueue LongOperationsDatabaseQueue { get; }
	}

	/// <summary>
	/// Runs work on a worker thread with the tree's connection.
	/// </summary>
	public class DatabaseQueue
	{
		private readonly SQLiteConnection _connection;

		public DatabaseQueue(SQLiteConnection connection)
		{
			_connection = connection;
		}

		public Task ExecuteAsync(System.Action<SQLiteConnection> action) => Task.Run(() => action(_connection));

		public SQLiteTransaction BeginTransaction() => _connection.BeginTransaction();
	}

	/// <summary>
	/// One open tree file. Values in the SQL below are parameters @p0, @p1, ... in the order given.
	/// </summary>
	public class SQLiteDatabaseManager : ISQLiteDatabaseManager, FTM.Data.NextDB.IDbManagersProvider
	{
		private readonly SQLiteConnection _connection;

		public SQLiteDatabaseManager(string treeFile)
		{
			_connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = treeFile, FailIfMissing = true }.ConnectionString);
			_connection.Open();
			LongOperationsDatabaseQueue = new DatabaseQueue(_connection);
		}

		public DatabaseQueue LongOperationsDatabaseQueue { get; }

		public List<object[]> Query(string sql, params object[] values)
		{
			using (var command = CreateCommand(sql, values))
			using (var reader = command.ExecuteReader())
			{
				var rows = new List<object[]>();
				while (reader.Read())
				{
					var row = new object[reader.FieldCount];
					reader.GetValues(row);
					rows.Add(row.Select(value => value is System.DBNull ? null : value).ToArray());
				}
				return rows;
			}
		}

		public void Execute(string sql, params object[] values)
		{
			using (var command = CreateCommand(sql, values))
				command.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes the rows of table that meet condition, with their media links.
		/// </summary>
		public void Delete(string table, string condition, object value)
		{
			Execute($"delete from MediaLink where OwnerType = @p1 and OwnerID in (select ID from {table} where {condition})", value, table);
			Execute($"delete from {table} where {condition}", value);
		}

		private SQLiteCommand CreateCommand(string sql, object[] values)
		{
			var command = new SQLiteCommand(sql, _connection);
			for (int i = 0; i < values.Length; i++)
				command.Parameters.AddWithValue("@p" + i, values[i]);
			return command;
		}
	}
}

namespace FTM.Data.DF.Utils
{
	/// <summary>
	/// What a record showed before it was deleted.
	/// </summary>
	public abstract class RecordData
	{
		private readonly string _text;

		protected RecordData(string text)
		{
			_text = text;
		}

		public override string ToString() => _text;
	}

	public class PersonData : RecordData
	{
		public PersonData(IPerson person) : base(person.ToString("LFM")) { }
	}

	public class FactData : RecordData
	{
		public FactData(IFact fact) : base(fact.ToString()) { }
	}

	public class CitationData : RecordData
	{
		public CitationData(ICitation citation) : base(citation.ToString()) { }
	}
}

namespace FTM.Data.NextDB
{
	public interface IDbManagersProvider
	{
	}

	public struct FactID
	{
		public FactID(int value) { Value = value; }
		public int Value { get; }
		public static explicit operator FactID(int value) => new FactID(value);
	}

	public struct SourceID
	{
		public SourceID(int value) { Value = value; }
		public int Value { get; }
		public static explicit operator SourceID(int value) => new SourceID(value);
	}

	public interface IDataService
	{
		PersonManager People { get; }
		FactManager Facts { get; }
		void DeletePerson(IPerson person);
	}

	public class DataService : IDataService, IGeneralCitationContainer
	{
		private readonly SQLiteDatabaseManager _tree;

		public DataService(SQLiteDatabaseManager tree)
		{
			_tree = tree;
			People = new PersonManager(tree);
			Facts = new FactManager(tree);
			Citations = new CitationManager(tree);
		}

		public PersonManager People { get; }
		public FactManager Facts { get; }
		public CitationManager Citations { get; }

		/// <summary>
		/// The person's facts and relationships go with it.
		/// </summary>
		public void DeletePerson(IPerson person)
		{
			_tree.Delete("Fact", "PersonID = @p0", person.ID);
			_tree.Delete("Relationships", "@p0 in (PrimaryID, SecondaryID)", person.ID);
			_tree.Delete("Person", "ID = @p0", person.ID);
		}
	}
}

namespace FTM.Data.BusinessRules
{
	public static class Media
	{
		public static void Link(IMediaContainer container, IList<int> media)
		{
			var owner = (Entity)container;
			foreach (var mediaId in media)
				owner.Tree.Execute("insert into MediaLink (MediaID, OwnerType, OwnerID) select @p0, @p1, @p2 where not exists (select 1 from MediaLink where MediaID = @p0 and OwnerType = @p1 and OwnerID = @p2)", mediaId, owner.Table, owner.ID);
		}

		public static void Unlink(IMediaContainer container, IList<int> media)
		{
			var owner = (Entity)container;
			foreach (var mediaId in media)
				owner.Tree.Execute("delete from MediaLink where MediaID = @p0 and OwnerType = @p1 and OwnerID = @p2", mediaId, owner.Table, owner.ID);
		}
	}
}

namespace FTM.Data.DF.Database.Entities
{
	/// <summary>
	/// A row of one of the tree's tables; its media are the MediaLink rows whose OwnerType is that
	/// table.
	/// </summary>
	public abstract class Entity : IMediaContainer, IMediaLinks
	{
		protected Entity(SQLiteDatabaseManager tree, string table, int id)
		{
			Tree = tree;
			Table = table;
			ID = id;
		}

		public SQLiteDatabaseManager Tree { get; }
		public string Table { get; }
		public int ID { get; }

		public IMediaLinks Media => this;

		public IList<int> GetAll() =>
			Tree.Query("select MediaID from MediaLink where OwnerType = @p0 and OwnerID = @p1", Table, ID).Select(row => System.Convert.ToInt32(row[0])).ToList();

		public void Delete() => Tree.Delete(Table, "ID = @p0", ID);

		public override string ToString() => $"{Table} {ID}";
	}

	public class Person : Entity, IPerson, IFactContainer
	{
		private readonly string _name;

		public Person(SQLiteDatabaseManager tree, int id, string name) : base(tree, "Person", id)
		{
			_name = name;
		}

		public FactManager Facts => new FactManager(Tree);

		public string ToString(string format)
		{
			if (format != "ls")
				return _name;
			var dates = Tree.Query("select (select Date from Fact where PersonID = @p0 and Type = 'Birth' order by Preferred desc), (select Date from Fact where PersonID = @p0 and Type = 'Death' order by Preferred desc)", ID);
			return string.Join("-", dates[0]);
		}

		public IEnumerable<IRelationship> GetRelationships(bool flag) =>
			Tree.Query("select ID, PrimaryID, SecondaryID, Nature, Status from Relationships where @p0 in (PrimaryID, SecondaryID)", ID)
				.Select(row => new Relationship(Tree, row)).ToList();
	}

	public class Fact : Entity, IFact, IOwned
	{
		private readonly int _personId;
		private readonly string _text;

		public Fact(SQLiteDatabaseManager tree, int id, int personId, string text, bool isPreferred) : base(tree, "Fact", id)
		{
			_personId = personId;
			_text = text;
			IsPreferred = isPreferred;
		}

		public bool IsPreferred { get; }

		public object Owner => new PersonManager(Tree).Get(_personId);

		public override string ToString() => _text;
	}

	public class Relationship : Entity, IRelationship
	{
		/// <summary>row: ID, PrimaryID, SecondaryID, Nature, Status.</summary>
		public Relationship(SQLiteDatabaseManager tree, object[] row) : base(tree, "Relationships", System.Convert.ToInt32(row[0]))
		{
			var people = new PersonManager(tree);
			Primary = people.Get(System.Convert.ToInt32(row[1]));
			Secondary = people.Get(System.Convert.ToInt32(row[2]));
			Nature = System.Convert.ToInt32(row[3]);
			Status = System.Convert.ToInt32(row[4]);
		}

		public int Nature { get; }
		public int Status { get; }
		public IPerson Primary { get; }
		public IPerson Secondary { get; }
	}
}

namespace FTM.Data.DF.Database.Entities.Citations
{
	public class Citation : Entity, ICitation
	{
		private readonly string _text;

		public Citation(SQLiteDatabaseManager tree, int id, string text) : base(tree, "Source", id)
		{
			_text = text;
		}

		public override string ToString() => _text;
	}
}
