using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;

namespace CyveVio.Primitives
{
    internal static class SearchBehavior
    {
        #region Search Function

        private delegate bool Searcher(string text, int start, out LineMatch match);

        private sealed class LineMatch
        {
            public readonly string Match;
            public readonly int Start;
            public readonly string[] Captures;

            public int Length
            {
                get { return this.Match.Length; }
            }
            public bool Success
            {
                // Zero-length regex matches count as no match, so patterns that can match empty
                // text never select anything.
                get { return this.Start >= 0 && this.Length > 0; }
            }

            public LineMatch(string match, int start) : this(match, start, new[] { match }) { }

            public LineMatch(string match, int start, IEnumerable<string> captures)
            {
                this.Match = match;
                // An empty match is turned into a failure by forcing Start to -1.
                this.Start = match.Length > 0 ? start : -1;
                this.Captures = captures.ToArray();
            }

            public override string ToString()
            {
                if(!this.Success)
                    return "";
                
                return this.Match + " (" + this.Start + ")";
            }
        }

        private sealed class SearchMatch
        {
            public readonly DocumentLine Line;
            public readonly int LineIndex;
            public readonly int Start;
            public readonly int Length;

            public SearchMatch(DocumentLine line, LineMatch match)
            {
                Line = line;
                LineIndex = line.LineNumber - 1;
                Start = match.Start;
                Length = match.Length;
            }

            public override string ToString()
            {
                return string.Format("SearchMatch: LineIndex={0}, Start={1}, Length={2}", LineIndex, Start, Length);
            }
        }

        public static void Search(SearchWindow window, BindableTextEditor editor, SearchData search, bool? findNext)
        {
            // We're in replace mode and the findNext parameter wasn't specified.
            bool findOnly = !findNext.HasValue && !search.IsFindOperation;
            bool next = findNext ?? search.Next;

            // Replace all runs only in replace mode when no direction was forced. It walks every
            // line from its start, so it always searches forward.
            var searcher = GetSearcher(search.Find, next || (findOnly && search.All), search.UseRegex, search.CaseSensitive);
            bool foundText = findOnly && search.All ? ReplaceAll(editor, search, searcher) : FindReplace(editor, search, searcher, next, findOnly);

            if(!foundText)
            {
                // When the search window is hidden the message is shown over its owner.
                Window parent = window.IsVisible ? window : window.Owner;
                MessageBox.Show(parent, "The specified text was not found.", "Search", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private static bool ReplaceAll(BindableTextEditor editor, SearchData search, Searcher searcher)
        {
            var allLines = Enumerable
                .Range(0, editor.LineCount)
                .Select(i => editor.Document.Lines[i]);

            // A null first index starts every line from its edge, so all matches in the document
            // are collected.
            var matches = GetMatches(editor, searcher, allLines, true, null);
            var matchesPerLine = matches.GroupBy(match => match.LineIndex).OrderBy(group => group.Key).ToArray();

            bool foundText = matchesPerLine.Any();
            if(foundText)
            {
                // Process each line, replacing the matches found on it
                int i = 0;
                var lines = new string[editor.LineCount];
                for(int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
                {
                    string text = editor.GetLineText(lineIndex);
                    if(i < matchesPerLine.Length && matchesPerLine[i].Key == lineIndex)
                    {
                        // Process the matches in reverse so the indexes don't move when we replace the text
                        var matchesInLine = matchesPerLine[i].OrderBy(match => -match.Start).ToArray();
                        i++;

                        var textBuilder = new StringBuilder(text);
                        foreach(SearchMatch matchInLine in matchesInLine)
                        {
                            textBuilder.Remove(matchInLine.Start, matchInLine.Length);
                            textBuilder.Insert(matchInLine.Start, search.Replace);
                        }
                        text = textBuilder.ToString();
                    }

                    lines[lineIndex] = text;
                }

                // Replace the whole text with the new one in a single edit
                string newText = string.Join(Environment.NewLine, lines);
                // Setting the whole text makes one edit, but line endings become
                // Environment.NewLine throughout.
                editor.Document.Text = newText;
            }

            return foundText;
        }

        private static bool FindReplace(BindableTextEditor editor, SearchData search, Searcher searcher, bool next, bool isReplace)
        {
            // Get current line index by selection start.
            int currentLine = editor.GetLineIndexFromCharacterIndex(editor.SelectionStart);
            var currentLineValue = editor.Document.Lines[currentLine];

            bool foundText = false;

            // Handle selection text replacements
            LineMatch lineMatch;
            // In replace mode a selection that itself matches is replaced before searching for the
            // next match.
            if(isReplace && searcher(editor.SelectedText, 0, out lineMatch))
            {
                foundText = true;
                editor.SelectedText = search.Replace;
                
                // Continue the search after the replaced text
                editor.SelectionStart += editor.SelectionLength;
                editor.SelectionLength = 0;
            }

            var lines = GetLines(editor, currentLine, next, search.Wrap);
            var matches = GetMatches(editor, searcher, lines, currentLineValue.Offset, next);
            var match = matches.FirstOrDefault();

            if(match != null)
            {
                // Navigate to result
                var line = match.Line;
                int offset = line.Offset + match.Start;
                int length = match.Length;

                // Reselecting the match that is already selected counts as not found unless a
                // replacement happened above.
                foundText = editor.SelectionStart != offset || editor.SelectionLength != length;

                editor.Select(offset, length);
                editor.ScrollTo(line.LineNumber, match.Start);
            }
            
            return foundText;
        }

        private static IEnumerable<SearchMatch> GetMatches(BindableTextEditor editor, Searcher searcher, IEnumerable<DocumentLine> lines, int currentLineOffset, bool next)
        {
            // Start the search from the selection
            int firstChar = editor.SelectionStart + (next ? 0 : editor.SelectionLength - 1);
            int? firstIndex = firstChar - currentLineOffset;

            int step = next ? 1 : -1;

            // With no selection the search starts at the caret, so a forward match may start there
            // and a backward one may end there. With text selected, the first step of the loop moves
            // one character past it, so the selected match is not found again.
            if(editor.SelectionLength == 0)
                firstIndex -= step;

            return GetMatches(editor, searcher, lines, next, firstIndex);
        }

        private static IEnumerable<SearchMatch> GetMatches(BindableTextEditor editor, Searcher searcher, IEnumerable<DocumentLine> lines, bool next, int? firstIndex)
        {
            int step = next ? 1 : -1;

            foreach(var line in lines)
            {
                string text = editor.Document.GetText(line);

                // Note that we want to preserve the index between lines, for wrap purposes
                int start = firstIndex ?? (next ? -1 : text.Length);
                firstIndex = null;

                LineMatch lineMatch;
                // Each pass steps one character past the last match start, so a match is never
                // reported twice; the loop stops at either end of the line or when the searcher
                // fails.
                for(int index = start; (index += step) >= 0 && index < text.Length && searcher(text, index, out lineMatch); index = lineMatch.Start)
                {
                    yield return new SearchMatch(line, lineMatch);
                }
            }
        }

        private static Searcher GetSearcher(string find, bool next, bool useRegex, bool caseSensitive)
        {
            if(useRegex)
            {
                var options = RegexOptions.Singleline;
                if(!caseSensitive)
                    options |= RegexOptions.IgnoreCase;

                Func<IEnumerable<Match>, int, Match> filter;

                if(next)
                {
                    // Forward searches take the first match starting at or after the index.
                    filter = (ms, i) => ms.FirstOrDefault(m => m.Index >= i);
                }
                else
                {
                    // Backward searches take the last match whose last character is at or before
                    // the index, as LastIndexOf does.
                    filter = (ms, i) => ms.LastOrDefault(m => m.Index + m.Length - 1 <= i);
                }

                return (string t, int i, out LineMatch lm) =>
                {
                    // The pattern is matched against the whole line on each call, so a lookbehind
                    // can see text before the index.
                    var ms = Regex.Matches(t, find, options);
                    var m = filter(ms.Cast<Match>(), i) ?? Match.Empty;
                    var captures = m.Groups.Cast<Group>().SelectMany(group => group.Captures.Cast<Capture>()).Select(c => c.Value);
                    lm = new LineMatch(m.Value, m.Index, captures);
                    return lm.Success;
                };
            }

            var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return (string t, int i, out LineMatch lm) =>
            {
                // LastIndexOf searches backward from i, so the match may end at i but never
                // after it.
                int index = next ? t.IndexOf(find, i, comparison) : t.LastIndexOf(find, i, comparison);
                lm = new LineMatch(find, index);
                return lm.Success;
            };
        }

        private static IEnumerable<DocumentLine> GetLines(BindableTextEditor editor, int currentLine, bool next, bool wrap)
        {
            // First get the line indexes for the specified direction
            IEnumerable<int> lineIndexes;
            if(next)
            {
                lineIndexes = Enumerable.Range(currentLine, editor.LineCount - currentLine);
                if(wrap)
                {
                    // Wrap around and add the current line once more at the end
                    var firstLines = Enumerable.Range(0, currentLine);
                    // The current line is visited again at the end so matches before the caret on
                    // that line are reached after wrapping.
                    lineIndexes = lineIndexes.Concat(firstLines).Concat(new[] { currentLine });
                }
            }
            else
            {
                int end = currentLine + 1;

                lineIndexes = Enumerable.Range(0, end).Reverse();
                if(wrap)
                {
                    // Wrap around and add the current line once more at the end
                    var lastLines = Enumerable.Range(end, editor.LineCount - end).Reverse().Concat(new[] { currentLine });
                    lineIndexes = lineIndexes.Concat(lastLines);
                }
            }

            // Now map the lines indexes to DocumentLine
            return lineIndexes.Select(i => editor.Document.Lines[i]);
        }

        #endregion
    }
}
