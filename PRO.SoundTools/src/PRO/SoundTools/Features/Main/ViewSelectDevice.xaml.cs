/*
 * Device-selection window that, on close, clears the view model's selection unless the dialog was
 * confirmed, so callers read an empty string after a cancel.
 */
using System;
using System.Windows;

namespace PRO.SoundTools.Features.Main
{
    /// <summary>
    /// Logique d'interaction pour ViewSelectDevice.xaml
    /// </summary>
    public partial class ViewSelectDevice : Window
    {
        public ViewSelectDevice()
        {
            this.InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            // The DataContext must already be a SelectDeviceViewModel; any other type makes this
            // cast throw.
            var viewModel = (SelectDeviceViewModel)DataContext;

            // Any close without confirmation, such as the title-bar button, lands here and blanks
            // the selection.
            if (!viewModel.DialogResult)
            {
                viewModel.SelectedItem = string.Empty;
            }

            base.OnClosed(e);
        }
    }
}
