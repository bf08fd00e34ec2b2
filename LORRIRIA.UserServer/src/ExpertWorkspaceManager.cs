/*
 * Wraps a user server's asynchronous expert-workspace calls in blocking methods and relays its
 * workspace-updated event to this manager's subscribers. Each call starts the server task and
 * attaches a continuation that stores the result and signals an AutoResetEvent. It then waits on
 * that event for a fixed timeout. When the server returns no task, or the task faults, is
 * cancelled or outlasts the wait, callers get null, or an empty string or dictionary for
 * downloads. The constructor subscribes to the server event, so it needs a non-null server.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LORRIRIA.Interfaces;
using System;

namespace LORRIRIA.UserServer
{
    public class ExpertWorkspaceManager : IExpertWorkspaceManager
    {
        #region Events

        public event EventHandler<ExpertWorkspacesEventArgs> WorkspaceUpdated;
        /// <summary>
        /// False when no server is set; otherwise mirrors the server's own flag.
        /// </summary>
        public bool IsExpertUser
        {
            get
            {
                return _userServer != null && _userServer.IsExpertUser;
            }
        }

        #endregion

        #region Fields

        private IUserServer _userServer;

        #endregion

        #region C-r

        public ExpertWorkspaceManager(IUserServer userServer)
        {
            _userServer = userServer;
            _userServer.WorkspaceUpdated += UserServerOnWorkspaceUpdated;
        }

        #endregion

        #region Methods

        /// <summary>
        /// ToList hands back a new list, so callers can change it without touching the server's
        /// collection; without a server the list is empty.
        /// </summary>
        public List<ExpertWorkspace> ExpertWorkspaces { 
            get
            {
                return _userServer != null ? _userServer.ExpertWorkspaces.ToList() : new List<ExpertWorkspace>();
            }
        }

        /// <summary>
        /// Asks the server to refresh its workspace list and blocks up to 30 seconds; nothing is
        /// returned, and a timeout is not reported.
        /// </summary>
        public void UpdateExpertWorkspacesList()
        {
            var task = _userServer.UpdateExpertWorkspacesListRequest();
            if (task == null)
            {
                return;
            }
            // Starts unsignalled so WaitOne blocks until the continuation runs or the timeout
            // passes.
            AutoResetEvent resetEvent = new AutoResetEvent(false);
            task.ContinueWith(task1 =>
            {
                resetEvent.Set();
            });
            resetEvent.WaitOne(TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Blocks up to 30 seconds for the upload result; null means no task, a fault, cancellation
        /// or a timeout.
        /// </summary>
        public TaskResult Upload(string buffer, ExpertWorkspace description)
        {
            var task = _userServer.UploadExpertWorkspace(buffer, description);
            TaskResult result = null;
            if (task == null)
            {
                return result;
            }
            AutoResetEvent resetEvent = new AutoResetEvent(false);
            task.ContinueWith(task1 =>
            {
                // A faulted or cancelled task leaves the result null, and Set still runs.
                if (task1.Exception == null && !task1.IsCanceled)
                    result = task1.Result;
                resetEvent.Set();
            });
            // The wait's outcome is ignored, so after a timeout result is returned as it stands,
            // normally still null.
            resetEvent.WaitOne(TimeSpan.FromSeconds(30));
            return result;
        }

        public TaskResult EditExpertWorkspace(ExpertWorkspace description)
        {
            return null;
        }

        /// <summary>
        /// Same blocking pattern as Upload, waiting up to 30 seconds for the removal result.
        /// </summary>
        public TaskResult RemoveExpertWorkspace(ExpertWorkspace description) 
        {
            var task = _userServer.RemoveExpertWorkspace(description);
            TaskResult result = null;
            if (task == null)
            {
                return result;
            }
            AutoResetEvent resetEvent = new AutoResetEvent(false);
            task.ContinueWith(task1 =>
            {
                if (task1.Exception == null && !task1.IsCanceled)
                    result = task1.Result;
                resetEvent.Set();
            });
            resetEvent.WaitOne(TimeSpan.FromSeconds(30));
            return result;
        }

        /// <summary>
        /// Returns the downloaded buffer, or String.Empty for no task, failure, timeout or an empty
        /// buffer, so callers never see null.
        /// </summary>
        public string Download(ExpertWorkspace description)
        {
            var task = _userServer.DownloadExpertWorkspace(description);
            string buff = null;
            if (task == null)
            {
                return String.Empty;
            }
            AutoResetEvent resetEvent = new AutoResetEvent(false);
            task.ContinueWith(task1 =>
            {
                if (task1.Exception == null && !task1.IsCanceled)
                    buff = task1.Result;
                resetEvent.Set();
            });
            resetEvent.WaitOne(TimeSpan.FromSeconds(30));
            if (String.IsNullOrEmpty(buff))
            {
                return String.Empty;
            }
            return buff;
        }

        /// <summary>
        /// Batch form with a 60-second wait; on any failure it returns a new empty dictionary
        /// rather than null.
        /// </summary>
        public Dictionary<string, string> Download(List<ExpertWorkspace> description)
        {
            var task = _userServer.DownloadExpertWorkspace(description);
            Dictionary<string, string> buff = null;
            if (task == null)
            {
                return new Dictionary<string, string>();
            }
            AutoResetEvent resetEvent = new AutoResetEvent(false);
            task.ContinueWith(task1 =>
            {
                if (task1.Exception == null && !task1.IsCanceled)
                    buff = task1.Result;
                resetEvent.Set();
            });
            resetEvent.WaitOne(TimeSpan.FromSeconds(60));
            if (buff == null)
            {
                return new Dictionary<string, string>();
            }
            return buff;
        }

        #endregion

        #region EventArgs Handlers

        /// <summary>
        /// Re-raises the server's event with this manager as sender and the same args; skipped when
        /// nobody subscribes.
        /// </summary>
        private void UserServerOnWorkspaceUpdated(object sender, ExpertWorkspacesEventArgs args)
        {
            if (WorkspaceUpdated != null)
                WorkspaceUpdated(this, args);
        }

        #endregion
    }
}
