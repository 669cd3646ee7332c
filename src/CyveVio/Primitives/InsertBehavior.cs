/*
 * Inserts text into the editor, leaves the caret after it and scrolls there. With nothing
 * selected, the insertion point is first moved to the start of a chosen line: the first line at or
 * after the caret that begins with Ex.TabString followed by a dot, else the first such line before
 * the caret, else the first line directly after a line starting with "Partial", else the caret's
 * own line. Selected text is simply replaced.
 */
using System;
using System.Linq;

namespace CyveVio.Primitives
{
    internal static class InsertBehavior
    {
        private static readonly string TabbedDeclaration = Ex.TabString + '.';

        public static void Insert(BindableTextEditor editor, string text)
        {
            if(editor.SelectionLength == 0)
            {
                int lineIndex = GetInsertLine(editor);

                // The offset is the line's first character, so the text goes in ahead of that
                // line's existing content.
                int offset = editor.GetCharacterIndexFromLineIndex(lineIndex);
                editor.SelectionStart = offset;
            }
            editor.SelectedText = text;

            // The caret lands just after the inserted text, so the scroll targets the line where
            // the insertion ends.
            editor.SelectionLength = 0;
            editor.SelectionStart += text.Length;
            
            int line = editor.GetLineIndexFromCharacterIndex(editor.SelectionStart);

            editor.ScrollToLine(line);
        }

        private static bool IsDeclarationPosition(BindableTextEditor editor, int lineIndex)
        {
            string lineText = editor.GetLineText(lineIndex);
            return lineText.StartsWith(TabbedDeclaration);
        }

        private static bool IsAfterPartial(BindableTextEditor editor, int lineIndex)
        {
            if(lineIndex <= 0)
                return false;

            string lineText = editor.GetLineText(lineIndex - 1);
            return lineText.StartsWith("Partial");
        }

        private static int? FindInsertLine(BindableTextEditor editor, Func<BindableTextEditor, int, bool> canInsert, int start, int end)
        {
            // end is exclusive; when start equals end the range is empty and FirstOrDefault over
            // int? yields null, meaning no line was found.
            int count = end - start;
            return Enumerable.Range(start, count)
                .Where(lineIndex => canInsert(editor, lineIndex))
                .Select(lineIndex => (int?)lineIndex)
                .FirstOrDefault();
        }

        private static int? FindInsertLine(BindableTextEditor editor, Func<BindableTextEditor, int, bool> canInsert)
        {
            return FindInsertLine(editor, canInsert, 0, editor.LineCount);
        }

        private static int GetInsertLine(BindableTextEditor editor)
        {
            int currentLineIndex = editor.GetLineIndexFromCharacterIndex(editor.SelectionStart);

            // Try to find a place to insert the declarations in this order:
            // 1. On a declaration after the current line
            int? lineIndex = FindInsertLine(editor, IsDeclarationPosition, currentLineIndex, editor.LineCount);
            if(lineIndex == null)
            {
                // 2. On a declaration before the current line
                lineIndex = FindInsertLine(editor, IsDeclarationPosition, 0, currentLineIndex);
                if(lineIndex == null)
                {
                    // 3. After a line starting with Partial
                    lineIndex = FindInsertLine(editor, IsAfterPartial);
                    if(lineIndex == null)
                        return currentLineIndex;
                }
            }

            return lineIndex.Value;
        }
    }
}
