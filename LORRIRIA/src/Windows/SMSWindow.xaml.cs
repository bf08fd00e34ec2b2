/*
 * Holds a plain carrier, domain and category record, plus a dialog that asks how to resolve a save
 * conflict for a file path. The caller passes the conflicting path to SetOldPath, shows the
 * window, and reads Result after it closes; a successful OK also sets NewPath. Reset restores the
 * controls and Result so one instance can be reused, while currentlyAddedFileNames keeps growing
 * across uses.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using LORRIRIA.Helpers;

namespace LORRIRIA.Windows
{
    class CarrierDomain
    {
        public string Carrier { get; set; }
        public string Domain { get; set; }
        public string Category { get; set; }
    }

    /// <summary>
    /// Interaction logic for wndDownloadFileExists.xaml
    /// </summary>
    public partial class wndDownloadFileExists : Window
    {
        /// <summary>
        /// Paths accepted by OK. Nothing here clears it, Reset included, so a name accepted once is
        /// refused on every later prompt even if that file was never written.
        /// </summary>
        public List<string> currentlyAddedFileNames = new List<string>();

        public wndDownloadFileExists()
        {
            InitializeComponent();
            // Starts as Cancel, so closing by the window frame without pressing a button reports
            // Cancel.
            this.Result = SaveFileResult.Cancel;
        }

        public SaveFileResult Result { get; private set; }

        public string OldPath { get; set; }
        public string NewPath { get; private set; }

        public void Reset()
        {
            tbxNewName.Text = string.Empty;
            stackPanelNewName.Visibility = Visibility.Collapsed;
            btnOk.Visibility = Visibility.Collapsed;
            btnRename.Visibility = Visibility.Visible;
            btnReplace.Visibility = Visibility.Visible;
            // After Reset, closing without a button reports Cancel.
            this.Result = SaveFileResult.Cancel;
        }
        public void SetOldPath(string oldPath)
        {
            this.txtMessage.Text = oldPath;
            this.OldPath = oldPath;
        }
        private void btnReplace_Click(object sender, RoutedEventArgs e)
        {
            this.Result = SaveFileResult.Replace;
            this.Close();
        }

        private void btnReplaceAll_Click(object sender, RoutedEventArgs e)
        {
            this.Result = SaveFileResult.ReplaceAll;
            this.Close();
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            this.Result = SaveFileResult.Rename;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = SaveFileResult.Cancel;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            bool result = true;
            // Blank names are rejected first and only then checked for forbidden characters, so
            // each click shows at most one message.
            if (string.IsNullOrWhiteSpace(this.tbxNewName.Text))
            {
                MessageBox.Show("Please, provide new file name");
                result = false;
            }
            else if (this.tbxNewName.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show("Invalid file name characters");
                result = false;
            }

            if (result)
            {
                // Keeps the old folder and extension: typing report for C:\out\data.csv gives
                // C:\out\report.csv.
                string newPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.OldPath), tbxNewName.Text + System.IO.Path.GetExtension(this.OldPath));
                // Names accepted earlier count as taken even when no such file exists on disk.
                if (System.IO.File.Exists(newPath) || currentlyAddedFileNames.Contains(newPath) == true)
                {
                    MessageBox.Show("File with the same name already exists");
                    result = false;
                }
                if (result)
                {
                    // The window closes only on a valid, unused name; otherwise it stays open for
                    // another try. Result is left unchanged here.
                    this.NewPath = newPath;
                    currentlyAddedFileNames.Add(newPath);
                    this.Close();
                }
            }
        }

        private void SetRenameMode()
        {
        }
    }
}
