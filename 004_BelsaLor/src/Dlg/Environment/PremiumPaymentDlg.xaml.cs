/*
 * Offers premium purchase by term or by coupon. A term button needs the pricing terms to be agreed
 * to before PayPalPaymentDlg opens, and a successful payment there closes this dialog. A coupon is
 * registered with the WAS, the account info is refreshed, and the confirmation message depends on
 * whether the account was expired before.
 */
namespace BelsaLor.Dlg.Environment
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using BelsaLor.Api.Was;
    using BelsaLor.Controls.Message;
    using BelsaLor.Enums;
    using BelsaLor.Env;
    using BelsaLor.Localization;
    using BelsaLor.Work;

    using WpfBaseLibrary.Util;

    /// <summary>
    /// Chooses a premium term and pays it through PayPalPaymentDlg, or registers a coupon with the
    /// WAS.
    /// </summary>
    public partial class PremiumPaymentDlg : Window
    {
        public PremiumPaymentDlg()
        {
            InitializeComponent();
            // The title changes to the extend wording when the account is not expired.
            if (!SharedData.Instance.AccountInfoData.IsExpired)
                Title = Localize.s31_dialog_title_extend_premium;
        }

        private void PayButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (AgreeTerms.IsChecked != true)
            {
                MsgBox.Show(Localize.s31_dialog_error_agree_pricing_terms);
                return;
            }

            // The button's Tag must be an exact PremiumType name, or Enum.Parse throws.
            var type = (PremiumType)Enum.Parse(typeof(PremiumType), (string)((Button)sender).Tag);
            if (new PayPalPaymentDlg(type).ShowDialog(this) == true)
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// The WAS decides what a coupon is worth; the term sent is 0.
        /// </summary>
        private void CouponButton_OnClick(object sender, RoutedEventArgs e)
        {
            var code = CouponCode.Text.Trim();
            if (code.Length == 0)
            {
                MsgBox.Show(Localize.s31_dialog_error_typein_coupon);
                return;
            }

            // The state is read before the refresh below, because the refresh can change IsExpired
            // and the message must describe the state before the coupon.
            var wasExpired = SharedData.Instance.AccountInfoData.IsExpired;
            try
            {
                WasApi.Instance.Payment(PaymentType.Coupon, code, 0, "coupon");
                // The refresh is inside the try, so its failure is shown as a WAS error and the
                // dialog stays open.
                CommonWork.RefreshAccountInfo();
            }
            catch (Exception ex)
            {
                MsgBox.ShowWasError(ex);
                return;
            }

            // An account that was expired gets the upgrade message; otherwise it gets the extend
            // message.
            MsgBox.Show(wasExpired ? Localize.s31_toast_upgrade_coupon : Localize.s31_toast_extend_coupon);
            DialogResult = true;
        }
    }
}
