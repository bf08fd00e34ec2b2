using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace LORRIRIA.PropertyGrid
{
    /// <summary>
    /// The grid's rule, apart from its UI: which properties of an object it shows, in what order
    /// and groups, and how an edit is written back.
    /// </summary>
    public static class PropertyItems
    {
        /// <summary>
        /// The browsable properties of component as TypeDescriptor gives them (so a custom type
        /// descriptor's rows count), in that order. An AggregateObject property is replaced by its
        /// value's own properties. Each row's group is its VisibleCategory, else its Category, else
        /// that of the aggregate it comes from, else none (""); groups follow in the order in
        /// which they first appear, rows keep their order within a group.
        /// </summary>
        public static List<PropertyItem> Collect(object component)
        {
            var items = new List<PropertyItem>();
            if (component != null)
                Collect(component, string.Empty, items);
            var groups = items.Select(i => i.Category).Distinct().ToList();
            return items.OrderBy(i => groups.IndexOf(i.Category)).ToList();
        }

        private static void Collect(object component, string outerCategory, List<PropertyItem> items)
        {
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(component))
            {
                if (!descriptor.IsBrowsable)
                    continue;

                var category = CategoryOf(descriptor) ?? outerCategory;
                var value = descriptor.GetValue(component);
                if (descriptor.Attributes[typeof(AggregateObjectAttribute)] != null)
                {
                    if (value != null)
                        Collect(value, category, items);
                    continue;
                }

                items.Add(new PropertyItem { Component = component, Descriptor = descriptor, Category = category, Value = value });
            }
        }

        private static string CategoryOf(PropertyDescriptor descriptor)
        {
            var visible = (VisibleCategoryAttribute)descriptor.Attributes[typeof(VisibleCategoryAttribute)];
            if (visible != null)
                return visible.Category;
            var category = descriptor.Attributes.OfType<CategoryAttribute>().FirstOrDefault();
            return category == null ? null : category.Category;
        }

        /// <summary>
        /// Writes value, converted to the property's type, to the item's property and reads it back
        /// into item.Value (a setter may adjust it). A read-only property is left alone. Returns
        /// true when the property asks (RefreshProperties All or Repaint) for the whole grid to be
        /// read again.
        /// </summary>
        public static bool SetValue(PropertyItem item, object value)
        {
            var descriptor = item.Descriptor;
            if (descriptor.IsReadOnly)
                return false;

            descriptor.SetValue(item.Component, ConvertTo(value, descriptor.PropertyType));
            item.Value = descriptor.GetValue(item.Component);

            var refresh = (RefreshPropertiesAttribute)descriptor.Attributes[typeof(RefreshPropertiesAttribute)];
            return refresh != null && refresh.RefreshProperties != RefreshProperties.None;
        }

        /// <summary>
        /// Converts an editor's value to type: numbers between numeric types, text through the
        /// type's converter. A null for a value type gives its default.
        /// </summary>
        public static object ConvertTo(object value, Type type)
        {
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;

            var target = Nullable.GetUnderlyingType(type) ?? type;
            var text = value as string;
            if (text != null)
                return TypeDescriptor.GetConverter(target).ConvertFromString(null, CultureInfo.CurrentCulture, text);
            if (target.IsEnum)
                return Enum.ToObject(target, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
            return TypeDescriptor.GetConverter(target).ConvertFrom(value);
        }
    }
}
