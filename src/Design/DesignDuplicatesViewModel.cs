/*
 * Supplies fixed sample data for the designer: a single entry built from id 1, ids 2 through 7 and
 * a formatter giving "Person (id-N)". PeopleTitle and IsAnyPersonFound are derived from the list
 * size. Every setter is empty, so writes from bindings have no effect.
 */
using FTM.Shared.ViewModels;
using FTM.UI.ExDuplicates.Collections;
using FTM.UI.ExDuplicates.Report;
using System.Collections.Generic;

namespace FTM.UI.ExDuplicates.Design
{
	public class DesignDuplicatesViewModel : ViewModelBase
	{
		private List<DuplicatesEntityViewModel> _people;

		public DesignDuplicatesViewModel()
		{
			_people = new List<DuplicatesEntityViewModel>();
			_people.Add(new DuplicatesEntityViewModel(1, new List<int>() { 2, 3, 4, 5, 6, 7 }, (id) => $"Person (id-{id})"));
		}

		public string PeopleTitle
		{
			get
			{
				return $"People ({_people.Count})";
			}
			set { }
		}

		public bool IsAnyPersonFound
		{
			get
			{
				return _people.Count > 0;
			}
			set { }
		}

		public List<DuplicatesEntityViewModel> People
		{
			get
			{
				return _people;
			}
			set { }
		}
	}
}
