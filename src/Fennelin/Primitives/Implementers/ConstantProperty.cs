/*
 * Generates a property whose getter returns a fixed value written straight into the code, so it
 * adds no backing field and no initializer, only the accessor built from the value stored at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelin.Primitives.Helpers;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers
{
    /// <summary>
    /// Declares a public property that returns a constant value of
    /// <typeparamref name="T"/>. Intended for properties that never change value.
    /// </summary>
    /// <typeparam name="T">The property type.</typeparam>
    public sealed class ConstantProperty<T> : ValueAccessor<T>
    {
        /// <summary>
        /// Summary text for the generated property; {0} receives the property description.
        /// </summary>
        internal const string DescriptionFormat = "Gets {0}.";

        protected override IEnumerable<FieldMember> Fields
        {
            get { return Enumerable.Empty<FieldMember>(); }
        }

        protected override IEnumerable<InitializationMember> Initializers
        {
            get { return Enumerable.Empty<InitializationMember>(); }
        }

        protected override AccessorMember Accessor
        {
            get
            {
                // Single throws unless exactly one default value is stored; the constructor
                // supplies it through SetDefaultValue.
                var defaultValue = DefaultValues.Values.Single();

                var accessor = new AccessorMember(AccessorName, TypeName)
                {
                    Doc = CreateDoc(null).AddSummary(DescriptionFormat, Description),
                    Modifiers = AccessorModifiers
                };

                // The stored default value text becomes the body of the observe accessor, so a
                // stored text of 42 yields return 42;.
                accessor.ObserveMember = CreateAccessorBlock(ObserveAccessorName, "return {0};".FormatInvariant(defaultValue));

                return accessor;
            }
        }
 
        public ConstantProperty(PartialType parent, string name, string description, T value)
            : base(parent, name, description)
        {
            SetDefaultValue(value);
        }
    }
}
