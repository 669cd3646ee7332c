/*
 * Generates a public property from a type and a name, with a body made of an observe block and an
 * update block written in that order inside braces. Assigning either block also records that
 * block's guards as exception entries in the member's Doc. The used extensions combine the base
 * member's with those of both blocks.
 */
using System.Diagnostics;

namespace Fennelin.Primitives.Members
{
    public sealed class AccessorMember : HelpedMember
    {
        public AccessorMember(string name, string type)
            : base(name, type, "public")
        {
        }

        public override Extensions UsedExtensions
        {
            get
            {
                return base.UsedExtensions | Util.GetUsedExtensions(ObserveMember, UpdateMember);
            }
        }

        public BlockMember ObserveMember
        {
            [DebuggerStepThrough]
            get { return observeMember_; }

            set
            {
                observeMember_ = value;
                // Guards are copied into Doc only at assignment time. If Doc is still null then,
                // they are not recorded, and assigning a block again adds its guards again instead
                // of replacing the earlier ones.
                UpdateDoc(value);
            }
        }

        public BlockMember UpdateMember
        {
            [DebuggerStepThrough]
            get { return updateMember_; }

            set
            {
                updateMember_ = value;
                UpdateDoc(value);
            }
        }

        protected override void WriteCore(ICodeWriter writer)
        {
            writer.WriteLine("{0} {1} {2}", Modifiers, Type, Name);
            
            // A missing block is replaced by Member.Empty, so both Write calls below need no null
            // checks.
            var observeMember = ObserveMember ?? Member.Empty;
            var updateMember = UpdateMember ?? Member.Empty;
            using (Enclose.Braces(writer))
            {
                observeMember.Write(writer);
                updateMember.Write(writer);
            }
        }

        private void UpdateDoc(BlockMember block)
        {
            if (block != null && Doc != null)
            {
                Doc.AddExceptions(block.Guards);
            }
        }

        private BlockMember observeMember_;
        private BlockMember updateMember_;
    }
}
