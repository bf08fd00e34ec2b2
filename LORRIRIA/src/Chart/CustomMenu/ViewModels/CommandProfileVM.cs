/*
 * Turns a CommandProfile's descriptor tree into an editable tree of AreaVM, GroupVM and ItemVM
 * nodes, and turns it back in ApplyChanges. Name and IsDefault are read out once at construction.
 * Until ApplyChanges runs, the model keeps its old name, flag and tree. ViewState is never touched
 * here, so it carries over unchanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LORRIRIA.Chart.CustomMenu.ViewModels
{
    /// <summary>
    /// Editable copy of a command profile in the command editor. Edits stay in the view model tree
    /// until ApplyChanges writes them back to Model.
    /// </summary>
    public class CommandProfileVM : ViewModelBase
    {
        private string _name;
        private bool _isDefault;

        /// <param name="profile">The profile to edit.</param>
        /// <param name="copy">True edits a new profile copied from it; false edits the profile itself.</param>
        public CommandProfileVM(CommandProfile profile, bool copy)
        {
            // A copy gets a new Tree list, but the AreaDescriptor objects in it and the ViewState
            // object are the same instances as in the source profile. This causes no harm, because
            // ApplyChanges replaces Model.Tree with new descriptors instead of editing these.
            Model = copy
                        ? new CommandProfile
                              {
                                  Name = profile.Name,
                                  IsDefault = profile.IsDefault,
                                  IsModifiable = profile.IsModifiable,
                                  ViewState = profile.ViewState,
                                  Tree = new List<AreaDescriptor>(profile.Tree)
                              }
                        : profile;
            Name = Model.Name;
            IsDefault = Model.IsDefault;
            // Model.Tree holds the same areas whether or not the profile was copied, so a copy
            // starts with exactly the source's layout.
            Tree = Model.Tree.Select(CreateArea).ToList();
        }

        public CommandProfile Model { get; private set; }

        public List<AreaVM> Tree { get; private set; }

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

        /// <summary>
        /// Writes the name, the default flag and the edited tree back to the model.
        /// </summary>
        public void ApplyChanges()
        {
            Model.Name = Name;
            Model.IsDefault = IsDefault;
            // New AreaDescriptor and GroupDescriptor objects are built on each call. At the area
            // level only GroupVM children are kept; any other node type is dropped by OfType.
            Model.Tree = Tree.Select(area => new AreaDescriptor
                                                 {
                                                     Name = area.Name,
                                                     Groups = area.Children.OfType<GroupVM>().Select(CreateGroupDescriptor).ToList()
                                                 }).ToList();
        }

        /// <summary>
        /// Each GroupDescriptor of the area becomes a GroupVM, in the same order.
        /// </summary>
        private static AreaVM CreateArea(AreaDescriptor area)
        {
            return new AreaVM
                       {
                           Name = area.Name,
                           Children = new ObservableCollection<NodeVM>(area.Groups.Select(CreateGroup))
                       };
        }

        private static NodeVM CreateGroup(GroupDescriptor group)
        {
            // GroupDescriptor.IconUri is an XmlUri and GroupVM.IconUri is a Uri, so this
            // assignment converts between the two types. CreateGroupDescriptor converts back the
            // other way.
            return new GroupVM
                       {
                           Id = group.Id,
                           Name = group.Name,
                           ToolTip = group.ToolTip,
                           IconUri = group.IconUri,
                           Children = new ObservableCollection<NodeVM>(group.Children.Select(CreateNode))
                       };
        }

        /// <summary>
        /// A descriptor child is either a GroupDescriptor, which recurses, or it is cast to
        /// ItemDescriptor. Any other type throws at the cast.
        /// </summary>
        private static NodeVM CreateNode(object node)
        {
            var group = node as GroupDescriptor;
            if (group != null)
                return CreateGroup(group);
            return new ItemVM((ItemDescriptor)node);
        }

        /// <summary>
        /// This mirrors CreateGroup. Every child that is not a GroupVM is taken to be an ItemVM. An
        /// item is saved as the ItemDescriptor it was built from, so only group fields and the
        /// order of children come from the editor.
        /// </summary>
        private static GroupDescriptor CreateGroupDescriptor(GroupVM group)
        {
            var descriptor = new GroupDescriptor
                                 {
                                     Id = group.Id,
                                     Name = group.Name,
                                     ToolTip = group.ToolTip,
                                     IconUri = group.IconUri
                                 };
            foreach (var child in group.Children)
            {
                var childGroup = child as GroupVM;
                if (childGroup != null)
                    descriptor.Children.Add(CreateGroupDescriptor(childGroup));
                else
                    descriptor.Children.Add(((ItemVM)child).Descriptor);
            }
            return descriptor;
        }
    }
}
