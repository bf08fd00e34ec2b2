/*
 * A WPF tab item finds named buttons and borders in its control template and turns their clicks
 * into routed events or commands. CloseTab and RefreshWsp bubble up from the close and workspace
 * buttons, and DragMouseMove tunnels on every preview mouse move over the content. A header
 * double-click or the color button runs a bound command, with the tab itself as the parameter.
 * OnApplyTemplate must run first: before it, IsUpToDate and IsExpertWorkspace only store their
 * value, and TabBackground throws because its border is still null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using LORRIRIA.Interfaces;
using System.Windows.Media.Effects;
using LORRIRIA.Indicators;

namespace LORRIRIA
{
    public class CloseableTabItem : TabItem
    {
        /// <summary>
        /// Defaults to true, so a newly created tab reports IsUnloaded until something sets it to
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsUnloadedProperty = DependencyProperty.Register(
       "IsUnloaded", typeof(bool), typeof(CloseableTabItem), new PropertyMetadata(true));

        /// <summary>
        /// Bubbling lets an ancestor such as the owning tab control handle closing for every item
        /// from a single handler.
        /// </summary>
        public static readonly RoutedEvent CloseTabEvent = EventManager.RegisterRoutedEvent(
          "CloseTab", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CloseableTabItem));

        public static readonly RoutedEvent RefreshWspEvent = EventManager.RegisterRoutedEvent(
         "RefreshWspEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CloseableTabItem));

        /// <summary>
        /// Tunnel strategy: the event is raised on the tab itself, so handlers on ancestors run
        /// from the root down before any handler on the tab.
        /// </summary>
        public static readonly RoutedEvent DragMouseMoveEvent = EventManager.RegisterRoutedEvent(
        "DragMouseMove", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(CloseableTabItem));

        /// <summary>
        /// Null by default, and a null command makes the header double-click do nothing.
        /// </summary>
        public static readonly DependencyProperty HeaderDoubleClickCommandProperty =
             DependencyProperty.Register("HeaderDoubleClickCommand", typeof(ICommand), typeof(CloseableTabItem), new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Null by default, and a null command makes the color button do nothing.
        /// </summary>
        public static readonly DependencyProperty HeaderColorButtonClickCommandProperty =
              DependencyProperty.Register("HeaderColorButtonClickCommand", typeof(ICommand), typeof(CloseableTabItem), new PropertyMetadata((PropertyChangedCallback)null));

        private Path _closeButtonIconPath;
        private Image _darkChangeColorImage;
        private Image _lightChangeColorImage;

        private Button _closeButton;
        private Button _wspButton;
        private Button _changeColorBtn;

        /// <summary>
        /// Border that contains colored element
        /// </summary>
        /// <remarks>
        /// we do not change color of tabItem but to content border,because
        /// we can not use Transform.
        /// </remarks>
        private Border _contentPanel;

        private ContentPresenter _contentPresenter;

        /// <summary>
        /// These backing fields hold flag values set before the template exists, because the
        /// buttons they drive are not yet available then.
        /// </summary>
        private bool _isUpToDate;
        private bool _isExpertWorkspace;

        /// <summary>
        /// item guid
        /// </summary>
        public Guid ID { get; private set; }

        /// <summary>
        /// datetime when item added  to unlount collection
        /// </summary>
        public DateTime AddedToUnload { get; set; }


        /// <summary>
        /// Green with "Up To Date" or red with "Refresh workspace" on the refresh button; before
        /// the template is applied only the value is kept, and OnApplyTemplate later forces it back
        /// to true.
        /// </summary>
        public bool IsUpToDate
        {
            get { return _isUpToDate; }
            set
            {
                _isUpToDate = value;

                if (_wspButton == null)
                {
                    return;
                }

                if (_isUpToDate)
                {
                    _wspButton.Foreground = System.Windows.Media.Brushes.MediumSeaGreen;
                    _wspButton.ToolTip = "Up To Date";
                }
                else
                {
                    _wspButton.Foreground = System.Windows.Media.Brushes.IndianRed;
                    _wspButton.ToolTip = "Refresh workspace";
                }
            }
        }

        /// <summary>
        /// An expert workspace shows the refresh button and hides the color button, and any other
        /// workspace gets the reverse, so only one of the two is visible at a time.
        /// </summary>
        public bool IsExpertWorkspace
        {
            get { return _isExpertWorkspace; }
            set
            {
                _isExpertWorkspace = value;

                if (_wspButton == null)
                {
                    return;
                }

                if (!_isExpertWorkspace)
                {
                    _wspButton.Visibility = System.Windows.Visibility.Collapsed;
                    _changeColorBtn.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    _wspButton.Visibility = System.Windows.Visibility.Visible;
                    _changeColorBtn.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Transparent collapses the strip to height 0, and any other color gives a 4-pixel strip.
        /// Colors.Transparent is ARGB 00FFFFFF, so a fully transparent black (00000000) is not
        /// equal to it and still gets height 4. The getter's cast throws if the background is not a
        /// SolidColorBrush.
        /// </summary>
        public Color TabBackground
        {
            get { return ((SolidColorBrush)_contentPanel.Background).Color; }
            set
            {
                _contentPanel.Background = new SolidColorBrush(value);

                GlobalHelper.Brightness(value);

                if (value == Colors.Transparent)
                {
                    _contentPanel.Height = 0;
                }
                else
                {
                    _contentPanel.Height = 4;
                }
            }
        }

        /// <summary>
        /// event indecates that user wants to close this tab
        /// </summary>
        public event RoutedEventHandler CloseTab
        {
            add { AddHandler(CloseTabEvent, value); }
            remove { RemoveHandler(CloseTabEvent, value); }
        }

        public event RoutedEventHandler RefreshWsp
        {
            add { AddHandler(RefreshWspEvent, value); }
            remove { RemoveHandler(RefreshWspEvent, value); }
        }

        public event RoutedEventHandler DragMouseMove
        {
            add { AddHandler(DragMouseMoveEvent, value); }
            remove { RemoveHandler(DragMouseMoveEvent, value); }
        }

        public ICommand HeaderDoubleClickCommand
        {
            get { return (ICommand)GetValue(HeaderDoubleClickCommandProperty); }
            set { SetValue(HeaderDoubleClickCommandProperty, value); }
        }

        public ICommand HeaderColorButtonClickCommand
        {
            get { return (ICommand)GetValue(HeaderColorButtonClickCommandProperty); }
            set { SetValue(HeaderColorButtonClickCommandProperty, value); }
        }

        public bool IsUnloaded
        {
            get { return (bool)this.GetValue(IsUnloadedProperty); }
            set { this.SetValue(IsUnloadedProperty, value); }
        }

        static CloseableTabItem()
        {
            // This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CloseableTabItem), new FrameworkPropertyMetadata(typeof(CloseableTabItem)));
        }

        /// <summary>
        /// Every instance gets a fresh Guid. AddedToUnload starts at DateTime.MaxValue, later than
        /// any real timestamp, until a caller sets it.
        /// </summary>
        public CloseableTabItem()
        {
            this.ID = Guid.NewGuid();
            this.AddedToUnload = DateTime.MaxValue;
        }

        /// <summary>
        /// The template must supply PART_Close, PART_ExpertWsp, PART_SelectColor, ColoredBorder,
        /// Content and a Border named Bd. A missing part makes the next member access throw
        /// NullReferenceException, and a Bd of another type throws InvalidCastException.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _closeButton = this.GetTemplateChild("PART_Close") as Button;
            _closeButton.Click += closeButton_Click;
            _closeButtonIconPath = _closeButton.Content as Path;

            _wspButton = this.GetTemplateChild("PART_ExpertWsp") as Button;
            _wspButton.Click += WspButton_Click;

            _changeColorBtn = this.GetTemplateChild("PART_SelectColor") as Button;
            _changeColorBtn.Click += ChangeCollorButton_Click;

            // Applies an IsExpertWorkspace value set before the template existed. Only Collapsed
            // is set here, so the visible button keeps whatever visibility the template gives it.
            if (!IsExpertWorkspace)
            {
                _wspButton.Visibility = Visibility.Collapsed;
            }

            if (IsExpertWorkspace)
            {
                _changeColorBtn.Visibility = Visibility.Collapsed;
            }

            _contentPanel = this.GetTemplateChild("ColoredBorder") as Border;

            _contentPresenter = this.GetTemplateChild("Content") as ContentPresenter;
            _contentPresenter.PreviewMouseMove += new MouseEventHandler(ContentOnPreviewMouseMove);
            _contentPresenter.Drop += content_Drop;

            // Looked up in the colored border's own resources, so either field is null when that
            // key is absent.
            _darkChangeColorImage = _contentPanel.Resources["DarkChangeColorImage"] as Image;
            _lightChangeColorImage = _contentPanel.Resources["LightChangeColorImage"] as Image;

            ((Border)GetTemplateChild("Bd")).MouseLeftButtonDown += BorderOnMouseLeftButtonDown;

            // Runs each time the template is applied, which paints the refresh button green and
            // discards any IsUpToDate value set earlier.
            this.IsUpToDate = true;
        }

        private void ChangeCollorButton_Click(object sender, RoutedEventArgs e)
        {
            if (HeaderColorButtonClickCommand != null)
            {
                HeaderColorButtonClickCommand.Execute(this);
            }
        }

        private void content_Drop(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Only a click count of exactly 2 runs the command, so single clicks and a third rapid
        /// click (count 3) are ignored.
        /// </summary>
        private void BorderOnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2)
            {
                return;
            }

            if (this.HeaderDoubleClickCommand != null)
            {
                this.HeaderDoubleClickCommand.Execute(this);
            }
        }

        private void ContentOnPreviewMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            // Fires on every preview mouse move over the content, with no mouse-button or distance
            // check, so handlers must decide for themselves whether a drag has started.
            RaiseEvent(new RoutedEventArgs(DragMouseMoveEvent, this));
        }

        /// <summary>
        /// event that user is ready to close tabitem
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // The tab is passed as the source, so a handler higher up knows which item to close.
            this.RaiseEvent(new RoutedEventArgs(CloseTabEvent, this));
        }

        private void WspButton_Click(object sender, RoutedEventArgs e)
        {
            // The tab is passed as the source, so the handler knows which workspace to refresh.
            this.RaiseEvent(new RoutedEventArgs(RefreshWspEvent, this));
        }
    }
}
