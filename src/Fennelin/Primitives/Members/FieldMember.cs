/*
 * Generates a field declaration, private by default, written as one line "modifiers type name;"
 * and using no extensions.
 */
namespace Fennelin.Primitives.Members
{
    public sealed class FieldMember : ModifiedTypedMember
    {
        public FieldMember(string name, string type)
            : base(name, type, "private")
        {
        }

        public override Extensions UsedExtensions
        {
            get { return Extensions.None; }
        }

        protected override void WriteCore(ICodeWriter writer)
        {
            writer.WriteLine("{0} {1} {2};", Modifiers, Type, Name);
        }
    }
}
