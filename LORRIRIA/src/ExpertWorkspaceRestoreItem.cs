using System;

namespace LORRIRIA
{
    /// <summary>
    /// An expert workspace that was open when the program closed, reopened from the server on the
    /// next start.
    /// </summary>
    [Serializable]
    public class ExpertWorkspaceRestoreItem
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }
}
