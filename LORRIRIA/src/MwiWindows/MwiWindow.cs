using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LORRIRIA.Interfaces;
using NLog;

namespace LORRIRIA.MwiWindows
{
    /// <summary>
    /// Builds the content of a child restored from a workspace: its content type, the state the
    /// content saved, the child that will host it and, out, the tag to give the child.
    /// </summary>
    public delegate object MwiInstanceCreator(Type type, object state, MwiChild parentWindow, out string tag);

    /// <summary>
    /// A workspace: the area holding child windows. Attached children stand on a scrollable
    /// canvas, minimized ones in a strip at the bottom, detached ones in their own windows.
    /// Adding a child to AttachedNotMinChildren attaches and selects it.
    /// </summary>
    public class MwiWindow : UserControl, INotifyPropertyChanged
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Content types whose children are left out of a saved workspace.
        /// </summary>
        public static readonly List<Type> NotSaveableChildContent = new List<Type>();

        /// <summary>
        /// Step of the cascade, as in the placement of new children.
        /// </summary>
        private const double CascadeStep = 25;
        private const double MinimizedWidth = 160;

        private readonly Canvas _canvas;
        private readonly ScrollViewer _scroll;
        private readonly WrapPanel _minPanel;
        /// <summary>
        /// Every child in the order it came into the workspace.
        /// </summary>
        private readonly List<MwiChild> _children = new List<MwiChild>();
        /// <summary>
        /// Set while the workspace moves a child between its own lists, so the collection handler
        /// does not take the move for a new child.
        /// </summary>
        private bool _moving;
        private Window _parentWindow;
        private string _windowName;
        private ETileType _tileType;
        private MwiChild _selectedChild;
        private bool _isExpertWorkspace;

        public MwiWindow()
        {
            AttachedNotMinChildren = new ObservableCollection<MwiChild>();
            AttachedMinChildren = new ObservableCollection<MwiChild>();
            DetachedChildren = new ObservableCollection<MwiChild>();
            NotMinChildren = new ObservableCollection<MwiChild>();
            AttachedNotMinChildren.CollectionChanged += AttachedNotMinChildrenOnCollectionChanged;

            _canvas = new Canvas();
            _scroll = new ScrollViewer
                          {
                              HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                              VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                              Content = _canvas
                          };
            _minPanel = new WrapPanel();
            var root = new DockPanel { Background = Brushes.DarkGray };
            DockPanel.SetDock(_minPanel, Dock.Bottom);
            root.Children.Add(_minPanel);
            root.Children.Add(_scroll);
            Content = root;

            _scroll.SizeChanged += (sender, args) =>
                                       {
                                           foreach (var child in AttachedNotMinChildren.Where(c => c.IsMaximized))
                                               FitToArea(child);
                                           CheckScroll();
                                       };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when a detached child asks to come back while this workspace is not shown.
        /// </summary>
        public event EventHandler<EventArgs<MwiChild>> OnChildCannotAttach;

        public ObservableCollection<MwiChild> AttachedNotMinChildren { get; private set; }

        public ObservableCollection<MwiChild> AttachedMinChildren { get; private set; }

        public ObservableCollection<MwiChild> DetachedChildren { get; private set; }

        /// <summary>
        /// Attached and detached children that are not minimized, in the order of the window list;
        /// Arrange lays them out in this order.
        /// </summary>
        public ObservableCollection<MwiChild> NotMinChildren { get; private set; }

        /// <summary>
        /// Every child, attached, minimized or detached, in the order it came in.
        /// </summary>
        public List<MwiChild> Children
        {
            get { return _children.ToList(); }
        }

        public MwiInstanceCreator InstanceCreatorCallback { get; set; }

        public string SecretTag { get; set; }

        public string WindowName
        {
            get { return _windowName; }
            set
            {
                if (value == _windowName)
                    return;
                _windowName = value;
                OnPropertyChanged("WindowName");
            }
        }

        public bool IsExpertWorkspace
        {
            get { return _isExpertWorkspace; }
            set
            {
                if (value == _isExpertWorkspace)
                    return;
                _isExpertWorkspace = value;
                OnPropertyChanged("IsExpertWorkspace");
            }
        }

        /// <summary>
        /// The last arrangement applied by Arrange.
        /// </summary>
        public ETileType TileType
        {
            get { return _tileType; }
            set
            {
                if (value == _tileType)
                    return;
                _tileType = value;
                OnPropertyChanged("TileType");
            }
        }

        /// <summary>
        /// Screen size when the children were last tiled.
        /// </summary>
        public Size LastScreenResolution { get; set; }

        public Size GetCurrentScreenSize
        {
            get { return new Size(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight); }
        }

        public MwiChild SelectedChild
        {
            get { return _selectedChild; }
            set
            {
                if (value != null)
                {
                    value.IsSelected = true;
                    return;
                }

                foreach (var child in _children)
                    child.IsSelected = false;
                SetSelectedChild(null);
            }
        }

        /// <summary>
        /// Window that owns the windows of detached children.
        /// </summary>
        public void SetParrentWindow(Window window)
        {
            _parentWindow = window;
        }

        public void SetLeft(MwiChild child, double left)
        {
            Canvas.SetLeft(child, left);
        }

        public void SetTop(MwiChild child, double top)
        {
            Canvas.SetTop(child, top);
        }

        public Rect GetChildRect(MwiChild child)
        {
            return new Rect(GetLeft(child), GetTop(child), child.ActualWidth, child.ActualHeight);
        }

        /// <summary>
        /// Lays the attached, not minimized children out in the window-list order. Maximized
        /// children come back to normal first.
        /// </summary>
        public void Arrange(ETileType type)
        {
            var children = NotMinChildren.Where(AttachedNotMinChildren.Contains).ToList();
            var rects = Layout(type, children.Count, AreaSize);
            if (rects != null)
                PlaceChildren(children, rects);

            TileType = type;
            if (type == ETileType.Tile)
                LastScreenResolution = GetCurrentScreenSize;
        }

        /// <summary>
        /// Tiles the attached, not minimized children that pass the filter in the order of the
        /// comparer, filling rows left to right or, with topToBottom, columns top to bottom.
        /// </summary>
        public void TileChildren(IComparer<MwiChild> comparer, Func<MwiChild, bool> filter, bool topToBottom)
        {
            var children = AttachedNotMinChildren.Where(filter).OrderBy(child => child, comparer).ToList();
            PlaceChildren(children, GridRects(children.Count, AreaSize, topToBottom));
        }

        /// <summary>
        /// Brings the window list back in line with the attached and detached children.
        /// </summary>
        public void InvalidateChildCollection()
        {
            foreach (var child in NotMinChildren.Where(c => !AttachedNotMinChildren.Contains(c) && !DetachedChildren.Contains(c)).ToList())
                NotMinChildren.Remove(child);
            foreach (var child in AttachedNotMinChildren.Concat(DetachedChildren).Where(c => !NotMinChildren.Contains(c)).ToList())
                NotMinChildren.Add(child);
            OnPropertyChanged("NotMinChildren");
        }

        /// <summary>
        /// Moves the child at sourceIndex of the window list to targetIndex.
        /// </summary>
        public void MoveChild(int targetIndex, int sourceIndex)
        {
            if (targetIndex < 0 || sourceIndex < 0 || targetIndex >= NotMinChildren.Count || sourceIndex >= NotMinChildren.Count)
                return;
            NotMinChildren.Move(sourceIndex, targetIndex);
        }

        /// <summary>
        /// Makes the canvas as large as the children need, so the scroll bars reach every child,
        /// and no larger than the visible area when they all fit.
        /// </summary>
        public void CheckScroll()
        {
            double right = 0;
            double bottom = 0;
            foreach (var child in AttachedNotMinChildren)
            {
                right = Math.Max(right, GetLeft(child) + SizeOf(child.Width, child.ActualWidth));
                bottom = Math.Max(bottom, GetTop(child) + SizeOf(child.Height, child.ActualHeight));
            }

            var area = AreaSize;
            _canvas.Width = Math.Max(right, area.Width);
            _canvas.Height = Math.Max(bottom, area.Height);
        }

        /// <summary>
        /// Closes every child; stops at the first whose content refuses and returns false.
        /// </summary>
        public bool CloseAll(bool byUser)
        {
            foreach (var child in _children.ToList())
            {
                if (!child.Close(byUser))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Builds children from their saved states through InstanceCreatorCallback. A state whose
        /// content type is unknown, or whose content the callback does not build, is skipped.
        /// </summary>
        public void LoadChildren(List<MwiChildStateItem> items)
        {
            foreach (var item in items)
            {
                var state = item.State;
                if (state == null)
                    continue;

                var type = string.IsNullOrEmpty(state.ContentType) ? null : Type.GetType(state.ContentType);
                if (type == null || InstanceCreatorCallback == null)
                {
                    _logger.Warn("Can't restore window of type " + state.ContentType);
                    continue;
                }

                var child = new MwiChild { Title = state.Title, ShortTitle = state.ShortTitle };
                if (state.Id != Guid.Empty)
                    child.Id = state.Id;
                if (state.Width > 0)
                    child.Width = state.Width;
                if (state.Height > 0)
                    child.Height = state.Height;

                string tag;
                var content = InstanceCreatorCallback(type, state.ContentState, child, out tag);
                if (content == null)
                    continue;

                child.SpecTag = tag;
                child.Content = content;
                SetLeft(child, item.Left);
                SetTop(child, item.Top);

                if (state.IsMinimized)
                {
                    child.RestoreBounds = new Rect(item.Left, item.Top, child.Width, child.Height);
                    Register(child);
                    PutInMinStrip(child);
                    continue;
                }

                AttachedNotMinChildren.Add(child);
                Panel.SetZIndex(child, item.ZIndex);
                if (state.IsMaxminized)
                    MaximizeChild(child);
            }
        }

        /// <summary>
        /// Keeps the window of a child that is dragged back on the screens: a window lying outside
        /// every display comes back to the work area of the primary one, and no window is larger
        /// than the screens. A maximized window keeps its restore size as its normal size.
        /// </summary>
        public static WindowsCoordinate GetRestoreCoordsForMultiplyDisplays(WindowsCoordinate coordinate)
        {
            var screens = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                                   SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            var workArea = SystemParameters.WorkArea;

            double width = coordinate.Width;
            double height = coordinate.Height;
            if (coordinate.State == WindowState.Maximized && coordinate.RestoreWidth > 0 && coordinate.RestoreHeight > 0)
            {
                width = coordinate.RestoreWidth;
                height = coordinate.RestoreHeight;
            }

            double left = coordinate.Left;
            double top = coordinate.Top;
            if (width <= 0 || height <= 0)
            {
                width = workArea.Width;
                height = workArea.Height;
            }

            width = Math.Min(width, screens.Width);
            height = Math.Min(height, screens.Height);

            // The title bar must stay reachable: at least its top strip has to lie on a display.
            if (!screens.IntersectsWith(new Rect(left, top, width, Math.Min(height, 30))))
            {
                left = workArea.Left;
                top = workArea.Top;
            }

            return new WindowsCoordinate
                       {
                           Left = left,
                           Top = top,
                           Width = width,
                           Height = height,
                           RestoreWidth = coordinate.RestoreWidth,
                           RestoreHeight = coordinate.RestoreHeight,
                           State = coordinate.State
                       };
        }

        #region Children moves

        internal void RaiseChildCannotAttach(MwiChild child)
        {
            var handler = OnChildCannotAttach;
            if (handler != null)
                handler(this, new EventArgs<MwiChild>(child));
        }

        internal void OnChildSelected(MwiChild child)
        {
            foreach (var other in _children.Where(c => c != child))
                other.IsSelected = false;

            if (child.IsMinimized)
                RestoreChild(child);

            PromoteToFront(child);
            if (child.IsWindowed && child.ParentAttachableWindow != null)
                child.ParentAttachableWindow.Activate();

            SetSelectedChild(child);
        }

        internal void PromoteToFront(MwiChild child)
        {
            var top = _canvas.Children.OfType<UIElement>().Where(e => e != child).Select(Panel.GetZIndex).DefaultIfEmpty(0).Max();
            Panel.SetZIndex(child, top + 1);
        }

        internal void RemoveChild(MwiChild child)
        {
            Move(() =>
                     {
                         AttachedNotMinChildren.Remove(child);
                         AttachedMinChildren.Remove(child);
                         DetachedChildren.Remove(child);
                         NotMinChildren.Remove(child);
                         _children.Remove(child);
                         _canvas.Children.Remove(child);
                         _minPanel.Children.Remove(child);
                     });

            SelectNextIfSelected(child);
            CheckScroll();
            OnPropertyChanged("Children");
        }

        internal void MinimizeChild(MwiChild child)
        {
            if (!child.IsMaximized)
                child.RestoreBounds = new Rect(GetLeft(child), GetTop(child), SizeOf(child.Width, child.ActualWidth), SizeOf(child.Height, child.ActualHeight));
            child.IsMaximized = false;

            Move(() =>
                     {
                         AttachedNotMinChildren.Remove(child);
                         NotMinChildren.Remove(child);
                         _canvas.Children.Remove(child);
                     });
            PutInMinStrip(child);
            child.IsSelected = false;

            SelectNextIfSelected(child);
            CheckScroll();
        }

        /// <summary>
        /// Brings a minimized or maximized child back to its normal bounds.
        /// </summary>
        internal void RestoreChild(MwiChild child)
        {
            if (child.IsMinimized)
            {
                Move(() =>
                         {
                             _minPanel.Children.Remove(child);
                             AttachedMinChildren.Remove(child);
                             child.IsMinimized = false;
                             AttachedNotMinChildren.Add(child);
                             NotMinChildren.Add(child);
                             _canvas.Children.Add(child);
                         });
                ApplyBounds(child, child.RestoreBounds);
            }
            else if (child.IsMaximized)
            {
                child.IsMaximized = false;
                ApplyBounds(child, child.RestoreBounds);
            }

            CheckScroll();
        }

        internal void MaximizeChild(MwiChild child)
        {
            if (child.IsMinimized)
                RestoreChild(child);
            if (child.IsMaximized)
                return;

            child.RestoreBounds = new Rect(GetLeft(child), GetTop(child), SizeOf(child.Width, child.ActualWidth), SizeOf(child.Height, child.ActualHeight));
            child.IsMaximized = true;
            FitToArea(child);
            PromoteToFront(child);
            CheckScroll();
        }

        /// <summary>
        /// Moves the child into a window of its own at the same place on the screen.
        /// </summary>
        internal void DetachChild(MwiChild child)
        {
            if (child.IsMaximized || child.IsMinimized)
                RestoreChild(child);

            var bounds = new Rect(GetLeft(child), GetTop(child), SizeOf(child.Width, child.ActualWidth), SizeOf(child.Height, child.ActualHeight));
            var screenPoint = child.IsVisible ? child.PointToScreen(new Point(0, 0)) : new Point(bounds.Left, bounds.Top);

            Move(() =>
                     {
                         AttachedNotMinChildren.Remove(child);
                         _canvas.Children.Remove(child);
                         DetachedChildren.Add(child);
                     });

            child.RestoreBounds = bounds;
            child.Width = double.NaN;
            child.Height = double.NaN;
            child.IsWindowed = true;

            var window = new MwiAttachableWindow(child)
                             {
                                 Owner = _parentWindow,
                                 Left = screenPoint.X,
                                 Top = screenPoint.Y,
                                 Width = bounds.Width,
                                 Height = bounds.Height,
                                 Content = child
                             };
            child.ParentAttachableWindow = window;
            window.Show();
            CheckScroll();
        }

        internal void AttachDetachedChild(MwiChild child, MwiAttachableWindow window)
        {
            child.ParentAttachableWindow = null;
            child.IsWindowed = false;
            ApplyBounds(child, child.RestoreBounds);

            Move(() => DetachedChildren.Remove(child));
            AttachedNotMinChildren.Add(child);
        }

        #endregion

        #region Private methods

        private void AttachedNotMinChildrenOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_moving || e.Action != NotifyCollectionChangedAction.Add)
                return;

            foreach (MwiChild child in e.NewItems)
            {
                Register(child);
                if (!NotMinChildren.Contains(child))
                    NotMinChildren.Add(child);
                if (!_canvas.Children.Contains(child))
                    _canvas.Children.Add(child);
                if (double.IsNaN(Canvas.GetLeft(child)))
                    SetLeft(child, 0);
                if (double.IsNaN(Canvas.GetTop(child)))
                    SetTop(child, 0);

                // A child that is selected already raises no change, so it is brought forward here.
                if (child.IsSelected)
                    OnChildSelected(child);
                else
                    child.IsSelected = true;
            }

            CheckScroll();
            OnPropertyChanged("Children");
        }

        private void Register(MwiChild child)
        {
            child.MwiParent = this;
            if (!_children.Contains(child))
                _children.Add(child);
        }

        private void PutInMinStrip(MwiChild child)
        {
            Move(() =>
                     {
                         child.IsMinimized = true;
                         AttachedMinChildren.Add(child);
                         _minPanel.Children.Add(child);
                     });
            child.Width = MinimizedWidth;
            child.Height = double.NaN;
        }

        private void Move(Action action)
        {
            _moving = true;
            try
            {
                action();
            }
            finally
            {
                _moving = false;
            }
        }

        private void SetSelectedChild(MwiChild child)
        {
            if (_selectedChild == child)
                return;
            _selectedChild = child;
            OnPropertyChanged("SelectedChild");
        }

        /// <summary>
        /// When the child that leaves the canvas was the selected one, the topmost child left on
        /// the canvas is selected, or none.
        /// </summary>
        private void SelectNextIfSelected(MwiChild child)
        {
            if (_selectedChild != child)
                return;
            var next = AttachedNotMinChildren.OrderByDescending(Panel.GetZIndex).FirstOrDefault();
            if (next != null)
                next.IsSelected = true;
            else
                SetSelectedChild(null);
        }

        private void PlaceChildren(IList<MwiChild> children, IList<Rect> rects)
        {
            for (var i = 0; i < children.Count; i++)
            {
                children[i].IsMaximized = false;
                ApplyBounds(children[i], rects[i]);
            }

            _scroll.ScrollToHome();
            CheckScroll();
        }

        private void FitToArea(MwiChild child)
        {
            _scroll.ScrollToHome();
            var area = AreaSize;
            ApplyBounds(child, new Rect(0, 0, area.Width, area.Height));
        }

        private void ApplyBounds(MwiChild child, Rect bounds)
        {
            if (bounds.IsEmpty)
                return;
            SetLeft(child, bounds.Left);
            SetTop(child, bounds.Top);
            child.Width = bounds.Width;
            child.Height = bounds.Height;
        }

        private Size AreaSize
        {
            get { return new Size(_scroll.ActualWidth > 0 ? _scroll.ActualWidth : ActualWidth, _scroll.ActualHeight > 0 ? _scroll.ActualHeight : ActualHeight); }
        }

        private static double GetLeft(UIElement child)
        {
            var left = Canvas.GetLeft(child);
            return double.IsNaN(left) ? 0 : left;
        }

        private static double GetTop(UIElement child)
        {
            var top = Canvas.GetTop(child);
            return double.IsNaN(top) ? 0 : top;
        }

        private static double SizeOf(double size, double actualSize)
        {
            return double.IsNaN(size) ? actualSize : size;
        }

        /// <summary>
        /// Bounds of count children in an area. Cascade steps 25 pixels down and right with windows
        /// of 60% of the area, starting again at the corner when the next step would leave it.
        /// </summary>
        private static IList<Rect> Layout(ETileType type, int count, Size area)
        {
            var rects = new List<Rect>();
            switch (type)
            {
                case ETileType.Cascade:
                    var width = Math.Min(area.Width, Math.Max(200, area.Width * 0.6));
                    var height = Math.Min(area.Height, Math.Max(150, area.Height * 0.6));
                    var steps = (int)Math.Max(1, Math.Floor(Math.Min(area.Width - width, area.Height - height) / CascadeStep) + 1);
                    for (var i = 0; i < count; i++)
                    {
                        var offset = CascadeStep * (i % steps);
                        rects.Add(new Rect(offset, offset, width, height));
                    }
                    break;
                case ETileType.Horizontal:
                    for (var i = 0; i < count; i++)
                        rects.Add(new Rect(0, i * area.Height / count, area.Width, area.Height / count));
                    break;
                case ETileType.Vertical:
                    for (var i = 0; i < count; i++)
                        rects.Add(new Rect(i * area.Width / count, 0, area.Width / count, area.Height));
                    break;
                case ETileType.Tile:
                    return GridRects(count, area, false);
                default:
                    return null;
            }

            return rects;
        }

        /// <summary>
        /// A grid of about as many columns as rows (5 windows: 3 columns, 2 rows). Rows are filled
        /// left to right, or columns top to bottom; the windows of a last row or column that is not
        /// full share its whole length.
        /// </summary>
        private static IList<Rect> GridRects(int count, Size area, bool topToBottom)
        {
            var rects = new List<Rect>();
            if (count == 0)
                return rects;

            var lines = (int)Math.Ceiling(Math.Sqrt(count));
            var perLine = (int)Math.Ceiling(count / (double)lines);
            if (!topToBottom)
            {
                // lines are columns here: "lines" windows in each of "perLine" rows
                var columns = lines;
                var rows = perLine;
                for (var i = 0; i < count; i++)
                {
                    var row = i / columns;
                    var inRow = row == rows - 1 ? count - columns * (rows - 1) : columns;
                    var w = area.Width / inRow;
                    var h = area.Height / rows;
                    rects.Add(new Rect((i % columns) * w, row * h, w, h));
                }
            }
            else
            {
                var rows = lines;
                var columns = perLine;
                for (var i = 0; i < count; i++)
                {
                    var column = i / rows;
                    var inColumn = column == columns - 1 ? count - rows * (columns - 1) : rows;
                    var w = area.Width / columns;
                    var h = area.Height / inColumn;
                    rects.Add(new Rect(column * w, (i % rows) * h, w, h));
                }
            }

            return rects;
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
