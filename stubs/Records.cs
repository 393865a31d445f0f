/*
 * Stand-in for the host program's record API (TaldaTor.Shared), which is not part of this
 * repository: the interfaces of people, facts, citations and relationships, and the managers that
 * read them from the tree of stubs/tree.sql.
 */
using System.Collections.Generic;
using System.Linq;
using FTM.Data.DF.Database.Entities;
using FTM.Data.DF.Database.Entities.Citations;
using FTM.Data.DF.SQLiteImpl;
using FTM.Data.NextDB;
using FTM.Shared.Interfaces;
using TaldaTor.Shared.Interfaces;

namespace TaldaTor.Shared.Interfaces
{
	public interface IMediaContainer
	{
		IMediaLinks Media { get; }
	}

	public interface IPerson
	{
		int ID { get; }

		/// <summary>"LFM": "Surname, Forename"; "ls": the Birth and Death dates, as "1900-1975".</summary>
		string ToString(string format);

		/// <summary>The stand-in gives every relationship the person is in, whatever the flag.</summary>
		IEnumerable<IRelationship> GetRelationships(bool flag);
	}

	public interface IFact
	{
		bool IsPreferred { get; }
	}

	public interface ICitation
	{
	}

	public interface IRelationship
	{
		int Nature { get; }
		int Status { get; }
		IPerson Primary { get; }
		IPerson Secondary { get; }
	}

	public interface IOwned
	{
		object Owner { get; }
	}

	public interface IFactContainer
	{
		FactManager Facts { get; }
	}

	public interface IGeneralCitationContainer
	{
		CitationManager Citations { get; }
	}
}

namespace TaldaTor.Shared
{
	public class PersonManager
	{
		private readonly SQLiteDatabaseManager _tree;

		public PersonManager(SQLiteDatabaseManager tree)
		{
			_tree = tree;
		}

		/// <summary>Null when the tree has no such person.</summary>
		public IPerson Get(int id)
		{
			var row = _tree.Query("select Surname, Forename from Person where ID = @p0", id).FirstOrDefault();
			return row == null ? null : new Person(_tree, id, $"{row[0]}, {row[1]}");
		}
	}

	public class FactManager
	{
		private readonly SQLiteDatabaseManager _tree;

		public FactManager(SQLiteDatabaseManager tree)
		{
			_tree = tree;
		}

		public IFact Get(FactID id)
		{
			var row = _tree.Query("select PersonID, Type, Date, Place, Preferred from Fact where ID = @p0", id.Value).FirstOrDefault();
			return row == null ? null : new Fact(_tree, id.Value, System.Convert.ToInt32(row[0]), $"{row[1]}: {row[2]}, {row[3]}", System.Convert.ToBoolean(row[4] ?? false));
		}

		public void Delete(IFact fact) => ((Fact)fact).Delete();
	}

	public class CitationManager
	{
		private readonly SQLiteDatabaseManager _tree;

		public CitationManager(SQLiteDatabaseManager tree)
		{
			_tree = tree;
		}

		public ICitation Get(SourceID id)
		{
			var row = _tree.Query("select Title, Page from Source where ID = @p0", id.Value).FirstOrDefault();
			return row == null ? null : new Citation(_tree, id.Value, $"{row[0]}, {row[1]}");
		}

		public void Delete(ICitation citation) => ((Citation)citation).Delete();
	}
}
