/*
 * Snapshots a line study's two end points, and for studies with additional points also their point
 * list, into old and new slots so that a move can be undone or redone. Every method looks the
 * study up by key in the chart's collection on each call and does nothing if it is absent. The
 * constructor already fills the old slot, and SaveNewCoordinates fills the new one.
 * ApplyOldCoordinates and ApplyNewCoordinates write a slot back through SetXYValues.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JetBrains.Annotations;
using ModulusFE.LineStudies;
using ModulusFE.PaintObjects;

namespace LORRIRIA.Chart.UndoRedo
{
    public class MoveUndoRedoLineStudy
    {
        public MoveUndoRedoLineStudy([NotNull] string key, IChart stockChartX)
        {
            _key = key;
            _stockChartX = stockChartX;
            SaveOldCoordinates();
        }

        public void SaveOldCoordinates()
        {
            var item = _stockChartX.LineStudiesCollection.FirstOrDefault(study => study.Key == _key);
            if (item != null)
            {
                _oldX1Value = item.X1Value;
                _oldY1Value = item.Y1Value;
                _oldX2Value = item.X2Value;
                _oldY2Value = item.Y2Value;

                var s = item as IAdditionalLineStudy;
                if (s != null)
                {
                    // Stored only when the study implements IAdditionalLineStudy; otherwise the
                    // field keeps its previous value.
                    _oldAdditionalPoints = s.AdditionalPoints;
                }
            }
        }

        public void SaveNewCoordinates()
        {
            var item = _stockChartX.LineStudiesCollection.FirstOrDefault(study => study.Key == _key);
            if (item != null)
            {
                _newX1Value = item.X1Value;
                _newY1Value = item.Y1Value;
                _newX2Value = item.X2Value;
                _newY2Value = item.Y2Value;

                var s = item as IAdditionalLineStudy;
                if (s != null)
                {
                    _newAdditionalPoints = s.AdditionalPoints;
                }
            }
        }

        public void ApplyOldCoordinates()
        {
            var item = _stockChartX.LineStudiesCollection.FirstOrDefault(study => study.Key == _key);
            if (item != null)
            {
                // Both points are written in one SetXYValues call, in the order x1, y1, x2, y2.
                item.SetXYValues(_oldX1Value, _oldY1Value, _oldX2Value, _oldY2Value);

                var s = item as IAdditionalLineStudy;
                if (s != null)
                {
                    s.AdditionalPoints = _oldAdditionalPoints;
                }
            }
        }

        public void ApplyNewCoordinates()
        {
            var item = _stockChartX.LineStudiesCollection.FirstOrDefault(study => study.Key == _key);
            if (item != null)
            {
                item.SetXYValues(_newX1Value, _newY1Value, _newX2Value, _newY2Value);

                var s = item as IAdditionalLineStudy;
                if (s != null)
                {
                    s.AdditionalPoints = _newAdditionalPoints;
                }
            }
        }

        #region private data

        private readonly string _key;
        private readonly IChart _stockChartX;
        private double _oldX1Value;
        private double _oldX2Value;
        private double _oldY1Value;
        private double _oldY2Value;
        private List<Point> _oldAdditionalPoints;


        /// <summary>
        /// These stay at zero and null until SaveNewCoordinates runs, so ApplyNewCoordinates called
        /// before then writes those defaults.
        /// </summary>
        private double _newX1Value;
        private double _newX2Value;
        private double _newY1Value;
        private double _newY2Value;
        private List<Point> _newAdditionalPoints;

        #endregion
    }
}
