/*
 * Emits one method parameter as "type name", for example "int count", with no inline doc and no
 * extensions.
 */
using Fennelin;

namespace Fennelin.Primitives.Members
{
    public sealed class ParameterMember : TypedMember
    {
        public override bool InlineDoc
        {
            get { return false; }
        }

        public override Extensions UsedExtensions
        {
            get { return Extensions.None; }
        }

        public ParameterMember(string name, string type)
            : base(name, type, true)
        {
        }

        protected override void WriteCore(ICodeWriter writer)
        {
            writer.Write("{0} {1}", Type, Name);
        }
    }
}
