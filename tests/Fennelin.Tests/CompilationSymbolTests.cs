/*
 * Checks CompilationSymbol, a condition made from symbol text and a negation flag: the directive
 * it writes, how conditions cover, combine and append, when one is compatible with another, and
 * how they sort.
 */
using System.Linq;
using Xunit;

namespace Fennelin.Tests
{
    public class CompilationSymbolTests
    {
        private static readonly CompilationSymbol Debug = new CompilationSymbol("DEBUG");
        private static readonly CompilationSymbol NotDebug = new CompilationSymbol("DEBUG", true);

        [Fact]
        public void ToStringWritesIfAndElseDirectives()
        {
            // A negated symbol writes an #else line with !DEBUG as a comment, None writes nothing,
            // and an empty symbol counts as unconditional even when negated.
            Assert.Equal("#if DEBUG", Debug.ToString());
            Assert.Equal("#else // !DEBUG", NotDebug.ToString());
            Assert.Equal("", CompilationSymbol.None.ToString());
            Assert.True(new CompilationSymbol("", true).IsUnconditional);
        }

        [Fact]
        public void CoveringCombiningAndAppendingConditions()
        {
            Assert.True(CompilationSymbol.None.Covers(Debug));
            Assert.False(Debug.Covers(NotDebug));
            // Combining a symbol with itself keeps it, while combining it with its negation gives
            // None; Append joins with && and writes the negated part as !DEBUG.
            Assert.Equal(Debug, CompilationSymbol.Combine(Debug, Debug));
            Assert.Equal(CompilationSymbol.None, CompilationSymbol.Combine(Debug, NotDebug));
            Assert.Equal(Debug, CompilationSymbol.None.Append(Debug));
            Assert.Equal("#if SL && !DEBUG", new CompilationSymbol("SL").Append(NotDebug).ToString());
        }

        [Fact]
        public void CompatibilityFollowsTheTargetsSymbol()
        {
            // DEBUG is compatible with None and with a compound condition that holds DEBUG, but
            // not with one holding !DEBUG or with its own negation.
            Assert.True(Debug.Compatible(CompilationSymbol.None));
            Assert.True(Debug.Compatible(new CompilationSymbol("SL && DEBUG")));
            Assert.False(Debug.Compatible(new CompilationSymbol("SL && !DEBUG")));
            Assert.False(Debug.Compatible(NotDebug));
        }

        [Fact]
        public void CompatibilityOfElseConditionsKeepsTheNegation()
        {
            Assert.True(NotDebug.Compatible(NotDebug));
            Assert.False(NotDebug.Compatible(Debug));
            Assert.True(NotDebug.Compatible(new CompilationSymbol("SL && !DEBUG")));
        }

        [Fact]
        public void ASymbolSortsBeforeItsElseCondition()
        {
            // Symbols sort by name, with each plain symbol before its negation, so the order is A,
            // !A, DEBUG, !DEBUG; ConditionalSymbol carries the ! of a negated one.
            var sorted = new[] { NotDebug, new CompilationSymbol("A", true), Debug, new CompilationSymbol("A") }.OrderBy(c => c).ToArray();

            Assert.Equal(new[] { "A", "!A", "DEBUG", "!DEBUG" }, sorted.Select(c => c.ConditionalSymbol));
        }
    }
}
