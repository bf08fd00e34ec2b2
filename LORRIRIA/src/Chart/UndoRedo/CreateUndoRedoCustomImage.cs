/*
 * Captures a custom image study so that undo and redo can delete it and build it again. The
 * constructor records its type, key, panel index, stroke, tags, anchoring and image source bytes,
 * and has the property and coordinate helpers snapshot its current state. Create rebuilds the
 * study under the same key only when no study with that key exists. It then replays coordinates,
 * properties, tags, anchoring and the image source. Delete re-reads tags and anchoring from the
 * live study before removing it, so the next Create restores what was last on the chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using JetBrains.Annotations;
using ModulusFE.LineStudies;

namespace LORRIRIA.Chart.UndoRedo
{
    public class CreateUndoRedoCustomImage : ICreateUndoRedo
    {
// ReSharper disable FunctionComplexityOverflow
        public CreateUndoRedoCustomImage([NotNull] CustomImage ls, [NotNull] IChart stockChartX)
        // ReSharper restore FunctionComplexityOverflow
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
            _previousTags = ls.Tags;
            _isAnchored = ls.IsAnchored;
            _anchorDetails = ls.AnchorDetails;
            _source = ls.GetSource();
        }

        #region Implementation of ICreateUndoRedo

        public void Create()
        {
            // The key comparison uses the invariant culture. If a study with this key already
            // exists, Create does nothing, so a repeated call does not duplicate it.
            if (_stockChartX.LineStudiesCollection.FirstOrDefault(study => study.Key.Equals(_key, StringComparison.InvariantCulture)) != null) return;

            // No extra arguments are passed. If the created study is not a CustomImage, the cast
            // yields null and nothing more is restored.
            var ls = _stockChartX.CreateLineStudy(_type, _key, _brush, _panelIndex, null, true) as CustomImage;
            if (ls == null) return;
            ls.isLineStudyHidden = false;

            // Both helpers look the study up by key in the chart's collection, so they must run
            // after the study has been created.
            _moveUndoRedoLine.ApplyOldCoordinates();
            _propertiesUndoRedo.ApplyOldProperties();

            if (_previousTags != null)
            {
                foreach (var item in _previousTags)
                {
                    ls.Tags.Add(item.Key, item.Value);
                }
            }
            // Afterwards the field points at the new study's own tag dictionary.
            _previousTags = ls.Tags;

            ls.IsAnchored = _isAnchored;
            if (_anchorDetails != null)
            {
                ls.AnchorDetails = _anchorDetails;
            }

            // Restores the image bytes that GetSource returned when this entry was built.
            ls.SetSource(_source);
        }

        public void Delete()
        {
            var study = _stockChartX.LineStudiesCollection.FirstOrDefault(study1 => study1.Key.Equals(_key, StringComparison.InvariantCulture)) as CustomImage;
            if (study != null)
            {
                // Taking tags and anchoring again just before removal means a later Create
                // restores edits made after the constructor ran.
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
        private bool _isAnchored;
        private byte[] _source;
        private AnchorDetails _anchorDetails;
        private Dictionary<string, object> _previousTags;
        private readonly PropertiesUndoRedo _propertiesUndoRedo;
        private readonly MoveUndoRedoLineStudy _moveUndoRedoLine;
        #endregion
    }
}
