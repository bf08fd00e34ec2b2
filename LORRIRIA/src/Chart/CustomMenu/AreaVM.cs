using System.Linq;

namespace LORRIRIA.Chart.CustomMenu
{
    /// <summary>
    /// This viewmodel represents the nodes on an area level
    /// </summary>
    public class AreaVM : NodeVM
    {
        /// <summary>
        /// Clones children recursively so the copy shares no child nodes with the original.
        /// </summary>
        public override NodeVM DeepClone()
        {
            return new AreaVM
            {
                Name = Name,
                Children = new System.Collections.ObjectModel.ObservableCollection<NodeVM>(Children.Select(vm => vm.DeepClone()))
            };
        }
    }
}
