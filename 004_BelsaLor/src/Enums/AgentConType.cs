/*
 * Connection kinds, with None first so it is the default value.
 */
namespace BelsaLor.Enums {
    public enum AgentConType {
        None, Local, Nat, Relay
    }
}
