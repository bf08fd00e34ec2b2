/*
 * Records an art tool's creation parameters so the tool can be rebuilt or removed as an undoable
 * step. The constructor snapshots the key, stroke, tool and arrow types, panel, thickness,
 * coordinates and anchoring. Create rebuilds the tool under the same key from that snapshot, and
 * Delete removes it by key. Delete first re-reads the anchoring from the live tool, so a following
 * Create restores the tool as it was just before removal, not as it was when recorded.
 */
using System;
using JetBrains.Annotations;
using ModulusFE;
using ModulusFE.LineStudies;
using System.Linq;

namespace LORRIRIA.Chart.UndoRedo
{
    public class CreateUndoRedoArtTool : ICreateUndoRedo
    {
        private readonly IChart _stockChartX;
        private readonly string _key;
        private readonly System.Windows.Media.Brush _brush;
        private readonly ArtToolType _toolType;
        private readonly ArtToolType _arrowType;
        /// <summary>
        /// These two fields are not readonly because Delete refreshes them from the live tool.
        /// </summary>
        private bool _isAnchored;
        private AnchorDetails _anchorDetails;
        private readonly int _panelIndex;
        private readonly double _strokeThickness;
        private readonly double _x1Value;
        private readonly double _x2Value;
        private readonly double _y1Value;
        private readonly double _y2Value;

        public CreateUndoRedoArtTool([NotNull] LineStudy artTool, [NotNull] IChart stockChartX)
        {
            if (artTool == null) throw new ArgumentNullException("artTool");
            if (stockChartX == null) throw new ArgumentNullException("stockChartX");

            _stockChartX = stockChartX;
            // ExtraArgs must be an object array holding the tool type at index 0 and the arrow
            // type at index 1. Otherwise the indexing or the casts below throw.
            var extra = artTool.ExtraArgs as object[];
            _key = artTool.Key;
            _brush = artTool.Stroke;
            _toolType = (ArtToolType) extra[0];
            _arrowType = (ArtToolType) extra[1];
            _panelIndex = artTool.Panel.Index;

            _strokeThickness = artTool.StrokeThickness;
            _x1Value = artTool.X1Value;
            _x2Value = artTool.X2Value;
            _y1Value = artTool.Y1Value;
            _y2Value = artTool.Y2Value;
            _isAnchored = artTool.IsAnchored;
            _anchorDetails = artTool.AnchorDetails;
        }

        /// <summary>
        /// Reuses the recorded key, so Delete and PropertiesUndoRedo can find the rebuilt tool
        /// again.
        /// </summary>
        public void Create()
        {
            var study = _stockChartX.CreateArtTool(_toolType, _key, _brush, _panelIndex, _arrowType);
            study.StrokeThickness = _strokeThickness;
            study.SetXYValues(_x1Value, _y1Value, _x2Value, _y2Value);
            study.IsAnchored = _isAnchored;
            // A null anchor snapshot leaves the new tool's default anchor details unchanged.
            if (_anchorDetails != null)
            {
                study.AnchorDetails = _anchorDetails;
            }
        }

        public void Delete()
        {
            // Keys are matched case-sensitively with invariant culture. If no tool has the key,
            // the last captured anchoring is kept.
            var study = _stockChartX.LineStudiesCollection.FirstOrDefault(study1 => study1.Key.Equals(_key, StringComparison.InvariantCulture));
            if (study != null)
            {
                _isAnchored = study.IsAnchored;
                _anchorDetails = study.AnchorDetails;
            }
            _stockChartX.RemoveObject(_key);
        }
    }
}
