using System;

namespace Fennelin.Primitives {
    /// <summary>
    /// The extensions that are required for a <see cref="PartialType"/>.
    /// <see cref="PartialType.Extensions"/>.
    /// </summary>
    [Flags]
    public enum Extensions {
        /// <summary>
        /// No extensions needed.
        /// </summary>
        None = 0,
        /// <summary>
        /// Requires validation extensions.
        /// </summary>
        Validation = 1,
        /// <summary>
        /// Requires dependency property extensions.
        /// </summary>
        DependencyProperties = 2,
        /// <summary>
        /// Requires freezable extensions.
        /// </summary>
        Freezable = 4,
    }
}
