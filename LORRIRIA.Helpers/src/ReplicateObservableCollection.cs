/*
 * Keeps this collection as a TChild-only mirror of an ObservableCollection<TParent>. The
 * constructor subscribes to the parent's CollectionChanged, then copies its current items. After
 * that, the handler replays each add, remove, replace and reset on this collection. The parent's
 * event holds a reference to this collection for as long as the subscription lasts.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace LORRIRIA.Helpers
{
    /// <summary>
    /// Mirrors a parent collection as TChild. The initial copy casts every item, so an item that is
    /// not a TChild throws.
    /// </summary>
    public class ReplicateObservableCollection<TParent, TChild> : ObservableCollection<TChild> where TChild : TParent
    {
        /// <summary>
        /// The parent is kept so that a Reset can rebuild this collection from the parent's current
        /// contents.
        /// </summary>
        private readonly ObservableCollection<TParent> _collection;

        public ReplicateObservableCollection(ObservableCollection<TParent> collection)
        {
            _collection = collection;
            _collection.CollectionChanged += CollectionOnCollectionChanged;

            foreach (TParent parent in _collection)
            {
                Add((TChild)(object)parent);
            }
        }

        private void CollectionOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // Later adds keep only the items that are TChild. Items that are not are
                        // dropped, which can shift the indexes of later items.
                        foreach (var item in e.NewItems.OfType<TChild>().Reverse())
                        {
                            Insert(e.NewStartingIndex, item);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (var item in e.OldItems.OfType<TChild>())
                        {
                            // Removal matches by equality rather than by the parent's index, so
                            // when an item occurs twice the first occurrence here is removed.
                            Remove(item);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        // A replace is a removal followed by an insertion. Replacing a TChild with
                        // an item that is not a TChild only removes the old one.
                        foreach (var item in e.OldItems.OfType<TChild>())
                        {
                            Remove(item);
                        }
                        foreach (var item in e.NewItems.OfType<TChild>().Reverse())
                        {
                            // The new items go in at the parent's index. This index matches here
                            // only while the items before it are the same in both collections.
                            Insert(e.NewStartingIndex, item);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        // Unlike the constructor, the rebuild filters with OfType, so items that
                        // are not TChild are skipped rather than causing a throw.
                        Clear();
                        foreach (var item in _collection.OfType<TChild>())
                        {
                            Add(item);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Move:
                    {
                        foreach (var oldItem in e.OldItems)
                        {
                        }
                        break;
                    }
            }
        }
    }
}
