namespace BelsaLor.Dlg.Environment
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using BelsaLor.Controls.Message;
    using BelsaLor.Enums;
    using BelsaLor.Localization;

    using WpfBaseLibrary.Util;

    /// <summary>
    /// Chooses a premium term, or a coupon, and pays it through PayPalPaymentDlg.
    /// </summary>
    public partial class PremiumPaymentDlg : Window
    {
        public PremiumPaymentDlg()
        {
            InitializeComponent();
        }

        private void PayButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (AgreeTerms.IsChecked != true)
            {
                MsgBox.Show(Localize.s31_dialog_error_agree_pricing_terms);
                return;
            }

            var type = (PremiumType)Enum.Parse(typeof(PremiumType), (string)((Button)sender).Tag);
            if (new PayPalPaymentDlg(type).ShowDialog(this) == true)
            {
                DialogResult = true;
            }
        }
    }
}
