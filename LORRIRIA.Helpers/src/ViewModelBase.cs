using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using JetBrains.Annotations;

namespace LORRIRIA
{
    /// <summary>
    /// Base of the view models. Dispatcher is the one of the thread that created the view model,
    /// so a view model made on the UI thread posts its work back to that thread.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        protected ViewModelBase()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Dispatcher Dispatcher { get; private set; }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Does nothing here; view models that subscribe to events detach from them in their
        /// override.
        /// </summary>
        public virtual void Cleanup()
        {
        }
    }
}
