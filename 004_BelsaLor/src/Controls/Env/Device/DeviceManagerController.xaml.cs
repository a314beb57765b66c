/*
 * Lets the user review, add, re-authenticate, browse and delete the devices linked to the current
 * host, shown in a list box built from the shared device map. Each row button reads its
 * DeviceManagerData from the button's DataContext and passes it to a Do* method. Server calls run
 * on a background thread through Observable.Start and return to the control's dispatcher through
 * ObserveOn(this); the loading indicator is hidden on both success and failure. After a change
 * succeeds, DoRefreshDevice reloads device data, posts "device_redraw" and rebuilds the list, and
 * user messages go out as "toast_env" notifications.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using AppFramework.Notification;
using BelsaLor.Analytics;
using BelsaLor.Api.Was;
using BelsaLor.Api.Was.Model;
using BelsaLor.Controls.Env.Device.Model;
using BelsaLor.Controls.Message;
using BelsaLor.Controls.Message.Model;
using BelsaLor.Dlg.Environment;
using BelsaLor.Dlg.Search;
using BelsaLor.Enums;
using BelsaLor.Env;
using BelsaLor.Localization;
using BelsaLor.Tasks.Auth;
using BelsaLor.Utils;
using BelsaLor.Work;
using log4net;
using WpfBaseLibrary.Util;

namespace BelsaLor.Controls.Env.Device
{
    public partial class DeviceManagerController
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DeviceManagerController()
        {
            // The list box, buttons and row definition used below come from the XAML, so
            // InitializeComponent must run before InitDeviceList.
            InitializeComponent();

            InitDeviceList();
        }

        /// <summary>
        /// Rebuilds the list from SharedData alone, without calling the server; any exception is
        /// logged and swallowed, so the control stays open with whatever the earlier steps had set.
        /// </summary>
        private void InitDeviceList()
        {
            try
            {
                ButtonGhost.Visibility = SharedData.Instance.GetGhostDeviceInfoDataList().Count == 0 ? Visibility.Collapsed : Visibility.Visible;

                // Only devices whose HostKey equals the current device key are listed; devices
                // under another host are not shown.
                var deviceInfoDataList = SharedData.Instance.DeviceInfoDataMap
                                              .Select(device => device.Value)
                                              .Where(deviceInfoData => deviceInfoData.HostKey == SharedData.Instance.CurrentDeviceKey)
                                              .ToList();
                // The displayed order is whatever comparison DeviceInfoData itself defines.
                deviceInfoDataList.Sort();

                DeviceListBox.ItemsSource = deviceInfoDataList.Select(GetDeviceManagerData).ToList();

                InitAddButtonLayout();
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
            }
        }

        /// <summary>
        /// The add row collapses to zero height only when GoogleDrive, Dropbox, Imap and Evernote
        /// devices all exist; if any one is missing it stays 70 tall. Unlike the list, this check
        /// spans every host.
        /// </summary>
        private void InitAddButtonLayout()
        {
            var existFlag = HasDevice(DeviceKind.GoogleDrive) && HasDevice(DeviceKind.Dropbox) && HasDevice(DeviceKind.Imap) &&
                            HasDevice(DeviceKind.Evernote);

            ButtonRowDefinition.Height = existFlag ? new GridLength(0) : new GridLength(70);
        }

        private bool HasDevice(DeviceKind kind)
        {
            return SharedData.Instance.GetAllDeviceInfoDataList().Any(deviceInfoData => deviceInfoData.DeviceKind == kind);
        }

        /// <summary>
        /// The type column shows the enum name, and the registration date is formatted as
        /// four-digit year, two-digit month and two-digit day separated by dots.
        /// </summary>
        private DeviceManagerData GetDeviceManagerData(DeviceInfoData deviceInfoData)
        {
            return new DeviceManagerData
            {
                DeviceInfo = deviceInfoData,
                DeviceType = deviceInfoData.DeviceKind.ToString(),
                DeviceName = deviceInfoData.DeviceName,
                DeviceRegDate = deviceInfoData.CreateTime.ToString("yyyy.MM.dd"),
                IsEnableBrowser = deviceInfoData.DeviceKind == DeviceKind.Windows ||
                                  deviceInfoData.DeviceKind == DeviceKind.Mac ||
                                  deviceInfoData.DeviceKind == DeviceKind.GoogleDrive ||
                                  deviceInfoData.DeviceKind == DeviceKind.Dropbox,
                IsEnableReAuth = deviceInfoData.IndexingStatus == DeviceIndexingStatus.OAuthExpire
            };
        }

        /// <summary>
        /// Yields null when the sender is not a Button or its DataContext is not a
        /// DeviceManagerData row.
        /// </summary>
        private DeviceManagerData GetDataContext(object sender)
        {
            var button = sender as Button;
            return button == null ? null : button.DataContext as DeviceManagerData;
        }

        private void ButtonRefresh_OnClick(object sender, RoutedEventArgs e)
        {
            DoRefreshDevice();
        }

        private void ButtonBrowser_OnClick(object sender, RoutedEventArgs e)
        {
            var item = GetDataContext(sender);
            DoBrowser(item);
        }

        private void ButtonReAuth_OnClick(object sender, RoutedEventArgs e)
        {
            var item = GetDataContext(sender);
            DoReAuth(item);
        }

        private void ButtonDelete_OnClick(object sender, RoutedEventArgs e)
        {
            var item = GetDataContext(sender);
            // The event is sent before the confirmation box, so it is recorded even when the user
            // cancels.
            GoogleAnalytics.Instance.TrackEventAsync("setting", "device", "delete");
            DoDeleteDevice(item);
        }

        private void ButtonAdd_OnClick(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.TrackEventAsync("setting", "device", "add");
            DoRegistDevice();
        }

        private void ButtonGhost_OnClick(object sender, RoutedEventArgs e)
        {
            DoDeleteGhost();
        }

        /// <summary>
        /// Runs CommonWork.RefreshDeviceInfos off the UI thread, then on the dispatcher hides the
        /// indicator, tells other views to redraw and rebuilds this list. A failure only logs,
        /// hides the indicator and shows a generic error toast.
        /// </summary>
        private void DoRefreshDevice()
        {
            IndicatorWindow.ShowLoadingIndicator(this, Localize.s01_text_loading);

            Observable.Start(CommonWork.RefreshDeviceInfos)
                      .ObserveOn(this)
                      .Subscribe(unit =>
                      {
                          IndicatorWindow.HideLoadingIndicator(this);
                          NotificationCenter.DefaultCenter.PostNotification(this, "device_redraw", null);
                          InitDeviceList();
                      }, exception =>
                      {
                          LogUtil.Error(Logger, exception.Message, exception);
                          IndicatorWindow.HideLoadingIndicator(this);
                          ToastMessage(Localize.s99_err_common);
                      });
        }

        /// <summary>
        /// Both kinds share the title, first line and Delete/Cancel buttons; Windows devices get
        /// the _02 detail text and all others _01. Only a Yes result, from the Delete button, calls
        /// the server.
        /// </summary>
        private void DoDeleteDevice(DeviceManagerData item)
        {
            var buttonList = new List<MsgBoxButtonData>
            {
                new MsgBoxButtonData(Localize.s21_dialog_btn_delete, MsgBoxButtonColor.Orange, MessageBoxResult.Yes),
                new MsgBoxButtonData(Localize.s99_btn_cancel, MsgBoxButtonColor.Gray, MessageBoxResult.Cancel)
            };

            if (item.DeviceInfo.DeviceKind == DeviceKind.Windows)
            {
                var msgBoxResult = MsgBox.Show(Localize.s21_dialog_title_delete_device, String.Format(Localize.s21_dialog_text_delete_device_00,
                                                                                        item.DeviceName),
                                               String.Format(Localize.s21_dialog_text_delete_device_02, item.DeviceName), buttonList);
                if (msgBoxResult == MessageBoxResult.Yes) CallDeleteApi(item.DeviceInfo);
            }
            else
            {
                var msgBoxResult = MsgBox.Show(Localize.s21_dialog_title_delete_device, String.Format(Localize.s21_dialog_text_delete_device_00,
                                                                                        item.DeviceName),
                                               String.Format(Localize.s21_dialog_text_delete_device_01, item.DeviceName), buttonList);
                if (msgBoxResult == MessageBoxResult.Yes) CallDeleteApi(item.DeviceInfo);
            }
        }

        /// <summary>
        /// Because Observable.Start emits one value and then completes, on success the OnNext
        /// handler runs first (refresh and toast) and the completion handler after it; on error
        /// only the error handler runs, so a failed removal never closes the app.
        /// </summary>
        private void CallDeleteApi(DeviceInfoData device)
        {
            IndicatorWindow.ShowLoadingIndicator(this, Localize.s01_text_loading);

            Observable.Start(() => { WasApi.Instance.DeviceRemove(device.DeviceKey); })
                      .ObserveOn(this)
                      .Subscribe(unit =>
                      {
                          IndicatorWindow.HideLoadingIndicator(this);
                          DoRefreshDevice();
                          ToastMessage(Localize.s19_toast_device_deleted);
                      }, error =>
                      {
                          LogUtil.Error(Logger, error.Message, error);
                          IndicatorWindow.HideLoadingIndicator(this);
                          ToastMessage(Localize.s19_error_delete_failed);
                      },
                                   () =>
                                   {
                                       // Removing a Windows device ends the application:
                                       // background processes are killed first, then the app
                                       // closes.
                                       if (device.DeviceKind == DeviceKind.Windows)
                                       {
                                           var app = (App)Application.Current;
                                           app.AllBelsaLorBackProcessKill();
                                           ((App) Application.Current).SystemClose();
                                       }
                                   });
        }

        /// <summary>
        /// Three steps: pick a kind, find the current device record to act as host, then
        /// authenticate. The flow stops silently if the picker is cancelled or no current record
        /// exists.
        /// </summary>
        private void DoRegistDevice()
        {
            var deviceKindOption = DoSelectDeviceKind();
            if (deviceKindOption == null) return;

            var currentDeviceInfoData = SharedData.Instance.GetCurrentDeviceInfoData();
            if (currentDeviceInfoData == null) return;

            DoCertify(deviceKindOption.Value, currentDeviceInfoData);
        }

        private DeviceKind? DoSelectDeviceKind()
        {
            var dlg = new NewDeviceDlg();
            var dialogResult = WindowUtil.ShowDialog(dlg, Window.GetWindow(this));
            // Anything other than an explicit true result, including null, counts as cancel.
            if (dialogResult != true || dialogResult == null)
            {
                return null;
            }
            return dlg.SelectedDeviceKind;
        }

        /// <summary>
        /// Both outcome handlers are attached before Certify starts, so neither event is missed if
        /// Certify raises it right away.
        /// </summary>
        private void DoCertify(DeviceKind kind, DeviceInfoData host)
        {
            var authentication = Authentication.AuthenticationFactory.CreateAuthentication(kind);
            authentication.AuthComplete += (o, args) =>
                                           {
                                               // The name comes from the kind in the event args,
                                               // not from the kind passed to this method.
                                               var deviceName = GetDeviceName(args.DeviceKind);
                                               // One new GUID string fills both the first and last
                                               // argument of DeviceRegist; the device is registered
                                               // under the host's HostKey with the token from the
                                               // sign-in.
                                               var uniqId = Guid.NewGuid().ToString();
                                               WasApi.Instance.DeviceRegist(
                                                   uniqId,
                                                   deviceName,
                                                   args.DeviceKind,
                                                   host.HostKey,
                                                   args.AuthToken,
                                                   uniqId);
                                               // DeviceRegist runs inside the event handler itself;
                                               // once it returns, the list is refreshed and a toast
                                               // names the new device.
                                               DoRefreshDevice();
                                               ToastMessage(String.Format(Localize.s19_toast_add_device, deviceName));
                                           };
            authentication.AuthFail += (o, args) =>
                                       {
                                           var deviceName = GetDeviceName(args.DeviceKind);
                                           ToastMessage(String.Format(Localize.s19_error_add_failed, deviceName));
                                       };
            authentication.Certify();
        }

        /// <summary>
        /// Display names for the four cloud kinds; every other kind, Windows and Mac included, maps
        /// to null, which String.Format renders as an empty name in the toasts.
        /// </summary>
        private string GetDeviceName(DeviceKind deviceKind)
        {
            switch (deviceKind)
            {
                case DeviceKind.GoogleDrive:
                    return "GoogleDrive";
                case DeviceKind.Imap:
                    return "WebMail";
                case DeviceKind.Evernote:
                    return "EverNote";
                case DeviceKind.Dropbox:
                    return "Dropbox";
                default:
                    return null;
            }
        }

        /// <summary>
        /// On success the new token is stored against the existing device key; no new device is
        /// registered.
        /// </summary>
        private void DoReAuth(DeviceManagerData item)
        {
            var authentication = Authentication.AuthenticationFactory.CreateAuthentication(item.DeviceInfo.DeviceKind);
            // Both paths hide the indicator; a failed update is reported like a failed sign-in.
            authentication.AuthComplete += delegate(object sender, AuthEventArgs e)
                                           {
                                               // The indicator appears only after sign-in succeeds,
                                               // so it covers the server update, not the
                                               // interactive sign-in.
                                               IndicatorWindow.ShowLoadingIndicator(this, Localize.s01_text_loading);

                                               Observable.Start(() => { WasApi.Instance.UpdateAuthKey(item.DeviceInfo.DeviceKey, e.AuthToken); })
                                                               .ObserveOn(this)
                                                               .Subscribe(unit =>
                                                               {
                                                                   IndicatorWindow.HideLoadingIndicator(this);

                                                                   // Refreshing rebuilds the rows, so IsEnableReAuth is
                                                                   // recomputed from the updated indexing status.
                                                                   DoRefreshDevice();
                                                                   NotificationCenter.DefaultCenter.PostNotification(
                                                                       this, "toast_env",
                                                                       String.Format(
                                                                           Localize.s19_toast_recertification_succeeded, item.DeviceName));
                                                               }, exception =>
                                                               {
                                                                   LogUtil.Error(Logger, exception.Message, exception);
                                                                   IndicatorWindow.HideLoadingIndicator(this);
                                                                   NotificationCenter.DefaultCenter.PostNotification(this, "toast_env",
                                                                       String.Format(Localize.s19_error_recertification_failed, item.DeviceName));
                                                               });
                                           };
            authentication.AuthFail += (o, args) =>
                                       {
                                           NotificationCenter.DefaultCenter.PostNotification(this, "toast_env",
                                                                                             String.Format(
                                                                                                 Localize.s19_error_recertification_failed,
                                                                                                 item.DeviceName));
                                       };
            authentication.Certify();
        }

        /// <summary>
        /// Expired accounts get an upgrade dialog instead of any browsing; its text is the first
        /// upgrade line, a newline, then the second line formatted with 3.
        /// </summary>
        private void DoBrowser(DeviceManagerData item)
        {
            if (SharedData.Instance.AccountInfoData.IsExpired)
            {
                var message = new System.Text.StringBuilder();
                message.Append(Localize.s19_dialog_text_premium_upgrade_01 + "\n");
                message.Append(string.Format(Localize.s19_dialog_text_premium_upgrade_02, 3));

                WindowUtil.ShowDialog(new UpgradeSuggestionDlg {Description = message.ToString()}, Window.GetWindow(this));
            }
            else
            {
                // The device this app runs on opens the C drive root in the local file manager;
                // any other device opens in a BrowserDlg.
                if (item.DeviceInfo.DeviceKey.Equals(SharedData.Instance.CurrentDeviceKey))
                {
                    FileUtil.LocalFolderOpen(@"c:\");
                }
                else
                {
                    var dlg = new BrowserDlg();
                    // Show, not ShowDialog, keeps the browser window modeless, so this method
                    // returns while it stays open.
                    dlg.Show();
                    dlg.Browser(item.DeviceInfo, null);
                }
            }
        }

        /// <summary>
        /// The list is refreshed only when the ghost-device dialog returns true; false or null
        /// leaves it untouched.
        /// </summary>
        private void DoDeleteGhost()
        {
            var result = new DeleteGhostDeviceDlg().ShowDialog();
            if (result != null && result.Value)
            {
                DoRefreshDevice();
            }
        }

        /// <summary>
        /// All toasts from this control go through the "toast_env" notification.
        /// </summary>
        private void ToastMessage(String msg)
        {
            NotificationCenter.DefaultCenter.PostNotification(this, "toast_env", msg);
        }
    }
}
