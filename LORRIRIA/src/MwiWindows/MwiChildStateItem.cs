using System;
using System.Windows;

namespace LORRIRIA.MwiWindows
{
    /// <summary>
    /// One child window of a workspace: where it stands in the workspace and its own state.
    /// Detached children also keep the size, state and restore bounds of their own window.
    /// </summary>
    [Serializable]
    public class MwiChildStateItem
    {
        public MwiChildStateItem()
        {
            State = new MwiChildState();
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public int ZIndex { get; set; }

        public MwiChildState State { get; set; }

        public WindowState WindowsState { get; set; }

        public Rect RestoreBounds { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
