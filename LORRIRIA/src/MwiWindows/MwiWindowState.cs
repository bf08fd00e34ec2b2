using System;
using System.Collections.Generic;
using System.Windows;

namespace LORRIRIA.MwiWindows
{
    /// <summary>
    /// Saved state of one workspace: its child windows (attached, detached and maximized), the
    /// last arrangement and the screen size it was arranged for.
    /// </summary>
    [Serializable]
    public class MwiWindowState
    {
        public MwiWindowState()
        {
            ChildStates = new List<MwiChildStateItem>();
            DetachedChildStates = new List<MwiChildStateItem>();
            MaximizedChildStates = new List<MwiChildStateItem>();
        }

        public List<MwiChildStateItem> ChildStates { get; set; }

        public List<MwiChildStateItem> DetachedChildStates { get; set; }

        public List<MwiChildStateItem> MaximizedChildStates { get; set; }

        public ETileType TileType { get; set; }

        public Size ScreenResolution { get; set; }
    }
}
