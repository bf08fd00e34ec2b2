/*
 * Appends a batch straight to the inner Items list, which skips per-item events. It then sends the
 * Count and indexer property changes and one Reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace LORRIRIA.Interfaces
{
  /// <summary>An ObservableCollection that adds many items with a single Reset notification.</summary>
  public class RangeObservableCollection<T> : ObservableCollection<T>
  {
    public void AddRange(IEnumerable<T> items)
    {
      // Throws if called from inside a CollectionChanged handler while other handlers are
      // attached.
      CheckReentrancy();
      foreach (var item in items)
        Items.Add(item);
      OnPropertyChanged(new PropertyChangedEventArgs("Count"));
      OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
      // Reset goes out even when items was empty.
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
  }
}
