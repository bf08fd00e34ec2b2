using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ModulusFE;
using ModulusFE.LineStudies;

namespace LORRIRIA.SettingsManagers
{
    /// <summary>
    /// The user's named styles for drawings, by drawing type. The list lives in memory; Core loads
    /// it from and saves it to the general settings.
    /// </summary>
    public class DrawingTemplateManager
    {
        private readonly object _locker = new object();
        private readonly List<DrawingTemplate> _templates = new List<DrawingTemplate>();

        /// <summary>
        /// Replaces the list by the given templates.
        /// </summary>
        public void Initialize(List<DrawingTemplate> templates)
        {
            lock (_locker)
            {
                _templates.Clear();
                _templates.AddRange(templates);
            }
        }

        /// <summary>
        /// A copy of the list, safe to enumerate while templates change.
        /// </summary>
        public List<DrawingTemplate> GetTemplates()
        {
            lock (_locker)
                return _templates.ToList();
        }

        /// <summary>
        /// A template of the same type and name is replaced.
        /// </summary>
        public void AddTemplate(LineStudy.StudyTypeEnum studyType, string name, Color color, int thickness, LinePattern linePattern)
        {
            lock (_locker)
            {
                _templates.RemoveAll(p => p.StudyType == studyType && p.Name.Equals(name, StringComparison.InvariantCulture));
                _templates.Add(new DrawingTemplate { StudyType = studyType, Name = name, Color = color, Thickness = thickness, LinePattern = linePattern });
            }
        }

        public void RemoveTemplate(LineStudy.StudyTypeEnum studyType, string name)
        {
            lock (_locker)
                _templates.RemoveAll(p => p.StudyType == studyType && p.Name.Equals(name, StringComparison.InvariantCulture));
        }
    }

    /// <summary>
    /// A named style for one type of drawing.
    /// </summary>
    public class DrawingTemplate
    {
        public string Name { get; set; }

        public Color Color { get; set; }

        public LineStudy.StudyTypeEnum StudyType { get; set; }

        public LinePattern LinePattern { get; set; }

        public int Thickness { get; set; }
    }
}
