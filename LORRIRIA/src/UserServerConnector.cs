using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using LORRIRIA.Interfaces;
using LORRIRIA.UserServer;

namespace LORRIRIA
{
    /// <summary>
    /// The program's side of the account-server session. Every member hands on to the user server
    /// given to the constructor, which keeps the session; GetDownloads is the one name of its own.
    /// </summary>
    public class UserServerConnector
    {
        private readonly IUserServer _server;

        public UserServerConnector(IUserServer server)
        {
            _server = server;
        }

        public event EventHandler<MessageEventArgs> Message
        {
            add { _server.Message += value; }
            remove { _server.Message -= value; }
        }

        public event EventHandler<MessageEventArgs> ErrorMessage
        {
            add { _server.ErrorMessage += value; }
            remove { _server.ErrorMessage -= value; }
        }

        public event EventHandler<DisconnectedEventArgs> Disconnected
        {
            add { _server.Disconnected += value; }
            remove { _server.Disconnected -= value; }
        }

        public event EventHandler<BrokerJournalEventArgs> JournalEvent
        {
            add { _server.JournalEvent += value; }
            remove { _server.JournalEvent -= value; }
        }

        public string UserName
        {
            get { return _server.UserName; }
        }

        public string UserEmail
        {
            get { return _server.UserEmail; }
        }

        /// <summary>
        /// Read anew each time: a login replaces the server's collection.
        /// </summary>
        public ObservableCollection<UserAdditionalEmail> Emails
        {
            get { return _server.Emails; }
        }

        public ObservableCollection<Downloads> Downloads
        {
            get { return _server.Downloads; }
        }

        /// <summary>
        /// Throws LoginException with the server's reason when the login is refused.
        /// </summary>
        public LoginResult Login(string host, string user, string password, string version, bool kick = false)
        {
            return _server.Login(host, user, password, version, kick);
        }

        public void Logout()
        {
            _server.Logout();
        }

        public Task<TaskResult> RestorePassword(string host, string login)
        {
            return _server.RestorePassword(host, login);
        }

        public Task<TaskResult> ChangePassword(string host, string oldPassword, string newPassword)
        {
            return _server.ChangePassword(host, oldPassword, newPassword);
        }

        public Task<TaskResult> AddEmail(string email)
        {
            return _server.AddEmail(email);
        }

        public Task<TaskResult> RemoveEmail(string email)
        {
            return _server.RemoveEmail(email);
        }

        public Task<TaskResult> VerifyEmail(string email, string code)
        {
            return _server.VerifyEmail(email, code);
        }

        public Task<TaskResult> SendVerificationCodeAgain(string email)
        {
            return _server.SendVerificationCodeAgain(email);
        }

        public void UpdateLastMessagesReadDate()
        {
            _server.UpdateLastMessagesReadDate();
        }

        /// <summary>
        /// Asks the server for the user's downloads list; false when no answer came.
        /// </summary>
        public bool GetDownloads()
        {
            return _server.UpdateDownloadListRequest();
        }
    }
}
