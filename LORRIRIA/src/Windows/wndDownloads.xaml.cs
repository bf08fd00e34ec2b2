/*
 * Turns the tree selection into a list of download items, and CreateDownloadItems gives each item
 * its target path. The items are saved one by one, and a clash with an existing file is settled
 * through a prompt. The loop keeps a count of saved files and a list of errors, and reports both
 * in one message at the end.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Lists what the server offers for download (workspaces, systems, scripts, indicators, charts,
    /// templates) and saves the chosen files into their folders. A file that exists already is
    /// replaced, renamed or skipped as the user says.
    /// </summary>
    public partial class wndDownloads : Window
    {
        public wndDownloads()
        {
            InitializeComponent();
            tvDownloads.ItemsSource = Core.GlobalCore.Connector.Downloads;
        }

        private void BtnDownload_OnClick(object sender, RoutedEventArgs e)
        {
            // The selection can be a single item, a folder (all its items) or the root (every
            // folder's items). Anything else, or no selection, leaves the list empty and the click
            // does nothing.
            var selected = tvDownloads.SelectedItem;
            var items = new List<DownloadItem>();
            if (selected is DownloadItem)
                items.Add((DownloadItem)selected);
            else if (selected is Folder)
                items.AddRange(((Folder)selected).Items);
            else if (selected is Downloads)
                items.AddRange(((Downloads)selected).Folders.SelectMany(f => f.Items));

            if (items.Count == 0)
                return;

            var errors = new StringBuilder();
            var downloaded = 0;
            var replaceAll = false;
            // Each pair holds the target path as Key and the item as Value. The item goes to
            // DownloadFiles and names the file in error lines.
            foreach (var pair in Core.GlobalCore.CreateDownloadItems(items))
            {
                var path = pair.Key;
                // Once ReplaceAll is chosen, no later clash is asked about; this file and every
                // later existing one are overwritten.
                if (File.Exists(path) && !replaceAll)
                {
                    var dlg = new wndDownloadFileExists { Owner = this };
                    dlg.SetOldPath(path);
                    dlg.ShowDialog();
                    // Cancel stops the whole run but still shows the summary of what was saved
                    // before it.
                    if (dlg.Result == SaveFileResult.Cancel)
                        break;
                    if (dlg.Result == SaveFileResult.Skip)
                        continue;
                    if (dlg.Result == SaveFileResult.ReplaceAll)
                        replaceAll = true;
                    // Rename asks for another name with the same extension filter, and closing
                    // that dialog skips this file. Any other answer falls through to the download
                    // at the original path.
                    if (dlg.Result == SaveFileResult.Rename)
                    {
                        var saveDialog = new SaveFileDialog
                                             {
                                                 InitialDirectory = Path.GetDirectoryName(path),
                                                 FileName = Path.GetFileName(path),
                                                 Filter = "*" + Path.GetExtension(path) + "|*" + Path.GetExtension(path)
                                             };
                        // The picked name may itself exist. Only the save dialog's own overwrite
                        // prompt guards it, and replaceAll is not consulted.
                        if (saveDialog.ShowDialog(this) != true)
                            continue;
                        path = saveDialog.FileName;
                    }
                }

                // A null or empty string is counted as success; any other text is recorded as that
                // file's error.
                var error = Core.GlobalCore.DownloadFiles(path, pair.Value);
                if (string.IsNullOrEmpty(error))
                    downloaded++;
                else
                    errors.AppendLine(pair.Value.Name + ": " + error);
            }

            // For example, 3 saved files and one failure give "Downloaded 3 file(s)." followed by
            // the error line, shown with a warning icon.
            MessageBox.Show(this, string.Format("Downloaded {0} file(s).", downloaded) +
                                  (errors.Length > 0 ? "\n" + errors : string.Empty),
                            "Info", MessageBoxButton.OK, errors.Length > 0 ? MessageBoxImage.Warning : MessageBoxImage.Information);
        }
    }
}
