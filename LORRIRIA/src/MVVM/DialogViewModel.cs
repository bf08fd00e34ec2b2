/*
 * Base for dialog view models that holds a nullable DialogResult plus OK and Cancel commands that
 * subclasses assign. Each property raises PropertyChanged only on a real change. The default
 * handlers set the result to true or false.
 */
using System.Windows.Input;

namespace LORRIRIA.MVVM
{
    public class DialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Stays null until OK or Cancel sets it.
        /// </summary>
        private bool? _dialogResult;
        private ICommand _okCommand;
        private ICommand _cancelCommand;

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                // Nullable Equals is safe when both values are null. Repeating the same value
                // raises no notification.
                if (value.Equals(_dialogResult)) return;
                _dialogResult = value;
                OnPropertyChanged();
            }
        }

        public ICommand OkCommand
        {
            get { return _okCommand; }
            set
            {
                if (Equals(value, _okCommand)) return;
                _okCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (Equals(value, _cancelCommand)) return;
                _cancelCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Virtual, so subclasses can add work before or instead of accepting. The subclasses in
        /// this code use their own handlers.
        /// </summary>
        public virtual void DefaultOkExecute(object obj)
        {
            DialogResult = true;
        }

        public virtual void DefaultCancelExecute(object obj)
        {
            DialogResult = false;
        }
    }
}
