/*
 * Kinds of rules: service, privacy and payment.
 */
namespace BelsaLor.Enums {
    public enum RuleType {
        Service,
        Privacy,
        Payment
    }
}
