// Stand-in for AvalonEdit's TextDocument: its text and the lines read from it. Only the members CyveVio calls are here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICSharpCode.AvalonEdit.Document
{
    public sealed class TextDocument
    {
        private string text_ = "";
        private IList<DocumentLine> lines_ = new[] { new DocumentLine(0, 0, 1) };

        public event EventHandler TextChanged;

        public string Text
        {
            get { return text_; }
            set
            {
                value = value ?? "";
                if (text_ != value)
                {
                    text_ = value;
                    lines_ = ReadLines(value);
                    TextChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The lines in order; the list index is the line number less one.
        /// </summary>
        public IList<DocumentLine> Lines { get { return lines_; } }

        public int LineCount { get { return lines_.Count; } }

        /// <summary>
        /// The line's text without its line break.
        /// </summary>
        public string GetText(DocumentLine line)
        {
            return text_.Substring(line.Offset, line.Length);
        }

        public DocumentLine GetLineByOffset(int offset)
        {
            if (offset < 0 || offset > text_.Length)
                throw new ArgumentOutOfRangeException("offset");
            return lines_.Last(line => line.Offset <= offset);
        }

        private static IList<DocumentLine> ReadLines(string text)
        {
            var lines = new List<DocumentLine>();
            int start = 0;
            for (int i = 0; i < text.Length; ++i)
            {
                if (text[i] == '\r' || text[i] == '\n')
                {
                    lines.Add(new DocumentLine(start, i - start, lines.Count + 1));
                    if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        ++i;
                    start = i + 1;
                }
            }
            lines.Add(new DocumentLine(start, text.Length - start, lines.Count + 1));
            return lines;
        }
    }

    public sealed class DocumentLine
    {
        internal DocumentLine(int offset, int length, int lineNumber)
        {
            Offset = offset;
            Length = length;
            LineNumber = lineNumber;
        }

        public int Offset { get; private set; }
        /// <summary>
        /// The length without the line break.
        /// </summary>
        public int Length { get; private set; }
        public int LineNumber { get; private set; }
    }
}
