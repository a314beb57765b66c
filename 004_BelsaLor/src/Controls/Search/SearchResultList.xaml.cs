/*
 * Shows one device's search results as a list and turns clicks on a row into preview, download or
 * browse actions. SetSearchResultData fills the list box and starts a background thumbnail fetch
 * for each image row, while SetDisconnect swaps the list for the disconnect layout. Each action
 * first runs guard checks (premium expiry, Evernote, local file) that redirect the flow by
 * throwing. It then either opens a browser dialog or starts a download worker whose completion is
 * screened by HandlingDownloadResult. Exceptions thrown by the guards become UI responses such as
 * opening a URL, opening a local file or showing an upgrade dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using BelsaLor.Api.Agent.Model;
using BelsaLor.Api.Was.Model;
using BelsaLor.Api.ThirdParty.Evernote;
using BelsaLor.Controls.Message;
using BelsaLor.Controls.Message.Model;
using BelsaLor.Controls.Search.Model;
using BelsaLor.Enums;
using BelsaLor.Env;
using BelsaLor.Exceptions.Download;
using BelsaLor.Localization;
using BelsaLor.Tasks.Download;
using BelsaLor.Tasks.Thumbnail;
using BelsaLor.Utils;
using KMSCC;
using BelsaLor.Dlg.Search;
using BelsaLor.Analytics;
using AppFramework.Utils;
using WpfBaseLibrary.Util;
using BelsaLor.Exceptions;
using ExpireException = BelsaLor.Exceptions.Download.ExpirePremiumException;

namespace BelsaLor.Controls.Search {
    /// <summary>
    /// SearchResultList.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SearchResultList : UserControl {
        /// <summary>
        /// Shared by all instances and used to log thumbnail errors, relay prompts and failures
        /// when launching downloaded files.
        /// </summary>
        protected static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region constructor
        public SearchResultList() {
            this.InitializeComponent();
        }
        #endregion

        #region public void SetSearchResultData()
        /// <summary>
        /// Replaces the whole list on each call rather than appending to it. Each row gets the
        /// highlight brush and keyword so matches can be marked, and image rows start their
        /// thumbnail fetch before the collection is bound.
        /// </summary>
        public void SetSearchResultData(DeviceInfoData device, SearchResultData searchResultData) {
            var itemList = new ObservableCollection<SearchResultListItem>();

            // FindResource throws if HighLightBrush cannot be resolved from this control's
            // resource lookup, so the brush must be defined in XAML or application resources.
            var highlightBrush = (Brush) FindResource("HighLightBrush");
            foreach (SearchResultItemData searchResultItem in searchResultData.Items) {
                var listItem = new SearchResultListItem(device, searchResultItem, highlightBrush, searchResultData.HighlightKeyword);
                itemList.Add(listItem);
                // Returns at once; the row's Thumb is set later on the UI thread when the
                // background fetch finishes.
                DoThumbnailDownload(device, listItem);
            }

            SearchResultListBox.ItemsSource = itemList;
            // Undoes an earlier SetDisconnect, since both methods toggle the same pair of
            // elements.
            DisconnectLayout.Visibility = Visibility.Collapsed;
            SearchResultListBox.Visibility = Visibility.Visible;

            // With zero results nothing is scrolled; otherwise the view is brought back to the
            // first row, as the list box may keep its previous scroll position.
            if (SearchResultListBox.Items.Count > 0) {
                SearchResultListBox.ScrollIntoView(SearchResultListBox.Items[0]);
            }
        }
        #endregion

        #region public void SetDisconnect()
        /// <summary>
        /// 접속불가일 때 호출
        /// </summary>
        public void SetDisconnect() {
            this.DisconnectLayout.Visibility = Visibility.Visible;
            this.SearchResultListBox.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region private void UIElement_OnMouseLeftButtonDown()
        /// <summary>
        /// The clicked TextBlock's DataContext is the bound SearchResultListItem, and a click on it
        /// opens a preview of that item.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var textBlock = sender as TextBlock;
            if (textBlock == null) return;

            var listItem = textBlock.DataContext as SearchResultListItem;

            GoogleAnalytics.Instance.TrackEventAsync("view", "open", null, 0);

            DoPreview(listItem);
        }
        #endregion

        #region private void BtnExplore_OnClick()
        private void BtnExplore_OnClick(object sender, RoutedEventArgs e) {
            var button = sender as Button;
            if (button == null) return;

            var listItem = button.DataContext as SearchResultListItem;

            GoogleAnalytics.Instance.TrackEventAsync("view", "explorer", null, 0);

            OpenExplore(listItem);
        }
        #endregion

        #region private void BtnDownload_OnClick()
        private void BtnDownload_OnClick(object sender, RoutedEventArgs e) {
            var button = sender as Button;
            if (button == null) return;
            var listItem = button.DataContext as SearchResultListItem;

            GoogleAnalytics.Instance.TrackEventAsync("view", "download", null, 0);

            DoDownload(listItem);
        }
        #endregion

        #region private void DoThumbnailDownload(DeviceInfoData device, SearchResultListItem listItem)
        /// <summary>
        /// listItem.BaseData.Url에서 썸네일을 다운로드 해온 다음 이미지 path를 view와 binding시킨다.
        /// </summary>
        /// <param name="listItem"></param>
        private void DoThumbnailDownload(DeviceInfoData device, SearchResultListItem listItem) {
            // Only non-attached images get thumbnails: a row with Type "image" and Attached true,
            // or a row of any other Type, returns here and keeps its default Thumb.
            if (!listItem.BaseData.Type.Equals("image") || listItem.BaseData.Attached) return;

            // The subject hands the background result to the UI thread, because ObserveOn(this)
            // schedules delivery on this control's dispatcher, where the bound Thumb property is
            // set.
            var thumbnailSubject = new Subject<KeyValuePair<SearchResultListItem, string>>();

            thumbnailSubject.ObserveOn(this).Subscribe(success => { success.Key.Thumb = success.Value; });

            // Observable.Start runs the downloader on a background scheduler so the UI thread is
            // not blocked, and emits the thumbnail file path once.
            var sequence = Observable.Start(() => {
                var thumbnailDownloader = ThumbnailDownloadWorker.ThumbnailDownloaderFactory.CreateThumbnailDownloader(device);
                return thumbnailDownloader.ExecuteDownload(listItem.BaseData);
            });

            // On failure the error is only logged, so the row stays without a thumbnail and the
            // user sees no message.
            sequence.Subscribe((string thumbnailFilePath) => { thumbnailSubject.OnNext(new KeyValuePair<SearchResultListItem, string>(listItem, thumbnailFilePath)); },
                exception => { LogUtil.Error(Logger, string.Format("Thumbnail Download Exception : {0}", exception.Message), exception); }
                );
        }
        #endregion

        #region private void DoPreview()
        /// <summary>
        /// The checks run in order (expiry, Evernote, then local file) and any of them may throw.
        /// Only when none throws is the file downloaded to the temp folder and opened with the
        /// shell.
        /// </summary>
        private void DoPreview(SearchResultListItem item) {
            try {
                CheckExpireForDownload(item.BaseData);

                // With isPreview true, every Evernote item throws, so Evernote content is always
                // previewed in the web browser instead of being downloaded.
                CheckEvernote(item.DeviceInfo, item.BaseData, true);

                // An item stored on this same device is opened in place rather than downloaded.
                CheckLocalFileOpen(item.DeviceInfo, item.BaseData);

                var backgroundWorker = DownloadBackgroundWorker.DownloaderFactory.CreateDownloadBackgroundWorker(item.DeviceInfo);

                // The worker raises this from its own thread, so the message box is shown through
                // the dispatcher, as in DoDownload.
                backgroundWorker.CheckRelayDownload += (sender, args) => {
                    LogUtil.Info(Logger, "CheckRelayDownload");

                    var title = Localize.s96_dialog_title_too_big;
                    var msg = Localize.s96_dialog_text_too_big;
                    var buttonList = new List<MsgBoxButtonData>();
                    buttonList.Add(new MsgBoxButtonData(Localize.s96_dialog_btn_download, MsgBoxButtonColor.Orange, MessageBoxResult.Yes));
                    buttonList.Add(new MsgBoxButtonData(Localize.s99_dialog_btn_cancel, MsgBoxButtonColor.Gray, MessageBoxResult.No));
                    var msgBoxResult = Dispatcher.Invoke(() => MsgBox.Show(title, msg, null, buttonList));
                    return msgBoxResult == MessageBoxResult.Yes;
                };

                // A true result means cancellation or failure has already been reported to the
                // user; otherwise args.Result holds the downloaded file path.
                backgroundWorker.RunWorkerCompleted += (sender, args) => {
                    if (HandlingDownloadResult(args, item)) return;

                    try {
                        // Process.Start on a file path opens it with its associated application; a
                        // failure here is only logged.
                        Process.Start(Convert.ToString(args.Result));
                    } catch (Exception e) {
                        LogUtil.Error(Logger, e.Message, e);
                    }
                };

                // Preview files go to the temp folder, whereas DoDownload uses the download
                // folder. The host window must be an IndicatorWindow, or the cast throws and the
                // generic catch below handles it.
                backgroundWorker.RunDownloadAsync(new DownloadWorkInfoData(item.BaseData), EnvConfigUser.Instance.TempFolder, (IndicatorWindow) Window.GetWindow(this));
            } catch (DownloadException ex) {
                HandlingDownloadException(ex);
            } catch (KMSException e) {
                AgentApiExceptionHandler.Handling(e, Localize.s33_error_download_failed);
            } catch (Exception e) {
                // Third-party errors that the handler recognises have already been shown by it;
                // any other error gets the generic error box.
                if (ThirdPartyApiExceptionHandler.Handling(this, item.DeviceInfo, e)) {
                    ;
                } else {
                    MsgBox.Show(Localize.s99_err_common);
                }
            }
        }
        #endregion

        #region private void DoDownload()
        /// <summary>
        /// Runs the same checks as DoPreview except the local-file check, so an item on this device
        /// is still downloaded. Without the preview flag, an Evernote item throws only when its
        /// Type is "note".
        /// </summary>
        private void DoDownload(SearchResultListItem item) {
            try {
                CheckExpireForDownload(item.BaseData);

                CheckEvernote(item.DeviceInfo, item.BaseData);

                var backgroundWorker = DownloadBackgroundWorker.DownloaderFactory.CreateDownloadBackgroundWorker(item.DeviceInfo);
                // Raised on the worker's thread. The prompt is marshalled to the UI thread and
                // returns true only when the user picks the download button.
                backgroundWorker.CheckRelayDownload += (sender, args) => {
                    return Dispatcher.Invoke(() => {
                        var title = Localize.s96_dialog_title_too_big;
                        var msg = Localize.s96_dialog_text_too_big;
                        var buttonList = new List<MsgBoxButtonData>();
                        buttonList.Add(new MsgBoxButtonData(Localize.s96_dialog_btn_download, MsgBoxButtonColor.Orange, MessageBoxResult.Yes));
                        buttonList.Add(new MsgBoxButtonData(Localize.s99_dialog_btn_cancel, MsgBoxButtonColor.Gray, MessageBoxResult.No));
                        var msgBoxResult = MsgBox.Show(title, msg, null, buttonList);
                        return msgBoxResult == MessageBoxResult.Yes;
                    });
                };
                // Downloads are saved into the user's configured download folder.
                backgroundWorker.RunDownloadAsync(new DownloadWorkInfoData(item.BaseData), EnvConfigUser.Instance.DownloadFolder, (IndicatorWindow) Window.GetWindow(this));

                backgroundWorker.RunWorkerCompleted += (sender, args) => {
                    if (HandlingDownloadResult(args, item)) return;
                    
                    // On success the containing folder is opened with the downloaded file
                    // selected, instead of opening the file itself.
                    FolderUtil.OpenFolderAndSelectFile(Convert.ToString(args.Result));
                };
            } catch (DownloadException ex) {
                HandlingDownloadException(ex);
            } catch (KMSException e) {
                // Unlike DoPreview, an agent API failure here is reported with the common error
                // text.
                AgentApiExceptionHandler.Handling(e, Localize.s99_err_common);
            } catch (Exception e) {
                if (ThirdPartyApiExceptionHandler.Handling(this, item.DeviceInfo, e)) {
                    ;
                } else {
                    MsgBox.Show(Localize.s99_err_common);
                }
            }
        }
        #endregion

        #region private void OpenExplore(SearchResultListItem item)
        /// <summary>
        /// Opens the item's URL in a separate browser dialog. Unlike downloads, an expired account
        /// blocks browsing regardless of the item's age.
        /// </summary>
        private void OpenExplore(SearchResultListItem item) {
            try {
                CheckExpireForBrowsing();

                CheckLocalFileOpen(item.DeviceInfo, item.BaseData);

                var browser = new BrowserDlg();
                browser.Show();
                browser.Browser(item.DeviceInfo, item.BaseData.Url);
            } catch (LocalFileException ex) {
                // A file on this device is shown selected in its folder instead of being browsed.
                FolderUtil.OpenFolderAndSelectFile(ex.Path);
            } catch (ExpireException) {
                // The upgrade text is built from two localized lines, and the second is formatted
                // with the number 3.
                var sb = new StringBuilder();
                sb.Append(Localize.s19_dialog_text_premium_upgrade_01 + "\n");
                sb.Append(string.Format(Localize.s19_dialog_text_premium_upgrade_02, 3));

                WindowUtil.ShowDialog(new UpgradeSuggestionDlg {Description = sb.ToString()}, Window.GetWindow(this));
            } catch (Exception) {
                MsgBox.Show(Localize.s99_err_common);
            }
        }
        #endregion

        #region private bool HandlingDownloadResult(RunWorkerCompletedEventArgs e, SearchResultListItem item)
        /// <summary>
        /// 다운로드 스레드가 종료 되었을 때 호출되는 핸들러
        /// </summary>
        /// <param name="e"></param>
        /// <param name="item"></param>
        private bool HandlingDownloadResult(RunWorkerCompletedEventArgs e, SearchResultListItem item) {
            // Returns true when the outcome has been fully reported and the caller must stop. It
            // returns false only when there is neither cancellation nor error, so args.Result can
            // be used.
            if (e.Cancelled) {
                MsgBox.Show(Localize.s33_toast_download_canceled);
                return true;
            }

            if (e.Error != null) {
                // Agent API errors go to their own handler together with the download-failed text.
                if (e.Error is KMSException) {
                    var exception = (KMSException) e.Error;
                    AgentApiExceptionHandler.Handling(exception, Localize.s33_error_download_failed);
                    return true;
                } else {
                    if (ThirdPartyApiExceptionHandler.Handling(this, item.DeviceInfo, e.Error)) {
                        ; // nothing to do. as already handling exception in ThirdPartyApiExceptionHandler.Handling()
                    } else {
                        MsgBox.Show(Localize.s33_error_download_failed);
                    }
                    return true;
                }
            } else {
                return false;
            }
        }
        #endregion

        #region HandlingDownloadException(Exception e)
        /// <summary>
        /// Maps each known guard exception to its action. An exception of any other type matches no
        /// branch, and nothing is shown.
        /// </summary>
        private void HandlingDownloadException(Exception e) {
            if (e is EvernoteNotSupportPreviewException) {
                var notSupportPreviewException = (EvernoteNotSupportPreviewException) e;
                var previewUrl = notSupportPreviewException.PreviewUrl;
                // Evernote content is opened in the web browser at the note URL computed by
                // CheckEvernote.
                WebUtil.OpenUrl(previewUrl);
            } else if (e is LocalFileException) {
                var localFileException = (LocalFileException) e;
                // Opens the local file directly, whereas OpenExplore shows it selected in its
                // folder.
                FileUtil.LocalFileOpen(localFileException.Path);
            } else if (e is ExpireException) {
                WindowUtil.ShowDialog(new UpgradeSuggestionDlg(), Window.GetWindow(this));
            }
        }
        #endregion

        #region CheckExpireForDownload(SearchResultItemData item)
        /// <summary>
        /// Blocks only items last modified more than three months ago, and only on an expired
        /// account. On an expired account, an item modified four months ago throws and one modified
        /// last month passes; a non-expired account passes every item.
        /// </summary>
        private void CheckExpireForDownload(SearchResultItemData item) {
            if (item.ModifyTime < DateTime.Now.AddMonths(-3) && SharedData.Instance.AccountInfoData.IsExpired) {
                throw new ExpireException();
            }
        }
        #endregion

        #region CheckExpireForBrowsing()
        private void CheckExpireForBrowsing() {
            // Browsing has no age exemption, so any expired account throws here.
            if (SharedData.Instance.AccountInfoData.IsExpired) {
                throw new ExpireException();
            }
        }
        #endregion

        #region CheckEvernote(DeviceInfoData device, SearchResultItemData item)
        /// <summary>
        /// Signals Evernote handling by throwing, with the note URL already computed; non-Evernote
        /// devices return at once. For a preview, a note throws with its own Url and any other item
        /// throws with its NoteUrl. For a download, only notes throw and other types continue to
        /// the normal download.
        /// </summary>
        private void CheckEvernote(DeviceInfoData device, SearchResultItemData item, bool isPreview = false) {
            if (device.DeviceKind != DeviceKind.Evernote) {
                return;
            }

            if (isPreview) {
                if (item.Type.Equals("note")) {
                    throw new EvernoteNotSupportPreviewException(new EvernoteApi(device.AuthKey).GetNoteUrl(item.Url));
                } else {
                    throw new EvernoteNotSupportPreviewException(new EvernoteApi(device.AuthKey).GetNoteUrl(item.NoteUrl));
                }
            }

            if (!item.Type.Equals("note")) {
                return;
            }

            throw new EvernoteNotSupportPreviewException(new EvernoteApi(device.AuthKey).GetNoteUrl(item.Url));
        }
        #endregion

        #region CheckLocalFileOpen(DeviceInfoData device, SearchResultItemData item)
        /// <summary>
        /// 로컬 파일 오픈을 확인
        /// </summary>
        /// <param name="device"></param>
        /// <param name="item"></param>
        /// <exception cref="LocalFileException"></exception>
        private void CheckLocalFileOpen(DeviceInfoData device, SearchResultItemData item) {
            // Matches only when the item's device key equals the current device key. Mail items
            // and attachments are excluded and go through the normal download; for the rest, the
            // exception carries Url as the local path.
            if (device.DeviceKey.Equals(SharedData.Instance.CurrentDeviceKey) && item.Type != "mail" && ! item.Attached) {
                throw new LocalFileException(item.Url);
            }
        }
        #endregion
    }
}
