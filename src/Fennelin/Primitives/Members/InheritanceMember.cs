/*
 * Represents one entry of a type's base list, written as its name after four spaces of indentation
 * with no line break. It reports whatever extensions were passed at construction, which are none
 * by default.
 */
namespace Fennelin.Primitives.Members
{
    public sealed class InheritanceMember : Member
    {
        public InheritanceMember(string name, Extensions extensions)
            : base(name)
        {
            extensions_ = extensions;
        }

        public InheritanceMember(string name)
            : this(name, Extensions.None)
        {
        }

        public override Extensions UsedExtensions
        {
            get { return extensions_; }
        }

        protected override void WriteCore(ICodeWriter writer)
        {
            writer.Write("    " + Name);
        }

        private readonly Extensions extensions_;
    }
}
