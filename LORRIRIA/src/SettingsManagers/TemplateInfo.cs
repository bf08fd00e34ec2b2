/*
 * Holds a template file's path together with its default and locked flags, and raises
 * PropertyChanged on each change so that bound views refresh. Name is computed from Path rather
 * than stored, so the Path setter announces Name as well. Each setter ignores a value equal to the
 * current one, and no event fires then.
 */
using System.ComponentModel;
using NDepend.Path;

namespace LORRIRIA.SettingsManagers
{
    /// <summary>
    /// A chart template file as the template list shows it: its name is the file name without the
    /// extension.
    /// </summary>
    public class TemplateInfo : ITemplateInfo, INotifyPropertyChanged
    {
        private IAbsoluteFilePath _path;
        private bool _isDefault;
        private bool _isLocked;

        public event PropertyChangedEventHandler PropertyChanged;

        public IAbsoluteFilePath Path
        {
            get { return _path; }
            set
            {
                // This is object.Equals, which gives true when both are null and otherwise uses
                // the path object's own Equals.
                if (Equals(value, _path)) return;
                _path = value;
                OnPropertyChanged("Path");
                OnPropertyChanged("Name");
            }
        }

        public string Name
        {
            // Only the last extension is dropped: a path ending in My.Chart.tpl gives My.Chart. A
            // null path gives an empty string rather than null.
            get { return _path == null ? string.Empty : System.IO.Path.GetFileNameWithoutExtension(_path.ToString()); }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (value == _isLocked) return;
                _isLocked = value;
                OnPropertyChanged("IsLocked");
            }
        }

        public bool IsDefault
        {
            get { return _isDefault; }
            set
            {
                if (value == _isDefault) return;
                _isDefault = value;
                OnPropertyChanged("IsDefault");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied first, so a subscriber removed on another thread between the
            // check and the call can't cause a call on null.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
