/*
 * Backs a two-state toggle control: running ToggleCommand flips the IsSelected dependency property
 * and moves Position between 0 and 1, so bindings can follow either value. IsSelected and
 * ToggleCommand are dependency properties registered near the end of the class. The text,
 * enablement and position values are plain fields that raise PropertyChanged through
 * OnPropertyChanged, and only when the new value differs. The constructor runs InitializeComponent
 * before installing the default command, and any later assignment or binding of ToggleCommand
 * replaces that default.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;
using LORRIRIA.MVVM;

namespace LORRIRIA.Custom_Controls.ToggleControl
{
    /// <summary>
    /// Interaction logic for ucToggleButtonControl.xaml
    /// </summary>
    public partial class ucToggleButtonControl:INotifyPropertyChanged
    {
        /// <summary>
        /// Stored in ToggleCommandProperty. The constructor puts a DelegateCommand here, so the
        /// control toggles itself unless a caller swaps in another command.
        /// </summary>
        public ICommand ToggleCommand
        {
            get { return (ICommand)GetValue(ToggleCommandProperty); }
            set { SetValue(ToggleCommandProperty, value); }
        }

        /// <summary>
        /// Starts as false because the property is registered without metadata.
        /// ToggleCommandExecute reads and writes it, but setting it directly leaves Position
        /// unchanged.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private string _text1;
        public string Text1
        {
            get { return _text1; }
            set
            {
                
                // The static string.Equals compares ordinally and treats two nulls as equal, so
                // assigning null over null raises no notification.
                if (string.Equals(value, _text1))
                {
                    return;
                }
                _text1 = value;
                OnPropertyChanged("Text1");
            }
        }

        private string _text2;
        public string Text2
        {
            get { return _text2; }
            set
            {
                
                if (string.Equals(value, _text2))
                {
                    return;
                }
                _text2 = value;
                OnPropertyChanged("Text2");
            }
        }


        /// <summary>
        /// Set to 1 when a toggle selects and 0 when it deselects. The field already starts at 0,
        /// so the constructor's assignment raises no PropertyChanged.
        /// </summary>
        private int _position;
        public int Position
        {
            get { return _position; }
            set
            {
                if (value == _position) return;
                _position = value;
                OnPropertyChanged("Position");
            }
        }

        private bool _isSelected;

        
        private bool _text1Enabled;
        public bool Text1Enabled
        {
            get { return _text1Enabled; }
            set
            {
                if (value == _text1Enabled) return;
                _text1Enabled = value;
                OnPropertyChanged("Text1Enabled");
            }
        }

        private bool _text2Enabled;
        public bool Text2Enabled
        {
            get { return _text2Enabled; }
            set
            {
                if (value == _text2Enabled) return;
                _text2Enabled = value;
                OnPropertyChanged("Text2Enabled");
            }
        }

        public ucToggleButtonControl()
        {
            InitializeComponent();
            // Installed after InitializeComponent and held as the local value of
            // ToggleCommandProperty.
            ToggleCommand = new DelegateCommand(ToggleCommandExecute);
            Position = 0;
        }

        /// <summary>
        /// Ignores the command parameter. From false it sets IsSelected to true and Position to 1;
        /// from true it sets IsSelected to false and Position to 0.
        /// </summary>
        private void ToggleCommandExecute(object obj)
        {
            if (!IsSelected)
            {
                IsSelected = true;
                Position = 1;
            }
            else
            {
                IsSelected = false;
                Position = 0;
            }
        }

        #region RegionName
        
        /// <summary>
        /// No metadata is passed, so there is no change callback, IsSelected defaults to false and
        /// ToggleCommand defaults to null.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool),
            typeof(ucToggleButtonControl));

        public static readonly DependencyProperty ToggleCommandProperty = DependencyProperty.Register("ToggleCommand", typeof(ICommand),
            typeof(ucToggleButtonControl));

        #endregion
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null handler to invoke.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
