/*
 * Bit flags where Default combines Access, Assign and InstantiatedWithFixedConstructorSignature,
 * giving 1 | 2 | 4 = 7.
 */
using System;

namespace BelsaLor.Annotations {
    [Flags]
    public enum ImplicitUseKindFlags {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8,
    }
}
