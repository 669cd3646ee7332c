/*
 * Generates indented source text. The abstract writer tracks whether output is at the start of a
 * line, and writes the stacked indent strings only there, before the first text of that line.
 * Derived writers supply only the raw append operations. Indents are pushed with a disposable that
 * pops them, so nesting follows `using` scopes. The StringBuilder-backed writer collects all
 * output and can return it whole or split into lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Fennelin.Primitives
{
    public abstract class CodeWriter : ICodeWriter
    {
        /// <summary>
        /// Innermost indent is on top; all entries are written in sequence at the start of each
        /// indented line.
        /// </summary>
        readonly Stack<string> indents_ = new Stack<string>();

        /// <summary>
        /// True when the next text starts a new line; starts true so the first line is indented.
        /// </summary>
        bool afterNewline_ = true;

        public IDisposable PushIndent(string indent)
        {
            indents_.Push(indent);
            // Disposing the result pops whatever is on top, so indents must be disposed in reverse
            // order of pushing.
            return new Indent(() => indents_.Pop());
        }

        public void Write(string value)
        {
            WriteIndent();
            WriteCore(value);
        }

        public void Write(string format, params object[] args)
        {
            var value = string.Format(format, args);
            Write(value);
        }

        public void WriteUnindented(string format, params object[] args)
        {
            // The newline breaks out of the current line. Clearing the flag first makes the Write
            // below skip all indents.
            var newLine = afterNewline_ ? "" : Environment.NewLine;
            afterNewline_ = false;
            Write(newLine + format, args);
        }

        public void WriteLine()
        {
            // An empty line gets no indent, so blank lines carry no trailing indent text.
            WriteLineCore("");
            afterNewline_ = true;
        }

        public void WriteLine(string value)
        {
            // Indents the line if at its start, then marks that the next write follows a newline.
            WriteIndent(true);
            WriteLineCore(value);
        }

        public void WriteLine(string format, params object[] args)
        {
            var value = string.Format(format, args);
            WriteLine(value);
        }

        public void WriteLineUnindented(string format, params object[] args)
        {
            WriteUnindented(format, args);
            WriteLine();
        }

        protected abstract void WriteCore(string value);

        protected abstract void WriteLineCore(string value);

        void WriteIndent(bool willBeAfterNewline = false)
        {
            if (afterNewline_)
            {
                // Stack enumerates top-first, so Reverse writes the outermost indent first. With "
                // " pushed, then "//", the line starts with "  //".
                foreach (var indent in indents_.Reverse())
                    WriteCore(indent);
            }
            afterNewline_ = willBeAfterNewline;
        }

        sealed class Indent : IDisposable
        {
            readonly Action dispose_;

            public Indent(Action dispose)
            {
                dispose_ = dispose;
            }

            public void Dispose()
            {
                dispose_();
            }
        }
    }

    public sealed class StringBuilderCodeWriter : CodeWriter
    {
        public static readonly string[] EmptyLines = { "" };

        readonly StringBuilder writer_ = new StringBuilder();

        public override string ToString()
        {
            return writer_.ToString();
        }

        public string[] GetLines()
        {
            // Output ending with a newline gives a final empty element.
            return ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        protected override void WriteCore(string value)
        {
            writer_.Append(value);
        }

        protected override void WriteLineCore(string value)
        {
            writer_.AppendLine(value);
        }
    }
}
