/*
 * Keeps a registry of saved custom indicator files in one directory, mapping each file's base name
 * to the password stored inside it. A file watcher keeps that registry current by queuing a full
 * reload on a thread-pool thread whenever a matching file is created, deleted or renamed. Loading
 * decrypts and deserializes a file with a fixed list of known types, then repairs each indicator's
 * parameters and series against the current definitions for its type. Saving works the other way:
 * TimeSpan parameters are mirrored into temporary long tick-count parameters, the object is
 * serialized, and the temporary parameters are removed again. Rename and delete act on the file
 * first and then adjust the dictionary, and every read or write of the dictionary happens under a
 * lock on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using JetBrains.Annotations;
using ModulusFE;
using LORRIRIA.Chart;
using LORRIRIA.Classes;
using LORRIRIA.Indicators;
using NDepend.Path;
using NLog;

namespace LORRIRIA.SettingsManagers
{
    /// <summary>
    /// Manager responsible for managing Custom Indicator
    /// </summary>
    public class CustomIndicatorManager
    {
        #region Data

        /// <summary>
        /// List of custom indicator passwords, keyed by custom indicator name
        /// </summary>
        private readonly Dictionary<string, string> _customIndicatorsPasswords;

        /// <summary>
        /// Custom indicator directory 
        /// </summary>
        private readonly IAbsoluteDirectoryPath _customIndicatorDirectory;

        /// <summary>
        /// Custom indicator watcher, will alert when custom indicator are changed
        /// </summary>
        private readonly FileSystemWatcher _customIndicatorsWatcher;

        /// <summary>
        /// Instnace of NLog logger
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor

        /// <summary>
        /// Create Custom Indicator Manager with a Directory
        /// </summary>
        /// <param name="customIndicatorDirectory">Custom indicator directory</param>
        public CustomIndicatorManager(IAbsoluteDirectoryPath customIndicatorDirectory)
        {
            // The dictionary serves both as the list of known indicator names (its keys) and as
            // the password lookup, and it is also the lock object for all access to it.
            _customIndicatorsPasswords = new Dictionary<string, string>();
            _customIndicatorDirectory = customIndicatorDirectory;
            // Only file names ending in the custom indicator extension raise events. LastWrite and
            // LastAccess are in the notify filter, but no handler is attached to Changed, so edits
            // to an existing file do not trigger a reload.
            _customIndicatorsWatcher = new FileSystemWatcher
                {
                    Path = customIndicatorDirectory.ToString(),
                    Filter = "*" + Core.CustomIndicatorExtension,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite |
                                   NotifyFilters.LastAccess
                };
            // Create, delete and rename all share one handler that queues a full reload, so the
            // dictionary is rebuilt from disk rather than patched per event.
            _customIndicatorsWatcher.Created += CustomIndicatorsDirectoryOnChanged;
            _customIndicatorsWatcher.Deleted += CustomIndicatorsDirectoryOnChanged;
            _customIndicatorsWatcher.Renamed += CustomIndicatorsDirectoryOnChanged;
            // The first load runs asynchronously on the thread pool, so right after construction
            // the name list may still be empty until ReLoadCustomIndicators finishes.
            StartWatchingDirectories();
        }
        #endregion

        #region Custom indicator managers 

        /// <summary>
        /// Load custom indicator from given name
        /// </summary>
        /// <param name="name">Name of custom indicator</param>
        /// <returns>Custom indicator Object</returns>
        internal LORRIRIACustomIndicators LoadCustomIndicator(string name)
        {
            // The name is the file's base name and the extension is appended here, so callers pass
            // names without it, the same form ReLoadCustomIndicators stores as keys.
            var filePath = _customIndicatorDirectory.GetChildFileWithName(name + Core.CustomIndicatorExtension);

            try
            {
                // The file is read and decrypted with Core.DX_KEY, and the type array lists the
                // types the serializer must know to rebuild the object graph; the save methods
                // pass the same list, so a type added to one must be added to all. If the result
                // is not a LORRIRIACustomIndicators, the as-cast yields null and the access to
                // Indicators below throws, which the catch turns into a null return.
                var indicators = Core.XmlSecureDeserialize(typeof(LORRIRIACustomIndicators), filePath.ToString(), Core.DX_KEY, new[]
                {
                    typeof (IndicatorPropertyBase), 
                    typeof (SeriesProperty),
                    typeof (IndicatorParameterEx), 
                    typeof (IndicatorEx), 
                    typeof (IndicatorEx2), 
                    typeof (IndicatorPanel),
                    typeof(IndicatorLineProperty),
                    typeof(DayOfWeek),
                    typeof(PivotsTimeFrame),
                    typeof(EncapsulationRepeatType),
                    typeof(CustomIndicatorDisplayType),
                    typeof(TimeSpan)
                }) as LORRIRIACustomIndicators;
                // Validation mutates each indicator in place, so the returned object already
                // matches the current parameter and series definitions.
                foreach (var indicator in indicators.Indicators)
                {
                    ValidateIndicator(indicator);
                }
                return indicators;
            }
            catch (Exception e)
            {
                // Any failure, whether a missing file, a wrong key or an exception during
                // validation, is logged and reported to the caller only as null;
                // ReLoadCustomIndicators then leaves that file out of the name list.
                Logger.Error("Failed to load Custom Indicators : " + e);
                return null;
            }
        }

        /// <summary>
        /// Load custom indicator from Byte array
        /// </summary>
        /// <param name="buffer">Buffer array containing custom indicator definition.</param>
        /// <returns>Custom indicator Object</returns>
        internal LORRIRIACustomIndicators LoadCustomIndicator(byte[] buffer)
        {
            try
            {
                // Unlike the file overload, this reads serialized bytes with no key and returns
                // the result without running ValidateIndicator, so parameters come back as they
                // were stored.
                return Core.ByteDeserialize(typeof(LORRIRIACustomIndicators), buffer, new[]
                {
                    typeof (IndicatorPropertyBase), 
                    typeof (SeriesProperty),
                    typeof (IndicatorParameterEx), 
                    typeof (IndicatorEx), 
                    typeof (IndicatorEx2), 
                    typeof (IndicatorPanel), 
                    typeof(IndicatorLineProperty),
                    typeof(DayOfWeek),
                    typeof(PivotsTimeFrame),
                    typeof(EncapsulationRepeatType),
                    typeof(CustomIndicatorDisplayType),
                    typeof(TimeSpan)
                }) as LORRIRIACustomIndicators;
            }
            catch (Exception)
            {
                // Exceptions are swallowed without logging; null is the only signal of failure.
                return null;
            }
        }



        /// <summary>
        /// Brings a deserialized indicator in line with the current definitions: first converts
        /// saved tick counts back into TimeSpan parameters, then reconciles the parameter list,
        /// then pads or trims the series list. Everything below assumes Params should line up with
        /// StockChartX_IndicatorsParameters for the indicator's type.
        /// </summary>
        private static void ValidateIndicator(IndicatorEx indicator)
        {
            // The save methods store TimeSpan values as extra long parameters holding ticks; this
            // switch reverses that and removes the extras before the count comparison below, so
            // they do not make the stored list look longer than the definition.
            switch (indicator.Type)
            {
                case IndicatorType.OPENINGRANGE:
                    var start = indicator.Params.FirstOrDefault(p => p.Name.Equals("XML Start time", StringComparison.InvariantCultureIgnoreCase));
                    var end = indicator.Params.FirstOrDefault(p => p.Name.Equals("XML End time", StringComparison.InvariantCultureIgnoreCase));
                    if (start != null && end != null)
                    {
                        // Example: a saved "XML Start time" of 342000000000 ticks becomes a Start
                        // (ET) of 09:30:00. The two XML entries are removed whenever both hold
                        // longs, even if the Start (ET) and End (ET) parameters to receive them
                        // are missing.
                        if (start.DefaultValue is long && end.DefaultValue is long)
                        {
                            var startTime = indicator.Params.FirstOrDefault(p => p.Name.Equals("Start (ET)", StringComparison.InvariantCultureIgnoreCase));
                            var endTime = indicator.Params.FirstOrDefault(p => p.Name.Equals("End (ET)", StringComparison.InvariantCultureIgnoreCase));
                            if (startTime != null && endTime != null)
                            {
                                // Only TimeSpan-typed targets are overwritten; otherwise the tick
                                // values are simply discarded when the XML entries are removed
                                // below.
                                if (startTime.DefaultValue is TimeSpan && endTime.DefaultValue is TimeSpan)
                                {
                                    startTime.DefaultValue = new TimeSpan((long)start.DefaultValue);
                                    endTime.DefaultValue = new TimeSpan((long)end.DefaultValue);
                                }
                            }
                            indicator.Params.Remove(start);
                            indicator.Params.Remove(end);
                        }

                    }
                    break;
                case IndicatorType.TIMELINE:
                    // Same conversion as the opening range case but for the single Time parameter;
                    // the "XML time" entry is removed only when its value is a long.
                    var time = indicator.Params.FirstOrDefault(p => p.Name.Equals("XML time", StringComparison.InvariantCultureIgnoreCase));
                    if (time != null)
                    {
                        if (time.DefaultValue is long)
                        {
                            var timeParameter = indicator.Params.FirstOrDefault(p => p.Name.Equals("Time", StringComparison.InvariantCultureIgnoreCase));
                            if (timeParameter != null)
                            {
                                if (timeParameter.DefaultValue is TimeSpan)
                                {
                                    timeParameter.DefaultValue = new TimeSpan((long)time.DefaultValue);
                                }
                            }

                            indicator.Params.Remove(time);
                        }

                    }
                    break;
            }

            // The definition list for the type is the reference: its order and count decide the
            // final layout of Params.
            var paramaters = StockChartX_IndicatorsParameters.GetIndicatorParameters(indicator.Type);

            // Example: a definition with 3 parameters against a stored list of 2 rebuilds all 3
            // from the definition, keeping a stored value only where a stored parameter has the
            // same name, ignoring case, and the same ValueType; the rest get the definition's
            // default, and stored parameters with no counterpart are dropped.
            if (indicator.Params.Count != paramaters.Count)
            {
                // Parameters doesn't match
                // Difference between can be because of absence or extra parameters
                // Resolution : Get a copy of existing settings, rebuild indicator parameters from Definition and parameters the user has already set. 
                var parametersExisting = indicator.Params.ToList();
                indicator.Params = new List<IndicatorParameterEx>();

                foreach (var param in paramaters)
                {
                    // Matching needs both name and value type, so a parameter whose type changed
                    // in the definition falls back to the definition default.
                    var refer = parametersExisting.FirstOrDefault(
                        p => p.Name.Equals(param.Name, StringComparison.InvariantCultureIgnoreCase) && p.ValueType == param.ValueType);
                    indicator.Params.Add(new IndicatorParameterEx
                        {
                            Name = param.Name,
                            DefaultValue = refer == null ? param.DefaultValue : refer.DefaultValue,
                            ParameterType = param.ParameterType,
                            ValueType = param.ValueType,
                        });

                }
            }
            else
            {
                // Parameter types are not matching, we are back with the assumption that one or more value was not serialized correctly, we should be able to update this.

                for (int i = 0; i < indicator.Params.Count; i++)
                {

                    // With equal counts the lists are compared by position, and only entries whose
                    // ParameterType differs from the definition at the same index are touched;
                    // entries that agree keep their stored values even if their names differ.
                    if (indicator.Params[i].ParameterType != paramaters[i].ParameterType)
                    {
                        // Value type are not matching, we have to check what was defining the param.
                        if (indicator.Params[i].ValueType == paramaters[i].ValueType)
                        {

                            // Even if the value did not initially match, now that they do, the only thing we can do to for string types to use the default value is to use the original value, indicator save and load might have changed the value in someway 
                            //  but we don't want to show it to the user as it was default to begin with.
                            if (indicator.Params[i].ValueType == typeof(string))
                            {
                                // Only string parameters are reset to the definition default here;
                                // other value types keep both their stored value and their stored
                                // ParameterType.
                                indicator.Params[i].DefaultValue = paramaters[i].DefaultValue;
                            }
                        }

                        else
                        {
                            object value;
                            // The int-to-double case keeps the number, for example 14 becomes
                            // 14.0.
                            if(indicator.Params[i].ValueType == typeof (Int32) && paramaters[i].ValueType == typeof (double))
                            {
                              value = (double)(int)indicator.Params[i].DefaultValue;
                            }
                            else if(indicator.Params[i].ValueType == typeof(double) && paramaters[i].ValueType == typeof(Int32))
                            {
                                // The double-to-int cast truncates toward zero, so a stored 2.7
                                // becomes 2 and -2.7 becomes -2.
                                value = (int)(double)indicator.Params[i].DefaultValue;
                            }
                            else
                            {
                                // Any other pair of value types cannot be converted here, so the
                                // definition default is used.
                                value = paramaters[i].DefaultValue;    
                            }

                            // The entry is replaced, so name, parameter type and value type all
                            // follow the definition from now on.
                            indicator.Params[i] = new IndicatorParameterEx
                            {
                                Name = paramaters[i].Name,
                                DefaultValue = value,
                                ParameterType = paramaters[i].ParameterType,
                                ValueType = paramaters[i].ValueType,
                            };
                        }
                    }
                }
            }

            // Series 
            var series = SeriesDefinition.GetDefinedSeries(indicator.Type);
            // Series are trimmed from the end; for example 5 stored series against 3 defined
            // leaves the first 3.
            while (indicator.Series.Count > series.Count)
            {
                indicator.Series.RemoveAt(indicator.Series.Count - 1);
            }
            // Missing series are taken from the definition by index: with 1 stored and 3 defined,
            // definitions 1 and 2 are appended and the stored first series stays.
            while (indicator.Series.Count < series.Count)
            {
                indicator.Series.Add(series[indicator.Series.Count]);
            }
            if (indicator.Type == IndicatorType.PAINTBAR_H2)
            {
                // For this type, any series with no custom draw entries causes the whole list to
                // be replaced by the definition, discarding all stored series settings.
                if (indicator.Series.Any(p => p.CustomDrawType.Count == 0))
                { // Was unconfigured.
                    indicator.Series = series;
                }
            }
        }

        /// <summary>
        /// Reload custom indicators from given directory
        /// </summary>
        public void ReLoadCustomIndicators()
        {
            // The lock is held for the whole reload, including deserializing every file, so other
            // users of the dictionary block until it finishes, and overlapping reloads queued by
            // watcher events run one after another.
            lock (_customIndicatorsPasswords)
            {
                // All files in the directory are listed and then filtered by extension below with
                // a case-sensitive comparison.
                var customIndicatorFiles = Directory.GetFiles(_customIndicatorDirectory.ToString());
                // Clearing first means the dictionary ends up holding only files that load
                // successfully in this pass; an indicator that fails to load disappears from the
                // name list.
                _customIndicatorsPasswords.Clear();
                foreach (var file in customIndicatorFiles)
                {
                    var extention = Path.GetExtension(file);
                    if (extention == null || extention.Equals(Core.CustomIndicatorExtension))
                    {
                        var filePath = Path.GetFileNameWithoutExtension(file);
                        // Each file is fully decrypted and validated just to read its password, so
                        // reload time grows with the number and size of the files.
                        var customIndicators = LoadCustomIndicator(filePath);

                        if (customIndicators != null)
                        {
                            if (_customIndicatorsPasswords.ContainsKey(filePath))
                            {
                                _customIndicatorsPasswords[filePath] = customIndicators.Password;
                            }
                            else
                            {
                                _customIndicatorsPasswords.Add(filePath, customIndicators.Password);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns off watcher events only; a reload already queued still runs.
        /// </summary>
        public void StopWatchingDirectories()
        {
            _customIndicatorsWatcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// Each call queues a full reload before enabling events, so calling this after
        /// StopWatchingDirectories picks up changes made while watching was off.
        /// </summary>
        public void StartWatchingDirectories()
        {
            ThreadPool.QueueUserWorkItem(state => ReLoadCustomIndicators());
            _customIndicatorsWatcher.EnableRaisingEvents = true;
        }
        /// <summary>
        /// Runs on the watcher's thread; queuing the reload keeps that callback short. A burst of
        /// events queues one reload per event.
        /// </summary>
        private void CustomIndicatorsDirectoryOnChanged(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(state => ReLoadCustomIndicators());
        }

        /// <summary>
        /// Serialize given custom indicator object to a string
        /// </summary>
        /// <param name="indicators">Indicator object</param>
        /// <returns>Serialized custom indicator, or an empty string if an error occurs</returns>
        internal string SaveCustomIndicator(LORRIRIACustomIndicators indicators)
        {
            try
            {
                // Each TimeSpan parameter is mirrored into a long tick count under an "XML" name
                // before serializing; ValidateIndicator performs the reverse on load. Example: an
                // End (ET) of 16:00:00 is stored as 576000000000 ticks.
                foreach (var indicator in indicators.Indicators)
                {
                    switch (indicator.Type)
                    {
                        case IndicatorType.OPENINGRANGE:
                            var startTime = indicator.Params.FirstOrDefault(p => p.Name.Equals("Start (ET)", StringComparison.InvariantCultureIgnoreCase));
                            var endTime = indicator.Params.FirstOrDefault(p => p.Name.Equals("End (ET)", StringComparison.InvariantCultureIgnoreCase));
                            if (startTime != null && endTime != null)
                            {
                                if (startTime.DefaultValue is TimeSpan && endTime.DefaultValue is TimeSpan)
                                {
                                    indicator.Params.Add(new IndicatorParameterEx
                                        {
                                            ParameterType = ParameterType.OTHERS,
                                            Name = "XML Start time",
                                            ValueType = typeof(long),
                                            DefaultValue = ((TimeSpan)startTime.DefaultValue).Ticks,
                                        });
                                    indicator.Params.Add(new IndicatorParameterEx
                                    {
                                        ParameterType = ParameterType.OTHERS,
                                        Name = "XML End time",
                                        ValueType = typeof(long),
                                        DefaultValue = ((TimeSpan)endTime.DefaultValue).Ticks,
                                    });
                                }

                            }
                            break;

                        case IndicatorType.TIMELINE:
                            var timeParameter = indicator.Params.FirstOrDefault(p => p.Name.Equals("Time", StringComparison.InvariantCultureIgnoreCase));
                            if (timeParameter != null)
                            {
                                if (timeParameter.DefaultValue is TimeSpan)
                                {
                                    indicator.Params.Add(new IndicatorParameterEx
                                    {
                                        ParameterType = ParameterType.OTHERS,
                                        Name = "XML time",
                                        ValueType = typeof(long),
                                        DefaultValue = ((TimeSpan)timeParameter.DefaultValue).Ticks,
                                    });

                                }
                            }
                            break;
                    }
                }



                // The bytes from ByteSerialize are turned into text with Encoding.Default, the
                // system's default code page, and unlike the file save no key is applied.
                var customIndicatorString = Encoding.Default.GetString(Core.ByteSerialize(typeof(LORRIRIACustomIndicators), indicators, new[]
                    {
                        typeof (IndicatorPropertyBase), 
                        typeof (SeriesProperty),
                        typeof (IndicatorParameterEx), 
                        typeof (IndicatorEx), 
                        typeof (IndicatorEx2), 
                        typeof (IndicatorPanel), 
                        typeof(IndicatorLineProperty),
                        typeof(DayOfWeek),
                        typeof(PivotsTimeFrame),
                        typeof(EncapsulationRepeatType),
                        typeof(CustomIndicatorDisplayType),
                        typeof(TimeSpan)
                    }));

                // The temporary parameters are removed again so the caller's object returns to the
                // parameter list it had before; for each name only the first match is removed.
                foreach (var indicator in indicators.Indicators)
                {
                    switch (indicator.Type)
                    {
                        case IndicatorType.OPENINGRANGE:
                            var start = indicator.Params.FirstOrDefault(p => p.Name.Equals("XML Start time", StringComparison.InvariantCultureIgnoreCase));
                            var end = indicator.Params.FirstOrDefault(p => p.Name.Equals("XML End time", StringComparison.InvariantCultureIgnoreCase));
                            if (start != null && end != null)
                            {

                                indicator.Params.Remove(start);
                                indicator.Params.Remove(end);
                            }
                            break;
                        case IndicatorType.TIMELINE:
                            var time = indicator.Params.FirstOrDefault(p => p.Name.Equals("XML time", StringComparison.InvariantCultureIgnoreCase));
                            if (time != null)
                            {
                                indicator.Params.Remove(time);
                            }
                            break;

                    }   
                }
                return customIndicatorString;
            }
            catch (Exception e)
            {
                Logger.Error("Failed to save custom indicator: " + e);
                // An empty string is the only signal of failure to the caller.
                return string.Empty;
            }

        }

        /// <summary>
        /// Save given custom indicator object to given directory with given name
        /// </summary>
        /// <param name="indicators">Indicator object</param>
        /// <param name="name">Name of custom indicator</param>
        /// <returns>True if success, False if error occur.</returns>
        internal Result SaveCustomIndicator(LORRIRIACustomIndicators indicators, string name)
        {
            // File naming follows LoadCustomIndicator, so a file saved under a name is read back
            // by passing the same name.
            var filePath = _customIndicatorDirectory.GetChildFileWithName(name + Core.CustomIndicatorExtension);

            try
            {
                // Same mirroring of TimeSpan values into tick counts as the string overload, so
                // the written file carries the "XML" parameters ValidateIndicator expects.
                foreach (var indicator in indicators.Indicators)
                {
                    switch (indicator.Type)
                    {
                        case IndicatorType.OPENINGRANGE:
                            var startTime = indicator.Params.FirstOrDefault(p => p.Name.Equals("Start (ET)", StringComparison.InvariantCultureIgnoreCase));
                            var endTime = indicator.Params.FirstOrDefault(p => p.Name.Equals("End (ET)", StringComparison.InvariantCultureIgnoreCase));
                            if (startTime != null && endTime != null)
                            {
                                if (startTime.DefaultValue is TimeSpan && endTime.DefaultValue is TimeSpan)
                                {
                                    indicator.Params.Add(new IndicatorParameterEx
                                    {
                                        ParameterType = ParameterType.OTHERS,
                                        Name = "XML Start time",
                                        ValueType = typeof(long),
                                        DefaultValue = ((TimeSpan)startTime.DefaultValue).Ticks,
                                    });
                                    indicator.Params.Add(new IndicatorParameterEx
                                    {
                                        ParameterType = ParameterType.OTHERS,
                                        Name = "XML End time",
                                        ValueType = typeof(long),
                                        DefaultValue = ((TimeSpan)endTime.DefaultValue).Ticks,
                                    });
                                }

                            }
                            break;

                        case IndicatorType.TIMELINE:
                            var timeParameter = indicator.Params.FirstOrDefault(p => p.Name.Equals("Time", StringComparison.InvariantCultureIgnoreCase));
                            if (timeParameter != null)
                            {
                                if (timeParameter.DefaultValue is TimeSpan)
                                {
                                    indicator.Params.Add(new IndicatorParameterEx
                                    {
                                        ParameterType = ParameterType.OTHERS,
                                        Name = "XML time",
                                        ValueType = typeof(long),
                                        DefaultValue = ((TimeSpan)timeParameter.DefaultValue).Ticks,
                                    });
                                }
                            }
                            break;
                    }
                }

                // Writes the file encrypted with Core.DX_KEY, the key LoadCustomIndicator reads
                // with, and the same type list. Creating a new file here also raises the watcher's
                // Created event, which queues a full reload.
                Core.XmlSecureSerialize(typeof(LORRIRIACustomIndicators), filePath.ToString(), indicators, Core.DX_KEY, new[]
                {
                    typeof (IndicatorPropertyBase), 
                    typeof (SeriesProperty), 
                    typeof (IndicatorParameterEx), 
                    typeof (IndicatorEx), 
                    typeof (IndicatorEx2), 
                    typeof (IndicatorPanel), 
                    typeof(IndicatorLineProperty),
                    typeof(DayOfWeek),
                    typeof(PivotsTimeFrame),
                    typeof(EncapsulationRepeatType),
                    typeof(CustomIndicatorDisplayType),
                    typeof(TimeSpan)
                });

                // Removes the temporary tick-count parameters so the in-memory object matches what
                // it was before saving.
                foreach (var indicator in indicators.Indicators)
                {
                    switch (indicator.Type)
                    {
                        case IndicatorType.OPENINGRANGE:
                            var start = indicator.Params.FirstOrDefault(p => p.Name.Equals("XML Start time", StringComparison.InvariantCultureIgnoreCase));
                            var end = indicator.Params.FirstOrDefault(p => p.Name.Equals("XML End time", StringComparison.InvariantCultureIgnoreCase));
                            if (start != null && end != null)
                            {
                                indicator.Params.Remove(start);
                                indicator.Params.Remove(end);
                     
                            }
                            break;
                        case IndicatorType.TIMELINE:
                            var time = indicator.Params.FirstOrDefault(p => p.Name.Equals("XML time", StringComparison.InvariantCultureIgnoreCase));
                            if (time != null)
                            {
                                indicator.Params.Remove(time);
                            }
                            break;

                    }
                }


                // The dictionary is updated directly so the name and password are visible at once,
                // without waiting for any reload queued by the watcher.
                lock (_customIndicatorsPasswords)
                {
                    if (_customIndicatorsPasswords.ContainsKey(name))
                    {
                        _customIndicatorsPasswords[name] = indicators.Password;
                    }
                    else
                    {
                        _customIndicatorsPasswords.Add(name, indicators.Password);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to save custom indicator: " + e);
                // On failure the dictionary is not updated and the exception's message is returned
                // in the Result.
                return Result.False(e.Message);
            }
            // The bool is converted implicitly to the Result return type.
            return true;
        }

        /// <summary>
        /// Rename custom indicator from given directory
        /// </summary>
        /// <param name="oldName">Name of custom indicator to rename</param>
        /// <param name="newName">Name of custom indicator after renaming</param>
        /// <returns>True, if success. False if error occur.</returns>
        internal Result RenameCustomIndicator([NotNull] string oldName, [NotNull] string newName)
        {
            try
            {
                // Paths are built with Path.Combine here instead of GetChildFileWithName, but both
                // append the extension to the bare name.
                var oldPath = Path.Combine(_customIndicatorDirectory.ToString(), oldName + Core.CustomIndicatorExtension);
                var newPath = Path.Combine(_customIndicatorDirectory.ToString(), newName + Core.CustomIndicatorExtension);

                if (File.Exists(oldPath))
                {
                    // File.Move throws if newPath already exists, which lands in the catch and
                    // leaves the dictionary untouched.
                    File.Move(oldPath, newPath);
                    lock (_customIndicatorsPasswords)
                    {
                        if (_customIndicatorsPasswords.ContainsKey(oldName))
                        {
                            // The password moves with the name; the watcher's Renamed event also
                            // queues a reload that rebuilds the entries from disk.
                            _customIndicatorsPasswords.Add(newName, _customIndicatorsPasswords[oldName]);
                            _customIndicatorsPasswords.Remove(oldName);
                        }
                    }
                    return true;
                }
                // A missing source file is reported as a failed Result without throwing.
                return Result.False(string.Format("Can't rename custom indicators '{0}'. File not found.", oldName));
            }
            catch (Exception e)
            {
                Logger.Error("Failed to rename custom indicator : " + e);
                return Result.False(e.Message);
            }
        }

        /// <summary>
        /// Delete custom indicator from given directory
        /// </summary>
        /// <param name="name">Name of custom indicator</param>
        /// <returns>True, if success. False if error occur.</returns>
        internal Result DeleteCustomIndicator(string name)
        {
            try
            {
                var customIndicatorPath = _customIndicatorDirectory.GetChildFileWithName(name + Core.CustomIndicatorExtension);

                // Existence is checked first so a missing file yields a descriptive failure
                // instead of an exception.
                if (customIndicatorPath.Exists)
                {
                    // Deleting also raises the watcher's Deleted event and the reload it queues
                    // would drop the entry as well; removing it here makes the change visible
                    // immediately.
                    File.Delete(customIndicatorPath.ToString());
                    lock (_customIndicatorsPasswords)
                    {
                        if (_customIndicatorsPasswords.ContainsKey(name))
                        {
                            _customIndicatorsPasswords.Remove(name);
                        }
                    }
                    return true;
                }
                return Result.False(string.Format("Can't Delete custom indicators '{0}'. File not found.", name));
            }
            catch (Exception e)
            {
                Logger.Error("Failed to delete custom indicator : " + e);
                return Result.False(e.Message);
            }
        }

        /// <summary>
        /// List of custom indicator for current user
        /// </summary>
        /// <returns>List of custom indicator</returns>
        internal List<string> CustomIndicators()
        {
            lock (_customIndicatorsPasswords)
            {
                // ToList returns a new list, so the caller can enumerate it while reloads change
                // the dictionary.
                return _customIndicatorsPasswords.Select(p => p.Key).ToList();
            }
        }

        /// <summary>
        /// Get password for given custom indicator
        /// </summary>
        /// <param name="name">Name of custom indicator</param>
        /// <returns>Password</returns>
        internal string GetCustomIndicatorPassword(string name)
        {
            lock (_customIndicatorsPasswords)
            {
                // An unknown name yields string.Empty; a known name yields whatever password was
                // stored with it, which may itself be empty.
                return _customIndicatorsPasswords.ContainsKey(name) ? _customIndicatorsPasswords[name] : string.Empty;
            }
        }
        #endregion
    }
}
