/*
 * Collects the constructor arguments for a dependency property's metadata and writes a "new
 * XxxMetadata(...)" expression. Each added argument can demand a richer metadata class, and the
 * kind only ever rises. Write picks the type name by the kind's integer value from three names
 * looked up through the TypeRepository at construction. Outside Silverlight, a validation handler
 * is written after the closing parenthesis as a further argument.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

namespace Fennelin.Primitives
{
    public sealed class DependencyPropertyMetadata
    {
        private DependencyPropertyMetadataKind metadataKind_;
        private readonly string[] MetadataTypeNames;
        private readonly bool silverlight_;

        private readonly List<string> metadataArguments_ = new List<string>();

        public bool Silverlight
        {
            [DebuggerStepThrough]
            get { return silverlight_; }
        }

        public DependencyPropertyMetadataKind MetadataKind
        {
            [DebuggerStepThrough]
            get { return metadataKind_; }
        }

        public Extensions UsedExtensions { [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly", Justification = "For future use.")] get; set; }
        public bool InlineSingleArgument { get; set; }
        public string CoerceHandler { get; set; }
        public string ChangedHandler { get; set; }
        public string ValidationHandler { get; set; }

        public DependencyPropertyMetadata(TypeRepository typeRepository, bool silverlight)
        {
            silverlight_ = silverlight;
            metadataKind_ = DependencyPropertyMetadataKind.Base;
            // Order matters: entries 0, 1 and 2 must match the integer values of the metadata
            // kinds, because Write uses (int)MetadataKind as the index.
            MetadataTypeNames = new[]
            {
                typeRepository.GetTypeName(typeof(PropertyMetadata)),
                typeRepository.GetTypeName(typeof(UIPropertyMetadata)),
                typeRepository.GetTypeName(typeof(FrameworkPropertyMetadata))
            };
        }

        public void AddMetadataArgument(string argument, DependencyPropertyMetadataKind minimumMetadataKind)
        {
            if (string.IsNullOrEmpty(argument))
            {
                return;
            }

            metadataArguments_.Add(argument);
            // The kind only moves upward, so the most demanding argument decides the type. Adding
            // an argument for a lower kind after a higher one keeps the higher kind.
            if (minimumMetadataKind > MetadataKind)
            {
                metadataKind_ = minimumMetadataKind;
            }
        }

        public void Write(ICodeWriter writer)
        {
            var metadataType = MetadataTypeNames[(int)MetadataKind];
            writer.Write("new {0}", metadataType);
            using (Enclose.Parenthesis(writer))
            {
                // With InlineSingleArgument set and exactly one argument, the call stays on one
                // line, e.g. new PropertyMetadata(OnChanged). Any other count, including zero,
                // uses the indented multi-line form.
                if (InlineSingleArgument && metadataArguments_.Count == 1)
                {
                    writer.Write(metadataArguments_.Single());
                }
                else
                {
                    using (Enclose.NewLine(writer))
                    using (Enclose.Indent(writer))
                    {
                        // Iterate gets a delegate that ends the line with a comma and a delegate
                        // that writes each argument.
                        metadataArguments_.Iterate((i, last) => writer.WriteLine(","), (i, a) => writer.Write(a));
                    }
                }
            }

            // The validation handler is written outside the parentheses, so it becomes the next
            // argument of the surrounding call rather than part of the metadata. For Silverlight
            // it is dropped entirely.
            var validation = Silverlight ? null : ValidationHandler;
            if (validation != null)
            {
                writer.WriteLine(",");
                writer.Write(validation);
            }
        }
    }
}
