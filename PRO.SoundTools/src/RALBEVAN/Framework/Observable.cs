/*
 * Holds one value for data binding: setting Value stores it first and then notifies listeners, so
 * handlers that read Value see the new value.
 */
using System.ComponentModel;

namespace RALBEVAN.Framework
{
    /// <summary>
    /// A bindable value: setting Value raises PropertyChanged for "Value".
    /// </summary>
    public class Observable<T> : INotifyPropertyChanged
    {
        private T _Value;

        public Observable(T value)
        {
            _Value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                // No equality check is made, so every set notifies, even with an unchanged value.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }
    }
}
