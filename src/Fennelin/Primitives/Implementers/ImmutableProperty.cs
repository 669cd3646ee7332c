/*
 * Describes a read-only generated property. It is backed by a readonly field and exposes only a
 * getter. By default the value is also taken as a constructor parameter, with guards and parameter
 * docs. It also yields one conditional field initializer for each default value. The summary is
 * built as "Gets" plus the description.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers
{
    public sealed class ImmutableProperty<T> : Property<T>
    {
        internal const string DescriptionFormat = "Gets {0}.";

        public bool IncludeInConstructor { get; set; }

        public override string FieldModifiers
        {
            // Appending readonly means the field can only be set by the initializers below.
            get { return base.FieldModifiers + " readonly"; }
        }

        protected override IEnumerable<InitializationMember> Initializers
        {
            get
            {
                // The constructor parameter shares the property's name. Its doc is the description
                // passed through Capitalize with a period added, or null when there is no
                // description.
                if (IncludeInConstructor)
                {
                    var constructor = new InitializationMember(FieldName, FieldTypeName, Name);
                    constructor.Doc = CreateDoc()
                        .AddParam(Name, Description != null ? Description.Capitalize() + "." : null);
                    yield return constructor.AddGuards(Guards);
                }
                // Each condition gives its own initializer, so several defaults can coexist under
                // different conditions.
                foreach (var condition in DefaultValues.Keys)
                {
                    var defaultValue = DefaultValues[condition];
                    yield return new InitializationMember(FieldName, defaultValue)
                    {
                        Condition = condition
                    };
                }
            }
        }

        protected override AccessorMember Accessor
        {
            get
            {
                return new AccessorMember(AccessorName, TypeName)
                {
                    Doc = CreateDoc()
                        .AddSummary(DescriptionFormat, Description),
                    Modifiers = AccessorModifiers,
                    ObserveMember = CreateAccessorBlock(ObserveAccessorName, string.Format("return this.{0};", FieldName))
                };
            }
        }

        public ImmutableProperty(PartialType parent, string name, string description)
            : base(parent, name, description)
        {
            // Constructor inclusion is on unless turned off, matching the DefaultValue("True") on
            // the setter.
            IncludeInConstructor = true;
        }

        [DefaultValue("True")]
        public ImmutableProperty<T> SetIncludeInConstructor(bool includeInConstructor)
        {
            IncludeInConstructor = includeInConstructor;
            return this;
        }
    }
}
