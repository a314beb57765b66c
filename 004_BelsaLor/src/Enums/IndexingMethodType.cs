/*
 * Two indexing method choices; Always is the default value 0.
 */
namespace BelsaLor.Enums {
    public enum IndexingMethodType {
        Always, PowerConn,
    }
}
