/*
 * Dialog that lets the user pick one of the ghost devices held in SharedData and remove it through
 * WasApi. The combo box is filled once, when the dialog is built, and GhostDevice exposes the
 * current choice. Pressing Delete with a selection shows a loading indicator and runs the remove
 * call off the UI thread, then returns the results to this window. On success the dialog closes
 * with DialogResult true. On failure it logs the error, hides the indicator, shows the message and
 * stays open so the user can retry or cancel.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using BelsaLor.Api.Was;
using BelsaLor.Api.Was.Model;
using BelsaLor.Controls;
using BelsaLor.Controls.Message;
using BelsaLor.Dlg.Environment;
using BelsaLor.Env;
using BelsaLor.Localization;
using BelsaLor.Utils;
using log4net;

namespace BelsaLor.Dlg.Environment
{
    public partial class DeleteGhostDeviceDlg
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns null when nothing is selected or when the selected item is not a DeviceInfoData.
        /// </summary>
        public DeviceInfoData GhostDevice
        {
            get
            {
                if (ComboBoxGhostHost.SelectedItem == null)
                {
                    return null;
                }
                return ComboBoxGhostHost.SelectedItem as DeviceInfoData;
            }
        }

        public DeleteGhostDeviceDlg()
        {
            InitializeComponent();
            InitGhostHostDevices();
        }

        private void InitGhostHostDevices()
        {
            // Clearing first keeps entries from being listed twice if the list is loaded again.
            ComboBoxGhostHost.Items.Clear();
            foreach (var deviceData in SharedData.Instance.GetGhostDeviceInfoDataList())
            {
                ComboBoxGhostHost.Items.Add(deviceData);
            }
        }

        private void DeleteButton_OnClick(object sender, RoutedEventArgs e)
        {
            // With no selection the click does nothing and the dialog stays open.
            if (ComboBoxGhostHost.SelectedItem == null)
            {
                return;
            }
            DoDeleteGhostDevice();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void DoDeleteGhostDevice()
        {
            ShowLoadingIndicator(this, Localize.s01_text_loading);
            // The key is read here on the UI thread, because the combo box must not be touched
            // from the background work below.
            var deviceKey = GhostDevice.DeviceKey;
            // Observable.Start runs the remove call on a background scheduler and ObserveOn(this)
            // delivers the callbacks on this window's dispatcher; on success it emits one value,
            // which hides the indicator, and then completes, which sets DialogResult and closes.
            Observable.Start(() => { WasApi.Instance.DeviceRemove(deviceKey); })
                .ObserveOn(this)
                .Subscribe(unit => { HideLoadingIndicator(this); },
                    exception =>
                    {
                        LogUtil.Error(Logger, exception.Message, exception);
                        HideLoadingIndicator(this);
                        MsgBox.Show(exception.Message);
                    },
                    () =>
                    {
                        DialogResult = true;
                        Close();
                    });
        }
    }
}
