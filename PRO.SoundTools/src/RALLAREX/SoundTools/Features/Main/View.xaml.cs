using System.Windows;
using System.Windows.Interop;
using RALBEVAN.Communication;

namespace RALLAREX.SoundTools.Features.Main
{
    /// <summary>
    /// The main window. App sets its DataContext to the Main ViewModel and hands the view model
    /// this window before it loads.
    /// </summary>
    public partial class View : Window
    {
        private readonly UsbFtdiDevice _UsbDevice = new UsbFtdiDevice();

        public View()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The window is shown here, so the view model can start: Init scans and connects. USB
        /// arrival and removal messages of this window reach the view model, and each new log
        /// line is scrolled into view.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel viewModel = (ViewModel)DataContext;

            System.IntPtr handle = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(handle).AddHook(_UsbDevice.HwndHandler);
            _UsbDevice.RegisterDeviceNotification(handle);
            _UsbDevice.AfterUsbInserted += (s, args) => viewModel.UsbDeviceInserted(args.SerialNumber);
            _UsbDevice.AfterUsbRemoved += (s, args) => viewModel.UsbDeviceRemoved(args.SerialNumber);

            viewModel.LogMessage += (s, args) => LogList.ScrollIntoView(args.StatusMessage);

            viewModel.Init();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ((ViewModel)DataContext).SizeChanged(sender, e);
        }
    }
}
