using System.ComponentModel;
using System.Linq;

namespace LORRIRIA.AppTemplate
{
    public static class EWindowTypeExtensions
    {
        /// <summary>
        /// Display label of a window type: the text of its Description attribute.
        /// </summary>
        public static string ToName(this EWindowType type)
        {
            var member = typeof(EWindowType).GetField(type.ToString());
            var description = member != null
                ? member.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault()
                : null;
            return description != null ? description.Description : type.ToString();
        }
    }
}
