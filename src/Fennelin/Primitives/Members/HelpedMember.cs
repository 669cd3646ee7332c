using System.Collections.Generic;
using System.Linq;

namespace Fennelin.Primitives.Members
{
    /// <summary>
    /// Base class for a typed member with helper members and a summary comment.
    /// </summary>
    public abstract class HelpedMember : ModifiedTypedMember
    {
        public override Extensions UsedExtensions
        {
            // Only the helpers contribute to the reported extensions; the member's own usage is
            // not included here.
            get { return Util.GetUsedExtensions(Helpers); }
        }

        public IList<Member> Helpers
        {
            get { return helpers_; }
        }

        protected HelpedMember(string name, string type, string modifiers)
            : this(name, type, true, modifiers)
        {
        }

        /// <param name="name">The member name, optionally qualified (e.g. "System.Version.Major").</param>
        /// <param name="type">The fully qualified member type, or <see langword="null"/> if the member has no type in C#.</param>
        /// <param name="isTypeRequired">The member type is not placed before the member name if <see langword="false"/>.</param>
        /// <param name="modifiers">The member modifiers (e.g. "public static readonly").</param>
        protected HelpedMember(string name, string type, bool isTypeRequired, string modifiers)
            : base(name, type, isTypeRequired, modifiers)
        {
            // Helped members are separated from their neighbours by blank lines.
            SpaceOutput = true;
        }

        protected override void PostWrite(ICodeWriter writer)
        {
            base.PostWrite(writer);

            // Helpers follow the member after one blank line; when there are none, nothing extra
            // is written.
            if (Helpers.Any())
            {
                writer.WriteLine();
                WriteMembers(writer, Helpers);
            }
        }

        private readonly List<Member> helpers_ = new List<Member>();
    }
}
