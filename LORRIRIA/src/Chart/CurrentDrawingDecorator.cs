/*
 * Wraps a chart so that the line study created by the latest AddLineStudy or AddArtTool call is
 * kept until the chart reports that the user finished or canceled drawing. Either report raises
 * UserPartialDrawingCompleted with that study and then forgets it.
 * PartialOrFullDrawingCompleteEventArgs carries the study and a cancel flag. DrawingListItem pairs
 * a title with a settings object.
 */
using ModulusFE;
using ModulusFE.LineStudies;
using static ModulusFE.StockChartX;
using System;

namespace LORRIRIA.Chart
{
    public class CurrentDrawingDecorator : ChartDecorator
    {
        /// <summary>
        /// Most recent study created through this decorator. It is null after each complete or
        /// cancel, so a report with no add before it carries a null LineStudy.
        /// </summary>
        LineStudy _currentLineStudy;

        public CurrentDrawingDecorator(IChart chart)
            : base(chart)
        {
            chart.UserDrawingComplete += ChartOnUserDrawingComplete;
            chart.UserDrawingCanceled += ChartOnUserDrawingCanceled;
        }

        void ChartOnUserDrawingCanceled(object sender, UserDrawingCompleteEventArgs e)
        {
            // The study is read and cleared before the event fires, so a handler that starts a new
            // drawing keeps its new study in the field.
            var lineStudy = _currentLineStudy;
            _currentLineStudy = null;
            OnUserPartialDrawingCompleted(new PartialOrFullDrawingCompleteEventArgs
                                          {
                                              LineStudy = lineStudy,
                                              IsCanceled = true
                                          });
        }

        void ChartOnUserDrawingComplete(object sender, UserDrawingCompleteEventArgs e)
        {
            var lineStudy = _currentLineStudy;
            _currentLineStudy = null;
            OnUserPartialDrawingCompleted(new PartialOrFullDrawingCompleteEventArgs
                                          {
                                              LineStudy = lineStudy,
                                          });
        }

        #region ChartDecorator Overrides

        public override LineStudy AddLineStudy(LineStudy.StudyTypeEnum studyTypeEnum, string key,
                                                      System.Windows.Media.Brush stroke, int panelIndex, params object[] args)
        {
            // Each add overwrites the previous study, so only the latest one is reported.
            _currentLineStudy = base.AddLineStudy(studyTypeEnum, key, stroke, panelIndex, args);
            return _currentLineStudy;
        }

        public override LineStudy AddLineStudy(LineStudy.StudyTypeEnum studyTypeEnum, string key, System.Windows.Media.Brush stroke, params object[] args)
        {
            _currentLineStudy = base.AddLineStudy(studyTypeEnum, key, stroke, args);
            return _currentLineStudy;
        }

        public override LineStudy AddArtTool(ArtToolType artToolType, string key, System.Windows.Media.Brush stroke, ArtToolType arrowType)
        {
            _currentLineStudy = base.AddArtTool(artToolType, key, stroke, arrowType);
            return _currentLineStudy;
        }

        public override void CancelDrawing()
        {
            base.CancelDrawing();
        }

        #endregion

        #region Events

        protected virtual void OnUserPartialDrawingCompleted(PartialOrFullDrawingCompleteEventArgs e)
        {
            // Copying the delegate first keeps a subscriber that detaches between the check and
            // the call from causing a null invocation.
            var handler = UserPartialDrawingCompleted;
            if (handler != null) handler(this, e);
        }

        public event EventHandler<PartialOrFullDrawingCompleteEventArgs> UserPartialDrawingCompleted;
        #endregion
    }

    public class PartialOrFullDrawingCompleteEventArgs : EventArgs
    {
        public ModulusFE.LineStudies.LineStudy LineStudy { get; set; }
        public bool IsCanceled { get; set; }
    }

    public class DrawingListItem
    {
        public string Title { get; set; }
        public object Settings { get; set; }
        public string Group { get; set; }

        /// <summary>
        /// Group is not set here and stays null until assigned.
        /// </summary>
        public DrawingListItem(string title, object settings)
        {
            Title = title;
            Settings = settings;
        }
    }
}
