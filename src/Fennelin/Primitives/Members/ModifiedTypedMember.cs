using System.Collections.Generic;
using System.Linq;

namespace Fennelin.Primitives.Members
{
    /// <summary>
    /// Base class for members with a type, modifiers and attributes.
    /// </summary>
    public abstract class ModifiedTypedMember : TypedMember
    {
        public string Modifiers { get; set; }

        public IList<AttributeMember> Attributes
        {
            get { return attributes_; }
        }

        protected ModifiedTypedMember(string name, string type, string modifiers)
            : this(name, type, true, modifiers)
        {
        }

        /// <param name="name">The member name, optionally qualified (e.g. "System.Version.Major").</param>
        /// <param name="type">The fully qualified member type, or <see langword="null"/> if the member has no type in C#.</param>
        /// <param name="isTypeRequired">The member type is not placed before the member name if <see langword="false"/>.</param>
        /// <param name="modifiers">The member modifiers (e.g. "public static readonly").</param>
        protected ModifiedTypedMember(string name, string type, bool isTypeRequired, string modifiers)
            : base(name, type, isTypeRequired)
        {
            // A null modifiers value is stored as an empty string, so writers can always
            // concatenate Modifiers.
            Modifiers = modifiers ?? "";
        }

        /// <summary>
        /// Adds the specified attributes to <see cref="Attributes"/>
        /// </summary>
        /// <param name="attributes">The attributes to add.</param>
        public void AddAttributes(IEnumerable<AttributeMember> attributes)
        {
            // Attributes are added in sequence order and written in that order before the member.
            attributes_.AddRange(attributes);
        }

        public void AddAttributes(params AttributeMember[] attributes)
        {
            AddAttributes(attributes.AsEnumerable());
        }

        protected override void PreWrite(ICodeWriter writer)
        {
            base.PreWrite(writer);

            // Attributes are written in PreWrite, so they appear above the member's own
            // declaration.
            if (Attributes.Any())
            {
                WriteMembers(writer, Attributes);
            }
        }

        private readonly List<AttributeMember> attributes_ = new List<AttributeMember>();
    }
}
