namespace LORRIRIA
{
    using LORRIRIA.Interfaces;
    using LORRIRIA.MwiWindows;

    using System;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Saved layout of one window. It is marked Serializable so it can be persisted with the
    /// workspace.
    /// </summary>
    [Serializable]
    public class WorkspaceSaveItem
    {
        public WorkspaceSaveItem()
        {
            this.MwiWindowState = new MwiWindowState();
            // Transparent means no tab colour, which matches the collapsed strip in
            // CloseableTabItem.TabBackground.
            this.TabColor = Colors.Transparent;
        }

        /// <summary>
        ///   Gets or sets MwiWindowState.
        /// </summary>
        public MwiWindowState MwiWindowState { get; set; }

        /// <summary>
        ///   Gets or sets Position.
        /// </summary>
        public Point Position { get; set; }

        /// <summary>
        ///   Gets or sets Size.
        /// </summary>
        public Size Size { get; set; }

        /// <summary>
        ///   Gets or sets RestoreSize.
        /// </summary>
        public Size RestoreSize { get; set; }

        /// <summary>
        ///   Gets or sets State.
        /// </summary>
        public WindowState State { get; set; }

        /// <summary>
        ///   Gets or sets Index.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Restored into CloseableTabItem.TabBackground, so Transparent hides the strip.
        /// </summary>
        public Color TabColor { get; set; }
    }
}
