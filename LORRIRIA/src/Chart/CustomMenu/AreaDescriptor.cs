using System;
using System.Collections.Generic;

namespace LORRIRIA.Chart.CustomMenu
{
    /// <summary>
    /// A toolbar area of the chart ("Top" or "Left") and the groups it shows, in order.
    /// </summary>
    [Serializable]
    public class AreaDescriptor
    {
        public AreaDescriptor()
        {
            Groups = new List<GroupDescriptor>();
        }

        public string Name { get; set; }
        public List<GroupDescriptor> Groups { get; set; }
    }
}
