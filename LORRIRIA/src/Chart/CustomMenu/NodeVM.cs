using System.Collections.ObjectModel;

namespace LORRIRIA.Chart.CustomMenu
{
    /// <summary>
    /// A node of the profile tree shown by the command editor: an area, a group or a command.
    /// </summary>
    public abstract class NodeVM : ViewModelBase
    {
        private string _name;
        private bool _isSelected;
        private bool _isExpanded;
        private ObservableCollection<NodeVM> _children = new ObservableCollection<NodeVM>();

        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name) return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value == _isExpanded) return;
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public ObservableCollection<NodeVM> Children
        {
            get { return _children; }
            set
            {
                if (Equals(value, _children)) return;
                _children = value;
                OnPropertyChanged("Children");
            }
        }

        /// <summary>
        /// Copies the node and its whole subtree, so the copy shares no node with the original.
        /// </summary>
        public abstract NodeVM DeepClone();
    }
}
