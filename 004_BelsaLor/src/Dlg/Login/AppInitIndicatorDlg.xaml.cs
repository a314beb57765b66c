namespace BelsaLor.Dlg.Login
{
    using System;
    using System.Reactive.Linq;
    using System.Windows;

    using BelsaLor.Controls.Login;
    using BelsaLor.Controls.Message;
    using BelsaLor.Localization;
    using BelsaLor.Work;

    /// <summary>
    /// Loads the account and its devices, offers to free a place when the account holds as many
    /// computers as it may and to index this PC when it is not yet one of them, then opens the main
    /// window.
    /// </summary>
    public partial class AppInitIndicatorDlg : Window
    {
        public AppInitIndicatorDlg()
        {
            InitializeComponent();
        }

        private void AppInitIndicatorDlg_OnLoaded(object sender, RoutedEventArgs e)
        {
            Observable.Start(() =>
                {
                    CommonWork.RefreshAccountInfo();
                    CommonWork.RefreshDeviceInfos();
                })
                .ObserveOn(this)
                .Subscribe(unit => ShowNext(), exception =>
                {
                    MsgBox.Show(Localize.was_error_connectfail);
                    Close();
                });
        }

        private void ShowNext()
        {
            switch (CommonWork.GetStartStep())
            {
                case CommonWork.StartStep.LimitDevice:
                    var limit = new LimitDeviceView();
                    limit.DeleteConfirm += (sender, args) => ShowNext();
                    ViewHost.Content = limit;
                    break;
                case CommonWork.StartStep.Indexing:
                    var indexing = new IndexingControl();
                    indexing.Ok += (sender, args) => Observable.Start(CommonWork.RegistCurrentDevice).ObserveOn(this)
                        .Subscribe(unit => OpenMainWindow(), exception => MsgBox.Show(exception.Message));
                    ViewHost.Content = indexing;
                    break;
                default:
                    OpenMainWindow();
                    break;
            }
        }

        private void OpenMainWindow()
        {
            var main = new MainWindow();
            Application.Current.MainWindow = main;
            main.Show();
            Close();
        }
    }
}
