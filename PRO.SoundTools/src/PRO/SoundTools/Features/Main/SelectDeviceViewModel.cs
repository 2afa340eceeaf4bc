/*
 * Backs a device-picker dialog over a list of device names. OK sets DialogResult true and closes.
 * Cancel sets it false, clears the selection and closes. Both commands are created on first access
 * and then cached.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALBEVAN.Framework;
using RALBEVAN.Framework.Commands;

namespace PRO.SoundTools.Features.Main
{
    public class SelectDeviceViewModel : WorkspaceViewModel
    {
        private string selectedItem;
        private RelayCommand okCommand;
        private RelayCommand cancelCommand;

        public SelectDeviceViewModel(List<string> deviceList)
        {
            DeviceList = deviceList;
        }

        public List<string> DeviceList { get; private set; }

        /// <summary>
        /// A null value is ignored, so clearing the selection in the view keeps the last chosen
        /// device.
        /// </summary>
        public string SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (value == null)
                return;

              selectedItem = value;  
            }
        }

        public bool DialogResult { get; private set; }

        public ICommand OkCommand
        {
            get
            {
                return okCommand ?? (okCommand = new RelayCommand(cmd =>
                    {
                        ExecuteOk();
                    }));
            }
        }

        /// <summary>
        /// DialogResult is set before closing, so whoever reads it after the close sees true.
        /// </summary>
        public void ExecuteOk()
        {
            DialogResult = true;
            CloseCommand.Execute(null);
        }

        public ICommand CancelCommand
        {
            get
            {
                return cancelCommand ?? (cancelCommand = new RelayCommand(cmd =>
                    {
                        ExecuteCancel();
                    }));
            }
        }

        /// <summary>
        /// The selection is cleared to an empty string rather than null, so callers that read
        /// SelectedItem after a cancel get empty text.
        /// </summary>
        public void ExecuteCancel()
        {
            DialogResult = false;
            selectedItem = string.Empty;
            CloseCommand.Execute(null);
        }
    }
}
