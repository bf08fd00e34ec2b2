/*
 * Saves and loads workspace snapshots, either as an XML file at a path the caller gives or as
 * serialized bytes turned into text. Every save and load passes the same extra known types, so the
 * chart workspaces, string lists, basket orders and style settings inside a snapshot can be
 * written and read back. Separately, it keeps in memory a list of the open expert workspaces,
 * holding only their ID and name. The ISettingsManager load and save calls move that list to and
 * from one file in the settings folder. A failure is logged and handed back as a failed Result, an
 * empty string or null rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LORRIRIA.Chart;
using LORRIRIA.Classes.AppColors;
using LORRIRIA.Helper;
using LORRIRIA.Interfaces;
using LORRIRIA.Windows;
using NDepend.Path;
using NLog;

namespace LORRIRIA.SettingsManagers
{
    /// <summary>
    /// Writes and reads workspace files (XML, like charts), and keeps in the settings folder the
    /// expert workspaces that were open, to be opened again at the next start.
    /// </summary>
    public class WorkspaceSettingsManager : ISettingsManager
    {
        public static readonly string WorkspaceExtension = ".wsp";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// File name
        /// </summary>
        private const String SettingsFileName = @"ExpertWorkspaces.set";

        /// <summary>
        /// Fixed at construction as the settings directory's child file with SettingsFileName; it
        /// is the only path LoadSettings and SaveSettings touch.
        /// </summary>
        private readonly IAbsoluteFilePath _settingsFile;

        /// <summary>
        /// The window contents a workspace keeps besides the charts' styles.
        /// </summary>
        private static readonly Type[] WorkspaceTypes =
            new[] { typeof(ChartWorkspace), typeof(List<string>), typeof(BasketOrder) }.Concat(BaseStyleSetting.KnownTypes).ToArray();

        /// <summary>
        /// SetExpertWspList puts a new list object here, while LoadSettings and ClearExpertWspList
        /// empty the current one, so a reference kept by another class only follows changes until
        /// the next SetExpertWspList.
        /// </summary>
        public List<ExpertWorkspaceRestoreItem> ExpertWorkspaces { get; private set; }

        public WorkspaceSettingsManager(IAbsoluteDirectoryPath settingsDirectory)
        {
            _settingsFile = settingsDirectory.GetChildFileWithName(SettingsFileName);
            ExpertWorkspaces = new List<ExpertWorkspaceRestoreItem>();
        }

        void ISettingsManager.LoadSettings()
        {
            // Emptied first, so a missing or unreadable file ends with an empty list and not the
            // previous content.
            ExpertWorkspaces.Clear();
            if (!_settingsFile.Exists)
                return;
            try
            {
                ExpertWorkspaces.AddRange(SerializerHelper.XmlDeserialize<List<ExpertWorkspaceRestoreItem>>(File.ReadAllText(_settingsFile.ToString())));
            }
            catch (Exception e)
            {
                Logger.ErrorException("", e);
            }
        }

        void ISettingsManager.SaveSettings()
        {
            try
            {
                File.WriteAllText(_settingsFile.ToString(), SerializerHelper.XmlSerialize(ExpertWorkspaces.ToList()));
            }
            catch (Exception e)
            {
                Logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// The open expert workspaces, by ID and name, replace the kept ones.
        /// </summary>
        public void SetExpertWspList(IEnumerable<ExpertWorkspace> workspaces)
        {
            ExpertWorkspaces = workspaces.Select(p => new ExpertWorkspaceRestoreItem { ID = p.ID, Name = p.Name }).ToList();
        }

        public void ClearExpertWspList()
        {
            ExpertWorkspaces.Clear();
        }

        public Result SaveWorkspace(WorkspaceSaveItem workspace, string path)
        {
            try
            {
                // The same WorkspaceTypes array goes to each save and load here, which keeps the
                // files and bytes written here readable by the matching load.
                Core.XmlSerialize(typeof(WorkspaceSaveItem), path, workspace, WorkspaceTypes);
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to save workspace: " + exception);
                // Only the exception's message reaches the caller; the full exception goes to the
                // log.
                return Result.False(exception.Message);
            }
            return Result.True;
        }

        /// <summary>
        /// The workspace as text, for the cloud and the expert workspaces; empty when it fails.
        /// </summary>
        public string SaveWorkspace(WorkspaceSaveItem workspace)
        {
            try
            {
                // The bytes become text through the system's default encoding, so turning the text
                // back into bytes for LoadWorkspace(byte[]) needs that same encoding.
                return Encoding.Default.GetString(Core.ByteSerialize(typeof(WorkspaceSaveItem), workspace, WorkspaceTypes));
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to save workspace: " + exception);
                return string.Empty;
            }
        }

        /// <summary>
        /// Null when the file can't be read.
        /// </summary>
        public WorkspaceSaveItem LoadWorkspace(string path)
        {
            try
            {
                return Core.XmlDeserialize(typeof(WorkspaceSaveItem), path, WorkspaceTypes) as WorkspaceSaveItem;
            }
            catch (Exception exception)
            {
                // Logged only as a warning, and the null return means every caller has to check
                // the result before using it.
                Logger.Warn("Failed to load workspace: " + exception);
                return null;
            }
        }

        public WorkspaceSaveItem LoadWorkspace(byte[] data)
        {
            try
            {
                return Core.ByteDeserialize(typeof(WorkspaceSaveItem), data, WorkspaceTypes) as WorkspaceSaveItem;
            }
            catch (Exception exception)
            {
                Logger.Warn("Failed to load workspace: " + exception);
                return null;
            }
        }
    }
}
