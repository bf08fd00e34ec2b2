/*
 * Shows a popup window that lists ATS alerts newest first and plays a sound for each one. It hides
 * itself five seconds after the latest alert unless the user presses the mouse on it. Showing and
 * hiding go through the assigned PopupManager: Show and Hide set IsShown, which calls
 * Manager.ShowPopup or HidePopup. The alert collection is bound to the grid on Loaded. A close
 * request is cancelled unless IsClosing is set, so the window is normally hidden rather than
 * closed.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Timers;
using LORRIRIA.Classes;

namespace LORRIRIA
{
    /// <summary>
    /// Interaction logic for wndATSPopUp.xaml
    /// </summary>
    public partial class wndATSPopUp : IPopupWindow
    {
        #region Members

        /// <summary>
        /// Bound to dgvAlerts on Loaded and changed on the UI thread, with index 0 holding the
        /// newest alert; adding and clearing both lock it.
        /// </summary>
        private readonly ObservableCollection<ATSAlertViewModel> _alerts;

        private readonly Timer _timer;

        #endregion

        #region Constructors

        public wndATSPopUp()
        {
            InitializeComponent();
            _alerts = new ObservableCollection<ATSAlertViewModel>();
            // System.Timers.Timer raises Elapsed on a pool thread, which is why TimerOnElapsed
            // checks for dispatcher access; the interval is 5000 ms.
            _timer = new Timer() { Interval = 5000 };
            _timer.Elapsed += TimerOnElapsed;
        }

        #endregion

        #region Methods

        void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            if( !Dispatcher.CheckAccess() )
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Visibility is checked again on the UI thread, where it can be read reliably.
                    if( IsVisible )
                    {
                        Hide();
                    }
                }));
                return;
            }

            if( IsVisible )
            {
                Hide();
            }
        }

        public void AddNewAlert(ATSAlertViewModel alert)
        {
            lock ( _alerts )
            {
                // Stopping and then starting restarts the countdown, so the popup hides 5 seconds
                // after the most recent alert rather than the first one.
                _timer.Stop();
                if( !Dispatcher.CheckAccess() )
                {
                    // From another thread, the insert into the bound collection is posted to the
                    // Dispatcher, so the lock covers only the posting and not the insert itself.
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        PlaySound();
                        _alerts.Insert(0, alert); // display newer alert always
                    }));
                }
                else
                {
                    _alerts.Insert(0, alert); // display newer alert always
                    PlaySound();
                }
                _timer.Start();
            }
        }

        private void PlaySound()
        {
            // The path is resolved against the current working directory, and Play returns without
            // waiting for the sound to finish.
            System.Media.SoundPlayer player = new System.Media.SoundPlayer(System.IO.Path.GetFullPath("notify.wav"));
            player.Play();
        }


        #region Events

        private void WndAlertPopUp_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            dgvAlerts.ItemsSource = _alerts;
        }

        private void WndAlertPopUp_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Records that the user dragged the popup before starting the drag.
            IsMoved = true;
            DragMove();
        }

        private void ButtonBase_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Hide();
        }

        private void MenuItem_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
           lock (_alerts)
            {
                _alerts.Clear();
           }
        }

        #endregion

        #endregion

        private void WndATSPopUp_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any mouse press stops the auto-hide, so the popup stays until it is hidden or a new
            // alert restarts the timer.
            _timer.Stop();
        }

        #region IPopupWindow

        public bool IsShown
        {
            get
            {
                return this.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                // if current state is on, do nothing
                if( ( this.Visibility == System.Windows.Visibility.Visible ) == value )
                    return;
                else if( value == true )
                {
                    // Manager must be assigned before Show or Hide changes the state, because the
                    // actual showing and hiding is delegated to it.
                    Manager.ShowPopup(this);
                }
                else
                {
                    Manager.HidePopup(this);
                }
            }
        }

        public PopupManager Manager { get; set; }

        public bool IsMoved { get; set; }

        public bool IsClosing { get; set; }

        /// <summary>
        /// These methods hide Window.Show and Window.Hide, so calls made through a Window-typed
        /// reference bypass the manager.
        /// </summary>
        public void Show()
        {
            IsShown = true;
        }

        public void Hide()
        {
            IsShown = false;
        }


        #endregion

        private void WndATSPopUp_OnClosing(object sender, CancelEventArgs e)
        {
            if( IsClosing )
                return;

            // Cancels the close unless IsClosing has been set, so the window instance stays
            // available for reuse.
            e.Cancel = true;
        } 
    }
}
