using System;
using System.Windows.Input;
using RALBEVAN.Framework.Commands;

namespace RALBEVAN.Framework
{
    /// <summary>
    /// A view model that can ask its view to close: CloseCommand raises RequestClose.
    /// </summary>
    public abstract class WorkspaceViewModel : ViewModelBase
    {
        private RelayCommand _CloseCommand;

        public event EventHandler RequestClose;

        public ICommand CloseCommand
        {
            get { return _CloseCommand ?? (_CloseCommand = new RelayCommand(cmd => OnRequestClose())); }
        }

        private void OnRequestClose()
        {
            if (RequestClose != null)
            {
                RequestClose(this, EventArgs.Empty);
            }
        }
    }
}
