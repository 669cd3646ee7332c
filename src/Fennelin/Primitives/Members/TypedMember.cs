/*
 * Keeps a member's type name. A null or empty type is rejected only when isTypeRequired is set;
 * otherwise null becomes "", so Type is never null.
 */
namespace Fennelin.Primitives.Members {
    /// <summary>
    /// Member declaration with a named type.
    /// </summary>
    public abstract class TypedMember : Member {
        private readonly string type_;

        public string Type { get { return type_; } }

        protected TypedMember(string name, string type, bool isTypeRequired) : base(name) {
            if (isTypeRequired) {
                Ensure.NotNullOrEmpty(type);
            }

            type_ = type ?? "";
        }
    }
}
