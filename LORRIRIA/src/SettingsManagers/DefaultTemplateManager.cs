/*
 * Keeps the list of chart template files the user can pick from, and which one is the default, and
 * stores that choice in an XML settings file. LoadSettings writes the bundled templates from
 * embedded resources into the default-template folder, scans both folders into one observable
 * list, and marks the saved selection as the default again. A FileSystemWatcher on the user
 * templates folder keeps the list in step with files created, deleted or renamed outside the app,
 * handling each change on the main window dispatcher. Handlers on the collection and on its items
 * move the default flag when the default is removed, and save settings when the default or its
 * path changes. The remaining methods load, save, rename, delete and apply templates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using JetBrains.Annotations;
using LORRIRIA.Chart;
using LORRIRIA.Classes.AppColors;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using NDepend.Path;
using NLog;

namespace LORRIRIA.SettingsManagers
{
    public class DefaultTemplateManager : ISettingsManager, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances; the load and save paths log failures here rather than throwing.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IAbsoluteDirectoryPath _templatesDirectory;
        private readonly IAbsoluteDirectoryPath _defaultTemplateDirectory;
        /// <summary>
        /// Name of the XML file, inside the settings directory, that holds TemplateManagerSettings.
        /// </summary>
        private const string SettingsFileName = "settings.set";
        /// <summary>
        /// Replaced wholesale by LoadSettings; the item change handlers update SelectedTemplate and
        /// save it straight away.
        /// </summary>
        protected TemplateManagerSettings Settings;
        private readonly IAbsoluteFilePath _settingsFilePath;
        /// <summary>
        /// Read-only view over _templates that callers bind to; all changes go through _templates
        /// so that TemplatesOnCollectionChanged sees them.
        /// </summary>
        public ReadOnlyObservableCollection<ITemplateInfo> Templates { get; private set; }
        /// <summary>
        /// Uses the reset-notifying variant so that Clear reports the removed items, which lets
        /// their PropertyChanged handlers be detached.
        /// </summary>
        private readonly ResetNotifyObservableCollection<ITemplateInfo> _templates;
        /// <summary>
        /// Maps each bundled file name in the default-template folder to the embedded resource it
        /// is copied from. The user custom template is seeded from the same resource as the first
        /// bundled template.
        /// </summary>
        private readonly Dictionary<string, string> _defaultTemplateToResource = new Dictionary<string, string>
        {
            { UserCustomTemplateFileName, "LORRIRIA.DefaultTemplate_1_White Blue.stt" },
            { "DefaultTemplate_1_White Blue.stt", "LORRIRIA.DefaultTemplate_1_White Blue.stt" },
            { "DefaultTemplate_2_Black Green.stt", "LORRIRIA.DefaultTemplate_2_Black Green.stt" },
            { "DefaultTemplate_3_Red Green.stt", "LORRIRIA.DefaultTemplate_3_Red Green.stt" }
        };
        /// <summary>
        /// Watches only the user templates folder, not the default-template folder, and only for
        /// creations, deletions and renames.
        /// </summary>
        private readonly FileSystemWatcher _watcher;
       
        /// <summary>
        /// Only builds state and starts the watcher; the list stays empty until
        /// ISettingsManager.LoadSettings is called.
        /// </summary>
        public DefaultTemplateManager(IAbsoluteDirectoryPath settingsDirectory, IAbsoluteDirectoryPath templatesDirectory, IAbsoluteDirectoryPath defaultTemplateDirectory)
        {
            _templatesDirectory = templatesDirectory;
            _defaultTemplateDirectory = defaultTemplateDirectory;
            _settingsFilePath = settingsDirectory.GetChildFileWithName(SettingsFileName);
            Settings = new TemplateManagerSettings();
            _templates = new ResetNotifyObservableCollection<ITemplateInfo>();
            Templates = new ReadOnlyObservableCollection<ITemplateInfo>(_templates);
            _templates.CollectionChanged += TemplatesOnCollectionChanged;
            
            // The watcher is enabled here and stops raising events only after Cleanup.
            _watcher = new FileSystemWatcher(templatesDirectory.ToString());
            _watcher.Filter = "*" + Core.TemplateExtension;
            _watcher.Created += WatcherOnCreated;
            _watcher.Deleted += WatcherOnDeleted;
            _watcher.Renamed += WatcherOnRenamed;
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// FileSystemWatcher raises events on a worker thread, so the collection change is posted
        /// to the main window dispatcher and runs on its thread.
        /// </summary>
        private void WatcherOnCreated(object sender, FileSystemEventArgs e)
        {
            Core.GlobalCore.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                var file = e.FullPath.ToAbsoluteFilePath();
                // Skips files that are already listed, for example a file this manager has just
                // added itself, so that the same path is not listed twice.
                if (_templates.Cast<TemplateInfo>().SingleOrDefault(info => info.Path.Equals(file)) == null)
                {
                    _templates.Add(new TemplateInfo { Path = e.FullPath.ToAbsoluteFilePath() });
                }
            }));
        }

        /// <summary>
        /// Posted to the dispatcher for the same reason as in WatcherOnCreated. If no entry matches
        /// the deleted path, Remove is passed null.
        /// </summary>
        private void WatcherOnDeleted(object sender, FileSystemEventArgs e)
        {
            Core.GlobalCore.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    var file = e.FullPath.ToAbsoluteFilePath();
                    var info = _templates.Cast<TemplateInfo>().SingleOrDefault(i => i.Path.Equals(file));
                    _templates.Remove(info);
                }));
        }

        /// <summary>
        /// Changes the Path of the existing entry instead of replacing it, so its default flag
        /// survives. If the entry is the default, ItemOnPropertyChanged saves the new path.
        /// </summary>
        private void WatcherOnRenamed(object sender, RenamedEventArgs e)
        {
            Core.GlobalCore.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    var oldFile = e.OldFullPath.ToAbsoluteFilePath();
                    // When Rename in this class moved the file, the entry already has the new path
                    // by the time this runs, so no entry matches and nothing changes.
                    var info = _templates.Cast<TemplateInfo>().SingleOrDefault(i => i.Path.Equals(oldFile));
                    if (info != null)
                    {
                        info.Path = e.FullPath.ToAbsoluteFilePath();
                    }
                }));
        }

        /// <summary>
        /// Serialized as XML into settings.set; SelectedTemplate holds the full path of the default
        /// template file.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        [Serializable]
        public class TemplateManagerSettings
        {
            public string SelectedTemplate { get; set; }
        }

        /// <summary>
        /// Single throws unless exactly one listed template has the custom-template name, so
        /// LoadSettings must have run first.
        /// </summary>
        public ChartTemplate GetUserCustomTemplate()
        {
            var info = Templates.Single(i =>i.Name == UserCustomTemplateName);
            return GetTemplate(info);
        }

        /// <summary>
        /// Passes true so the write is allowed even though the file sits in the protected
        /// default-template folder.
        /// </summary>
        public void SetUserCustomTemplate(ChartTemplate template)
        {
            var info = (TemplateInfo)Templates.Single(i=>i.Name == UserCustomTemplateName);
            SaveChartTemplate(template, info.Path, true);
        }

        /// <summary>
        /// Loads a fresh copy from disk on every call, and always turns event markers on in that
        /// copy; the file is not changed.
        /// </summary>
        public ChartTemplate GetDefaultTemplate()
        {
            var info = Templates.Single(i => i.IsDefault);
            var template = GetTemplate(info);
            if (template != null)
            {
                template.ShowEventMarkers = true;
            }
            return template;
        }

        /// <summary>
        /// Returns null when the file cannot be read or deserialized, because LoadChartTemplate
        /// logs the error and swallows it.
        /// </summary>
        [CanBeNull]
        public ChartTemplate GetTemplate([NotNull] ITemplateInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException();
            }
            return LoadChartTemplate(((TemplateInfo)info).Path);
        }

        /// <summary>
        /// Returns the listed entry for a known path. For an unlisted path it either throws or,
        /// when allowed, returns a new entry that is not added to the collection and so is not
        /// watched or saved.
        /// </summary>
        public ITemplateInfo GetTemplateInfoByFile(IAbsoluteFilePath file, bool allowNotDefaultLocations)
        {
            var info = _templates.Cast<TemplateInfo>().SingleOrDefault(i => i.Path.Equals(file));
            if (info != null)
            {
                return info;
            }
            if (!allowNotDefaultLocations)
            {
                throw new ArgumentException("Template is outside of 'Chart Templates' location");
            }
            return new TemplateInfo { Path = file, IsDefault = false, IsLocked = false };
        }

        /// <summary>
        /// Attaches or detaches ItemOnPropertyChanged as items enter and leave the collection, so
        /// only listed entries update the settings.
        /// </summary>
        private void TemplatesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (TemplateInfo info in e.NewItems)
                    {
                        info.PropertyChanged += ItemOnPropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (TemplateInfo info in e.OldItems)
                    {
                        info.PropertyChanged -= ItemOnPropertyChanged;
                        // When the default is removed, the first remaining entry becomes the
                        // default, so a default stays in place as long as the list is not empty.
                        if (info.IsDefault)
                        {
                            if (Templates.Count > 0)
                            {
                                var newDefault = Templates.Cast<TemplateInfo>().First();
                                newDefault.IsDefault = true;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (TemplateInfo info in e.OldItems)
                    {
                        info.PropertyChanged -= ItemOnPropertyChanged;
                        if (info.IsDefault)
                        {
                            if (Templates.Count > 0)
                            {
                                var newDefault = Templates.Cast<TemplateInfo>().First();
                                newDefault.IsDefault = true;
                            }
                        }
                    }
                    break;
                // Plain Reset notifications do not carry the cleared items, so only the
                // reset-notifying argument type can detach the handlers.
                case NotifyCollectionChangedAction.Reset:
                    var resetEvent = e as ResetNotifyCollectionChangedEventArgs;
                    if (resetEvent == null)
                    {
                        return;
                    }
                    foreach (TemplateInfo info in resetEvent.ClearedItems)
                    {
                        info.PropertyChanged -= ItemOnPropertyChanged;
                    }
                    break;
            }
        }

        /// <summary>
        /// Saves the path of the default template whenever an entry becomes default, or the default
        /// entry's path changes after a rename. When IsDefault is cleared, nothing is saved.
        /// </summary>
        private void ItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDefault")
            {
                var info = (TemplateInfo)sender;
                if (info.IsDefault)
                {
                    Settings.SelectedTemplate = info.Path.ToString();
                    ((ISettingsManager)this).SaveSettings();
                }
            }
            else if (e.PropertyName == "Path")
            {
                var info = (TemplateInfo)sender;
                if (info.IsDefault)
                {
                    Settings.SelectedTemplate = info.Path.ToString();
                    ((ISettingsManager)this).SaveSettings();
                }
            }
        }

        /// <summary>
        /// Steps run in a fixed order: read settings, rewrite the bundled files, rescan both
        /// folders, then mark the default. Marking it last means the entries already have their
        /// handlers attached.
        /// </summary>
        void ISettingsManager.LoadSettings()
        {
            try
            {
                Settings = Core.XmlDeserialize(typeof(TemplateManagerSettings), _settingsFilePath.ToString(),
                    new[] { typeof(ChartSelection), typeof(ATSSymbolsWrapper), typeof(LORRIRIA.CustomControls.TradingSystemSymbols) }) as TemplateManagerSettings;
            }
            catch(Exception exc)
            {
                // If the settings file is missing or corrupt, the error is logged and the code
                // starts from empty settings instead of failing.
                Logger.Error(exc);
                Settings = new TemplateManagerSettings();
            }
            // The deserializer result goes through an "as" cast, so a file holding a different
            // type also leaves Settings null.
            if (Settings == null)
            {
                Settings = new TemplateManagerSettings();
            }
            RestoreDefaultTemplates();
            var templates = LoadChartTemplates();
            // Clear runs before the new entries are added, so entries from an earlier load are
            // detached and dropped; the entry objects are new each time.
            _templates.Clear();
            foreach (var template in templates)
            {
                _templates.Add(template);
            }
            if (string.IsNullOrWhiteSpace(Settings.SelectedTemplate))
            {
                // First throws if the scan found no templates. Otherwise the first entry is the
                // first bundled template, because bundled files are added and sorted before user
                // files.
                var info = (TemplateInfo)_templates.First();
                info.IsDefault = true;
            }
            else
            {
                var cast = _templates.Cast<TemplateInfo>();
                // Paths are compared as path objects, not as strings. A saved path that no longer
                // exists falls back to the first entry.
                var info = cast.FirstOrDefault(i => i.Path.Equals(Settings.SelectedTemplate.ToAbsoluteFilePath()));
                if (info == null)
                {
                    var defaultTemplate = (TemplateInfo)_templates.First();
                    defaultTemplate.IsDefault = true;
                }
                else
                {
                    info.IsDefault = true;
                }
            }
        }

        /// <summary>
        /// Rewrites every bundled template on each load, truncating any edits. The custom template
        /// file is kept once it exists, unless Reset has set _resetCustomTemplate.
        /// </summary>
        private void RestoreDefaultTemplates()
        {
            if (!_defaultTemplateDirectory.Exists)
            {
                Directory.CreateDirectory(_defaultTemplateDirectory.ToString());
            }
            foreach (var key in _defaultTemplateToResource)
            {
                var templateFile = _defaultTemplateDirectory.GetChildFileWithName(key.Key);
                // Example: on a normal load with UserCustomTemplate already present, it is
                // skipped; during Reset the flag is true, so it is overwritten from the first
                // bundled resource.
                if (key.Key == UserCustomTemplateFileName && templateFile.Exists && !_resetCustomTemplate)
                {
                    continue;
                }

                var resourceName = key.Value;
                SaveDefaultTemplate(resourceName, templateFile);
            }
        }

        /// <summary>
        /// The custom template is found by this name in GetUserCustomTemplate and
        /// SetUserCustomTemplate, and its file name is a key in _defaultTemplateToResource.
        /// </summary>
        internal const string UserCustomTemplateName = "UserCustomTemplate";
        internal const string UserCustomTemplateFileName = UserCustomTemplateName + Core.TemplateExtension;

        /// <summary>
        /// Any failure, including a missing resource, is only logged, so one bad resource does not
        /// stop the others from being restored.
        /// </summary>
        private static void SaveDefaultTemplate(string resourceName, IAbsoluteFilePath fileName)
        {
            try
            {
                var assembly = Assembly.GetEntryAssembly();
                // FileMode.Create replaces an existing file, so the copy is always the full
                // resource content.
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                using (var file = new FileStream(fileName.ToString(), FileMode.Create))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(file);
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Failures are logged and not raised, so a failed write leaves the in-memory selection
        /// ahead of the file.
        /// </summary>
        void ISettingsManager.SaveSettings()
        {
            try
            {
                Core.XmlSerialize(typeof(TemplateManagerSettings), _settingsFilePath.ToString(), Settings, new Type[0]);
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
            }
            
        }

        /// <summary>
        /// Never throws: on any failure it logs the error and returns whatever it had collected so
        /// far, which may be an empty list.
        /// </summary>
        private List<TemplateInfo> LoadChartTemplates()
        {
            var templates = new List<TemplateInfo>();
            try
            {
                if (!_defaultTemplateDirectory.Exists)
                {
                    Directory.CreateDirectory(_defaultTemplateDirectory.ToString());
                }
                var tmpPattern = "*" + Core.TemplateExtension;
                var defaultTemplates = Directory.GetFiles(_defaultTemplateDirectory.ToString(), tmpPattern);
                foreach (var file in defaultTemplates)
                {
                    // Bundled templates are marked locked; files from the user folder are not.
                    templates.Add(new TemplateInfo { Path = file.ToAbsoluteFilePath(), IsLocked = true});
                }
                // Only the bundled templates are sorted, before the user templates are appended in
                // the order the directory listing returns them.
                templates.Sort(TemplateOrderComparer.Default);
                var tmptemplates = Directory.GetFiles(_templatesDirectory.ToString(), "*" + Core.TemplateExtension);
                foreach (var file in tmptemplates)
                {
                    templates.Add(new TemplateInfo { Path = file.ToAbsoluteFilePath() });
                }
            }
            catch (Exception exc)
            {
                Logger.Error("LoadChartTemplateList: failed to load templates: " + exc);
            }
            return templates;
        }

        /// <summary>
        /// Result is built from a string for failure and from true for success. Any file in the
        /// default-template folder whose name is a mapping key is refused unless the caller allows
        /// it.
        /// </summary>
        private Result SaveChartTemplate(ChartTemplate chartTemplate, IAbsoluteFilePath template, bool allowChangeDefaultTemplate)
        {
            if (!allowChangeDefaultTemplate && _defaultTemplateToResource.Keys.Select(s => _defaultTemplateDirectory.GetChildFileWithName(s)).Contains(template))
            {
                return "Default template cannot be changed";
            }
            try
            {
                // BaseStyleSetting.KnownTypes is passed so that the derived style types inside the
                // template can be serialized.
                Core.XmlSerialize(typeof(ChartTemplate), template.ToString(), chartTemplate, BaseStyleSetting.KnownTypes);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to save chart template: " + e);
                return Result.False(e.Message);
            }
            return true;
        }

        /// <summary>
        /// Used for user saves, so the bundled and custom files in the default-template folder
        /// cannot be overwritten through this path.
        /// </summary>
        internal Result SaveChartTemplate(ChartTemplate chartTemplate, IAbsoluteFilePath template)
        {
            return SaveChartTemplate(chartTemplate, template, false);
        }

        /// <summary>
        /// Serializes to bytes and decodes them with the system default encoding. On any error it
        /// returns an empty string instead of throwing.
        /// </summary>
        internal string SaveChartTemplate(ChartTemplate chartTemplate)
        {
            try
            {
                return Encoding.Default.GetString(Core.ByteSerialize(typeof(ChartTemplate), chartTemplate, BaseStyleSetting.KnownTypes));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same as the file overload but reads from a buffer. Deserialization errors are logged as
        /// warnings and give null.
        /// </summary>
        internal ChartTemplate LoadChartTemplate(byte[] buffer)
        {
            ChartTemplate template;
            try
            {
                template = Core.ByteDeserialize(typeof(ChartTemplate), buffer, BaseStyleSetting.KnownTypes) as ChartTemplate;
            }
            catch (Exception e)
            {
                Logger.Warn("Failed to load chart template: " + e);
                return null;
            }
            if (template == null)
            {
                return null;
            }
            // Upgrades templates that have no AutoABCD entry in Settings4Types: if the older
            // UpAutoABCD style is set, it is copied in as that entry. Templates that already have
            // the entry are left alone.
            if (template.AppDrawingsStyle.Settings4Types.FirstOrDefault(p=>p.Type== ModulusFE.LineStudies.LineStudy.StudyTypeEnum.AutoABCD) == null && template.AppDrawingsStyle.UpAutoABCD != null)
            {
                template.AppDrawingsStyle.Settings4Types.Add(new StyleSettings4Type { Type = ModulusFE.LineStudies.LineStudy.StudyTypeEnum.AutoABCD, Style = template.AppDrawingsStyle.UpAutoABCD});
            }
            return template;
        }

        /// <summary>
        /// Reads the template from XML and returns null on any read or type error, then applies the
        /// same AutoABCD upgrade as the buffer overload.
        /// </summary>
        internal ChartTemplate LoadChartTemplate(IAbsoluteFilePath template)
        {
            ChartTemplate loadedTemplate;
            try
            {
                loadedTemplate = Core.XmlDeserialize(typeof(ChartTemplate), template.ToString(), BaseStyleSetting.KnownTypes) as ChartTemplate;
            }
            catch (Exception e)
            {
                Logger.Warn("Failed to load chart template: " + e);
                return null;
            }
            if (loadedTemplate != null)
            {
                if (loadedTemplate.AppDrawingsStyle.Settings4Types.FirstOrDefault(p => p.Type == ModulusFE.LineStudies.LineStudy.StudyTypeEnum.AutoABCD) == null && loadedTemplate.AppDrawingsStyle.UpAutoABCD != null)
                {
                    loadedTemplate.AppDrawingsStyle.Settings4Types.Add(new StyleSettings4Type { Type = ModulusFE.LineStudies.LineStudy.StudyTypeEnum.AutoABCD, Style = loadedTemplate.AppDrawingsStyle.UpAutoABCD });
                }
            }
            return loadedTemplate;
        }

        /// <summary>
        /// Read only by RestoreDefaultTemplates, and true only while Reset is running.
        /// </summary>
        private bool _resetCustomTemplate;

        /// <summary>
        /// Clears the saved selection, then reloads, which also overwrites the custom template from
        /// its bundled resource and makes the first entry default again. Errors are swallowed so
        /// that the flag is always cleared afterwards.
        /// </summary>
        public void Reset()
        {
            _resetCustomTemplate = true;
            try
            {
                Settings.SelectedTemplate = null;
                ((ISettingsManager) this).SaveSettings();

                ((ISettingsManager) this).LoadSettings();
            }
                // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }
            _resetCustomTemplate = false;
        }

        /// <summary>
        /// Moves the file within its folder and keeps its extension; for example, renaming
        /// C:\T\Old.stt to "New" gives C:\T\New.stt. Path is updated only after the move succeeds.
        /// </summary>
        internal Result Rename(ITemplateInfo info, string newTemplateName)
        {
            if (!Templates.Contains(info))
            {
                return "Internal error: template is not found";
            }
            var inf = (TemplateInfo) info;
            var newpath = Path.Combine(inf.Path.ParentDirectoryPath.ToString(), newTemplateName + inf.Path.FileExtension);
            
            try
            {
                File.Move(inf.Path.ToString(), newpath);
            }
            catch (Exception e)
            {
                return "Failed to rename template: " + e.Message;
            }
            // Setting Path raises the item change that saves the new path if this entry is the
            // default.
            inf.Path = newpath.ToAbsoluteFilePath();
            return true;
        }

        /// <summary>
        /// Deletes the file first and removes the entry only if that succeeds. If the entry was the
        /// default, the collection handler promotes the first remaining entry.
        /// </summary>
        internal Result Delete(ITemplateInfo info)
        {
            if (!Templates.Contains(info))
            {
                return "Internal error: template is not found";
            }
            var inf = (TemplateInfo) info;
            try
            {
                File.Delete(inf.Path.ToString());
            }
            catch (Exception e)
            {
                return "Failed to delete template: " + e.Message;
            }
            _templates.Remove(inf);
            return true;
        }

        /// <summary>
        /// Clears the flag on every listed entry, then sets it on the chosen one, so afterwards
        /// exactly one entry is default and its path has been saved.
        /// </summary>
        internal Result SetDefault(ITemplateInfo info)
        {
            if (!Templates.Contains(info))
            {
                return "Internal error: template is not found";
            }
            foreach (TemplateInfo  inf in Templates)
            {
                inf.IsDefault = false;
            }
            var defaultTemplate = (TemplateInfo)info;
            defaultTemplate.IsDefault = true;
            return true;
        }
       
        /// <summary>
        /// Acts only on regular workspace charts. If any of them runs an ATS system, only a Yes
        /// answer continues; No and Cancel both return without changes.
        /// </summary>
        public void ApplyChartTemplateToAllChartsWithConfirmation(ChartTemplate template, bool DoNotApplyIndicators, bool DoNotApplyObjects)
        {
            var regularCharts = Core.GlobalCore.MainWindow.AllCharts.Where(p => p.IsRegularWsp).ToList();
            List<ucChart> charts;
            if (regularCharts.Any(chart => chart.AtsSystem != null))
            {
                if (
                    MessageBox.Show(
                        "Some charts using ATS systems. Systems will be stopped. Do you want to continue?",
                        "Info",
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    charts = regularCharts;

                }
                else
                {
                    return;
                }
            }
            else
            {
                charts = regularCharts;
            }
            // Works on one clone, so later edits to the caller's template do not reach the charts.
            var newTemplate = template.Clone();
            using (new BusyIndicator(true))
            {
                Core.GlobalCore.WorkspacePool.DoHeavyWorkspacesWork(() =>
                {

                    
                    // Updates the workspace pool before each open chart receives the template, all
                    // inside a single heavy-work call with the busy indicator shown.
                    Core.GlobalCore.WorkspacePool.ApplyNewTemplateForCharts(newTemplate, DoNotApplyIndicators,DoNotApplyObjects);
                    
                    foreach (var chart in charts)
                    {
                        ApplyTemplateToChart(chart, newTemplate, DoNotApplyIndicators, DoNotApplyObjects);
                    }
                });
            }
            
        }
        
        /// <summary>
        /// Passes both flags through to the chart unchanged; they control whether indicators and
        /// drawn objects are taken from the template.
        /// </summary>
        public static void ApplyTemplateToChart(ucChart chart, ChartTemplate template, bool DoNotApplyIndicators, bool DoNotApplyObjects)
        {
            chart.ApplyChartTemplate(template,  DoNotApplyIndicators, DoNotApplyObjects);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only stops watcher events; the watcher itself is not disposed here.
        /// </summary>
        public void Cleanup()
        {
            _watcher.EnableRaisingEvents = false;
        }

       
    }
}
