using System;

namespace LORRIRIA.PropertyGrid
{
    /// <summary>
    /// The group the property grid shows a property under. It wins over a CategoryAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class VisibleCategoryAttribute : Attribute
    {
        public VisibleCategoryAttribute(string category)
        {
            Category = category;
        }

        public string Category { get; private set; }
    }
}
