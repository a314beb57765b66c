/*
 * Premium kinds: one month, one year, or coupon.
 */
namespace BelsaLor.Enums {
    public enum PremiumType {
        Premium1Month,
        Premium1Year,
        Coupon
    }
}
