/*
 * Specializes Implementer for interface implementations. The description comes from the XML
 * documentation summary of T, and the description check is switched off. The sealed GetMembers
 * first yields the inheritance entries. It then yields the interface members, either wrapped in
 * one group named "<Name> Members" or one by one, depending on CreateGroup.
 */
using System.Collections.Generic;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers
{
    public abstract class InterfaceImplementer<T> : Implementer<T>
    {
        protected abstract IEnumerable<Member> InterfaceMembers { get; }

        protected virtual bool CreateGroup { get { return true; } }
        /// <summary>
        /// By default one inheritance entry is declared, using this implementer's name.
        /// </summary>
        protected virtual IEnumerable<InheritanceMember> ImplementedInterfaces { get { yield return new InheritanceMember(Name); } }

        protected override bool EnsureDescription { get { return false; } }

        protected InterfaceImplementer(PartialType parent, string name)
            : base(parent, name, XmlDocumentation.GetSummary(typeof(T)))
        {
        }

        /// <summary>
        /// Without an explicit name, T's type name from the parent's repository is used.
        /// </summary>
        protected InterfaceImplementer(PartialType parent)
            : this(parent, parent.TypeRepository.GetTypeName(typeof(T)))
        {
        }

        protected sealed override IEnumerable<Member> GetMembers()
        {
            foreach (var inheritance in ImplementedInterfaces)
            {
                yield return inheritance;
            }

            // The group is built even when CreateGroup is false, but in that case it is never
            // yielded.
            var group = new MemberGroup(Name + " Members");
            foreach (var member in InterfaceMembers)
            {
                if (CreateGroup)
                {
                    group.Members.Add(member);
                }
                else
                {
                    yield return member;
                }
            }

            // The group is yielded only after all interface members have been added, so it always
            // follows the inheritance entries.
            if (CreateGroup)
            {
                yield return group;
            }
        }
    }
}
