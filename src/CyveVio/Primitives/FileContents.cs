/*
 * Loads a text file into a bindable Content property, tracks whether it has been edited since the
 * last load or save, and writes it back. Read formats each line as it loads: in .tt files, lines
 * inside a "<#" code block get their parentheses respaced by a chain of regex rewrites, and tabs
 * become Ex.TabString. Every change to Content passes through ContentPropertyChanged, which
 * compares it with the text kept by the last Read or save to set IsModified, and a change of
 * IsModified refreshes StatusName. GetReferences and SaveShadow collect include-file paths from
 * directive lines, and SaveShadow also writes a copy whose includes name only the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

using CyveVio.Restricted;

namespace CyveVio.Primitives {
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "*", Justification = "Reviewed: Suppression is OK here.")]
    [DebuggerDisplay("FileContents: FilePath={FilePath}")]
    public class FileContents : DependencyObject {
        /// <summary>
        /// These markers hide parentheses inside quoted text while the spacing rules run, and
        /// FormatLine turns them back into parentheses afterwards.
        /// </summary>
        private const string EscapedLeftParenthesis = "~![";
        private const string EscapedRightParenthesis = "]!~";

        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "*", Justification = "Reviewed: Suppression is OK here.")]
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(string), typeof(FileContents),
            new PropertyMetadata(
                null,
                ContentPropertyChanged
            ));

        /// <summary>
        /// True only while Read is loading; UpdateIsModified skips its comparison then, so a load
        /// never marks the file as modified.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "*", Justification = "Reviewed: Suppression is OK here.")]
        private static readonly DependencyPropertyKey IsReadingPropertyKey = DependencyProperty.RegisterReadOnly("IsReading", typeof(bool), typeof(FileContents),
            new PropertyMetadata(
                false
            ));

        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "*", Justification = "Reviewed: Suppression is OK here.")]
        public static readonly DependencyProperty IsReadingProperty = IsReadingPropertyKey.DependencyProperty;

        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "*", Justification = "Reviewed: Suppression is OK here.")]
        private static readonly DependencyPropertyKey IsModifiedPropertyKey = DependencyProperty.RegisterReadOnly("IsModified", typeof(bool), typeof(FileContents),
            new PropertyMetadata(
                false,
                (d, e) => ((FileContents)d).OnIsModifiedChanged()
            ));

        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "*", Justification = "Reviewed: Suppression is OK here.")]
        public static readonly DependencyProperty IsModifiedProperty = IsModifiedPropertyKey.DependencyProperty;

        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "*", Justification = "Reviewed: Suppression is OK here.")]
        private static readonly DependencyPropertyKey StatusNamePropertyKey = DependencyProperty.RegisterReadOnly("StatusName", typeof(string), typeof(FileContents),
            new PropertyMetadata(
                null
            ));

        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "*", Justification = "Reviewed: Suppression is OK here.")]
        public static readonly DependencyProperty StatusNameProperty = StatusNamePropertyKey.DependencyProperty;

        /// <summary>
        /// Matches an include directive naming a .tt or .txt file, ignoring case, and captures the
        /// quoted path, e.g. ..\Shared\Helpers.tt from &lt;#@ include file="..\Shared\Helpers.tt"
        /// #&gt;.
        /// </summary>
        private static readonly Regex IncludeFile = new Regex(
            @"<#@\s*include\s+file\s*=\s*""([^""]+\.tx?t)""\s*#>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled
        );
        private static readonly Regex StringLeftParenthesis = new Regex(
            @"""[^""]*\([^""]*""",
            RegexOptions.Compiled
        );
        private static readonly Regex StringRightParenthesis = new Regex(
            @"""[^""]*\)[^""]*""",
            RegexOptions.Compiled
        );

        /// <summary>
        /// Gives exactly one space after an opening parenthesis, or before a closing one; each
        /// match consumes its neighbour, so "((a" alone would become "( (a", which is why
        /// FormatLine first splits "((" and "))".
        /// </summary>
        private static readonly Regex LeftParenthesis = new Regex(
            @"\(\s*([^\s])",
            RegexOptions.Compiled
        );

        private static readonly Regex RightParenthesis = new Regex(
            @"([^\s])\s*\)",
            RegexOptions.Compiled
        );

        /// <summary>
        /// Strips the spaces the earlier rules put inside typeof(...), so typeof( int ) becomes
        /// typeof(int).
        /// </summary>
        private static readonly Regex TypeofParenthesis = new Regex(
            @"typeof\(([^\)]+)\)",
            RegexOptions.Compiled
        );

        /// <summary>
        /// Removes space between these keywords and their parenthesis, so while (x) ends up as
        /// while( x ); the pattern has no word boundary, so names ending in these words are
        /// affected too.
        /// </summary>
        private static readonly Regex KeywordParenthesis = new Regex(
            @"(for|foreach|if|switch|typeof|while)\s*\(",
            RegexOptions.Compiled
        );

        /// <summary>
        /// Applied in this order to each code-block line: the string escapes must come before the
        /// spacing rules, and the keyword and typeof rules undo some of the spacing those rules
        /// add.
        /// </summary>
        private static readonly KeyValuePair<Regex, MatchEvaluator>[] Formatters = new[] {
            CreateFormatter(StringLeftParenthesis, m => GetCaptureValue(m, 0).Replace("(", EscapedLeftParenthesis)),
            CreateFormatter(StringRightParenthesis, m => GetCaptureValue(m, 0).Replace(")", EscapedRightParenthesis)),
            CreateFormatter(LeftParenthesis, m => "( " + GetCaptureValue(m, 1)),
            CreateFormatter(RightParenthesis, m => GetCaptureValue(m, 1) + " )"),
            CreateFormatter(KeywordParenthesis, m => GetCaptureValue(m, 1) + "("),
            CreateFormatter(TypeofParenthesis, m => "typeof(" + GetCaptureValue(m, 1).Trim() + ")"),
        };

        /// <summary>
        /// Content as of the last Read or save; IsModified is true whenever Content differs from
        /// it.
        /// </summary>
        private string originalContent_ = "";

        public FileContents(FileData fileData) {
            FileData = fileData;

            InitializeInstance();
        }

        public FileData FileData { get; private set; }

        public string Content {
            get { return (string)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public bool IsReading {
            get { return (bool)GetValue(IsReadingProperty); }
            private set { SetValue(IsReadingPropertyKey, value); }
        }

        public bool IsModified {
            get { return (bool)GetValue(IsModifiedProperty); }
            private set { SetValue(IsModifiedPropertyKey, value); }
        }

        public string StatusName {
            get { return (string)GetValue(StatusNameProperty); }
            private set { SetValue(StatusNamePropertyKey, value); }
        }

        public event EventHandler ContentChanged;
        protected virtual void OnContentChanged(EventArgs e) {
            e.GuardParam("e").NotNull();

            var handler = ContentChanged;
            if(!ReferenceEquals(handler, null)) {
                handler(this, e);
            }
        }

        private void InitializeInstance() {
            Read();
            // Needed because a fresh read leaves IsModified at its default false, so its change
            // callback never fires to set StatusName.
            UpdateStatusName();
        }

        public string FilePath {
            get { return FileData.FilePath; }
        }

        /// <summary>
        /// Sets Content to an empty string when the file does not exist; otherwise every line,
        /// including the last, ends with Environment.NewLine, so a file with lines a and b yields
        /// "a" + NewLine + "b" + NewLine.
        /// </summary>
        public void Read() {
            try {
                IsReading = true;

                if(File.Exists(FilePath)) {
                    var lastTokenLine = "";

                    var ext = Path.GetExtension(FilePath);
                    // The comparison is exact and case-sensitive, so only ".tt" files get
                    // code-block formatting; others only lose trailing whitespace on non-blank
                    // lines.
                    var fullFormat = ext == ".tt";

                    var lines = File.ReadAllLines(FilePath, Encoding.UTF8);
                    // lastTokenLine is passed by reference so FormatLine can carry whether a code
                    // block is open from one line to the next.
                    Content = lines.Aggregate(
                        new StringBuilder(),
                        (sb, line) => sb.Append(FormatLine(line, fullFormat, ref lastTokenLine)).Append(Environment.NewLine),
                        sb => sb.Replace("\t", Ex.TabString).ToString()
                    );
                }
                else {
                    Content = "";
                }
            }
            finally {
                // Cleared in finally so a failed read cannot leave IsReading stuck at true, which
                // would stop IsModified from ever updating.
                IsReading = false;
            }

            // Makes the loaded text the new baseline, so IsModified is false after a successful
            // read.
            UpdateOriginalContent();
        }

        /// <summary>
        /// Returns the include paths in order of appearance, one per matching line; the line
        /// rewrites FilterContent makes are discarded here.
        /// </summary>
        public IEnumerable<string> GetReferences() {
            var lines = Content.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            var references = new List<string>();
            FilterContent(lines, references);
            return references;
        }

        public IEnumerable<string> SaveShadow(string shadowPath) {
            var lines = Content.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            var references = new List<string>();
            FilterContent(lines, references);

            File.WriteAllLines(shadowPath, lines);
            return references;
        }

        /// <summary>
        /// Only the first include on a line is found; every occurrence of its path in that line is
        /// replaced by the file name, so file="..\Shared\Helpers.tt" becomes file="Helpers.tt".
        /// </summary>
        private static void FilterContent(string[] lines, List<string> references) {
            for(var i = 0; i < lines.Length; ++i) {
                var line = lines[i];
                var m = IncludeFile.Match(line);
                if(m.Success) {
                    var includePath = GetCaptureValue(m, 1);
                    references.Add(includePath);

                    var newValue = Path.GetFileName(includePath);
                    lines[i] = line.Replace(includePath, newValue);
                }
            }
        }

        private void SaveCore(string path) {
            var fileContent = Ex.ReadFile(path);
            // Skips the write when disk already holds this text, or holds it with Content having
            // one extra trailing newline; the baseline is reset either way.
            if(Content != fileContent && Content != fileContent + Environment.NewLine) {
                File.WriteAllText(path, Content, Encoding.UTF8);
            }

            UpdateOriginalContent();
        }

        /// <summary>
        /// Handed to Ex.Retry to build a failure message: a text for access-denied errors, null for
        /// any other exception.
        /// </summary>
        private string BuildSaveMessage(Exception ex) {
            if(ex is UnauthorizedAccessException) {
                return string.Format(
                    "Could not save {1}:{0}{0}{2}:{0}{3}{0}{0}Check that the file has been checked out of source control.",
                    Environment.NewLine,
                    Path.GetFileName(FilePath),
                    ex.GetType().FullName,
                    ex.Message
                );
            }
            else {
                return null;
            }
        }

        public bool Save() {
            return Ex.Retry(FilePath, SaveCore, "File Save Failure", BuildSaveMessage);
        }

        private void UpdateOriginalContent() {
            originalContent_ = Content;
            UpdateIsModified();
        }

        private void UpdateIsModified() {
            if(!IsReading) {
                IsModified = !originalContent_.Equals(Content);
            }
        }

        private void UpdateStatusName() {
            StatusName = FileData.Name + (IsModified ? "*" : "");
        }

        /// <summary>
        /// Blank or whitespace-only lines come back untouched; other lines lose trailing
        /// whitespace, and in .tt files lines of a "&lt;#" block that are not directives are also
        /// respaced.
        /// </summary>
        private static string FormatLine(string line, bool fullFormat, ref string lastTokenLine) {
            var trimmed = line.TrimEnd();
            if(string.IsNullOrEmpty(trimmed)) {
                return line;
            }

            var formatted = trimmed;
            if(fullFormat) {
                // Any line containing '#' becomes the reference line, so a line holding '#' that
                // does not start with "<#" stops formatting of the lines after it.
                if(line.Contains('#')) {
                    lastTokenLine = line;
                }
                // Checked on the untrimmed line, so an opener indented with spaces does not start
                // formatting. Example: "<# if(a) { #>" becomes "<# if( a ) { #>".
                if(lastTokenLine.StartsWith("<#") && !formatted.StartsWith("<#@")) {
                    var replaced = Formatters.Aggregate(
                        formatted.Replace("((", "( (").Replace("))", ") )"),
                        (l, f) => f.Key.Replace(l, f.Value)
                    );

                    formatted = replaced.Replace(EscapedLeftParenthesis, "(").Replace(EscapedRightParenthesis, ")");

                    // A line ending in "#>" closes the block, so following lines stay as they are
                    // until another line starts with "<#".
                    if(trimmed.EndsWith("#>")) {
                        lastTokenLine = "";
                    }
                }
            }
            return formatted;
        }

        private static string GetCaptureValue(Match match, int group) {
            return match.Groups[group].Captures[0].Value;
        }

        private static KeyValuePair<Regex, MatchEvaluator> CreateFormatter(Regex regex, MatchEvaluator formatter) {
            return new KeyValuePair<Regex, MatchEvaluator>(regex, formatter);
        }

        private void OnIsModifiedChanged() {
            UpdateStatusName();
        }

        /// <summary>
        /// Runs on every Content change, including those made by Read; IsModified is left alone
        /// while reading, but ContentChanged is still raised.
        /// </summary>
        private static void ContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var fileContents = (FileContents)d;

            fileContents.UpdateIsModified();

            fileContents.OnContentChanged(EventArgs.Empty);
        }
    }
}
