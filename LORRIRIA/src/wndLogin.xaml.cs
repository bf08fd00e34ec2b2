/*
 * Shows a login dialog that hosts a login control supplied by a connector, remembers the
 * additional-feed checkbox in application settings and runs a two-step login on a thread-pool
 * thread. Connectors are attached either directly by the public constructor or, with the protected
 * constructor, from the first IConnector that arrives as DataContext. LoginAsync reads Connector,
 * so a connector must be attached before the login button is used. Clicking login runs LoginMain
 * and then LoginAdditional with its result. A callback then returns to the UI thread to show an
 * error or set DialogResult to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

using LORRIRIA.Interfaces;

namespace LORRIRIA
{
    /// <summary>
    /// The login window.
    /// </summary>
    [Obsolete]
    public partial class wndLogin : Window
    {
        /// <summary>
        /// Main connector: it supplies the hosted login control, the name label and the first login
        /// step; it is null until AttachConnectors runs.
        /// </summary>
        public IConnector Connector { get; private set; }
        /// <summary>
        /// Used for the second step, which receives the string returned by the main login.
        /// </summary>
        public IConnector AdditionalConnector { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connector">The custom connector which provides the login control.</param>
        public wndLogin(IConnector connector, IConnector additionalConnector)
        {
            InitializeComponent();

            // Runs after InitializeComponent because AttachConnectors uses the named XAML elements
            // lblName, MainGrid and cbxAdditionalDataFeed.
            AttachConnectors(connector, additionalConnector);
        }

        /// <summary>
        /// Constructor of a view whose connector comes as its DataContext (LoginView): that
        /// connector is both the main and the additional one.
        /// </summary>
        protected wndLogin()
        {
            InitializeComponent();

            // Connectors are wired later, when a DataContext is assigned.
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var connector = e.NewValue as IConnector;
            // Ignores a context that is not a connector and any change after the first attach, so
            // the login control is added to MainGrid only once.
            if (connector == null || Connector != null)
                return;

            AttachConnectors(connector, connector);
        }

        private void AttachConnectors(IConnector connector, IConnector additionalConnector)
        {
            Connector = connector;
            AdditionalConnector = additionalConnector;

            // The connector's control goes into row 1 of MainGrid, centred with a margin of 5.
            UserControl control = Connector.GetLoginControl();
            control.HorizontalAlignment = HorizontalAlignment.Center;
            control.Margin = new Thickness(5);

            this.lblName.Content = Connector.Name;

            Grid.SetRow(control, 1);
            this.MainGrid.Children.Add(control);

            // Restores the checkbox state saved by the last login attempt.
            cbxAdditionalDataFeed.IsChecked = Properties.Settings.Default.UseAdditionalFeed;
        }

        private void BtnLogin_OnClick(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until the callback re-enables it, so a second login cannot
            // start while one is pending.
            this.btnLogin.IsEnabled = false;
            this.pnlConnecting.Visibility = Visibility.Visible;

            // The choice is saved before the login runs, so it persists even when the login fails;
            // a null (indeterminate) IsChecked is stored as false.
            Properties.Settings.Default.UseAdditionalFeed = cbxAdditionalDataFeed.IsChecked == true;
            Properties.Settings.Default.Save();

            // The callback receives an empty string on success, or the message to show otherwise.
            this.LoginAsync(delegate(string o)
                                {
                                    // Cross-threading call.
                                    if (!Dispatcher.CheckAccess())
                                    {
                                        // LoginAsync calls back on a pool thread, so the UI
                                        // updates are posted to the Dispatcher; the else branch
                                        // does the same work when the callback is already on the
                                        // UI thread.
                                        Dispatcher.BeginInvoke((Action)(() =>
                                                                        {
                                                                            this.pnlConnecting.Visibility =
                                                                                Visibility.Hidden;
                                                                            this.btnLogin.IsEnabled = true;

                                                                            if (!string.IsNullOrEmpty(o))
                                                                            {
                                                                                MessageBox.Show(o);
                                                                            }
                                                                            else
                                                                            {
                                                                                // Setting DialogResult closes a window opened with
                                                                                // ShowDialog and reports success to the caller.
                                                                                this.DialogResult = true;
                                                                            }
                                                                        }));
                                    }
                                    else
                                    {
                                        this.pnlConnecting.Visibility = Visibility.Hidden;
                                        this.btnLogin.IsEnabled = true;

                                        if (!string.IsNullOrEmpty(o))
                                        {
                                            MessageBox.Show(o);
                                        }
                                        else
                                        {
                                            this.DialogResult = true;
                                        }
                                    }
                                });
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.pnlConnecting.Visibility = Visibility.Hidden;

            // False closes the dialog as cancelled.
            this.DialogResult = false;
        }

        /// <summary>
        /// Login to the server on a separate thread.
        /// </summary>
        /// <param name="callbackFunc">A delegate that is to be called after the login result is processed.
        /// </param>
        private void LoginAsync(Action<string> callbackFunc)
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                // Only string.Empty counts as a failed main login here; any other value goes on to
                // LoginAdditional.
                string result = Connector.LoginMain();

                bool loginResult = false;

                if ( result != string.Empty )
                {
                    loginResult = AdditionalConnector.LoginAdditional(result);
                }

                // A main-login failure takes precedence; loginResult is then still false, but the
                // additional connector's message is not used.
                if (result == string.Empty)
                {
                    callbackFunc("Logging to " + Connector.Name + " failed.\r\n\r\nPlease check your ID and Password.\r\nIf you continue to have problems contact Tech Support\r\nNorth America Support: 1-800-555-0100 \r\nInternational Support: 1-407-555-0199 ");
                }
                else if (!loginResult )
                {
                    callbackFunc(
                        "Logging to " + AdditionalConnector.Name + " failed.  Please check Id and Password");
                }
                else
                {
                    // An empty string tells the callback that both steps succeeded.
                    callbackFunc(string.Empty);
                }
            });
        }

        private void UseAdditionalFeed_Change(object sender, RoutedEventArgs e)
        {
            // IsChecked null (indeterminate) is treated like unchecked and collapses
            // additionalDataFeed.
            CheckBox cb = (sender as CheckBox);

            if(cb == null)
                return;

            if( cb.IsChecked != null && ( cb.IsChecked.Value ) )
            {
                additionalDataFeed.Visibility = Visibility.Visible;
            }
            else
            {
                additionalDataFeed.Visibility = Visibility.Collapsed;
            }
        }
    }
}
