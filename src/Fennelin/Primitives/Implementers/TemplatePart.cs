using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers
{
    /// <summary>
    ///   Accesses an template part. Template parts are 'abstract' in the sense that they should be defined in control templates
    ///   and not in Xaml.
    /// </summary>
    /// <typeparam name = "T">The type of the part to access.</typeparam>
    /// <remarks>
    ///   A part is generally considered available in <see cref = "FrameworkElement.OnApplyTemplate" /> even though its members
    ///   are set-visible and thus could be initialized elsewhere as well.
    /// </remarks>
    public sealed class TemplatePart<T> : ValueAccessor<T> where T : class
    {
        /// <summary>
        ///   Text to be used as a summary on the automatically generated 'part accessor'.
        /// </summary>
        internal const string DescriptionFormat = "Gets {0}.";

        /// <summary>
        ///   Gets the name of the control template component.
        /// </summary>
        public string PartName
        {
            get { return "PART_" + AccessorName; }
        }

        /// <summary>
        ///   Gets the name of the helper method that is called with the old and the new part whenever the part is
        ///   initialized.
        /// </summary>
        private string HelperName
        {
            get { return "Initialize" + AccessorName; }
        }

        /// <summary>
        ///   Registers the required OnApplyTemplate initializers required by this part.
        /// </summary>
        protected override IEnumerable<InitializationMember> Initializers
        {
            get
            {
                // Captures the current field before it is overwritten, so the helper receives both
                // the old and the new part.
                var first = CreateInitializer(false, "{0} old{1} = this.{1}", TypeName, AccessorName);
                // The "as" cast yields null when the template lacks the part or it has another
                // type, so the part is optional.
                var setPart = CreateInitializer(true, @"this.GetTemplateChild(""{0}"") as {1}", PartName, TypeName);
                var callHelper = CreateInitializer(false, "this.{0}(old{1}, this.{1})", HelperName, AccessorName);

                // Initializers are meant to be chained in the order they appear and are therefore dependent on each other.
                first.DependentInitializer = setPart;
                // Chains the steps in order: save the old part, then assign the new one, then call
                // the helper. Changing this order would pass the helper an already replaced value.
                setPart.DependentInitializer = callHelper;

                // Only the first one is returned.
                yield return first;
            }
        }

        /// <summary>
        ///   Gets the public part accessor of this part.
        /// </summary>
        protected override AccessorMember Accessor
        {
            get
            {
                var oldValue = new ParameterMember("old" + AccessorName, TypeName);
                var newValue = new ParameterMember("new" + AccessorName, TypeName);

                // The helper is emitted with the old and new part as parameters. The attribute
                // covers implementations that leave these parameters unused.
                var helper = new MethodMember(HelperName, "void") { Parameters = { oldValue, newValue }, Attributes = { AttributeMember.SuppressUnusedPartialParameters } };
                // The extra suppression is added only when both code analysis settings are
                // configured.
                if (GlobalSettings.CodeAnalysisRuleNamespace != null && GlobalSettings.WeakEventCodeAnalysisRule != null)
                {
                    helper.Attributes.Add(AttributeMember.SuppressMessage(GlobalSettings.CodeAnalysisRuleNamespace, GlobalSettings.WeakEventCodeAnalysisRule, "Template parts are guaranteed to be local to the control."));
                }

                return new AccessorMember(AccessorName, TypeName)
                {
                    Doc = CreateDoc().AddSummary(DescriptionFormat, Description),
                    Modifiers = AccessorModifiers,
                    ObserveMember = CreateAccessorBlock(ObserveAccessorName, String.Format("return this.{0};", FieldName)),
                    Helpers = { helper }
                };
            }
        }

        /// <summary>
        ///   Gets an attribute indicating what part name and type are expected by the control class.
        /// </summary>
        private AttributeMember PartAttribute
        {
            get
            {
                TypeRepository types = Parent.TypeRepository;

                string typeName = types.GetTypeName(typeof(TemplatePartAttribute));
                // The part name becomes a string literal, for example "PART_Button" for an
                // accessor named Button.
                string partNameString = types.GetValueString(PartName);
                string partTypeString = types.GetValueString(Type);

                AttributeMember member = AttributeMember.Custom(typeName);
                member.NamedArguments.Add("Name", partNameString);
                member.NamedArguments.Add("Type", partTypeString);

                return member;
            }
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "TemplatePart{T}" /> class.
        /// </summary>
        /// <param name = "parent">The parent member type that will make use of this part.</param>
        /// <param name = "name">The name of the part.</param>
        /// <param name = "description">The description of the part that will go into automatically generated summaries.</param>
        public TemplatePart(PartialType parent, string name, string description)
            : base(parent, name, description)
        {
            // Parts default to private accessibility, unlike other value accessors.
            Accessibility = Accessibility.Private;
        }

        /// <summary>
        ///   Gets the 'template part attribute' in addition to the standard output of a value accessor.
        /// </summary>
        protected override IEnumerable<Member> GetMembers()
        {
            AttributeMember attribute = PartAttribute;
            Ensure.NotNull(attribute);

            // The part attribute is emitted after the base members.
            return base.GetMembers().Concat(new[] { attribute });
        }

        /// <summary>
        ///   Creates an OnApplyTemplate initializer for this part.
        /// </summary>
        private InitializationMember CreateInitializer(bool writeAssignment, string format, params object[] args)
        {
            // Every step targets the part's backing field and runs in OnApplyTemplate. Only the
            // assignment step writes the variable.
            return new InitializationMember(FieldName, String.Format(format, args))
            {
                MemberScope = InitializationMember.OnApplyTemplateMemberScope,
                WriteVariableAssignment = writeAssignment
            };
        }
    }
}
