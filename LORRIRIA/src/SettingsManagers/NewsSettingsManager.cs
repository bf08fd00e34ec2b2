using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using LORRIRIA.Helper;
using NLog;

namespace LORRIRIA.SettingsManagers
{
    /// <summary>
    /// The messages the account server sends the user, and how the program announces them.
    /// </summary>
    public static class NewsSettingsManager
    {
        /// <summary>
        /// Keeps the received messages and the two messaging switches in one XML file in the
        /// settings folder.
        /// </summary>
        public class NewsManager : ISettingsManager, INotifyPropertyChanged
        {
            /// <summary>
            /// Logger для программы
            /// </summary>
            private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

            /// <summary>
            /// Файл для настроек
            /// </summary>
            private const String NewsFileName = @"News.set";

            /// <summary>
            /// Полное имя файла с настройками
            /// </summary>
            private readonly String _settingsFullFileName;

            private bool _hasNewMassages;
            private bool _checkNews;
            private bool _notifyNewMessage;

            public event PropertyChangedEventHandler PropertyChanged;

            public ObservableCollection<NewsItem> News { get; private set; }

            /// <summary>
            /// Set by a new message, cleared when the user opens the messages.
            /// </summary>
            public bool HasNewMassages
            {
                get { return _hasNewMassages; }
                set
                {
                    if (value == _hasNewMassages) return;
                    _hasNewMassages = value;
                    OnPropertyChanged("HasNewMassages");
                }
            }

            /// <summary>
            /// Whether the charts show the messages at all.
            /// </summary>
            public bool CheckNews
            {
                get { return _checkNews; }
                set
                {
                    if (value == _checkNews) return;
                    _checkNews = value;
                    OnPropertyChanged("CheckNews");
                }
            }

            /// <summary>
            /// Whether a new message is announced.
            /// </summary>
            public bool NotifyNewMessage
            {
                get { return _notifyNewMessage; }
                set
                {
                    if (value == _notifyNewMessage) return;
                    _notifyNewMessage = value;
                    OnPropertyChanged("NotifyNewMessage");
                }
            }

            /// <summary>
            /// Базовый контсруктор для "Менеджера" настроек
            /// </summary>
            /// <param name="core">The program's core; nothing reads it.</param>
            /// <param name="settings">Путь к папке с настроками приложения</param>
            public NewsManager(Core core, String settings)
            {
                _settingsFullFileName = Path.Combine(settings, NewsFileName);
                News = new ObservableCollection<NewsItem>();
                _checkNews = true;
                _notifyNewMessage = true;
            }

            /// <summary>
            /// Adds an unread message at the end and marks that there is a new one.
            /// </summary>
            public void AddNews(string message, string subject, string plainText)
            {
                News.Add(new NewsItem { Msg = message, Subject = subject, PlainText = plainText, IsUnread = true });
                HasNewMassages = true;
            }

            /// <summary>
            /// Загрузка настроек с диска
            /// </summary>
            public void LoadSettings()
            {
                NewsSaveState state = null;
                if (File.Exists(_settingsFullFileName))
                {
                    try
                    {
                        state = SerializerHelper.XmlDeserialize<NewsSaveState>(File.ReadAllText(_settingsFullFileName));
                    }
                    catch (Exception e)
                    {
                        Logger.ErrorException(null, e);
                    }
                }
                if (state == null)
                    state = new NewsSaveState();

                News.Clear();
                foreach (var item in state.News)
                    News.Add(item);
                HasNewMassages = state.HasNewMassages;
                CheckNews = state.CheckNews;
                NotifyNewMessage = state.NotifyNewMessage;
            }

            /// <summary>
            /// Сохранение настроек на диск
            /// </summary>
            public void SaveSettings()
            {
                var state = new NewsSaveState
                {
                    News = News.ToList(),
                    HasNewMassages = HasNewMassages,
                    CheckNews = CheckNews,
                    NotifyNewMessage = NotifyNewMessage
                };
                try
                {
                    File.WriteAllText(_settingsFullFileName, SerializerHelper.XmlSerialize(state));
                }
                catch (Exception e)
                {
                    Logger.ErrorException(null, e);
                }
            }

            private void OnPropertyChanged(string propertyName)
            {
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// One message: Msg is its full text as sent, PlainText the same without markup.
        /// </summary>
        [Serializable]
        public class NewsItem
        {
            public string Msg { get; set; }

            public string Subject { get; set; }

            public string PlainText { get; set; }

            public bool IsUnread { get; set; }

            public bool Stared { get; set; }
        }

        /// <summary>
        /// Serialized form of the messages; both switches default to on when no file exists.
        /// </summary>
        [Serializable]
        public class NewsSaveState
        {
            public List<NewsItem> News { get; set; }

            public bool HasNewMassages { get; set; }

            public bool CheckNews { get; set; }

            public bool NotifyNewMessage { get; set; }

            public NewsSaveState()
            {
                News = new List<NewsItem>();
                CheckNews = true;
                NotifyNewMessage = true;
            }
        }
    }
}
