/*
 * Code-behind for a WPF control where the user picks chart indicators, saved custom indicator sets
 * and patterns from a tree (trvIndicators) and collects them in a selection list (lstIndicators)
 * whose entries are edited in a property grid. The tree is rebuilt by UpdateTreeView from
 * _indicators and the custom indicator manager. _treeItemSourceCopy keeps an unfiltered snapshot
 * of each root's children so search text can refill _treeItemSource. Every way of adding (button,
 * double-click, Enter, drag and drop) goes through AddSelectedToList, which enforces count limits
 * and assigns unique names and panels. Removed items that were not new are kept in _removed for
 * the host to read through the *4Remove properties. Custom sets can also be renamed, deleted,
 * locked with a password, saved to disk, and uploaded to or downloaded from the cloud item store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO.Compression;
using LORRIRIA.Chart;
using LORRIRIA.Classes;
using static LORRIRIA.Core;
using LORRIRIA.Indicators;
using ModulusFE;
using ModulusFE.Indicators;
using IndicatorParameters = ModulusFE.StockChartX_IndicatorsParameters.IndicatorParameters;
using LORRIRIA.SettingsManagers;
using LORRIRIA.Interfaces.CloudEntities;
using LORRIRIA.Auto_Trading_System;

namespace LORRIRIA.CustomControls
{
    public partial class ucIndicatorSelection
    {
        /// <summary>
        /// Entries currently in the selection list, bound to lstIndicators by UpdateTreeView. Every
        /// Selected* property filters this collection by ListObjectType, and its CollectionChanged
        /// event toggles the save buttons.
        /// </summary>
        private readonly ObservableCollection<ListItemWrapper> _selected;
        /// <summary>
        /// Entries taken out of the selection that were not flagged IsNew at removal time; new
        /// entries are dropped without a record. The *4Remove properties filter this list, and
        /// nothing in this control ever clears it.
        /// </summary>
        private readonly List<ListItemWrapper> _removed;
        /// <summary>
        /// Available indicator definitions. It stays null until the Indicators setter runs, and
        /// both UpdateTreeView and GetIndicatorsSortedByGroups reorder this list in place.
        /// </summary>
        private List<IndicatorParameters> _indicators;
        /// <summary>
        /// Root nodes bound to trvIndicators. Search filtering clears and refills their children,
        /// but the roots themselves stay.
        /// </summary>
        private readonly ObservableCollection<TreeItemWrapper> _treeItemSource;
        /// <summary>
        /// One clone per root of _treeItemSource, holding the same child objects as the original
        /// root. UpdateTreeView rebuilds it, and GetFilteredItems reads it as the full, unfiltered
        /// source.
        /// </summary>
        private readonly List<TreeItemWrapper> _treeItemSourceCopy;
        /// <summary>
        /// Name of the root node that holds saved custom indicator sets; both trees look that root
        /// up by exact match on this string.
        /// </summary>
        private string CustomIndicatorsName = "LORRIRIA Custom Indicators";

        public bool IsAdditionalSymbol { get; set; }

        /// <summary>
        /// LORRIRIA Trading Systems
        /// </summary>
        public List<ListItemWrapper> SelectedATSIndicators
        {
            // Returns a new list on each read, so changing the result does not change the
            // selection; only entries typed TradingIndicator are included.
            get
            {
                return _selected.Where(p => p.Type == ListObjectType.TradingIndicator).ToList();
            }
            // Appends each given wrapper to _selected without the name, duplicate or count checks
            // of AddSelectedToList; every add raises CollectionChanged.
            set
            {
                foreach (var val in value)
                {
                    _selected.Add(val);
                }
            }
        }

        /// <summary>
        /// LORRIRIA Trading Systems
        /// </summary>
        public List<ListItemWrapper> ATSIndicators4Remove
        {
            get
            {
                // Filters on the runtime type of Params rather than on ListObjectType, so every
                // removed entry whose Params is an ATSIndicator is returned.
                return _removed.Where(p => p.Params is ATSIndicator).ToList();
            }
        }

        public List<ListItemWrapper> SelectedIndicators
        {
            get
            {
                // Plain indicators come first, in selection order. The members of each locked set
                // follow, expanded into one wrapper per indicator.
                List<ListItemWrapper> wrappers = _selected.Where(p => p.Type == ListObjectType.Indicator).ToList();
                foreach (ListItemWrapper wrapper in _selected.Where(p => p.Type == ListObjectType.LockedItem))
                {
                    // A locked set wrapper carries its indicators as a list in Params; a locked
                    // wrapper whose Params is not an IList adds nothing.
                    var indicators = wrapper.Params as IList;
                    if (indicators != null)
                    {
                        var items = indicators.Cast<IndicatorEx>();
                        int index = 1;
                        foreach (var indicator in items)
                        {
                            // This getter rewrites the Name and ShowValues of every indicator
                            // inside a locked set each time it is read. Names follow the pattern
                            // "LORRIRIACustom_" + set name + "_" + position, with positions
                            // starting at 1. For example, a set "Trend" holding three indicators
                            // yields LORRIRIACustom_Trend_1, LORRIRIACustom_Trend_2 and
                            // LORRIRIACustom_Trend_3. Reading the property twice therefore produces
                            // the same names, not new ones.
                            indicator.Name = "LORRIRIACustom_" + wrapper.Name + "_" + index++;
                            // Each member takes the set's ShowValues, and new
                            // LockableListItemWrapper objects are built on every read, so two
                            // reads never return the same wrapper instances.
                            indicator.ShowValues = wrapper.ShowValues;
                            wrappers.Add(new LockableListItemWrapper(indicator, indicator.Name, wrapper.IsNew) { ShowValues = wrapper.ShowValues });
                        }
                    }
                }
                return wrappers;
            }
            set
            {
                // Appends each given wrapper as is, with no count limit or unique naming.
                foreach (var v in value)
                {
                    _selected.Add(v);
                }
            }
        }

        public List<ListItemWrapper> SelectedATSSymbols
        {
            get
            {
                // Returns a fresh list holding only entries typed TradingSymbols.
                return _selected.Where(p => p.Type == ListObjectType.TradingSymbols).ToList();
            }
            set
            {
                foreach (var val in value)
                {
                    _selected.Add(val);
                }
            }
        }

        public List<ListItemWrapper> SelectedPatterns
        {
            get
            {
                // There is no setter, so patterns enter the selection only through
                // AddSelectedToList.
                return _selected.Where(p => p.Type == ListObjectType.Pattern).ToList();
            }
        }

        public List<ListItemWrapper> Patterns4Remove
        {
            get
            {
                // Like ATSIndicators4Remove, this matches on the runtime type of Params (Pattern)
                // rather than on ListObjectType.
                return _removed.Where(p => p.Params is Pattern).ToList();
            }
        }

        public List<ListItemWrapper> Indicators4Remove
        {
            get
            {
                // Removed plain indicators are found by Params being an IndicatorEx. Removed
                // locked sets are then expanded into one wrapper per IndicatorEx member, and list
                // items of any other type are skipped. Unlike SelectedIndicators, names are not
                // rewritten here, so each wrapper keeps whatever Name its indicator holds at that
                // moment.
                List<ListItemWrapper> wrappers = _removed.Where(p => p.Params is IndicatorEx).ToList();
                foreach (ListItemWrapper wrapper in _removed.Where(p => p.Type == ListObjectType.LockedItem))
                {
                    var indicators = wrapper.Params as IList;
                    if (indicators != null)
                    {
                        foreach (var indicator in indicators)
                        {
                            var customIndicatorEx = indicator as IndicatorEx;
                            if (customIndicatorEx != null)
                            {
                                wrappers.Add(new LockableListItemWrapper(customIndicatorEx, customIndicatorEx.Name, wrapper.IsNew));
                            }
                        }
                    }
                }
                return wrappers;
            }
        }

        public List<ListItemWrapper> ATSSymbols4Remove
        {
            get
            {
                // Removed trading symbol entries, matched on ListObjectType.
                return _removed.Where(p => p.Type == ListObjectType.TradingSymbols).ToList();
            }
        }

        public List<IndicatorParameters> Indicators
        {
            get { return _indicators; }
            // Assigning sorts the caller's own list in place by IndicatorRealName and then
            // rebuilds both trees. Assigning null throws at the Sort call.
            set
            {
                _indicators = value;
                _indicators.Sort((a, b) => a.IndicatorRealName.CompareTo(b.IndicatorRealName));

                UpdateTreeView();
            }
        }

        public List<ListItemWrapper> LORRIRIACustomIndicators
        {
            get
            {
                // Returns the locked set wrappers themselves, not their expanded members.
                return _selected.Where(p => p.Type == ListObjectType.LockedItem).ToList();
            }
        }

        public List<ListItemWrapper> LORRIRIACustom4Remove
        {
            get
            {
                // Removed locked sets as whole wrappers; Indicators4Remove gives their members
                // instead.
                return _removed.Where(p => p.Type == ListObjectType.LockedItem).ToList();
            }
        }

        public ucIndicatorSelection()
        {
            // Must run first so that named elements such as trvIndicators, lstIndicators and the
            // buttons exist before the lines below touch them.
            InitializeComponent();
            // Reference to the global custom indicator manager, used here to load, save, delete
            // and list custom indicator sets.
            _manager = Core.GlobalCore.CustomIndicatorManagers;

            _selected = new ObservableCollection<ListItemWrapper>();
            // Subscribed before anything is added, so the save buttons follow the selection from
            // its first change.
            _selected.CollectionChanged += SelectedOnCollectionChanged;

            _removed = new List<ListItemWrapper>();
            _treeItemSource = new ObservableCollection<TreeItemWrapper>();
            _treeItemSourceCopy = new List<TreeItemWrapper>();

            // The tree binds directly to the live root collection, so adding, removing or
            // reinserting children updates the view.
            trvIndicators.ItemsSource = _treeItemSource;

            // Reports creation, deletion and renaming of .xml files in the patterns directory. Its
            // events arrive on worker threads, which is why each handler moves the work onto the
            // dispatcher thread.
            FileSystemWatcher patternsDirectoryWatcher = new FileSystemWatcher
            {
                Path = Core.PatternsDirectory,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess,
                Filter = "*.xml"
            };

            patternsDirectoryWatcher.Created += PatternsDirectoryOnChanged;
            patternsDirectoryWatcher.Deleted += PatternsDirectoryOnChanged;
            patternsDirectoryWatcher.Renamed += PatternsDirectoryOnRenamed;
            // If Core.PatternsDirectory did not exist, setting Path above would already have
            // thrown ArgumentException; from this line on, events are raised.
            patternsDirectoryWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Runs the rename inline when already on the UI thread. Otherwise Dispatcher.Invoke blocks
        /// the watcher thread until the tree update finishes.
        /// </summary>
        private void PatternsDirectoryOnRenamed(object sender, RenamedEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                PatternsDirectoryRenamed(e.OldFullPath, e.FullPath);
                return;
            }
            Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        PatternsDirectoryRenamed(e.OldFullPath, e.FullPath);
                    }));
        }

        /// <summary>
        /// Moves Created and Deleted events onto the UI thread in the same way. The Changed event
        /// is not subscribed, so edits to a file's content are not forwarded.
        /// </summary>
        private void PatternsDirectoryOnChanged(object sender, FileSystemEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                PatternsDirectoryChanged(e.ChangeType, e.FullPath);
                return;
            }
            Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        PatternsDirectoryChanged(e.ChangeType, e.FullPath);
                    }));
        }

        /// <summary>
        /// Works only on a root named exactly "Patterns" and returns without change if there is
        /// none. Deleted removes the first pattern child whose Params string equals the full path;
        /// Created appends an enabled child named after the file.
        /// </summary>
        private void PatternsDirectoryChanged(WatcherChangeTypes type, string fullPath)
        {
            lock (_treeItemSource)
            {
                // Both this method and PatternsDirectoryRenamed take this lock, so their edits to
                // the pattern node do not interleave.
                var node = _treeItemSource.FirstOrDefault(p => p.Type == TreeObjectType.Node && p.Name.Equals("Patterns"));

                if (node == null)
                    return;

                if (type == WatcherChangeTypes.Deleted)
                {
                    var treeItemWrapper = node.Children.FirstOrDefault(p => p.Type == TreeObjectType.Pattern && p.Params.ToString().Equals(fullPath));
                    if (treeItemWrapper != null)
                        node.Children.Remove(treeItemWrapper);
                }
                if (type == WatcherChangeTypes.Created)
                {
                    // GetFileNameWithoutExtension strips only the last extension, so
                    // "Head.apr.xml" is shown as "Head.apr".
                    node.Children.Add(new TreeItemWrapper(Path.GetFileNameWithoutExtension(fullPath),
                                                                TreeObjectType.Pattern, fullPath, true));
                }
            }
        }

        /// <summary>
        /// Keeps the same wrapper object and changes its Params and Name in place, so the entry
        /// keeps its position in the node.
        /// </summary>
        private void PatternsDirectoryRenamed(string oldFullPath, string fullPath)
        {
            lock (_treeItemSource)
            {
                var node = _treeItemSource.FirstOrDefault(p => p.Type == TreeObjectType.Node && p.Name.Equals("Patterns"));

                if (node == null)
                    return;

                // The match is on the old full path stored in Params. A rename of a file that was
                // never listed does nothing.
                var treeItemWrapper = node.Children.FirstOrDefault(p => p.Type == TreeObjectType.Pattern && p.Params.ToString().Equals(oldFullPath));
                if (treeItemWrapper != null)
                {
                    treeItemWrapper.Params = fullPath;
                    treeItemWrapper.Name = Path.GetFileNameWithoutExtension(fullPath);
                }
            }
        }

        /// <summary>
        /// Both save buttons are enabled only while every selected entry has type Indicator. A
        /// pattern, trading entry or locked set disables them, and an empty selection enables them.
        /// </summary>
        private void SelectedOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            var anyPatterns = _selected.Where(p => p.Type != ListObjectType.Indicator).ToList();

            btnSave.IsEnabled = anyPatterns.Count == 0;
            btnSaveToCloud.IsEnabled = anyPatterns.Count == 0;
        }

        /// <summary>
        /// Compares the exact, case-sensitive Name against the list's current items. The first
        /// match is selected, and no match leaves the selection unchanged.
        /// </summary>
        public void SelectItem(string name)
        {
            foreach (ListItemWrapper obj in lstIndicators.Items)
            {
                if (obj.Name.Equals(name))
                {
                    lstIndicators.SelectedItem = obj;
                    break;
                }
            }
        }

        /// <summary>
        /// The single entry point for adding from the tree. A null item, or a pattern whose name is
        /// already selected, is ignored. Otherwise the method branches on the tree type. When a
        /// branch finishes without returning early, the last list entry is selected so its
        /// properties show in the grid.
        /// </summary>
        private void AddSelectedToList(TreeItemWrapper treeItem, bool isNew)
        {
            if (treeItem == null)
                return;

            // Only patterns are deduplicated by tree name. Indicators and sets may be added again,
            // and GetValidName gives the new entry a suffixed name.
            if (treeItem.Type == TreeObjectType.Pattern && _selected.Any(p => p.Name.Equals(treeItem.Name)))
            {
                return;
            }

            // Computed before the switch. For example, adding "MACD" when "MACD" and "MACD 1" are
            // already selected yields "MACD 2".
            string validName = GetValidName(treeItem.Name);

            switch (treeItem.Type)
            {
                case TreeObjectType.Pattern:
                    // Patterns have their own limit of 10, counted separately from indicators.
                    if (_selected.Count(p => p.Type == ListObjectType.Pattern) >= 10)
                    {
                        MessageBox.Show("You can't add more then 10 patterns.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    _selected.Add(new ListItemWrapper(validName, new Pattern(treeItem.Params.ToString(), Colors.Red), true));
                    break;
                case TreeObjectType.Indicator:
                    // The first check counts only plain and trading indicators, not the members of
                    // locked sets.
                    if (_selected.Count(p => p.Type == ListObjectType.Indicator || p.Type == ListObjectType.TradingIndicator) >= 10)
                    {
                        MessageBox.Show("You can't add more then 10 indicators.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    // The second count adds the members of every locked set in the selection,
                    // reloaded from the manager by the wrapper's Name; a set that fails to load
                    // counts as zero. For example, 6 indicators plus a locked set of 4 gives 10,
                    // so the add is refused.
                    int tmpCounter = _selected.Count(p => p.Type == ListObjectType.Indicator || p.Type == ListObjectType.TradingIndicator);
                    foreach (var t in _selected)
                    {
                        if (t.Type == ListObjectType.LockedItem)
                        {
                            var tmp = _manager.LoadCustomIndicator(t.Name);
                            if (tmp != null)
                            {
                                tmpCounter += tmp.Indicators.Count();
                            }
                        }
                    }
                    if (tmpCounter >= 10)
                    {
                        MessageBox.Show("You can't add more then 10 indicators.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    // Default series and lines for the indicator type come from SeriesDefinition.
                    // The wrapper builds its Params from the IndicatorParameters.
                    List<SeriesProperty> series =
                        SeriesDefinition.GetDefinedSeries(((IndicatorParameters)treeItem.Params).IndicatorType);
                    List<IndicatorLineProperty> lines =
                        SeriesDefinition.GetDefinedLines(((IndicatorParameters)treeItem.Params).IndicatorType);

                    ListItemWrapper wrapper = new ListItemWrapper(((IndicatorParameters)treeItem.Params), series, validName, isNew);
                    // Lines and panel placement apply only when the wrapper's Params derives from
                    // IndicatorPropertyBase.
                    if (wrapper.Params is IndicatorPropertyBase)
                    {
                        ((IndicatorPropertyBase)wrapper.Params).Lines.AddRange(lines);

                        // Overlay indicators go on panel p1. Other indicators get the lowest panel
                        // number from 1 to 8 that no selected entry uses, or 9 if all are taken.
                        // For example, with panels 0, 1 and 2 in use, the new indicator gets panel
                        // 3.
                        if (IndicatorManager.IsOverlay(StockChartX_IndicatorsParameters.GetIndicatorName(((IndicatorParameters)treeItem.Params).IndicatorType)))
                        {
                            ((IndicatorPropertyBase)wrapper.Params).PanelIndex = IndicatorPanel.p1;
                        }
                        else
                        {
                            // Collects the distinct panel indexes of every selected entry whose
                            // Params is an IndicatorPropertyBase, overlays included.
                            List<int> usedPanels = new List<int>();
                            foreach (var t in _selected)
                            {
                                if (t.Params is IndicatorPropertyBase)
                                {
                                    int panelIndex = (int)((IndicatorPropertyBase)t.Params).PanelIndex;
                                    if (!usedPanels.Contains(panelIndex))
                                    {
                                        usedPanels.Add(panelIndex);
                                    }
                                }
                            }
                            int index = 1;
                            while (index < 9 && usedPanels.Contains(index))
                            {
                                index++;
                            }

                            ((IndicatorPropertyBase)wrapper.Params).PanelIndex = (IndicatorPanel)index;
                        }
                    }

                    _selected.Add(wrapper);

                    break;
                // Adds a saved custom set, either as separate editable members or as one locked
                // entry.
                case TreeObjectType.CustomIndicators:
                    if (_selected.Count(p => p.Type == ListObjectType.Indicator || p.Type == ListObjectType.TradingIndicator) >= 10)
                    {
                        MessageBox.Show("You can't add more then 10 indicators.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    // The cast gives null for a tree entry that is not lockable; such an entry is
                    // then handled like an unlocked set.
                    LockableTreeItemWrapper item = treeItem as LockableTreeItemWrapper;
                    LORRIRIACustomIndicators lorririaCustomIndicators = _manager.LoadCustomIndicator(treeItem.Name);
                    if (lorririaCustomIndicators == null)
                    {
                        MessageBox.Show(string.Format("Failed to load custom indicator with name '{0}'", treeItem.Name), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    // This check refuses only totals above 10, so a total of exactly 10 passes,
                    // unlike the >= 10 checks. For example, 7 selected plus a set of 3 gives 10
                    // and passes; then an already selected locked set of 2 raises the total to 12,
                    // and the add is refused.
                    var counter = _selected.Count(p => p.Type == ListObjectType.Indicator || p.Type == ListObjectType.TradingIndicator);
                    counter += lorririaCustomIndicators.Indicators.Count;
                    if (counter > 10)
                    {
                        MessageBox.Show("You can't add more then 10 indicators.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    foreach (var t in _selected)
                    {
                        if (t.Type == ListObjectType.LockedItem)
                        {
                            var tmp = _manager.LoadCustomIndicator(t.Name);
                            if (tmp != null)
                            {
                                counter += tmp.Indicators.Count();
                            }
                        }
                    }

                    if (counter > 10)
                    {
                        MessageBox.Show("You can't add more then 10 indicators.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    // Sets without a password, or ones unlocked in this session, are expanded so
                    // each member becomes its own editable entry. A locked set stays a single
                    // LockableListItemWrapper holding the whole list, which the property grid does
                    // not show.
                    if (item == null || item.IsUnlocked || string.IsNullOrEmpty(item.Password))
                    {
                        foreach (IndicatorEx tt in lorririaCustomIndicators.Indicators)
                        {
                            // Each member is named after its indicator type. GetValidName sees
                            // entries added earlier in this loop, so two RSI members become "RSI"
                            // and "RSI 1".
                            string name1 = GetValidName(tt.Type.ToString());
                            lorririaCustomIndicators.Indicators.ForEach(ex => ex.Group = name1);
                            ListItemWrapper wrapper1 = new ListItemWrapper(tt.Params, tt.Series, name1, tt.Type, true);
                            // Only members whose wrapped Params is an IndicatorEx are added. Their
                            // lines are copied into a new list, so later edits do not change
                            // tt.Lines.
                            if (wrapper1.Params is IndicatorEx)
                            {
                                var indicatorEx = (IndicatorEx) wrapper1.Params;
                                indicatorEx.Lines = new List<IndicatorLineProperty>(tt.Lines);
                                indicatorEx.PanelIndex = tt.PanelIndex;
                                indicatorEx.IndicatorTimeFrame = tt.IndicatorTimeFrame;
                                _selected.Add(wrapper1);
                            }
                        }
                    }
                    else
                    {
                        // The locked entry gets a unique name, and every member's Group is set to
                        // that name.
                        string name = GetValidName(((LockableTreeItemWrapper)treeItem).Name);
                        lorririaCustomIndicators.Indicators.ForEach(ex => ex.Group = name);
                        _selected.Add(new LockableListItemWrapper(lorririaCustomIndicators.Indicators, name, true) { ShowValues = lorririaCustomIndicators.ShowValues });
                    }
                    break;
            }
            // With an empty list this sets the index to -1, which clears the selection.
            lstIndicators.SelectedIndex = lstIndicators.Items.Count - 1;
        }

        /// <summary>
        /// Indexes out of range, including -1 when nothing is selected, are ignored. Entries whose
        /// name starts with "ATSLive_" cannot be removed here. An entry that is not new is recorded
        /// in _removed before it leaves the list.
        /// </summary>
        private void RemoveFromSelectedList(int i)
        {
            if (i >= 0 && i < _selected.Count)
            {
                if (_selected[i].Name.StartsWith("ATSLive_"))
                {
                    MessageBox.Show("You can remove ATS indicator only with ATS system.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (!_selected[i].IsNew)
                {
                    _removed.Add(_selected[i]);
                }
                _selected.RemoveAt(i);
            }
        }

        /// <summary>
        /// Tries the bare name first (sufix 0), then "name 1", "name 2" and so on, recursing until
        /// no selected entry has exactly that name (case-sensitive). The recursion goes one level
        /// deeper for each suffix already taken.
        /// </summary>
        private string GetValidName(string name, int sufix = 0)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(name);
            if (sufix != 0)
            {
                builder.Append(" " + sufix);
            }
            if (!_selected.Any(p => p.Name.Equals(builder.ToString())))
            {
                return builder.ToString();
            }
            return GetValidName(name, sufix + 1);
        }

        /// <summary>
        /// Builds the "Indicators" root with one child per definition; each child's enabled state
        /// comes from IsAllowedByModularization.
        /// </summary>
        private TreeItemWrapper GetIndicatorsSortedByGroups()
        {
            TreeItemWrapper indicators = new TreeItemWrapper("Indicators", TreeObjectType.Node);

            // Re-sorts _indicators by ToString, which replaces the IndicatorRealName order set
            // just before in UpdateTreeView; the children follow this newer order.
            _indicators.Sort((a, b) => a.ToString().CompareTo(b.ToString()));

            foreach (IndicatorParameters indicator in _indicators)
            {
                indicators.Children.Add(new TreeItemWrapper(indicator.IndicatorRealName, TreeObjectType.Indicator, indicator, IsAllowedByModularization(indicator.IndicatorType)));
            }
            return indicators;
        }

        /// <summary>
        /// Three indicator types depend on permission entries. Supply and Demand is allowed when
        /// either of its two permissions is granted, and every other type returns true.
        /// </summary>
        private bool IsAllowedByModularization(IndicatorType indicatorType)
        {
            if (indicatorType == IndicatorType.DivergentZoneSystem)
                return Core.GlobalCore.PermissionManager[PernissionManager.PermissionType.DivergentZoneSystem];
            if (indicatorType == IndicatorType.SkyTraderSignalIndicator)
                return Core.GlobalCore.PermissionManager[PernissionManager.PermissionType.SkyTrader];
            if (indicatorType == IndicatorType.SupplyAndDemand)
                return Core.GlobalCore.PermissionManager[PernissionManager.PermissionType.SupplyAndDemand] || Core.GlobalCore.PermissionManager[PernissionManager.PermissionType.SupplyAndDemandAuto];
            return true;
        }

        /// <summary>
        /// Adds or replaces one saved set in both trees after a save or a download. It returns
        /// silently if the root is missing or the set cannot be loaded. Existing entries are
        /// matched by name without regard to case. The method ends with UpdateTreeView, which
        /// rebuilds both trees from the manager.
        /// </summary>
        private void AddNewCustomIndicators(string name)
        {
            // add to custom indicators items
            TreeItemWrapper node = _treeItemSourceCopy.FirstOrDefault(p => p.Name.Equals(CustomIndicatorsName));
            if (node == null)
                return;

            LORRIRIACustomIndicators lorririaCustomIndicators = _manager.LoadCustomIndicator(name);
            if (lorririaCustomIndicators == null)
                return;

            // The password is copied onto the tree entry so the context menu can choose between
            // Lock and Unlock.
            LockableTreeItemWrapper customIndicator = new LockableTreeItemWrapper(lorririaCustomIndicators.Name,
                                                         TreeObjectType.CustomIndicators,
                                                         lorririaCustomIndicators.Indicators)
            { Password = lorririaCustomIndicators.Password };

            TreeItemWrapper item = node.Children.FirstOrDefault(p => p.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            if (item != null)
                node.Children.Remove(item);

            node.Children.Add(customIndicator);

            // add to search items
            TreeItemWrapper searchNode = _treeItemSource.FirstOrDefault(p => p.Name.Equals(CustomIndicatorsName));
            if (searchNode == null)
                return;

            TreeItemWrapper searchItem = searchNode.Children.FirstOrDefault(p => p.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            if (searchItem != null)
                searchNode.Children.Remove(searchItem);

            // While a search is active, the set is shown in the visible tree only if its name
            // starts with the search text. This check is case-sensitive, unlike the filter in
            // GetFilteredItems.
            if (_txtSearchGotFocuse && !string.IsNullOrEmpty(txtSearch.Text))
            {
                if (lorririaCustomIndicators.Name.StartsWith(txtSearch.Text))
                {
                    searchNode.Children.Add(customIndicator);
                }
            }
            else
            {
                searchNode.Children.Add(customIndicator);
            }

            UpdateTreeView();
        }

        /// <summary>
        /// Clears both trees, adds the Indicators root and the custom sets root, and then takes the
        /// snapshot. _indicators must already be set, and the search filter is not reapplied here.
        /// </summary>
        private void UpdateTreeView()
        {
            _indicators.Sort((a, b) => a.IndicatorRealName.CompareTo(b.IndicatorRealName));

            _treeItemSource.Clear();
            _treeItemSourceCopy.Clear();

            _treeItemSource.Add(GetIndicatorsSortedByGroups());
            _treeItemSource.Add(LoadCustomIndicators());

            // Clones hold the same child objects as the originals. An in-place change to a child,
            // such as a rename or a password, shows in both trees, but adding or removing a child
            // must be done on each tree separately.
            foreach (TreeItemWrapper wrapper in _treeItemSource)
            {
                TreeItemWrapper clone = new TreeItemWrapper(wrapper.Name, TreeObjectType.Node);

                foreach (var child in wrapper.Children.ToList())
                {
                    clone.Children.Add(child);
                }

                _treeItemSourceCopy.Add(clone);
            }

            // Rebinding the list to the same collection after each rebuild keeps lstIndicators
            // showing _selected.
            lstIndicators.ItemsSource = _selected;
        }

        /// <summary>
        /// Builds an "Auto Trading Systems" root with one child per non-empty name in the global
        /// trading systems list; the children carry no Params.
        /// </summary>
        private TreeItemWrapper LoadATSSystems()
        {
            TreeItemWrapper indicators = new TreeItemWrapper("Auto Trading Systems", TreeObjectType.Node);

            List<string> tradingSystemNames = Core.GlobalCore.TradingSystemsList;
            foreach (string name in tradingSystemNames)
            {
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                indicators.Children.Add(new TreeItemWrapper(name, TreeObjectType.TradingIndicator));
            }

            return indicators;
        }

        private List<ATSIndicatorParams> LoadIndicatorParams(string sysName)
        {
            return new List<ATSIndicatorParams>();
        }

        /// <summary>
        /// Lists the saved sets in natural order and reads each set's password from the manager, so
        /// locked entries are known before the user opens any of them.
        /// </summary>
        private TreeItemWrapper LoadCustomIndicators()
        {
            TreeItemWrapper indicators = new TreeItemWrapper(CustomIndicatorsName, TreeObjectType.Node);

            var list = NaturalSort(_manager.CustomIndicators()).ToList();
            foreach (string item in list)
            {
                indicators.Children.Add(new LockableTreeItemWrapper(item, TreeObjectType.CustomIndicators) { Password = _manager.GetCustomIndicatorPassword(item) });
            }

            return indicators;
        }

        /// <summary>
        /// Every run of digits or non-digits is left-padded to the length of the longest input,
        /// with spaces for digit runs and char.MaxValue for text runs. For example, with maxLen 5,
        /// "Set2" and "Set10" share the same padded "Set" run, and then "    2" is compared with "
        /// 10". At the fourth character a space meets '1', so Set2 comes before Set10.
        /// </summary>
        private static IEnumerable<string> NaturalSort(IEnumerable<string> list)
        {
            var customIndicators = list.ToList();
            int maxLen = 0;
            if (customIndicators.Count > 0)
            {
                // Max would throw on an empty sequence, so it runs only when the list has items;
                // otherwise maxLen stays 0 and PadLeft changes nothing.
                maxLen = customIndicators.Select(s => s.Length).Max();
            }

            Func<string, char> paddingChar = s => (char.IsDigit(s[0]) ? ' ' : char.MaxValue);
            return customIndicators.Select(s => new 
                                  {
                                      OrgStr = s,
                                      SortStr = System.Text.RegularExpressions.Regex.Replace(s, @"(\d+)|(\D+)", m => m.Value.PadLeft(maxLen, paddingChar(m.Value)))
                                  })
                                .OrderBy(x => x.SortStr).Select(x => x.OrgStr);
        }

        /// <summary>
        /// Reads *.apr.xml files from a "Patterns" folder relative to the working directory, and
        /// *.xml files from Core.PatternsDirectory. If Core.PatternsDirectory is missing, it tries
        /// to create it and ignores any failure.
        /// </summary>
        private TreeItemWrapper LoadPatterns()
        {
            TreeItemWrapper indicators = new TreeItemWrapper("Patterns", TreeObjectType.Node);

            if (Directory.Exists("Patterns"))
            {
                string[] files = Directory.GetFiles("Patterns", "*.apr.xml");

                foreach (string file in files)
                {
                    indicators.Children.Add(new TreeItemWrapper(Path.GetFileNameWithoutExtension(file),
                                                                TreeObjectType.Pattern, file, true));
                }
            }

            if (Directory.Exists(Core.PatternsDirectory))
            {
                string[] files = Directory.GetFiles(Core.PatternsDirectory, "*.xml");

                foreach (string file in files)
                {
                    indicators.Children.Add(new TreeItemWrapper(Path.GetFileNameWithoutExtension(file),
                                                                TreeObjectType.Pattern, file, true));
                }
            }
            else
            {
                try
                {
                    Directory.CreateDirectory(Core.PatternsDirectory);
                }
                catch { }
            }

            return indicators;
        }
        /// <summary>
        /// Adds whatever tree item is selected; AddSelectedToList ignores a null or non-wrapper
        /// selection.
        /// </summary>
        private void BtnAdd_OnClick(object sender, RoutedEventArgs e)
        {
            AddSelectedToList(trvIndicators.SelectedItem as TreeItemWrapper, true);
        }

        /// <summary>
        /// Removes the selected list entry; with no selection the index is -1, which
        /// RemoveFromSelectedList ignores.
        /// </summary>
        private void BtnRemove_OnClick(object sender, RoutedEventArgs e)
        {
            RemoveFromSelectedList(lstIndicators.SelectedIndex);
        }

        /// <summary>
        /// Loops over a copy because _selected changes inside the loop. "ATSLive_" entries stay,
        /// and entries that are not new are recorded in _removed.
        /// </summary>
        private void BtnRemoveAll_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (ListItemWrapper wrapper in _selected.ToList())
            {
                if (wrapper.Name.StartsWith("ATSLive_"))
                    continue;

                if (!wrapper.IsNew)
                {
                    _removed.Add(wrapper);
                }

                _selected.Remove(wrapper);
            }
        }

        /// <summary>
        /// The sender is cast directly to TreeViewItem, so this handler must be attached to tree
        /// item containers; the Header of such a container is its bound TreeItemWrapper.
        /// </summary>
        private void trvIndicators_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            if (item != null)
            {
                AddSelectedToList(item.Header as TreeItemWrapper, true);
            }
        }

        /// <summary>
        /// Locked sets, or no selection, show the info text instead of the property grid, so the
        /// members of a locked set cannot be edited here.
        /// </summary>
        private void lstIndicators_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListItemWrapper selectedObject = lstIndicators.SelectedItem as ListItemWrapper;

            if (selectedObject != null && (selectedObject is LockableListItemWrapper) == false)
            {
                PropertyGrid.SelectedObject = selectedObject.Params;
                PropertyGrid.CustomHeader = selectedObject.Name;
                txtInfo.Visibility = Visibility.Hidden;
                PropertyGrid.Visibility = Visibility.Visible;
            }
            else
            {
                txtInfo.Visibility = Visibility.Visible;
                PropertyGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Scrolls the outer ScrollViewer named HorizontalScroll by the wheel delta. A wheel step
        /// up with a delta of 120 lowers the vertical offset by 120.
        /// </summary>
        private void TrvIndicators_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            double delta = e.Delta;
            double vert = HorizontalScroll.VerticalOffset;
            HorizontalScroll.ScrollToVerticalOffset(vert - delta);
        }

        /// <summary>
        /// Enter adds the selected tree item. For any other key, the search cursor is first moved
        /// past the current selection, arrow keys are then left to the tree, and the selection
        /// jumps to the next child whose name starts with the key name (Key.A gives "A"). If
        /// nothing matches after the cursor, the search runs once more from the top.
        /// </summary>
        private void TrvIndicators_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var item = trvIndicators.SelectedValue as TreeItemWrapper;
                if (item != null)
                {
                    AddSelectedToList(item, true);
                    return;
                }
            }

            CalculateSelectedIndex();

            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
                return;

            if (!ChangeSelection(e.Key.ToString()))
            {
                _searchRootIndex = 0;
                _searchChildIndex = 0;
                ChangeSelection(e.Key.ToString());
            }
        }

        /// <summary>
        /// The Delete key removes the selected list entry, with the same ATSLive_ and _removed
        /// rules as the Remove button.
        /// </summary>
        private void LstIndicators_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                RemoveFromSelectedList(lstIndicators.SelectedIndex);
            }
        }

        /// <summary>
        /// Selects the first match through SetSelected and returns true. It does not move the
        /// cursor itself; CalculateSelectedIndex does that on the next key press.
        /// </summary>
        private bool ChangeSelection(string key)
        {
            var source = (ObservableCollection<TreeItemWrapper>)trvIndicators.ItemsSource;
            // Only the second level is searched, meaning the children of the root nodes, starting
            // from the stored cursor (_searchRootIndex, _searchChildIndex). _searchChildIndex restarts at 0 for each following root.
            for (int i = _searchRootIndex; i < source.Count; ++i)
            {
                for (int j = _searchChildIndex; j < source[i].Children.Count; ++j)
                {
                    if (source[i].Children[j].Name.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                    {
                        SetSelected(trvIndicators, source[i].Children[j]);
                        return true;
                    }
                }
                _searchChildIndex = 0;
            }
            return false;
        }

        /// <summary>
        /// This moves the (_searchRootIndex, _searchChildIndex) cursor to the item after the current selection, advancing to the
        /// next root when a child list ends. It wraps to (0, 0) after the last root. If a root node
        /// itself is selected, the cursor points at its first child.
        /// </summary>
        private void CalculateSelectedIndex()
        {
            // Starts scanning at the stored cursor, so a selection earlier in the tree than the
            // cursor is not found and the cursor stays where it is.
            var source = (ObservableCollection<TreeItemWrapper>)trvIndicators.ItemsSource;
            bool finishFor = false;
            for (int i = _searchRootIndex; i < source.Count; ++i)
            {
                if (source[i].Equals(trvIndicators.SelectedItem))
                {
                    _searchRootIndex = i;
                    _searchChildIndex = 0;
                    break;
                }

                for (int j = _searchChildIndex; j < source[i].Children.Count; ++j)
                {
                    if (source[i].Children[j].Equals(trvIndicators.SelectedItem))
                    {
                        _searchRootIndex = i;
                        _searchChildIndex = j + 1;
                        if (_searchChildIndex >= source[i].Children.Count)
                        {
                            _searchRootIndex++;
                            _searchChildIndex = 0;
                        }
                        if (_searchRootIndex >= source.Count)
                        {
                            _searchRootIndex = 0;
                            _searchChildIndex = 0;
                        }
                        finishFor = true;
                        break;
                    }
                }
                if (finishFor)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Search cursor shared by ChangeSelection and CalculateSelectedIndex: a root index and a
        /// child index into the visible tree.
        /// </summary>
        private int _searchRootIndex, _searchChildIndex;
        /// <summary>
        /// Set on the search box's first focus and never reset; AddNewCustomIndicators checks it to
        /// tell whether a filter may be active.
        /// </summary>
        private bool _txtSearchGotFocuse;
        private CustomIndicatorManager _manager;

        /// <summary>
        /// Looks for the child's container directly under parent. If it is not there, the method
        /// recurses into each generated child container and expands every node on the path to the
        /// match. Items whose containers have not been generated are not found.
        /// </summary>
        private bool SetSelected(ItemsControl parent, object child)
        {
            if (parent == null || child == null)
                return false;
            TreeViewItem childNode = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
            if (childNode != null)
            {
                childNode.Focus();
                childNode.IsSelected = true;
                return true;
            }
            if (parent.Items.Count > 0)
            {
                foreach (object childItem in parent.Items)
                {
                    ItemsControl childControl = parent.ItemContainerGenerator.ContainerFromItem(childItem) as ItemsControl;
                    if (SetSelected(childControl, child))
                    {
                        var expandedNode = childControl as TreeViewItem;
                        if (expandedNode != null)
                        {
                            expandedNode.IsExpanded = true;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// While the left button is held, starts a copy drag of the selected tree item under the
        /// data key "uid1". DoDragDrop blocks until the drag ends.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var dragSource = sender as TreeView;
                var item = trvIndicators.SelectedItem as TreeItemWrapper;
                if (dragSource != null && item != null)
                {
                    var data = new DataObject("uid1", item);
                    DragDrop.DoDragDrop(dragSource, data, DragDropEffects.Copy);
                }
            }
        }

        /// <summary>
        /// Refuses drops that carry no "uid1" data, or whose sender is the same object as the event
        /// source.
        /// </summary>
        private void DropList_DragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent("uid1") || sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// A dropped item goes through AddSelectedToList, so the same limits and naming apply as
        /// for the Add button.
        /// </summary>
        private void DropList_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("uid1"))
            {
                var item = e.Data.GetData("uid1") as TreeItemWrapper;
                AddSelectedToList(item, true);
            }
        }

        /// <summary>
        /// Collapses every root container once the tree has loaded.
        /// </summary>
        private void TrvIndicators_OnLoaded(object sender, RoutedEventArgs e)
        {
            foreach (object item in trvIndicators.Items)
            {
                var treeViewItem = trvIndicators.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                treeViewItem.IsExpanded = false;
            }
        }

        /// <summary>
        /// Runs only on the first focus: it unsubscribes itself, clears the text and only then
        /// subscribes TextChanged, so clearing the initial text does not trigger a filter pass.
        /// </summary>
        private void TxtSearch_OnGotFocus(object sender, RoutedEventArgs e)
        {
            _txtSearchGotFocuse = true;
            txtSearch.GotFocus -= TxtSearch_OnGotFocus;
            txtSearch.Text = string.Empty;
            txtSearch.TextChanged += TxtSearch_OnTextChanged;
        }

        /// <summary>
        /// Escape clears the text. Once TextChanged is subscribed, this refills the tree with
        /// everything, because an empty string matches every leaf.
        /// </summary>
        private void TxtSearch_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                txtSearch.Text = string.Empty;
            }
        }

        private void TxtSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshTreeView(txtSearch.Text);
        }

        /// <summary>
        /// Empties the children of each visible root, then refills each root whose name matches
        /// exactly one filtered node. Roots with no matching children stay in the tree but are
        /// empty.
        /// </summary>
        private void RefreshTreeView(string str)
        {
            foreach (TreeItemWrapper wrapper in _treeItemSource)
            {
                wrapper.Children.Clear();
            }
            foreach (TreeItemWrapper wrapper in GetFilteredItems(_treeItemSourceCopy, str))
            {
                var list = _treeItemSource.Where(p => p.Name.Equals(wrapper.Name)).ToList();
                if (list.Count == 1)
                {
                    foreach (TreeItemWrapper child in wrapper.Children)
                    {
                        list[0].Children.Add(child);
                    }
                }
            }
        }

        /// <summary>
        /// Recursive filter. A Node entry is kept only if at least one descendant matches, and it
        /// is rebuilt with just those children. A leaf matches when its name starts with str,
        /// ignoring case under the invariant culture, or when str is empty. Matching leaves are
        /// copied into new wrappers with the same Name, Type, Params and, for lockable entries,
        /// Password.
        /// </summary>
        private List<TreeItemWrapper> GetFilteredItems(IEnumerable<TreeItemWrapper> wrappers, string str)
        {
            List<TreeItemWrapper> items = new List<TreeItemWrapper>();
            foreach (TreeItemWrapper wrapper in wrappers)
            {
                if (wrapper.Type == TreeObjectType.Node)
                {
                    List<TreeItemWrapper> filteredItems = GetFilteredItems(wrapper.Children, str);
                    if (filteredItems.Count > 0)
                    {
                        // When a node has matches, every root container in the tree is expanded,
                        // not only the one being filtered.
                        foreach (var child in trvIndicators.Items)
                        {
                            var treeViewItem = trvIndicators.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                            treeViewItem.IsExpanded = true;
                        }

                        TreeItemWrapper item = new TreeItemWrapper(wrapper.Name, wrapper.Type, wrapper.Params, wrapper.Allowed)
                        {
                            Children = new ObservableCollection<TreeItemWrapper>(filteredItems)
                        };

                        items.Add(item);
                    }
                }
                else
                {
                    if (wrapper.Name.StartsWith(str, true, CultureInfo.InvariantCulture) || string.IsNullOrEmpty(str))
                    {
                        if (wrapper is LockableTreeItemWrapper)
                        {
                            LockableTreeItemWrapper item = new LockableTreeItemWrapper(wrapper.Name, wrapper.Type, wrapper.Params);
                            item.Children = new ObservableCollection<TreeItemWrapper>(item.Children.ToList());
                            item.Password = ((LockableTreeItemWrapper)wrapper).Password;
                            items.Add(item);
                        }
                        else
                        {
                            TreeItemWrapper item = new TreeItemWrapper(wrapper.Name, wrapper.Type, wrapper.Params, wrapper.Allowed);
                            item.Children = new ObservableCollection<TreeItemWrapper>(item.Children.ToList());
                            items.Add(item);
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Focusing a tree item selects it, so the MouseRightButtonUp handler reads the item under
        /// the pointer through SelectedItem.
        /// </summary>
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            if (item != null)
            {
                item.Focus();
            }
        }

        /// <summary>
        /// The menu opens only for custom set entries. A locked set shows Unlock and hides Lock. An
        /// unlocked set with a password shows Lock titled "Change password". A set without a
        /// password shows Lock titled "Lock". The menu items are shared resources, so their header
        /// and visibility carry over until the next right-click changes them.
        /// </summary>
        private void TreeViewItem_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContextMenu menu = Resources["ContextMenu"] as ContextMenu;
            if (menu == null)
                return;

            LockableTreeItemWrapper item = trvIndicators.SelectedItem as LockableTreeItemWrapper;
            if (item != null && item.Type == TreeObjectType.CustomIndicators)
            {
                if (!string.IsNullOrEmpty(item.Password) && !item.IsUnlocked)
                {
                    MenuItem lockMenu = this.Resources["LockMenu"] as MenuItem;
                    if (lockMenu != null)
                        lockMenu.Visibility = Visibility.Collapsed;

                    MenuItem unlockMenu = this.Resources["UnlockMenu"] as MenuItem;
                    if (unlockMenu != null)
                        unlockMenu.Visibility = Visibility.Visible;
                }

                if (!string.IsNullOrEmpty(item.Password) && item.IsUnlocked)
                {
                    MenuItem lockMenu = this.Resources["LockMenu"] as MenuItem;
                    if (lockMenu != null)
                        lockMenu.Header = "Change password";
                }

                if (string.IsNullOrEmpty(item.Password) || item.IsUnlocked)
                {
                    MenuItem unlockMenu = this.Resources["UnlockMenu"] as MenuItem;
                    if (unlockMenu != null)
                        unlockMenu.Visibility = Visibility.Collapsed;

                    MenuItem lockMenu = this.Resources["LockMenu"] as MenuItem;
                    if (lockMenu != null)
                    {
                        lockMenu.Visibility = Visibility.Visible;
                        if (string.IsNullOrEmpty(item.Password))
                        {
                            lockMenu.Header = "Lock";
                        }
                    }
                }

                menu.IsOpen = true;
            }
        }

        #region MenuCommands

        /// <summary>
        /// Asks for a new name, refuses it if a file with that name already exists, and asks the
        /// manager to rename the set. On success it updates the snapshot entry, matched without
        /// regard to case, and then the selected entry.
        /// </summary>
        private void CmnRename_OnClick(object sender, RoutedEventArgs e)
        {
            LockableTreeItemWrapper item = trvIndicators.SelectedItem as LockableTreeItemWrapper;
            if (item == null || item.Type != TreeObjectType.CustomIndicators)
                return;

            wndSetName wnd = new wndSetName(item.Name);
            bool? flag = wnd.ShowDialog();
            if (flag == null || !flag.Value)
                return;

            // Appending "" turns a null directory into an empty string, so in that case the
            // existence check looks in the working directory.
            if (File.Exists(Path.Combine((Core.CustomIndicatorsDirectory) + "", wnd.txtName.Text + Core.CustomIndicatorExtension)))
            {
                MessageBox.Show("LORRIRIA Custom indicator with same name already exist.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Result result = Core.GlobalCore.CustomIndicatorManagers.RenameCustomIndicator(item.Name, wnd.txtName.Text);

            if (!result)
            {
                MessageBox.Show("Failed to rename Custom Indicator. " + result.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show("LORRIRIA Custom Indicator renamed.", "Renamed", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // refresh existing custom indicators list
            TreeItemWrapper node = _treeItemSourceCopy.FirstOrDefault(p => p.Name.Equals(CustomIndicatorsName));
            if (node != null)
            {
                TreeItemWrapper customIndicator = node.Children.FirstOrDefault(p => p.Name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase));
                if (customIndicator != null)
                {
                    customIndicator.Name = wnd.txtName.Text;
                }
            }
            // The selected entry is renamed last because the snapshot lookup above still searches
            // by the old name, and both trees may hold this same object.
            item.Name = wnd.txtName.Text;
        }

        /// <summary>
        /// After a Yes confirmation, deletes the set through the manager and removes its entry from
        /// both trees, matched without regard to case. Entries of that set already in the selection
        /// list are not touched.
        /// </summary>
        private void CmnDelete_OnClick_(object sender, RoutedEventArgs e)
        {

            LockableTreeItemWrapper item = trvIndicators.SelectedItem as LockableTreeItemWrapper;
            if (item == null || item.Type != TreeObjectType.CustomIndicators)
                return;

            if (
                MessageBox.Show("Do you want to delete LORRIRIA Custom Indicator'" + item.Name + "'", "Question",
                                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            Result result = _manager.DeleteCustomIndicator(item.Name);

            if (!result)
            {
                MessageBox.Show("Failed to delete Custom Indicator. " + result.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            TreeItemWrapper node = _treeItemSourceCopy.FirstOrDefault(p => p.Name.Equals(CustomIndicatorsName));
            if (node != null)
            {
                var customIndicator = node.Children.FirstOrDefault(p => p.Name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase));
                if (customIndicator != null)
                {
                    node.Children.Remove(customIndicator);
                }
            }

            TreeItemWrapper node1 = _treeItemSource.FirstOrDefault(p => p.Name.Equals(CustomIndicatorsName));
            if (node1 != null)
            {
                TreeItemWrapper customIndicator = node1.Children.FirstOrDefault(p => p.Name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase));
                if (customIndicator != null)
                {
                    node1.Children.Remove(customIndicator);
                }
            }
        }

        /// <summary>
        /// Sets or changes a set's password and its ShowValues, then reloads the set and saves it
        /// again with them. IsUnlocked is true only while saving and is set to false at the end
        /// whether or not the save succeeded, so the entry then appears locked.
        /// </summary>
        private void LockMenu_OnClick(object sender, RoutedEventArgs e)
        {
            LockableTreeItemWrapper item = trvIndicators.SelectedItem as LockableTreeItemWrapper;
            if (item == null || item.Type != TreeObjectType.CustomIndicators)
                return;

            wndLock wnd = new wndLock();
            bool? flag = wnd.ShowDialog();

            if (flag == null || !flag.Value)
                return;

            item.Password = wnd.Password;
            item.IsUnlocked = true;
            item.ShowValues = wnd.ShowValues;
            LORRIRIACustomIndicators lorririaCustomIndicators = _manager.LoadCustomIndicator(item.Name);
            Result result = _manager.SaveCustomIndicator(new LORRIRIACustomIndicators { Indicators = lorririaCustomIndicators.Indicators, Name = item.Name, Password = item.Password, ShowValues = item.ShowValues }, item.Name);
            if (!result)
            {
                MessageBox.Show("Failed to set password. " + result.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // Removing and reinserting the entry at the same index makes the bound tree
                // rebuild its container, which picks up the new lock state; both trees get the
                // same treatment.
                foreach (TreeItemWrapper wrapper in _treeItemSource)
                {
                    var idx = wrapper.Children.IndexOf(item);
                    if (idx != -1)
                    {
                        wrapper.Children.RemoveAt(idx);
                        wrapper.Children.Insert(idx, item);
                        break;
                    }
                }

                foreach (TreeItemWrapper wrapper in _treeItemSourceCopy)
                {
                    var idx = wrapper.Children.IndexOf(item);
                    if (idx != -1)
                    {
                        wrapper.Children.RemoveAt(idx);
                        wrapper.Children.Insert(idx, item);
                        break;
                    }
                }
            }

            item.IsUnlocked = false;
        }

        /// <summary>
        /// Same effect as BtnRemoveAll_OnClick: keeps "ATSLive_" entries and records removed
        /// entries that are not new.
        /// </summary>
        private void RemoveAll_OnLocked(object sender, RoutedEventArgs e)
        {
            foreach (ListItemWrapper wrapper in _selected.ToList())
            {
                if (wrapper.Name.StartsWith("ATSLive_"))
                    continue;

                if (!wrapper.IsNew)
                {
                    _removed.Add(wrapper);
                }

                _selected.Remove(wrapper);
            }
        }

        /// <summary>
        /// Loads the set before asking for the password. The entered text must equal the stored
        /// password exactly, ordinal and case-sensitive. On a match, the password is cleared and
        /// the set is saved without one; ShowValues is not set on the saved object.
        /// </summary>
        private void UnlockMenu_OnClick(object sender, RoutedEventArgs e)
        {
            LockableTreeItemWrapper item = trvIndicators.SelectedItem as LockableTreeItemWrapper;
            if (item == null || item.Type != TreeObjectType.CustomIndicators)
                return;

            LORRIRIACustomIndicators lorririaCustomIndicators = _manager.LoadCustomIndicator(item.Name);

            wndEnterPassword wnd = new wndEnterPassword();
            bool? flag = wnd.ShowDialog();
            if (flag == null || !flag.Value)
                return;

            if (item.Password.Equals(wnd.Password))
            {
                item.IsUnlocked = true;
                item.Password = string.Empty;
                Result result = _manager.SaveCustomIndicator(new LORRIRIACustomIndicators { Indicators = lorririaCustomIndicators.Indicators, Name = item.Name, Password = item.Password }, item.Name);
                if (!result)
                {
                    MessageBox.Show("Failed to set password. " + result.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // As in LockMenu_OnClick, reinserting the entry makes each tree refresh the item's
                // appearance.
                foreach (TreeItemWrapper wrapper in _treeItemSource)
                {
                    var idx = wrapper.Children.IndexOf(item);
                    if (idx != -1)
                    {
                        wrapper.Children.RemoveAt(idx);
                        wrapper.Children.Insert(idx, item);
                        break;
                    }
                }

                foreach (TreeItemWrapper wrapper in _treeItemSourceCopy)
                {
                    var idx = wrapper.Children.IndexOf(item);
                    if (idx != -1)
                    {
                        wrapper.Children.RemoveAt(idx);
                        wrapper.Children.Insert(idx, item);
                        break;
                    }
                }
            }
            else
            {
                MessageBox.Show("Password does not match.", "Info", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Cloud Uploading

        /// <summary>
        /// Saves the selected plain indicators as a named set on disk. Locked members come back as
        /// LockableListItemWrapper and are excluded. Reading SelectedIndicators also renames the
        /// members of locked sets as a side effect.
        /// </summary>
        private void SaveCustomIndicator()
        {
            List<IndicatorEx> selected = SelectedIndicators.Where(p => p is LockableListItemWrapper == false).Select(p => p.Params).Cast<IndicatorEx>().ToList();
            if (selected.Count <= 0)
            {
                MessageBox.Show("Select indicators.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            wndSetName wnd = new wndSetName("");
            bool? flag = wnd.ShowDialog();
            if (flag == null || !flag.Value)
                return;

            // A name collision is only a question: answering Yes overwrites the existing file.
            if (
                File.Exists(Path.Combine((Core.CustomIndicatorsDirectory) + "", wnd.txtName.Text + Core.CustomIndicatorExtension)) &&
                MessageBox.Show("LORRIRIA Custom indicator with same name already exist, do you want to replace it?", "Question", MessageBoxButton.YesNo,
                                MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            Result result = _manager.SaveCustomIndicator(new LORRIRIACustomIndicators { Indicators = selected, Name = wnd.txtName.Text }, wnd.txtName.Text);

            if (!result)
            {
                MessageBox.Show("Failed to save Custom Indicator. " + result.Error, "Eror", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show("LORRIRIA Custom Indicator saved.", "Saved", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // Refreshes both trees so the new set appears under the custom sets root.
            AddNewCustomIndicators(wnd.txtName.Text);
        }

        /// <summary>
        /// Refreshes the cloud list for indicator items with extension "cind" and stops when the
        /// count equals 20. It then asks for a name, confirms replacement of a same-named item
        /// (case-sensitive match), serializes the plain indicators through the manager and uploads
        /// them.
        /// </summary>
        private void BtnCloudSave_OnClick(object sender, RoutedEventArgs e)
        {
            List<IndicatorEx> indicators = SelectedIndicators.Where(x => x is LockableListItemWrapper == false).Select(x => x.Params).Cast<IndicatorEx>().ToList();
            if (indicators.Count <= 0)
            {
                MessageBox.Show("Select indicators.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            CloudDescriptor cloudDescriptor = new CloudDescriptor { ItemType = ItemType.Indicator, Extension = "cind" };

            int cloudIndicatorsCount;
            // The busy indicator is shown for the duration of the using block. The count is read
            // inside the block, so it reflects the list just refreshed.
            using (new BusyIndicator(true))
            {
                Core.GlobalCore.CloudItemsManager.UpdateCloudItemsList(cloudDescriptor);
                cloudIndicatorsCount = Core.GlobalCore.CloudItemsManager.CloudDescriptors.Count;
            }
            if (cloudIndicatorsCount == 20)
            {
                MessageBox.Show("You are currently allowed to save up to 20 indicators on the cloud server.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            wndSetName wnd = new wndSetName("");
            if (wnd.ShowDialog() != true)
                return;

            var indicatorName = wnd.txtName.Text;

            CloudDescriptor wrapper = Core.GlobalCore.CloudItemsManager.CloudDescriptors.FirstOrDefault(x => x.Name.Equals(indicatorName, StringComparison.InvariantCulture));
            if (wrapper != null)
            {
                if (MessageBox.Show(string.Format("Indicator with same name '{0}' already exist, do you want to replace it?", wrapper.Name), "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
            }

            cloudDescriptor.Name = indicatorName;
            Interfaces.TaskResult result = null;
            bool hasError = false;
            using (new BusyIndicator(true))
            {
                // This overload takes no file name and returns the serialized text; a null or
                // empty result counts as a serialization failure.
                var buffer = _manager.SaveCustomIndicator(new LORRIRIACustomIndicators { Indicators = indicators, Name = cloudDescriptor.Name });
                if (!string.IsNullOrEmpty(buffer))
                {
                    cloudDescriptor.Buffer = buffer;
                    result = Core.GlobalCore.CloudItemsManager.UploadCloudItem(cloudDescriptor);
                }
                else
                {
                    hasError = true;
                }
            }

            if (hasError)
            {
                MessageBox.Show("Failed to serialize indicator.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A null result means the upload was never reached.
            if (result == null || !result.Status)
            {
                MessageBox.Show((result != null) ? result.ErrorMessage : "Failed to upload Indicator on server.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show(Core.GlobalCore.MainWindow, string.Format("Indicator '{0}' uploaded.", cloudDescriptor.Name), "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void BtnSave_OnClick(object sender, RoutedEventArgs e)
        {
            SaveCustomIndicator();
        }
        #endregion

        /// <summary>
        /// Starts the designer executable from the relative Patterns folder; any failure, such as a
        /// missing file, is shown as its exception message.
        /// </summary>
        private void MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(Path.Combine("Patterns", "APRDesigner.exe"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Refreshes the cloud list, lets the user pick an item and downloads it by ID. An empty
        /// byte array is reported as a failure. Otherwise the set is deserialized, saved locally
        /// under its own name and added to the trees; a null deserialization result is passed over
        /// without a message.
        /// </summary>
        private void BtnOpenFromCloud_OnClick(object sender, RoutedEventArgs e)
        {

            using (new BusyIndicator(true))
            {
                Core.GlobalCore.CloudItemsManager.UpdateCloudItemsList(new CloudDescriptor { ItemType = ItemType.Indicator, Extension = "cind" });
            }
            var wnd = new Cloud.wndCloudItems(ItemType.Indicator);

            bool? dialogResult = wnd.ShowDialog();

            if (dialogResult == null || !dialogResult.Value || wnd.CloudItemsViewModel.SelectedItem == null)
                return;

            using (new BusyIndicator(true))
            {
                var byteArray = Core.GlobalCore.CloudItemsManager.DownloadCloudItem(new CloudDescriptor() { ID = wnd.CloudItemsViewModel.SelectedItem.ID, ItemType = ItemType.Indicator });
                if (byteArray.Length == 0)
                {
                    MessageBox.Show("Failed to load indicator", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                LORRIRIACustomIndicators lorririaCustomIndicators = _manager.LoadCustomIndicator(byteArray);
                if (lorririaCustomIndicators != null)
                {
                    _manager.SaveCustomIndicator(lorririaCustomIndicators, lorririaCustomIndicators.Name);
                    AddNewCustomIndicators(lorririaCustomIndicators.Name);
                }
            }
        }

        /// <summary>
        /// Leaving Handled false lets the event keep routing, so the tree's own selection handling
        /// still runs.
        /// </summary>
        private void trvIndicators_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
        }
    }
}
