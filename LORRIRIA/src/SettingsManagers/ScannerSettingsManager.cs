/*
 * Keeps the user's stock scanners in an XML file in a settings folder and exposes them as a
 * read-only observable list. Loading rebuilds the list from that file. The list stays empty when
 * the file is missing, cannot be read, or was written by a version older than the minimum. Every
 * add, update or removal writes the whole list back to the file. ScannersList is the serialized
 * wrapper and stamps the running assembly version into it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using LORRIRIA.Chart;
using LORRIRIA.Helper;
using LORRIRIA.Interfaces;
using LORRIRIA.StockScanner.Models;
using NLog;

namespace LORRIRIA.SettingsManagers
{
    /// <summary>
    /// Sorts by culture-sensitive name comparison, except that a template named UserCustomTemplate
    /// is placed ahead of the others.
    /// </summary>
    public class TemplateOrderComparer : IComparer<ITemplateInfo>
    {
        public static TemplateOrderComparer Default
        {
            get { return LazyComparer.Value; }
        }

        public int Compare(ITemplateInfo x, ITemplateInfo y)
        {
            //this is only here to place UserCustomTemplate at first place.
            if (x.Name == "UserCustomTemplate")
                return -1;
            if (y.Name == "UserCustomTemplate")
                return 1;
            return String.Compare(x.Name, y.Name);
        }

        /// <summary>
        /// Lazy builds the one shared instance, using the parameterless constructor, the first time
        /// Default is read.
        /// </summary>
        private static readonly Lazy<TemplateOrderComparer> LazyComparer = new Lazy<TemplateOrderComparer>();
    }

    public class ScannerSettingsManager : ISettingsManager
    {
        private const string ScannerFileName = "StockScanners.xml";
        public ReadOnlyObservableCollection<ScannerM> Scanners { get; private set; }
        private readonly string _scannerSettingsFullFileName;
        private ObservableCollection<ScannerM> _scanners;
        private static readonly Version MinimumWorkingVersion = new Version(1, 0, 0, 36);
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public ScannerSettingsManager(string settings)
        {
            _scannerSettingsFullFileName = Path.Combine(settings, ScannerFileName);

        }

        /// <summary>
        /// Must run before the other members, because it creates _scanners. Each call replaces both
        /// collections, so a Scanners view obtained earlier stops seeing changes.
        /// </summary>
        void ISettingsManager.LoadSettings()
        {
            _scanners = new RangeObservableCollection<ScannerM>();
            Scanners = new ReadOnlyObservableCollection<ScannerM>(_scanners);
            if (!File.Exists(_scannerSettingsFullFileName))
                return;
            ScannersList scannersList;
            try
            {
                scannersList = SerializerHelper.XmlDeserialize<ScannersList>(File.ReadAllText(_scannerSettingsFullFileName));
            }
            catch (Exception ex)
            {
                Logger.ErrorException(null, ex);
                return;
            }
            if (scannersList.Version < MinimumWorkingVersion)
                return;
            _scanners.Clear();
            foreach (var scanner in scannersList.Scanners)
            {
                _scanners.Add(scanner);
            }
        }

        void ISettingsManager.SaveSettings()
        {
            string xml;
            try
            {
                var scannersList = new ScannersList { Scanners = _scanners.ToList() };
                xml = SerializerHelper.XmlSerialize(scannersList);
            }
            catch (Exception ex)
            {
                Logger.ErrorException(null, ex);
                // If serialization fails, the file is cut to empty, so the next load finds no
                // scanners.
                File.WriteAllText(_scannerSettingsFullFileName, string.Empty);
                return;
            }
            try
            {
                File.WriteAllText(_scannerSettingsFullFileName, xml);
            }
            catch (Exception ex)
            {
                Logger.ErrorException(null, ex);
            }

        }

        public void AddOrUpdateScanner(ScannerM scanner)
        {
            // SingleOrDefault throws if two stored scanners share an Id.
            ScannerM scannerI = _scanners.SingleOrDefault(m => m.Id == scanner.Id);
            if (scannerI == null)
            {
                _scanners.Add(scanner);
            }
            else
            {
                int index = _scanners.IndexOf(scannerI);
                _scanners.RemoveAt(index);
                // The replacement keeps the old position and is stored as a deep copy, whereas a
                // new scanner is added by reference.
                _scanners.Insert(index, scanner.DeepCloneBySerialization());
            }
            ((ISettingsManager)this).SaveSettings();
        }

        public void RemoveScanner(ScannerM scanner)
        {
            if (_scanners.Remove(scanner))
                ((ISettingsManager)this).SaveSettings();
        }
    }

    [Serializable]
    public class ScannersList
    {
        public List<ScannerM> Scanners { get; set; }
        [System.Xml.Serialization.XmlElement(typeof(XmlVersion))]
        public Version Version { get; set; }
        public ScannersList()
        {
            // The XML serializer sets properties after this constructor runs, so a file without a
            // Version element loads as the current assembly version.
            Version = Assembly.GetExecutingAssembly().GetName().Version;
            Scanners = new List<ScannerM>();
        }
    }
}
