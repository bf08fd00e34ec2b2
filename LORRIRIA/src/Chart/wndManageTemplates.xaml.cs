/*
 * Lists the template manager's templates and runs commands on the selected one: delete, rename,
 * set as default, apply to the charts of the current workspace, and apply to all charts. The three
 * apply options are backed by static fields, so every window instance shares them and they keep
 * their values after the window closes. Each command's can-execute check reads SelectedTemplate,
 * and locked or default templates disable some commands. The selection starts at the default
 * template and returns there after a delete.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LORRIRIA.MVVM;
using LORRIRIA.SettingsManagers;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Interaction logic for wndManageTemplates.xaml
    /// </summary>
    public partial class wndManageTemplates : Window, INotifyPropertyChanged
    {
        public const string TemplateNotAppliedToEachChartWarning =
            "Some charts using ATS systems. Systems will be stopped. Do you want to continue?";

        /// <summary>
        /// Static, so each option keeps its value between openings of the window; the instance
        /// properties below only wrap these fields.
        /// </summary>
        public static bool GlobalShouldApplySettingsOnly;
        public static bool GlobalDoNotApplyIndicators;
        public static bool GlobalDoNotApplyObjects;

        public ICommand DeleteCommand { get; set; }
        public ICommand RenameCommand { get; set; }
        public ICommand SetAsDefaultCommand { get; set; }
        public ICommand ApplyCommand { get; set; }
        public ICommand ApplyAllCommand { get; set; }

        #region publicProperty SelectedTemplate
        public bool ShouldApplySettingsOnly
        {
            get { return GlobalShouldApplySettingsOnly; }
            set
            {
                if (value == GlobalShouldApplySettingsOnly)
                {
                    return;
                }
                GlobalShouldApplySettingsOnly = value;
                OnPropertyChanged("ShouldApplySettingsOnly");
            }
        }
        public bool DoNotApplyIndicators
        {
            get { return GlobalDoNotApplyIndicators; }
            set
            {
                if (value == GlobalDoNotApplyIndicators)
                {
                    return;
                }
                GlobalDoNotApplyIndicators = value;
                OnPropertyChanged("DontApplyIndicators");
            }
        }

        public bool DoNotApplyObjects
        {
            get { return GlobalDoNotApplyObjects; }
            set
            {
                if (value == GlobalDoNotApplyObjects)
                {
                    return;
                }
                GlobalDoNotApplyObjects = value;
                OnPropertyChanged("DontApplyObjects");
            }
        }

        private ITemplateInfo _selectedTemplate;
        public ITemplateInfo SelectedTemplate
        {
            get { return _selectedTemplate; }
            set
            {
                if (Equals(value, _selectedTemplate))
                {
                    return;
                }
                _selectedTemplate = value;
                OnPropertyChanged("SelectedTemplate");
            }
        }
        #endregion

        /// <summary>
        /// Passes through the manager's read-only collection, so additions, renames and deletions
        /// made there show up in the list.
        /// </summary>
        public ReadOnlyObservableCollection<ITemplateInfo> Templates
        {
            get
            {
                return Core.GlobalCore.DefaultTemplateManager.Templates;
            }
        }

        public wndManageTemplates(Core core)
        {
            // Delete and Rename are disabled when nothing is selected or the selected template is
            // locked.
            DeleteCommand = new DelegateCommand(Delete_Execute, IsSelectedChangeable);
            RenameCommand = new DelegateCommand(Rename_Execute, IsSelectedChangeable);
            // Set as default is enabled only for a selected template that is not already the
            // default.
            SetAsDefaultCommand = new DelegateCommand(SetDefault_Execute, o => SelectedTemplate != null && !SelectedTemplate.IsDefault);
            ApplyCommand = new DelegateCommand(Apply_Execute, o => SelectedTemplate != null);
            ApplyAllCommand = new DelegateCommand(ApplyAll_Execute, o => SelectedTemplate != null);

            // The command properties raise no change notification, so they are assigned before
            // InitializeComponent creates the bindings that read them.
            InitializeComponent();
            // SingleOrDefault gives null when no template is marked default and throws when more
            // than one is.
            SelectedTemplate = Templates.SingleOrDefault(info => info.IsDefault);
        }

        /// <summary>
        /// Applies the selected template to each chart in the current workspace and passes the two
        /// do-not-apply flags on to ApplyTemplateToChart.
        /// </summary>
        private void Apply_Execute(object o)
        {
            var wspCharts = Core.GlobalCore.MainWindow.CurrentWspCharts;
            var template = Core.GlobalCore.DefaultTemplateManager.GetTemplate(SelectedTemplate);

            var chartToApplyTemplate = wspCharts;
            // If any chart runs an ATS system, the user must confirm; No, Cancel or closing the
            // message box returns without applying anything.
            if (wspCharts.Any(chart => chart.AtsSystem != null))
            {
                if (MessageBox.Show(TemplateNotAppliedToEachChartWarning, "Info", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    chartToApplyTemplate = wspCharts;
                }
                else
                {
                    return;
                }
            }

            // The busy indicator is disposed by the using block when the loop ends, even if
            // applying to a chart throws.
            using (new BusyIndicator(true))
            {
                foreach (var chart in chartToApplyTemplate)
                {
                    DefaultTemplateManager.ApplyTemplateToChart(chart, template, DoNotApplyIndicators, DoNotApplyObjects);
                }
            }
        }

        private void ApplyAll_Execute(object o)
        {
            ChartTemplate template = Core.GlobalCore.DefaultTemplateManager.GetTemplate(SelectedTemplate);
            Core.GlobalCore.DefaultTemplateManager.ApplyChartTemplateToAllChartsWithConfirmation(template, DoNotApplyIndicators, DoNotApplyObjects);
        }

        /// <summary>
        /// Asks for a new name in a wndSetName dialog; a null or false dialog result cancels the
        /// rename.
        /// </summary>
        private void Rename_Execute(object o)
        {
            var windowSetName = new wndSetName("") { Title = "Enter New Name" };

            var result = windowSetName.ShowDialog();

            if (result == null || result == false)
            {
                return;
            }

            Result res = Core.GlobalCore.DefaultTemplateManager.Rename(SelectedTemplate, windowSetName.txtName.Text);

            // The Result converts to bool; a false result shows its Error text in an error box.
            if (!res)
            {
                MessageBoxHelper.ShowError(res.Error, "Error:");
            }
        }

        private void Delete_Execute(object o)
        {
            Core.GlobalCore.DefaultTemplateManager.Delete(SelectedTemplate);
            // Selection moves back to the default template, or becomes null if none is marked
            // default.
            SelectedTemplate = Templates.SingleOrDefault(info => info.IsDefault);
        }

        private void SetDefault_Execute(object obj)
        {
            Core.GlobalCore.DefaultTemplateManager.SetDefault(SelectedTemplate);
        }

        private bool IsSelectedChangeable(object o)
        {
            return SelectedTemplate != null && !SelectedTemplate.IsLocked;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
