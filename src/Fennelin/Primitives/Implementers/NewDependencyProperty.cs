/*
 * Produces the static initializers that register a new dependency property, choosing Register or
 * RegisterAttached, with a ReadOnly suffix where it applies. Initializers first yields the
 * default-value assignments that InitializeDefaultValueInConstructor selects. It then yields one
 * registration for non-Silverlight builds and, when a separate Silverlight registration is
 * required, a second one built with Silverlight metadata. For read-only properties, each
 * registration carries a dependent initializer that sets the public field from the key field.
 * WriteNewDependencyPropertyInitializer formats the Register call from the metadata passed to it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Fennelin.Primitives.Helpers;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers
{
    /// <summary>
    /// Declares a new dependency property to be backed by a public field holding
    /// an instance of DependencyProperty, registered with <see
    /// cref="DependencyProperty.Register"/> or <see
    /// cref="DependencyProperty.RegisterAttached"/>.
    /// </summary>
    /// <typeparam name="T">The property type.</typeparam>
    public sealed class NewDependencyProperty<T> : DependencyProperty<T>
    {
        /// <summary>
        /// Initializes the member.
        /// </summary>
        /// <param name="parent">The class encompassing the dependency property.</param>
        /// <param name="name">The qualified name of the dependency property.</param>
        /// <param name="description">A brief description of the dependency property.</param>
        public NewDependencyProperty(PartialType parent, string name, string description)
            : base(parent, name, description)
        {
        }

        /// <summary>
        /// Creates a sequence of initializers that initialize the dependency property.
        /// </summary>
        protected override IEnumerable<InitializationMember> Initializers
        {
            get
            {
                DependencyPropertyMetadata wpfArgs = null;
                DependencyPropertyMetadata silverlightArgs = null;

                foreach (var defaultValue in DefaultValues)
                {
                    // Only default values that InitializeDefaultValueInConstructor selects become
                    // initializers, and each keeps its compilation condition.
                    if (!InitializeDefaultValueInConstructor(defaultValue.Value))
                        continue;

                    yield return new InitializationMember(AccessorName, defaultValue.Value) { Condition = defaultValue.Key };
                }

                var memberScope = Parent.TypeNamePrefix;

                wpfArgs = BuildRegistrationArguments(false);

                // With a separate Silverlight registration, the first registration is limited to
                // non-Silverlight builds plus the member's own condition. Otherwise it is
                // unconditional.
                CompilationSymbol condition = IsSilverlightInitializerRequired
                    ? CompilationSymbol.NotSilverlight.Append(Condition)
                    : CompilationSymbol.None;

                // The key field receives the registration result. For read-only properties, the
                // public field is then assigned the key field's member named by FieldTypeName.
                yield return new InitializationMember(DependencyPropertyKeyFieldName, w => WriteNewDependencyPropertyInitializer(w, wpfArgs))
                {
                    MemberScope = memberScope,
                    Condition = condition,
                    ReferencedExtensions = wpfArgs.UsedExtensions,
                    DependentInitializer = !IsReadOnly ? null : new InitializationMember(FieldName, "{0}.{1}".FormatInvariant(DependencyPropertyKeyFieldName, FieldTypeName))
                    {
                        MemberScope = memberScope,
                        Condition = condition
                    }
                };

                silverlightArgs = BuildRegistrationArguments(true);

                if (IsSilverlightInitializerRequired)
                {
                    // In Silverlight builds the dependent initializer copies the key field itself,
                    // because there the registration is written without the ReadOnly suffix.
                    yield return new InitializationMember(DependencyPropertyKeyFieldName, w => WriteNewDependencyPropertyInitializer(w, silverlightArgs))
                    {
                        MemberScope = memberScope,
                        Condition = CompilationSymbol.Silverlight.Append(Condition),
                        ReferencedExtensions = silverlightArgs.UsedExtensions,
                        DependentInitializer = !IsReadOnly ? null : new InitializationMember(FieldName, DependencyPropertyKeyFieldName)
                        {
                            MemberScope = memberScope,
                            Condition = CompilationSymbol.Silverlight.Append(Condition)
                        }
                    };
                }
            }
        }

        private void WriteNewDependencyPropertyInitializer(ICodeWriter writer, DependencyPropertyMetadata args)
        {
            string attachedPart = Attached ? "Attached" : "";
            // Silverlight registrations never use the ReadOnly form. Non-Silverlight ones use it
            // only when the property is read-only.
            string readOnlyPart = !args.Silverlight && IsReadOnly ? "ReadOnly" : "";

            writer.Write("{0}.Register{1}{2}", FieldTypeName, attachedPart, readOnlyPart);

            using (Enclose.Parenthesis(writer))
            {
                using (Enclose.NewLine(writer))
                using (Enclose.Indent(writer))
                {
                    // Writes the name as a string literal, the property type and the owner type,
                    // followed by the metadata on the next line inside the same indentation.
                    writer.WriteLine("\"{0}\", typeof({1}), typeof({2}),", AccessorName, TypeName, Parent.TypeName);
                    args.Write(writer);
                }
            }
        }
    }
}
