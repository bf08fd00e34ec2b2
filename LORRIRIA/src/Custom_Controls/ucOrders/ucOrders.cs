/*
 * Hosts a set of order views as tabs inside a MwiChild window and lets the user reorder, detach
 * and re-attach them. Each tab is an OrderTabItem that pairs a header string with a content
 * control. The headers come from the five name constants and serve as keys for reordering,
 * dropping and detaching. Tabs are created by the constructor from a list of types to leave out,
 * by AttachOrderTab, or by LoadState replaying the type names that SaveState produced. During
 * drag-and-drop, the DropManagedBy flag coordinates the tab-header drop handler with the
 * whole-control handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JetBrains.Annotations;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;
using LORRIRIA.MwiWindows;

namespace LORRIRIA.Custom_Controls.ucOrders
{
    public partial class ucOrders : UserControl, IMwiChildContent, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Headers double as lookup keys: ReorderTabs, Detach and EntireControl_OnDrop all match
        /// tabs by these exact strings, so changing one text changes every match.
        /// </summary>
        private const string OpenPositionsTabName = "Opened Positions";
        private const string PFActualOrdersTabName = "Power Fundy Actual";
        private const string PFHistoricalOrdersTabName = "Power Fundy Historical";
        private const string OrdersHistoryTabName = "Orders History";
        private const string PendingOrdersTabName = "Pending Orders";
        /// <summary>
        /// Set to true only after a header drop has reordered tabs. EntireControl_OnDrop and every
        /// new header drop clear it again.
        /// </summary>
        private bool _wasManagedByTabHeader;
        private readonly Core _core;

        /// <summary>
        /// Records which handler dealt with the current drop. It is reset to NoOne when a header
        /// drop begins and after each drag this control starts ends.
        /// </summary>
        public DropManaged DropManagedBy { get; set; }

        public MwiChild ParentWindow { get; set; }

        /// <summary>
        /// The order of this collection is what ReorderTabs swaps and what SaveState records.
        /// </summary>
        public ObservableCollection<OrderTabItem> Tabs { get; set; }

        private OrderTabItem _selectedTab;
        /// <summary>
        /// Raises PropertyChanged only when the assigned value differs from the current one.
        /// </summary>
        public OrderTabItem SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                if (_selectedTab != value)
                {
                    _selectedTab = value;
                    OnPropertyChanged("SelectedTab");
                }
            }
        }

        public ICommand DetachTabCommand { get; set; }

        /// <summary>
        /// Starts with no tabs; AttachOrderTab or LoadState fills them later. DataContext is this
        /// control, so bindings inside it resolve against Tabs, SelectedTab and DetachTabCommand.
        /// </summary>
        public ucOrders()
        {
            _core = Core.GlobalCore;
            InitializeComponent();
            DataContext = this;
            DropManagedBy = DropManaged.NoOne;
            Tabs = new ObservableCollection<OrderTabItem>();
            DetachTabCommand = new DelegateCommand(DetachTabCommandExecute);
        }

        /// <summary>
        /// Creates a tab, in a fixed order, for each of the five views whose type is not in
        /// alreadyExisting: pending, open positions, actual, historical, closed. For example,
        /// passing typeof(ucOpenOrders) yields four tabs without Opened Positions, and passing null
        /// yields none.
        /// </summary>
        public ucOrders(params Type[] alreadyExisting)
        {
            _core = Core.GlobalCore;
            InitializeComponent();
            DataContext = this;
            Tabs = new ObservableCollection<OrderTabItem>();
            if (alreadyExisting != null)
            {
                if (alreadyExisting.FirstOrDefault(x => x == typeof (ucPendingOrders)) == null)
                {

                    Tabs.Add(new OrderTabItem
                        {
                            Content = new ucPendingOrders(_core) { ParentOrdersControl = this },
                            Header = PendingOrdersTabName
                        });
                }

                if (alreadyExisting.FirstOrDefault(x=>x==typeof(ucOpenOrders))==null)
                {
                    Tabs.Add(new OrderTabItem
                    {
                        Content = new ucOpenOrders() { ParentOrdersControl = this },
                        Header = OpenPositionsTabName
                    });
                }
                if (alreadyExisting.FirstOrDefault(x => x == typeof(ucPFActualOrders)) == null)
                {
                    Tabs.Add(new OrderTabItem
                    {
                        Content = new ucPFActualOrders() { ParentOrdersControl = this },
                        Header = PFActualOrdersTabName
                    });
                }
                if (alreadyExisting.FirstOrDefault(x => x == typeof(ucPFOrderHistory)) == null)
                {
                    Tabs.Add(new OrderTabItem
                    {
                        Content = new ucPFOrderHistory() { ParentOrdersControl = this },
                        Header = PFHistoricalOrdersTabName
                    });
                }
                if (alreadyExisting.FirstOrDefault(x=>x==typeof(ucClosedOrders ))==null)
                {
                    Tabs.Add(new OrderTabItem
                    {
                        Content = new ucClosedOrders() { ParentOrdersControl = this },
                        Header = OrdersHistoryTabName
                    });
                }
            }
            // DetachTabCommand is assigned in both constructors.
            DetachTabCommand = new DelegateCommand(DetachTabCommandExecute);
        }

        /// <summary>
        /// Adds one tab for a known view type and nothing for any other type. It does not look for
        /// an existing tab of the same type first.
        /// </summary>
        public void AttachOrderTab(Type type)
        {
            if (type == typeof(ucOpenOrders))
            {
                Tabs.Add(new OrderTabItem
                {
                    Content = new ucOpenOrders() { ParentOrdersControl = this },
                    Header = OpenPositionsTabName
                });
            }
            if (type == typeof(ucPFActualOrders ))
            {
                Tabs.Add(new OrderTabItem
                {
                    Content = new ucPFActualOrders() { ParentOrdersControl = this },
                    Header = PFActualOrdersTabName
                });
            }
            if (type == typeof(ucPFOrderHistory))
            {
                Tabs.Add(new OrderTabItem
                {
                    Content = new ucPFOrderHistory() { ParentOrdersControl = this },
                    Header = PFHistoricalOrdersTabName
                });
            }
            if (type == typeof(ucClosedOrders))
            {
                Tabs.Add(new OrderTabItem
                {
                    Content = new ucClosedOrders() { ParentOrdersControl = this },
                    Header = OrdersHistoryTabName
                });
            }
            if (type == typeof(ucPendingOrders))
            {

                Tabs.Add(new OrderTabItem
                {
                    Content = new ucPendingOrders(_core) { ParentOrdersControl = this },
                    Header = PendingOrdersTabName
                });
            }

        }
          
        /// <summary>
        /// Returns false only when exactly three tabs are present. Every other count, including
        /// more than three, returns true.
        /// </summary>
        private bool ValidateTabsCount()
        {
            if (Tabs.Count == 3) 
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Expects the List&lt;string&gt; that SaveState returns and ignores any other object. Each
        /// name is resolved with Type.GetType, and names that do not resolve are skipped, so tabs
        /// come back in saved order minus the unknown ones.
        /// </summary>
        public void LoadState(object state)
        {
            var stateList = state as List<string>;
            if (stateList != null)
            {
                foreach (var tabName in stateList)
                {
                    Type type = Type.GetType(tabName);
                    if (type != null)
                    {
                        AttachOrderTab(type);
                    }
                }
            }
        }

        /// <summary>
        /// Records each tab's content type as its full type name, in the current tab order,
        /// skipping null tabs and tabs without content. LoadState turns these names back into tabs.
        /// </summary>
        public object SaveState()
        {
            return
                Tabs.Where(a => a != null && a.Content != null)
                    .Select(a => a.Content.GetType().ToString())
                    .ToList();
        }

        /// <summary>
        /// Lets each tab's content run its own OnClosing and then returns true, so this control
        /// never cancels the close. The contents are copied to a list first, so changes to Tabs
        /// during those calls do not break the loop.
        /// </summary>
        public bool OnClosing()
        {
            foreach (var tab in Tabs.Select((tab) => tab.Content).ToList())
            {
                tab.OnClosing();
            }
            return true;
        }

        public void OnParentDragging(bool isDragging)
        {

        }

        #region Commands

        /// <summary>
        /// Expects the OrderTabItem to detach; any other argument is ignored. The main window
        /// receives the header and content first, and then the tab whose content is equal is
        /// removed from this control.
        /// </summary>
        private void DetachTabCommandExecute(object obj)
        {
            var tabContent = obj as OrderTabItem;
            if (tabContent == null)
            {
                return;
            }
            _core.MainWindow.DetachOrderTab(tabContent.Header, tabContent.Content);
            var tab = Tabs.FirstOrDefault(x => x.Content.Equals(tabContent.Content));
            if (tab == null)
            {
                return;
            }
            Tabs.Remove(tab);

            // When the last tab leaves, the host goes too. If any detached child of the parent
            // hosts a ucOrders, the attachable parent window closes; otherwise the MwiChild itself
            // closes.
            if (Tabs.Count == 0)
            {
                if (
                    ParentWindow.MwiParent.DetachedChildren.FirstOrDefault(
                        x => x.Content.GetType() == typeof(ucOrders)) != null)
                {
                    ParentWindow.ParentAttachableWindow.Close();
                }
                else
                    ParentWindow.Close(false);
            }
        }
        #endregion
        
        #region Drag&Drop 
        
        /// <summary>
        /// A drag starts only from a Label with the left button held, and the label itself is the
        /// drag data. DoDragDrop returns only once the drag ends, after which DropManagedBy is
        /// reset for the next drag.
        /// </summary>
        private void tbItmOrdersInfo_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var currentTabHeaderLabel = e.Source as Label;
            if (currentTabHeaderLabel==null)
                return;
            if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
            {
                DragDrop.DoDragDrop(this, currentTabHeaderLabel, DragDropEffects.All);
                DropManagedBy = DropManaged.NoOne;
            }
        }

        /// <summary>
        /// Handles a drop on a tab header. Both flags are cleared first, and only when the dragged
        /// data is a Label are the two tabs swapped and the drop marked as handled by the header.
        /// </summary>
        private void TabItem_OnDrop(object sender, DragEventArgs e)
        {
            var copyLabel = e.Source as Label;

            var labelSource = e.Data.GetData(typeof(Label)) as Label;

            _wasManagedByTabHeader = false;
            DropManagedBy = DropManaged.NoOne;
            if (labelSource == null)
                return;

            // The dragged label's text names the source tab, and the label under the drop names
            // the target.
            ReorderTabs(labelSource.Content.ToString(), copyLabel.Content.ToString());
            _wasManagedByTabHeader = true;
            DropManagedBy = DropManaged.Header;
        }

        /// <summary>
        /// Acts only when no header drop has claimed this drop, that is, when DropManagedBy is
        /// NoOne or TabControl. The dropped TextBlock's text is matched to a tab name, and the
        /// first window in CurrentMwiWindows holding that view type is closed; DropManagedBy then
        /// becomes TabControl.
        /// </summary>
        private void EntireControl_OnDrop(object sender, DragEventArgs e)
        {
            if (DropManagedBy == DropManaged.NoOne || DropManagedBy == DropManaged.TabControl)
            {
                var dataSource = e.Data.GetData(typeof(TextBlock)) as TextBlock;
                if (dataSource != null)
                {
                    Type type = null; 
                    if (dataSource.Text == OpenPositionsTabName)
                    {
                        type = typeof (ucOpenOrders);
                    }
                    else if (dataSource.Text == PFActualOrdersTabName)
                    {
                        type = typeof (ucPFActualOrders);
                    }
                    else if (dataSource.Text == PFHistoricalOrdersTabName)
                    {
                        type = typeof (ucPFOrderHistory);
                    }
                    else if (dataSource.Text == OrdersHistoryTabName)
                    {
                        type = typeof (ucClosedOrders);
                    }
                    else if (dataSource.Text == PendingOrdersTabName)
                    {
                        type = typeof(ucPendingOrders );
                    }

                    // Text that matches none of the five names leaves type null, so no window is
                    // closed.
                    if (type != null)
                    {
                        var currentTab =
                            Core.GlobalCore.MainWindow.CurrentMwiWindows
                                .FirstOrDefault(x => x != null && x.Content != null && x.Content.GetType() == type);
                        if (currentTab != null)
                        {
                            currentTab.Close(false);
                        }
                    }
                }
                DropManagedBy = DropManaged.TabControl;
            }
            _wasManagedByTabHeader = false;
        }

        private void Drop()
        {
            if (_wasManagedByTabHeader)
            {
                _wasManagedByTabHeader = false;
            }
        }

        /// <summary>
        /// Swaps the positions of two tabs named by their headers; equal headers or headers not
        /// found change nothing. Example with [A, B, C], source A and target C: removing A gives
        /// [B, C], inserting at 2 gives [B, C, A], removing C gives [B, A], and inserting at 0
        /// gives [C, B, A].
        /// </summary>
        private void ReorderTabs(string sourceHeader, string targetHeader)
        {
            if (sourceHeader != targetHeader)
            {

                var sourceTab = Tabs.FirstOrDefault(a => a.Header == sourceHeader);

                var targetTab = Tabs.FirstOrDefault(a => a.Header == targetHeader);

                if (sourceTab != null && targetTab != null)

                {
                    // Both indexes are read before any removal. With this remove-then-insert order
                    // they produce a swap for any two positions, including neighbours: source A
                    // and target B in [A, B, C] end as [B, A, C].
                    var indexSource = Tabs.IndexOf(sourceTab);

                    var indexTarget = Tabs.IndexOf(targetTab);

                    Tabs.Remove(sourceTab);

                    Tabs.Insert(indexTarget, sourceTab);

                    Tabs.Remove(targetTab);

                    Tabs.Insert(indexSource, targetTab);

                }
            }
        }

        #endregion
        
        private void AddTab()
        {
            
        }

        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null handler to invoke.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Detaches using drag data that arrives from outside this control. The dragged Label's
        /// text selects the tab by header, and that tab then follows the same path as
        /// DetachTabCommand. Null data, data that is not a Label, a label without content, or an
        /// unknown header all do nothing.
        /// </summary>
        public void Detach(IDataObject dataObject)
        {
            if (dataObject == null)
                return;

            var labelSource = dataObject.GetData(typeof (Label)) as Label;
            if (labelSource == null)
            {
                return;
            }
            if (labelSource.Content != null)
            {
                var tabContent = Tabs.FirstOrDefault(a => a.Header == labelSource.Content.ToString());
                if (tabContent == null)
                    return;
                DetachTabCommandExecute(tabContent);
            }
        }

        private void Label_DragLeave(object sender, DragEventArgs e)
        {
            
        }

        private void Border_DragOver(object sender, DragEventArgs e)
        {
     
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
        
        }
    }
}
