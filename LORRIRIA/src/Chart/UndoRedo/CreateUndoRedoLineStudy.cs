/*
 * Captures a general line study so that undo and redo can delete it and build it again. The
 * constructor records its type, key, panel, stroke, extra arguments, tags and anchoring, and has
 * the property and coordinate helpers snapshot its state. Create rebuilds the study only when its
 * key is absent. It then replays coordinates and properties, reapplies the extra arguments for
 * types not excluded below, and restores tags and anchoring. Delete refreshes tags and anchoring
 * from the live study before removing it, so the next Create restores the latest edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using JetBrains.Annotations;
using ModulusFE.LineStudies;

namespace LORRIRIA.Chart.UndoRedo
{
    public class CreateUndoRedoLineStudy : ICreateUndoRedo
    {
        public CreateUndoRedoLineStudy([NotNull] LineStudy ls, [NotNull] IChart stockChartX)
        {
            if (ls == null) throw new ArgumentNullException("ls");
            if (stockChartX == null) throw new ArgumentNullException("stockChartX");

            _stockChartX = stockChartX;

            _type = ls.StudyType;
            _key = ls.Key;
            _panelIndex = ls.Panel.Index;
            _propertiesUndoRedo = new PropertiesUndoRedo(ls.Key, stockChartX);
            _propertiesUndoRedo.SaveOldProperties();
            _moveUndoRedoLine = new MoveUndoRedoLineStudy(ls.Key, stockChartX);
            _moveUndoRedoLine.SaveOldCoordinates();
            _brush = ls.Stroke;
            _extraArgs = ls.ExtraArgs;
            _previousTags = ls.Tags;
            _isAnchored = ls.IsAnchored;
            _anchorDetails = ls.AnchorDetails;
        }

        #region Implementation of ICreateUndoRedo

        public void Create()
        {
            if (_stockChartX.LineStudiesCollection.FirstOrDefault(study => study.Key.Equals(_key, StringComparison.InvariantCulture)) != null) return;

            // Only Pencil studies get the saved extra arguments at creation, cast to object[].
            // Every other type gets null here and may receive them through SetArgs below.
            var ls = _stockChartX.CreateLineStudy(_type, _key, _brush, _panelIndex, _type == LineStudy.StudyTypeEnum.Pencil ? (object[]) _extraArgs : null, true);
            ls.isLineStudyHidden = false;

            _moveUndoRedoLine.ApplyOldCoordinates();
            _propertiesUndoRedo.ApplyOldProperties();

            // Fibonacci drawings, trend lines and freehand drawings skip SetArgs. For the rest, an
            // array value is handed over cast to object[] and any other value is passed as it is.
            if (!(ls is IFiboDrawing) && !(ls is TrendLine) && !(ls is FreeHandDraw) && _extraArgs != null)
            {
                if (_extraArgs.GetType().IsArray)
                {
                    ls.SetArgs((object[]) _extraArgs);
                }
                else
                {
                    ls.SetArgs(_extraArgs);
                }
            }
            if (_previousTags != null)
            {
                foreach (var item in _previousTags)
                {
                    ls.Tags.Add(item.Key, item.Value);
                }
            }
            // Afterwards the field points at the recreated study's tag dictionary, so the live
            // tags are what Delete reads back next.
            _previousTags = ls.Tags;

            ls.IsAnchored = _isAnchored;
            if (_anchorDetails != null)
            {
                ls.AnchorDetails = _anchorDetails;
            }
        }

        public void Delete()
        {
            var study = _stockChartX.LineStudiesCollection.FirstOrDefault(study1 => study1.Key.Equals(_key, StringComparison.InvariantCulture));
            if (study != null)
            {
                // Reading the state back before removal keeps the next Create in step with the
                // user's latest changes.
                _previousTags = study.Tags;
                _isAnchored = study.IsAnchored;
                _anchorDetails = study.AnchorDetails;
                _stockChartX.RemoveObject(_key);
            }
        }

        #endregion

        #region private data

        private readonly IChart _stockChartX;
        private readonly string _key;
        private readonly LineStudy.StudyTypeEnum _type;
        private readonly Brush _brush;
        private readonly int _panelIndex;
        /// <summary>
        /// Taken from the study's ExtraArgs; it may hold an array or a single value, which is why
        /// Create checks the runtime type.
        /// </summary>
        private readonly object _extraArgs;
        private bool _isAnchored;
        private AnchorDetails _anchorDetails;
        private Dictionary<string, object> _previousTags;
        private readonly PropertiesUndoRedo _propertiesUndoRedo;
        private readonly MoveUndoRedoLineStudy _moveUndoRedoLine;
        
        #endregion
    }
}
