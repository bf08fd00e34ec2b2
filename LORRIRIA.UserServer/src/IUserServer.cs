/*
 * Declares the contract for a user-server session: login and logout, account and email management,
 * expert workspaces and cloud items, plus notifications raised as events. Login is synchronous and
 * returns a LoginResult, while most other operations return tasks that callers await or, as
 * CloudItemsManager does, wait on with a timeout. Lists held by the server are exposed as
 * ObservableCollection, so changes to them raise CollectionChanged events.
 */
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.CloudEntities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LORRIRIA.UserServer
{
    public interface IUserServer
    {
        event EventHandler Connected;
        event EventHandler<DisconnectedEventArgs> Disconnected;
        event EventHandler<MessageEventArgs> Message;
        event EventHandler<MessageEventArgs> ErrorMessage;
        event EventHandler<PasswordChangedEventArgs> PasswordChanged;
        event EventHandler<ExpertWorkspacesEventArgs> WorkspaceUpdated;
        event EventHandler<BrokerJournalEventArgs> JournalEvent;
        ObservableCollection<Downloads> Downloads { get; }
        ObservableCollection<ExpertWorkspace> ExpertWorkspaces { get; }
        ObservableCollection<CloudDescriptor> CloudDescriptors { get; } 
        ObservableCollection<UserAdditionalEmail> Emails { get; }
        string UserEmail { get; }
        string UserName { get; }
        bool IsExpertUser { get; }
        /// <summary>
        /// kick is optional and defaults to false; what it does is decided by the implementing
        /// class.
        /// </summary>
        LoginResult Login(string host, string user, string password, string version, bool kick = false);
        void Logout();
        Task<TaskResult> RestorePassword(string host, string login);
        Task<TaskResult> ChangePassword(string host, string oldPassword, string newPassword);
        Task<TaskResult> AddEmail(string email);
        Task<TaskResult> RemoveEmail(string email);
        Task<TaskResult> VerifyEmail(string email, string code);
        Task<TaskResult> SendVerificationCodeAgain(string email);
        Task<TaskResult> UploadExpertWorkspace(string buffer, ExpertWorkspace description);
        Task<TaskResult> RemoveExpertWorkspace(ExpertWorkspace description);
        /// <summary>
        /// Overloaded: passing one workspace yields a single string, while passing a list yields a
        /// dictionary from string to string.
        /// </summary>
        Task<string> DownloadExpertWorkspace(ExpertWorkspace description);
        Task<Dictionary<string, string>> DownloadExpertWorkspace(List<ExpertWorkspace> description);
        Task<TaskResult> UpdateExpertWorkspacesListRequest();
        Task<TaskResult> UploadCloudItem(CloudDescriptor descriptor);
        Task<TaskResult> RemoveCloudItem(CloudDescriptor descriptor);
        Task<TaskResult> RenameCloudItem(CloudDescriptor descriptor);
        Task<TaskResult> UpdateCloudItemsList(CloudDescriptor descriptor);
        Task<string> DownloadCloudItem(CloudDescriptor descriptor);
        /// <summary>
        /// These calls are synchronous, and the two that return bool report their outcome directly
        /// rather than through a task.
        /// </summary>
        bool UpdateDownloadListRequest();
        void UpdateLastAlertSentDate();
        void UpdateLastDownloadDate();
        void UpdateLastMessagesReadDate();
        void SendHardBit();
        bool CheckAndRestoreConnection();
    }

    /// <summary>
    /// Lists three disconnect cases; no member of this interface takes or returns this enum
    /// directly.
    /// </summary>
    public enum DisconnectReason
    {
        Logout,
        ConnectionLost,
        ForceDisconnect
    };
}
