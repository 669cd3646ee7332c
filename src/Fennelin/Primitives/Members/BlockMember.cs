namespace Fennelin.Primitives.Members {
    using System.Collections.Generic;
    using System.Linq;
    using System;

    /// <summary>
    /// Represents a block construct with a header / name and a content body.
    /// </summary>
    public sealed class BlockMember : Member {
        /// <summary>
        /// Guards make the block take the multi-line form and switch UsedExtensions to Validation.
        /// </summary>
        private readonly List<Guard> guards_ = new List<Guard>();

        private readonly string contentValue_;
        private readonly Action<ICodeWriter> content_;

        public override Extensions UsedExtensions {
            get {
                // A block with at least one guard reports the Validation extension; otherwise it
                // reports none.
                return Guards.Any() ? Extensions.Validation : Extensions.None;
            }
        }

        public bool WriteName { get; set; }
        public Action<ICodeWriter> PreContent { get; set; }
        public string ContentValue { get { return contentValue_; } }
        public Action<ICodeWriter> Content { get { return content_; } }
        public IEnumerable<Guard> Guards { get { return guards_.AsEnumerable(); } }
        
        /// <summary>
        /// A null content string is stored as empty, so the compact form writes just "{ }".
        /// </summary>
        public BlockMember(string name, string content) : base(name) {
            contentValue_ = content ?? "";
            content_ = null;
        }

        /// <summary>
        /// This content action is required, which always forces the multi-line form when written.
        /// </summary>
        public BlockMember(string name, Action<ICodeWriter> content) : base(name) {
            Ensure.NotNull(content);
            contentValue_ = "";
            content_ = content;
        }

        public BlockMember AddGuards(IEnumerable<Guard> newGuards) {
            guards_.AddRange(newGuards);
            return this;
        }

        public BlockMember AddGuards(params Guard[] newGuards) {
            return AddGuards(newGuards.AsEnumerable());
        }

        protected override void WriteCore(ICodeWriter writer) {
            // The compact one-line form is used only when there is no pre-content, no content
            // action and no guard; with name "get" and value "return x;" it writes "get { return
            // x; }".
            if (PreContent == null && Content == null && !Guards.Any()) {
                if (WriteName) {
                    writer.Write(Name + " "); // ex: 'class MyClass '
                }

                // single statement method
                writer.Write("{ "); // '{'
                if (ContentValue.Length > 0) {
                    writer.Write(ContentValue + " "); // ' content '
                }

                writer.WriteLine("}"); // ' }'
            } else {
                // more than a couple statements, write full method
                if (WriteName) {
                    writer.WriteLine(Name); // writes 'class MyClass'
                }

                // Order inside the braces is fixed: pre-content, a blank line, guards, the content
                // string, then the content action, so guards run before any body code.
                using (Enclose.Braces(writer)) // { ... }
                {
                    // until we need to write multiline things in the value
                    // or until we introduce a builder here, it is
                    // the writer's responsibility to handle additional indentation.
                    if (PreContent != null) {
                        PreContent(writer);
                        writer.WriteLine(); // empty line before the modifications.
                    }

                    Guard.WriteGuards(writer, Guards);

                    if(ContentValue.Length > 0) {
                        writer.WriteLine(ContentValue);
                    }

                    if(Content != null) {
                        Content(writer);
                    }
                }
            }
        }
    }
}
