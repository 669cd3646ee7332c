using System;

namespace Fennelin {
    /// <summary>
    /// Specifies how a member is implemented.
    /// </summary>
    [Flags]
    public enum Implementation {
        /// <summary>
        /// No implementation.
        /// </summary>
        None = 0,
        /// <summary>
        /// Automatic implementation.
        /// </summary>
        Auto = 1,
        /// <summary>
        /// Custom implementation.
        /// </summary>
        Custom = 2,
        /// <summary>
        /// Both automatic and custom implementation.
        /// </summary>
        AutoAndCustom = Auto | Custom,
    }
}
