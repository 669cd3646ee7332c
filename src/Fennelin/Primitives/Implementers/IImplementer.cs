using System;
using System.Collections.Generic;
using Fennelin.Primitives.Members;
using Doc = Fennelin.Primitives.Members.Doc;

namespace Fennelin.Primitives.Implementers {
    /// <summary>
    /// Provides basic metadata on a type member such as a property and its description for document comments,
    /// and yields a sequence of type members to be written by the partial generator.
    /// </summary>
    public interface IImplementer {
        /// <summary>
        /// Gets the parent type under which the type member is declared.
        /// </summary>
        PartialType Parent { get; }

        /// <summary>
        /// Gets the type member's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the member name, which includes the type prefix and the name.
        /// </summary>
        string MemberName { get; }

        /// <summary>
        /// Gets the type represented by the member or <c>null</c> if the member has no explicit type.
        /// </summary>
        Type Type { get; }

        /// <summary>
        /// Gets the type name for the member, or <c>null</c> if the member has no explicit type.
        /// </summary>
        string TypeName { get; }

        /// <summary>
        /// Gets the member's description, or <c>null</c> if no description is specified.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets a sequence of members to be written by the partial generator.
        /// </summary>
        IEnumerable<Member> Members { get; }

        /// <summary>
        /// Gets the <see cref="Doc.ReplacementsDictionary">replacements</see> used by the <see cref="Doc">doc comment</see>
        /// writer.
        /// </summary>
        Doc.ReplacementsDictionary Replacements { get; }

        /// <summary>
        /// Perform any preparation logic that needs to occur before members are declared or accessed.
        /// </summary>
        void Prepare();

        /// <summary>
        /// Gets the #if-related compilation condition that determines whether the members are emitted based
        /// on the current assembly that is being generated.
        /// </summary>
        CompilationSymbol Condition { get; set; }
    }
}
