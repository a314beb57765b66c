namespace BelsaLor.Dlg.Environment
{
    using BelsaLor.Controls;

    /// <summary>
    /// The settings window: devices, indexing target, indexing status and setting, account and
    /// payment history, with the loading indicator over them.
    /// </summary>
    public partial class EnvironmentDlg : IndicatorWindow
    {
        public EnvironmentDlg()
        {
            InitializeComponent();
        }
    }
}
