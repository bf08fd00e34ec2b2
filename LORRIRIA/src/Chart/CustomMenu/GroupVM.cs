/*
 * Editor view model for a toolbar group: it adds the group's Id, tooltip and icon to the name and
 * children that NodeVM holds. Only IconUri raises a change notice, and only when the new value
 * differs.
 */
using System;
using System.Linq;

namespace LORRIRIA.Chart.CustomMenu
{
    /// <summary>
    /// This viewmodel represents a group of commands (or of sub-groups) in the command editor.
    /// </summary>
    public class GroupVM : NodeVM
    {
        private Uri _iconUri;

        public Id Id { get; set; }

        public string ToolTip { get; set; }

        public Uri IconUri
        {
            get { return _iconUri; }
            set
            {
                if (Equals(value, _iconUri)) return;
                _iconUri = value;
                OnPropertyChanged("IconUri");
            }
        }

        /// <summary>
        /// The clone copies Id, Name, ToolTip and IconUri and clones each child in turn. IsSelected
        /// and IsExpanded are not copied, so the clone starts unselected and collapsed.
        /// </summary>
        public override NodeVM DeepClone()
        {
            return new GroupVM
            {
                Id = Id,
                Name = Name,
                ToolTip = ToolTip,
                IconUri = IconUri,
                Children = new System.Collections.ObjectModel.ObservableCollection<NodeVM>(Children.Select(vm => vm.DeepClone()))
            };
        }
    }
}
