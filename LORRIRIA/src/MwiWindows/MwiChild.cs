using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using LORRIRIA.Views;

namespace LORRIRIA.MwiWindows
{
    /// <summary>
    /// A child window of a workspace (MwiWindow): a title bar with minimize, maximize, detach and
    /// close buttons over the hosted content. It can be moved by its title bar, sized by its grip,
    /// detached into its own window (ParentAttachableWindow) and saved into a workspace state.
    /// </summary>
    public class MwiChild : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(MwiChild), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ShortTitleProperty = DependencyProperty.Register(
            "ShortTitle", typeof(string), typeof(MwiChild), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(MwiChild), new PropertyMetadata(false, OnIsSelectedChanged));

        public static readonly DependencyProperty IsMinimizedProperty = DependencyProperty.Register(
            "IsMinimized", typeof(bool), typeof(MwiChild), new PropertyMetadata(false));

        public static readonly DependencyProperty IsMaximizedProperty = DependencyProperty.Register(
            "IsMaximized", typeof(bool), typeof(MwiChild), new PropertyMetadata(false));

        public static readonly DependencyProperty IsWindowedProperty = DependencyProperty.Register(
            "IsWindowed", typeof(bool), typeof(MwiChild), new PropertyMetadata(false));

        private bool _isDragging;
        private bool _isClosed;
        private Point _dragStart;
        private Rect _restoreBounds = Rect.Empty;

        public MwiChild()
        {
            Id = Guid.NewGuid();
            Focusable = true;
            Width = 400;
            Height = 300;
            Template = (ControlTemplate)MwiResources.Instance["MwiChildTemplate"];
        }

        public Guid Id { get; internal set; }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Title shown on the window buttons of the ribbon.
        /// </summary>
        public string ShortTitle
        {
            get { return (string)GetValue(ShortTitleProperty); }
            set { SetValue(ShortTitleProperty, value); }
        }

        /// <summary>
        /// Selecting a child deselects the others of its workspace, brings it to the front and
        /// restores it when it was minimized.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsMinimized
        {
            get { return (bool)GetValue(IsMinimizedProperty); }
            internal set { SetValue(IsMinimizedProperty, value); }
        }

        public bool IsMaximized
        {
            get { return (bool)GetValue(IsMaximizedProperty); }
            internal set { SetValue(IsMaximizedProperty, value); }
        }

        /// <summary>
        /// True while the child is detached into its own window.
        /// </summary>
        public bool IsWindowed
        {
            get { return (bool)GetValue(IsWindowedProperty); }
            internal set { SetValue(IsWindowedProperty, value); }
        }

        /// <summary>
        /// True only while a close asked for by the user runs the content's OnClosing, so the
        /// content can tell such a close from a workspace being closed or unloaded.
        /// </summary>
        public bool IsClosing { get; private set; }

        /// <summary>
        /// Passed on to the content while the main window is being dragged.
        /// </summary>
        public bool IsDragging
        {
            get { return _isDragging; }
            set
            {
                _isDragging = value;
                var consumer = ContentConsumer;
                if (consumer != null)
                    consumer.OnParentDragging(value);
            }
        }

        public string SpecTag { get; set; }

        public MwiWindow MwiParent { get; internal set; }

        /// <summary>
        /// The window holding the child while it is detached; null while it is attached.
        /// </summary>
        public MwiAttachableWindow ParentAttachableWindow { get; internal set; }

        /// <summary>
        /// Asked before the user minimizes the child; returning false keeps it as it is.
        /// </summary>
        public Func<bool> OnMinimized { get; set; }

        /// <summary>
        /// Bounds to come back to from the maximized state.
        /// </summary>
        internal Rect RestoreBounds
        {
            get { return _restoreBounds; }
            set { _restoreBounds = value; }
        }

        private IViewActionsConsumer ContentConsumer
        {
            get
            {
                var consumer = Content as IViewActionsConsumer;
                if (consumer != null)
                    return consumer;
                var element = Content as FrameworkElement;
                return element != null ? element.DataContext as IViewActionsConsumer : null;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var titleBar = GetTemplateChild("PART_TitleBar") as FrameworkElement;
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += TitleBarOnMouseLeftButtonDown;
                titleBar.MouseMove += TitleBarOnMouseMove;
                titleBar.MouseLeftButtonUp += TitleBarOnMouseLeftButtonUp;
            }

            var minimize = GetTemplateChild("PART_Minimize") as ButtonBase;
            if (minimize != null)
                minimize.Click += (sender, args) => Minimize(false);

            var maximize = GetTemplateChild("PART_Maximize") as ButtonBase;
            if (maximize != null)
                maximize.Click += (sender, args) => ToggleMaximize();

            var detach = GetTemplateChild("PART_Detach") as ButtonBase;
            if (detach != null)
                detach.Click += (sender, args) => ToggleDetach();

            var close = GetTemplateChild("PART_Close") as ButtonBase;
            if (close != null)
                close.Click += (sender, args) => Close();

            var grip = GetTemplateChild("PART_ResizeGrip") as Thumb;
            if (grip != null)
                grip.DragDelta += GripOnDragDelta;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // A minimized child is only selected when it is restored (double click on its title).
            if (!IsSelected && !IsMinimized)
                IsSelected = true;
        }

        /// <summary>
        /// Closes the child as asked by the user.
        /// </summary>
        public bool Close()
        {
            return Close(true);
        }

        /// <summary>
        /// Asks the content whether it may close and, when it may, takes the child out of its
        /// workspace and closes its own window if it is detached. byUser is false when the child
        /// goes because its workspace is closed or unloaded. Returns false when the content refuses.
        /// </summary>
        public bool Close(bool byUser)
        {
            if (_isClosed)
                return true;

            var consumer = ContentConsumer;
            if (consumer != null)
            {
                IsClosing = byUser;
                try
                {
                    if (!consumer.OnClosing())
                        return false;
                }
                finally
                {
                    IsClosing = false;
                }
            }

            _isClosed = true;
            if (MwiParent != null)
                MwiParent.RemoveChild(this);

            if (ParentAttachableWindow != null)
                ParentAttachableWindow.CloseForChild();

            return true;
        }

        /// <summary>
        /// Minimizes the child into the bottom strip of its workspace. Unless force is set, the
        /// OnMinimized callback may refuse.
        /// </summary>
        public void Minimize(bool force)
        {
            if (IsMinimized || IsWindowed || MwiParent == null)
                return;

            if (!force && OnMinimized != null && !OnMinimized())
                return;

            MwiParent.MinimizeChild(this);
        }

        public void PromoteToFront()
        {
            if (MwiParent != null)
                MwiParent.PromoteToFront(this);
        }

        /// <summary>
        /// State of the child for a workspace. Sizes are those of the normal state, docked in the
        /// workspace, also while it is maximized, minimized or detached.
        /// </summary>
        public MwiChildState SaveState()
        {
            var consumer = ContentConsumer;
            var contentType = Content != null ? Content.GetType() : null;
            var bounds = (IsMaximized || IsMinimized || IsWindowed) && !RestoreBounds.IsEmpty ? RestoreBounds : new Rect(0, 0, Width, Height);

            return new MwiChildState
                       {
                           Id = Id,
                           ContentType = contentType != null ? contentType.FullName + ", " + contentType.Assembly.GetName().Name : null,
                           ContentState = consumer != null ? consumer.SaveState() : null,
                           Title = Title,
                           ShortTitle = ShortTitle,
                           Width = bounds.Width,
                           Height = bounds.Height,
                           IsMaxminized = IsMaximized,
                           IsMinimized = IsMinimized
                       };
        }

        private void ToggleMaximize()
        {
            if (MwiParent == null || IsWindowed)
                return;

            if (IsMaximized)
                MwiParent.RestoreChild(this);
            else
                MwiParent.MaximizeChild(this);
        }

        private void ToggleDetach()
        {
            if (IsWindowed)
            {
                if (ParentAttachableWindow != null)
                    ParentAttachableWindow.AttachChild();
            }
            else if (MwiParent != null)
            {
                MwiParent.DetachChild(this);
            }
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var child = (MwiChild)d;
            if ((bool)e.NewValue && child.MwiParent != null)
                child.MwiParent.OnChildSelected(child);
        }

        private void TitleBarOnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsWindowed || MwiParent == null)
                return;

            if (e.ClickCount == 2)
            {
                if (IsMinimized)
                    MwiParent.RestoreChild(this);
                else
                    ToggleMaximize();
                return;
            }

            if (IsMaximized || IsMinimized)
                return;

            _dragStart = e.GetPosition(MwiParent);
            ((UIElement)sender).CaptureMouse();
        }

        private void TitleBarOnMouseMove(object sender, MouseEventArgs e)
        {
            var titleBar = (UIElement)sender;
            if (!titleBar.IsMouseCaptured || MwiParent == null)
                return;

            var position = e.GetPosition(MwiParent);
            var delta = position - _dragStart;
            _dragStart = position;
            var bounds = MwiParent.GetChildRect(this);
            MwiParent.SetLeft(this, Math.Max(0, bounds.Left + delta.X));
            MwiParent.SetTop(this, Math.Max(0, bounds.Top + delta.Y));
        }

        private void TitleBarOnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var titleBar = (UIElement)sender;
            if (!titleBar.IsMouseCaptured)
                return;

            titleBar.ReleaseMouseCapture();
            if (MwiParent != null)
                MwiParent.CheckScroll();
        }

        private void GripOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (IsMaximized || IsMinimized || IsWindowed)
                return;

            Width = Math.Max(MinWidth > 0 ? MinWidth : 120, ActualWidth + e.HorizontalChange);
            Height = Math.Max(MinHeight > 0 ? MinHeight : 60, ActualHeight + e.VerticalChange);
            if (MwiParent != null)
                MwiParent.CheckScroll();
        }
    }
}
