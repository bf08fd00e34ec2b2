/*
 * Lets the user write a bug report or feature request and mails it as HTML. The constructor flag
 * picks the heading text and the receiver, and the constructor fixes the SMTP sender settings.
 * Send validates both text boxes and builds the body from the form, the user's e-mail and the
 * assembly name. It passes the body to MailHelper.SendEmail with no attachments.
 */
using System;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORRIRIA.Windows
{
    public partial class wndSendEmail : Window
    {
        #region Fields

        private SenderMailOptions _senderMailOptions;
        private readonly string _receiver = string.Empty;

        private const string FeatureReceiver = "features@support.example";
        private const string BugReceiver = "bugs@support.example";

        private bool _isFeature;

        #endregion

        #region Constructor

        public wndSendEmail(bool isFeature = false)
        {
            InitializeComponent();
            _isFeature = isFeature;
            if (isFeature)
            {
                txtTitle.Text = "Feature Request";
                _receiver = FeatureReceiver;
            }
            else
            {
                txtTitle.Text = "Bug Report";
                _receiver = BugReceiver;
            }
            // One set of sender settings is built per window and reused for every send attempt.
            _senderMailOptions = new SenderMailOptions
            {
                From = "reports@mailer.example",
                Account = "YOUR_SMTP_ACCOUNT",
                Password = "YOUR_SMTP_PASSWORD",
                SmtpAddress = "email-smtp.us-east-1.amazonaws.com",
                SmtpPort = 587
            };
        }
        #endregion

        #region Events

        private void Data_OnTextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Both fields are checked every time, so each box gets its border colour. A trimmed length
        /// of at least 3 passes, so "ab " (length 2 after Trim) fails and turns that box's border
        /// light salmon.
        /// </summary>
        private bool ValidateData()
        {
            var result = true;
            if (txtSubject.Text.Trim().Length < 3)
            {
                result = false;
                txtSubject.BorderBrush = Brushes.LightSalmon;
            }
            else
            {
                txtSubject.BorderBrush = Brushes.LightGreen;
            }
            if (txtMsg.Text.Trim().Length < 3)
            {
                result = false;
                txtMsg.BorderBrush = Brushes.LightSalmon;
            }
            else
            {
                txtMsg.BorderBrush = Brushes.LightGreen;
            }
            return result;
        }

        /// <summary>
        /// Field text goes into the HTML unchanged, behind bold labels with blank lines between
        /// fields. The subject is also passed separately as the mail subject.
        /// </summary>
        private string FormBody()
        {
            var body = new StringBuilder();
            body.Append("<b>Type: </b>");
            body.Append(txtTitle.Text);
            body.Append("<br><br>");
            body.Append("<b>EMail: </b>");
            body.Append(Core.GlobalCore.Connector.UserEmail);
            body.Append("<br><br>");
            body.Append("<b>Subject: </b>");
            body.Append(txtSubject.Text);
            body.Append("<br><br>");
            body.Append("<b>User message: </b>");
            body.Append(txtMsg.Text);
            body.Append("<br><br>");
            body.Append("<b>Version: </b>");
            // The full assembly name includes the version, so the report shows which build sent
            // it.
            body.Append(Assembly.GetExecutingAssembly().GetName().FullName);
            body.Append("<br><br>");
            return body.ToString();
        }

        private void BtnSend_OnClick(object sender, RoutedEventArgs e)
        {
            if (ValidateData())
            {
                try
                {
                    // On failure the error is shown and the window stays open with the text
                    // intact. Only a successful send closes it.
                    MailHelper.SendEmail(_senderMailOptions, _receiver, txtSubject.Text, FormBody(), new Attachment[0]);
                    MessageBox.Show("Message sent.", "Sent", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to send message: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                Close();
            }
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
