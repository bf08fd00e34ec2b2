/*
 * Gives Clear a Reset notification that carries the items it removed. ClearItems keeps a copy of
 * the items, and OnCollectionChanged then replaces the plain Reset arguments with
 * ResetNotifyCollectionChangedEventArgs holding that copy. Handlers receive the base argument type
 * and must cast it to read ClearedItems. Every other notification is passed on unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using JetBrains.Annotations;

namespace LORRIRIA.Helpers
{
    /// <summary>
    /// A Clear raises a Reset that carries the removed items, which a plain Reset does not provide.
    /// </summary>
    public class ResetNotifyObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// This is null except in the span between ClearItems and the Reset notification that it
        /// raises.
        /// </summary>
        List<T> _clearedItems;

        /// <summary>
        /// The action runs inside a foreach over this collection, so an action that adds or removes
        /// items makes the enumerator throw InvalidOperationException.
        /// </summary>
        public void ForEach(Action<T> action)
        {
            foreach (var item in this)
                action(item);
        }

        protected override void ClearItems()
        {
            // The items are taken before base.ClearItems, which raises the Reset event.
            _clearedItems = this.ToList();
            // The base method raises its Reset through OnCollectionChanged below, and that is
            // where the saved items are attached.
            base.ClearItems();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // A Reset that does not come from Clear finds the field null and goes to the else
            // branch with its original arguments.
            if (e.Action == NotifyCollectionChangedAction.Reset && _clearedItems != null)
            {
                // The base Reset constructor does not accept changed items, so the removed items
                // go in ClearedItems instead. For example, clearing [a, b] gives an event whose
                // Action is Reset and whose ClearedItems holds two items.
                var args = new ResetNotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)
                {
                    ClearedItems = _clearedItems.ToArray()
                };
                // The list is dropped so that a later Reset not caused by Clear is not given stale
                // items.
                _clearedItems = null;       //clear cache

                base.OnCollectionChanged(args);
            }

            else
            {
                base.OnCollectionChanged(e);
            }
        }
    }

    /// <summary>
    /// None of the constructors sets ClearedItems, so it stays null unless assigned; in the shown
    /// code only the Clear path above assigns it.
    /// </summary>
    public class ResetNotifyCollectionChangedEventArgs : NotifyCollectionChangedEventArgs
    {
        public IList ClearedItems { get; set; }

        public ResetNotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action) : base(action) { }
        public ResetNotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object changedItem) : base(action, changedItem) { }
        public ResetNotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object changedItem, int index) : base(action, changedItem, index) { }
        public ResetNotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList changedItems) : base(action, changedItems) { }
        public ResetNotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList changedItems, int startingIndex) : base(action, changedItems, startingIndex) { }
        public ResetNotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object newItem, object oldItem) : base(action, newItem, oldItem) { }
        public ResetNotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object newItem, object oldItem, int index) : base(action, newItem, oldItem, index) { }
        public ResetNotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, [NotNull] IList newItems, [NotNull] IList oldItems) : base(action, newItems, oldItems) { }
        public ResetNotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, [NotNull] IList newItems, [NotNull] IList oldItems, int startingIndex) : base(action, newItems, oldItems, startingIndex) { }
        public ResetNotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object changedItem, int index, int oldIndex) : base(action, changedItem, index, oldIndex) { }
        public ResetNotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList changedItems, int index, int oldIndex) : base(action, changedItems, index, oldIndex) { }
    }
}
