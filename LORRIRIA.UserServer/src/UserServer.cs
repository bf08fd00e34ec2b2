/*
 * Keeps one WebSocket connection to a user server and turns its JSON message exchange into
 * blocking login calls, task-returning requests and .NET events. Outgoing calls serialize a
 * request object and send it. A single receive handler reads the message type, then completes the
 * matching TaskCompletionSource field, wakes a waiting AutoResetEvent or raises an event for
 * pushed notifications. Login has to succeed first, because it stores the host, plain password and
 * version that CheckAndRestoreConnection later uses to reopen the socket and log in again, with
 * Kick set, before most requests are sent. A 30-second timer sends an empty open-positions update
 * while the socket is marked open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using JetBrains.Annotations;
using LORRIRIA.Interfaces.CloudEntities;
using LORRIRIA.UserServer.Classes;
using LORRIRIA.UserServer.Income;
using LORRIRIA.UserServer.Outcome;
using LORRIRIA.UserServer.Outcome.AccountHistory;
using LORRIRIA.UserServer.Properties;

using NLog;

using WebSocket4Net;

namespace LORRIRIA.UserServer
{
    /// <summary>
    /// The user server.
    /// </summary>
    public class UserServer : IUserServer
    {
        #region Constants

        /// <summary>
        /// The auto update check.
        /// </summary>
        private const int SkipAutoUpdateCheck = 1002199;

        #endregion

        #region Fields

        /// <summary>
        /// The restore password.
        /// </summary>
        private TaskCompletionSource<TaskResult> _restorePassword;

        /// <summary>
        /// The change password.
        /// </summary>
        private TaskCompletionSource<TaskResult> _changePassword;

        /// <summary>
        /// The add email.
        /// </summary>
        private TaskCompletionSource<TaskResult> _addEmail;

        /// <summary>
        /// The remove email.
        /// </summary>
        private TaskCompletionSource<TaskResult> _removeEmail;

        /// <summary>
        /// The verify email.
        /// </summary>
        private TaskCompletionSource<TaskResult> _verifyEmail;

        /// <summary>
        /// The send verification again.
        /// </summary>
        private TaskCompletionSource<TaskResult> _sendVerificationAgain;

        /// <summary>
        /// The expert workspace add.
        /// </summary>
        private TaskCompletionSource<TaskResult> _expertWorkspaceAdd;

        /// <summary>
        /// The expert workspace remove.
        /// </summary>
        private TaskCompletionSource<TaskResult> _expertWorkspaceRemove;

        /// <summary>
        /// The expert workspace get list.
        /// </summary>
        private TaskCompletionSource<TaskResult> _expertWorkspaceGetList;

        /// <summary>
        /// The expert workspace download.
        /// </summary>
        private TaskCompletionSource<string> _expertWorkspaceDownload;

        /// <summary>
        /// The expert workspaces download.
        /// </summary>
        private TaskCompletionSource<Dictionary<string, string>> _expertWorkspacesDownload;

        /// <summary>
        /// The cloud item add.
        /// </summary>
        private TaskCompletionSource<TaskResult> _cloudItemAdd;

        /// <summary>
        /// The cloud item remove.
        /// </summary>
        private TaskCompletionSource<TaskResult> _cloudItemRemove;

        /// <summary>
        /// The cloud item get list.
        /// </summary>
        private TaskCompletionSource<TaskResult> _cloudItemGetList;

        /// <summary>
        /// The cloud item rename.
        /// </summary>
        private TaskCompletionSource<TaskResult> _cloudItemRename;

        /// <summary>
        /// The cloud item download.
        /// </summary>
        private TaskCompletionSource<string> _cloudItemDownload;

        /// <summary>
        /// The login routine.
        /// </summary>
        private LoginRoutine _loginRoutine;

        /// <summary>
        /// The try login routine.
        /// </summary>
        private TryLoginRoutine _tryLoginRoutine;

        /// <summary>
        /// The open connection ar.
        /// </summary>
        private AutoResetEvent _openConnectionAR;

        /// <summary>
        /// The downloads event.
        /// </summary>
        private AutoResetEvent _downloadsEvent;

        /// <summary>
        /// The _last host.
        /// </summary>
        private string _lastHost;

        /// <summary>
        /// The _password.
        /// </summary>
        private string _password;

        /// <summary>
        /// The _version.
        /// </summary>
        private string _version;

        /// <summary>
        /// The _can send.
        /// </summary>
        private bool _canSend;

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The client.
        /// </summary>
        private WebSocket _client;

        /// <summary>
        /// The last disconnect reason.
        /// </summary>
        private DisconnectReason? _lastDisconnectReason;

        #endregion

        /// <summary>
        /// The connected.
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// The disconnected.
        /// </summary>
        public event EventHandler<DisconnectedEventArgs> Disconnected;

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        [CanBeNull]
        public event EventHandler<MessageEventArgs> Message;

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [CanBeNull]
        public event EventHandler<MessageEventArgs> ErrorMessage;

        /// <summary>
        /// Gets or sets the password changed.
        /// </summary>
        [CanBeNull]
        public event EventHandler<PasswordChangedEventArgs> PasswordChanged;

        /// <summary>
        /// Gets or sets the WorkspaceUpdated.
        /// </summary>
        [CanBeNull]
        public event EventHandler<ExpertWorkspacesEventArgs> WorkspaceUpdated;

        /// <summary>
        /// The JournalEvent.
        /// </summary>
        [CanBeNull]
        public event EventHandler<BrokerJournalEventArgs> JournalEvent;

        /// <summary>
        /// Gets  UserEmail.
        /// </summary>
        public string UserEmail { get; private set; }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Gets a value indicating whether is export user.
        /// </summary>
        public bool IsExpertUser { get; private set; }

        /// <summary>
        /// Gets the downloads.
        /// </summary>
        public ObservableCollection<Downloads> Downloads { get; private set; }

        /// <summary>
        /// Gets the expert Workspaces.
        /// </summary>
        public ObservableCollection<ExpertWorkspace> ExpertWorkspaces { get; private set; }

        /// <summary>
        /// Gets the saved Workspaces.
        /// </summary>
        public ObservableCollection<CloudDescriptor> CloudDescriptors { get; private set; }

        /// <summary>
        /// Gets the emails.
        /// </summary>
        public ObservableCollection<UserAdditionalEmail> Emails { get; private set; }

        /// <summary>
        /// The _unix time.
        /// </summary>
        private readonly DateTime _unixTime = new DateTime(1970, 1, 1);

        /// <summary>
        /// Initializes a new instance of the <see cref="UserServer"/> class.
        /// </summary>
        public UserServer()
        {
            // Downloads is later cleared and refilled in place, while Emails, CloudDescriptors and
            // ExpertWorkspaces are replaced by new instances when their data arrives, so only
            // Downloads keeps the instance created here.
            Downloads = new ObservableCollection<Downloads>();
            Emails = new ObservableCollection<UserAdditionalEmail>();
            CloudDescriptors = new ObservableCollection<CloudDescriptor>();
            ExpertWorkspaces = new ObservableCollection<ExpertWorkspace>();

            // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by default,
            // so TOnElapsed runs every 30 seconds for the life of the timer, whether or not anyone
            // has logged in.
            var send = new System.Timers.Timer(TimeSpan.FromSeconds(30).TotalMilliseconds);
            send.Elapsed += TOnElapsed;
            send.Start();
        }

        /// <summary>
        /// The on elapsed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="elapsedEventArgs">
        /// The elapsed event args.
        /// </param>
        private void TOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // SendHardBit checks _canSend itself, so a tick before the first connection or after a
            // close sends nothing.
            this.SendHardBit();
        }

        /// <summary>
        /// The login.
        /// </summary>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <param name="user">
        /// The user.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="version">
        /// The version.
        /// </param>
        /// <param name="kick">
        /// The kick.
        /// </param>
        /// <returns>
        /// The <see cref="LoginResult"/>.
        /// </returns>
        /// <exception cref="LoginException">
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        public LoginResult Login(string host, string user, string password, string version, bool kick = false)
        {
            // Each argument is checked before any network work starts. Only null is rejected; an
            // empty host, user or password passes these checks.
            if (host == null)
            {
                throw new ArgumentNullException("host");
            }

            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            // Closes and detaches any previous socket and creates fresh open and downloads events,
            // so a signal left over from an earlier connection cannot satisfy the waits below.
            CreateClient(host);

            // New routine objects mean a response that belonged to an earlier attempt cannot be
            // read as the answer to this one; the receive handler always writes into whichever
            // instances these fields hold at that moment.
            _loginRoutine = new LoginRoutine();
            _tryLoginRoutine = new TryLoginRoutine();

            // Open returns at once; the connection completes on a library thread, and
            // ClientOnOpened then sets _openConnectionAR and _canSend.
            _client.Open();

            // The calling thread blocks for up to 30 seconds; if the socket has not opened by
            // then, Login fails with a LoginException carrying "Timeout".
            if (!_openConnectionAR.WaitOne(TimeSpan.FromSeconds(30)))
            {
                throw new LoginException("Timeout");
            }

            LoginRequest loginRequest;
            LoginResponse loginResponse;

            // Without kick, a try-login probe checks the credentials first and may report that
            // confirmation is needed. With kick set, the probe is skipped and the full login goes
            // out directly with Kick true.
            if (!kick)
            {
                // Only the SHA-256 hash of the password goes on the wire, both here and in the
                // full login request.
                var tryLoginRequest = new TryLoginRequest
                {
                    Login = user,
                    Password = SecurityHelper.HashSHA256(password)
                };

                _client.Send(JsonSerializeHelper.Serialize(tryLoginRequest));

                // The probe and the full login each get 10 seconds for the server to answer before
                // a timeout LoginException is thrown.
                if (!_tryLoginRoutine.LoginResponseResetEvent.WaitOne(TimeSpan.FromSeconds(10)))
                {
                    throw new LoginException("Timeout");
                }

                // A null response means the routine was signalled with no usable data in it, and
                // this is treated as a failed login.
                if (_tryLoginRoutine.Response == null)
                {
                    throw new LoginException("Empty login response");
                }
                
                var response = _tryLoginRoutine.Response;

                // Unverified credentials end the login here, and the later request is never sent.
                if (!response.Verified)
                {
                    throw new LoginException("The user name or password is incorrect");
                }

                // The returned result carries only NeedKickUser, with no feeds, groups or dates.
                // The socket stays open, and a second Login call with kick true skips this probe
                // and sends Kick.
                if (response.NeedConfirmation)
                {
                    return new LoginResult { NeedKickUser = true };
                }
            }

            // The full login carries the client version, and Kick tells the server whether the
            // caller asked to override the session.
            loginRequest = new LoginRequest
            {
                Login = user,
                Password = SecurityHelper.HashSHA256(password),
                Version = version,
                Kick = kick
            };
            // UserName is assigned before the reply is checked, so it keeps the new value even if
            // this login later throws.
            UserName = user;
            _client.Send(JsonSerializeHelper.Serialize(loginRequest));

            // Both this Login and CheckAndRestoreConnection wait on the same _loginRoutine event,
            // which the receive handler sets whenever a LoginResponse arrives.
            if (!_loginRoutine.LoginResponseResetEvent.WaitOne(TimeSpan.FromSeconds(10)))
            {
                throw new LoginException("Timeout");
            }

            // A null Response after the event fired is treated as a failed login, exactly as in
            // the probe step.
            if (_loginRoutine.Response == null)
            {
                throw new LoginException("Empty login response");
            }

            loginResponse = _loginRoutine.Response;

            // Verification is checked before the dates, so bad credentials are reported even for
            // an account outside its valid period.
            if (!loginResponse.Verified)
            {
                throw new LoginException("The user name or password is incorrect");
            }

            // StartDate and EndDate are milliseconds since the Unix epoch in UTC. For example,
            // 86,400,000 becomes 1970-01-02 00:00 UTC.
            DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            start = start.AddMilliseconds(loginResponse.StartDate);
            var startDate = new DateTime(start.Ticks, DateTimeKind.Utc);

            // This epoch has an unspecified kind, but re-wrapping its ticks as Utc on the next
            // line gives the same instant as the start-date path above.
            start = new DateTime(1970, 1, 1);
            start = start.AddMilliseconds(loginResponse.EndDate);
            var endDate = new DateTime(start.Ticks, DateTimeKind.Utc);

            // Both bounds are converted to local time so that they can be compared with
            // DateTime.Now, which is also local. An EndDate of 0 becomes a 1970 local time, which
            // rejects any non-internal user.
            startDate = TimeZoneInfo.ConvertTimeFromUtc(startDate, TimeZoneInfo.Local);
            endDate = TimeZoneInfo.ConvertTimeFromUtc(endDate, TimeZoneInfo.Local);
            var now = DateTime.Now;

            // A non-internal user must have now inside the range. Both ends are inclusive: now
            // equal to startDate or to endDate still passes.
            if (loginResponse.UserType != UserTypes.Internal)
            {
                if (startDate > now || now > endDate)
                {
                    throw new LoginException(string.Format("User cannot connect now. Valid time span {0} - {1}",
                                                           startDate, endDate));
                }
            }
            else
            {
                // Internal users are held only to the start date, and their EndDate is never
                // checked.
                if (startDate > now)
                {
                    throw new LoginException(string.Format("User cannot connect now. Start Date: {0}", startDate));
                }
            }
            

            // The primary email comes only from the full login response; the probe response is not
            // used for it.
            UserEmail = loginResponse.Email;

            // A missing list is replaced with an empty one, because the ObservableCollection
            // constructor throws on a null collection.
            if (loginResponse.AdditionalEmails == null)
            {
                loginResponse.AdditionalEmails = new List<UserAdditionalEmail>();
            }

            // A new collection instance replaces the old one, so anything bound to the previous
            // Emails object does not see these addresses.
            Emails = new ObservableCollection<UserAdditionalEmail>(loginResponse.AdditionalEmails);

            // These values are stored only after every check has passed. A non-empty _lastHost is
            // what lets CheckAndRestoreConnection reconnect later, and also ensures that
            // _loginRoutine exists.
            _lastHost = host;
            _password = password;
            _version = version;

            // When the Set setting differs from SkipAutoUpdateCheck and the server sent an update
            // URL, Login returns the update data and exits early. NewVersionUploadDate is built
            // from the unspecified-kind epoch and is not converted to local time.
            if (Settings.Default.Set != SkipAutoUpdateCheck && !string.IsNullOrWhiteSpace(loginResponse.URL))
            {
                var listenerResult = new LoginResult
                {
                    UpdateUrl = loginResponse.URL,
                    UpdateVersion = loginResponse.Version,
                    DataFeeds = loginResponse.DataFeeds,
                    NewVersionUploadDate = _unixTime.AddMilliseconds(loginResponse.InstallerUploadDate),
                    ForcedPasswordChange = loginResponse.ForcedPasswordChange,
                    UserGroups = loginResponse.Groups,
                    SubscriptionGroupDates = loginResponse.SubscriptionGroupDates
                };

                return listenerResult;
            }


            // Connected is raised only on this path. A login that returns update information above
            // leaves the socket open but raises no Connected event.
            OnConnected();
            return new LoginResult
            {
                DataFeeds = loginResponse.DataFeeds,
                ForcedPasswordChange = loginResponse.ForcedPasswordChange,
                UserGroups = loginResponse.Groups,
                SubscriptionGroupDates = loginResponse.SubscriptionGroupDates
            };
        }

        /// <summary>
        /// The request user downloads.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool UpdateDownloadListRequest()
        {
            // _downloadsEvent is created by CreateClient, so before any connection attempt the
            // method returns false without sending anything.
            if (_downloadsEvent == null)
            {
                return false;
            }

            // A closed socket is reopened through a full Login with kick true. Any exception from
            // that is discarded, and the request below is sent either way.
            if (_client == null || _client.State != WebSocketState.Open)
            {
                try
                {
                    Login(_lastHost, UserName, _password, _version, true);
                }
                catch
                {
                }
            }

            // Reset clears a signal left by an earlier or unrequested DownloadsResponse, so the
            // wait below tracks the reply to this request.
            _downloadsEvent.Reset();
            _client.Send(JsonSerializeHelper.Serialize(new DownloadsRequest()));

            // true means a DownloadsResponse arrived within 10 seconds and Downloads has already
            // been rebuilt. After a timeout, a late reply still rebuilds Downloads even though
            // false was returned.
            if (!_downloadsEvent.WaitOne(TimeSpan.FromSeconds(10)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The client on message received.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ClientOnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Everything in this handler runs on the socket's delivery thread, including the
            // events it raises and the collection updates it makes.
            try
            {
                // The message is parsed once as the base Message just to read MsgType, and then
                // again below as the concrete response type.
                var message = JsonSerializeHelper.Deserialize<Message>(e.Message);

                // This check stands apart from the else-if chain below, so the chain is still
                // evaluated for the same message. IsExpertUser is taken from the response before
                // its Verified flag is examined.
                if (LoginResponse.Type == message.MsgType && _loginRoutine != null)
                {
                    var response = JsonSerializeHelper.Deserialize<LoginResponse>(e.Message);
                    _loginRoutine.Response = response;
                    IsExpertUser = response.IsExpert;
                    _loginRoutine.LoginResponseResetEvent.Set();
                }

                // From here on, one else-if chain is keyed on MsgType. A type that matches no
                // branch is ignored, and a try-login response with no pending routine is dropped.
                if (TryLoginResponse.Type == message.MsgType)
                {
                    if (_tryLoginRoutine != null)
                    {
                        _tryLoginRoutine.Response = JsonSerializeHelper.Deserialize<TryLoginResponse>(e.Message);
                        _tryLoginRoutine.LoginResponseResetEvent.Set();
                    }
                }
                else if (DownloadsResponse.Type == message.MsgType)
                {
                    // Downloads use a different helper method, JSONDirrectDeserialization, than
                    // most other responses.
                    var response = JsonSerializeHelper.JSONDirrectDeserialization<DownloadsResponse>(e.Message);
                    CreateDownloads(response);

                    // The event is set only after CreateDownloads has finished, so a thread woken
                    // in UpdateDownloadListRequest sees the complete list.
                    if (_downloadsEvent != null)
                    {
                        _downloadsEvent.Set();
                    }
                }
                else if (ForceDisconnect.Type == message.MsgType)
                {
                    // The reason is stored before Close so that ClientOnClosed reports
                    // ForceDisconnect instead of ConnectionLost. Its name is also passed as the
                    // close reason.
                    _lastDisconnectReason = DisconnectReason.ForceDisconnect;
                    _client.Close(DisconnectReason.ForceDisconnect.ToString());
                }
                else if (NotifcationToUser.Type == message.MsgType)
                {
                    // Server notifications are passed straight to Message subscribers, carrying
                    // both the formatted and the plain-text body.
                    var response = JsonSerializeHelper.Deserialize<NotifcationToUser>(e.Message);
                    OnMessage(new MessageEventArgs { Message = response.Message, Subject = response.Subject, PlainText = response.PlainMessage });
                }
                else if (RestorePasswordResponse.Type == message.MsgType)
                {
                    // The restore response is used only while a RestorePassword request is
                    // pending; otherwise it is dropped.
                    if (_restorePassword != null)
                    {
                        RestorePasswordResponse response;

                        // A parse failure faults the pending task and returns, so the error
                        // reaches the caller's task instead of the logger below.
                        try
                        {
                            response = JsonSerializeHelper.Deserialize<RestorePasswordResponse>(e.Message);
                        }
                        catch (Exception ex)
                        {
                            _restorePassword.SetException(ex);
                            return;
                        }

                        // Status and Reason become the TaskResult. Completing an already completed
                        // source makes SetResult throw, and that exception ends in the outer
                        // catch.
                        _restorePassword.SetResult(new TaskResult { Status = response.Status, ErrorMessage = response.Reason });
                        // The connection is closed right after the result. No reason is stored
                        // here, so Disconnected reports ConnectionLost unless Logout or a forced
                        // disconnect stored a reason before.
                        _client.Close();
                    }
                }
                else if (ChangePasswordResponse.Type == message.MsgType)
                {
                    if (_changePassword != null)
                    {
                        ChangePasswordResponse response;

                        try
                        {
                            response = JsonSerializeHelper.Deserialize<ChangePasswordResponse>(e.Message);
                        }
                        catch (Exception ex)
                        {
                            _changePassword.SetException(ex);
                            return;
                        }

                        // The task completes first, and then, only on success, PasswordChanged is
                        // raised.
                        _changePassword.SetResult(new TaskResult { Status = response.Status, ErrorMessage = response.Reason });

                        if (response.Status)
                        {
                            // The new password comes back out of AsyncState, where ChangePassword
                            // stored the plain-text value it was given when it created the source.
                            this.OnPasswordChanged(new PasswordChangedEventArgs { NewPassword = (string)_changePassword.Task.AsyncState });
                        }
                    }
                }
                else if (ErrorResponse.Type == message.MsgType)
                {
                    // Server error replies are forwarded to ErrorMessage subscribers as the reason
                    // text alone. They are not tied to any pending task.
                    var response = JsonSerializeHelper.Deserialize<ErrorResponse>(e.Message);
                    OnErrorMessage(new MessageEventArgs { Message = response.Reason });
                }
                else if (EmailAddResponse.Type == message.MsgType)
                {
                    // The email add, remove, verify and resend branches follow the password
                    // pattern: they act only while their source is set, fault the task on a parse
                    // error and otherwise map Status and Reason into the result.
                    if (_addEmail != null)
                    {
                        EmailAddResponse response;
                        try
                        {
                            response = JsonSerializeHelper.Deserialize<EmailAddResponse>(e.Message);
                        }
                        catch (Exception ex)
                        {
                            _addEmail.SetException(ex);
                            return;
                        }
                        _addEmail.SetResult(new TaskResult { Status = response.Status, ErrorMessage = response.Reason });
                    }
                }
                else if (EmailRemoveResponse.Type == message.MsgType)
                {
                    if (_removeEmail != null)
                    {
                        EmailRemoveResponse response;
                        try
                        {
                            response = JsonSerializeHelper.Deserialize<EmailRemoveResponse>(e.Message);
                        }
                        catch (Exception ex)
                        {
                            _removeEmail.SetException(ex);
                            return;
                        }
                        _removeEmail.SetResult(new TaskResult { Status = response.Status, ErrorMessage = response.Reason });
                    }
                }
                else if (EmailVerifyResponse.Type == message.MsgType)
                {
                    if (_verifyEmail != null)
                    {
                        EmailVerifyResponse response;
                        try
                        {
                            response = JsonSerializeHelper.Deserialize<EmailVerifyResponse>(e.Message);
                        }
                        catch (Exception ex)
                        {
                            _verifyEmail.SetException(ex);
                            return;
                        }
                        _verifyEmail.SetResult(new TaskResult { Status = response.Status, ErrorMessage = response.Reason });
                    }
                }
                else if (EmailVerificationCodeSendResponse.Type == message.MsgType)
                {
                    if (_sendVerificationAgain != null)
                    {
                        EmailVerificationCodeSendResponse response;
                        try
                        {
                            response = JsonSerializeHelper.Deserialize<EmailVerificationCodeSendResponse>(e.Message);
                        }
                        catch (Exception ex)
                        {
                            _sendVerificationAgain.SetException(ex);
                            return;
                        }
                        _sendVerificationAgain.SetResult(new TaskResult { Status = response.Status, ErrorMessage = response.Reason });
                    }
                }
                else if (ExpertWorkspaceAddResponse.Type == message.MsgType)
                {
                    if (_expertWorkspaceAdd != null)
                    {
                        ExpertWorkspaceAddResponse response;
                        try
                        {
                            response = JsonSerializeHelper.Deserialize<ExpertWorkspaceAddResponse>(e.Message);
                        }
                        catch (Exception ex)
                        {
                            _expertWorkspaceAdd.SetException(ex);
                            return;
                        }

                        // Workspace and cloud-item add, remove and rename replies map Status and
                        // Reason into a TaskResult in the same way as the email replies.
                        _expertWorkspaceAdd.SetResult(new TaskResult { Status = response.Status, ErrorMessage = response.Reason });
                    }
                }
                else if (CloudItemAddResponse.Type == message.MsgType)
                {
                    if (_cloudItemAdd != null)
                    {
                        CloudItemAddResponse response;
                        try
                        {
                            response = JsonSerializeHelper.Deserialize<CloudItemAddResponse>(e.Message);
                        }
                        catch (Exception ex)
                        {
                            _cloudItemAdd.SetException(ex);
                            return;
                        }

                        _cloudItemAdd.SetResult(new TaskResult { Status = response.Status, ErrorMessage = response.Reason });
                    }
                }
                else if (ExpertWorkspaceRemoveResponse.Type == message.MsgType)
                {
                    if (_expertWorkspaceRemove != null)
                    {
                        ExpertWorkspaceRemoveResponse response;
                        try
                        {
                            response = JsonSerializeHelper.Deserialize<ExpertWorkspaceRemoveResponse>(e.Message);
                        }
                        catch (Exception ex)
                        {
                            _expertWorkspaceRemove.SetException(ex);
                            return;
                        }

                        _expertWorkspaceRemove.SetResult(new TaskResult { Status = response.Status, ErrorMessage = response.Reason });
                    }
                }
                else if (CloudItemRemoveResponse.Type == message.MsgType)
                {
                    if (_cloudItemRemove != null)
                    {
                        CloudItemRemoveResponse response;
                        try
                        {
                            response = JsonSerializeHelper.Deserialize<CloudItemRemoveResponse>(e.Message);
                        }
                        catch (Exception ex)
                        {
                            _cloudItemRemove.SetException(ex);
                            return;
                        }

                        _cloudItemRemove.SetResult(new TaskResult { Status = response.Status, ErrorMessage = response.Reason });
                    }
                }
                else if (CloudItemRenameResponse.Type == message.MsgType)
                {
                    if (_cloudItemRename != null)
                    {
                        CloudItemRenameResponse response;
                        try
                        {
                            response = JsonSerializeHelper.Deserialize<CloudItemRenameResponse>(e.Message);
                        }
                        catch (Exception ex)
                        {
                            _cloudItemRename.SetException(ex);
                            return;
                        }

                        _cloudItemRename.SetResult(new TaskResult { Status = response.Status, ErrorMessage = response.Reason });
                    }
                }
                else if (ExpertWorkspaceResponse.Type == message.MsgType)
                {
                    if (_expertWorkspaceDownload != null)
                    {
                        ExpertWorkspaceResponse response;
                        try
                        {
                            response = JsonSerializeHelper.Deserialize<ExpertWorkspaceResponse>(e.Message);
                        }
                        catch (Exception ex)
                        {
                            _expertWorkspaceDownload.SetException(ex);
                            return;
                        }

                        // The downloaded workspace is handed to the caller as the raw Data string
                        // from the response.
                        _expertWorkspaceDownload.SetResult(response.Data);
                    }
                }
                else if (ExpertWorkspaceBulkResponse.Type == message.MsgType)
                {
                    if (_expertWorkspacesDownload != null)
                    {
                        ExpertWorkspaceBulkResponse response;
                        try
                        {
                            response = JsonSerializeHelper.JSONDirrectDeserialization<ExpertWorkspaceBulkResponse>(e.Message);
                        }
                        catch (Exception ex)
                        {
                            _expertWorkspacesDownload.SetException(ex);
                            return;
                        }

                        // The bulk reply's Data pairs are copied into a new Dictionary keyed as
                        // the server sent them. This conversion sits outside the inner try, so an
                        // error here reaches the outer catch.
                        _expertWorkspacesDownload.SetResult(response.Data.ToDictionary(pair => pair.Key, pair => pair.Value));
                    }
                }
                else if (CloudItemResponse.Type == message.MsgType)
                {
                    if (_cloudItemDownload != null)
                    {
                        CloudItemResponse response;
                        try
                        {
                            response = JsonSerializeHelper.Deserialize<CloudItemResponse>(e.Message);
                        }
                        catch (Exception ex)
                        {
                            _cloudItemDownload.SetException(ex);
                            return;
                        }

                        _cloudItemDownload.SetResult(response.Data);
                    }
                }
                else if (ExpertWorkspacesResponse.Type == message.MsgType)
                {
                    if (_expertWorkspaceGetList != null)
                    {
                        try
                        {
                            var response = JsonSerializeHelper.Deserialize<ExpertWorkspacesResponse>(e.Message);
                            // The list is replaced by a new collection instead of being changed,
                            // so holders of the previous instance keep the old items. UploadDate
                            // is converted from Unix milliseconds without a kind, so 1000 becomes
                            // 1970-01-01 00:00:01.
                            this.ExpertWorkspaces = new ObservableCollection<ExpertWorkspace>(
                                response.Workspaces.Select(p => new ExpertWorkspace
                                {
                                    Name = p.Name,
                                    ID = p.ID,
                                    User = p.UserFullName,
                                    UserLogin = p.UserLogin,
                                    Description = p.Description,
                                    UploadDate = _unixTime.AddMilliseconds(p.UploadDate)
                                }));
                        }
                        catch (Exception ex)
                        {
                            _expertWorkspaceGetList.SetException(ex);
                            return;
                        }

                        // Success is reported only after the conversion finished. A failure while
                        // building the list faults the task instead, and ExpertWorkspaces then
                        // keeps its previous instance.
                        _expertWorkspaceGetList.SetResult(new TaskResult { Status = true });
                    }
                }
                else if (CloudItemsResponse.Type == message.MsgType)
                {
                    if (_cloudItemGetList != null)
                    {
                        try
                        {
                            var response = JsonSerializeHelper.Deserialize<CloudItemsResponse>(e.Message);
                            // Cloud items are converted the same way, and each item's Type becomes
                            // ItemType on the descriptor.
                            this.CloudDescriptors = new ObservableCollection<CloudDescriptor>(
                                response.Items.Select(x => new CloudDescriptor
                                    {
                                        Name = x.Name,
                                        ID = x.ID,
                                        UploadDate = _unixTime.AddMilliseconds(x.UploadDate),
                                        ItemType = x.Type
                                    }));
                        }
                        catch (Exception ex)
                        {
                            _cloudItemGetList.SetException(ex);
                            return;
                        }

                        _cloudItemGetList.SetResult(new TaskResult { Status = true });
                    }
                }
                else if (ExpertWorkspaceUpdate.Type == message.MsgType)
                {
                    try
                    {
                        // This is a server push and needs no pending request. Its workspace is
                        // turned into an ExpertWorkspace and passed to WorkspaceUpdated
                        // subscribers.
                        var response = JsonSerializeHelper.Deserialize<ExpertWorkspaceUpdate>(e.Message);

                        // UserLogin is set to the local UserName, not taken from the pushed
                        // workspace, while User still comes from the server's full name.
                        var newWorkspace = new ExpertWorkspace
                            {
                                Name = response.Workspace.Name,
                                ID = response.Workspace.ID,
                                User = response.Workspace.UserFullName,
                                UserLogin = UserName,
                                Description = response.Workspace.Description,
                                UploadDate = _unixTime.AddMilliseconds(response.Workspace.UploadDate)
                            };

                        if (WorkspaceUpdated != null)
                        {
                            WorkspaceUpdated.Invoke(this, new ExpertWorkspacesEventArgs(newWorkspace));
                        }
                    }
                    catch (Exception)
                    {
                        // Parse errors and exceptions thrown by WorkspaceUpdated subscribers are
                        // both swallowed here without reaching the logger.
                        return;
                    }
                }
                else if (UpdateLastDownloadDateResponse.Type == message.MsgType)
                {
                    var response = JsonSerializeHelper.Deserialize<UpdateLastDownloadDateResponse>(e.Message);
                }
                else if (UpdateLastMessagesReadDateResponse.Type == message.MsgType)
                {
                    var response = JsonSerializeHelper.Deserialize<UpdateLastMessagesReadDateResponse>(e.Message);
                }
                else if (UpdateLastAlertSentDateResponse.Type == message.MsgType)
                {
                    var response = JsonSerializeHelper.Deserialize<UpdateLastAlertSentDateResponse>(e.Message);
                }
            }
            catch (Exception exception)
            {
                // Anything not caught above, including exceptions from Message, ErrorMessage or
                // PasswordChanged subscribers, is logged with an empty message and goes no
                // further.
                Logger.ErrorException(string.Empty, exception);
            }
        }

        /// <summary>
        /// The create downloads.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        private void CreateDownloads(DownloadsResponse response)
        {
            // A null response leaves the current Downloads list untouched.
            if (response == null)
            {
                return;
            }

            // The collection is cleared and refilled in place, so bound views see one Clear
            // followed by one Add per root on the receive thread.
            Downloads.Clear();

            foreach (var root in response.Downloads)
            {
                // Each root value holds JSON text that maps folder names to item lists. It is read
                // through ToString and parsed with a helper that does no decompression.
                var folders =
                    JsonSerializeHelper.JSONDirrectDeserializationWithoutDecompress
                        <Dictionary<string, IList<DownloadItem>>>(root.Value.ToString());

                var folderCollection = new ObservableCollection<Folder>();

                // When the folder text parses to null, the root is still added, but with an empty
                // folder list.
                if (folders != null)
                {
                    var list = folders.ToList();
                    // Folders are sorted by name with string.CompareTo, which is
                    // culture-sensitive, so "beta" and "Alpha" end up as "Alpha", "beta".
                    list.Sort((a, b) => a.Key.CompareTo(b.Key));

                    foreach (var folder in list)
                    {
                        folderCollection.Add(
                            new Folder { Name = folder.Key, Items = new ObservableCollection<DownloadItem>(folder.Value) });
                    }
                }

                // Roots are added in the order the response dictionary enumerates them; only
                // folders are sorted.
                Downloads.Add(new Downloads { Name = root.Key, Folders = folderCollection });
            }
        }

        /// <summary>
        /// The client on opened.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="eventArgs">
        /// The event args.
        /// </param>
        private void ClientOnOpened(object sender, EventArgs eventArgs)
        {
            // This wakes whichever thread is waiting for the socket to open: Login,
            // RestorePassword or CheckAndRestoreConnection.
            if (_openConnectionAR != null)
            {
                _openConnectionAR.Set();
            }

            // This flag allows the heartbeat timer to send, and it stays true until ClientOnClosed
            // runs.
            _canSend = true;
        }

        /// <summary>
        /// The client on closed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="eventArgs">
        /// The event args.
        /// </param>
        private void ClientOnClosed(object sender, EventArgs eventArgs)
        {
            // Sending stops before subscribers hear of the close. The reason is the one stored by
            // Logout or a forced disconnect, or ConnectionLost otherwise.
            _canSend = false;
            OnDisconnected(new DisconnectedEventArgs
                               {
                                   Reason =
                                       _lastDisconnectReason.HasValue
                                           ? _lastDisconnectReason.Value
                                           : DisconnectReason.ConnectionLost
                               });
            // The stored reason is cleared so that the next close without an explicit reason
            // reports ConnectionLost.
            _lastDisconnectReason = null;
        }

        /// <summary>
        /// The logout.
        /// </summary>
        public void Logout()
        {
            // The reason is stored first so that ClientOnClosed reports Logout. If the socket is
            // not open, the value stays stored and is reported by whatever close happens next.
            _lastDisconnectReason = DisconnectReason.Logout;

            // Only an open socket is closed; in any other state the method returns without further
            // action.
            if (_client.State != WebSocketState.Open)
            {
                return;
            }

            _client.Close(DisconnectReason.Logout.ToString());
        }

        /// <summary>
        /// The on connected.
        /// </summary>
        protected virtual void OnConnected()
        {
            // Copying the delegate to a local means an unsubscribe on another thread between the
            // check and the call cannot leave a null delegate to invoke.
            EventHandler handler = Connected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The on disconnected.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected virtual void OnDisconnected(DisconnectedEventArgs e)
        {
            EventHandler<DisconnectedEventArgs> handler = Disconnected;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// The on message.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected virtual void OnMessage([NotNull] MessageEventArgs e)
        {
            var handler = Message;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// The on error message.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected virtual void OnErrorMessage(MessageEventArgs e)
        {
            if (ErrorMessage != null)
            {
                ErrorMessage(this, e);
            }
        }

        /// <summary>
        /// The on password changed.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected virtual void OnPasswordChanged(PasswordChangedEventArgs e)
        {
            // The handler receives the plain-text new password in its event arguments.
            EventHandler<PasswordChangedEventArgs> handler = PasswordChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// The create client.
        /// </summary>
        /// <param name="host">
        /// The host.
        /// </param>
        private void CreateClient(string host)
        {
            // An open previous socket is closed, and its handlers are detached so that late events
            // from it no longer reach this instance's state.
            if (_client != null)
            {
                if (_client.State == WebSocketState.Open)
                {
                    _client.Close();
                }

                _client.Opened -= ClientOnOpened;
                _client.Closed -= ClientOnClosed;
                _client.MessageReceived -= ClientOnMessageReceived;
            }

            // A new socket is built for the host with empty or null values for every optional
            // argument and WebSocketVersion.None. It is not opened here.
            _client = new WebSocket(host, string.Empty, null, null, string.Empty, string.Empty, WebSocketVersion.None, null);
            _client.Opened += ClientOnOpened;
            _client.Closed += ClientOnClosed;
            _client.MessageReceived += ClientOnMessageReceived;

            // New events are created for each client. Login and reconnect calls wait on these, and
            // the downloads request resets and waits on the second one.
            _openConnectionAR = new AutoResetEvent(false);
            _downloadsEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// The restore password.
        /// </summary>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <param name="login">
        /// The login.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<TaskResult> RestorePassword(string host, string login)
        {
            // Without an open socket, a connection is opened to the given host with no login step.
            // _lastHost is not changed by this path.
            if (_client == null || _client.State != WebSocketState.Open)
            {
                CreateClient(host);

                if (_client != null)
                {
                    _client.Open();
                }

                // After 30 seconds without the socket opening, the caller gets a task that has
                // already faulted with a TimeoutException.
                if (!_openConnectionAR.WaitOne(TimeSpan.FromSeconds(30)))
                {
                    _restorePassword = new TaskCompletionSource<TaskResult>();
                    _restorePassword.SetException(new TimeoutException("Open Connection Timeout"));
                    return _restorePassword.Task;
                }
            }

            // A new source replaces any earlier one. The receive handler completes it and then
            // closes the connection.
            _restorePassword = new TaskCompletionSource<TaskResult>();
            _client.Send(JsonSerializeHelper.Serialize(new RestorePasswordRequest { Login = login }));

            return _restorePassword.Task;
        }

        /// <summary>
        /// The change password.
        /// </summary>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <param name="oldPassword">
        /// The old password.
        /// </param>
        /// <param name="newPassword">
        /// The new password.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<TaskResult> ChangePassword(string host, string oldPassword, string newPassword)
        {
            // The source is created before the connection check and carries newPassword as its
            // AsyncState. A failed reconnect therefore yields a faulted task, not null, and the
            // receive handler can later read the new password back.
            _changePassword = new TaskCompletionSource<TaskResult>(newPassword);

            // The host argument is not used; reconnection always goes to the host stored by the
            // last successful Login.
            if (!CheckAndRestoreConnection())
            {
                _changePassword.SetException(new TimeoutException("Open Connection Timeout"));
                return _changePassword.Task;
            }

            // Both passwords are sent as SHA-256 hashes, matching the way Login sends credentials.
            _client.Send(
                JsonSerializeHelper.Serialize(
                    new ChangePasswordRequest
                        {
                            OldPassword = SecurityHelper.HashSHA256(oldPassword),
                            NewPassword = SecurityHelper.HashSHA256(newPassword)
                        }));

            return _changePassword.Task;
        }

        /// <summary>
        /// The add email.
        /// </summary>
        /// <param name="email">
        /// The email.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<TaskResult> AddEmail(string email)
        {
            // When the connection cannot be restored, this method and the request methods below
            // return null instead of a task, so callers must check for null before awaiting.
            if (!CheckAndRestoreConnection())
            {
                return null;
            }

            // Each call replaces the pending source, so the next EmailAddResponse completes only
            // the most recent AddEmail task.
            _addEmail = new TaskCompletionSource<TaskResult>();
            _client.Send(JsonSerializeHelper.Serialize(new EmailAddRequest { Email = email }));

            return _addEmail.Task;
        }

        /// <summary>
        /// The remove email.
        /// </summary>
        /// <param name="email">
        /// The email.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<TaskResult> RemoveEmail(string email)
        {
            if (!CheckAndRestoreConnection())
            {
                return null;
            }

            _removeEmail = new TaskCompletionSource<TaskResult>();
            _client.Send(JsonSerializeHelper.Serialize(new EmailRemoveRequest { Email = email }));

            return _removeEmail.Task;
        }

        /// <summary>
        /// The verify email.
        /// </summary>
        /// <param name="email">
        /// The email.
        /// </param>
        /// <param name="code">
        /// The code.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<TaskResult> VerifyEmail(string email, string code)
        {
            if (!CheckAndRestoreConnection())
            {
                return null;
            }

            _verifyEmail = new TaskCompletionSource<TaskResult>();
            _client.Send(JsonSerializeHelper.Serialize(new EmailVerifyRequest { Email = email, VerificationCode = code }));

            return _verifyEmail.Task;
        }

        /// <summary>
        /// The send verification code again.
        /// </summary>
        /// <param name="email">
        /// The email.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<TaskResult> SendVerificationCodeAgain(string email)
        {
            if (!CheckAndRestoreConnection())
            {
                return null;
            }

            _sendVerificationAgain = new TaskCompletionSource<TaskResult>();
            _client.Send(JsonSerializeHelper.Serialize(new EmailVerificationCodeSendRequest { Email = email }));

            return _sendVerificationAgain.Task;
        }

        /// <summary>
        /// The upload cloud item.
        /// </summary>
        /// <param name="descriptor">
        /// The description.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<TaskResult> UploadCloudItem(CloudDescriptor descriptor)
        {
            // Cloud and workspace requests follow the same pattern: restore the connection,
            // replace the pending source, send, and return the task that the receive handler
            // completes.
            if (!CheckAndRestoreConnection())
            {
                return null;
            }

            _cloudItemAdd = new TaskCompletionSource<TaskResult>();

            // The descriptor's Buffer travels as Data, together with its name, type and extension.
            // Its ID is not sent for an add.
            var request = JsonSerializeHelper.Serialize(new CloudItemAddRequest
            {
                Name = descriptor.Name,
                Data = descriptor.Buffer,
                ItemType = descriptor.ItemType,
                Extension = descriptor.Extension,
            });

            _client.Send(request);

            return _cloudItemAdd.Task;
        }

        /// <summary>
        /// The upload expert workspaces.
        /// </summary>
        /// <param name="buffer">
        /// The buffer.
        /// </param>
        /// <param name="description">
        /// The description.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<TaskResult> UploadExpertWorkspace(string buffer, ExpertWorkspace description)
        {
            if (!CheckAndRestoreConnection())
            {
                return null;
            }

            _expertWorkspaceAdd = new TaskCompletionSource<TaskResult>();

            // Only the workspace's name and description are taken from the argument, and the
            // content comes from buffer.
            var request = JsonSerializeHelper.Serialize(new ExpertWorkspaceAddRequest
                {
                    Data = buffer,
                    Name = description.Name,
                    Description = description.Description,
                });

            _client.Send(request);

            return _expertWorkspaceAdd.Task;
        }

        /// <summary>
        /// The remove expert workspace.
        /// </summary>
        /// <param name="description">
        /// The description.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<TaskResult> RemoveExpertWorkspace(ExpertWorkspace description)
        {
            if (!CheckAndRestoreConnection())
            {
                return null;
            }

            _expertWorkspaceRemove = new TaskCompletionSource<TaskResult>();

            // Removal identifies the workspace by its ID alone.
            var request = JsonSerializeHelper.Serialize(new ExpertWorkspaceRemoveRequest
                {
                    ID = description.ID,
                });

            _client.Send(request);

            return _expertWorkspaceRemove.Task;
        }

        /// <summary>
        /// The remove cloud item.
        /// </summary>
        /// <param name="descriptor">
        /// The description.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<TaskResult> RemoveCloudItem(CloudDescriptor descriptor)
        {
            if (!CheckAndRestoreConnection())
            {
                return null;
            }

            _cloudItemRemove = new TaskCompletionSource<TaskResult>();

            var request = JsonSerializeHelper.Serialize(new CloudItemRemoveRequest
                {
                    ID = descriptor.ID,
                    ItemType = descriptor.ItemType,
                });

            _client.Send(request);

            return _cloudItemRemove.Task;
        }

        /// <summary>
        /// The download expert workspace.
        /// </summary>
        /// <param name="description">
        /// The description.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<string> DownloadExpertWorkspace(ExpertWorkspace description)
        {
            if (!CheckAndRestoreConnection())
            {
                return null;
            }

            _expertWorkspaceDownload = new TaskCompletionSource<string>();

            // The reply's Data string becomes the result of the returned task.
            var request = JsonSerializeHelper.Serialize(new ExpertWorkspaceRequest
            {
                ID = description.ID,
            });

            _client.Send(request);

            return _expertWorkspaceDownload.Task;
        }

        /// <summary>
        /// The download expert workspaces.
        /// </summary>
        /// <param name="description">
        /// The description.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<Dictionary<string, string>> DownloadExpertWorkspace(List<ExpertWorkspace> description)
        {
            if (!CheckAndRestoreConnection())
            {
                return null;
            }

            _expertWorkspacesDownload = new TaskCompletionSource<Dictionary<string, string>>();

            // The IDs are sent in list order. An empty list sends an empty IDList, and the reply's
            // pairs become the result.
            var request = JsonSerializeHelper.Serialize(new ExpertWorkspaceBulkRequest
            {
                IDList = description.Select(p => p.ID).ToList()
            });

            _client.Send(request);

            return _expertWorkspacesDownload.Task;
        }

        /// <summary>
        /// The download cloud item.
        /// </summary>
        /// <param name="descriptor">
        /// The description.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<string> DownloadCloudItem(CloudDescriptor descriptor)
        {
            if (!CheckAndRestoreConnection())
            {
                return null;
            }

            _cloudItemDownload = new TaskCompletionSource<string>();

            // A cloud item is identified by both ID and ItemType, the same pair used for removal.
            var request = JsonSerializeHelper.Serialize(new CloudItemRequest
            {
                ID = descriptor.ID,
                ItemType = descriptor.ItemType,
            });

            _client.Send(request);

            return _cloudItemDownload.Task;
        }

        /// <summary>
        /// The request expert workspaces.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<TaskResult> UpdateExpertWorkspacesListRequest()
        {
            if (!CheckAndRestoreConnection())
            {
                return null;
            }

            // The task carries only a success flag; the data arrives as a new ExpertWorkspaces
            // collection before the task completes.
            _expertWorkspaceGetList = new TaskCompletionSource<TaskResult>();

            var request = JsonSerializeHelper.Serialize(new ExpertWorkspacesRequest());
            _client.Send(request);

            return _expertWorkspaceGetList.Task;
        }

        /// <summary>
        /// The update cloud items list.
        /// </summary>
        /// <param name="descriptor">
        /// The description.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<TaskResult> UpdateCloudItemsList(CloudDescriptor descriptor)
        {
            if (!CheckAndRestoreConnection())
            {
                return null;
            }

            _cloudItemGetList = new TaskCompletionSource<TaskResult>();

            // Only the descriptor's ItemType and Extension are sent, to filter the list; its name
            // and ID are ignored.
            var request = JsonSerializeHelper.Serialize(new CloudItemsRequest
                {
                    ItemsType = descriptor.ItemType,
                    Extension = descriptor.Extension,
                });

            _client.Send(request);

            return _cloudItemGetList.Task;
        }

        /// <summary>
        /// The rename cloud item.
        /// </summary>
        /// <param name="descriptor">
        /// The description.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<TaskResult> RenameCloudItem(CloudDescriptor descriptor)
        {
            if (!CheckAndRestoreConnection())
            {
                return null;
            }

            _cloudItemRename = new TaskCompletionSource<TaskResult>();

            // The descriptor's current Name is sent as the new name, and the item is located by ID
            // and type.
            var request = JsonSerializeHelper.Serialize(new CloudItemRenameRequest
            {
                ID = descriptor.ID,
                NewName = descriptor.Name,
                ItemType = descriptor.ItemType,
            });

            _client.Send(request);

            return _cloudItemRename.Task;
        }

        /// <summary>
        /// The update last alert sent date.
        /// </summary>
        public void UpdateLastAlertSentDate()
        {
            // These three date updates return silently if the connection cannot be restored, and
            // they do not wait for any reply.
            if (!CheckAndRestoreConnection())
            {
                return;
            }

            // The timestamp is milliseconds since the Unix epoch. Subtracting DateTimes ignores
            // Kind, so one second after midnight UTC on 1970-01-01 gives 1000.
            var request = JsonSerializeHelper.Serialize(new UpdateLastAlertSentDateRequest
            {
                Timestamp = (long)(DateTime.UtcNow - _unixTime).TotalMilliseconds
            });

            _client.Send(request);
        }

        /// <summary>
        /// The update last download date.
        /// </summary>
        public void UpdateLastDownloadDate()
        {
            if (!CheckAndRestoreConnection())
            {
                return;
            }

            var request = JsonSerializeHelper.Serialize(new UpdateLastDownloadDateRequest
            {
                Timestamp = (long)(DateTime.UtcNow - _unixTime).TotalMilliseconds
            });

            _client.Send(request);
        }

        /// <summary>
        /// The update last messages read date.
        /// </summary>
        public void UpdateLastMessagesReadDate()
        {
            if (!CheckAndRestoreConnection())
            {
                return;
            }

            var request = JsonSerializeHelper.Serialize(new UpdateLastMessagesReadDateRequest
            {
                Timestamp = (long)(DateTime.UtcNow - _unixTime).TotalMilliseconds
            });

            _client.Send(request);
        }

        /// <summary>
        /// The send hard bit.
        /// </summary>
        public void SendHardBit()
        {
            // Unlike the other senders, this method never reconnects. It sends only while the
            // socket is marked open, so a closed connection stays closed.
            if (!_canSend || _client == null)
            {
                return;
            }
            try
            {
                // The heartbeat is an OpenPositionsUpdate with an empty position list. Send errors
                // are swallowed so that a timer tick never raises an exception.
                _client.Send(JsonSerializeHelper.Serialize(new OpenPositionsUpdate { Positions = new List<OpenPositionItem>() }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The update trading account info.
        /// </summary>
        /// <param name="tradingAccount">
        /// The trading account.
        /// </param>
        public void UpdateTradingAccountInfo(Outcome.AccountHistory.TradingAccountInfoUpdate tradingAccount)
        {

            // Trading account, open position and closed trade updates are built by the caller and
            // forwarded unchanged after the connection check. No reply is awaited.
            if (!CheckAndRestoreConnection())
            {
                return;
            }

            _client.Send(JsonSerializeHelper.Serialize(tradingAccount));
        }

        /// <summary>
        /// The update open positions.
        /// </summary>
        /// <param name="openPositions">
        /// The open positions.
        /// </param>
        public void UpdateOpenPositions(Outcome.AccountHistory.OpenPositionsUpdate openPositions)
        {
            if (!CheckAndRestoreConnection())
            {
                return;
            }

            _client.Send(JsonSerializeHelper.Serialize(openPositions));
        }

        /// <summary>
        /// The update closed positions.
        /// </summary>
        /// <param name="closedTrades">
        /// The closed trades.
        /// </param>
        public void UpdateClosedPositions(Outcome.AccountHistory.ClosedTradesUpdate closedTrades)
        {
            if (!CheckAndRestoreConnection())
            {
                return;
            }

            _client.Send(JsonSerializeHelper.Serialize(closedTrades));
        }

        /// <summary>
        /// The check and restore connection.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool CheckAndRestoreConnection()
        {
            // An open socket is used as it is, and the method returns true without further checks.
            if (_client == null || _client.State != WebSocketState.Open)
            {
                // _lastHost is set only at the end of a successful Login, so an empty value means
                // no login has succeeded yet. A non-empty value ensures that _loginRoutine exists.
                if (string.IsNullOrEmpty(this._lastHost))
                {
                    return false;
                }

                // This replaces the socket and its events, so the wait below applies only to this
                // new connection.
                CreateClient(_lastHost);

                if (_client != null)
                {
                    _client.Open();
                }
                else
                {
                    return false;
                }

                // The open wait here is 15 seconds, half of Login's 30, and a timeout returns
                // false instead of throwing.
                if (!_openConnectionAR.WaitOne(TimeSpan.FromSeconds(15)))
                {
                    return false;
                }

                // The stored plain password is hashed again, and Kick is true, so no try-login
                // probe is made.
                var loginRequest = new LoginRequest
                    {
                        Login = this.UserName,
                        Password = SecurityHelper.HashSHA256(this._password),
                        Version = this._version,
                        Kick = true
                    };

                _client.Send(JsonSerializeHelper.Serialize(loginRequest));

                // The LoginRoutine from the last Login is reused, and the new response overwrites
                // its Response and refreshes IsExpertUser. The method returns true once any login
                // response arrives, without examining Verified or the dates here.
                if (!_loginRoutine.LoginResponseResetEvent.WaitOne(TimeSpan.FromSeconds(10)))
                {
                    return false;
                }
            }

            // A successful reconnection raises no Connected event, and Emails and UserEmail are
            // not refreshed.
            return true;
        }

        /// <summary>
        /// The login routine.
        /// </summary>
        private class LoginRoutine
        {
            /// <summary>
            /// The login response reset event.
            /// </summary>
            public AutoResetEvent LoginResponseResetEvent;

            /// <summary>
            /// The response.
            /// </summary>
            public LoginResponse Response;

            /// <summary>
            /// Initializes a new instance of the <see cref="LoginRoutine"/> class.
            /// </summary>
            public LoginRoutine()
            {
                // The event starts unsignalled, so WaitOne blocks until the receive handler sets
                // it. As an AutoResetEvent, one Set releases one waiter and then resets.
                this.LoginResponseResetEvent = new AutoResetEvent(false);
            }
        }

        /// <summary>
        /// The try login routine.
        /// </summary>
        private class TryLoginRoutine
        {
            /// <summary>
            /// The login response reset event.
            /// </summary>
            public AutoResetEvent LoginResponseResetEvent;

            /// <summary>
            /// The response.
            /// </summary>
            public TryLoginResponse Response;

            /// <summary>
            /// Initializes a new instance of the <see cref="TryLoginRoutine"/> class.
            /// </summary>
            public TryLoginRoutine()
            {
                // The try-login event works the same way, but only Login waits on it, and only
                // when kick is false.
                this.LoginResponseResetEvent = new AutoResetEvent(false);
            }
        }
    }
}
