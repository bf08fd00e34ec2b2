using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace LORRIRIA.Helpers
{
    /// <summary>
    /// The items of several observable collections one after another, in the order the collections
    /// were added, kept in step with their change events.
    /// </summary>
    public class CompositeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly List<ObservableCollection<T>> _collections = new List<ObservableCollection<T>>();

        public void AddCollection(ObservableCollection<T> collection)
        {
            _collections.Add(collection);
            collection.CollectionChanged += PartOnCollectionChanged;

            foreach (T item in collection)
                Add(item);
        }

        /// <summary>
        /// A collection that was never added is ignored.
        /// </summary>
        public void RemoveCollection(ObservableCollection<T> collection)
        {
            int index = _collections.IndexOf(collection);
            if (index < 0)
                return;

            int offset = OffsetOf(index);
            int count = collection.Count;
            collection.CollectionChanged -= PartOnCollectionChanged;
            _collections.RemoveAt(index);

            for (int i = 0; i < count; i++)
                RemoveAt(offset);
        }

        /// <summary>
        /// Where the items of the collection at the given position start here.
        /// </summary>
        private int OffsetOf(int collectionIndex)
        {
            return _collections.Take(collectionIndex).Sum(c => c.Count);
        }

        private void PartOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var part = (ObservableCollection<T>) sender;
            int offset = OffsetOf(_collections.IndexOf(part));

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    int addIndex = e.NewStartingIndex;
                    foreach (T item in e.NewItems)
                        Insert(offset + addIndex++, item);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                        RemoveAt(offset + e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    int replaceIndex = e.NewStartingIndex;
                    foreach (T item in e.NewItems)
                        this[offset + replaceIndex++] = item;
                    break;
                default:
                    // Move and Reset: the whole composite is rebuilt from its parts.
                    Clear();
                    foreach (T item in _collections.SelectMany(c => c))
                        Add(item);
                    break;
            }
        }
    }
}
