using System.ComponentModel;

namespace EvreNix.Mobile.Helpers
{
    /// <summary>
    /// Holds a value that bindings read through Result and that notifies them when it changes.
    /// </summary>
    public class NotifyOnPropertyChange<T> : INotifyPropertyChanged
    {
        private readonly bool _notify;
        private T _result;

        public event PropertyChangedEventHandler PropertyChanged;

        public NotifyOnPropertyChange(T result) : this(true, result)
        {
        }

        /// <summary>
        /// With notify false, Result changes silently.
        /// </summary>
        public NotifyOnPropertyChange(bool notify, T result)
        {
            _notify = notify;
            _result = result;
        }

        public T Result
        {
            get { return _result; }
            set
            {
                _result = value;
                if (_notify)
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Result"));
            }
        }
    }
}
