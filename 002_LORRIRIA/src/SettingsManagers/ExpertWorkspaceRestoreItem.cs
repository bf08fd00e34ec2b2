using System;

namespace LORRIRIA
{
    /// <summary>
    /// An expert workspace that was open when the program closed, to be downloaded again by ID.
    /// </summary>
    [Serializable]
    public class ExpertWorkspaceRestoreItem
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }
}
