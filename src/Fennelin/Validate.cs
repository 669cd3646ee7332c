namespace Fennelin {
    /// <summary>
    /// Specifies the validation state of a property
    /// </summary>
    public enum Validate {
        /// <summary>
        /// The property does not do any validation.
        /// </summary>
        None,
        /// <summary>
        /// The property performs custom validation in a declared event handler.
        /// </summary>
        Custom,
        /// <summary>
        /// Specifies that the property is an enumeration type and validates
        /// that the value is actually defined by that enumeration type.
        /// </summary>
        Enum,
        /// <summary>
        /// Specifies that the property is an object type and validates
        /// that the value is not null.
        /// </summary>
        NotNull,
    }
}
