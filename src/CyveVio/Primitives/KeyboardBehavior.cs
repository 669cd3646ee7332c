/*
 * Handles a few key presses in a WPF TextBox by editing its text and caret directly, giving
 * editor-style indentation with tab stops every four columns. Apply reads the caret line and the
 * line where the selection ends, then handles Return, Tab or Shift+Tab, and End. It returns true
 * when it handled the key and false for every other key or modifier combination. The private
 * helpers work out how many spaces Shift+Tab removes and where.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyveVio.Primitives
{
    static class KeyboardBehavior
    {
        /// <summary>
        /// Returns true when the key was handled here, so the caller can suppress the TextBox's
        /// default handling.
        /// </summary>
        public static bool Apply(TextBox textbox, Key key, ModifierKeys modifiers)
        {
            var line = textbox.GetLineIndexFromCharacterIndex(textbox.SelectionStart);
            var lineStart = textbox.GetCharacterIndexFromLineIndex(line);
            var text = textbox.GetLineText(line);
            var selectionEnd = textbox.SelectionStart + textbox.SelectionLength;
            // Line of the selection's end and that line's first character index; both equal the
            // caret line's values when nothing is selected.
            var lineEnd = textbox.GetLineIndexFromCharacterIndex(selectionEnd);
            var lineEndIndex = textbox.GetCharacterIndexFromLineIndex(lineEnd);

            if (key == Key.Return && modifiers == ModifierKeys.None)
            {
                // Counts only leading spaces, so the new line copies the current indent; a tab
                // character ends the count.
                var index = 0;
                while (index < text.Length && text[index] == ' ')
                    index++;
                InsertIntoTextBox(textbox, Environment.NewLine + text.Substring(0, index));
                return true;
            }
            else if (key == Key.Tab && (modifiers == ModifierKeys.None || modifiers == ModifierKeys.Shift))
            {
                if (textbox.SelectedText.Length == 0)
                {
                    var pos = textbox.CaretIndex - lineStart;

                    if (modifiers == ModifierKeys.None)
                    {
                        // Advances to the next tab stop, for example column 6 inserts 2 spaces to
                        // reach 8, and column 8 inserts a full 4.
                        var spaces = 4 - (pos % 4);
                        InsertIntoTextBox(textbox, new string(' ', spaces));
                    }
                    else if (modifiers == ModifierKeys.Shift && text.Length > 0)
                    {
                        int whitespace, removePosition;
                        CalculateRemovedWhitespaceAndPosition(text, pos, out whitespace, out removePosition);
                        if (whitespace > 0)
                        {
                            textbox.SelectionStart = lineStart + removePosition;
                            textbox.SelectionLength = whitespace;
                            textbox.SelectedText = "";
                        }
                    }
                }
                else if (textbox.SelectedText.Contains(Environment.NewLine) || (textbox.SelectionStart == lineStart && textbox.SelectionLength + Ex.NewLineLength == text.Length))
                {
                    // A selection ending exactly at a line's first character selects nothing on
                    // that line, so the line is left out.
                    if (lineEndIndex - selectionEnd == 0)
                        lineEnd--;

                    // GetLineText keeps each line's break, so the summed lengths span whole lines
                    // and the rebuilt text keeps its breaks.
                    var lines = Enumerable.Range(line, lineEnd - line + 1).Select(i => textbox.GetLineText(i)).ToArray();
                    textbox.SelectionStart = lineStart;
                    textbox.SelectionLength = lines.Sum(l => l.Length);
                    var changeIndent = modifiers == ModifierKeys.None ? (Func<StringBuilder, string, StringBuilder>)((sb, l) => sb.Append(Ex.TabString).Append(l)) :
                                       modifiers == ModifierKeys.Shift ? (Func<StringBuilder, string, StringBuilder>)((sb, l) => sb.Append(l.Substring(CalculateRemovedWhitespace(l, 0)))) :
                                       null;
                    if(changeIndent.HasValue())
                        textbox.SelectedText = lines.Aggregate(new StringBuilder(), changeIndent, sb => sb.ToString());
                }

                // Tab is consumed even when a selection within one line leaves the text unchanged.
                return true;
            }
            else if (key == Key.End && modifiers == ModifierKeys.None)
            {
                // Same rule as for Tab: a selection ending at a line start moves the target back
                // to the previous line.
                if (lineEndIndex > 0 && textbox.SelectionLength > 0)
                {
                    if (lineEndIndex - selectionEnd == 0)
                    {
                        lineEnd--;
                        lineEndIndex = textbox.GetCharacterIndexFromLineIndex(lineEnd);
                    }
                }

                var lastLine = textbox.GetLineText(lineEnd);

                // TrimEnd drops trailing spaces and the line break, so "ab  " followed by a break
                // puts the caret 2 characters into the line.
                var lastNonWhiteSpaceChar = lastLine.TrimEnd().Length;

                textbox.CaretIndex = lineEndIndex + lastNonWhiteSpaceChar;
                return true;
            }

            return false;
        }

        private static void InsertIntoTextBox(TextBox textbox, string text)
        {
            textbox.SelectedText = text;
            // Moves the caret past the inserted text and clears the selection.
            textbox.CaretIndex = textbox.SelectionStart + textbox.SelectionLength;
        }

        private static void CalculateRemovedWhitespaceAndPosition(string line, int position, out int whitespace, out int removePosition)
        {
            whitespace = 0;
            removePosition = position;

            if (position == 0)
            {
                // At column 0, counts up to four leading spaces, and removal starts at the line
                // start.
                while (whitespace < 4 && whitespace < line.Length)
                {
                    if (line[whitespace] == ' ')
                        whitespace++;
                    else
                        break;
                }
            }
            else
            {
                // Distance back to the previous tab stop; with six leading spaces and the caret at
                // column 6 this is 2, so positions 4 and 5 are removed.
                var nextTab = position % 4;
                if (nextTab == 0)
                    nextTab = 4;

                while (removePosition > position - nextTab && line[removePosition - 1] == ' ')
                {
                    removePosition--;
                    whitespace++;
                }
            }
        }

        /// <summary>
        /// The multi-line Shift+Tab calls this with position 0, so each line loses up to four
        /// leading spaces.
        /// </summary>
        private static int CalculateRemovedWhitespace(string line, int position)
        {
            int whitespace, removePosition;
            CalculateRemovedWhitespaceAndPosition(line, position, out whitespace, out removePosition);
            return whitespace;
        }
    }
}
