/*
 * Shows a file browser window for one device, titled with the device name and opened at a given
 * path, and records a screen view once loaded.
 */
using System.Windows;
using AppFramework.Utils;
using BelsaLor.Analytics;
using BelsaLor.Controls;
using BelsaLor.Enums;
using BelsaLor.Api.Was.Model;

namespace BelsaLor.Dlg.Search
{
    /// <summary>
    /// BrowserDlg.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class BrowserDlg : IndicatorWindow
    {
        public BrowserDlg()
        {
            InitializeComponent();
        }

        public void Browser(DeviceInfoData device, string path = null)
        {
            Title = device.DeviceName;

            // Google Drive paths are passed on unchanged, and for other devices the file name is
            // stripped so browsing starts in the containing folder.
            if (device.DeviceKind != DeviceKind.GoogleDrive)
            {
                path = FileUtil.GetPathWithoutFileName(path);
            }

            BrowserController.DeviceInfo = device;
            BrowserController.Browsing(path);
        }

        private void BrowserDlg_OnLoaded(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.TrackScreenAsync("kl_scr_file_explorer");
        }
    }
}
