/*
 * Modal dialog with three choices. Both confirming buttons close it with DialogResult true and
 * differ only in IsRename. Cancel closes it with false, so callers should read IsRename only after
 * ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRIRIA.Auto_Trading_System
{
    public partial class wndATSSavingConfirmation : Window
    {
        #region |  Properties  |

        /// <summary>
        /// Defaults to false, and cancel never sets it.
        /// </summary>
        public bool IsRename { get; set; }

        #endregion

        #region |  Constructors  |

        public wndATSSavingConfirmation()
        {
            InitializeComponent();
        }

        #endregion

        #region |  Events  |

        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            IsRename = true;
            DialogResult = true;
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            IsRename = false;
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion
    }
}
