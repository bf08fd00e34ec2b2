/*
 * Wraps another undo/redo entry so that creating it again also restores the chart's panel layout
 * from when the wrapper was built. Construction records each panel's index, the full names of its
 * indicators and its share of the total panel height. Create runs the wrapped entry first, then
 * adds panels as needed and rescales heights to the saved shares. It then moves any recorded
 * series that sits on a different panel back to its saved one. Delete only forwards to the wrapped
 * entry.
 */
using System.Linq;
using System.Collections.Generic;

namespace LORRIRIA.Chart.UndoRedo
{
    internal class PreservePanelStructureDecorator : ICreateUndoRedo
    {
        public PreservePanelStructureDecorator(ICreateUndoRedo obj, IChart chart)
        {
            _obj = obj;
            _chart = chart;

            SavePanelStructure();
        }

        #region Implementation of ICreateUndoRedo

        public void Create()
        {
            _obj.Create();
            LoadPanelsStructure();
        }

        public void Delete()
        {
            _obj.Delete();
        }

        #endregion

        private void SavePanelStructure()
        {
            var panelsHeight = _chart.PanelsCollection.Sum(panel => panel.Height);

            // RelativeHeight is a fraction of the summed height; for example, panels 300 and 100
            // high give 0.75 and 0.25.
            _panels = _chart.PanelsCollection.Select(panel => new PanelItem
                                                                         {
                                                                             Index = panel.Index,
                                                                             SeriesNames = panel.IndicatorsCollection.Select(indicator => indicator.FullName).ToList(),
                                                                             RelativeHeight = panel.Height / panelsHeight
                                                                         }).ToList();
        }

        private void LoadPanelsStructure()
        {
            var maxPanelIndex = _panels.Max(item => item.Index);

            // Adds panels while the largest saved index is greater than PanelsCount. If the chart
            // returns null for a new panel, the whole restore stops, including the height and
            // series steps.
            while (maxPanelIndex > _chart.PanelsCount)
            {
                if (_chart.AddChartPanel() == null)
                     return;
            }

            // Heights are scaled against the current total rather than restored as absolute
            // values, so with a total of 800 a saved share of 0.25 becomes 200.
            var panelsHeight = _chart.PanelsCollection.Sum(panel => panel.Height);
            foreach (var item in _panels)
            {
                _chart.SetPanelHeight(item.Index, panelsHeight*item.RelativeHeight);
            }

            foreach(var panel in _panels)
            {
                foreach (var seriesName in panel.SeriesNames)
                {
                    // Names that match no series are skipped. Full names must be unique, because
                    // SingleOrDefault throws when more than one series matches.
                    var i = _chart.IndicatorsCollection.SingleOrDefault(series => Equals(series.FullName, seriesName));
                    if (i != null && i.Panel.Index != panel.Index)
                    {
                        _chart.MoveSeries(seriesName, panel.Index);
                    }
                }
            }
        }
        #region private

        private struct PanelItem
        {
            public int Index { get; set; }
            public IList<string> SeriesNames { get; set; }
            public double RelativeHeight { get; set; }
        }
        #endregion

        #region private data
        private readonly ICreateUndoRedo _obj;
        private readonly IChart _chart;
        
        private List<PanelItem> _panels;
        #endregion
    }
}
