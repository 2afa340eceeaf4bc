/*
 * Backs a device-picking dialog. The caller supplies device names, and a view binds DeviceList and
 * SelectedItem. OK or Cancel sets DialogResult and then runs the inherited CloseCommand, after
 * which the caller reads DialogResult and SelectedItem.
 */
using System.Collections.Generic;
using System.Windows.Input;
using RALBEVAN.Framework;
using RALBEVAN.Framework.Commands;


namespace RALLAREX.SoundTools.Features.Main
{
    public class SelectDeviceViewModel : WorkspaceViewModel
    {
        public SelectDeviceViewModel(List<string> deviceList)
        {
            // The caller's list reference is kept as is, so later edits to it show through.
            DeviceList = deviceList;
        }

        string selectedItem;
        public List<string> DeviceList { get; private set; }
        public string SelectedItem { get { return selectedItem; }
            set
            {
                // A null value is ignored, so the last chosen name stays.
                if (value == null)
                    return;
                selectedItem = value;
            }
        }

        public bool DialogResult { get; private set; }


        #region OK Command

        RelayCommand okCommand;
        public ICommand OkCommand
        {
            get { return okCommand ?? (okCommand = new RelayCommand(cmd => ExecuteOk())); }
        }

        public void ExecuteOk()
        {
            DialogResult = true;
            CloseCommand.Execute(null);
        }

        #endregion // OK Command

        #region Cancel Command

        RelayCommand cancelCommand;
        public ICommand CancelCommand
        {
            get { return cancelCommand ?? (cancelCommand = new RelayCommand(cmd => ExecuteCancel())); }
        }

        public void ExecuteCancel()
        {
            DialogResult = false;
            // Set on the field directly so that after a cancel, SelectedItem returns an empty
            // string rather than a device name.
            this.selectedItem = string.Empty;
            CloseCommand.Execute(null);
        }

        #endregion // Cancel Command
    }
}
