using System.Windows;
using Fennelin.Primitives.Members;
using Member = Fennelin.Primitives.Members.Member;

namespace Fennelin.Primitives {
    /// <summary>
    /// Specified metadata members for dependency properties.
    /// </summary>
    public enum DependencyPropertyMetadataKind {
        /// <summary>Indicates the base metadata type.</summary>
        Base,
        /// <summary>Indicates the UI metadata type.</summary>
        UI,
        /// <summary> Indicates the framework metadata type.</summary>
        Framework,
    }
}
