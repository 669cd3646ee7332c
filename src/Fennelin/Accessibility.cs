namespace Fennelin {
    /// <summary>
    /// Represents the accessibility of a property.
    /// </summary>
    public enum Accessibility {
        /// <summary>
        /// Public access.  Applicable to any form of property or class.
        /// </summary>
        Public,
        /// <summary>
        /// Protected access.  Not applicable to static properties.
        /// </summary>
        Protected,
        /// <summary>
        /// Internal access.  Applicable to any form of property or class.
        /// </summary>
        Internal,
        /// <summary>
        /// Private access.  This is inapplicable to class properties and acts as a modifier
        /// on field/getter/setter combinations to prevent them from being publicly accessible
        /// and have an accessible property facade.
        /// </summary>
        Private,
        /// <summary>
        /// Set on an event so that its raiser falls back to protected access.
        /// </summary>
        Invalid,
    }
}
