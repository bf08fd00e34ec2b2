/*
 * Shows a notification window with a message, plays an alert sound if the sound file exists, and
 * closes itself after ten seconds. The timer is created on the window's dispatcher in the
 * constructor and started on Loaded. The timer's Callback stops it and closes the window.
 */
using System;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Threading;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Interaction logic for wndNewMessage.xaml
    /// </summary>
    public partial class wndNewMessage
    {
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// Relative path, so File.Exists and SoundPlayer resolve it against the current working
        /// directory.
        /// </summary>
        private const string SoundFile = "Alerts\\Alert8.wav";

        public String Message
        {
            get { return TBMessage.Text; }
            set { TBMessage.Text = value; }
        }

        public wndNewMessage()
        {
            InitializeComponent();

            _timer = new DispatcherTimer(TimeSpan.FromSeconds(10), DispatcherPriority.Normal, Callback, Dispatcher);
        }

        private void WndNewMessage_OnLoaded(object sender, RoutedEventArgs e)
        {
            _timer.Start();

            if (File.Exists(SoundFile))
            {
                using (SoundPlayer snd = new SoundPlayer(SoundFile))
                {
                    snd.Play();
                }
            }
        }

        private void Callback(object sender, EventArgs eventArgs)
        {
            // The timer is stopped first so it does not fire again on the closed window.
            _timer.Stop();
            Close();
        }
    }
}
