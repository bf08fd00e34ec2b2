using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static LORRIRIA.Core;
using JetBrains.Annotations;
using LORRIRIA.MVVM;
using LORRIRIA.SettingsManagers;
using LORRIRIA.Windows;
using LORRIRIA.WebkitBrowser;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Interaction logic for wndNews.xaml
    /// </summary>
    public partial class wndNews : INotifyPropertyChanged
    {
        #region Fields


        /// <summary>
        /// Each tab header shows its tab's name with the item count in brackets.
        /// </summary>
        private string _allHeader;
        private string _unreadHeader;
        private string _staredHeader;
        private NewsSettingsManager.NewsItem _selectedMsg;
        private NewsSettingsManager.NewsItem _selectedUnread;
        private NewsSettingsManager.NewsItem _selectedStared;

        #endregion

        #region Properties

        /// <summary>
        /// Each header setter raises PropertyChanged only when the text changes, so SetHeaders can
        /// run after every edit without needless updates.
        /// </summary>
        public string AllHeader
        {
            get { return _allHeader; }
            set
            {
                if (value == _allHeader) return;
                _allHeader = value;
                OnPropertyChanged("AllHeader");
            }
        }

        public string UnreadHeader
        {
            get { return _unreadHeader; }
            set
            {
                if (value == _unreadHeader) return;
                _unreadHeader = value;
                OnPropertyChanged("UnreadHeader");
            }
        }

        public string StaredHeader
        {
            get { return _staredHeader; }
            set
            {
                if (value == _staredHeader) return;
                _staredHeader = value;
                OnPropertyChanged("StaredHeader");
            }
        }

        /// <summary>
        /// Holds the selected row of a tab's grid; that tab's Plain Text button is disabled while
        /// this is null.
        /// </summary>
        public NewsSettingsManager.NewsItem SelectedMsg
        {
            get { return _selectedMsg; }
            set
            {
                if (Equals(value, _selectedMsg)) return;
                _selectedMsg = value;
                OnPropertyChanged("SelectedMsg");
            }
        }

        public NewsSettingsManager.NewsItem SelectedUnread
        {
            get { return _selectedUnread; }
            set
            {
                if (Equals(value, _selectedUnread)) return;
                _selectedUnread = value;
                OnPropertyChanged("SelectedUnread");
            }
        }

        public NewsSettingsManager.NewsItem SelectedStared
        {
            get { return _selectedStared; }
            set
            {
                if (Equals(value, _selectedStared)) return;
                _selectedStared = value;
                OnPropertyChanged("SelectedStared");
            }
        }

        /// <summary>
        /// All three lists hold the same item objects, so a change to one item shows in every tab.
        /// </summary>
        public ObservableCollection<NewsSettingsManager.NewsItem> News { get; set; }
        public ObservableCollection<NewsSettingsManager.NewsItem> Unread { get; set; }
        public ObservableCollection<NewsSettingsManager.NewsItem> Stared { get; set; }
        public ICommand MakeStaredCommand { get; set; }
        public ICommand RemoveCommand { get; set; }
        public ICommand ShowPlainText { get; set; }
        public ICommand ShowPlainUnreadText { get; set; }
        public ICommand ShowPlainStaredText { get; set; }

        #endregion
        #region ctor

        public wndNews()
        {
           
            News = new ObservableCollection<NewsSettingsManager.NewsItem>();
            Unread = new ObservableCollection<NewsSettingsManager.NewsItem>();
            Stared = new ObservableCollection<NewsSettingsManager.NewsItem>();

            MakeStaredCommand = new DelegateCommand(MakeStaredExecute);
            RemoveCommand = new DelegateCommand(RemoveExecute);
            ShowPlainText = new DelegateCommand(ShowPlainTextExecute, o => SelectedMsg != null);
            ShowPlainUnreadText = new DelegateCommand(ShowPlainTextExecute, o => SelectedUnread != null);
            ShowPlainStaredText = new DelegateCommand(ShowPlainTextExecute, o => SelectedStared != null);

            // DataContext is set before InitializeComponent so the XAML bindings find this
            // window's properties as they are created.
            DataContext = this;

            InitializeComponent();

            // Inserting at index 0 reverses the manager's order: items A, B, C are listed as C, B,
            // A, so the last one stored comes first.
            foreach (var msg in GlobalCore.NewsManager.News)
            {
                News.Insert(0, msg);
                if (msg.IsUnread)
                {
                    Unread.Insert(0, msg);
                }
                if (msg.Stared)
                {
                    Stared.Insert(0, msg);
                }
            }
            // Opening the window clears the new-message flag, though each item keeps its own
            // unread state.
            GlobalCore.NewsManager.HasNewMassages = false;
            SetHeaders();
            // The server call runs on a pool thread so the window does not wait on the connection.
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
                                                              {
                                                                  GlobalCore.Connector.UpdateLastMessagesReadDate();
                                                              });

        }

        #endregion

        #region handlers
        /// <summary>
        /// Shared by the three Plain Text commands; the parameter is that tab's selected item. The
        /// item is marked read only after the modal viewer closes.
        /// </summary>
        private void ShowPlainTextExecute(object o)
        {
            var msg = o as NewsSettingsManager.NewsItem;
            if (msg == null) return;

            new wndViewNews(msg.PlainText, string.IsNullOrEmpty(msg.Subject) ? "NO SUBJECT" : msg.Subject) { Owner = this }.ShowDialog();
            if (msg.IsUnread)
            {
                Unread.Remove(msg);
                msg.IsUnread = false;
                SetHeaders();
            }
        }

        /// <summary>
        /// Only Yes removes; No, Cancel and closing the box keep the message. The item leaves the
        /// manager and every tab; removing it from a tab that lacks it does nothing.
        /// </summary>
        private void RemoveExecute(object o)
        {
            var msg = o as NewsSettingsManager.NewsItem;
            if (msg == null) return;

            if (MessageBox.Show(this, "Do you want to remove selected message?", "Question", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            GlobalCore.NewsManager.News.Remove(msg);
            Stared.Remove(msg);
            News.Remove(msg);
            Unread.Remove(msg);
            SetHeaders();
        }


        /// <summary>
        /// Runs after the check box has toggled and pushed the new value into Stared, so msg.Stared
        /// already holds the new state. Contains stops a second entry; a newly starred item goes to
        /// the bottom of the tab.
        /// </summary>
        private void MakeStaredExecute(object o)
        {
            var msg = o as NewsSettingsManager.NewsItem;
            if (msg == null) return;

            if (msg.Stared)
            {
                if (!Stared.Contains(msg))
                {
                    Stared.Add(msg);
                }
            }
            else
            {
                Stared.Remove(msg);
            }
            SetHeaders();
        }


        /// <summary>
        /// Example: 12 messages, 3 unread and 1 starred give "All News (12)", "Unread (3)" and
        /// "Starred (1)".
        /// </summary>
        private void SetHeaders()
        {
            AllHeader = string.Format("All News ({0})", News.Count);
            UnreadHeader = string.Format("Unread ({0})", Unread.Count);
            StaredHeader = string.Format("Starred ({0})", Stared.Count);
        }
        #endregion
        #region Events

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Attached to every row through the shared row style, so double-click behaves the same in
        /// all three tabs.
        /// </summary>
        private void DataGridRow_OnDoubleclick(object sender, MouseButtonEventArgs e)
        {
            var row = sender as DataGridRow;
            if (row == null) return;
            var msg = row.Item as NewsSettingsManager.NewsItem;
            if (msg == null) return;
            
            // If the styled viewer fails in any way, the user is told and the plain text is shown
            // instead.
            try
            {
                var win = new wndSimpleHTMLVisualizer(msg.Msg, string.IsNullOrEmpty(msg.Subject) ? "NO SUBJECT" : msg.Subject) {Owner = this};
                win.ShowDialog();
            }
            catch (Exception exc )
            {
                MessageBox.Show(this, "Failed to show styled message. " + exc.Message , "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                new wndViewNews(msg.PlainText, string.IsNullOrEmpty(msg.Subject) ? "NO SUBJECT" : msg.Subject) { Owner = this }.ShowDialog();
            }

            // The message counts as read whichever viewer showed it.
            if (msg.IsUnread)
            {
                Unread.Remove(msg);
                msg.IsUnread = false;
                SetHeaders();
            }

        }
    }
}
