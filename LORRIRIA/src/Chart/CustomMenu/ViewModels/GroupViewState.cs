using System;

namespace LORRIRIA.Chart.CustomMenu.ViewModels
{
    /// <summary>
    /// Saved state of one toolbar group.
    /// </summary>
    [Serializable]
    public class GroupViewState
    {
        public bool IsWrapped { get; set; }
    }
}
