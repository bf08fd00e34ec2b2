/*
 * Backs a dialog that edits command profiles, each a tree of areas holding groups, nested groups
 * and command items, shown beside a flat list of available commands. The tree-editing commands are
 * DelegateCommands whose can-execute checks and handlers start from FindSelected, which reduces
 * the tree selection to its area, the chain of enclosing groups and the selected item. Every edit
 * sets _saveNeeded. SaveChanges pushes each profile view model's edits into its model, rebuilds
 * the settings manager's profile list and saves it. An available command is hidden while an item
 * of the same name sits in the selected profile's tree; UpdateAvailableCommands recomputes this,
 * and add and delete keep it in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LORRIRIA.Chart.CustomMenu.ViewModels;
using LORRIRIA.Chart.CustomMenu.Views;
using LORRIRIA.Helper;
using LORRIRIA.MVVM;
using LORRIRIA.SettingsManagers;

namespace LORRIRIA.Chart.CustomMenu
{
    public class CommandsViewModel : ViewModelBase
    {
        private readonly ChartSettingsManager _chartSettingsManager;
        /// <summary>
        /// Icon choices from the configuration, handed unchanged to the group-icon picker dialog.
        /// </summary>
        private readonly List<Uri> _groupIcons;
        /// <summary>
        /// Set by every editing handler and cleared by SaveChanges whether or not the save
        /// succeeded; ViewCloseExecute reads it to decide whether to offer saving on close.
        /// </summary>
        private bool _saveNeeded;

        private ObservableCollection<ItemVM> _availableCommands;
        /// <summary>
        /// Raised by ApplyExecute after a save that skips the success message. Together with
        /// ApplyAll, it tells ViewCloseExecute that the changes are already written.
        /// </summary>
        public bool Apply { get; private set; }

        public bool ApplyAll { get; private set; }

        /// <summary>
        /// The setter is private and recomputes item visibility after notifying. Assigning the list
        /// in the constructor is therefore what first hides commands already used by the selected
        /// profile.
        /// </summary>
        public ObservableCollection<ItemVM> AvailableCommands
        {
            get { return _availableCommands; }
            private set
            {
                if (Equals(value, _availableCommands)) return;
                _availableCommands = value;
                OnPropertyChanged("AvailableCommands");
                UpdateAvailableCommands();
            }
        }

        private ICommand _addGroupCommand;
        private ICommand _deleteGroupCommand;
        private ICommand _addCommand;
        private ICommand _deleteCommand;

        private ItemVM _selectedCommand;
        private ICommand _upCommand;
        private ICommand _downCommand;
        private ICommand _renameGroupCommand;
        private ICommand _groupIconCommand;
        private ICommand _setGroupIconCommand;

        /// <summary>
        /// Like the other command properties, the setter skips equal values so bindings are
        /// notified only on a real change; the constructor assigns each one.
        /// </summary>
        public ICommand AddGroupCommand
        {
            get { return _addGroupCommand; }
            set
            {
                if (Equals(value, _addGroupCommand)) return;
                _addGroupCommand = value;
                OnPropertyChanged("AddGroupCommand");
            }
        }

        public ICommand DeleteGroupCommand
        {
            get { return _deleteGroupCommand; }
            set
            {
                if (Equals(value, _deleteGroupCommand)) return;
                _deleteGroupCommand = value;
                OnPropertyChanged("DeleteGroupCommand");
            }
        }

        public ICommand RenameGroupCommand
        {
            get { return _renameGroupCommand; }
            set
            {
                if (Equals(value, _renameGroupCommand)) return;
                _renameGroupCommand = value;
                OnPropertyChanged("RenameGroupCommand");
            }
        }

        public ICommand SetGroupIconCommand
        {
            get { return _setGroupIconCommand; }
            set
            {
                if (Equals(value, _setGroupIconCommand)) return;
                _setGroupIconCommand = value;
                OnPropertyChanged("SetGroupIconCommand");
            }
        }

        public ICommand GroupIconCommand
        {
            get { return _groupIconCommand; }
            set
            {
                if (Equals(value, _groupIconCommand)) return;
                _groupIconCommand = value;
                OnPropertyChanged("GroupIconCommand");
            }
        }

        public ICommand AddCommand
        {
            get { return _addCommand; }
            set
            {
                if (Equals(value, _addCommand)) return;
                _addCommand = value;
                OnPropertyChanged("AddCommand");
            }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                if (Equals(value, _deleteCommand)) return;
                _deleteCommand = value;
                OnPropertyChanged("DeleteCommand");
            }
        }

        public ICommand UpCommand
        {
            get { return _upCommand; }
            set
            {
                if (Equals(value, _upCommand)) return;
                _upCommand = value;
                OnPropertyChanged("UpCommand");
            }
        }

        public ICommand DownCommand
        {
            get { return _downCommand; }
            set
            {
                if (Equals(value, _downCommand)) return;
                _downCommand = value;
                OnPropertyChanged("DownCommand");
            }
        }

        private ICommand _addProfileCommand;
        public ICommand AddProfileCommand
        {
            get { return _addProfileCommand; }
            set
            {
                if (Equals(value, _addProfileCommand)) return;
                _addProfileCommand = value;
                OnPropertyChanged("AddProfileCommand");
            }
        }

        private ICommand _deleteProfileCommand;
        public ICommand DeleteProfileCommand
        {
            get { return _deleteProfileCommand; }
            set
            {
                if (Equals(value, _deleteProfileCommand)) return;
                _deleteProfileCommand = value;
                OnPropertyChanged("DeleteProfileCommand");
            }
        }

        private ICommand _renameProfileCommand;
        public ICommand RenameProfileCommand
        {
            get { return _renameProfileCommand; }
            set
            {
                if (Equals(value, _renameProfileCommand)) return;
                _renameProfileCommand = value;
                OnPropertyChanged("RenameProfileCommand");
            }
        }

        private ICommand _makeDefaultCommand;
        public ICommand MakeDefaultCommand
        {
            get { return _makeDefaultCommand; }
            set
            {
                if (Equals(value, _makeDefaultCommand)) return;
                _makeDefaultCommand = value;
                OnPropertyChanged("MakeDefaultCommand");
            }
        }

        private ICommand _viewCloseCommand;
        public ICommand ViewCloseCommand
        {
            get { return _viewCloseCommand; }
            set
            {
                if (Equals(value, _viewCloseCommand)) return;
                _viewCloseCommand = value;
                OnPropertyChanged("ViewCloseCommand");
            }
        }



        private ICommand _copyProfileCommand;
        public ICommand CopyProfileCommand
        {
            get { return _copyProfileCommand; }
            set
            {
                if (Equals(value, _copyProfileCommand)) return;
                _copyProfileCommand = value;
                OnPropertyChanged("CopyProfileCommand");
            }
        }

        private ICommand _saveChangesCommand;
        public ICommand SaveChangesCommand
        {
            get { return _saveChangesCommand; }
            set
            {
                if (Equals(value, _saveChangesCommand)) return;
                _saveChangesCommand = value;
                OnPropertyChanged("SaveChangesCommand");
            }
        }

        private ICommand _applyCommand;
        public ICommand ApplyCommand
        {
            get { return _applyCommand; }
            set
            {
                if (Equals(value, _applyCommand)) return;
                _applyCommand = value;
                OnPropertyChanged("ApplyCommand");
            }
        }

        private ICommand _applyAllCommand;
        public ICommand ApplyAllCommand
        {
            get { return _applyAllCommand; }
            set
            {
                if (Equals(value, _applyAllCommand)) return;
                _applyAllCommand = value;
                OnPropertyChanged("ApplyAllCommand");
            }
        }

        /// <summary>
        /// The command picked in the available list; AddCanExecute requires it and AddExecute
        /// clones it into the tree.
        /// </summary>
        public ItemVM SelectedCommand
        {
            get { return _selectedCommand; }
            set
            {
                if (Equals(value, _selectedCommand)) return;
                _selectedCommand = value;
                OnPropertyChanged("SelectedCommand");
            }
        }

        /// <summary>
        /// Filled by SaveChanges with the model of the profile selected at save time, so it stays
        /// null until a save runs.
        /// </summary>
        public CommandProfile SelectedProfile { get; set; }

        private ObservableCollection<CommandProfileVM> _profilesVMs;
        private CommandProfileVM _selectedProfileVM;
        public ObservableCollection<CommandProfileVM> ProfilesVMs
        {
            get { return _profilesVMs; }
            set
            {
                if (Equals(value, _profilesVMs)) return;
                _profilesVMs = value;
                OnPropertyChanged("ProfilesVMs");
            }
        }

        /// <summary>
        /// Changing the profile recomputes which available commands are hidden, since each
        /// profile's tree uses its own set of commands.
        /// </summary>
        public CommandProfileVM SelectedProfileVM
        {
            get { return _selectedProfileVM; }
            set
            {
                if (Equals(value, _selectedProfileVM)) return;
                _selectedProfileVM = value;
                OnPropertyChanged("SelectedProfileVM");
                UpdateAvailableCommands();
            }
        }
        #region Constructors

        /// <summary>
        /// Wraps each configured profile in a view model and selects the one matching
        /// configuration.Selected. If none matches, no profile is selected and every check that
        /// goes through CanModifySelectedProfile stays false.
        /// </summary>
        public CommandsViewModel(CommandsConfiguration configuration, ChartSettingsManager manager)
        {
            _groupIcons = configuration.GroupIcons;
            _chartSettingsManager = manager;

            ProfilesVMs = new ObservableCollection<CommandProfileVM>();
            foreach (var profile in configuration.Profiles)
            {
                var profileVM = new CommandProfileVM(profile, false);
                ProfilesVMs.Add(profileVM);
                // SelectedProfileVM is assigned here while AvailableCommands is still null, so its
                // visibility update returns early; the real first pass happens when
                // AvailableCommands is set below.
                if (configuration.Selected == profile)
                    SelectedProfileVM = profileVM;
            }

            AddGroupCommand = new DelegateCommand(AddGroupExecute, AddGroupCanExecute);
            DeleteGroupCommand = new DelegateCommand(DeleteGroupExecute, DeleteGroupCanExecute);
            RenameGroupCommand = new DelegateCommand(RenameGroupExecute, RenameGroupCanExecute);
            SetGroupIconCommand = new DelegateCommand(SetGroupIconExecute, SetGroupIconCanExecute);
            AddCommand = new DelegateCommand(AddExecute, AddCanExecute);
            DeleteCommand = new DelegateCommand(DeleteExecute, DeleteCanExecute);

            UpCommand = new DelegateCommand(UpExecute, UpCanExecute);
            DownCommand = new DelegateCommand(DownExecute, DownCanExecute);

            // Must follow the profile loop, because its setter calls UpdateAvailableCommands,
            // which does nothing without a selected profile.
            AvailableCommands =
                new ObservableCollection<ItemVM>(
                    configuration.AvailableCommands.Select(descriptor => new ItemVM(descriptor)));

            AddProfileCommand = new DelegateCommand(AddProfileExecute);
            DeleteProfileCommand = new DelegateCommand(DeleteProfileExecute, DeleProfileCanExecute);
            RenameProfileCommand = new DelegateCommand(RenameProfileExecute, RenameProfileCanExecute);
            MakeDefaultCommand = new DelegateCommand(MakeDafalutExecute, MakeDefaultCanExecute);
            CopyProfileCommand = new DelegateCommand(CopyProfileExecute);
            SaveChangesCommand = new DelegateCommand(SaveChangesExecute);
            ViewCloseCommand = new DelegateCommand(ViewCloseExecute);
            ApplyCommand = new DelegateCommand(ApplyExecute);
            ApplyAllCommand = new DelegateCommand(ApplyAllExecute);
        }

        #endregion

        /// <summary>
        /// Saves without the success message box, raises the Apply flag and closes the window
        /// passed as the command parameter. A parameter that is not a Window leaves the dialog
        /// open.
        /// </summary>
        private void ApplyExecute(object sender)
        {
            SaveChanges(false);
            Apply = true;


            Window window = sender as Window;
            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Same steps as ApplyExecute, but raises ApplyAll instead of Apply.
        /// </summary>
        private void ApplyAllExecute(object sender)
        {
            SaveChanges(false);
            ApplyAll = true;
            Window window = sender as Window;
            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>
        /// The explicit save, which reports success in a message box.
        /// </summary>
        private void SaveChangesExecute(object obj)
        {
            SaveChanges();
        }

        #region ProfileCommands

        /// <summary>
        /// Blocks renaming of an unmodifiable profile with a message, then asks for a name checked
        /// against the names of the rest of ProfilesVMs. Cancelling leaves the name as it was.
        /// </summary>
        private void RenameProfileExecute(object obj)
        {
            if (!CanModifySelectedProfile())
            {
                MessageBox.Show("You can`t rename default profile.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            var names = ProfilesVMs.Except(SelectedProfileVM).Select(vm => vm.Name);
            var res = ShowNameDialog("Profile", SelectedProfileVM.Name, names.ToList());
            if (!res.Item1)
                return;
            SelectedProfileVM.Name = res.Item2;
            _saveNeeded = true;
        }

        /// <summary>
        /// Deletion needs a modifiable selected profile and at least one other profile to fall back
        /// to; DeleteProfileExecute relies on this when it picks the next selection.
        /// </summary>
        private bool DeleProfileCanExecute(object arg)
        {
            if (!CanModifySelectedProfile())
                return false;
            return ProfilesVMs.Count > 1;
        }

        private bool RenameProfileCanExecute(object arg)
        {
            return CanModifySelectedProfile();
        }

        private void DeleteProfileExecute(object obj)
        {
            if (!CanModifySelectedProfile())
            {
                MessageBox.Show("You can`t delete default profile.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            MessageBoxResult res = MessageBox.Show("Are you sure you wish to delete this profile?", "Question",
                                                   MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (res != MessageBoxResult.Yes)
                return;

            var selected = SelectedProfileVM;
            if (selected == null)
                return;

            // The new selection is taken before removal so the selected profile never points at a
            // removed one, and the visibility pass runs on the profile that stays. Example: with
            // profiles [A, B, C] and B deleted, A becomes selected, then B is removed.
            SelectedProfileVM = ProfilesVMs.Except(selected).First();
            ProfilesVMs.Remove(selected);
            // Keeps a default profile: when the removed one was default, the first remaining
            // profile takes over.
            if (selected.IsDefault)
                ProfilesVMs.First().IsDefault = true;

            _saveNeeded = true;
        }

        /// <summary>
        /// Needs a second profile, because unsetting the default hands that role to another
        /// profile.
        /// </summary>
        private bool MakeDefaultCanExecute(object o)
        {
            return ProfilesVMs.Count > 1;
        }

        /// <summary>
        /// Toggles the default flag of the selected profile. Making it default clears the flag on
        /// all others; unsetting it passes the flag to the first other profile, so a single default
        /// is kept. Example: with A default, toggling B makes B default and clears A, while
        /// toggling A instead makes B default.
        /// </summary>
        private void MakeDafalutExecute(object o)
        {
            var selected = SelectedProfileVM;
            if (selected == null)
                return;
            selected.IsDefault = !selected.IsDefault;
            if (selected.IsDefault)
            {
                ProfilesVMs.Except(selected).ForEach(
                    profileVM =>
                    {
                        profileVM.IsDefault = false;
                    });
            }
            else
            {
                // The count check in MakeDefaultCanExecute keeps this First() from running with no
                // other profile present.
                ProfilesVMs.Except(selected).First().IsDefault = true;
            }
            _saveNeeded = true;

        }

        /// <summary>
        /// Asks for a name not used by any existing profile, compared ignoring case. It then builds
        /// a new model, seeds it through ChartSettingsManager.InitializeProfileWithDefaultAreas,
        /// and appends and selects its view model.
        /// </summary>
        private void AddProfileExecute(object o)
        {
            var names = ProfilesVMs.Select(vm => vm.Name);
            var res = ShowNameDialog("Profile", "New Profile", names.ToList());
            if (!res.Item1)
                return;
            var profile = new CommandProfile { Name = res.Item2 };


            ChartSettingsManager.InitializeProfileWithDefaultAreas(profile);


            var viewModel = new CommandProfileVM(profile, false);
            ProfilesVMs.Add(viewModel);
            SelectedProfileVM = viewModel;
            _saveNeeded = true;
        }

        /// <summary>
        /// Wraps the selected profile's model with the second constructor argument set to true,
        /// unlike the other call sites. It then renames both the view model and the model with a
        /// "_1" suffix, so "Chart" becomes "Chart_1". The copy is made non-default and modifiable,
        /// so an unmodifiable profile can be copied and then edited.
        /// </summary>
        private void CopyProfileExecute(object o)
        {
            var viewModel = new CommandProfileVM(SelectedProfileVM.Model, true);
            viewModel.Name = viewModel.Name + "_1";
            viewModel.Model.Name = viewModel.Name;
            viewModel.IsDefault = false;
            viewModel.Model.IsDefault = false;
            viewModel.Model.IsModifiable = true;
            ProfilesVMs.Add(viewModel);
            SelectedProfileVM = viewModel;
            _saveNeeded = true;
        }

        #endregion

        #region CommandCommands

        /// <summary>
        /// Moves the selection one place up among its siblings. A selected item moves inside its
        /// innermost group, and a selected group moves inside its container. UpCanExecute is the
        /// check that keeps index - 1 inside the list.
        /// </summary>
        private void UpExecute(object obj)
        {
            var tuple = FindSelected();
            var area = tuple.Item1;
            var groupTree = tuple.Item2;
            var child = tuple.Item3;
            var parent = groupTree.Last();
            if (child != null)
            {
                var index = parent.Children.IndexOf(child);
                parent.Children.Move(index, index - 1);
            }
            else if (parent != null)
            {
                // The container is the second-to-last entry of the area followed by the group
                // chain. Example: area A with chain [G1, G2] gives [A, G1, G2], so G1 is the
                // container; with chain [G1] the container is A.
                var taken = new List<NodeVM> { area }.Union(groupTree).ToList();
                var grandParent = taken[taken.Count - 2];
                var index = grandParent.Children.IndexOf(parent);
                grandParent.Children.Move(index, index - 1);
            }
            _saveNeeded = true;
        }

        /// <summary>
        /// Enabled for a modifiable profile when the selected item or group has a sibling and is
        /// not already first. A selected area has an empty chain and no item, so it cannot move.
        /// </summary>
        private bool UpCanExecute(object arg)
        {
            if (!CanModifySelectedProfile())
                return false;
            var tuple = FindSelected();
            var area = tuple.Item1;
            var groupTree = tuple.Item2;
            var child = tuple.Item3;
            if (child != null)
                return CanBeMovedUp(groupTree.Last(), child);
            if (groupTree.Count >= 1)
            {
                var taken = new List<NodeVM> { area }.Union(groupTree).ToList();
                return CanBeMovedUp(taken[taken.Count - 2], taken.Last());
            }
            return false;
        }

        /// <summary>
        /// Mirror of UpExecute, moving one place down; DownCanExecute keeps index + 1 inside the
        /// list.
        /// </summary>
        private void DownExecute(object obj)
        {
            var tuple = FindSelected();
            var area = tuple.Item1;
            var groupTree = tuple.Item2;
            var child = tuple.Item3;
            var parent = groupTree.Last();
            if (child != null)
            {
                var index = parent.Children.IndexOf(child);
                parent.Children.Move(index, index + 1);
            }
            else if (parent != null)
            {
                // Same container derivation as in UpExecute.
                var taken = new List<NodeVM> { area }.Union(groupTree).ToList();
                var grandParent = taken[taken.Count - 2];
                var index = grandParent.Children.IndexOf(parent);
                grandParent.Children.Move(index, index + 1);
            }
            _saveNeeded = true;
        }

        /// <summary>
        /// Mirror of UpCanExecute, rejecting the last position instead of the first.
        /// </summary>
        private bool DownCanExecute(object arg)
        {
            if (!CanModifySelectedProfile())
                return false;
            var tuple = FindSelected();
            var area = tuple.Item1;
            var groupTree = tuple.Item2;
            var child = tuple.Item3;
            if (child != null)
                return CanBeMovedDown(groupTree.Last(), child);
            if (groupTree.Count >= 1)
            {
                var taken = new List<NodeVM> { area }.Union(groupTree).ToList();
                return CanBeMovedDown(taken[taken.Count - 2], taken.Last());
            }
            return false;
        }

        /// <summary>
        /// Adding needs a modifiable profile, a picked available command and a group in the
        /// selection, either the group itself or an item inside it. It is refused when the
        /// innermost group already holds a non-group child with that command's name, so this path
        /// never puts the same command twice into one group.
        /// </summary>
        private bool AddCanExecute(object arg)
        {
            if (!CanModifySelectedProfile())
                return false;
            var tuple = FindSelected();
            var area = tuple.Item1;
            var group = tuple.Item2;
            if (group.Count > 0)
            {
                var parent = group.Last();
                if (parent != null && SelectedCommand != null && parent.Children.Any(p => !(p is GroupVM) && p.Name.Equals(SelectedCommand.Name)))
                    return false;
            }
            return area != null && group.Count > 0 && SelectedCommand != null;
        }

        /// <summary>
        /// Inserts a deep clone of the picked command into the innermost selected group and expands
        /// that group. The clone goes after the selected item, or at the end of the group when the
        /// group itself is selected.
        /// </summary>
        private void AddExecute(object obj)
        {
            var tuple = FindSelected();
            var group = tuple.Item2;
            var child = tuple.Item3;
            var parent = group.Last();
            var childToAdd = SelectedCommand.DeepClone();
            // Hiding the entry keeps it out of the list until DeleteAndSelectNext or
            // UpdateAvailableCommands shows it again.
            SelectedCommand.Visible = false;
            parent.IsExpanded = true;
            AddAfterSelected(parent, child, childToAdd);
            _saveNeeded = true;
        }

        /// <summary>
        /// Only a selected item can be deleted here; groups go through DeleteGroupCommand.
        /// </summary>
        private bool DeleteCanExecute(object arg)
        {
            if (!CanModifySelectedProfile())
                return false;
            var tuple = FindSelected();
            var groupTree = tuple.Item2;
            var child = tuple.Item3;
            return child != null;
        }

        /// <summary>
        /// Passing AvailableCommands makes the list entry with the deleted item's name visible
        /// again.
        /// </summary>
        private void DeleteExecute(object obj)
        {
            var tuple = FindSelected();
            var groupTree = tuple.Item2;
            var child = tuple.Item3;
            DeleteAndSelectNext(groupTree.Last(), child, AvailableCommands);
            _saveNeeded = true;
        }
        #endregion

        #region GroupCommands

        /// <summary>
        /// A new group may go under a selected area or a selected top-level group, but not under a
        /// nested group or an item, so this path nests groups at most two levels deep.
        /// </summary>
        private bool AddGroupCanExecute(object arg)
        {
            if (!CanModifySelectedProfile())
                return false;
            var tuple = FindSelected();
            var area = tuple.Item1;
            var groupTree = tuple.Item2;
            var child = tuple.Item3;
            return area != null && groupTree.Count <= 1 && child == null;
        }

        /// <summary>
        /// Collects the name of every area and of every group at any depth. AddGroupExecute and
        /// RenameGroupExecute use it as the reserved list, so new group names clash with neither
        /// areas nor groups.
        /// </summary>
        private List<string> AllGroupsName(List<AreaVM> tree)
        {
            var names = new List<string>();
            foreach (var areaVM in tree)
            {
                names.Add(areaVM.Name);
                GetGroupNames(names, areaVM);
            }
            return names;
        }

        /// <summary>
        /// Recurses only through GroupVM children, so item names are never added.
        /// </summary>
        private static void GetGroupNames(ICollection<string> names, NodeVM node)
        {
            foreach (var child in node.Children)
            {
                if (child is GroupVM)
                {
                    names.Add(child.Name);
                    GetGroupNames(names, child);
                }
            }
        }

        /// <summary>
        /// Asks for a name not already used by an area or group, ignoring case. It then adds the
        /// new group under the selected area, or as a child of the innermost selected group.
        /// </summary>
        private void AddGroupExecute(object o)
        {
            var tuple = FindSelected();
            var area = tuple.Item1;
            var groups = tuple.Item2;

            var names = AllGroupsName(SelectedProfileVM.Tree);
            var result = ShowNameDialog("Group", "New Group", names);
            if (!result.Item1)
                return;
            var name = result.Item2;

            var newGroup = new GroupVM { Id = Id.NewId(), Name = name };

            if (groups.Count == 0)
            {
                area.Children.Add(newGroup);
                area.IsExpanded = true;
            }
            else
            {
                groups.Last().Children.Add(newGroup);
                // Expanding the whole chain keeps the new child visible in the tree.
                groups.ForEach(vm => vm.IsExpanded = true);
            }

            _saveNeeded = true;
        }

        /// <summary>
        /// Renaming needs the group itself to be selected; a selected item inside it disables the
        /// command.
        /// </summary>
        private bool RenameGroupCanExecute(object arg)
        {
            if (!CanModifySelectedProfile())
                return false;
            var tuple = FindSelected();
            return tuple.Item2.Count > 0 && tuple.Item3 == null;
        }

        /// <summary>
        /// Renames the innermost selected group after checking the new name against the area and
        /// group names collected by AllGroupsName.
        /// </summary>
        private void RenameGroupExecute(object o)
        {
            var groups = FindSelected().Item2;
            if (groups.Count == 0)
                return;
            var selectedGroup = groups.Last();
            var allGroupsName = AllGroupsName(SelectedProfileVM.Tree).Except(selectedGroup.Name).ToList();
            var result = ShowNameDialog("Group", selectedGroup.Name, allGroupsName);
            if (!result.Item1)
                return;
            selectedGroup.Name = result.Item2;
            _saveNeeded = true;
        }

        /// <summary>
        /// Icons apply only to second-level groups: the chain must hold exactly two groups and no
        /// item may be selected.
        /// </summary>
        private bool SetGroupIconCanExecute(object arg)
        {
            if (!CanModifySelectedProfile())
                return false;
            var tuple = FindSelected();
            return tuple.Item2.Count == 2 && tuple.Item3 == null;
        }

        /// <summary>
        /// The picker is seeded with the group's current icon, and its SelectedIcon is written back
        /// however the dialog is closed.
        /// </summary>
        private void SetGroupIconExecute(object o)
        {
            var selected = FindSelected().Item2.Last();
            var dialog = new GroupIconsView
                             {
                                 Icons = _groupIcons,
                                 SelectedIcon=selected.IconUri
                             };
            dialog.ShowDialog();
            selected.IconUri = dialog.SelectedIcon;
            _saveNeeded = true;
        }

        private bool DeleteGroupCanExecute(object arg)
        {
            if (!CanModifySelectedProfile())
                return false;
            var tuple = FindSelected();
            var groups = tuple.Item2;
            var child = tuple.Item3;
            return groups != null && groups.Count > 0 && child == null;
        }

        /// <summary>
        /// Removes the innermost selected group from its container, which is the enclosing group
        /// when nested or the area otherwise, then selects a neighbour. No list is passed to
        /// DeleteAndSelectNext, so the commands that were inside the removed group are made visible
        /// again by the full recompute below.
        /// </summary>
        private void DeleteGroupExecute(object obj)
        {
            var tuple = FindSelected();
            var area = tuple.Item1;
            var groups = tuple.Item2;
            if (groups.Count > 1)
                DeleteAndSelectNext(groups[groups.Count - 2], groups.Last(), null);
            else
                DeleteAndSelectNext(area, groups.LastOrDefault(), null);
            UpdateAvailableCommands();
            _saveNeeded = true;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Inserts right after the selected child, or appends when none is given, then selects the
        /// inserted node. Example: children [a, b, c] with b selected puts the new node at index 2,
        /// giving [a, b, new, c].
        /// </summary>
        private static void AddAfterSelected(NodeVM parent, NodeVM selectedChild, NodeVM childToAdd)
        {
            if (selectedChild == null)
            {
                parent.Children.Add(childToAdd);
            }
            else
            {
                var index = parent.Children.IndexOf(selectedChild);
                parent.Children.Insert(index + 1, childToAdd);
            }
            childToAdd.IsSelected = true;
        }

        /// <summary>
        /// Removes the child and selects the node that took its place, or the new last node when
        /// the removed one was last. Example: in [a, b, c], removing b selects c, while removing c
        /// selects b. A null child is ignored, and an emptied parent leaves nothing selected.
        /// </summary>
        private static void DeleteAndSelectNext(NodeVM parent, NodeVM child, ObservableCollection<ItemVM> AvailableCommands = null)
        {
            if (child == null)
                return;

            var idx = parent.Children.IndexOf(child);
            parent.Children.RemoveAt(idx);
            if (AvailableCommands != null)
            {
                // Only the first list entry with the same name is made visible again.
                var itemVM = AvailableCommands.Where(x => x.Name == child.Name).FirstOrDefault();
                if (itemVM != null)
                {
                    itemVM.Visible = true;
                }
            }
            if (parent.Children.Count <= 0)   //empty group
                return;
            if (0 <= idx && idx < parent.Children.Count)
                parent.Children[idx].IsSelected = true;
            else
                parent.Children.Last().IsSelected = true;
        }

        /// <summary>
        /// False when the child is first or is the only child.
        /// </summary>
        private static bool CanBeMovedUp(NodeVM parent, NodeVM child)
        {
            if (parent.Children.IndexOf(child) == 0 || parent.Children.Count == 1)
                return false;
            return true;
        }

        /// <summary>
        /// False when the child is last or is the only child.
        /// </summary>
        private static bool CanBeMovedDown(NodeVM parent, NodeVM child)
        {
            if (parent.Children.IndexOf(child) == parent.Children.Count - 1 || parent.Children.Count == 1)
                return false;
            return true;
        }

        /// <summary>
        /// Scans the selected profile's tree for the selection; a selected area ends the scan with
        /// an empty chain and no item. Otherwise each area's groups are searched with FindGroup,
        /// which fills the chain innermost first. Items sitting directly under an area are not
        /// checked by this scan.
        /// </summary>
        private Tuple<AreaVM, List<GroupVM>, ItemVM> FindSelected()
        {
            AreaVM rootArea = null;
            var groupTree = new List<GroupVM>();
            ItemVM command = null;
            foreach (var areaVM in SelectedProfileVM.Tree)
            {
                if (areaVM.IsSelected)
                {
                    rootArea = areaVM;
                    break;
                }
                foreach (var groupVM in areaVM.Children.OfType<GroupVM>())
                {
                    if (FindGroup(groupVM, groupTree, ref command))
                    {
                        rootArea = areaVM;
                        break;
                    }
                }
            }
            // Reversing gives outermost-first order, so Last() is the innermost group and the
            // entry before it is that group's parent group.
            groupTree.Reverse();
            return new Tuple<AreaVM, List<GroupVM>, ItemVM>(rootArea, groupTree, command);
        }

        private bool FindGroup(GroupVM parent, List<GroupVM> groups, ref ItemVM item)
        {
            if (parent.IsSelected)
            {
                groups.Add(parent);
                return true;
            }
            foreach (var iVM in parent.Children.OfType<ItemVM>())
            {
                if (iVM.IsSelected)
                {
                    groups.Add(parent);
                    item = iVM;
                    return true;
                }
            }
            foreach (var gVM in parent.Children.OfType<GroupVM>())
            {
                if (FindGroup(gVM, groups, ref item))
                {
                    groups.Add(parent);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens wndSetName modally with the given title and places the old value into its text box
        /// as selected text. It returns true with the entered text when ShowDialog returns true,
        /// and false with null otherwise.
        /// </summary>
        private Tuple<bool, string> ShowNameDialog(string title, string oldValue)
        {
            var dialog = new wndSetName("") { Title = title };
            if (oldValue != null) dialog.txtName.SelectedText = oldValue;

            var result = dialog.ShowDialog();
            if (result == true)
            {
                return new Tuple<bool, string>(true, dialog.txtName.Text);
            }
            return new Tuple<bool, string>(false, null);
        }

        /// <summary>
        /// Repeats the dialog until the name matches no reserved name under a current-culture,
        /// case-insensitive comparison, or until the user cancels. Each retry reopens with the
        /// rejected name: with reserved "Main", the input "main" shows the message and reopens with
        /// "main".
        /// </summary>
        private Tuple<bool, string> ShowNameDialog(string title, string oldValue, List<string> reservedNames)
        {
            var suggestedName = oldValue;
            while (true)
            {
                var userRes = ShowNameDialog(title, suggestedName);
                if (!userRes.Item1)
                    return userRes;
                suggestedName = userRes.Item2;
                if (reservedNames.Any(s => string.Equals(s, suggestedName, StringComparison.CurrentCultureIgnoreCase)))
                {
                    MessageBox.Show("Profile with same name already exists");
                }
                else
                    break;
            }
            return new Tuple<bool, string>(true, suggestedName);
        }

        /// <summary>
        /// Gate used by most can-execute checks: with no selected profile, nothing counts as
        /// modifiable.
        /// </summary>
        private bool CanModifySelectedProfile()
        {
            if (SelectedProfileVM == null)
                return false;
            return SelectedProfileVM.Model.IsModifiable;
        }

        #endregion

        /// <summary>
        /// Offers to save on close only when there are unsaved edits and neither Apply nor ApplyAll
        /// has already saved them.
        /// </summary>
        private void ViewCloseExecute(object o)
        {
            if (_saveNeeded && !(Apply || ApplyAll))
            {
                var result = MessageBox.Show("Do you want to Save changes?", "Question",
                                             MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                    SaveChanges();
            }
        }

        /// <summary>
        /// Copies each profile view model's edits into its model and collects the models. It then
        /// rebuilds the manager's profile list with ChartCustomMenuVM.DefaultProfile excepted, and
        /// saves. The argument only controls the success message.
        /// </summary>
        private void SaveChanges(bool b = true)
        {
            try
            {
                var savedModels=new List<CommandProfile>();
                foreach (var profileVM in ProfilesVMs)
                {
                    profileVM.ApplyChanges();
                    savedModels.Add(profileVM.Model);
                    if (profileVM == SelectedProfileVM)
                        SelectedProfile = profileVM.Model;
                }
                // The list is rebuilt rather than merged, so profiles deleted in the editor drop
                // out of the saved settings.
                _chartSettingsManager.Profiles.Clear();
                _chartSettingsManager.Profiles.AddRange(savedModels.Except(ChartCustomMenuVM.DefaultProfile));

                _chartSettingsManager.Save();
            }
            catch (Exception e)
            {
                // Clearing b skips the success box below, so a failure shows only the exception
                // message.
                MessageBox.Show("Save failed. " + e.Message, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                b = false;
            }
            if (b)
            {

                MessageBox.Show("Save succeeded.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            _saveNeeded = false;
        }

        /// <summary>
        /// Returns the leaf items under node. A node with children contributes its descendants, a
        /// childless ItemVM contributes itself, and an empty group contributes nothing.
        /// </summary>
        private List<ItemVM> getChildren(NodeVM node)
        {
            List<ItemVM> children = new List<ItemVM>();
            if (node.Children.Count > 0)
            {
                foreach (var child in node.Children)
                {
                    children.AddRange(getChildren(child));
                }
            }
            else if (node is ItemVM)
            {
                children.Add((ItemVM)node);
            }
            return children;
        }

        /// <summary>
        /// Hides every available command whose name matches a leaf item anywhere in the selected
        /// profile's tree, and shows the rest. It does nothing until both a profile and the list
        /// exist. Example: a tree holding "Zoom" hides the "Zoom" entry, and deleting the group
        /// that held it shows the entry again.
        /// </summary>
        private void UpdateAvailableCommands()
        {
            if (SelectedProfileVM == null)
                return;
            if (AvailableCommands != null)
            {
                List<ItemVM> children = new List<ItemVM>();

                foreach (var areaVM in SelectedProfileVM.Tree)
                {
                    children.AddRange(getChildren(areaVM));
                }

                foreach (var item in AvailableCommands)
                {
                    if (children.Where(x => x.Name == item.Name).Count() > 0)
                    {
                        item.Visible = false;
                    }
                    else
                        item.Visible = true;
                }
            }
        }
    }
}
