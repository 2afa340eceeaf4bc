/*
 * Dialog window that, when closed without a true DialogResult on its view model, clears the
 * model's selected item so that callers read an empty selection.
 */
using RALBEVAN.Framework.Commands;
using System;
using System.Windows;

namespace RALLAREX.SoundTools.Features.Main
{
    public partial class ViewSelectDevice : Window
    {
        public ViewSelectDevice()
        {
            InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            // The cast throws if the DataContext is not a SelectDeviceViewModel when the window
            // closes.
            SelectDeviceViewModel vm = (SelectDeviceViewModel)this.DataContext;

            if (!vm.DialogResult)
            {
                vm.SelectedItem = string.Empty;
            }

            base.OnClosed(e);
        }
    }
}
