using System.Windows.Controls;
using LORRIRIA.MwiWindows;

namespace LORRIRIA.Journal
{
    /// <summary>
    /// Interaction logic for ucJournal.xaml
    /// </summary>
    public partial class ucJournal : UserControl, IMwiChildContent
    {
        /// <summary>
        /// View for the journal; its items are supplied by JournalViewModel.
        /// </summary>
        public ucJournal()
        {
            InitializeComponent();

            // A journal placed in a side panel gets no view model from its creator; it takes its
            // own when it is shown.
            Loaded += (sender, args) =>
            {
                if (!(DataContext is JournalViewModel))
                    DataContext = new JournalViewModel(Core.GlobalCore, this);
            };
        }

        #region IMwiChildContent

        public MwiChild ParentWindow { get; set; }

        public void LoadState(object state)
        {
        }

        public object SaveState()
        {
            return null;
        }

        public bool OnClosing()
        {
            return true;
        }

        public void OnParentDragging(bool isDragging)
        {
        }

        #endregion
    }
}
