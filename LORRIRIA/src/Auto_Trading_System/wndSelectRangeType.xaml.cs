/*
 * Modal dialog that lets the user pick a RangeType with three radio buttons. Add turns the checked
 * button into the matching RangeType and closes with DialogResult true. Cancel closes with false
 * and leaves RangeType untouched.
 */
using System.Windows;
using System.Windows.Controls;
using LORRIRIA.Interfaces;

// ReSharper disable CheckNamespace
namespace LORRIRIA.Auto_Trading_System
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Interaction logic for wndSelectRangeType.xaml
    /// </summary>
    public partial class wndSelectRangeType : Window
    {
        #region |  Properties  |

        public RangeType RangeType { get; set; }

        #endregion

        #region |  Constructors  |

        public wndSelectRangeType()
        {
            InitializeComponent();
        }

        #endregion

        #region |  Events  |

        private void Add_OnClick(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so each test checks for null before casting. If no
            // button is checked, RangeType keeps whatever value it had before.
            if (rbtnTime.IsChecked != null && (bool) rbtnTime.IsChecked) RangeType = RangeType.Time;
            if (rbtnDay.IsChecked != null && (bool) rbtnDay.IsChecked) RangeType = RangeType.Day;
            if (rbtnPrice.IsChecked != null && (bool) rbtnPrice.IsChecked) RangeType = RangeType.Price;

            DialogResult = true;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion
    }
}
