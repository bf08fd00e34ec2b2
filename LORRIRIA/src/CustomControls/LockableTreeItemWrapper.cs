namespace LORRIRIA.CustomControls
{
    public class LockableTreeItemWrapper : TreeItemWrapper
    {
        public string Password { get; set; }
        public bool IsUnlocked { get; set; }

        public bool ShowValues { get; set; }

        /// <summary>
        /// Always passes true as the last base argument; the other arguments are forwarded
        /// unchanged.
        /// </summary>
        public LockableTreeItemWrapper(string name, TreeObjectType t, object prms)
            : base(name, t, prms, true)
        {
        }

        /// <summary>
        /// A set listed by name only; its indicators are loaded when it is picked.
        /// </summary>
        public LockableTreeItemWrapper(string name, TreeObjectType t)
            : this(name, t, null)
        {
        }
    }
}
