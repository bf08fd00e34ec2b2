/*
 * Undo/redo entry for a calculated indicator. The constructor snapshots the indicator's state once
 * into an IndicatorSaveItem, and Create restores the indicator on the chart from that snapshot.
 * Delete looks the indicator up by its saved name and removes it, doing nothing if it is already
 * gone.
 */
using LORRIRIA.Indicators;

namespace LORRIRIA.Chart.UndoRedo
{
    public class CreateUndoRedoIndicator : ICreateUndoRedo
    {
        public CreateUndoRedoIndicator(ucChart chart, IndicatorManager indManager, CustomCalculatedIndicator indicator)
        {
            _chart = chart;
            _indicatorName = indicator.Name;
            _indManager = indManager;
            _saveItem = new IndicatorSaveItem();
            _saveItem.GetIndicatorState(indicator);
        }

        public void Create()
        {
            _chart.RestoreIndicator(_saveItem);
        }

        public void Delete()
        {
            var indicator = _indManager.GetParentIndicatorByName(_indicatorName);
            if (indicator == null) return;
            _indManager.RemoveIndicator(indicator);
        }
        #region private data
        private readonly ucChart _chart;
        private readonly string _indicatorName;
        private readonly IndicatorManager _indManager;
        private readonly IndicatorSaveItem _saveItem; 
        #endregion
    }
}
