using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Classes;

namespace LORRIRIA.CustomControls
{
    /// <summary>
    /// An entry of a locked custom indicator set in the selected list: either the whole set
    /// (LockedItem, holding its indicators, which can't be edited one by one) or one indicator
    /// taken out of such a set.
    /// </summary>
    public class LockableListItemWrapper : ListItemWrapper
    {
        public LockableListItemWrapper(IndicatorEx indicator, string name, bool isNew)
            : base(name, isNew)
        {
            Type = ListObjectType.Indicator;
            Params = indicator;
        }

        /// <summary>
        /// A locked group keeps its items as a List&lt;object&gt;, the form the removal reads back.
        /// </summary>
        public LockableListItemWrapper(IEnumerable<object> indicators, string name, bool isNew)
            : base(name, isNew)
        {
            Type = ListObjectType.LockedItem;
            Params = indicators.ToList();
        }
    }
}
