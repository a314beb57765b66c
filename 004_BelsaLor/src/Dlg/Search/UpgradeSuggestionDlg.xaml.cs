/*
 * Shows the reason text set through Description, and the upgrade button opens the premium payment
 * dialog over this dialog's owner.
 */
namespace BelsaLor.Dlg.Search
{
    using System.Windows;

    using BelsaLor.Dlg.Environment;

    using WpfBaseLibrary.Util;

    /// <summary>
    /// Tells why a function needs premium and offers the upgrade.
    /// </summary>
    public partial class UpgradeSuggestionDlg : Window
    {
        public UpgradeSuggestionDlg()
        {
            InitializeComponent();
        }

        public string Description
        {
            get => DescriptionText.Text;
            set => DescriptionText.Text = value;
        }

        private void UpgradeButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Set first so the caller sees true; on a window shown with ShowDialog, setting it
            // also closes that window.
            DialogResult = true;
            new PremiumPaymentDlg().ShowDialog(Owner);
        }
    }
}
