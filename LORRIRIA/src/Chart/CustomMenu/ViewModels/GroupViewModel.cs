/*
 * Runtime toolbar group, built from a GroupDescriptor whose Id, name, tooltip and icon it copies
 * once. Through Children and Parent it forms an IItem tree with ItemViewModel leaves. Only the
 * wrapped state goes into a GroupViewState and comes back from one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using LORRIRIA.Behaviors;

namespace LORRIRIA.Chart.CustomMenu.ViewModels
{
    /// <summary>
    /// A toolbar group of a chart. Its children are sub-groups (GroupViewModel) and commands
    /// (ItemViewModel). A wrappable group can be collapsed into a single button through IsWrapped.
    /// </summary>
    public class GroupViewModel : DependencyObject, IItem
    {
        /// <summary>
        /// As a dependency property, IsWrapped can be bound, so a view bound to it follows each
        /// change.
        /// </summary>
        public static readonly DependencyProperty IsWrappedProperty = DependencyProperty.Register(
            "IsWrapped", typeof(bool), typeof(GroupViewModel), new PropertyMetadata(false));

        /// <summary>
        /// Children and the context menu start empty. Filling them and setting IsWrappable and
        /// Parent is left to the caller.
        /// </summary>
        public GroupViewModel(GroupDescriptor descriptor)
        {
            Id = descriptor.Id;
            Name = descriptor.Name;
            ToolTip = descriptor.ToolTip;
            IconUri = descriptor.IconUri;
            Children = new ObservableCollection<IItem>();
            ContextMenuItems = new ObservableCollection<ContextItemViewModel>();
        }

        public Id Id { get; private set; }

        public string Name { get; private set; }

        public string ToolTip { get; private set; }

        public Uri IconUri { get; private set; }

        public bool IsWrappable { get; set; }

        public bool IsWrapped
        {
            get { return (bool)GetValue(IsWrappedProperty); }
            set { SetValue(IsWrappedProperty, value); }
        }

        public ObservableCollection<ContextItemViewModel> ContextMenuItems { get; private set; }

        public GroupViewState SaveViewState()
        {
            return new GroupViewState { IsWrapped = IsWrapped };
        }

        /// <summary>
        /// state must not be null. IsWrapped is restored whether or not the group is wrappable.
        /// </summary>
        public void LoadViewState(GroupViewState state)
        {
            IsWrapped = state.IsWrapped;
        }

        #region IItem

        /// <summary>
        /// True marks this as a node that holds children, unlike ItemViewModel.
        /// </summary>
        public bool IsContainer
        {
            get { return true; }
        }

        public ICollection<IItem> Children { get; set; }

        public IItem Parent { get; set; }

        #endregion
    }
}
