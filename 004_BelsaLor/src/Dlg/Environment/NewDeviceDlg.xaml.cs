/*
 * Lets the user pick a device kind from buttons, exposes the choice, and closes with a positive
 * result.
 */
namespace BelsaLor.Dlg.Environment
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using BelsaLor.Enums;

    /// <summary>
    /// Chooses the kind of cloud or mail device to add.
    /// </summary>
    public partial class NewDeviceDlg : Window
    {
        public NewDeviceDlg()
        {
            InitializeComponent();
        }

        public DeviceKind SelectedDeviceKind { get; private set; }

        private void KindButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The button's Tag must be an exact DeviceKind name; any other text makes Enum.Parse
            // throw. Setting DialogResult closes the window.
            SelectedDeviceKind = (DeviceKind)Enum.Parse(typeof(DeviceKind), (string)((Button)sender).Tag);
            DialogResult = true;
        }
    }
}
