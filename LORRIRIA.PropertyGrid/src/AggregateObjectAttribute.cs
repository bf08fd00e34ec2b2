using System;

namespace LORRIRIA.PropertyGrid
{
    /// <summary>
    /// Marks a property whose value the grid does not edit as a whole: it shows that object's own
    /// properties in its place, under the property's category, and edits them on that object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AggregateObjectAttribute : Attribute
    {
    }
}
