using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace LORRIRIA.MwiWindows
{
    /// <summary>
    /// Own window of a detached child. Attaching puts the child back into its workspace; closing
    /// the window closes the child, unless its content refuses.
    /// </summary>
    public class MwiAttachableWindow : Window
    {
        private bool _releasingChild;

        internal MwiAttachableWindow(MwiChild child)
        {
            Child = child;
            ShowInTaskbar = true;
            SetBinding(TitleProperty, new Binding("Title") { Source = child });
        }

        public MwiChild Child { get; private set; }

        /// <summary>
        /// Puts the child back into its workspace. When the workspace is not shown (its tab is
        /// not selected) the workspace raises OnChildCannotAttach instead, so the owner can show
        /// it and attach again.
        /// </summary>
        public void AttachChild()
        {
            var parent = Child.MwiParent;
            if (parent == null)
                return;

            if (!parent.IsVisible)
            {
                parent.RaiseChildCannotAttach(Child);
                return;
            }

            _releasingChild = true;
            Content = null;
            parent.AttachDetachedChild(Child, this);
            Close();
        }

        /// <summary>
        /// Closes the window after its child was closed. When the window's own closing closed the
        /// child, the window is already closing and is not closed again.
        /// </summary>
        internal void CloseForChild()
        {
            var closing = _releasingChild;
            _releasingChild = true;
            Content = null;
            Child.ParentAttachableWindow = null;
            if (!closing)
                Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_releasingChild || e.Cancel)
                return;

            // The user closed the window: the child goes with it.
            _releasingChild = true;
            if (!Child.Close(true))
            {
                _releasingChild = false;
                e.Cancel = true;
            }
        }
    }
}
