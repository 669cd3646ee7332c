/*
 * Lets a single Inline be set or bound on a TextBlock through an attached property, since
 * TextBlock.Inlines is not itself a dependency property. Whenever the attached value changes, the
 * change callback replaces the TextBlock's inline content with the new Inline.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CyveVio.Restricted;

namespace CyveVio.Primitives
{
    public class InlineItemBehavior : DependencyObject
    {
        static InlineItemBehavior()
        {
            // Registering in the static constructor assigns InlineProperty before any GetInline or
            // SetInline call can use it.
            InlineProperty = DependencyProperty
                .RegisterAttached(
                    "Inline",
                    typeof(Inline),
                    typeof(InlineItemBehavior),
                    new PropertyMetadata(null, InlineChanged));
        }
        public static Inline GetInline(TextBlock element)
        {
            element.GuardParam("element").NotNull();

            return (Inline)element.GetValue(InlineProperty);
        }
        public static void SetInline(TextBlock element, Inline value)
        {
            element.GuardParam("element").NotNull();

            element.SetValue(InlineProperty, value);
        }
        
        public static readonly DependencyProperty InlineProperty;
        
        private static void InlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast limits this property to TextBlock targets; attaching it to any other
            // DependencyObject throws InvalidCastException here.
            var textBlock = (TextBlock)d;
            var inlines = textBlock.Inlines;
            // The callback runs after the store, so GetInline already returns the new value, the
            // same as e.NewValue.
            var inline = GetInline(textBlock);
            // Clearing first matters because an Inline can belong to only one collection; a value
            // set to null leaves the collection empty.
            inlines.Clear();
            if (inline != null)
            {
                inlines.Add(inline);
            }
        }
    }
}
