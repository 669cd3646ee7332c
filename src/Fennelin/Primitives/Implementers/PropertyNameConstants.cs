/*
 * Generates a "Property Names" region of string constants, one for each target that asks for one.
 * Each constant is named after the property plus PropertyNameSuffix, and its value is the property
 * name in quotes. Preparing it lets each target register, and the region carries the implementer's
 * compilation condition.
 */
using System.Collections.Generic;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers
{
    public sealed class PropertyNameConstants : Implementer<string>
    {
        public const string PropertyNameSuffix = "PropertyName";

        protected override bool EnsureDescription => false;

        public PropertyNameConstants(PartialType parent)
            : base(parent, "PropertyNameConstants", PropertyNameSuffix)
        {
        }

        public override void Prepare()
        {
            base.Prepare();

            PrepareTargets<ITarget>(t => t.Prepare(this));
        }

        protected override IEnumerable<Member> GetMembers()
        {
            // The group is yielded even when no target asks for a constant, so the region can be
            // empty.
            MemberGroup group = new MemberGroup("Property Names") { Condition = Condition };

            // Only targets whose ShouldCreateConstant is true contribute, and each one supplies
            // the name and accessibility used for its constant.
            foreach (var target in GetTargetData((ITarget t) => t.ShouldCreateConstant, (ITarget t) => new { t.PropertyName, t.Accessibility }))
            {
                group.Members.Add(CreateConstant(target.PropertyName, target.Accessibility));
            }

            yield return group;
        }

        private ConstantMember CreateConstant(string propertyName, string accessibility)
        {
            // For example, "Count" with accessibility "public" yields a public const named
            // CountPropertyName with the value "Count", documented as naming the parent type's
            // Count property.
            ConstantMember member = new ConstantMember(propertyName + PropertyNameSuffix, TypeName, '"' + propertyName + '"') { Modifiers = accessibility + " const", Doc = CreateDoc().AddSummary("The name of the %see:parent_type.{0}% property.", propertyName) };

            // Constants in a generic type are static members of that type, so the suppression
            // attribute is added to them.
            if (Parent.Type.IsGenericType)
            {
                member.Attributes.Add(AttributeMember.SuppressStaticMembersInGenericTypes);
            }

            return member;
        }

        public interface ITarget : IImplementer
        {
            bool ShouldCreateConstant { get; }

            string PropertyName { get; }

            string Accessibility { get; }

            void Prepare(PropertyNameConstants implementer);
        }
    }
}
