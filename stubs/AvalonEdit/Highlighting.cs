// Stand-in for AvalonEdit's highlighting loader: reads an .xshd definition's name; it does no colouring.
// Only the members CyveVio calls are here.
using System.Xml;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    public interface IHighlightingDefinitionReferenceResolver
    {
    }

    internal sealed class HighlightingDefinition : IHighlightingDefinition
    {
        public HighlightingDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public sealed class XshdSyntaxDefinition
    {
        public string Name { get; set; }
    }

    public static class HighlightingLoader
    {
        public static XshdSyntaxDefinition LoadXshd(XmlReader reader)
        {
            reader.MoveToContent();
            if (reader.LocalName != "SyntaxDefinition")
                throw new XmlException("Expected a SyntaxDefinition element, found " + reader.LocalName + ".");
            return new XshdSyntaxDefinition { Name = reader.GetAttribute("name") };
        }

        public static IHighlightingDefinition Load(XshdSyntaxDefinition syntaxDefinition, IHighlightingDefinitionReferenceResolver resolver)
        {
            // This stub keeps only the name and ignores the resolver, unlike AvalonEdit, whose
            // Load builds the definition's colours and rules.
            return new HighlightingDefinition(syntaxDefinition.Name);
        }
    }
}
