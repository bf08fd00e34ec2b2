using System;

namespace LORRIRIA.Chart.CustomMenu
{
    /// <summary>
    /// An entry of a toolbar item's context menu. Id picks the command bound to it.
    /// </summary>
    [Serializable]
    public class ContextItemDescriptor
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
