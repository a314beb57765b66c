/*
 * Lists the indexing state of each target on the current device and lets the user reset that
 * device's indexing. Each agent call uses a new AgentApi for the current device and runs on a
 * background thread through Observable.Start. ObserveOnDispatcher brings the result back to the UI
 * thread, where the loading indicator is hidden and the list box is rebound. A refresh runs on the
 * refresh button, after a successful reset, and on every Loaded event except the first. Each
 * status record becomes an IndexingStatusItem with display strings, a colored status run and a
 * flag that allows reset only for file targets.
 */
using System;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using BelsaLor.Annotations;
using BelsaLor.Api.Agent;
using BelsaLor.Api.Agent.Model;
using BelsaLor.Controls;
using BelsaLor.Controls.Env.IndexingStatus.Model;
using BelsaLor.Controls.Message;
using BelsaLor.Controls.Message.Model;
using BelsaLor.Env;
using BelsaLor.Localization;
using BelsaLor.Utils;


namespace BelsaLor.Controls.Env.IndexingStatus
{
    public partial class IndexingStatusController : UserControl
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Blue marks the in-progress and waiting states in the status column, and red marks
        /// expired ones.
        /// </summary>
        private readonly Color _colorBlue = Color.FromRgb(22, 109, 189);
        private readonly Color _colorRed = Color.FromRgb(255, 78, 0);
        /// <summary>
        /// Set false by the refresh button and set back to true once a refresh succeeds.
        /// </summary>
        private bool _silentRefresh = true;
        private bool _isFirst = true;

        public IndexingStatusController()
        {
            InitializeComponent();
        }

        private void IndexingStatusController_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The first Loaded event is skipped, so the agent is not queried then; every later
            // Loaded refreshes with the indicator shown.
            if (_isFirst)
            {
                _isFirst = false;
                return;
            }

            DoRefreshIndexingStatus(true);
        }

        /*
         * Refresh 버튼 액션
         */
        private void ButtonRefresh_OnClick(object sender, RoutedEventArgs e)
        {
            _silentRefresh = false;
            DoRefreshIndexingStatus(true);
        }

        /**
         * 초기화 버튼 액션
         */
        private void ButtonInit_OnClick(object sender, RoutedEventArgs e)
        {
            DoInit();
        }

        private void DoInit()
        {
            var deviceName = SharedData.Instance.GetCurrentDeviceInfoData().DeviceName;

            var text1 = string.Format(Localize.s25_dialog_text_initialize_00, deviceName);
            var text2 = string.Format(Localize.s25_dialog_text_initialize_01, deviceName);
            var result = MsgBox.Show(
                Localize.s25_dialog_title_initialize,
                text1,
                text2,
                new List<MsgBoxButtonData>
                {
                    new MsgBoxButtonData(Localize.s25_dialog_btn_initialize, MsgBoxButtonColor.Orange, MessageBoxResult.Yes),
                    new MsgBoxButtonData(Localize.s99_btn_cancel, MsgBoxButtonColor.Gray, MessageBoxResult.Cancel)
                });

            // Only the orange Initialize button returns Yes; Cancel or closing the box stops here
            // before any agent call.
            if (result != MessageBoxResult.Yes)
                return;

            IndicatorWindow.ShowLoadingIndicator(this, Localize.s01_text_loading);

            // The reset call blocks, so it runs off the UI thread. The Unit value handed to the
            // success handler carries nothing and is ignored.
            Observable.Start(() =>
            {
                var agent = new AgentApi(SharedData.Instance.GetCurrentDeviceInfoData());
                agent.SetInitializeIndexing();
            })
                .ObserveOnDispatcher()
                .Subscribe(statusList =>
                {
                    IndicatorWindow.HideLoadingIndicator(this);
                    // The list is read again after a reset so the new state is shown.
                    DoRefreshIndexingStatus(true);
                }, exception =>
                {
                    IndicatorWindow.HideLoadingIndicator(this);

                    // Agent errors get a localized message from AgentHelper. Any other exception
                    // is logged with its own message, and the user sees the common error text.
                    if (exception is KMSCC.KMSException)
                    {
                        var msg = AgentHelper.GetErrorMessage(exception as KMSCC.KMSException);
                        LogUtil.Error(Logger, msg, exception);
                        MsgBox.Show(msg);
                    }
                    else
                    {
                        LogUtil.Error(Logger, exception.Message, exception);
                        MsgBox.Show(Localize.s99_err_common);
                    }
                });
        }

        /*
         * 색인 현황 리프레시 액션
         */
        private void DoRefreshIndexingStatus(bool showLoading)
        {
            if (showLoading)
                IndicatorWindow.ShowLoadingIndicator(this, Localize.s01_text_loading);

            Observable.Start(() =>
            {
                var agent = new AgentApi(SharedData.Instance.GetCurrentDeviceInfoData());
                return agent.GetIndexingStatus();
            })
                .ObserveOnDispatcher()
                .Subscribe(statusList =>
                {
                    //
                    // Stop indicator
                    //
                    IndicatorWindow.HideLoadingIndicator(this);

                    //
                    // 색인 Refresh
                    //
                    InitIndexingStatus(statusList);

                    if (!_silentRefresh)
                        _silentRefresh = true;
                }, exception =>
                {
                    // A failed refresh only logs and empties the list, with no dialog for the
                    // user.
                    LogUtil.Error(Logger, exception.Message, exception);
                    IndexingStatusListBox.ItemsSource = null;

                    IndicatorWindow.HideLoadingIndicator(this);
                });
        }

        /*
         * 색인 상태 초기화
         */
        private void InitIndexingStatus([NotNull] IEnumerable<DeviceIndexingStatusData> statusList)
        {
            // Mail targets get "(OutLook)" after their name. A last-indexing time equal to the
            // Unix epoch after conversion to UTC shows as "-", and other times keep their stored
            // value in year.month.day 24-hour form. A zero count is written as "0" because the
            // "#,###" format yields an empty string for zero, while 1234567 becomes "1,234,567"
            // with the culture's group separator. ToList enumerates once, so the debug log and the
            // list box share the same items.
            var itemlist = statusList.Select(indexingStatusData => new IndexingStatusItem
            {
                DeviceName =
                    indexingStatusData.Target == "mail"
                        ? string.Format("{0}({1})", indexingStatusData.TargetName, "OutLook")
                        : indexingStatusData.TargetName,
                DeviceStatus = GetStatusString(indexingStatusData),
                DeviceLatestIndexingTime =
                    indexingStatusData.LastIndexingTime.ToUniversalTime().Ticks == new DateTime(1970, 1, 1).Ticks
                        ? "-"
                        : indexingStatusData.LastIndexingTime.ToString("yyyy.MM.dd HH:mm:ss"),
                DeviceIndexingPeriod = GetBulkReportPeriodString(indexingStatusData),
                IsEnableInit = indexingStatusData.Target.Equals("file"),
                IndexingCount = indexingStatusData.EntryCount == 0? "0" : string.Format("{0:#,###}", indexingStatusData.EntryCount)
            }).ToList();

            foreach (var item in itemlist)
            {
                LogUtil.Debug(Logger, string.Format("{0},{1},{2}",
                    item.DeviceName,
                    item.DeviceStatus,
                    item.IndexingCount));
            }

            IndexingStatusListBox.ItemsSource = itemlist;
        }

        /*
         * 상태 정보 문자열 반환
         */
        private List<Inline> GetStatusString(DeviceIndexingStatusData status)
        {
            var list = new List<Inline>();

            // Each case adds a single Run, so a status not listed here yields an empty list and a
            // blank status cell.
            switch (status.Status)
            {
                case BelsaLor.Enums.IndexingStatus.Done:
                    list.Add(new Run(Localize.s25_text_complete));
                    break;
                case BelsaLor.Enums.IndexingStatus.Expired:
                    list.Add(new Run(Localize.s25_text_expired) { Foreground = new SolidColorBrush(_colorRed) });
                    break;
                case BelsaLor.Enums.IndexingStatus.Indexing:
                    try
                    {
                        int procs;
                        // With either count at zero the percentage is 0 and no division happens.
                        // Otherwise 1 of 8 gives 12.5, which Convert.ToInt32 rounds half to even,
                        // to 12.
                        if (status.ProcCount == 0 || status.TotalCount == 0)
                            procs = 0;
                        else
                            procs = Convert.ToInt32(((double)status.ProcCount / status.TotalCount) * 100);

                        var str = string.Format("{0}({1}%)", Localize.s25_text_indexing, procs);
                        list.Add(new Run(str) { Foreground = new SolidColorBrush(_colorBlue) });
                    }
                    catch
                    {
                        // If the conversion throws, the indexing label is shown without a
                        // percentage.
                        list.Add(new Run(Localize.s25_text_indexing) { Foreground = new SolidColorBrush(_colorBlue) });
                    }
                    break;
                case BelsaLor.Enums.IndexingStatus.Ready:
                    list.Add(new Run(Localize.s25_text_waiting) { Foreground = new SolidColorBrush(_colorBlue) });
                    break;
            }

            return list;
        }

        /*
         * 일정 문자열 반환
         */
        private string GetBulkReportPeriodString(DeviceIndexingStatusData status)
        {
            // 86400 seconds is one day. Shorter periods are shown as minutes after the latest
            // indexing, and 0 means updates only happen manually.
            if (status.BulkRepeatPeriod < 86400)
            {
                if (status.BulkRepeatPeriod == 0)
                    return Localize.s25_text_time_update_manual;

                // A period of 1800 seconds gives 30. A period of 90 seconds is 1.5 minutes, which
                // rounds to 2.
                return string.Format("{0} + {1}{2}",
                    Localize.s25_text_time_latest,
                    Convert.ToInt32(TimeSpan.FromSeconds(status.BulkRepeatPeriod).TotalMinutes),
                    Localize.s25_text_time_min);
            }
            else
            {
                // A period of a day or more shows only the daily start time. BulkStartTime counts
                // seconds after midnight, so 5400 shows as 01 : 30 on a 12-hour clock with the
                // culture's AM designator.
                return string.Format("{0} {1}",
                    Localize.s25_text_time_every,
                    DateTime.Today.AddSeconds(status.BulkStartTime).ToString("hh : mm tt"));
            }
        }
    }
}
