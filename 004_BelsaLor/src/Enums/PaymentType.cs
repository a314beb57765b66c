/*
 * Payment channels, numbered 0 to 5 in declaration order.
 */
namespace BelsaLor.Enums {
    public enum PaymentType {
        PayPal,
        Google,
        Apple,
        Coupon,
        Twitter,
        SamsungGift,
    }
}
