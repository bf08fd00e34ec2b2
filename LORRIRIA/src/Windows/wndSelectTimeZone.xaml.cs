/*
 * Lets the user pick one of the system time zones from a combo box and hands it back through the
 * TimeZone property. Each combo item shows a zone's display name and carries its TimeZoneInfo in
 * Tag. Setting TimeZone selects the item with the matching Id. OK writes the chosen item's zone
 * back into TimeZone before closing with true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORRIRIA.Windows
{
    public partial class wndSelectTimeZone : Window
    {
        #region Fields

        private TimeZoneInfo _timeZone;

        #endregion

        #region Props

        public TimeZoneInfo TimeZone
        {
            get { return _timeZone; }
            set
            {
                // Null is ignored, so the previous zone and selection stay as they are.
                if (value == null)
                    return;
                _timeZone = value;
                if (cbxTimeZone != null)
                    foreach (var item in cbxTimeZone.Items)
                    {
                        var cbxItem = item as ComboBoxItem;
                        if (cbxItem == null) continue;
                        var timeZoneInfo = cbxItem.Tag as TimeZoneInfo;
                        if (timeZoneInfo == null) continue;
                        // Zones are matched by Id, not by reference. If no item has the Id, the
                        // field changes but the combo selection does not.
                        if (!timeZoneInfo.Id.Equals(value.Id)) continue;
                        cbxTimeZone.SelectedItem = item;
                        break;
                    }
            }
        }

        #endregion

        #region Constructor(s)

        public wndSelectTimeZone()
        {
            InitializeComponent();
            // This runs while _timeZone is still null, so the list starts on its first zone until
            // a caller sets TimeZone.
            InitializeComboBox();
        }

        #endregion

        #region Methods

        private void InitializeComboBox()
        {
            foreach (var source in TimeZoneInfo.GetSystemTimeZones())
                cbxTimeZone.Items.Add(new ComboBoxItem()
                {
                    Content = source.DisplayName,
                    Tag = source,
                    IsSelected = _timeZone != null && _timeZone.Id.Equals(source.Id)
                });
            cbxTimeZone.SelectedIndex = 0;
        }

        #endregion
        
        #region Events

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Ok_OnClick(object sender, RoutedEventArgs e)
        {
            // If no item is selected, or the item carries no zone, the dialog closes with false
            // and TimeZone keeps its old value.
            var item = cbxTimeZone.SelectedItem as ComboBoxItem;
            if (item == null)
            {
                DialogResult = false;
                return;
            }
            var timeZoneInfo = item.Tag as TimeZoneInfo;
            if (timeZoneInfo == null)
            {
                DialogResult = false;
                return;
            }
            TimeZone = timeZoneInfo;
            DialogResult = true;
        }

        #endregion
    }
}
