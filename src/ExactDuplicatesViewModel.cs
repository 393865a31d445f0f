/*
 * Finds exact duplicate people, facts and citations and deletes the ones the user selects. On
 * construction a SQL script runs on the long-operations queue inside a transaction that ends with
 * a rollback, and each result table is read into a map that groups record ids by their minID
 * value. Back on the UI thread these six maps feed two DuplicatesViewModel instances, sync-related
 * and other. Their selection counts enable RemoveSelectedCmd, which moves each selected
 * duplicate's media to its origin record, deletes the duplicate, publishes change events, drops
 * the items from the lists and shows a report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;

using FTM.Data.DF;
using FTM.Data.DF.SQLiteImpl;
using FTM.Data.DF.Utils;
using FTM.Shared;
using TaldaTor.Shared.Interfaces;

using TaldaTor.Shared;
using FTM.Shared.ViewModels;

using FTM.Data.NextDB;

using FTM.UI.ExDuplicates.Collections;
using FTM.UI.ExDuplicates.Report;
using FTM.UI.ExDuplicates.Utils;
using FTM.Data;
using FTM.Shared.Services;

namespace	FTM.UI.ExDuplicates;

public class ExactDuplicatesViewModel : ViewModelBase
{
	#region private fields
	private ISQLiteDatabaseManager					_sqlDbMgr;

	/// <summary>
	/// Each map is keyed by minID, with the ids sharing that minID as its value. FindDuplicates
	/// fills the maps on the queue, and the constructor's continuation reads them. They stay null
	/// when the matching table has no rows.
	/// </summary>
	private Dictionary<int, List<int>>				_syncRelatedPerson;
	private Dictionary<int, List<int>>				_syncRelatedFacts;
	private Dictionary<int, List<int>>				_syncRelatedCitations;
	private Dictionary<int, List<int>>				_otherPerson;
	private Dictionary<int, List<int>>				_otherFacts;
	private Dictionary<int, List<int>>				_otherCitations;

	private IFtmObjectNavigator						_ftmNavigator;
	private ICommandPublicationService				_commandPublicationSrv;
	private IDataService							_dataService;
	private TaldaTor.Shared.PersonManager			_personManager;
	private TaldaTor.Shared.FactManager				_factManager;
	private TaldaTor.Shared.CitationManager			_citationManager;

	private RelayCommand							_removeSelectedCmd = null;

	private int										_syncRelatedDuplicatesSelectedCount = 0;
	private int										_otherDuplicatesSelectedCount = 0;
	#endregion

	#region public methods
	public ExactDuplicatesViewModel(IDatabaseManager sqlDbMgr, IDataService dataService, IFtmObjectNavigator ftmNavigator, IDbManagersProvider dbManagersProvider, ICommandPublicationService commandPublicationSrv)
	{
		_sqlDbMgr = sqlDbMgr as ISQLiteDatabaseManager;
		_ftmNavigator = ftmNavigator;
		_dataService = dataService;

		_personManager = dataService.People;
		_factManager = dataService.Facts;
		_citationManager = ((IGeneralCitationContainer) dataService).Citations;
		_commandPublicationSrv = commandPublicationSrv;

		_removeSelectedCmd = new RelayCommand(RemoveSelected, CanRemoveSelected);

		GatheringData = true;
		// The continuation is scheduled on the synchronization context captured here, so the view
		// models are built on the UI thread and only after FindDuplicates has filled the maps.
		// GatheringData stays true until then.
		_sqlDbMgr.LongOperationsDatabaseQueue.ExecuteAsync(FindDuplicates).ContinueWith((result) =>
		{
			SyncRelatedDuplicates = new DuplicatesViewModel(_syncRelatedPerson, _syncRelatedFacts, _syncRelatedCitations, dataService, _ftmNavigator, dbManagersProvider, commandPublicationSrv);
			SyncRelatedDuplicates.SelectedDuplicatesChanged += SyncRelatedDuplicates_SelectedDuplicatesChanged;

			OtherDuplicates = new DuplicatesViewModel(_otherPerson, _otherFacts, _otherCitations, dataService, _ftmNavigator, dbManagersProvider, commandPublicationSrv);
			OtherDuplicates.SelectedDuplicatesChanged += OtherDuplicates_SelectedDuplicatesChanged;

			GatheringData = false;
		}, TaskScheduler.FromCurrentSynchronizationContext());
	}
	#endregion

	#region private methods
	private void FindDuplicates(System.Data.SQLite.SQLiteConnection conn)
	{
		// The transaction is rolled back after reading, so whatever the script writes only lives
		// long enough for the queries below to read it.
		using var transaction = _sqlDbMgr.LongOperationsDatabaseQueue.BeginTransaction();
		using (var command = new System.Data.SQLite.SQLiteCommand(Properties.Resources.FixDuplicateScript, conn))
		{
			command.ExecuteNonQuery();

			// These reads run on the same connection inside the open transaction, so they see the
			// tables the script just filled.
			_syncRelatedPerson = ReadDuplicates(conn, "SyncPersonsDuplicates", "personID");
			_otherPerson = ReadDuplicates(conn, "OtherPersonsDuplicates", "personID");

			_syncRelatedFacts = ReadDuplicates(conn, "SyncFactDuplicates", "ID");
			_otherFacts = ReadDuplicates(conn, "OtherFactDuplicates", "ID");

			_syncRelatedCitations = ReadDuplicates(conn, "SyncSourceDuplicates", "ID");
			_otherCitations = ReadDuplicates(conn, "OtherSourceDuplicates", "ID");
		}

		transaction.Rollback();
	}

	/// <summary>
	/// Groups rows by minID in ascending order, and returns null when the table is empty. For
	/// example, rows (5,2), (7,2), (9,4) give {2: [5,7], 4: [9]}.
	/// </summary>
	private Dictionary<int, List<int>> ReadDuplicates(System.Data.SQLite.SQLiteConnection conn, string tableName, string idName)
	{
		Dictionary<int, List<int>> result = null;
		using (var command = conn.CreateCommand())
		{
			command.CommandText = $"select {idName}, minID from {tableName} order by minID asc";
			using (var reader = command.ExecuteReader())
			{
				if((reader != null) && reader.HasRows)
				{
					result = new Dictionary<int, List<int>>();
					// -1 means no group has started yet, so the first row only sets lastId and
					// nothing is stored.
					int lastId = -1;
					List<int> valuesId = new List<int>();
					while (reader.Read())
					{
						int currentId = reader.GetInt32(0);
						int minId = reader.GetInt32(1);

						// When minID changes, the list built so far is stored under the previous
						// minID and a new list starts. In the example, row (9,4) stores [5,7]
						// under 2.
						if (minId != lastId)
						{
							if (lastId > 0)
							{
								result[lastId] = valuesId;
								lastId = minId;
								valuesId = new List<int>();
							}
							lastId = minId;
						}

						valuesId.Add(currentId);
					}

					// The last group is never followed by a change of minID, so it is stored here
					// after the loop.
					result[lastId] = valuesId;
				}
			}
		}

		return result;
	}
	#endregion

	#region public properties
	public bool GatheringData
	{
		get { return Get<bool>();}
		set { Set(value); }
	}

	public DuplicatesViewModel SyncRelatedDuplicates
	{
		get { return Get<DuplicatesViewModel>(); }
		set { Set(value); }
	}

	public DuplicatesViewModel OtherDuplicates
	{
		get { return Get<DuplicatesViewModel>(); }
		set { Set(value); }
	}

	public IFtmObjectNavigator FtmObjectNavigator 
	{
		get
		{
			return _ftmNavigator;
		}
	}

	#endregion

	/// <summary>
	/// Both handlers store the latest count reported by their list and re-query CanRemoveSelected,
	/// which adds the two counts.
	/// </summary>
	private void SyncRelatedDuplicates_SelectedDuplicatesChanged(object sender, int e)
	{
		_syncRelatedDuplicatesSelectedCount = e;
		RemoveSelectedCmd.RaiseCanExecuteChanged();
	}

	private void OtherDuplicates_SelectedDuplicatesChanged(object sender, int e)
	{
		_otherDuplicatesSelectedCount = e;
		RemoveSelectedCmd.RaiseCanExecuteChanged();
	}

	#region commands
	public RelayCommand RemoveSelectedCmd
	{
		get { return _removeSelectedCmd; }
	}
	public Window OwnerWindow { get; set; }
	private void RemoveSelected()
	{
		// The report gets copies of the full lists taken before any deletion or list removal, so
		// it still describes every duplicate found.
		var reportViewModel = new ReportViewModel(
			SyncRelatedDuplicates.People.ToList(),
			SyncRelatedDuplicates.Facts.ToList(),
			SyncRelatedDuplicates.Citations.ToList(),
			OtherDuplicates.People.ToList(),
			OtherDuplicates.Facts.ToList(),
			OtherDuplicates.Citations.ToList()
		);

		var selectedPeopleDuplicates = SyncRelatedDuplicates.People.GetSelectedItems();
		var selectedFactsDuplicates = SyncRelatedDuplicates.Facts.GetSelectedItems();
		var selectedCitationsDuplicates = SyncRelatedDuplicates.Citations.GetSelectedItems();

		var selectedOtherPeopleDuplicates = OtherDuplicates.People.GetSelectedItems();
		var selectedOtherFactsDuplicates = OtherDuplicates.Facts.GetSelectedItems();
		var selectedOtherCitationsDuplicates = OtherDuplicates.Citations.GetSelectedItems();

		// Union joins the sync-related and other selections and drops repeated items, so one
		// deletion pass covers both lists.
		var allPeopleDuplicates = selectedPeopleDuplicates.Union(selectedOtherPeopleDuplicates);
		var allFactsDuplicates = selectedFactsDuplicates.Union(selectedOtherFactsDuplicates);
		var allCitationsDuplicates = selectedCitationsDuplicates.Union(selectedOtherCitationsDuplicates);

		RemoveSelected(allPeopleDuplicates, allFactsDuplicates, allCitationsDuplicates);


		// The items are removed from the lists only after the database deletions have run.
		OtherDuplicates.People.Remove(selectedOtherPeopleDuplicates);
		OtherDuplicates.Facts.Remove(selectedOtherFactsDuplicates);
		OtherDuplicates.Citations.Remove(selectedOtherCitationsDuplicates);

		SyncRelatedDuplicates.People.Remove(selectedPeopleDuplicates);
		SyncRelatedDuplicates.Facts.Remove(selectedFactsDuplicates);
		SyncRelatedDuplicates.Citations.Remove(selectedCitationsDuplicates);

		var wnd = new ReportViewer { Owner = OwnerWindow, DataContext = reportViewModel };
		wnd.ShowDialog();
	}

	private bool CanRemoveSelected()
	{
		return (_syncRelatedDuplicatesSelectedCount + _otherDuplicatesSelectedCount) > 0;
	}

	/// <summary>
	/// Unlinks all media from owner and announces the change. When newOwner is null, the media is
	/// left unlinked and is not moved anywhere.
	/// </summary>
	private void RemapMediaFiles(IMediaContainer owner, IMediaContainer newOwner)
	{
		var mediaToMigrate = owner.Media.GetAll();
		FTM.Data.BusinessRules.Media.Unlink(owner, mediaToMigrate);
		_commandPublicationSrv.RaiseContainerMediaChanged(this, owner, mediaToMigrate);
		_commandPublicationSrv.RaiseMediaLinkDeleted(this, owner, mediaToMigrate);

		if (newOwner != null)
		{
			FTM.Data.BusinessRules.Media.Link(newOwner, mediaToMigrate);
			_commandPublicationSrv.RaiseContainerMediaChanged(this, newOwner, mediaToMigrate);
		}
	}

	/// <summary>
	/// Resolves each duplicate by its Id. If that record no longer exists, it is skipped and
	/// duplicateProcessed is not called. Otherwise its media goes to the record found by OriginId,
	/// and then the callback deletes the duplicate.
	/// </summary>
	private void RemapMediaFiles(IEnumerable<DuplicateEntityViewModel> duplicates, Func<int, IMediaContainer> mediaContainerProvider, Action<DuplicateEntityViewModel> duplicateProcessed)
	{
		foreach (var duplicate in duplicates)
		{
			var oldOwner = mediaContainerProvider.Invoke(duplicate.Id);
			if (oldOwner != null)
			{
				var newOwner = mediaContainerProvider.Invoke(duplicate.OriginId);
				RemapMediaFiles(oldOwner, newOwner);
				duplicateProcessed(duplicate);
			}
		}
	}
	/*
	* a pair of the same relationship with the same primary/secondary and the same status, the
	* duplicate person counting as the origin person; switched primary/secondary and different
	* relationship status are NOT CONSIDERED
	*/
	private List<(IRelationship, IRelationship)> GetRelationshipPairs(IPerson originPerson, IPerson duplicatePerson)
	{
		// An empty list is returned when either person cannot be found, so no relationship media
		// is moved.
		var result = new List<(IRelationship, IRelationship)>();
		if ((originPerson == null) || (duplicatePerson == null))
			return result;

		var originRelationships = originPerson.GetRelationships(false);
		var duplicateRelationships = duplicatePerson.GetRelationships(false);
		// The duplicate person stands in its relationships where the origin person stands in the
		// origin's, so its id is compared as the origin's id.
		int? AsOrigin(IPerson person) => person?.ID == duplicatePerson.ID ? originPerson.ID : person?.ID;

		foreach (var originRelationship in originRelationships)
			foreach (var duplicateRelationship in duplicateRelationships)
			{
				if (originRelationship.Nature == duplicateRelationship.Nature)
				{
					if ((originRelationship.Primary?.ID == AsOrigin(duplicateRelationship?.Primary)) && (originRelationship.Secondary?.ID == AsOrigin(duplicateRelationship?.Secondary)) && (originRelationship.Status == duplicateRelationship.Status))
					{
						result.Add((originRelationship, duplicateRelationship));
						// Stops at the first match, so each origin relationship is paired with at
						// most one duplicate relationship.
						break;
					}
				}
			}

		return result;
	}

	private void RemoveSelected(IEnumerable<DuplicateEntityViewModel> selectedPeopleDuplicates, IEnumerable<DuplicateEntityViewModel> selectedFactsDuplicates, IEnumerable<DuplicateEntityViewModel> selectedCitationsDuplicates)
	{
		// setCommand is held for the whole method and disposed when the method returns.
		using var setCommand = new CommandRemoveExactDuplicates(nameof(CommandRemoveExactDuplicates));

		// Citations are handled first, then facts, then relationship media, then people. Each
		// deletion runs only after that record's media has been moved.
		RemapMediaFiles(selectedCitationsDuplicates, (id) => _citationManager.Get((SourceID)id) as IMediaContainer, (duplicate) =>
		{
			var citation = _citationManager.Get((SourceID)duplicate.Id);
			if (citation != null)
			{
				// CitationData is taken before Delete so the deleted event can still describe the
				// removed citation.
				var citationData = new CitationData(citation);

				_citationManager.Delete(_citationManager.Get((SourceID)duplicate.Id));

				_commandPublicationSrv.RaiseSourceCitationDeleted(this, citationData);
			}
		});

		RemapMediaFiles(selectedFactsDuplicates, (id) => _factManager.Get((FactID)id) as IMediaContainer, (duplicate) =>
		{
			var fact = _factManager.Get((FactID)duplicate.Id);
			if (fact != null)
			{
				var factData = new FactData(fact);
				// A fact is deleted through its owning container. If the owner is not an
				// IFactContainer, the fact stays, even though its media has already been moved.
				var factOwner = (fact as IOwned).Owner as IFactContainer;
				if (factOwner != null)
				{
					var isPreferred = fact.IsPreferred;

					factOwner.Facts.Delete(fact);
					_commandPublicationSrv.RaisePersonFactDeleted(this, factData, factOwner, isPreferred);
				}
			}
		});

		// Relationship media is moved while both people still exist. GetRelationshipPairs looks
		// the people up by id, so this must run before the deletion pass below.
		foreach(var selectedPersonDup in selectedPeopleDuplicates)
		{
			var duplicateRelationshipPairs = GetRelationshipPairs(_personManager.Get(selectedPersonDup.OriginId), _personManager.Get(selectedPersonDup.Id));
			foreach(var relationshipPair in duplicateRelationshipPairs)
			RemapMediaFiles(relationshipPair.Item2 as IMediaContainer, relationshipPair.Item1 as IMediaContainer);
		}

		RemapMediaFiles(selectedPeopleDuplicates, (id) => _personManager.Get(id) as IMediaContainer, (duplicate) =>
		{
			var person = _personManager.Get(duplicate.Id);
			if (person != null)
			{
				// The person data is captured once so that the preview event before deletion and
				// the deleted event after it carry the same snapshot.
				var personData = new PersonData(person);
				_commandPublicationSrv.RaisePreviewPersonDeleted(this, personData);

				_dataService.DeletePerson(person);

				_commandPublicationSrv.RaisePersonDeleted(this, personData);
			}
		});
	}

	#endregion
}
