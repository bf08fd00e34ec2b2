using System.Collections.ObjectModel;

namespace LORRIRIA.CustomControls
{
    /// <summary>
    /// One entry of the indicators tree: a group node or an object (indicator, pattern, trading
    /// indicator, custom indicators) with its display name. Allowed is false for entries the user's
    /// modules don't include.
    /// </summary>
    public class TreeItemWrapper
    {
        public string Name { get; set; }
        public TreeObjectType Type { get; set; }
        public object Params { get; set; }
        public bool Allowed { get; set; }
        public ObservableCollection<TreeItemWrapper> Children { get; set; }

        public TreeItemWrapper(string name, TreeObjectType type, object prms, bool allowed)
        {
            Name = name;
            Type = type;
            Params = prms;
            Allowed = allowed;
            Children = new ObservableCollection<TreeItemWrapper>();
        }

        /// <summary>
        /// An entry without parameters, such as a group node, is always allowed.
        /// </summary>
        public TreeItemWrapper(string name, TreeObjectType type)
            : this(name, type, null, true)
        {
        }
    }
}
