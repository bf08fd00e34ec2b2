/*
 * Sends one HTML email through an SMTP server described by a SenderMailOptions object. The options
 * supply the sender address, login, host and port, and they compare to each other by account,
 * password, host and port.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace LORRIRIA {
    public static class MailHelper {
        public static void SendEmail(SenderMailOptions options, string email
            , string subject, string body
            , params Attachment[] attachments) {
            // The client is disposed when this block exits, whether Send returns or throws.
            using (var client = new SmtpClient(options.SmtpAddress, options.SmtpPort)) {
                client.Credentials = new NetworkCredential(options.Account, options.Password);
                // SSL is always turned on, because the options have no setting for it.
                client.EnableSsl = true;

                var mail = new MailMessage
                {
                    From = new MailAddress(options.From),
                    Subject = subject,
                    Body = body,
                    IsBodyHtml = true
                };
                // Both a null params array and null entries are skipped; for example, passing
                // (null, file) attaches only file.
                if (attachments != null) {
                    foreach (var attach in attachments.Where(a => a != null)) {
                        mail.Attachments.Add(attach);
                    }
                }

                // Only one recipient is added; the string goes through MailAddressCollection
                // parsing.
                mail.To.Add(email);
                client.Send(mail);
            }
        }
    }

    public class SenderMailOptions {
        public string From { get; set; }

        public string Account { get; set; }
        public string Password { get; set; }
        public string SmtpAddress { get; set; }
        public int SmtpPort { get; set; }

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            var options = obj as SenderMailOptions;
            if (options == null) {
                return false;
            }

            // The account and host compare ignoring case, and the password compares exactly; From
            // plays no part in equality.
            return Account.Equals(options.Account, StringComparison.OrdinalIgnoreCase)
                   && Password.Equals(options.Password) &&
                   SmtpAddress.Equals(options.SmtpAddress, StringComparison.OrdinalIgnoreCase) &&
                   SmtpPort == options.SmtpPort;
        }

        public override int GetHashCode() {
            return Account.ToLower().GetHashCode() + Password.GetHashCode() + SmtpAddress.ToLower().GetHashCode() +
                   SmtpPort;
        }
    }
}
