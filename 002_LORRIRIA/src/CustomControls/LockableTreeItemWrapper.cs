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
    }
}
