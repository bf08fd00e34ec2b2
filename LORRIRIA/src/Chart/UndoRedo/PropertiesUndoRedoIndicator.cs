/*
 * Keeps old and new property snapshots of a named indicator for undoing and redoing a property
 * edit. Save looks the indicator up by name and builds a ListItemWrapper from it together with the
 * chart's indicators and series. The Apply methods push the saved parameters back through the
 * chart control's UpdateIndicator. The old snapshot is taken through SaveOldProperties and the new
 * one through SaveNewProperties, and HasChanges compares their parameters.
 */
using System.Linq;
using LORRIRIA.Classes;
using LORRIRIA.CustomControls;
using LORRIRIA.Indicators;

namespace LORRIRIA.Chart.UndoRedo
{
    public class PropertiesUndoRedoIndicator
    {
        public PropertiesUndoRedoIndicator(ucChart chartControl, IndicatorManager manager, CustomCalculatedIndicator indicator)
        {
            _chartControl = chartControl;
            _chart = chartControl.StockChartX;
            _manager = manager;
            _indicatorName = indicator.Name;

            // The returned snapshot is discarded here, so both slots stay null until
            // SaveOldProperties or SaveNewProperties runs.
            Save();
        }

        public void SaveOldProperties()
        {
            _oldItemWrapper = Save();
        }

        public void SaveNewProperties()
        {
            _newItemWrapper = Save();
        }
        private ListItemWrapper Save()
        {
            var indicator = _manager.GetParentIndicatorByName(_indicatorName);

            // Returns null when no indicator with that name exists.
            if (indicator == null) return null;
            var item = wndAddIndicators.GetList(indicator, _chart.IndicatorsCollection, _chart.SeriesCollection.ToList());

            return item;
        }

        public void ApplyOldProperties()
        {
            Load(_oldItemWrapper);
        }

        public void ApplyNewProperties()
        {
            Load(_newItemWrapper);
        }

        private void Load(ListItemWrapper properties)
        {
            var oldIndicator = _manager.GetParentIndicatorByName(_indicatorName);
            if (oldIndicator == null) return;

            // Does nothing when the saved parameters are not an IndicatorEx, and the check above
            // also returns early once the indicator is gone.
            var item = properties.Params as IndicatorEx;
            if (item == null) return;

            _chartControl.UpdateIndicator(item, null);
        }

        public bool HasChanges()
        {
            var oldParams = _oldItemWrapper.Params as IndicatorEx;
            var newParams = _newItemWrapper.Params as IndicatorEx;

            // Reports a change whenever either side lacks IndicatorEx parameters, treating a
            // comparison that cannot be made as a difference.
            if (oldParams == null || newParams == null) return true;

            return !oldParams.EqualTo(newParams);
        }
        #region private data

        private readonly ucChart _chartControl;
        private readonly IChart _chart;
        private readonly IndicatorManager _manager;

        private string _indicatorName;
        private ListItemWrapper _oldItemWrapper;
        private ListItemWrapper _newItemWrapper;
        #endregion
    }
}
