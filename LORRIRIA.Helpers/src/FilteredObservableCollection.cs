using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace LORRIRIA.Helpers
{
    /// <summary>
    /// The items of a source collection that pass a filter, in source order, kept in step with the
    /// source's change events.
    /// </summary>
    public class FilteredObservableCollection<T> : ObservableCollection<T>
    {
        private readonly IEnumerable<T> _source;
        private readonly Func<T, bool> _filter;

        /// <summary>
        /// The source must raise collection changes (an ObservableCollection or a read-only view of
        /// one).
        /// </summary>
        public FilteredObservableCollection(IEnumerable<T> source, Func<T, bool> filter)
        {
            var notifyCollectionChanged = source as INotifyCollectionChanged;
            if (notifyCollectionChanged == null)
                throw new ArgumentException("Collection must implement INotifyCollectionChanged");

            _source = source;
            _filter = filter;

            foreach (T item in _source.Where(_filter))
                Add(item);

            notifyCollectionChanged.CollectionChanged += SourceOnCollectionChanged;
        }

        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Added items are placed where they stand among the filtered items of the
                    // source.
                    foreach (T item in e.NewItems.Cast<T>().Where(_filter))
                        Insert(FilteredIndexOf(item), item);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (T item in e.OldItems.Cast<T>())
                        Remove(item);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (T item in e.OldItems.Cast<T>())
                        Remove(item);
                    foreach (T item in e.NewItems.Cast<T>().Where(_filter))
                        Insert(FilteredIndexOf(item), item);
                    break;
                default:
                    // Move and Reset: the filtered list is read again from the source.
                    Clear();
                    foreach (T item in _source.Where(_filter))
                        Add(item);
                    break;
            }
        }

        /// <summary>
        /// The number of filtered source items before the given one that are already here.
        /// </summary>
        private int FilteredIndexOf(T item)
        {
            int index = 0;
            foreach (T sourceItem in _source)
            {
                if (ReferenceEquals(sourceItem, item) || Equals(sourceItem, item))
                    break;
                if (_filter(sourceItem) && Contains(sourceItem))
                    index++;
            }

            return Math.Min(index, Count);
        }
    }
}
