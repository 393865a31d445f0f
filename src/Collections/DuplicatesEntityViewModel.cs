/*
 * Groups one original record with its duplicates. Each duplicate id becomes a
 * DuplicateEntityViewModel, and the group subscribes to that item's MustBeDeletedChanged. Any
 * toggle recounts the marked duplicates and raises MustBeDeletedCountChanged with the total.
 * Display text for the original comes from the supplied function on every read of Origin. Removal
 * unsubscribes the items before telling listeners that Duplicates changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FTM.Shared.ViewModels;

namespace FTM.UI.ExDuplicates.Collections
{
    public class DuplicatesEntityViewModel : ViewModelBase
    {
        private int _originId;
        /// <summary>
        /// Turns a record id into display text. It is shared with every duplicate view model and
        /// called on each read, so the text is not cached.
        /// </summary>
        private Func<int, string> _formattableFunc;

        private ObservableCollection<DuplicateEntityViewModel> _duplicates;

        public event EventHandler<int> MustBeDeletedCountChanged;

        public DuplicatesEntityViewModel(int originId, List<int> duplicatesIDs, Func<int, string> formattableFunc)
        {
            this._originId = originId;
            this._formattableFunc = formattableFunc;

            _duplicates = new ObservableCollection<DuplicateEntityViewModel>();
            for (int i = 0; i < duplicatesIDs.Count; i++)
            {
                // Each duplicate also receives the origin id, so it can be tied back to this
                // group.
                var dvm = new DuplicateEntityViewModel(_originId, duplicatesIDs[i], formattableFunc);
                dvm.MustBeDeletedChanged += Dvm_MustBeDeletedChanged;
                _duplicates.Add(dvm);
            }
        }

        // count how many entities are marked as must be deleted and raise event with that value
        private void Dvm_MustBeDeletedChanged(object sender, bool e)
        {
            // The count is rebuilt from scratch instead of trusting the bool argument. For
            // example, with three duplicates of which two are marked, the value sent is 2, however
            // the latest toggle went.
            int entitiesForDelete = _duplicates.Where(devm => devm.MustBeDeleted).Count();
            MustBeDeletedCountChanged?.Invoke(this, entitiesForDelete); // raise event
        }

        public string Origin
        {
            get => _formattableFunc(_originId);
            set { }
        }

        public IList<DuplicateEntityViewModel> Duplicates
        {
            get => _duplicates;
            set {}
        }

        /// <summary>
        /// ID of origin item
        /// </summary>
        public int OriginId
        {
            get => _originId;
        }


        /// <summary>
        /// The handler is detached even when the item was not in this group, so calling this with a
        /// foreign item is harmless. PropertyChanged is raised only when something was removed.
        /// </summary>
        public bool Remove(DuplicateEntityViewModel item)
        {
            var retVal = _duplicates.Remove(item);

            // unsubscribe from MustBeDeletedChanged event
            item.MustBeDeletedChanged -= Dvm_MustBeDeletedChanged;
            if (retVal)
                RaisePropertyChanged("Duplicates");

            return retVal;
        }

        public bool Remove(IList<DuplicateEntityViewModel> items)
        {
            var retVal = false;
            // for each duplicate entity unsubscribe from MustBeDeletedChanged event and try to remove it if it exists
            foreach (var duplicate in items)
            {
                // unsubscribe from MustBeDeletedChanged event
                duplicate.MustBeDeletedChanged -= Dvm_MustBeDeletedChanged;
                // The |= makes the result true if any single item was removed. For example, if
                // only the second of two items is present, the result is true.
                retVal |= _duplicates.Remove(duplicate);
            }

            if (retVal)
                RaisePropertyChanged("Duplicates");

            return retVal;
        }
    }
}
