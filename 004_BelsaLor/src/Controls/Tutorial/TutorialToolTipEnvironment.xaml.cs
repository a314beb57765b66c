using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelsaLor.Env;
using BelsaLor.Localization;

namespace BelsaLor.Controls.Tutorial
{
    /// <summary>
    /// A first-run tip; a click hides it for good.
    /// </summary>
    public partial class TutorialToolTipEnvironment : UserControl
    {
        public TutorialToolTipEnvironment()
        {
            InitializeComponent();
            TipText.Text = Localize.s09_tip_settings;
        }

        private void TutorialToolTip_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            SharedData.Instance.AppSetting.IsShowEnvironmentTutorial = false;
            SharedData.Instance.AppSetting.Save();
        }
    }
}
