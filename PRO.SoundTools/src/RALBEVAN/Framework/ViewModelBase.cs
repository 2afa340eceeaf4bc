using System.ComponentModel;

namespace RALBEVAN.Framework
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the names passed to Signal.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void Signal(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void Signal(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames) Signal(propertyName);
        }
    }
}
