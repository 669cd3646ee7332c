using System;

namespace Fennelin {
    /// <summary>
    /// Specifies the coerce state of a property
    /// </summary>
    public enum Coerce {
        /// <summary>
        /// The property does not perform any coercion.
        /// </summary>
        None,
        /// <summary>
        /// The property notifies about coercion using events declared in the main compilation unit.
        /// </summary>
        Custom,
        /// <summary>
        /// The property performs numeric coercion and will replace negative values
        /// with zero.  This coercion method is supported on:
        /// <list type="">
        /// <item>
        /// <term>.NET and WPF</term>
        /// <description>
        /// <see cref="int"/> (Int32),
        /// <see cref="long"/> (Int64),
        /// <see cref="float"/> (Single),
        /// <see cref="double"/> (Double).
        /// </description>
        /// </item>
        /// <item>
        /// <term>Silverlight</term>
        /// <description>
        /// <see cref="int"/> (Int32),
        /// <see cref="double"/> (Double).
        /// </description>
        /// </item>
        /// </list>
        /// </summary>
        NonNegative,
    }
}
