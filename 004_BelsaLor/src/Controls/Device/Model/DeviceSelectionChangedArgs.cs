/*
 * Carries the device list row that became selected to handlers of a selection change.
 */
namespace BelsaLor.Controls.Device.Model
{
    using System;

    public class DeviceSelectionChangedArgs : EventArgs
    {
        public DeviceSelectionChangedArgs(DeviceListItem selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public DeviceListItem SelectedItem { get; private set; }
    }
}
