using System.Windows;

namespace LORRIRIA.MwiWindows
{
    /// <summary>
    /// Templates of the MWI windows, loaded once and shared by every workspace and detached
    /// window.
    /// </summary>
    public partial class MwiResources : ResourceDictionary
    {
        private static MwiResources _instance;

        public MwiResources()
        {
            InitializeComponent();
        }

        internal static MwiResources Instance
        {
            get { return _instance ?? (_instance = new MwiResources()); }
        }
    }
}
