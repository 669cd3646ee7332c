/*
 * Base for generators that add members of CLR type T to a PartialType. The constructor lowercases
 * the name and description and resolves T's type name through the parent's TypeRepository. Members
 * calls the subclass's GetMembers once and caches the result. It drops members whose condition is
 * not compatible with this implementer's Condition and gives unconditional members that Condition.
 * Prepare checks the description against the global external-documentation setting. Protected
 * helpers let one implementer find, widen or create sibling implementers on the same parent, or
 * read data from them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers
{
    public abstract class Implementer<T> : IImplementer
    {
        private readonly PartialType parent_;
        private readonly string name_;
        private readonly string typeName_;
        private readonly string description_;
        private readonly Doc.ReplacementsDictionary replacements_ = new Doc.ReplacementsDictionary();
        /// <summary>
        /// Cache filled on the first read of Members and null until then. Condition should
        /// therefore be set before Members is first read, because later changes are not applied to
        /// the cached array.
        /// </summary>
        private Member[] members_;

        protected abstract IEnumerable<Member> GetMembers();

        public PartialType Parent { get { return parent_; } }
        public string Name { get { return name_; } }
        public string MemberName { get { return Util.Capitalize(Name); } }
        public Type Type { get { return typeof(T); } }
        public string TypeName { get { return typeName_; } }
        public string Description { get { return description_; } }
        /// <summary>
        /// Only members whose condition is Compatible with this Condition are kept. Members with no
        /// condition of their own are given this Condition via Member.SetCondition, which changes
        /// and returns the same member object. For example, under symbol X an unconditional member
        /// ends up conditioned on X, while a member already conditioned stays as it is.
        /// </summary>
        public IEnumerable<Member> Members { get { if (members_ == null) members_ = GetMembers().Where(m => Condition.Compatible(m.Condition)).Select(m => m.Condition.IsUnconditional ? m.SetCondition(Condition) : m).ToArray(); return members_.AsEnumerable(); } }
        public Doc.ReplacementsDictionary Replacements { get { return replacements_; } }
        public CompilationSymbol Condition { get; set; }

        /// <summary>
        /// By default the description rule applies only when the parent type is not internal;
        /// subclasses may override this.
        /// </summary>
        protected virtual bool EnsureDescription { get { return !Parent.IsInternal; } }

        protected Implementer(PartialType parent, string name, string description)
        {
            Ensure.NotNull(parent);
            Ensure.NotNullOrEmpty(name);

            parent_ = parent;
            // The name is stored lowercased; MemberName re-capitalizes it for display.
            name_ = Util.Lowercase(name);
            // A null description stays null; otherwise it is lowercased and every trailing period
            // is trimmed, so "Gets the value." becomes "gets the value".
            description_ = description == null ? null : Util.Lowercase(description).TrimEnd('.');
            typeName_ = Parent.TypeRepository.GetTypeName(typeof(T));
        }

        public virtual void Prepare()
        {
            // When the check applies, exactly one of a description or an
            // ExternalDocumentationPrefix must be present: having both or having neither throws.
            if (EnsureDescription)
            {
                if (GlobalSettings.ExternalDocumentationPrefix != null && !string.IsNullOrEmpty(description_)) throw new InvalidOperationException("Description on " + MemberName + " member on public type cannot be used when specifying external documentation.");
                if (GlobalSettings.ExternalDocumentationPrefix == null && string.IsNullOrEmpty(description_)) throw new InvalidOperationException("Description on " + MemberName + " member must be specified when not using external documentation.");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Implementer<T> SetCondition(CompilationSymbol condition)
        {
            Condition = condition;
            return this;
        }

        public Implementer<T> SetCondition(string condition)
        {
            // Wraps the symbol name in a new CompilationSymbol and replaces any earlier Condition;
            // it returns this so calls can be chained.
            Condition = new CompilationSymbol(condition, false);
            return this;
        }

        protected Doc CreateDoc(string fullyQualifiedName = null)
        {
            // Uses the capitalized MemberName unless a fully qualified name is passed, and copies
            // this implementer's Replacements into the new Doc.
            return new Doc(fullyQualifiedName ?? MemberName, Name, TypeName, Parent.TypeName).AddReplacements(Replacements);
        }

        protected ParameterMember CreateParameter(string name, Type type, string description)
        {
            // A generic parameter type is written as the parent's own type name; any other type is
            // resolved through the repository.
            var typeName = type.IsGenericParameter ? Parent.TypeName : Parent.TypeRepository.GetTypeName(type);
            return CreateParameter(name, typeName, description);
        }

        protected ParameterMember CreateParameter(string name, string typeName, string description)
        {
            return new ParameterMember(name, typeName) { Doc = CreateDoc().AddParam(name, description) };
        }

        /// <summary>
        /// Reuses the first sibling of type TImplementer whose condition already covers target.
        /// Failing that, it widens the first such sibling by combining its condition with target.
        /// Only if no sibling of that type exists is creator called, and it must invoke the
        /// callback with the new implementer so its condition is set to target; if it never does,
        /// null is returned.
        /// </summary>
        protected TImplementer RequireImplementer<TImplementer>(CompilationSymbol target, Action<Action<TImplementer>> creator)
            where TImplementer : class, IImplementer
        {
            Ensure.NotNull(creator);

            var otherImplementers = Parent.Implementers.OfType<TImplementer>().ToArray();
            var result = otherImplementers.FirstOrDefault(i => i.Condition.Covers(target));
            if (result != null) return result;

            var implementer = otherImplementers.FirstOrDefault();
            if (implementer != null)
            {
                implementer.Condition = CompilationSymbol.Combine(implementer.Condition, target);
            }
            else
            {
                creator(i =>
                {
                    implementer = i;
                    implementer.Condition = target;
                });
            }

            return implementer;
        }

        protected void PrepareTargets<TTarget>(Action<TTarget> prepare)
        {
            Ensure.NotNull(prepare);

            // Every sibling of type TTarget, including this one if it matches, is passed to
            // prepare in the parent's order.
            var implementers = Parent.Implementers.OfType<TTarget>();
            foreach (var implementer in implementers)
            {
                prepare(implementer);
            }
        }

        protected IEnumerable<TData> GetTargetData<TTarget, TData>(Func<TTarget, bool> filter, Func<TTarget, TData> getData)
        {
            Ensure.NotNull(filter, getData);

            // The query is deferred, so filter and getData run only when the caller enumerates the
            // result.
            return Parent.Implementers.OfType<TTarget>().Where(filter).Select(getData);
        }
    }
}
