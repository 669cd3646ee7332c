/*
 * Represents a C# attribute line in generated code. The static constructor builds shared
 * instances, and the Custom and SuppressMessage factories build others. WriteCore writes the name
 * in brackets with positional arguments followed by "Key = Value" named arguments, then a newline.
 * The empty instance writes nothing at all.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System;

namespace Fennelin.Primitives.Members
{
    public sealed class AttributeMember : Member
    {
        private const string AttributeSuffix = "Attribute";

        public static readonly AttributeMember EmptyAttribute;
        public static readonly AttributeMember EditorBrowsableNever;
        public static readonly AttributeMember SuppressUnusedPartialParameters;
        public static readonly AttributeMember SuppressStaticMembersInGenericTypes;
        private static readonly string SuppressMessageTypeName;

        private readonly bool isEmpty_;
        private readonly string[] positionalArguments_;
        private readonly Dictionary<string, string> namedArguments_ = new Dictionary<string, string>();

        /// <summary>
        /// Static fields are assigned in order here. SuppressMessageTypeName must be set before the
        /// two SuppressMessage calls below, because SuppressMessage reads it.
        /// </summary>
        static AttributeMember()
        {
            EmptyAttribute = new AttributeMember();
            SuppressMessageTypeName = typeof(SuppressMessageAttribute).FullName;
            // The single positional argument is the fully qualified enum member,
            // "System.ComponentModel.EditorBrowsableState.Never".
            EditorBrowsableNever = new AttributeMember(typeof(EditorBrowsableAttribute).FullName, typeof(EditorBrowsableState).FullName + "." + EditorBrowsableState.Never);
            SuppressUnusedPartialParameters = SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", "Partial method definitions are not required to use method parameters.");
            SuppressStaticMembersInGenericTypes = SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", "Part of standard property implementation.");
        }

        public override Extensions UsedExtensions { get { return Extensions.None; } }

        public IEnumerable<string> PositionalArguments { get { return positionalArguments_.AsEnumerable(); } }
        public IDictionary<string, string> NamedArguments { get { return namedArguments_; } }

        private AttributeMember(string name, params string[] positionalArguments)
            : base(name)
        {
            Ensure.NotNull(positionalArguments);

            positionalArguments_ = positionalArguments;
            isEmpty_ = false;
        }

        /// <summary>
        /// The empty instance borrows Member.Empty's name and has no arguments; isEmpty_ makes
        /// WriteCore emit nothing.
        /// </summary>
        private AttributeMember()
            : base(Empty.Name)
        {
            positionalArguments_ = new string[0];
            isEmpty_ = true;
        }

        /// <summary>
        /// A trailing "Attribute" suffix is removed, so "ObsoleteAttribute" becomes "Obsolete";
        /// names without the suffix are kept as given.
        /// </summary>
        public static AttributeMember Custom(string typeName, params string[] positionalArguments)
        {
            if (typeName.EndsWith(AttributeSuffix))
            {
                typeName = typeName.Substring(0, typeName.Length - AttributeSuffix.Length);
            }

            return new AttributeMember(typeName, positionalArguments);
        }

        public static AttributeMember SuppressMessage(string category, string id, string justification)
        {
            // All three texts are escaped with TypeRepository.EscapeString before use; category
            // and id become positional arguments and justification becomes the named argument
            // Justification.
            id = TypeRepository.EscapeString(id);
            category = TypeRepository.EscapeString(category);
            justification = TypeRepository.EscapeString(justification);
            var result = new AttributeMember(SuppressMessageTypeName, category, id);
            result.NamedArguments.Add("Justification", justification);
            return result;
        }

        public static AttributeMember SuppressMessage(string category, string id, string messageId, string justification)
        {
            // MessageId is added as a second named argument, so it is written after Justification.
            messageId = TypeRepository.EscapeString(messageId);
            var attribute = SuppressMessage(category, id, justification);
            attribute.NamedArguments.Add("MessageId", messageId);
            return attribute;
        }

        protected override void WriteCore(ICodeWriter writer)
        {
            if (isEmpty_) return;
            using (Enclose.Brackets(writer))
            {
                writer.Write(Name);
                using (Enclose.Parenthesis(writer))
                {
                    Util.Iterate(PositionalArguments,
                        (i, last) => writer.Write(", "),
                        (i, arg) => writer.Write(arg));
                    // A comma between the two lists is written only when both are non-empty; for
                    // example, SuppressMessage produces category, id, Justification = text.
                    if (PositionalArguments.Any() && NamedArguments.Any()) writer.Write(", ");
                    Util.Iterate(NamedArguments,
                        (i, last) => writer.Write(", "),
                        (i, arg) => writer.Write(arg.Key + " = " + arg.Value));
                }
            }
            // Ends the line after the closing bracket, so each attribute sits on its own line.
            writer.WriteLine();
        }
    }
}
