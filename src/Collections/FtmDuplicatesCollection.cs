/*
 * Presents a dictionary that maps each origin id to its duplicate ids as a read-only list of group
 * view models. Each group is built on first index access and cached by origin id. Positions follow
 * the dictionary's key order, so the indexer, IndexOf and enumeration all walk Keys the same way.
 * A group's MustBeDeletedCountChanged raises SelectedDuplicatesChanged with the total marked. Removing
 * duplicates updates both the cached groups and the shared id lists. A group whose list becomes
 * empty is dropped entirely and announced through CollectionChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using FTM.Data.DF.Database.Entities;
using FTM.Data.DF.Database.Entities.Citations;
using FTM.Data.NextDB;
using FTM.Shared;
using FTM.Shared.ViewModels;

namespace FTM.UI.ExDuplicates.Collections
{
    public class FtmDuplicatesCollection : IList<DuplicatesEntityViewModel>, INotifyPropertyChanged, INotifyCollectionChanged
    {
        /// <summary>
        /// This holds the caller's dictionary by reference. Remove(IList) edits its lists and keys
        /// in place, so the caller sees those changes.
        /// </summary>
        private IDictionary<int, List<int>> _originDuplicatesIDs;
        private Func<int, string> _formattableFunc;

        /// <summary>
        /// Only groups that have been indexed live here, so Remove(IList) and GetSelectedItems
        /// search these alone.
        /// </summary>
        private Dictionary<int, DuplicatesEntityViewModel> _requestedItems;

        public FtmDuplicatesCollection(IDictionary<int, List<int>> originDuplicatesIDs, Func<int, string> formattableFunc)
        {
            this._originDuplicatesIDs = originDuplicatesIDs;
            this._formattableFunc = formattableFunc;

            _requestedItems = new Dictionary<int, DuplicatesEntityViewModel>();
        }

        #region IList
        /// <summary>
        /// Count covers every origin in the id dictionary, whether or not its group has been built
        /// yet.
        /// </summary>
        public int Count => _originDuplicatesIDs.Count;

        public DuplicatesEntityViewModel this[int index]
        {
            get {
                DuplicatesEntityViewModel retVal = null;
                // ElementAt walks the keys from the start on each call. A full enumeration
                // therefore costs time that grows with the square of the count.
                int key = _originDuplicatesIDs.Keys.ElementAt(index);

                if (!_requestedItems.TryGetValue(key, out retVal))
                {
                    retVal = new DuplicatesEntityViewModel(key, _originDuplicatesIDs[key], _formattableFunc);
                    // The handler is attached only when the group is created. Cached reads return
                    // the same instance, so it is never subscribed twice.
                    retVal.MustBeDeletedCountChanged += DEVM_MustBeDeletedCountChanged;
                    _requestedItems[key] = retVal;
                }

                return retVal;
            }
            set => throw new NotSupportedException();
        }


        public bool IsReadOnly => true;
        #endregion



        public void Add(DuplicatesEntityViewModel item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(DuplicatesEntityViewModel item)
        {
            // Membership is decided by OriginId, not by reference.
            return _originDuplicatesIDs.ContainsKey(item.OriginId);
        }

        public void CopyTo(DuplicatesEntityViewModel[] array, int arrayIndex)
        {
            for (int i = 0; i < _originDuplicatesIDs.Count; i++)
            {
                // Indexing here builds and caches every group that has not been built yet.
                array[arrayIndex + i] = this[i];
            }
        }

        public IEnumerator<DuplicatesEntityViewModel> GetEnumerator()
        {
            for (int i = 0; i < _originDuplicatesIDs.Count; i++)
                yield return this[i];
        }

        public int IndexOf(DuplicatesEntityViewModel item)
        {
            // Returns -1 when the OriginId is not a key. Otherwise it returns the key's position
            // in enumeration order, matching the indexer.
            int retVal = -1;

            int i = 0;
            foreach (var key in _originDuplicatesIDs.Keys)
            {
                if (key == item.OriginId)
                {
                    retVal = i;
                    break;
                }

                i++;
            }

            return retVal;
        }

        public void Insert(int index, DuplicatesEntityViewModel item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This drops only the cached view model. The id dictionary keeps the key, so the next
        /// access at that position builds a fresh group from the stored ids.
        /// </summary>
        public bool Remove(DuplicatesEntityViewModel item)
        {
            var retVal = false;
            foreach (var requestedItem in _requestedItems)
            {
                if (requestedItem.Value == item)
                {
                    item.MustBeDeletedCountChanged -= DEVM_MustBeDeletedCountChanged;
                    _requestedItems.Remove(requestedItem.Key);
                    retVal = true;
                    // The loop must stop right after the dictionary is changed, because further
                    // enumeration of a modified Dictionary throws.
                    break;
                }
            }

            if (retVal)
            {
                OnPropertyChanged("Count");
                OnPropertyChanged("Item[]");
            }

            return retVal;
        }

        public bool Remove(IList<DuplicateEntityViewModel> items)
        {
            var retVal = false;

            foreach (var duplicate in items)
            {
                // Each duplicate is offered to the cached groups in turn until one removes it. The
                // groups it does not belong to merely detach a handler that was never attached.
                foreach (var requestedItem in _requestedItems)
                {
                    var isRemoved = requestedItem.Value.Remove(duplicate);
                    retVal |= isRemoved;
                    if (isRemoved)
                    {
                        // updating _originDuplicatesIDs after removing
                        _originDuplicatesIDs[requestedItem.Key].Remove(duplicate.Id);
                        if (requestedItem.Value.Duplicates.Count > 0)
                            break;
                        else
                        {
                            //raise CollectionChanged event 'cause we have to remove it from parent collection; when 
                            //duplicates collection is empty after removing duplicate entities, we must remove duplicates item
                            var duplicatesEntityViewModel = _requestedItems[requestedItem.Key];
                            // The index is taken before the key is removed. That way listeners get
                            // the group's position as it was before the removal.
                            OnCollectionChanged(NotifyCollectionChangedAction.Remove, duplicatesEntityViewModel, IndexOf(duplicatesEntityViewModel));

                            duplicatesEntityViewModel.MustBeDeletedCountChanged -= DEVM_MustBeDeletedCountChanged;
                            _requestedItems.Remove(requestedItem.Key);
                            _originDuplicatesIDs.Remove(requestedItem.Key);
                            // Leaving the inner loop is required here as well, since
                            // _requestedItems was just modified during its own enumeration.
                            break;
                        }
                           
                    }
                }
            }

            if (retVal)
            {
                OnPropertyChanged("Count");
                OnPropertyChanged("Item[]");
            }

            return retVal;

        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }




        public IList<DuplicateEntityViewModel> GetSelectedItems()
        {
            // Flattens every cached group's duplicates and keeps only those marked MustBeDeleted,
            // in group order.
            return (from duplicateEntry in _requestedItems
                    from duplicateItem in duplicateEntry.Value.Duplicates
                    select new { duplicateEntry, duplicateItem }
                   )
                      .Where(d => d.duplicateItem.MustBeDeleted)
                      .Select(d => d.duplicateItem)
                      .ToList();
        }

        
        public event EventHandler<int> SelectedDuplicatesChanged;

        /// <summary>
        /// Passes on the total marked across all groups, not only the count of the group that
        /// changed. For example, if group A has 2 marked and group B changes to 1, the event carries 3.
        /// </summary>
        private void DEVM_MustBeDeletedCountChanged(object sender, int e)
        {
            SelectedDuplicatesChanged?.Invoke(this, GetSelectedItems().Count); // raise the event
        }


        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region INotifyCollectionChanged
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Uses the single-item constructor, so the event arguments describe exactly one item at
        /// the given index.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedAction action, DuplicatesEntityViewModel item, int index)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, item, index));
        }
        #endregion
    }
}
