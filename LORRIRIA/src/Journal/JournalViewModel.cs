/*
 * Keeps a UI-bound copy of the core's journal. It takes a snapshot when built, then appends items
 * when the core raises Add notifications, and moves that work to the view's dispatcher when the
 * event comes from another thread. ClearCommand empties both the core journal and the local copy,
 * and it is enabled only while the local copy has items. Removals, moves and resets in the core
 * are not mirrored.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using LORRIRIA.MVVM;
using System.Windows;

namespace LORRIRIA.Journal
{
    public class JournalViewModel
    {
        Core _core;
        public ucJournal _view;

        public ObservableCollection<JournalItem> JournalItems
        {
            get;
            private set;
        }

        public ICommand ClearCommand
        {
            get;
            private set;
        }

        public JournalViewModel(Core core, ucJournal view)
        {
            _core = core;
            _view = view;
            // The copy lets the bound collection be changed only on the view's thread, even though
            // the core's collection may change elsewhere.
            JournalItems = new ObservableCollection<JournalItem>(core.JournalItems.ToList());
            _core.JournalItems.CollectionChanged += JournalItemsOnCollectionChanged;

            // The local Clear is needed because the handler ignores every non-Add notification, so
            // a Reset from ClearJournal would not empty the copy. CanExecute reads the local
            // count.
            ClearCommand = new DelegateCommand(o => { _core.ClearJournal(); JournalItems.Clear();}, o => JournalItems.Count > 0);
        }

        private void  JournalItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only Add notifications that carry items pass; Remove, Replace, Move and Reset return
            // here.
            if (args.NewItems == null || args.Action != NotifyCollectionChangedAction.Add)
            {
                return;
            }

            if (_view.Dispatcher.CheckAccess()) // In the same thread in which GUI control was created.
            {
                foreach (object newItem in args.NewItems)
                {
                    // Entries that are not JournalItem are skipped.
                    if (newItem is JournalItem)
                    {
                        JournalItems.Add((JournalItem)newItem);
                    }
                }
            }
            else
            {
                // BeginInvoke queues the work without waiting, and the captured args.NewItems are
                // appended later in the order queued.
                _view.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    foreach (object newItem in args.NewItems)
                    {
                        if (newItem is JournalItem)
                        {
                            JournalItems.Add((JournalItem)newItem);
                        }
                    }
                }));
            } 
        }
    }
}
