/*
 * Lets the user save, apply and remove named line styles for the object selected on the ucChart
 * found in DataContext. Each command reads the chart again when it runs, and talks to
 * GlobalCore.DrawingTemplateManager, which keys templates by object type and name. Opening the
 * drop-down refills Items with the names for the selected type. Saving asks for a name through
 * wndSetName, which checks it against those same Items.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORRIRIA.MVVM;
using static LORRIRIA.Core;

namespace LORRIRIA.Chart
{
    public partial class ucDrawingTemplates : UserControl
    {
        /// <summary>
        /// Holds names only, so ApplyExecute and RemoveExecute look each template up again by name.
        /// </summary>
        public ObservableCollection<ComboBoxElement> Items { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand ApplyDefaultCommand { get; set; } 
        public ICommand ApplyCommand { get; set; }
        public ICommand RemoveCommand { get; set; }

        /// <summary>
        /// Commands and Items are assigned before InitializeComponent, so they already exist when
        /// the XAML is loaded.
        /// </summary>
        public ucDrawingTemplates()
        {
            SaveCommand = new DelegateCommand(SaveExecute);
            ApplyDefaultCommand = new DelegateCommand(ApplyDefaultExecute);
            ApplyCommand = new DelegateCommand(ApplyExecute);
            RemoveCommand = new DelegateCommand(RemoveExecute);
            Items = new ObservableCollection<ComboBoxElement>();
            InitializeComponent();
        }

        /// <summary>
        /// Every command here does nothing unless the chart in DataContext has a selected object.
        /// </summary>
        private void RemoveExecute(object obj)
        {
            var ch = DataContext as ucChart;
            if (ch == null || !ch.IsObjectSelected) return;

            // obj is the command parameter, and any value that is not a ComboBoxElement is
            // ignored.
            var element = obj as ComboBoxElement;

            if(element == null) return;

            // Removal uses the same type and name key that ApplyExecute matches on.
            GlobalCore.DrawingTemplateManager.RemoveTemplate(ch.SelectedObjectType, element.Name);
        }

        private void ApplyExecute(object obj)
        {
            var chart = DataContext as ucChart;
            if(chart == null || !chart.IsObjectSelected) return;

            var item = obj as ComboBoxElement;
            if(item == null) return;

            // Templates match on the selected object's type and an exact invariant-culture name.
            var template =
                GlobalCore.DrawingTemplateManager.GetTemplates().FirstOrDefault(
                    p => p.StudyType ==chart.SelectedObjectType && p.Name.Equals(item.Name, StringComparison.InvariantCulture));

            if(template == null) return;

            // Only color, line pattern and thickness are copied onto the selected object.
            chart.SelectedColor = template.Color;
            chart.SelectedLinePattern = template.LinePattern;
            chart.SelectedThickness = template.Thickness;
        }

        private void ApplyDefaultExecute(object obj)
        {
            var chart = DataContext as ucChart;
            if (chart == null || !chart.IsObjectSelected) return;

            chart.ApplyDefaultStyle();
        }

        private void SaveExecute(object o)
        {
            var ch = DataContext as ucChart;

            if(ch == null|| !ch.IsObjectSelected) return;

            // The dialog starts with an empty name, and NameValidator decides whether a typed name
            // is accepted.
            var dlg = new wndSetName("");
            dlg.NameValidator = NameValidator;

            var res = dlg.ShowDialog();

            // ShowDialog gives null or false when the dialog is not confirmed, and both skip
            // saving.
            if(!res.HasValue || !res.Value) return;

            var name = dlg.txtName.Text;

            // The selected object's current color, thickness and pattern are stored under its type
            // and the new name.
            GlobalCore.DrawingTemplateManager.AddTemplate(ch.SelectedObjectType, name, ch.SelectedColor, ch.SelectedThickness, ch.SelectedLinePattern);
        }

        /// <summary>
        /// A name is rejected when empty or already present in Items. Items is filled only when the
        /// drop-down opens, with names for the selected object type.
        /// </summary>
        private bool NameValidator(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;

            if (Items.Any(p => p.Name.Equals(s, StringComparison.InvariantCulture))) return false;

            return true;
        }

        private void ComboBox_OnDropDownOpened(object sender, EventArgs e)
        {
            // Items is cleared first, so with no selection the list stays empty.
            Items.Clear();

            var chart = DataContext as ucChart;
            if(chart == null || !chart.IsObjectSelected) return;

            // Only templates for the selected object's type are listed, so names from other types
            // never appear.
            var templates = GlobalCore.DrawingTemplateManager.GetTemplates().Where(p => p.StudyType == chart.SelectedObjectType).ToList();

            // Ordinal sort gives a culture-independent, case-sensitive order.
            templates.Sort((a,b)=> string.Compare(a.Name, b.Name, StringComparison.Ordinal));

            foreach (var t in templates)
            {
                Items.Add(new ComboBoxElement() { Name = t.Name });
            }
        }

        /// <summary>
        /// The body is empty, so a new DataContext does not refresh Items until the drop-down opens
        /// again.
        /// </summary>
        private void UcDrawingTemplates_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }

    /// <summary>
    /// Wraps a template name so the combo box can bind to Name.
    /// </summary>
    public class ComboBoxElement
    {
        public string Name { get; set; }
    }
}
