/*
 * Loads the user's payment history when the control appears and shows it in a list box. The server
 * call and the mapping of each record to a display item run off the UI thread through
 * Observable.Start. The resulting list is bound back on the control's dispatcher. Any failure
 * leaves the list empty.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using BelsaLor.Api.Was;
using BelsaLor.Api.Was.Model;
using BelsaLor.Controls.Env.PaymentHistory.Model;
using BelsaLor.Enums;
using BelsaLor.Localization;

namespace BelsaLor.Controls.Env.PaymentHistory
{
    /// <summary>
    /// Interaction logic for PaymentHistoryController.xaml
    /// </summary>
    public partial class PaymentHistoryController
    {
        public PaymentHistoryController()
        {
            InitializeComponent();
        }

        public void InitPaymentHistory()
        {
            Observable.Start(() => {
                // The list call receives 0 and 100, and this whole lambda, including the mapping
                // below, runs on the background thread.
                var list = WasApi.Instance.PaymentList(0, 100);
                return list.Select(paymentData => new PaymentHistoryItem
                {
                    Title = GetPaymentTypeString(paymentData.PaymentType),
                    PaymentDate = paymentData.CreatedTime.ToString ("MM'/'dd'/'yyyy"),
                    Month = string.Format (Localize.s29_text_payment_months, paymentData.Term) })
                    .ToList();
                }).ObserveOn(this).Subscribe(result => {
                    // ObserveOn(this) runs this callback on the control's dispatcher, which
                    // setting ItemsSource requires.
                    PaymentHistoryListBox.ItemsSource = result;
                }, exception => {
                    // ItemsSource is cleared first because WPF rejects Items.Clear while an
                    // ItemsSource is bound.
                    PaymentHistoryListBox.ItemsSource = null;
                    PaymentHistoryListBox.Items.Clear();
                });
        }

        private string GetPaymentTypeString(PaymentType type)
        {
            // Any type without a case gets an empty title, and Twitter gets a fixed English label
            // instead of a localized one.
            switch (type) {
                case PaymentType.Apple:
                    return Localize.s29_text_payment_apple;
                case PaymentType.Google:
                    return Localize.s29_text_payment_google;
                case PaymentType.PayPal:
                    return Localize.s29_text_payment_paypal;
                case PaymentType.Coupon:
                    return Localize.s29_text_payment_coupon;
                case PaymentType.SamsungGift:
                    return Localize.s29_text_payment_galaxygift;
                case PaymentType.Twitter:
                    return "Recommend Reward";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, and each time the list
        /// is fetched anew.
        /// </summary>
        private void PaymentHistoryController_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitPaymentHistory();
        }
    }
}
