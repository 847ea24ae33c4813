using System;

namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    /// The access rights that an access control entry grants.
    /// </summary>
    [Flags]
    public enum AccessMask
    {
        /// <summary>The secret may be read.</summary>
        Read = 1,

        /// <summary>The secret may be written.</summary>
        Write = 2,

        /// <summary>The secret may be read, written and have its access control changed.</summary>
        FullControl = Read | Write | 4
    }
}
