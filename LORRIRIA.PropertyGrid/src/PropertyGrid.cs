using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LORRIRIA.PropertyGrid
{
    /// <summary>
    /// Shows SelectedObject property by property, as PropertyItems.Collect lists them: one
    /// expander per group, a caption and an editor per row (a row with an empty display name gives
    /// the whole width to its editor). Each row is edited with its CustomEditor, else with the
    /// default editor for its type, and every edit is written back to the object at once.
    /// </summary>
    public class PropertyGrid : UserControl, IDisposable
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).Rebuild()));

        private class Row
        {
            public PropertyItem Item;
            public ICustomEditor Custom;
            public RoutedEventHandler Handler;
        }

        private readonly TextBlock _header;
        private readonly StackPanel _body;
        private readonly Dictionary<string, Row> _rows = new Dictionary<string, Row>();
        private int _lastUid;

        public PropertyGrid()
        {
            _header = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(5), Visibility = Visibility.Collapsed };
            _body = new StackPanel();

            var root = new DockPanel();
            DockPanel.SetDock(_header, Dock.Top);
            root.Children.Add(_header);
            root.Children.Add(new ScrollViewer { Content = _body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = root;
        }

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        /// <summary>
        /// Title shown above the rows; none when empty.
        /// </summary>
        public string CustomHeader
        {
            get { return _header.Text; }
            set
            {
                _header.Text = value;
                _header.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// The one group (VisibleCategory) of SelectedObject to show; every group when empty. Set
        /// before SelectedObject.
        /// </summary>
        public string VisibleCategory { get; set; }

        /// <summary>
        /// Lets go of the object and of the custom editors.
        /// </summary>
        public void Dispose()
        {
            ClearRows();
            ClearValue(SelectedObjectProperty);
        }

        private void ClearRows()
        {
            foreach (var row in _rows.Values)
            {
                if (row.Custom != null)
                    row.Custom.OnDataChanged -= row.Handler;
            }
            _rows.Clear();
            _body.Children.Clear();
        }

        private void Rebuild()
        {
            ClearRows();
            if (SelectedObject != null)
                _body.Children.Add(BuildRows(SelectedObject, VisibleCategory));
        }

        /// <summary>
        /// The rows of one object; also the ParseObject handed to custom editors.
        /// </summary>
        private FrameworkElement BuildRows(object component)
        {
            return BuildRows(component, null);
        }

        private FrameworkElement BuildRows(object component, string visibleCategory)
        {
            var panel = new StackPanel();
            Grid table = null;
            string category = null;
            foreach (var item in PropertyItems.Collect(component).Where(i => string.IsNullOrEmpty(visibleCategory) || i.Category == visibleCategory))
            {
                if (table == null || item.Category != category)
                {
                    category = item.Category;
                    table = new Grid();
                    table.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    table.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    if (category.Length == 0)
                        panel.Children.Add(table);
                    else
                        panel.Children.Add(new Expander { Header = category, IsExpanded = true, Content = table, Margin = new Thickness(0, 2, 0, 2) });
                }
                AddRow(table, item);
            }
            return panel;
        }

        private void AddRow(Grid table, PropertyItem item)
        {
            item.UID = "pg" + (++_lastUid);
            var row = new Row { Item = item };

            FrameworkElement editor;
            var editorType = item.EditorType;
            if (editorType != null)
            {
                row.Custom = (ICustomEditor)Activator.CreateInstance(editorType, true);
                editor = row.Custom.GetEditor(item.Value, CreateDefaultEditor, DefaultEditors.GetValue, BuildRows, item.UID);
                row.Handler = (s, e) => Commit(row, row.Custom.GetValue());
                row.Custom.OnDataChanged += row.Handler;
            }
            else
            {
                editor = CreateDefaultEditor(item);
            }
            editor.IsEnabled = !item.Descriptor.IsReadOnly;
            _rows[item.UID] = row;

            table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var index = table.RowDefinitions.Count - 1;
            if (item.DisplayName.Length == 0)
            {
                Grid.SetColumnSpan(editor, 2);
            }
            else
            {
                var caption = new TextBlock { Text = item.DisplayName, Margin = new Thickness(5, 3, 10, 3), VerticalAlignment = VerticalAlignment.Center };
                Grid.SetRow(caption, index);
                table.Children.Add(caption);
                Grid.SetColumn(editor, 1);
            }
            Grid.SetRow(editor, index);
            table.Children.Add(editor);
        }

        private FrameworkElement CreateDefaultEditor(PropertyItem item)
        {
            return DefaultEditors.Create(item, OnDefaultEditorChanged);
        }

        /// <summary>
        /// A default editor changed: its row's custom editor, or the editor itself, gives the new
        /// value. Editors of rows not registered yet (still being built) are ignored.
        /// </summary>
        private void OnDefaultEditorChanged(FrameworkElement editor)
        {
            Row row;
            if (!_rows.TryGetValue(editor.Uid, out row))
                return;

            if (row.Custom != null)
            {
                Commit(row, row.Custom.GetValue());
                return;
            }

            object value;
            try
            {
                value = DefaultEditors.GetValue(row.Item.PropertyType, editor);
            }
            catch (Exception)
            {
                // Text the property's type can't read: the property keeps its value.
                return;
            }
            Commit(row, value);
        }

        private void Commit(Row row, object value)
        {
            if (!_rows.ContainsKey(row.Item.UID))
                return;
            if (PropertyItems.SetValue(row.Item, value))
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Rebuild));
        }
    }
}
