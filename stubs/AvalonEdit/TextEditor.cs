// Stand-in for AvalonEdit's TextEditor: a Control that shows and edits its TextDocument in a TextBox it hosts.
// Only the members CyveVio calls are here.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : Control
    {
        private readonly TextArea textArea_ = new TextArea();
        private readonly TextDocument document_ = new TextDocument();
        private readonly TextEditorOptions options_ = new TextEditorOptions();

        /// <summary>
        /// What Tab inserts when tabs are converted to spaces.
        /// </summary>
        private const string IndentationString = "    ";

        public TextEditor()
        {
            textArea_.Document = document_;
            textArea_.TextChanged += (sender, e) =>
            {
                document_.Text = textArea_.Text;
                OnTextChanged(EventArgs.Empty);
            };
            document_.TextChanged += (sender, e) =>
            {
                if (textArea_.Text != document_.Text)
                {
                    textArea_.Text = document_.Text;
                }
            };
            textArea_.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.None && options_.ConvertTabsToSpaces)
                {
                    int start = textArea_.SelectionStart;
                    textArea_.SelectedText = IndentationString;
                    textArea_.Select(start + IndentationString.Length, 0);
                    e.Handled = true;
                }
            };
            AddVisualChild(textArea_);
            AddLogicalChild(textArea_);
        }

        public event EventHandler TextChanged;

        public TextDocument Document { get { return document_; } }
        public TextArea TextArea { get { return textArea_; } }
        public TextEditorOptions Options { get { return options_; } }
        /// <summary>
        /// In this stub the highlighting definition is only stored and no text is coloured, unlike
        /// AvalonEdit, where setting it highlights the shown text.
        /// </summary>
        public IHighlightingDefinition SyntaxHighlighting { get; set; }
        /// <summary>
        /// Only stored in this stub; AvalonEdit shows a line number margin when this is true.
        /// </summary>
        public bool ShowLineNumbers { get; set; }

        public string Text
        {
            get { return document_.Text; }
            set { document_.Text = value ?? ""; }
        }

        public bool IsReadOnly
        {
            get { return textArea_.IsReadOnly; }
            set { textArea_.IsReadOnly = value; }
        }

        public int LineCount { get { return document_.LineCount; } }

        public int SelectionStart
        {
            get { return textArea_.SelectionStart; }
            set { textArea_.SelectionStart = value; }
        }

        public int SelectionLength
        {
            get { return textArea_.SelectionLength; }
            set { textArea_.SelectionLength = value; }
        }

        public string SelectedText
        {
            get { return textArea_.SelectedText; }
            set { textArea_.SelectedText = value; }
        }

        public void Select(int start, int length)
        {
            textArea_.Select(start, length);
        }

        /// <summary>
        /// Line numbers are one-based, as in the document.
        /// </summary>
        public void ScrollToLine(int line)
        {
            textArea_.ScrollToLine(Math.Max(0, Math.Min(line, LineCount) - 1));
        }

        public void ScrollTo(int line, int column)
        {
            // The column is ignored in this stub, which only scrolls to the line; AvalonEdit's
            // ScrollTo also brings the column into view.
            ScrollToLine(line);
        }

        public void LineUp()
        {
            textArea_.LineUp();
        }

        public void LineDown()
        {
            textArea_.LineDown();
        }

        protected virtual void OnTextChanged(EventArgs e)
        {
            TextChanged?.Invoke(this, e);
        }

        protected override int VisualChildrenCount { get { return 1; } }

        protected override Visual GetVisualChild(int index)
        {
            return textArea_;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            textArea_.Measure(constraint);
            return textArea_.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            textArea_.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }

    public class TextEditorOptions
    {
        public bool AllowScrollBelowDocument { get; set; }
        /// <summary>
        /// Only stored in this stub; in AvalonEdit it lets the view scroll past the last line of
        /// the document.
        /// </summary>
        public bool ConvertTabsToSpaces { get; set; }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>
    /// The editing surface: a plain TextBox, so command and input bindings added to it take effect.
    /// </summary>
    public class TextArea : TextBox
    {
        public TextArea()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            // Find Next and Replace select matches while the Find window is active.
            IsInactiveSelectionHighlightEnabled = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            TextView = new Rendering.TextView(this);
        }

        public Rendering.TextView TextView { get; private set; }

        internal TextDocument Document { get; set; }
    }
}

namespace ICSharpCode.AvalonEdit.Rendering
{
    public class TextView
    {
        private readonly Editing.TextArea textArea_;

        internal TextView(Editing.TextArea textArea)
        {
            textArea_ = textArea;
        }

        public double VerticalOffset { get { return textArea_.VerticalOffset; } }

        /// <summary>
        /// One visual line for each document line the text box shows; all lines before it is laid out.
        /// </summary>
        public System.Collections.Generic.IList<VisualLine> VisualLines
        {
            get
            {
                var lines = textArea_.Document.Lines;
                int first = Math.Max(0, textArea_.GetFirstVisibleLineIndex());
                int last = textArea_.GetLastVisibleLineIndex();
                last = last < first ? lines.Count - 1 : Math.Min(last, lines.Count - 1);
                return lines.Skip(first).Take(last - first + 1).Select(line => new VisualLine(line)).ToList();
            }
        }
    }

    public class VisualLine
    {
        internal VisualLine(DocumentLine line)
        {
            LastDocumentLine = line;
        }

        public DocumentLine LastDocumentLine { get; private set; }
    }
}
