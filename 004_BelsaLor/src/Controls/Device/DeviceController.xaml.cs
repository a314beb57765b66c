/*
 * Shows the devices held in shared data as a sorted, selectable list and tells listeners when the
 * user picks another device. InitDevice rebuilds the list and tries to keep the current selection
 * by matching device keys, while a flag stops the rebuild's own selection changes from raising
 * DeviceSelectionChanged. A refresh, started by a click or by the "changed_device_info"
 * notification, fetches device data on a background worker and then calls InitDevice. The
 * "device_redraw" notification only rebuilds the list from the data already held.
 */
#region

using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppFramework.Notification;
using BelsaLor.Analytics;
using BelsaLor.Api.Was.Model;
using BelsaLor.Controls.Device.Model;
using BelsaLor.Controls.Loading;
using BelsaLor.Env;
using BelsaLor.Localization;
using BelsaLor.Utils;
using BelsaLor.Work;
using log4net;

#endregion

namespace BelsaLor.Controls.Device
{
	public partial class DeviceController : INotificationObserver
	{
		#region :: Initialize

		protected static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public delegate void DeviceSelectionChangedDelegate(object sender, DeviceSelectionChangedArgs e);

		public event DeviceSelectionChangedDelegate DeviceSelectionChanged;

		/// <summary>
		/// True while InitDevice is swapping ItemsSource and restoring the selection, so the
		/// selection changes it causes are not reported as user choices.
		/// </summary>
		private bool _isInitFlag;

		public DeviceController()
        {
            InitializeComponent();
            InitDevice();
            NotificationCenter.DefaultCenter.AddObserver(this, "changed_device_info");
            NotificationCenter.DefaultCenter.AddObserver(this, "device_redraw");
        }
		
		// Device 목록은 최신 상태를 유지해야 하고, 선택된 Device는 유지 해야 한다.

		private void InitDevice()
        {
            _isInitFlag = true;

            // The selection has to be captured before ItemsSource is replaced, because the new
            // items are new objects and the old selection is lost.
            var selectedDevice = DeviceListBox.SelectedItem == null ? 
                null : ((DeviceListItem) DeviceListBox.SelectedItem).DeviceInfo;

            try
            {
                var deviceInfo = SharedData.Instance.DeviceInfoDataMap;
                // Takes the map's values by looking up each key; Sort then uses the element type's
                // own ordering.
                var deviceList = deviceInfo.Select(deviceInfoData => deviceInfo[deviceInfoData.Key]).ToList();
                deviceList.Sort();

                var itemList = deviceList.Select(device => new DeviceListItem
                {
                    DeviceName = device.DeviceName,
                    DeviceInfo = device
                }).ToList();

                DeviceListBox.ItemsSource = itemList;

                if (selectedDevice == null)
                {
                    // The flag is cleared before selecting the first item, so this fallback
                    // selection does raise DeviceSelectionChanged.
                    _isInitFlag = false;

                    DeviceListBox.SelectedIndex = 0;
                }
                else
                {
                    var key = selectedDevice.DeviceKey;

                    // The selection is restored by DeviceKey rather than by reference, because
                    // every DeviceListItem was just recreated.
                    foreach(var item in DeviceListBox.Items)
                    {
                        var listItem = (DeviceListItem) item;
                        var itemInfo = listItem.DeviceInfo;

                        if (key.Equals(itemInfo.DeviceKey))
                        {
                            DeviceListBox.SelectedItem = item;
                            break;
                        }
                    }

                    // The previously selected device is no longer in the list, so the first device
                    // is picked and reported to listeners.
                    if (DeviceListBox.SelectedItem == null)
                    {
                        _isInitFlag = false;

                        DeviceListBox.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
            }
            finally
            {
                // Resets the flag on every path, including when an exception was logged above.
                _isInitFlag = false;
            }
        }

		#endregion

		#region :: Device Selected Logic

		private void DeviceListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tracked on every selection change, including the ones raised during InitDevice,
            // because the tracking runs before the guards below.
            GoogleAnalytics.Instance.TrackEventAsync("device", "select");

            if (DeviceSelectionChanged == null)
                return;

            if (_isInitFlag) // InitDevice() 에서 SelectionChanged 가 발생해서 그때는 호출되지 않도록 함.
                return;

            var deviceListItem = (DeviceListItem) DeviceListBox.SelectedItem;

            LogUtil.Info(Logger, "Selected Device : {0}", deviceListItem.DeviceName);

            DeviceSelectionChanged(this, new DeviceSelectionChangedArgs(
                    (DeviceListItem) DeviceListBox.SelectedItem));
        }

	    /// <summary>
	    /// Reads the live ListBox selection and expects an item to be selected.
	    /// </summary>
	    public DeviceInfoData SelectedDevice
	    {
	        get { return ((DeviceListItem) DeviceListBox.SelectedItem).DeviceInfo; }
	    }

		#endregion

		#region :: Device Refresh

		private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GoogleAnalytics.Instance.TrackEventAsync("device", "refresh");
            RefreshDeviceInfo(true);
        }   

        /// <summary>
        /// The success toast appears only when showToast is true; the error toast is posted in
        /// either case.
        /// </summary>
        public void RefreshDeviceInfo(bool showToast)
        {
            // Runs on the dispatcher thread, because the worker is created and the list rebuilt
            // against UI elements.
            Dispatcher.Invoke(new Action(delegate
            {
                var bw = new LoadingBackgroundWorker(this);

                bw.DoWork += (sender, args) =>
                {
                    // Runs off the UI thread; an exception here shows up as e.Error in the
                    // completion handler.
                    CommonWork.RefreshDeviceInfos();
                };

                bw.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Error == null)
                    {
                        // Rebuilds the list from the refreshed shared data and keeps the previous
                        // selection when its key still exists.
                        InitDevice();
                        LogUtil.Info(Logger, "Refresh Devices");

                        if (showToast)
                        {
                            NotificationCenter.DefaultCenter.PostNotification(this, "toast_main",
                                Localize.s13_toast_refersh_device_list);
                        }
                    }
                    else
                    {
                        NotificationCenter.DefaultCenter.PostNotification(this, 
                            "toast_main", Localize.s13_error_refresh_device_list);
                    }
                };

                bw.RunLoadingWorkerAsync(null, Localize.s01_text_loading);
            }));
        }

		#endregion

        #region :: Device Change Notification

        public void OnNotificationReceived(string notificationName, object sender, object userData)
        {
            if (notificationName.Equals("changed_device_info"))
            {
                // Changes to device data trigger a full silent refresh, while a redraw only
                // rebuilds from the data already held.
                RefreshDeviceInfo(false);
            }
            else if(notificationName.Equals("device_redraw"))
            {
                InitDevice();
            }
        }

        #endregion
    }
}
