namespace Fennelin {
    /// <summary>
    /// Specifies the changed state of a property
    /// </summary>
    public enum Changed {
        /// <summary>
        /// The property does not notify about changes.
        /// </summary>
        None,
        /// <summary>
        /// The property notifies about changes via static private handler.
        /// </summary>
        Static,
        /// <summary>
        /// The property notifies about changes via a private static handler which will call a protected
        /// virtual event handler.  Overrides must take care to call the base implementation.
        /// </summary>
        Virtual,
        /// <summary>
        /// The property notifies about changes to a private handler which will call a protected instance event handler with parameters.
        /// </summary>
        Instance,
        /// <summary>
        /// The property notifies about changes to a private handler which will call a protected instance event handler without parameters.
        /// </summary>
        Parameterless,
    }
}
