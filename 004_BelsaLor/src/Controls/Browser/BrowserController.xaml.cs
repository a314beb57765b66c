/*
 * A WPF control that lists one remote directory of a device, lets the user move into folders or up
 * to the parent, and fetches files either to a temp folder to open them or to the download folder
 * to reveal them. Browsing runs the device browser off the UI thread with Observable.Start, brings
 * the resulting DirectoryInfoData back with ObserveOn and rebuilds the list through SetListItem.
 * Preview and download share one path: an age and expiry check, a DownloadBackgroundWorker made
 * for DeviceInfo, and a completion handler that sends cancel and error to HandlingDownloadResult
 * first. DeviceInfo should be set before any browse or download, since every factory and error
 * handler uses it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppFramework.Utils;
using KMSCC;
using BelsaLor.Api.Agent;
using BelsaLor.Api.Was.Model;
using BelsaLor.Dlg.Search;
using BelsaLor.Env;
using BelsaLor.Controls.Browser.Model;
using BelsaLor.Controls.Message;
using BelsaLor.Exceptions;
using BelsaLor.Exceptions.Download;
using BelsaLor.Localization;
using BelsaLor.Model;
using BelsaLor.Tasks.Download;
using BelsaLor.Tasks.Browser;
using BelsaLor.Utils;
using WpfBaseLibrary.Util;
using System.Reactive.Linq;

namespace BelsaLor.Controls.Browser
{
    /// <summary>
    /// BrowserController.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class BrowserController : UserControl
    {
        public DeviceInfoData DeviceInfo { get; set; }

        /// <summary>
        /// Changed only through SetListItem; its ParentPath is the target of the parent entry and
        /// its CurrentPath feeds FolderPath.
        /// </summary>
        public DirectoryInfoData DirectoryInfo { get; private set; }

        public static readonly DependencyProperty FolderPathProperty =
            DependencyProperty.Register("FolderPath", typeof(string), typeof(BrowserController), new FrameworkPropertyMetadata(String.Empty));

        public String FolderPath
        {
            // The registered default is an empty string, so before the first listing this returns
            // "" rather than a path.
            get { return GetValue(FolderPathProperty).ToString(); }
            set { SetValue(FolderPathProperty, value); }
        }

        public BrowserController()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clicking a file name starts a preview; any other entry is handed to the navigation
        /// overload.
        /// </summary>
        private void Title_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock == null) return;

            BrowserListItem browserItem = textBlock.DataContext as BrowserListItem;
            if (browserItem.ItemType == BrowserListItemType.File)
            {
                DoPreview(browserItem);
                return;
            }

            Browsing(browserItem);
        }

        private void BtnDownload_OnClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null) return;

            BrowserListItem browserItem = button.DataContext as BrowserListItem;
            DoDownload(browserItem);
        }

        /// <summary>
        /// Replaces the whole directory state and rebuilds the list from it.
        /// </summary>
        public void SetListItem(DirectoryInfoData info)
        {
            DirectoryInfo = info;
            InitListItem();
        }

        private void InitListItem()
        {
            FolderPath = DirectoryInfo.CurrentPath;
            List<BrowserListItem> itemList = new List<BrowserListItem>();
            // The parent link is added as the first entry only when there is a parent path, so a
            // root listing shows no way up.
            if (!string.IsNullOrEmpty(DirectoryInfo.ParentPath))
            {
                itemList.Add(new BrowserListItem(Localize.s33_link_parent_folder));
            }

            itemList.AddRange(DirectoryInfo.Items.Select(itemData => new BrowserListItem(itemData)).ToList());

            // A fresh list is assigned each time, so the view is replaced wholesale rather than
            // updated item by item.
            BrowserListBox.ItemsSource = itemList;
        }

        private void Browsing(BrowserListItem itemData)
        {
            // File entries match no case and do nothing here.
            switch (itemData.ItemType)
            {
                case BrowserListItemType.UpFolder:
                    Browsing(DirectoryInfo.ParentPath);
                    break;
                case BrowserListItemType.Directory:
                    Browsing(itemData.ItemData.Path);
                    break;
            }
        }

        /// <summary>
        /// A null path becomes "/", but an empty string is passed on unchanged: Browsing() asks for
        /// "/", while a refresh before any listing asks for "".
        /// </summary>
        public void Browsing(string path = null)
        {
            IndicatorWindow.ShowLoadingIndicator(this, Localize.s01_text_loading);

            // A new browser is created for each call; ObserveOn returns the result to this
            // control's thread, and both callbacks hide the indicator before acting.
            Observable.Start(() => BrowserWorker.BrowserFactory
                .CreateBrowser(DeviceInfo).Browsing(path ?? "/"))
                .ObserveOn(this).Subscribe(result =>
                {
                    IndicatorWindow.HideLoadingIndicator(this);
                    SetListItem(result);
                },
                exception =>
                {
                    IndicatorWindow.HideLoadingIndicator(this);
                    HandlingBrowsingResult(exception);
                });
        }

        private void DoPreview(BrowserListItem item)
        {
            try
            {
                // If this throws, no worker is created and the catch blocks below decide what the
                // user sees.
                CheckExpireForDownload(item.ItemData);

                DownloadBackgroundWorker downloader = DownloadBackgroundWorker.DownloaderFactory.CreateDownloadBackgroundWorker(DeviceInfo);
                downloader.RunWorkerCompleted += (sender, args) =>
                {
                    // A true result means cancel or error was already reported; otherwise Result
                    // holds the downloaded file's path, which the shell opens.
                    if (HandlingDownloadResult(args)) return;

                    Process.Start(Convert.ToString(args.Result));
                };

                // Previews go to the temp folder, while DoDownload uses the download folder; the
                // hosting window is cast to IndicatorWindow.
                downloader.RunDownloadAsync(new DownloadWorkInfoData(item.ItemData), EnvConfigUser.Instance.TempFolder, (IndicatorWindow)Window.GetWindow(this));
            }
            catch (DownloadException e)
            {
                HandlingDownloadException(e);
            }
            catch (Exception e)
            {
                MsgBox.Show(e.Message);
            }
        }

        private void DoDownload(BrowserListItem item)
        {
            try
            {
                CheckExpireForDownload(item.ItemData);

                DownloadBackgroundWorker downloader =
                    DownloadBackgroundWorker.DownloaderFactory.CreateDownloadBackgroundWorker(DeviceInfo);
                downloader.RunWorkerCompleted += (sender, args) =>
                {
                    if (HandlingDownloadResult(args)) return;

                    // After a completed download the containing folder is opened with the file
                    // selected.
                    FolderUtil.OpenFolderAndSelectFile(Convert.ToString(args.Result));
                };

                downloader.RunDownloadAsync(new DownloadWorkInfoData(item.ItemData), EnvConfigUser.Instance.DownloadFolder, (IndicatorWindow)Window.GetWindow(this));
            }
            catch (DownloadException e)
            {
                HandlingDownloadException(e);
            }
            catch (Exception e)
            {
                MsgBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Returns true when the caller must stop, after cancel or an error, and false only on a
        /// successful result.
        /// </summary>
        private bool HandlingDownloadResult(RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)  // 예외는 없었으나.. 스레드에 캔슬요청이 있었을 경우..
            {
                MsgBox.Show(Localize.s33_toast_download_canceled);
                return true;
            }

            if (e.Error == null) return false;

            // The third-party handler reports whether it dealt with the error; if not, a generic
            // download failure message is shown.
            if (!ThirdPartyApiExceptionHandler.Handling(this, DeviceInfo, e.Error))
                MsgBox.Show(Localize.s33_error_download_failed);

            return true;
        }

        private void HandlingBrowsingResult(Exception e)
        {
            // Errors are tried in order: the third-party handler, then a KMSException message from
            // AgentHelper, then a common error text.
            if (ThirdPartyApiExceptionHandler.Handling(this, DeviceInfo, e)) return;

            if (e is KMSException)
            {
                string errorMessage = AgentHelper.GetErrorMessage((KMSException)e);
                MsgBox.Show(errorMessage);
                return;
            }

            MsgBox.Show(Localize.s99_err_common);
        }

        /// <summary>
        /// Only these three exception types lead to an action; any other type produces no message
        /// here.
        /// </summary>
        private void HandlingDownloadException(Exception e)
        {
            if (e is EvernoteNotSupportPreviewException)
            {
                EvernoteNotSupportPreviewException exception = (EvernoteNotSupportPreviewException)e;
                string previewUrl = exception.PreviewUrl;
                WebUtil.OpenUrl(previewUrl);
                return;
            }

            if (e is LocalFileException)
            {
                LocalFileException exception = (LocalFileException)e;
                FileUtil.LocalFileOpen(exception.Path);
                return;
            }

            if (e is ExpirePremiumException)
            {
                WindowUtil.ShowDialog(new UpgradeSuggestionDlg(), Window.GetWindow(this));
                return;
            }
        }

        private void CheckExpireForDownload(DirectoryItemData item)
        {
            // Both conditions must hold: a file modified 100 days ago on an expired account
            // throws, while one modified 30 days ago, or any file on an active account, passes.
            if (item.ModifiedTime < DateTime.Now.AddMonths(-3) && SharedData.Instance.AccountInfoData.IsExpired)
                throw new ExpirePremiumException();
        }

        private void RefreshButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Reloads the path the list currently shows.
            Browsing(FolderPath);
        }
    }
}
