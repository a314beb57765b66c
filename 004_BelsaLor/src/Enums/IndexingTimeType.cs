/*
 * Two indexing time choices; Always is the default value 0.
 */
namespace BelsaLor.Enums {
    public enum IndexingTimeType {
        Always, EveningDawn,
    }
}
