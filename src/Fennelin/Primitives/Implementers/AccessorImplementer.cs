/*
 * Builds the generated code for one writable member: backing fields, initializers supplied by a
 * subclass, and the accessor with its attributes attached. The configuration methods store guards,
 * attributes, accessibility, inheritance and category, and each returns the same instance so calls
 * can be chained. GetMembers reads that state lazily while the members are enumerated, so
 * configuration must be finished before enumeration. Guards are split by IsValueGuard: value
 * guards go into blocks made through CreateAccessorBlock, and the rest are exposed through Guards.
 */
namespace Fennelin.Primitives.Implementers {
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using Members;

    /// <summary>
    /// Base class for implementing/composing any writable member of a partial type.
    /// </summary>
    /// <typeparam name="T">Self referential type for component hierarchy. (ie. class TMyClass : PartialMethodGroup&lt;TMyClass&gt;)</typeparam>
    public abstract class AccessorImplementer<T> : Implementer<T> {
        /// <summary>
        /// Holds both kinds of guard in insertion order. Guards and AccessorGuards filter it by
        /// IsValueGuard, so each guard shows up in exactly one of the two views.
        /// </summary>
        private readonly List<Guard> guards_ = new List<Guard>();
        /// <summary>
        /// Holds only explicitly added attributes; the Category attribute is not stored here and is
        /// regenerated on every read of Attributes.
        /// </summary>
        private readonly List<AttributeMember> attributes_ = new List<AttributeMember>();

        protected abstract string FieldNamePrefix { get; }
        protected abstract IEnumerable<InitializationMember> Initializers { get; }
        protected abstract AccessorMember Accessor { get; }

        public Accessibility Accessibility { get; set; }
        public Inheritance Inheritance { get; set; }
        public string Category { get; set; }

        public IEnumerable<Guard> Guards {
            get { return guards_.Where(g => !g.IsValueGuard); }
        }

        public IEnumerable<Guard> AccessorGuards {
            get { return guards_.Where(g => g.IsValueGuard); }
        }

        public IEnumerable<AttributeMember> Attributes {
            get {
                // When Category is set, a CategoryAttribute comes first, ahead of every explicit
                // attribute. Its type name and value text come from the parent's type repository.
                if (Category != null) {
                    TypeRepository repo = Parent.TypeRepository;
                    string categoryType = repo.GetTypeName(typeof(System.ComponentModel.CategoryAttribute));
                    string value = repo.GetValueString(Category);
                    yield return AttributeMember.Custom(categoryType, value);
                }

                foreach (AttributeMember attribute in attributes_) {
                    yield return attribute;
                }
            }

        }

        /// <summary>
        /// The prefix is prepended to the member name, so a prefix of "_" and member "Count" give
        /// "_Count".
        /// </summary>
        public virtual string FieldName { get { return FieldNamePrefix + AccessorName; } }
        public virtual string FieldTypeName { get { return TypeName; } }
        public virtual string FieldModifiers { get { return "private"; } }

        public string AccessorName { get { return MemberName; } }
        /// <summary>
        /// For example, Public with Virtual yields "public virtual", and Inheritance.None yields
        /// just "public", because GetInheritanceValue supplies its own leading space.
        /// </summary>
        public string AccessorModifiers { get { return GetAccessibilityValue() + GetInheritanceValue(); } }

        /// <summary>
        /// By default this yields a single field using FieldName, FieldTypeName and FieldModifiers;
        /// subclasses may override it to yield none or several.
        /// </summary>
        protected virtual IEnumerable<FieldMember> Fields {
            get {
                yield return new FieldMember(FieldName, FieldTypeName) { Modifiers = FieldModifiers };
            }
        }

        /// <summary>
        /// A description is demanded only when the base class requires one and Accessibility orders
        /// before Private in the enum.
        /// </summary>
        protected override bool EnsureDescription {
            get { return base.EnsureDescription && Accessibility < Accessibility.Private; }
        }

        protected AccessorImplementer(PartialType parent, string name, string description)
            : base(parent, name, description) {}

        /// <summary>
        /// Builds a guard scoped to "this" that carries a doc from CreateDoc, then passes it
        /// through AddGuard so the optional configure callback can adjust it before it is stored.
        /// </summary>
        public AccessorImplementer<T> AccessorSatisfies(string description, Action<Guard> configure, string condition, string format, params string[] args) {
            return AddGuard(Guard.AccessorSatisfies(CreateDoc(), "this", description, condition, format, args), configure);
        }

        public AccessorImplementer<T> AccessorSatisfies(string description, string condition, string format, params string[] args) {
            return AccessorSatisfies(description, null, condition, format, args);
        }

        /// <summary>
        /// A null guard is rejected before configure runs; configure itself may be null.
        /// </summary>
        public AccessorImplementer<T> AddGuard(Guard guard, Action<Guard> configure) {
            Ensure.NotNull(guard);

            if(configure != null) {
                configure(guard);
            }

            guards_.Add(guard);
            return this;
        }

        public AccessorImplementer<T> SetAccessibility(Accessibility accessibility) {
            Accessibility = accessibility;
            return this;
        }

        public AccessorImplementer<T> SetInheritance(Inheritance inheritance) {
            Inheritance = inheritance;
            return this;
        }

        public AccessorImplementer<T> SetCategory(string category) {
            Category = category;
            return this;
        }

        public AccessorImplementer<T> AddAttribute(
            Type type,
            CompilationSymbol condition,
            string[] positionalArguments,
            params string[] namedArguments) {
            
            // Rejects types that do not derive from System.Attribute before anything is
            // registered.
            Ensure.Satisfies(typeof(Attribute).IsAssignableFrom(type), "{0} is not an Attribute type.", type);

            TypeRepository repo = Parent.TypeRepository;
            string typeName = repo.GetTypeName(type);
            var attr = AttributeMember.Custom(typeName, positionalArguments);
            attr.Condition = condition;

            // Each named argument has the form "Name=Value" and is split only at the first '=', so
            // "Message=a=b" gives name "Message" and value "a=b".
            for(int i = 0; i < namedArguments.Length; ++i) {
                string[] nameAndValue = namedArguments[i]
                    .Split(new[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);

                string name = nameAndValue[0];
                string value = nameAndValue[1];

                attr.NamedArguments[name] = value;
            }

            attributes_.Add(attr);
            return this;
        }

        public AccessorImplementer<T> AddAttribute(Type type, string[] positionalArguments, params string[] namedArguments) {
            return AddAttribute(type, CompilationSymbol.None, positionalArguments, namedArguments);
        }
        
        /// <summary>
        /// Single-argument form: the type repository turns arg into source text, which becomes the
        /// only positional argument.
        /// </summary>
        public AccessorImplementer<T> AddAttribute<TArg>(Type type, CompilationSymbol condition, TArg arg) {
            Ensure.Satisfies(typeof(Attribute).IsAssignableFrom(type), "{0} is not an Attribute type.", type);

            TypeRepository repo = Parent.TypeRepository;
            string typeName = repo.GetTypeName(type);
            string valueString = repo.GetValueString(arg);

            var attr = AttributeMember.Custom(typeName, valueString);
            attr.Condition = condition;
            attributes_.Add(attr);
            return this;
        }

        public AccessorImplementer<T> AddAttribute<TArg>(Type type, TArg arg) {
            return AddAttribute(type, CompilationSymbol.None, arg);
        }

        public AccessorImplementer<T> AddSuppressionAttribute(
            string category,
            string id,
            string justification) {
            // Suppression attributes skip the type repository and get no compilation condition
            // here.
            attributes_.Add(AttributeMember.SuppressMessage(category, id, justification));
            return this;
        }

        /// <summary>
        /// Output order is fields, then initializers, then the accessor. As an iterator, it reads
        /// the abstract Initializers and Accessor only when enumeration reaches them.
        /// </summary>
        protected override IEnumerable<Member> GetMembers() {
            foreach (FieldMember field in Fields) {
                yield return field;
            }

            foreach (InitializationMember initializer in Initializers) {
                yield return initializer;
            }

            var accessor = Accessor;
            Ensure.NotNull(accessor);
            // Attributes is evaluated at this point, so the category and every attribute added
            // before enumeration end up on the accessor.
            accessor.AddAttributes(Attributes);
            yield return accessor;
        }

        /// <summary>
        /// Appends the action to the member name, so "Count" and "Changed" give "CountChanged".
        /// </summary>
        protected string GetActionName(string action) {
            return AccessorName + action;
        }

        protected BlockMember CreateAccessorBlock(string name, string content) {
            return InitializeAccessorBlock(new BlockMember(name, content));
        }

        protected BlockMember CreateAccessorBlock(string name, Action<ICodeWriter> content) {
            return InitializeAccessorBlock(new BlockMember(name, content));
        }

        /// <summary>
        /// Blocks made here print their name as a header and receive every value guard. When any
        /// guard is present, BlockMember switches to the full braced form and writes the guards
        /// before the content.
        /// </summary>
        private BlockMember InitializeAccessorBlock(BlockMember block) {
            block.WriteName = true;
            block.AddGuards(AccessorGuards);
            return block;
        }
        
        private string GetAccessibilityValue() {
            return GetAccessibilityValue(Accessibility);
        }

        protected static string GetAccessibilityValue(Accessibility accessibility) {
            // Uses the enum member's name in lower case, so Accessibility.Public becomes "public".
            return accessibility.ToString().Lowercase();
        }

        private string GetInheritanceValue() {
            // Any value not listed falls to the default case and adds no modifier, the same as
            // None.
            switch (Inheritance) {
                case Inheritance.None:
                default: return "";
                case Inheritance.Virtual: return " virtual";
                case Inheritance.Override: return " override";
                case Inheritance.New: return " new";
            }
        }
    }
}
