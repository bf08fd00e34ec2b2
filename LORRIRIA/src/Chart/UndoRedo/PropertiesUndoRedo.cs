/*
 * Snapshots and restores the dialog-editable properties of a line study found by key, so that a
 * property edit can be undone and redone. The constructor captures the old values at once. The
 * caller then makes its edit, calls SaveNewProperties, checks HasChanges, and uses
 * ApplyOldProperties or ApplyNewProperties as the undo and redo steps. Values are stored by
 * position, aligned with a per-type property list that is cached statically and sorted by name, so
 * each slot always maps to the same property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using JetBrains.Annotations;
using ModulusFE;
using ModulusFE.Extensions;
using ModulusFE.LineStudies;

namespace LORRIRIA.Chart.UndoRedo
{
    public class PropertiesUndoRedo
    {
        /// <summary>
        /// Maps each line study type to its properties marked with DialogPropertyAttribute, sorted
        /// by name. It is filled on first use and shared by all instances.
        /// </summary>
        public static Dictionary<Type, List<PropertyInfo>> TypeToPropertiesCache = new Dictionary<Type, List<PropertyInfo>>();
        private readonly string _key;
        private readonly IChart _stockChartX;
        private readonly List<object> _oldValues = new List<object>();
        private readonly List<object> _newValues = new List<object>();

        public PropertiesUndoRedo([NotNull] string key, IChart stockChartX)
        {
            _key = key;
            _stockChartX = stockChartX;
            SaveOldProperties();
        }

        public void SaveOldProperties()
        {
            SaveProperties(_stockChartX.LineStudiesCollection.FirstOrDefault(study => study.Key.Equals(_key, StringComparison.InvariantCulture)), _oldValues);
        }

        public void SaveNewProperties()
        {
            SaveProperties(_stockChartX.LineStudiesCollection.FirstOrDefault(study => study.Key.Equals(_key, StringComparison.InvariantCulture)), _newValues);
        }

        /// <summary>
        /// A missing study leaves the values untouched, including any values saved earlier.
        /// </summary>
        private static void SaveProperties(LineStudy ls, ICollection<object> values)
        {
            if (ls == null)
                return;
            List<PropertyInfo> properties;
            var type = ls.GetType();
            if (!TypeToPropertiesCache.TryGetValue(type, out properties))
            {
                // Sorting by name gives a stable order, which is what keeps positions in the saved
                // lists aligned with the cached list on later calls.
                properties = type.GetProperties()
                    .Where(info => info.GetCustomAttributes(true).Any(o => o is DialogPropertyAttribute))
                    .OrderBy(info => info.Name)
                    .ToList();
                TypeToPropertiesCache.Add(type, properties);
            }
            values.Clear();
            foreach (var t in properties)
            {
                var val = t.GetValue(ls, null);

                // A FibonacciNumbers value is copied into a new collection, so that later edits to
                // the live study's collection do not change the snapshot. Other values are stored
                // as returned.
                if (val is FibonacciNumbers)
                {
                    var newFib = new FibonacciNumbers();
                    foreach (var fiboNumber in (FibonacciNumbers)val)
                    {
                        newFib.Add(fiboNumber);
                    }
                    values.Add(newFib);
                    continue;
                }
                values.Add(val);
            }
        }

        public void ApplyOldProperties()
        {
            ApplyProperties(_stockChartX.LineStudiesCollection.FirstOrDefault(study => study.Key.Equals(_key, StringComparison.InvariantCulture)), _oldValues);
        }

        public void ApplyNewProperties()
        {
            ApplyProperties(_stockChartX.LineStudiesCollection.FirstOrDefault(study => study.Key.Equals(_key, StringComparison.InvariantCulture)), _newValues);
        }

        /// <summary>
        /// Requires the study to exist and its type to have been cached by an earlier save. The
        /// values list must also hold one entry per cached property, in cached order.
        /// </summary>
        private static void ApplyProperties(LineStudy obj, IList<object> values)
        {
            var properties = TypeToPropertiesCache[obj.GetType()];
            for (int i = 0; i < properties.Count; i++)
            {
                    properties[i].SetValue(obj, values[i], null); 
            }
        }

        /// <summary>
        /// Returns false when no new values were saved, because the loop runs over _newValues.
        /// </summary>
        public bool HasChanges()
        {
            for (int i = 0; i < _newValues.Count; i++)
            {
                var value1 = _oldValues[i];
                var value2 = _newValues[i];
                // Brushes are compared by colour, so two distinct brush objects with the same
                // colour do not count as a change.
                if (value1 is SolidColorBrush && value2 is SolidColorBrush)
                {
                    var brush1 = (SolidColorBrush) value1;
                    var brush2 = (SolidColorBrush) value2;
                    if (!Equals(brush1.Color, brush2.Color))
                    {
                        return true;
                    }
                    continue;
                }
                if (!Equals(value1, value2))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
