using System;

namespace LORRIRIA.AppTemplate
{
    /// <summary>
    /// Saved state of a tool docked in a side or bottom panel.
    /// </summary>
    [Serializable]
    public class ElementSaveItem
    {
        public EWindowType WindowType { get; set; }

        public object State { get; set; }
    }
}
