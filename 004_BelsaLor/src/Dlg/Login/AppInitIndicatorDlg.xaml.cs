namespace BelsaLor.Dlg.Login
{
    using System;
    using System.IO;
    using System.Reactive.Linq;
    using System.Windows;

    using BelsaLor.Api.Was;
    using BelsaLor.Controls.Login;
    using BelsaLor.Controls.Message;
    using BelsaLor.Env;
    using BelsaLor.Exceptions;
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
                    if ((exception as WasApiException)?.ErrorCode == 1202)
                    {
                        // The WAS no longer knows the stored session: drop it and sign in again.
                        MsgBox.ShowWasError(exception);
                        File.Delete(EnvConfigCommon.Instance.CommonEnvFolder + @"\session.apikey");
                        SharedData.Instance.ApiKey = WasApi.Instance.ApiKey = null;
                        new LoginDlg().Show();
                    }
                    else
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
                    limit.DeleteConfirm += (sender, args) => Observable.Start(CommonWork.RefreshDeviceInfos).ObserveOn(this)
                        .Subscribe(unit => ShowNext(), exception => MsgBox.ShowWasError(exception));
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
