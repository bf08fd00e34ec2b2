using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading;
using NLog;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// Gathers notification e-mails for a short while and sends what has gathered for each address
    /// and subject as one message through MailHelper, so a burst of events does not become a burst
    /// of mails.
    /// </summary>
    public class DelayedEmailsSender
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// How long a message waits for others to join it.
        /// </summary>
        private static readonly TimeSpan Delay = TimeSpan.FromSeconds(30);

        private readonly object _locker = new object();
        private readonly List<PendingEmail> _pending = new List<PendingEmail>();
        private readonly Timer _timer;

        public DelayedEmailsSender()
        {
            _timer = new Timer(state => ForceSendEmails(), null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Queues the body for every address; the first message queued starts the wait.
        /// </summary>
        public void SendEmail(IEnumerable<string> emails, string body, string subject)
        {
            lock (_locker)
            {
                if (_pending.Count == 0)
                    _timer.Change(Delay, Timeout.InfiniteTimeSpan);

                foreach (string email in emails.Where(email => !string.IsNullOrEmpty(email)))
                    _pending.Add(new PendingEmail { Email = email, Subject = subject, Body = body });
            }
        }

        /// <summary>
        /// Sends everything queued now, one message per address and subject with the bodies in the
        /// order they came. A failed address is logged and the others still go.
        /// </summary>
        public void ForceSendEmails()
        {
            List<PendingEmail> pending;
            lock (_locker)
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                pending = _pending.ToList();
                _pending.Clear();
            }

            foreach (var group in pending.GroupBy(p => new { p.Email, p.Subject }))
            {
                var body = new StringBuilder();
                foreach (PendingEmail email in group)
                    body.Append(email.Body).Append("<br/>");

                try
                {
                    MailHelper.SendEmail(Core.SenderMailOptions, group.Key.Email, group.Key.Subject, body.ToString(), new Attachment[0]);
                }
                catch (Exception e)
                {
                    Logger.Error("Failed to send email to: " + group.Key.Email, e);
                }
            }
        }

        private class PendingEmail
        {
            public string Email { get; set; }
            public string Subject { get; set; }
            public string Body { get; set; }
        }
    }
}
