/*
 * Holds one duplicate row: its own Id, the OriginId it duplicates, a checkbox state in
 * MustBeDeleted, and a title that the supplied formatter builds from Id. MustBeDeletedChanged
 * reports the new state.
 */
using FTM.Shared.ViewModels;
using System;

namespace FTM.UI.ExDuplicates.Collections
{
	public class DuplicateEntityViewModel : ViewModelBase
	{
		#region private fields
		private int _originId;
		private int _id;
		private Func<int, string> _formattableFunc;
		private bool _mustBeDeleted = false;
		#endregion

		#region public methods
		public DuplicateEntityViewModel(int originId, int id, Func<int, string> formattableFunc)
		{
			_originId = originId;
			_id = id;
			_formattableFunc = formattableFunc;
		}

		#endregion

		#region public properties
		public string Title
		{
			get { return _formattableFunc(_id); }
		}

		public bool MustBeDeleted
		{
			get { return Get<bool>(); }
			set
			{
				// The comparison means that setting the same value again neither stores it nor
				// raises MustBeDeletedChanged.
				if (MustBeDeleted != value)
				{
					Set(value);
					MustBeDeletedChanged?.Invoke(this, value);
				}
			}
		}

		public int Id
		{
			get { return _id; }
		}

		public int OriginId
		{
			get { return _originId; }
		}

		#endregion

		#region events
		public event EventHandler<bool> MustBeDeletedChanged;
		#endregion
	}
}
