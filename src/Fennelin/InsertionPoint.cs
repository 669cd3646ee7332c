namespace Fennelin{
    /// <summary>
    /// Identifies an insertion point in a generated code file.  Insertion points let you place
    /// hand-written code directly in the generated file, or on any <see cref="PartialType"/> to
    /// customize its implementation.
    /// </summary>
    public enum InsertionPoint{
        /// <summary>The using directive insertion point.</summary>
        Usings,
        /// <summary>The insertion point before the partial type declaration.</summary>
        BeforeTypeDeclaration,
        /// <summary>The type declaration in the class part provides a location for defining extra
        /// interfaces that are  part of a partial class.</summary>
        AfterTypeDeclaration,
        /// <summary>The body insertion point lets you place members or a static constructor derivative.</summary>
        Body,
    }
}
