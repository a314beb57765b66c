/*
 * Main window code-behind that binds keyboard shortcuts to static routed commands and turns each
 * executed command into a named notification on NotificationCenter.DefaultCenter, so other parts
 * react without referencing the window. On load it shows tutorial tooltips and a test marker based
 * on shared settings, and logs a screen view. Closing asks for confirmation through MsgBox, and
 * the window stays open unless the close button is chosen.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AppFramework.Notification;
using BelsaLor.Analytics;
using BelsaLor.Controls.Loading;
using BelsaLor.Controls.Message;
using BelsaLor.Controls.Message.Model;
using BelsaLor.Env;
using BelsaLor.Localization;

namespace BelsaLor {
    /// <summary>
    ///   MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow {
        #region Static Field
        /// <summary>Search Box Focus - F2 </summary>
        public static RoutedCommand SearchBoxFocusCommand = new RoutedCommand();

        /// <summary>Prev Page</summary>
        public static RoutedCommand PrevPageCommand = new RoutedCommand();

        /// <summary>Next Page</summary>
        public static RoutedCommand NextPageCommand = new RoutedCommand();

        /// <summary>Prev Block</summary>
        public static RoutedCommand PrevBlockCommand = new RoutedCommand();

        /// <summary>Next Block</summary>
        public static RoutedCommand NextBlockCommand = new RoutedCommand();

        /// <summary>First Page</summary>
        public static RoutedCommand FirstPageCommand = new RoutedCommand();

        /// <summary>Last Page</summary>
        public static RoutedCommand LastPageCommand = new RoutedCommand();
        #endregion

        #region Constructor
        public MainWindow() {
            InitializeComponent();

            // Gestures are added after InitializeComponent. The commands are static, so every
            // MainWindow constructed adds one more copy of each gesture to the shared commands.
            InitCommand();
        }
        #endregion

        #region Private Method
        private void InitCommand() {
            SearchBoxFocusCommand.InputGestures.Add(new KeyGesture(Key.F2, ModifierKeys.None, "SearchBoxFocus"));
            // Alt with the arrow keys moves one page, Control moves one block, and Shift goes to
            // the first or last page.
            PrevPageCommand.InputGestures.Add(new KeyGesture(Key.Left, ModifierKeys.Alt, "PrevPage"));
            NextPageCommand.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Alt, "NextPage"));
            PrevBlockCommand.InputGestures.Add(new KeyGesture(Key.Left, ModifierKeys.Control, "PrevBlock"));
            NextBlockCommand.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Control, "NextBlock"));
            FirstPageCommand.InputGestures.Add(new KeyGesture(Key.Left, ModifierKeys.Shift, "FirstPage"));
            LastPageCommand.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Shift, "LastPage"));
        }
        #endregion

        #region Event
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e){
            // Visibility is set once on load from the saved settings; Collapsed also frees the
            // layout space.
            TutorialToolTipSearchBox.Visibility = SharedData.Instance.AppSetting.IsShowSearchBoxTutorial ? Visibility.Visible : Visibility.Collapsed;
            TutorialToolTipEnvironment.Visibility = SharedData.Instance.AppSetting.IsShowEnvironmentTutorial ? Visibility.Visible : Visibility.Collapsed;
            TestMode.Visibility = EnvServer.Instance.IsTest ? Visibility.Visible : Visibility.Collapsed;
            // The returned task is not awaited, so loading does not wait for tracking to finish.
            GoogleAnalytics.Instance.TrackScreenAsync("kl_scr_main");
        }

        private void CommandBinding_SearchBoxFocus(object sender, ExecutedRoutedEventArgs e) {
            // Each command handler only posts a notification with this window as sender and no
            // extra data; focus and paging happen in whatever observes that name.
            NotificationCenter.DefaultCenter.PostNotification(this, "command_searchbox_focus", null);
        }

        private void CommandBinding_PrevPage(object sender, ExecutedRoutedEventArgs e) {
            NotificationCenter.DefaultCenter.PostNotification(this, "command_prev_page", null);
        }

        private void CommandBinding_NextPage(object sender, ExecutedRoutedEventArgs e) {
            NotificationCenter.DefaultCenter.PostNotification(this, "command_next_page", null);
        }

        private void CommandBinding_PrevBlock(object sender, ExecutedRoutedEventArgs e) {
            NotificationCenter.DefaultCenter.PostNotification(this, "command_prev_block", null);
        }

        private void CommandBinding_NextBlock(object sender, ExecutedRoutedEventArgs e) {
            NotificationCenter.DefaultCenter.PostNotification(this, "command_next_block", null);
        }

        private void CommandBinding_FirstPage(object sender, ExecutedRoutedEventArgs e) {
            NotificationCenter.DefaultCenter.PostNotification(this, "command_first_page", null);
        }

        private void CommandBinding_LastPage(object sender, ExecutedRoutedEventArgs e) {
            NotificationCenter.DefaultCenter.PostNotification(this, "command_last_page", null);
        }

        private void MainWindow_OnClosing(object sender, CancelEventArgs e) {
            string title = Localize.s93_dialog_title_close;
            string text = Localize.s93_dialog_text_close;
            var buttons = new List<MsgBoxButtonData>();
            // Close maps to Yes and Cancel maps to No; only Yes is tested below.
            buttons.Add(new MsgBoxButtonData(Localize.s93_dialog_btn_close, MsgBoxButtonColor.Orange, MessageBoxResult.Yes));
            buttons.Add(new MsgBoxButtonData(Localize.s99_dialog_btn_cancel, MsgBoxButtonColor.Gray, MessageBoxResult.No));
            var result = MsgBox.Show(title, text, null, buttons);

            // Any result other than Yes, such as No, sets Cancel, which keeps the window open.
            if (result != MessageBoxResult.Yes) {
                e.Cancel = true;
            }
        }
        #endregion
    }
}
