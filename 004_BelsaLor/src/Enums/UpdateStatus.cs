/*
 * Update states, from none through needed to required.
 */
namespace BelsaLor.Enums {
    public enum UpdateStatus {
        None,
        Needed,
        Required,
    }
}
