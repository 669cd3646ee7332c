/*
 * Wraps a list of members in a region named after the group and writes them through WriteMembers.
 * Its used extensions are computed from the members it contains.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fennelin.Primitives.Members
{
    public sealed class MemberGroup : Member
    {
        public override Extensions UsedExtensions => Util.GetUsedExtensions(Members);

        public IList<Member> Members => members_;
        private readonly List<Member> members_ = new List<Member>();

        public MemberGroup(string name)
            : base(name)
        {
        }

        protected override void WriteCore(ICodeWriter writer)
        {
            // Initializers are refused here, so the group cannot write them inside its region; it
            // fails with the given message if one is present.
            Ensure.Satisfies(!Members.OfType<InitializationMember>().Any(), "Cannot write initializers in nested group.");

            using (Enclose.Region(writer, Name))
            {
                WriteMembers(writer, Members);
            }
        }
    }
}
