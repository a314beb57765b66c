/*
 * Shows and edits the current device's indexing schedule through two pairs of radio buttons: one
 * picks when indexing may run (power connected or always), the other the time window (always or
 * evening to dawn). On each load the setting is read from the device's agent API on a background
 * thread and drawn into the radios. Checking a radio sends both current choices back, while
 * _eventFlag mutes the Checked handlers as code sets the radios, so a redraw never triggers
 * another save.
 */
using System;
using System.Reflection;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using AppFramework.Notification;
using BelsaLor.Api.Agent;
using BelsaLor.Api.Agent.Model;
using BelsaLor.Env;
using BelsaLor.Localization;
using BelsaLor.Utils;
using log4net;

namespace BelsaLor.Controls.Env.IndexingSetting
{
    public partial class IndexingSettingController
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The last setting the agent confirmed; the radios are redrawn from it, including rollback
        /// after a failed save.
        /// </summary>
        private IndexingMethodData _currentIndexingMethodData;
        private IndexingMethodData _newIndexingMethodData;
        /// <summary>
        /// False only while DoRefreshMethodData is setting radios.
        /// </summary>
        private bool _eventFlag = true;

        public IndexingSettingController()
        {
            InitializeComponent();
        }

        public void RefreshSetting()
        {
            IndicatorWindow.ShowLoadingIndicator(this, Localize.s01_text_loading);

            Observable.Start(() => new AgentApi(SharedData.Instance.GetCurrentDeviceInfoData()).GetIndexingMethod())
                      .ObserveOn(this)
                      .Subscribe(indexingMethod =>
                      {
                          IndicatorWindow.HideLoadingIndicator(this);
                          _currentIndexingMethodData = indexingMethod;
                          DoRefreshMethodData();
                      }, exception =>
                      {
                          LogUtil.Error(Logger, exception.Message, exception);
                          IndicatorWindow.HideLoadingIndicator(this);
                      });
        }

        /// <summary>
        /// With no setting loaded, all four radios are cleared; an enum value missing from a switch
        /// leaves that pair unchanged. The flag is restored on both exits.
        /// </summary>
        private void DoRefreshMethodData()
        {
            Console.WriteLine("DoRefreshMethodData()");
            _eventFlag = false;

            if (_currentIndexingMethodData == null)
            {
                RadioLaptopPower1.IsChecked = false;
                RadioLaptopPower2.IsChecked = false;
                RadioIndexingTime1.IsChecked = false;
                RadioIndexingTime2.IsChecked = false;
                _eventFlag = true;
                return;
            }

            switch (_currentIndexingMethodData.IndexingMethod)
            {
                case Enums.IndexingMethodType.PowerConn:
                    RadioLaptopPower1.IsChecked = true;
                    break;
                case Enums.IndexingMethodType.Always:
                    RadioLaptopPower2.IsChecked = true;
                    break;
            }

            switch (_currentIndexingMethodData.IndexingTime)
            {
                case Enums.IndexingTimeType.Always:
                    RadioIndexingTime1.IsChecked = true;
                    break;
                case Enums.IndexingTimeType.EveningDawn:
                    RadioIndexingTime2.IsChecked = true;
                    break;
            }

            _eventFlag = true;
        }

        /// <summary>
        /// Only the first radio of each pair is read: RadioLaptopPower1 checked means PowerConn,
        /// otherwise Always; RadioIndexingTime1 checked means Always, otherwise EveningDawn.
        /// </summary>
        public void SetIndexingMethod()
        {
            _newIndexingMethodData = new IndexingMethodData
                                         {
                                             IndexingMethod =
                                                 RadioLaptopPower1.IsChecked.Value
                                                     ? Enums.IndexingMethodType.PowerConn
                                                     : Enums.IndexingMethodType.Always,
                                             IndexingTime =
                                                 RadioIndexingTime1.IsChecked.Value
                                                     ? Enums.IndexingTimeType.Always
                                                     : Enums.IndexingTimeType.EveningDawn
                                         };

            Observable.Start(() =>
                             new AgentApi(SharedData.Instance.GetCurrentDeviceInfoData()).SetIndexingMethod(_newIndexingMethodData.IndexingMethod,_newIndexingMethodData.IndexingTime))
                      .ObserveOn(this)
                      .Subscribe(unit =>
                      {
                          IndicatorWindow.HideLoadingIndicator(this);
                          // The new setting becomes the confirmed one only after the agent accepts
                          // it.
                          _currentIndexingMethodData = _newIndexingMethodData;
                          DoRefreshMethodData();
                      }, exception =>
                      {
                          LogUtil.Error(Logger, exception.Message, exception);

                          // Redrawing from the unchanged confirmed setting reverts the radios: if
                          // PowerConn/Always was saved and the user checked RadioIndexingTime2,
                          // the failed send of PowerConn/EveningDawn re-checks RadioIndexingTime1.
                          DoRefreshMethodData();
                          NotificationCenter.DefaultCenter.PostNotification(this, "toast_env", Localize.s26_error_apply_failed);
                          IndicatorWindow.HideLoadingIndicator(this);
                      });
        }

        /// <summary>
        /// Checked fires only when a radio becomes checked, so each user click on an unchecked
        /// radio sends one save.
        /// </summary>
        private void RadioLaptopPower_OnChecked(object sender, RoutedEventArgs e)
        {
            if (!_eventFlag) return;
            SetIndexingMethod();
        }

        private void RadioIndexingTime_OnChecked(object sender, RoutedEventArgs e)
        {
            if (!_eventFlag) return;
            SetIndexingMethod();
        }

        private void Control_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The setting is fetched again on every Loaded event, so reopening the view shows the
            // agent's current values.
            RefreshSetting();
        }
    }
}
