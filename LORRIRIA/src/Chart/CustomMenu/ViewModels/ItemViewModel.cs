/*
 * Runtime toolbar command, built from an ItemDescriptor and a ViewTemplate. Id, name, tooltip and
 * icon are copied once and are read-only afterwards. Each descriptor context item becomes a
 * ContextItemViewModel with the same Id and the item's Name as Header. That entry's Command and
 * IsCheckable are left for the caller to set, as are this item's Command, DataContext and Parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using LORRIRIA.Behaviors;

namespace LORRIRIA.Chart.CustomMenu.ViewModels
{
    /// <summary>
    /// One command on a chart toolbar. Its ViewTemplate picks how it is drawn; it is bound either
    /// through Command or, for check boxes, through IsChecked.
    /// </summary>
    public class ItemViewModel : DependencyObject, IItem
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool), typeof(ItemViewModel), new PropertyMetadata(false));

        public ItemViewModel(ItemDescriptor descriptor, ViewTemplate viewTemplate)
        {
            Id = descriptor.Id;
            Name = descriptor.Name;
            ToolTip = descriptor.ToolTip;
            // The descriptor's XmlUri converts to the Uri this property holds.
            IconUri = descriptor.IconUri;
            ViewTemplate = viewTemplate;
            ContextMenuItems = new ObservableCollection<ContextItemViewModel>();
            // ContextItems has a public setter and can be null, for example after loading. In that
            // case the menu just stays empty.
            if (descriptor.ContextItems != null)
            {
                foreach (var contextItem in descriptor.ContextItems)
                {
                    ContextMenuItems.Add(new ContextItemViewModel(this) { Id = contextItem.Id, Header = contextItem.Name });
                }
            }
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public string ToolTip { get; private set; }

        public Uri IconUri { get; private set; }

        public ViewTemplate ViewTemplate { get; private set; }

        public ICommand Command { get; set; }

        /// <summary>
        /// The object the item's template binds to (the chart for template-driven items).
        /// </summary>
        public object DataContext { get; set; }

        /// <summary>
        /// A dependency property, so a check-box template can bind two-way to it.
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public ObservableCollection<ContextItemViewModel> ContextMenuItems { get; private set; }

        #region IItem

        /// <summary>
        /// False marks this as a leaf. Children is not assigned in this class and stays null unless
        /// a caller sets it.
        /// </summary>
        public bool IsContainer
        {
            get { return false; }
        }

        public ICollection<IItem> Children { get; set; }

        public IItem Parent { get; set; }

        #endregion
    }
}
