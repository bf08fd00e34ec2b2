/*
 * Builds the main window's docked bottom panel and handles collapsing, expanding and saving the
 * left, right and bottom panels. The bottom grid is rebuilt from the template's bottom place
 * holders, with one tab control per holder that has items. Each tab holds a tool created from its
 * window type, with saved state loaded from AppTemplateSettings.SaveItems. Collapse stores a
 * panel's size in the settings before zeroing it, and expand reads that size back. Saving writes
 * the open panels' sizes and every docked tool's state, keyed by window type, back into the same
 * settings object, which the next rebuild reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Windows.Controls.Ribbon;
using LORRIRIA.AppTemplate;
using LORRIRIA.Custom_Controls;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.Journal;
using LORRIRIA.MwiWindows;
using LORRIRIA.WebkitBrowser;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataGrid = System.Windows.Controls.DataGrid;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;
using Panel = System.Windows.Controls.Panel;
using ProgressBar = System.Windows.Controls.ProgressBar;
using Timer = System.Windows.Threading.DispatcherTimer;

namespace LORRIRIA
{
    public partial class MainWindow : RibbonWindow
    {
        #region Prop

        #region Layoutes

        /// <summary>
        /// Steps run in a fixed order: close the old tools, clear the grid, size or hide the bottom
        /// row, then add new tab controls. Any call rebuilds the whole dock from the current
        /// settings.
        /// </summary>
        private void FillBottomTemplate()
        {
            // Docked tools get OnClosing before the grid is cleared. This lets each tool
            // release its resources before it is dropped from the visual tree.
            foreach (var tabControl in this.BottomGrid.Children.OfType<TabControl>())
            {
                foreach (var tabItem in tabControl.Items.OfType<TabItem>())
                {
                    var tmp = tabItem.Content as IMwiChildContent;

                    if (tmp != null)
                    {
                        tmp.OnClosing();
                    }
                }
            }

            // Both children and column definitions are cleared, so column indexes start again at 0
            // and stay in step with the child count used below.
            this.BottomGrid.Children.Clear();
            this.BottomGrid.ColumnDefinitions.Clear();
            // holdersCount counts every holder, empty or not, while itemCount totals the items
            // across all of them. The row is shown only when at least one item exists and
            // ShowBtmPnl is set.
            int holdersCount = this.Core.GeneralSettingsManager.AppTemplateSettings.BtmPlaceHolders.Count;
            int itemCount = Core.GeneralSettingsManager.AppTemplateSettings.BtmPlaceHolders.Sum(p => p.HolderItems.Count);
            if (holdersCount > 0 && itemCount > 0 &&
                this.Core.GeneralSettingsManager.AppTemplateSettings.ShowBtmPnl)
            {
                // The height is replaced only when the row has none (Auto or 0), so a height the
                // user dragged survives a rebuild. A saved BtmPnlHeight of 1 or less falls back to
                // 250: a saved 0 gives 250, and a saved 400 gives 400.
                if (this.bottomRowPanel.Height == GridLength.Auto || this.bottomRowPanel.Height.Value == 0)
                {
                    this.bottomRowPanel.Height = new GridLength(this.Core.GeneralSettingsManager.AppTemplateSettings.BtmPnlHeight > 1
                                                                    ? this.Core.GeneralSettingsManager.AppTemplateSettings.BtmPnlHeight
                                                                    : 250);
                }
                BottomGridSplitter.Visibility = Visibility.Visible;
                BottomPanelExpanderIcon.Visibility = Visibility.Visible;
            }
            else
            {
                // With no items or ShowBtmPnl off, the row takes no space and neither its splitter
                // nor the expander icon is shown.
                this.bottomRowPanel.Height = new GridLength(0);  
                BottomGridSplitter.Visibility = Visibility.Collapsed;
                BottomPanelExpanderIcon.Visibility = Visibility.Collapsed;
            }
            
            // The grid is already cleared, so returning here leaves the bottom panel empty. When
            // ShowBtmPnl is on but no holder has items, the loop below still runs and skips every
            // holder.
            if (!this.Core.GeneralSettingsManager.AppTemplateSettings.ShowBtmPnl)
            {
                return;
            }
                
            for (int i = 0; i < holdersCount; i++)
            {
                PlaceHolder holder = this.Core.GeneralSettingsManager.AppTemplateSettings.BtmPlaceHolders[i];

                // A holder with no items gets no column, no tab control and no splitter.
                if (holder.HolderItems.Count == 0)
                {
                    continue;
                }

                TabControl holderControl = new TabControl();
                this.BottomGrid.ColumnDefinitions.Add(new ColumnDefinition());
                // The column index is the child count before the add, and each child comes with
                // exactly one new column. For example, holder 0 goes to column 0, its splitter to
                // column 1, and holder 1 to column 2.
                Grid.SetColumn(holderControl, this.BottomGrid.Children.Count);
                this.BottomGrid.Children.Add(holderControl);

                // The test compares the holder index with holdersCount and does not check whether
                // later holders have items. The auto-width column holds a 3-pixel splitter that
                // resizes the columns on either side.
                if (i < holdersCount - 1)
                {
                    this.BottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    GridSplitter splitter = new GridSplitter { Width = 3, HorizontalAlignment = HorizontalAlignment.Stretch };
                    Grid.SetColumn(splitter, this.BottomGrid.Children.Count);
                    this.BottomGrid.Children.Add(splitter);
                }

                foreach (var holderItem in holder.HolderItems)
                {
                    // Each item becomes a tab headed by its window type's name. Its content is a
                    // new control with any saved state for that type already loaded.
                    holderControl.Items.Add(new TabItem
                                                    {
                                                        Header = holderItem.WindowType.ToName(),
                                                        Content = SetControlState(GetControlByType(holderItem.WindowType), holderItem.WindowType)
                                                    });
                }
            }
        }

        /// <summary>
        /// Each call builds a fresh control. Passing the core only to the controls that take it in
        /// their constructor is what separates the two groups of cases.
        /// </summary>
        private UIElement GetControlByType(EWindowType type)
        {
            // Docked order views are not tabs of the orders window, so their OnClosing (called when
            // the dock is rebuilt) must not attach a tab back into it.
            switch (type)
            {
                case EWindowType.OpenOrders:
                    return new ucOpenOrders { IsChartAttachedControl = true };
                case EWindowType.PFActual:
                    return new ucPFActualOrders { IsChartAttachedControl = true };
                case EWindowType.PFHistorical:
                    return new ucPFOrderHistory { IsChartAttachedControl = true };
                case EWindowType.PendingOrders:
                    return new ucPendingOrders(this.Core) { IsChartAttachedControl = true };
                case EWindowType.OrdersHistory:
                    return new ucClosedOrders { IsChartAttachedControl = true };
                case EWindowType.AccountInfo:
                    return new ucAccountInfo(this.Core);
                case EWindowType.AdvancedMarketRate:
                    return new ucMarketRatesAdvanced(this.Core);
                case EWindowType.MarketWatch:
                    return new MarketWatchView(this.Core);
                case EWindowType.Journal:
                    return new ucJournal();
                case EWindowType.BasketOrders:
                    return new ucBasketOrders();
            }
            // Window types not listed return null. SetControlState passes the null through, so the
            // tab is added with no content.
            return null;
        }

        /// <summary>
        /// Only controls that implement IMwiChildContent get state. The state is the first
        /// SaveItems entry with a matching window type, so two docked tools of the same type both
        /// load that one entry. The same control is returned so the call can sit inside the TabItem
        /// initializer.
        /// </summary>
        private UIElement SetControlState(UIElement content, EWindowType windowType)
        {
            var tmp = content as IMwiChildContent;

            if (tmp != null && Core.GeneralSettingsManager.AppTemplateSettings.SaveItems != null)
            {
                var tmpElement = Core.GeneralSettingsManager.AppTemplateSettings.SaveItems.FirstOrDefault(p => p.WindowType == windowType);

                if (tmpElement != null)
                {
                    tmp.LoadState(tmpElement.State);
                }
            }

            return content;
        }

        /// <summary>
        /// Reverses GetControlByType so a saved state can be keyed by window type. Saving calls
        /// this for every docked IMwiChildContent tab, so docked content of any other class makes
        /// the save throw.
        /// </summary>
        private EWindowType GetTypeByControl(UIElement type)
        {
            if (type is ucPFActualOrders)
            {
                return EWindowType.PFActual;
            }

            if (type is ucPFOrderHistory)
            {
                return EWindowType.PFHistorical;
            }

            if (type is ucOpenOrders)
            {
                return EWindowType.OpenOrders;
            }

            if (type is ucPendingOrders)
            {
                return EWindowType.PendingOrders;
            }

            if (type is ucClosedOrders)
            {
                return EWindowType.OrdersHistory;
            }

            if (type is ucAccountInfo)
            {
                return EWindowType.AccountInfo;
            }

            if (type is ucMarketRatesAdvanced)
            {
                return EWindowType.AdvancedMarketRate;
            }

            if (type is MarketWatchView)
            {
                return EWindowType.MarketWatch;
            }

            if (type is ucJournal)
            {
                return EWindowType.Journal;
            }

            if (type is ucBasketOrders)
            {
                return EWindowType.BasketOrders;
            }

            throw new InvalidOperationException("No such UI element know.");
        }

        /// <summary>
        /// The toggle is chosen from the stored collapsed flag, not from the column's current
        /// width.
        /// </summary>
        private void LeftPanelExpander_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Core.GeneralSettingsManager.AppTemplateSettings.IsLeftPnlCollapsed)
            {
                CollapseLeftPanel();
            }
            else
            {
                ExpandLeftPanel();
            }
        }

        private void RightPanelExpander_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Core.GeneralSettingsManager.AppTemplateSettings.IsRightPnlCollapsed)
            {
                CollapseRightPanel();
            }
            else
            {
                ExpandRightPanel();
            }
        }

        private void BtmPanelExpander_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Core.GeneralSettingsManager.AppTemplateSettings.IsBtmPnlCollapsed)
            {
                CollapseBtmPanel();
            }
            else
            {
                ExpandBtmPanel();
            }
        }

        /// <summary>
        /// The width is stored before being set to 0, so ExpandLeftPanel can bring it back. Hiding
        /// the splitter keeps the user from dragging the zero-width column open, which would leave
        /// the flag unchanged.
        /// </summary>
        private void CollapseLeftPanel()
        {
            Core.GeneralSettingsManager.AppTemplateSettings.IsLeftPnlCollapsed = true;
            Core.GeneralSettingsManager.AppTemplateSettings.LeftPnlWith = this.leftColumnPanel.Width.Value;
            this.leftColumnPanel.Width = new GridLength(0);

            LeftGridSplitter.Visibility = Visibility.Collapsed;
        }

        private void CollapseRightPanel()
        {
            Core.GeneralSettingsManager.AppTemplateSettings.IsRightPnlCollapsed = true;
            Core.GeneralSettingsManager.AppTemplateSettings.RightPnlWith = this.rightColumnPanel.Width.Value;
            this.rightColumnPanel.Width = new GridLength(0);

            RightGridSplitter.Visibility = Visibility.Collapsed;
        }

        private void CollapseBtmPanel()
        {
            Core.GeneralSettingsManager.AppTemplateSettings.IsBtmPnlCollapsed = true;
            Core.GeneralSettingsManager.AppTemplateSettings.BtmPnlHeight = this.bottomRowPanel.Height.Value;
            this.bottomRowPanel.Height = new GridLength(0);

            BottomGridSplitter.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The width comes only from the stored value. A stored 0 leaves the column at zero width
        /// even though the flag now says expanded.
        /// </summary>
        private void ExpandLeftPanel()
        {
            Core.GeneralSettingsManager.AppTemplateSettings.IsLeftPnlCollapsed = false;
            this.leftColumnPanel.Width = new GridLength(Core.GeneralSettingsManager.AppTemplateSettings.LeftPnlWith);

            LeftGridSplitter.Visibility = Visibility.Visible;
        }

        private void ExpandRightPanel()
        {
            Core.GeneralSettingsManager.AppTemplateSettings.IsRightPnlCollapsed = false;
            this.rightColumnPanel.Width = new GridLength(Core.GeneralSettingsManager.AppTemplateSettings.RightPnlWith);

            RightGridSplitter.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// There is no fallback here like FillBottomTemplate's 250, so the row returns at exactly
        /// the stored height.
        /// </summary>
        private void ExpandBtmPanel()
        {
            Core.GeneralSettingsManager.AppTemplateSettings.IsBtmPnlCollapsed = false;
            this.bottomRowPanel.Height = new GridLength(Core.GeneralSettingsManager.AppTemplateSettings.BtmPnlHeight);

            BottomGridSplitter.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Sizes are read only for panels that are shown and not collapsed. A collapsed panel's
        /// column is 0 wide, and its real size was already stored when it collapsed.
        /// </summary>
        private void SavePanelsSizeAndState()
        {
            if (!Core.GeneralSettingsManager.AppTemplateSettings.IsLeftPnlCollapsed &&
                Core.GeneralSettingsManager.AppTemplateSettings.ShowLeftPnl &&
                this.leftColumnPanel != null)
            {
                Core.GeneralSettingsManager.AppTemplateSettings.LeftPnlWith = this.leftColumnPanel.Width.Value;
            }

            if (!Core.GeneralSettingsManager.AppTemplateSettings.IsRightPnlCollapsed &&
                Core.GeneralSettingsManager.AppTemplateSettings.ShowRightPnl && this.rightColumnPanel != null)
            {
                Core.GeneralSettingsManager.AppTemplateSettings.RightPnlWith = this.rightColumnPanel.Width.Value;
            }

            if (!Core.GeneralSettingsManager.AppTemplateSettings.IsBtmPnlCollapsed &&
                Core.GeneralSettingsManager.AppTemplateSettings.ShowBtmPnl && this.bottomRowPanel != null)
            {
                Core.GeneralSettingsManager.AppTemplateSettings.BtmPnlHeight = this.bottomRowPanel.Height.Value;
            }

            // States are gathered from the left, right and bottom grids, in that order, into one
            // list.
            var leftList = this.GetSaveStateForPanel(LeftGrid.Children);
            leftList.AddRange(this.GetSaveStateForPanel(RightGrid.Children));
            leftList.AddRange(this.GetSaveStateForPanel(BottomGrid.Children));

            // The whole list is replaced, so states of tools no longer docked are dropped. Because
            // SetControlState takes the first match per type, a left-panel state wins over a right
            // or bottom one of the same type.
            Core.GeneralSettingsManager.AppTemplateSettings.SaveItems = leftList;
        }

        /// <summary>
        /// A null collection yields an empty list. Only TabControl children are scanned, so
        /// splitters and other children add nothing.
        /// </summary>
        private List<ElementSaveItem> GetSaveStateForPanel(UIElementCollection childCollection)
        {
            List<ElementSaveItem> res=new List<ElementSaveItem>();

            if (childCollection == null)
            {
                return res;
            }

            foreach (var tabControl in childCollection.OfType<TabControl>())
            {
                if (tabControl.Items != null)
                {
                    foreach (var tabItem in tabControl.Items.OfType<TabItem>())
                    {
                        var tmp = tabItem.Content as IMwiChildContent;

                        if (tmp != null)
                        {
                            var state = tmp.SaveState();

                            // Tools that return a null state add no entry and start with defaults
                            // on the next rebuild.
                            if (state != null)
                            {
                                var type = GetTypeByControl(tmp as UIElement);
                                
                                // AdvancedMarketRate and MarketWatch states are never stored.
                                // Those tools therefore load no state when the dock is rebuilt
                                // from these settings.
                                if (type != EWindowType.AdvancedMarketRate && type != EWindowType.MarketWatch)
                                {
                                    res.Add(new ElementSaveItem
                                    {
                                        State = state,
                                        WindowType = type
                                    });
                                }
                            }
                        }
                    }
                }
            }

            return res;
        }
        #endregion 

        #endregion
    }
}
