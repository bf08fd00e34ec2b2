/*
 * Wraps the asynchronous cloud-item calls of an IUserServer in blocking methods. Each method
 * starts the server task and attaches a continuation. The continuation stores the result only if
 * the task ran to completion, then signals an AutoResetEvent. The method waits on that event for
 * at most 30 seconds, so the caller gets a result, or a fallback of null or an empty array, within
 * about that time, even when the task fails, is cancelled or runs slowly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.CloudEntities;

namespace LORRIRIA.UserServer.CloudManagers
{
    public class CloudItemsManager
    {
        private readonly IUserServer _userServer;

        /// <summary>
        /// Returns a copy made by ToList, so callers can iterate over it or change it without
        /// touching the server's observable collection. When there is no server it returns an empty
        /// list.
        /// </summary>
        public List<CloudDescriptor> CloudDescriptors
        {
            get
            {
                if (_userServer == null)
                {
                    return new List<CloudDescriptor>();
                }

                return _userServer.CloudDescriptors.ToList();
            }
        }

        /// <summary>
        /// Of all the members, only CloudDescriptors checks for a null server; every other method
        /// calls through it directly.
        /// </summary>
        public CloudItemsManager(IUserServer userServer)
        {
            _userServer = userServer;
        }

        public TaskResult UploadCloudItem(CloudDescriptor descriptor)
        {
            var task = _userServer.UploadCloudItem(descriptor);
            // A null task from the server is reported as a null result, the same value that a
            // faulted or unfinished task gives.
            if (task == null)
            {
                return null;
            }

            TaskResult result = null;
            var resetEvent = new AutoResetEvent(false);

            task.ContinueWith(t =>
            {
                // The result is read only when the task completed. Set is always called, so a
                // faulted task does not keep the caller waiting the full 30 seconds.
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    result = t.Result;
                }
                resetEvent.Set();
            });
            // Stops waiting after 30 seconds and returns whatever the continuation has stored by
            // then, or null if it has stored nothing.
            resetEvent.WaitOne(TimeSpan.FromSeconds(30));

            return result;
        }

        public TaskResult RemoveCloudItem(CloudDescriptor descriptor)
        {
            var task = _userServer.RemoveCloudItem(descriptor);
            if (task == null)
            {
                return null;
            }

            TaskResult result = null;
            var resetEvent = new AutoResetEvent(false);

            task.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    result = t.Result;
                }
                resetEvent.Set();
            });
            resetEvent.WaitOne(TimeSpan.FromSeconds(30));

            return result;
        }

        public TaskResult RenameCloudItem(CloudDescriptor descriptor)
        {
            var task = _userServer.RenameCloudItem(descriptor);
            if (task == null)
            {
                return null;
            }

            TaskResult result = null;
            var resetEvent = new AutoResetEvent(false);

            task.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    result = t.Result;
                }
                resetEvent.Set();
            });
            resetEvent.WaitOne(TimeSpan.FromSeconds(30));

            return result;
        }

        /// <summary>
        /// The server delivers the item as a string, which is turned into bytes with
        /// Encoding.Default, the platform's default encoding. A null task, a failed task or an
        /// empty string all become a zero-length array.
        /// </summary>
        public byte[] DownloadCloudItem(CloudDescriptor descriptor)
        {
            var task = _userServer.DownloadCloudItem(descriptor);
            if (task == null)
            {
                return new byte[0];
            }

            string buff = null;
            var resetEvent = new AutoResetEvent(false);

            task.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    buff = t.Result;
                }
                resetEvent.Set();
            });
            resetEvent.WaitOne(TimeSpan.FromSeconds(30));

            if (string.IsNullOrEmpty(buff))
            {
                return new byte[0];
            }

            return Encoding.Default.GetBytes(buff);
        }

        /// <summary>
        /// Only waits for the refresh to finish and ignores the task's result, so a failed refresh
        /// is not reported to the caller.
        /// </summary>
        public void UpdateCloudItemsList(CloudDescriptor descriptor)
        {
            var task = _userServer.UpdateCloudItemsList(descriptor);
            if (task == null)
            {
                return;
            }

            var resetEvent = new AutoResetEvent(false);

            task.ContinueWith(t =>
            {
                resetEvent.Set();
            });
            resetEvent.WaitOne(TimeSpan.FromSeconds(30));
        }
    }
}
