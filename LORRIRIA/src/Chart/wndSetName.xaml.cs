/*
 * Asks for a name in a dialog. OK accepts only text that is not blank, has no invalid file-name
 * characters, and passes the optional NameValidator. Each failed check shows a message and keeps
 * the dialog open. Cancel sets DialogResult to false.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Interaction logic for wndSetName.xaml
    /// </summary>
    public partial class wndSetName
    {
        public wndSetName(string name = "")
        {
            InitializeComponent();

            // The prefilled name is selected so that typing replaces it.
            txtName.Focus();
            txtName.Text = name;
            txtName.SelectAll();
        }

        /// <summary>
        /// Returns false to reject a name as already in use. When it is null, that check is
        /// skipped.
        /// </summary>
        public Predicate<string> NameValidator;

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(txtName.Text))
            {
                MessageBox.Show("Please enter valid name");
                return;
            }

            // IndexOfAny returns -1 when the text contains none of the characters.
            if (txtName.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                string chars = String.Join(", ", Path.GetInvalidFileNameChars());
                MessageBox.Show("Invalid name. Name can't contain any of the following characters:  " + chars.Substring(0, chars.Length - 3));
                return;
            }

            if (NameValidator != null && !NameValidator(txtName.Text))
            {
                MessageBox.Show("Name is already used.");
                return;
            }

            DialogResult = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Drops the caller's delegate when the window closes.
            NameValidator = null;
        }
    }
}
