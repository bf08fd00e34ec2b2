/*
 * Keeps an observable list of projected values in step with a source collection that raises
 * CollectionChanged. The constructor projects the current source items, then subscribes, and each
 * later Add, Remove, Move, Replace or Reset in the source is mirrored here at the same indexes, so
 * the two lists must stay the same length and order. Cleanup detaches the handler, and it must be
 * called for the source to stop updating this collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace LORRIRIA.Helpers
{
    public class ProjectionObservableCollection<TSource, T> : ObservableCollection<T>
    {
        private readonly ICollection<TSource> _sourceCollection;
        private readonly Func<TSource, T> _projection;

        public ProjectionObservableCollection(ICollection<TSource> sourceCollection, Func<TSource, T> projection)
        {
            _sourceCollection = sourceCollection;
            _projection = projection;
            // Items are copied before the interface check, so a source without change notification
            // throws only after this collection is filled.
            foreach (var sourceItem in _sourceCollection)
            {       
                Add(projection(sourceItem));
            }
            var notifyCollectionChanged = _sourceCollection as INotifyCollectionChanged;
            if (!(_sourceCollection is INotifyCollectionChanged))
                throw new ArgumentException("Collection must implement INotifyCollectionChanged");
            notifyCollectionChanged.CollectionChanged += ChildCollectionOnCollectionChanged;
        }

        private void ChildCollectionOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // Inserting in reverse at one index keeps the source order: new [a, b] at
                        // 3 puts b at 3, then a at 3, leaving a at 3 and b at 4.
                        foreach (var item in e.NewItems.Cast<TSource>().Reverse())
                        {
                            Insert(e.NewStartingIndex, _projection(item));
                        }
                        return;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        // With an index, each pass removes at the same position because the
                        // remaining items shift down after each removal.
                        foreach (var item in e.OldItems.Cast<TSource>())
                        {
                            // Removal goes by the source's index; only when no index is given does
                            // it use equality on a freshly projected value, so T must compare by value.
                            if (e.OldStartingIndex >= 0)
                                RemoveAt(e.OldStartingIndex);
                            else
                                Remove(_projection(item));
                        }
                        return;
                    }
                case NotifyCollectionChangedAction.Move:
                    {
                        // Moves one item only, from the old index to the new one.
                        Move(e.OldStartingIndex, e.NewStartingIndex);
                        return;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        // Single throws unless the event carries exactly one new item.
                        var item = e.NewItems.Cast<TSource>().Single();
                        this[e.NewStartingIndex] = _projection(item);
                        return;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        // Only clears; items still in the source after a reset are not projected
                        // back in.
                        Clear();
                        return;
                    }
            }
        }

        /// <summary>
        /// Undoes the subscription made in the constructor; the source cast fails here if it no
        /// longer implements the interface.
        /// </summary>
        public void Cleanup()
        {

            ((INotifyCollectionChanged)_sourceCollection).CollectionChanged -= ChildCollectionOnCollectionChanged;
        }
    }
}
