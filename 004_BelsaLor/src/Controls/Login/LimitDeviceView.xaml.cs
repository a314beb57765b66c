/*
 * Lets the user remove every registered device from this view and then tells listeners. After a
 * Yes confirmation, it removes each device in the shared host device list on a background thread
 * and refreshes the device info. Back on the UI thread, it restores the cursor and raises
 * DeleteConfirm, the same event the confirm button raises. A failure restores the cursor, logs the
 * error and shows its message.
 */
using log4net;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelsaLor.Analytics;
using BelsaLor.Controls.Message;
using BelsaLor.Enums;
using BelsaLor.Localization;
using BelsaLor.Work;
using WpfBaseLibrary.Util;

namespace BelsaLor.Controls.Login
{
    public partial class LimitDeviceView
    {
        /// <summary>
        /// One logger per declaring type, shared by all instances and used by the delete-all error
        /// path.
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public delegate void DeleteConfirmDelegate(object sender, EventArgs e);

        /// <summary>
        /// Raised with this view as sender, both by the confirm button and after a successful
        /// delete-all.
        /// </summary>
        public event DeleteConfirmDelegate DeleteConfirm;

        public LimitDeviceView()
        {
            InitializeComponent();
        }

        private void BtnDeleteConfirm_OnClick(object sender, RoutedEventArgs e)
        {
            // With no subscribers the click does nothing, since invoking a null event would throw
            // NullReferenceException.
            if (DeleteConfirm == null)
            {
                return;
            }

            DeleteConfirm(this, new EventArgs());
        }

        private void DeleteAllButtonClick(object sender, MouseButtonEventArgs e)
        {
            // Only an explicit Yes continues, so No or closing the box leaves every device in
            // place.
            var result = MsgBox.Show(Localize.s07_dialog_title_delete_all_computers, Localize.s07_dialog_text_delete_all_computers, MessageBoxButton.YesNo);
            if (result != MessageBoxResult.Yes)
                return;

            // The wait cursor stays until either the success or the error callback resets it.
            Cursor = Cursors.Wait;
            // The removals run off the UI thread, and ObserveOn(this) moves both callbacks back to
            // this control's dispatcher because they touch Cursor and raise events.
            Observable.Start(() =>
            {
                var tmpList = BelsaLor.Env.SharedData.Instance.GetHostDeviceInfoDataList();
                foreach (var item in tmpList)
                {
                    // Removals run one after another; a throw stops the loop and skips the
                    // refresh, while earlier removals stay done.
                    Api.Was.WasApi.Instance.DeviceRemove(item.DeviceKey);
                }

                CommonWork.RefreshDeviceInfos();

            }).ObserveOn(this).Subscribe(
                x =>
                {
                    Cursor = Cursors.Arrow;
                    // Reuses the button handler so subscribers treat delete-all like a confirm
                    // click.
                    BtnDeleteConfirm_OnClick(this, null);
                },
                exception =>
                {
                    Cursor = Cursors.Arrow;
                    Utils.LogUtil.Error(Logger, exception.Message, exception);
                    MsgBox.Show(exception.Message);
                });
        }

        private void LimitDeviceView_OnLoaded(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.TrackScreenAsync("kl_scr_upto_2computers");
        }
    }
}
