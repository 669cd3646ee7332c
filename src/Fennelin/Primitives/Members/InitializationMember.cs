/*
 * Writes one assignment statement of the form "scope.Name = value;" and then writes its
 * DependentInitializer, so chained initializers come out one after another. Every constructor
 * funnels into the five-argument private one. A string value becomes a writer action that outputs
 * that text, and the parameter form requires a non-empty type. New instances write the assignment
 * target and use the "this" scope. The extensions it reports combine ReferencedExtensions, those
 * of the dependent chain, and Validation when guards exist.
 */
namespace Fennelin.Primitives.Members {
    using System.Collections.Generic;
    using System.Linq;
    using System;

    /// <summary>
    /// Member for initializing/assigning a value to a variable.
    /// </summary>
    public sealed partial class InitializationMember : TypedMember {
        public const string InstanceMemberScope = @"this";
        public const string OnApplyTemplateMemberScope = @"OnApplyTemplate";

        private readonly List<Guard> guards_ = new List<Guard>();

        private readonly string value_;
        private readonly Action<ICodeWriter> valueWriter_;

        public override bool InlineDoc { get { return false; } }
        public override Extensions UsedExtensions {
            get {
                // A missing dependent is replaced by Empty instead of null; otherwise the
                // dependent's own UsedExtensions runs, which walks the whole chain.
                Extensions extensions = ReferencedExtensions | (DependentInitializer ?? Empty).UsedExtensions;

                if (Guards.Any()) {
                    extensions |= Extensions.Validation;
                }

                return extensions;
            }
        }

        public bool WriteVariableAssignment { get; set; }
        public string MemberScope { get; set; }
        public InitializationMember DependentInitializer { get; set; }
        public Extensions ReferencedExtensions { get; set; }

        public string Value { get { return value_; } }
        /// <summary>
        /// Only the parameter constructor passes a type, and TypedMember requires it to be
        /// non-empty; the other constructors pass "", so a non-empty Type marks a parameter value.
        /// </summary>
        public bool IsParameterValue { get { return Type.Length > 0; } }
        public bool IsInstance { get { return MemberScope == InstanceMemberScope; } }
        public bool IsOnApplyTemplate { get { return MemberScope == OnApplyTemplateMemberScope; } }
        public IEnumerable<Guard> Guards { get { return guards_.AsEnumerable(); } }
        
        /// <summary>
        /// Creates an initialization member with the given unqualified variable name and value.
        /// </summary>
        public InitializationMember(string name, string value)
            : this(name, "", false, value) {}

        /// <summary>
        /// Creates an initialization member for a parameter variable.
        /// </summary>
        public InitializationMember(string name, string parameterType, string parameterName)
            : this(name, parameterType, true, parameterName) {}

        /// <summary>
        /// Creates an initialization member with the given variable name and writer action
        /// that outputs the value for this initializer.
        /// </summary>
        public InitializationMember(string name, Action<ICodeWriter> valueWriter)
            : this(name, "", false, null, valueWriter) {}
        
        /// <summary>
        /// The stored Value and the written text are the same string.
        /// </summary>
        private InitializationMember(string name, string type, bool isTypeRequired, string value)
            : this(name, type, isTypeRequired, value, w => w.Write(value)) {}

        /// <summary>
        /// valueWriter must be non-null. The writer-action constructor passes a null value, so
        /// Value is null for such members.
        /// </summary>
        private InitializationMember(string name, string type, bool isTypeRequired, string value, Action<ICodeWriter> valueWriter)
            : base(name, type, isTypeRequired) {
            Ensure.NotNull(valueWriter);

            value_ = value;
            valueWriter_ = valueWriter;

            WriteVariableAssignment = true;
            MemberScope = InstanceMemberScope;
        }

        public InitializationMember AddGuards(IEnumerable<Guard> newGuards) {
            guards_.AddRange(newGuards);
            return this;
        }

        protected override void WriteCore(ICodeWriter writer) {
            // The OnApplyTemplate scope still targets "this": with Name "Foo" and value "1" it
            // writes "this.Foo = 1;".
            string scope = IsOnApplyTemplate
                ? InstanceMemberScope
                : MemberScope;

            if (WriteVariableAssignment) {
                writer.Write("{0}.{1} = ", scope, Name);
            }

            // When WriteVariableAssignment is false, only the value followed by ";" is written.
            valueWriter_(writer);
            writer.WriteLine(";");

            // write out any initializers that are dependent on this one
            if (DependentInitializer != null) {
                // The dependent is written straight after this statement, and it writes its own
                // dependent in turn.
                DependentInitializer.Write(writer);
            }
        }
    }
}
