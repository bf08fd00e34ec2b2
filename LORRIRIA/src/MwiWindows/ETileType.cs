namespace LORRIRIA.MwiWindows
{
    /// <summary>
    /// How MwiWindow.Arrange lays out the attached, not minimized children. The value is saved
    /// with the workspace, so members keep their numbers.
    /// </summary>
    public enum ETileType
    {
        /// <summary>
        /// Windows are left where the user put them.
        /// </summary>
        None = 0,

        /// <summary>
        /// Windows overlap in 25-pixel diagonal steps.
        /// </summary>
        Cascade = 1,

        /// <summary>
        /// Windows share the area in a grid of about as many columns as rows.
        /// </summary>
        Tile = 2,

        /// <summary>
        /// Windows are stacked one above another, each as wide as the area.
        /// </summary>
        Horizontal = 3,

        /// <summary>
        /// Windows stand side by side, each as high as the area.
        /// </summary>
        Vertical = 4
    }
}
