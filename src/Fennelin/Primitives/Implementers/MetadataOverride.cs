/*
 * Generates static initialization code that overrides the metadata of an existing dependency
 * property for the enclosing type, instead of declaring a new property. For non-Silverlight builds
 * it emits an OverrideMetadata call on the owner's static field, passing typeof of the parent and
 * framework metadata that carries the default value. When OverrideInSilverlight is set it adds a
 * separate Silverlight-only initializer. GetMembers yields only these initializers and Accessor is
 * null, so no property body is written. The owner type name, and whether the base type already has
 * the property, are fixed in the constructor and steer the Silverlight branch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Fennelin.Primitives.Helpers;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers
{
    /// <summary>
    /// Declares a property to override the metadata of an existing dependency
    /// property, e.g. to change the default value.
    /// </summary>
    /// <typeparam name="T">The property type.</typeparam>
    /// <remarks>
    /// When creating an instance of <see cref="MetadataOverride{T}"/>, its intended
    /// owner type is passed explicitly. In cases where a new dependency property
    /// is declared and immediately overridden using <see
    /// cref="MetadataOverride{T}"/>, the owner type can not be obtained using
    /// <see cref="DependencyProperty.OwnerType"/> as the property in question has
    /// not yet been registered.
    /// </remarks>
    public sealed class MetadataOverride<T> : ValueAccessor<T>
    {
        public bool OverrideInSilverlight { get; set; }

        /// <summary>
        /// Name of the static field on the owner type: the accessor name followed by MemberKind, as
        /// used in the OverrideMetadata call.
        /// </summary>
        public override string FieldName
        {
            get { return AccessorName + MemberKind; }
        }

        public override string FieldTypeName
        {
            // The owner type name is reported as the field type, and it is also the member scope
            // of the non-Silverlight initializer.
            get { return ownerTypeName_; }
        }

        public override string FieldModifiers
        {
            get { return ""; }
        }

        protected override IEnumerable<InitializationMember> Initializers
        {
            get
            {
                // The non-Silverlight metadata carries only the default value, as framework
                // metadata.
                DependencyPropertyMetadata wpfArgs = BuildRegistrationArguments(false);

                yield return new InitializationMember(AccessorName, w => WriteMetadataOverride(w, wpfArgs))
                {
                    Condition = CompilationSymbol.NotSilverlight,
                    MemberScope = FieldTypeName,
                    WriteVariableAssignment = false
                };

                if (OverrideInSilverlight)
                {
                    var silverlightDefaultValue = GetDefaultValueString(true);

                    // If the base type does not have the property, the Silverlight branch emits a
                    // call such as Owner.SetName(this, value) with no assignment. Otherwise it
                    // assigns the default value text to the member directly.
                    var silverlightMember = !isInherited_
                    ? new InitializationMember(AccessorName, "{0}.Set{1}(this, {2})".FormatInvariant(ownerTypeName_, AccessorName, silverlightDefaultValue))
                    {
                        WriteVariableAssignment = false
                    }
                    : new InitializationMember(AccessorName, silverlightDefaultValue);

                    silverlightMember.Condition = CompilationSymbol.Silverlight;
                    yield return silverlightMember;
                }
            }
        }

        protected override IEnumerable<Member> GetMembers()
        {
            foreach (Member member in Initializers)
            {
                yield return member;
            }
        }

        protected override AccessorMember Accessor
        {
            get { return null; }
        }

        protected override bool EnsureDescription
        {
            get { return false; }
        }

        public MetadataOverride(PartialType parent, System.Windows.DependencyProperty existingProperty, Type ownerType)
            : base(parent, existingProperty.Name, " ")
        {
            // T is checked against the existing property's type before any state is set.
            Ensure.ArgTypeMatches<T>(existingProperty.PropertyType);

            ownerTypeName_ = Parent.TypeRepository.GetTypeName(ownerType);

            var baseType = Parent.BaseType;

            // The property counts as inherited when the parent's base type derives from the owner
            // type. It also counts when the base type has an instance property, public or not,
            // with the same name and type.
            isInherited_ = ownerType.IsAssignableFrom(baseType)
                || baseType.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Any(p => p.Name == AccessorName && p.PropertyType == Type);


            // Silverlight overriding is on unless SetOverrideInSilverlight turns it off.
            OverrideInSilverlight = true;
        }

        public MetadataOverride(PartialType parent, System.Windows.DependencyProperty existingProperty)
            : this(parent, existingProperty, existingProperty.OwnerType)
        {
        }

        [DefaultValue("True")]
        public MetadataOverride<T> SetOverrideInSilverlight(bool overrideInSilverlight)
        {
            OverrideInSilverlight = overrideInSilverlight;
            return this;
        }

        private DependencyPropertyMetadata BuildRegistrationArguments(bool silverlight)
        {
            var args = new DependencyPropertyMetadata(Parent.TypeRepository, silverlight);

            // The metadata holds one framework argument, the default value, and is marked to write
            // that single argument inline.
            args.InlineSingleArgument = true;
            args.AddMetadataArgument(GetDefaultValueString(silverlight), DependencyPropertyMetadataKind.Framework);

            return args;
        }

        private string GetDefaultValueString(bool silverlight)
        {
            string defaultValue;
            // A default value under CompilationSymbol.None applies to both platforms. Only when
            // none exists is the platform-specific entry looked up, and if that is missing too,
            // defaultValue stays null.
            if (!DefaultValues.TryGetValue(CompilationSymbol.None, out defaultValue))
            {
                var condition = silverlight ? CompilationSymbol.Silverlight : CompilationSymbol.NotSilverlight;

                DefaultValues.TryGetValue(condition, out defaultValue);
            }

            // An empty value gives default(TypeName). Texts starting with new or with the type
            // name pass unchanged, as does any value when T is object. Anything else is cast, so
            // with TypeName int the text 5 becomes (int)5.
            return string.IsNullOrEmpty(defaultValue) ? "default({0})".FormatInvariant(TypeName)
                : defaultValue.StartsWith("new ") || defaultValue.StartsWith(TypeName) || typeof(T) == typeof(object) ? defaultValue
                : "({0}){1}".FormatInvariant(TypeName, defaultValue);
        }

        private void WriteMetadataOverride(ICodeWriter writer, DependencyPropertyMetadata args)
        {
            // Writes Owner.FieldName.OverrideMetadata(typeof(Parent), metadata), with the owner
            // name as given by the type repository.
            writer.Write("{0}.{1}.OverrideMetadata", ownerTypeName_, FieldName);

            using (Enclose.Parenthesis(writer))
            {
                writer.Write("typeof({0}), ", Parent.TypeName);
                args.Write(writer);
            }
        }

        private readonly string ownerTypeName_;
        private readonly bool isInherited_;
    }
}
