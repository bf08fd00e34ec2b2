using System.Windows.Controls;

namespace LORRIRIA.Journal
{
    /// <summary>
    /// Interaction logic for ucJournal.xaml
    /// </summary>
    public partial class ucJournal : UserControl
    {
        /// <summary>
        /// View for the journal; its items are supplied by JournalViewModel.
        /// </summary>
        public ucJournal()
        {
            InitializeComponent();
        }
    }
}
