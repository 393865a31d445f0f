/*
 * Backs a duplicates review view with three parallel sections (people, facts and citations), each
 * fed from an id-to-id-list dictionary. Choosing an original row shows its duplicates list and
 * records its id. Choosing a duplicate row clears the original selection but keeps that list, and
 * records the duplicate's id instead. The recorded id drives each section's go-to navigation
 * command. The selected counts reported by each collection are summed into one event for the host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using FTM.Data.NextDB;
using FTM.Shared;
using FTM.Shared.Interfaces;
using FTM.Shared.Services;
using FTM.Shared.ViewModels;
using FTM.UI.ExDuplicates.Collections;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace FTM.UI.ExDuplicates
{
	public class DuplicatesViewModel : ViewModelBase
	{
		/// <summary>
		/// Raised with the total number of duplicates selected across all three sections,
		/// recomputed whenever any one section reports a new count.
		/// </summary>
		public event EventHandler<int> SelectedDuplicatesChanged;

		/// <summary>
		/// dataService must not be null and must implement IGeneralCitationContainer, or the cast
		/// below throws. Null dictionaries are replaced with empty ones, so the titles then read as
		/// zero, for example "People (0)".
		/// </summary>
		public DuplicatesViewModel(Dictionary<int, List<int>> people,
			Dictionary<int, List<int>> facts,
			Dictionary<int, List<int>> citations,
			IDataService dataService,
			IFtmObjectNavigator ftmNavigator,
			IDbManagersProvider dbManagersProvider,
			ICommandPublicationService commandPublicationSrv)
		{
			_people = people ?? new Dictionary<int, List<int>>();
			_facts = facts ?? new Dictionary<int, List<int>>();
			_citations = citations ?? new Dictionary<int, List<int>>();
			_dataService = dataService;
			_personManager = dataService.People;
			_factManager = dataService.Facts;
			_citationManager = ((IGeneralCitationContainer)dataService).Citations;
			_ftmNavigator = ftmNavigator;
			_dbManagersProvider = dbManagersProvider;
			_commandPublicationSrv = commandPublicationSrv;
			// Count() here is the number of dictionary keys, not of duplicates: keys 3 and 8 with
			// lists of two and five ids give "People (2)".
			PeopleTitle = $"People ({_people.Count()})";
			FactsTitle = $"Facts ({_facts.Count()})";
			CitationsTitle = $"Citations ({_citations.Count()})";
			// Runs last so the managers used by the naming callbacks are assigned before any
			// callback can run.
			CreateCollections();
		}

		/// <summary>
		/// Builds one collection per section, each with a callback that turns an id into display
		/// text and falls back to a placeholder when the manager returns null, then subscribes to
		/// its selected-count changes. Being virtual and called from the constructor, an override
		/// runs before any derived constructor body.
		/// </summary>
		protected virtual void CreateCollections()
		{
			People = new FtmDuplicatesCollection(_people, personId =>
			{
				string fullname = "<person not found>";
				var person = _personManager.Get(personId);
				if (person != null)
				{
					// The "LFM" and "ls" format strings are passed straight to the person's
					// ToString, the second shown in parentheses.
					fullname = person.ToString("LFM") + " (" + person.ToString("ls") + ")";
				}
				return fullname;
			});
			People.SelectedDuplicatesChanged += People_SelectedDuplicatesChanged;

			Facts = new FtmDuplicatesCollection(_facts, factId =>
			{
				string factString = "<fact not found>";
				// Fact ids are cast to FactID, and citation ids to SourceID, before lookup.
				var fact = _factManager.Get((FactID)factId);
				if (fact != null)
				{
					factString = fact.ToString();
				}
				return factString;
			});
			Facts.SelectedDuplicatesChanged += Facts_SelectedDuplicatesChanged;

			Citations = new FtmDuplicatesCollection(_citations, citationId =>
			{
				string citationString = "<citation not found>";
				var citation = _citationManager.Get((SourceID)citationId);
				if (citation != null)
				{
					citationString = citation.ToString();
				}
				return citationString;
			});
			Citations.SelectedDuplicatesChanged += Citations_SelectedDuplicatesChanged;
		}

		/// <summary>
		/// Asks WPF whether the code runs on a design surface, using a throwaway DependencyObject
		/// as the query target.
		/// </summary>
		private bool IsInDesignMode
		{
			get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
		}

		#region People
		public string PeopleTitle
		{
			get { return Get<string>(); }
			set { Set(value); }
		}

		public bool IsAnyPersonFound
		{
			get { return Get<bool>(); }
			set { Set(value); }
		}

		public FtmDuplicatesCollection People
		{
			get { return Get<FtmDuplicatesCollection>(); }
			set
			{
				// Computed from the incoming value before storing it; a null collection gives
				// false because the lifted comparison null > 0 is false.
				IsAnyPersonFound = value?.Count > 0;
				Set(value);
			}
		}

		public RelayCommand GoToPersonCmd
		{
			get
			{
				// Returns the command already stored by the base class, or one made by
				// CreateCommand when none is stored yet.
				return Get<RelayCommand>()
				       ?? CreateCommand(GoToPerson, CanExecuteGoToPerson);
			}
		}

		public DuplicatesEntityViewModel SelectedOriginalPerson
		{
			get { return Get<DuplicatesEntityViewModel>(); }
			set
			{
				// The two flags stop the original and duplicate setters from undoing each other:
				// clearing the duplicate here reaches its setter while this flag is set, so it
				// leaves the original just chosen in place.
				_isOriginalPersonBeingSelected = true;
				Set(value);
				if (!_isDuplicatePersonBeingSelected)
				{
					// The duplicates list is swapped before the duplicate selection is cleared,
					// and the navigation id comes from OriginId; for example 12 enables the go-to
					// command.
					SetCurrentPersonDuplicates(value);
					SelectedDuplicatePerson = null;
					UpdateLastSelectedPerson(value?.OriginId);
				}
				_isOriginalPersonBeingSelected = false;
			}
		}
		private bool _isOriginalPersonBeingSelected;

		public DuplicateEntityViewModel SelectedDuplicatePerson
		{
			get { return Get<DuplicateEntityViewModel>(); }
			set
			{
				_isDuplicatePersonBeingSelected = true;
				Set(value);
				if (!_isOriginalPersonBeingSelected)
				{
					// Clearing the original reaches its setter with the duplicate flag set, so the
					// current duplicates list stays shown while one of its entries is selected;
					// the navigation id becomes this duplicate's Id.
					SelectedOriginalPerson = null;
					UpdateLastSelectedPerson(value?.Id);
				}
				_isDuplicatePersonBeingSelected = false;
			}
		}
		private bool _isDuplicatePersonBeingSelected;

		private void SetCurrentPersonDuplicates(DuplicatesEntityViewModel duplicatesVM)
		{
			CurrentPersonDuplicates = duplicatesVM?.Duplicates;
		}

		public IList<DuplicateEntityViewModel> CurrentPersonDuplicates
		{
			get { return Get<IList<DuplicateEntityViewModel>>(); }
			set
			{
				Set(value);
				// Re-evaluates select-all, which is enabled only while a list is shown.
				SelectAllDuplicatesInCurrentPersonCmd.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// The id the go-to command acts on; 0 means nothing is selected and disables the command.
		/// </summary>
		private int _lastSelectedPersonId;

		private void GoToPerson()
		{
			// Repeats the CanExecute check so that a direct Execute with no selection does
			// nothing.
			if (_lastSelectedPersonId <= 0)
			{
				return;
			}
			var selectedPerson = _personManager.Get(_lastSelectedPersonId);
			_ftmNavigator.NavigateToPerson(selectedPerson);
		}

		private bool CanExecuteGoToPerson()
		{
			return _lastSelectedPersonId > 0;
		}

		private void UpdateLastSelectedPerson(int? lastSelectedPerson)
		{
			// A null id, from a cleared selection, maps to 0 and so disables navigation.
			_lastSelectedPersonId = lastSelectedPerson ?? 0;
			GoToPersonCmd.RaiseCanExecuteChanged();
		}

		public RelayCommand SelectAllDuplicatesInCurrentPersonCmd
		{
			get
			{
				return Get<RelayCommand>()
					   ?? CreateCommand(SelectAllDuplicatesInCurrentPerson, CanSelectAllDuplicatesInCurrentPerson);
			}
		}

		private void SelectAllDuplicatesInCurrentPerson()
		{
			// Marks every duplicate of the shown original; an empty list changes nothing.
			foreach (var dup in CurrentPersonDuplicates)
			{
				dup.MustBeDeleted = true;
			}
		}

		private bool CanSelectAllDuplicatesInCurrentPerson()
		{
			return CurrentPersonDuplicates != null;
		}
		#endregion People

		#region Facts
		public string FactsTitle
		{
			get { return Get<string>(); }
			set { Set(value); }
		}

		public bool IsAnyFactFound
		{
			get { return Get<bool>(); }
			set { Set(value); }
		}

		public FtmDuplicatesCollection Facts
		{
			get { return Get<FtmDuplicatesCollection>(); }
			set
			{
				IsAnyFactFound = value?.Count > 0;
				Set(value);
			}
		}

		public RelayCommand GoToFactCmd
		{
			get
			{
				return Get<RelayCommand>()
					   ?? CreateCommand(GoToFact, CanExecuteGoToFact);
			}
		}

		/// <summary>
		/// Uses the same guarded selection pattern as the people section: the id comes from
		/// OriginId for originals and from Id for duplicates.
		/// </summary>
		public DuplicatesEntityViewModel SelectedOriginalFact
		{
			get { return Get<DuplicatesEntityViewModel>(); }
			set
			{
				_isOriginalFactBeingSelected = true;
				Set(value);
				if (!_isDuplicateFactBeingSelected)
				{
					SetCurrentFactDuplicates(value);
					SelectedDuplicateFact = null;
					UpdateLastSelectedFact(value?.OriginId);
				}
				_isOriginalFactBeingSelected = false;
			}
		}
		private bool _isOriginalFactBeingSelected;

		public DuplicateEntityViewModel SelectedDuplicateFact
		{
			get { return Get<DuplicateEntityViewModel>(); }
			set
			{
				_isDuplicateFactBeingSelected = true;
				Set(value);
				if (!_isOriginalFactBeingSelected)
				{
					SelectedOriginalFact = null;
					UpdateLastSelectedFact(value?.Id);
				}
				_isDuplicateFactBeingSelected = false;
			}
		}
		private bool _isDuplicateFactBeingSelected;

		private void SetCurrentFactDuplicates(DuplicatesEntityViewModel duplicatesVM)
		{
			CurrentFactDuplicates = duplicatesVM?.Duplicates;
		}

		public IList<DuplicateEntityViewModel> CurrentFactDuplicates
		{
			get { return Get<IList<DuplicateEntityViewModel>>(); }
			set
			{
				Set(value);
				SelectAllDuplicatesInCurrentFactCmd.RaiseCanExecuteChanged();
			}
		}

		private int _lastSelectedFactId;

		private void GoToFact()
		{
			if (_lastSelectedFactId <= 0)
			{
				return;
			}
			// The stored int is cast back to FactID, matching the cast in the naming callback.
			var selectedFact = _factManager.Get((FactID)_lastSelectedFactId);
			_ftmNavigator.NavigateToFact(selectedFact);
		}

		private bool CanExecuteGoToFact()
		{
			return _lastSelectedFactId > 0;
		}

		private void UpdateLastSelectedFact(int? lastSelectedFact)
		{
			_lastSelectedFactId = lastSelectedFact ?? 0;
			GoToFactCmd.RaiseCanExecuteChanged();
		}

		public RelayCommand SelectAllDuplicatesInCurrentFactCmd
		{
			get
			{
				return Get<RelayCommand>()
					   ?? CreateCommand(SelectAllDuplicatesInCurrentFact, CanSelectAllDuplicatesInCurrentFact);
			}
		}

		private void SelectAllDuplicatesInCurrentFact()
		{
			foreach (var dup in CurrentFactDuplicates)
			{
				dup.MustBeDeleted = true;
			}
		}

		private bool CanSelectAllDuplicatesInCurrentFact()
		{
			return CurrentFactDuplicates != null;
		}
		#endregion Facts

		#region Citations
		public string CitationsTitle
		{
			get { return Get<string>(); }
			set { Set(value); }
		}

		public bool IsAnyCitationFound
		{
			get { return Get<bool>(); }
			set { Set(value); }
		}

		public FtmDuplicatesCollection Citations
		{
			get { return Get<FtmDuplicatesCollection>(); }
			set
			{
				IsAnyCitationFound = value?.Count > 0;
				Set(value);
			}
		}

		public RelayCommand GoToCitationCmd
		{
			get
			{
				return Get<RelayCommand>()
					   ?? CreateCommand(GoToCitation, CanExecuteGoToCitation);
			}
		}

		public DuplicatesEntityViewModel SelectedOriginalCitation
		{
			get { return Get<DuplicatesEntityViewModel>(); }
			set
			{
				_isOriginalCitationBeingSelected = true;
				Set(value);
				if (!_isDuplicateCitationBeingSelected)
				{
					SetCurrentCitationDuplicates(value);
					SelectedDuplicateCitation = null;
					UpdateLastSelectedCitation(value?.OriginId);
				}
				_isOriginalCitationBeingSelected = false;
			}
		}
		private bool _isOriginalCitationBeingSelected;

		public DuplicateEntityViewModel SelectedDuplicateCitation
		{
			get { return Get<DuplicateEntityViewModel>(); }
			set
			{
				_isDuplicateCitationBeingSelected = true;
				Set(value);
				if (!_isOriginalCitationBeingSelected)
				{
					SelectedOriginalCitation = null;
					UpdateLastSelectedCitation(value?.Id);
				}
				_isDuplicateCitationBeingSelected = false;
			}
		}
		private bool _isDuplicateCitationBeingSelected;

		private void SetCurrentCitationDuplicates(DuplicatesEntityViewModel duplicatesVM)
		{
			CurrentCitationDuplicates = duplicatesVM?.Duplicates;
		}

		public IList<DuplicateEntityViewModel> CurrentCitationDuplicates
		{
			get { return Get<IList<DuplicateEntityViewModel>>(); }
			set
			{
				Set(value);
				SelectAllDuplicatesInCurrentCitationCmd.RaiseCanExecuteChanged();
			}
		}

		private int _lastSelectedCitationId;

		private void GoToCitation()
		{
			if (_lastSelectedCitationId <= 0)
			{
				return;
			}
			var selectedCitation = _citationManager.Get((SourceID)_lastSelectedCitationId);
			_ftmNavigator.NavigateToCitation(selectedCitation);
		}

		private bool CanExecuteGoToCitation()
		{
			return _lastSelectedCitationId > 0;
		}

		private void UpdateLastSelectedCitation(int? lastSelectedCitation)
		{
			_lastSelectedCitationId = lastSelectedCitation ?? 0;
			GoToCitationCmd.RaiseCanExecuteChanged();
		}

		public RelayCommand SelectAllDuplicatesInCurrentCitationCmd
		{
			get
			{
				return Get<RelayCommand>()
					   ?? CreateCommand(SelectAllDuplicatesInCurrentCitation, CanSelectAllDuplicatesInCurrentCitation);
			}
		}

		private void SelectAllDuplicatesInCurrentCitation()
		{
			foreach (var dup in CurrentCitationDuplicates)
			{
				dup.MustBeDeleted = true;
			}
		}

		private bool CanSelectAllDuplicatesInCurrentCitation()
		{
			return CurrentCitationDuplicates != null;
		}
		#endregion Citations

		/// <summary>
		/// Each handler replaces its section's stored count with the latest one reported, rather
		/// than adding to it, then republishes the total.
		/// </summary>
		private void People_SelectedDuplicatesChanged(object sender, int e)
		{
			_peopleDuplicateSelectedCount = e;
			RaiseSelectedDuplicatesChanged();
		}

		private void Facts_SelectedDuplicatesChanged(object sender, int e)
		{
			_factsDuplicateSelectedCount = e;
			RaiseSelectedDuplicatesChanged();
		}

		private void Citations_SelectedDuplicatesChanged(object sender, int e)
		{
			_citationsDuplicateSelectedCount = e;
			RaiseSelectedDuplicatesChanged();
		}

		private Dictionary<int, List<int>> _people;
		private Dictionary<int, List<int>> _facts;
		private Dictionary<int, List<int>> _citations;

		private IDataService _dataService;
		private PersonManager _personManager;
		private FactManager _factManager;
		private CitationManager _citationManager;

		private IFtmObjectNavigator _ftmNavigator;
		private IDbManagersProvider _dbManagersProvider;
		private ICommandPublicationService _commandPublicationSrv;

		private void RaiseSelectedDuplicatesChanged()
		{
			// Sums the three latest section counts: 2 people, 0 facts and 3 citations raise the
			// event with 5. With no subscriber, nothing happens.
			SelectedDuplicatesChanged?.Invoke(
				this,
				_peopleDuplicateSelectedCount + _factsDuplicateSelectedCount + _citationsDuplicateSelectedCount);
		}

		private int _peopleDuplicateSelectedCount;
		private int _factsDuplicateSelectedCount;
		private int _citationsDuplicateSelectedCount;
	}
}
