/*
 * Shows a message while an IProgressOperation runs. The constructor subscribes to the operation's
 * Complete event, the Loaded handler starts the operation once the window is up, and Complete
 * closes the window, which is the only Close call here. Cancel only requests asynchronous
 * cancellation, so the window stays open until Complete fires.
 */
using System.ComponentModel;
using System.Windows;
using RALBEVAN.Framework;

namespace RALLAREX.SoundTools.Design.UserControls
{
    /// <summary>
    /// Interaction logic for LocatingDeviceWindow.xaml
    /// </summary>
    public partial class LocatingDeviceWindow : Window, INotifyPropertyChanged
    {
        IProgressOperation mOperation;
        private string displayMessage;
        public string DisplayMessage
        {
            get { return displayMessage; }
        }

        public LocatingDeviceWindow(string messageToDisplay, IProgressOperation operation)
        {
            // A null or empty message falls back to the default text.
            if (string.IsNullOrEmpty(messageToDisplay))
            {
                displayMessage = "Performing Operation....";
            }
            else
            {
                displayMessage = messageToDisplay;
            }

            mOperation = operation;
            // The handler is attached before Start is called on Loaded; a null operation throws
            // NullReferenceException at this line.
            mOperation.Complete += new System.EventHandler(this._operation_Complete);
            this.InitializeComponent();
            Loaded += new RoutedEventHandler(GenericProgressWindow_Loaded);
        }

        void GenericProgressWindow_Loaded(object sender, RoutedEventArgs e)
        {
            mOperation.Start();
        }

        void _operation_Complete(object sender, System.EventArgs e)
        {
            this.Close();
        }

        void CancelClick(object sender, RoutedEventArgs e)
        {
            mOperation.CancelAsync();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
