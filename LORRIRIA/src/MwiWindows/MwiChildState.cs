using System;

namespace LORRIRIA.MwiWindows
{
    /// <summary>
    /// What a child window saves into a workspace: its content type and content state, titles and
    /// size. The content type is kept by name so that the content can be built again by
    /// MwiWindow.InstanceCreatorCallback.
    /// </summary>
    [Serializable]
    public class MwiChildState
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Type of the content as "full name, assembly name".
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Whatever the content returned from SaveState, handed back to the creator on load.
        /// </summary>
        public object ContentState { get; set; }

        public string Title { get; set; }

        public string ShortTitle { get; set; }

        /// <summary>
        /// Size of the window in its normal (not maximized) state.
        /// </summary>
        public double Width { get; set; }

        public double Height { get; set; }

        public bool IsMaxminized { get; set; }

        public bool IsMinimized { get; set; }
    }
}
