/*
 * Backs a progress dialog for a processing job that the user can cancel. ProcessingProgress counts
 * toward MaxProgress, which starts at 0 of 100, and both raise change notifications. The cancel
 * command signals the CancellationTokenSource supplied by the caller and then sets DialogResult to
 * true.
 */
using System.Threading;
using System.Windows.Input;
using LORRIRIA.MVVM;
using Microsoft.Expression.Interactivity.Core;

namespace LORRIRIA.Chart.NeuralNetwork
{
    class ProcessingProgressViewModel : DialogViewModel
    {

        private int _processingProgress;
        private int _maxProgress;
        /// <summary>
        /// Supplied by the caller and may be null. Cancel only sets the token's flag, so the work
        /// must check the token itself to stop.
        /// </summary>
        private CancellationTokenSource _token;
        private ICommand _cancelProcessingCommand;

        public ProcessingProgressViewModel(CancellationTokenSource token)
        {
            _processingProgress = 0;
            _maxProgress = 100;
            _token = token;
        }

        public int ProcessingProgress
        {
            get { return _processingProgress; }
            set
            {
                if (value != _processingProgress)
                {
                    _processingProgress = value;
                }
                // Notification is raised on every set, even when the value is unchanged.
                OnPropertyChanged("ProcessingProgress");
            }
        }

        public int MaxProgress
        {
            get { return _maxProgress; }
            set
            {
                if (value != _maxProgress)
                {
                    _maxProgress = value;
                }
                OnPropertyChanged("MaxProgress");
            }
        }

        public ICommand CancelProcessingCommand
        {
            get
            {
                // Created on first access and then reused for every later binding.
                return _cancelProcessingCommand ?? (_cancelProcessingCommand = new ActionCommand(CancelProcessing));
            }
        }

        private void CancelProcessing()
        {
            if (_token != null)
            {
                _token.Cancel();
            }
            // Set to true even when there was no token to cancel.
            DialogResult = true;
        }
    }
}
