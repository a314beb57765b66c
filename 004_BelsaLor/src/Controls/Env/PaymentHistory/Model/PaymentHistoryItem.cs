/*
 * Plain data holder for one payment-history row: date, title, month text and a free-form Tag.
 */
namespace BelsaLor.Controls.Env.PaymentHistory.Model
{
    public class PaymentHistoryItem
    {
        public string PaymentDate { get; set; }
        public string Title { get; set; }
        public string Month { get; set; }

        public object Tag { get; set; }
    }
}
