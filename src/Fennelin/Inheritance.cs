namespace Fennelin {
    /// <summary>
    /// Specifies whether and how a property takes part in inheritance.
    /// </summary>
    public enum Inheritance {
        /// <summary>
        /// No inheritance modifier.
        /// </summary>
        None,
        /// <summary>
        /// The class can be inherited and its members may have virtual accessibility.
        /// </summary>
        Virtual,
        /// <summary>
        /// The class can be inherited and its members may have override accessibility.
        /// </summary>
        Override,
        /// <summary>
        /// The class can be inherited and its members may have new accessibility.
        /// </summary>
        New,
    }
}
