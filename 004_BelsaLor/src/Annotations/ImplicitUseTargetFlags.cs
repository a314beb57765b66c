/*
 * Bit flags where WithMembers combines Itself and Members, giving 3.
 */
using System;

namespace BelsaLor.Annotations {
    [Flags]
    public enum ImplicitUseTargetFlags {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members,
    }
}
