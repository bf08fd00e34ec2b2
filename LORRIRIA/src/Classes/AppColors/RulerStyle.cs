/*
 * Presents two colors of a chart template as named, change-notifying properties for an editor. The
 * class keeps no colors of its own. Every read and write goes through to the template passed to
 * the constructor, and PropertyChanged is raised only when a setter actually changes the stored
 * value.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LORRIRIA.Chart;
using JetBrains.Annotations;

namespace LORRIRIA.Classes.AppColors
{
    [DisplayName("Ruler Tool Style")]
    [Serializable]
    public class RulerStyle : INotifyPropertyChanged
    {
        /// <summary>
        /// Every get and set reads or writes this shared template. Changes made to the template
        /// directly show up here, but they raise no PropertyChanged.
        /// </summary>
        readonly ChartTemplate _template;
        public RulerStyle(ChartTemplate template)
        {
            _template = template;
        }



        [DisplayName("Line Color")]
        public System.Windows.Media.Color LineColor
        {
            get
            {
                return _template.RulerLineColor;
            }
            set
            {
                // Comparing against the stored color first means assigning the current value
                // raises no event.
                if (value.Equals(_template.RulerLineColor)) return;
                _template.RulerLineColor = value;
                OnPropertyChanged();
            }
        }


        [DisplayName("Text Color")]
        public System.Windows.Media.Color TextColor
        {
            get
            {
                // This property reads and writes the template's InfoBox color.
                return _template.InfoBox;
            }
            set
            {
                if(value.Equals(_template.InfoBox)) return;
                _template.InfoBox = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
