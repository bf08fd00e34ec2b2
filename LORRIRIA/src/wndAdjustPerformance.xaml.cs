/*
 * Dialog for editing the WspCount setting. The constructor copies the current value from
 * Core.GlobalCore.GeneralSettingsManager and binds the window to itself. Edits only change this
 * local copy: OK writes it back to the settings manager and closes, while Cancel closes without
 * saving.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;

namespace LORRIRIA
{
	/// <summary>
	/// Interaction logic for wndAdjustPerformance.xaml
	/// </summary>
	public partial class wndAdjustPerformance : Window, INotifyPropertyChanged
	{
		private int _wspCount;

		public int WspCount
		{
			get { return _wspCount; }
			set
			{
				// Returning early when the value is unchanged avoids raising PropertyChanged when
				// a binding writes back the same number.
				if(value == _wspCount) return;
				_wspCount = value;
				OnPropertyChanged("WspCount");
			}
		}

		public wndAdjustPerformance()
		{
			// The setting is copied in before DataContext and InitializeComponent, so the bindings
			// first read the stored value.
			WspCount = Core.GlobalCore.GeneralSettingsManager.WspCount;
			DataContext = this;
			InitializeComponent();
		}

		#region PropertyChanged Implementation
		public event PropertyChangedEventHandler PropertyChanged;
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if(handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		private void btnOk_OnClick(object sender, RoutedEventArgs e)
		{
			Core.GlobalCore.GeneralSettingsManager.WspCount = WspCount;
			Close();
		}

		private void btnCancel_OnClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
