/*
 * Code-behind for a dialog that lets commands be dragged onto a tree. Cancel and Apply close the
 * dialog with a false or true result, and closing runs the view model's close command. Pressing on
 * a command panel selects the matching available command and starts a drag that carries its name.
 * Dropping on a panel searches the selected profile's tree for a node named by that panel's Tag,
 * selects it, and then executes AddCommand.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LORRIRIA.Chart.CustomMenu;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Interaction logic for CommandsView.xaml
    /// </summary>
    public partial class CommandsView : Window
    {
        public bool ApplyAll { get; private set; }
      

        public CommandsView()
        {
            InitializeComponent();
            
        }
        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return false; Apply does
            // the same with true.
            DialogResult = false;
        }

        private void Window_OnClosed(object sender, System.EventArgs e)
        {
            // Asks whether to save edits that neither Save nor Apply stored.
            var vm = DataContext as CommandsViewModel;
            if (vm != null)
                vm.ViewCloseCommand.Execute(this);
        }

        private void Apply_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var stackpanel = sender as System.Windows.Controls.StackPanel;
            if (stackpanel != null && stackpanel.Tag!=null)
            {
                var name = stackpanel.Tag.ToString();
                var vm = this.DataContext as CommandsViewModel;
                if (vm != null)
                {
                    // Matches the panel's Tag text against each command's Name, and the first
                    // match wins; with no match, nothing is selected and no drag starts.
                    var item = vm.AvailableCommands.Where(x => x.Name == name).FirstOrDefault();
                    if(item!=null)
                    {
                        vm.SelectedCommand = item;
                        item.IsSelected = true;
                        // The drag payload is the command name as a plain string, offered only as
                        // a move.
                        DragDrop.DoDragDrop(stackpanel, name, DragDropEffects.Move);
                    }
                }
            }
        }

        private void TreeView_Drop(object sender, DragEventArgs e) {
            var stackpanel = sender as System.Windows.Controls.StackPanel;
            if (stackpanel != null && stackpanel.Tag != null)
            {
                // The node name comes from the drop target's own Tag, not from the dragged data.
                var name = stackpanel.Tag.ToString();
                var vm = this.DataContext as CommandsViewModel;
                if (vm != null && vm.SelectedProfileVM != null && vm.SelectedProfileVM.Tree != null)
                {
                    List<AreaVM> tree = vm.SelectedProfileVM.Tree;
                    bool set = false;
                    // Searches each root in turn and stops at the first match, so at most one node
                    // is marked selected.
                    foreach (var node in tree)
                    {
                        set = setSelectedNodeByItem(node, name);

                        if (set)
                        {
                            break;
                        }
                    }
                    if (set)
                    {
                        // Runs with no parameter and only after a node was selected; when no node
                        // matched, nothing is added.
                        vm.AddCommand.Execute(null);
                    }
                }
            }
        }
        /// <summary>
        /// Depth-first search that returns true once this node or a descendant has the given name,
        /// setting IsSelected on that node; a null node or name returns false.
        /// </summary>
        private bool setSelectedNodeByItem(NodeVM node, string name)
        {
            bool set = false;
            if (node != null && name != null)
            {
                if (node.Name == name)
                {
                    set = true;
                    node.IsSelected = true;
                }
                else if (node.Children != null && node.Children.Count > 0)
                {
                    foreach (var item in node.Children)
                    {
                        // A match under an earlier child ends the loop, so later siblings are
                        // never visited.
                        set = setSelectedNodeByItem(item, name);
                        if (set == true)
                        {
                            break;
                        }
                    }
                }
            }
            return set;
        }
    }
}
