using System;
using System.Collections.Generic;
namespace Fennelin {
    /// <summary>
    /// Represents a compilation symbol associated with a <see cref="PartialType"/>.
    /// </summary>
    public struct CompilationSymbol : IEquatable<CompilationSymbol>, IComparable<CompilationSymbol> {
        /// <summary>
        /// Represents no condition on a symbol.
        /// </summary>
        public static readonly CompilationSymbol None = new CompilationSymbol();

        /// <summary>
        /// Gets a compilation symbol that represents the symbol defined only when building Silverlight. 
        /// </summary>
        public static CompilationSymbol Silverlight { get { return new CompilationSymbol(GlobalSettings.SilverlightSymbol); } }

        /// <summary>
        /// Gets a compilation symbol that represents symbols defined whenever not building Silverlight. 
        /// </summary>
        public static CompilationSymbol NotSilverlight { get { return new CompilationSymbol(GlobalSettings.SilverlightSymbol, true); } }

        /// <summary>
        /// Gets the underlying symbol.
        /// </summary>
        public readonly string Symbol;

        /// <summary>
        /// Gets whether the condition is an else condition.
        /// </summary>
        public readonly bool IsElseCondition;

        /// <summary>
        /// Gets whether the condition is unconditionally true, or <c>false</c> if it has a symbol
        /// and thus is conditional.
        /// </summary>
        public bool IsUnconditional { get { return string.IsNullOrEmpty(Symbol); } }

        /// <summary>
        /// Gets the conditional symbol, which is the result of either <c>"!"</c> plus <see cref="Symbol"/>
        /// if <see cref="IsElseCondition"/> or just <see cref="Symbol"/> otherwise.
        /// </summary>
        public string ConditionalSymbol {
            // An else condition always has a non-empty symbol, so only the plain case can see a
            // null Symbol, which becomes "".
            get { return IsElseCondition ? "!" + Symbol : Symbol ?? ""; }
        }

        /// <summary>
        /// Creates a new compilation symbol.
        /// </summary>
        /// <param name="symbol">The underlying symbol.</param>
        /// <param name="elseCondition"><c>true</c> to create an else condition,
        /// which produces independent <c>#if</c> and <c>#else</c>-related condition when <c>true</c>
        /// or nothing when <c>false</c> (the default).</param>
        public CompilationSymbol(string symbol, bool elseCondition = false) {
            Symbol = symbol;
            // Else is dropped for an empty symbol so that a negated unconditional can never be
            // created.
            IsElseCondition = elseCondition && !string.IsNullOrEmpty(symbol);
        }

        /// <summary>
        /// Gets whether this condition covers the entirety of another condition.
        /// </summary>
        /// <param name="target">The condition to test for being a sub-set of this condition.</param>
        /// <returns>Simply returns whether this condition is unconditional or if
        /// the conditions are equal.</returns>
        public bool Covers(CompilationSymbol target) {
            return IsUnconditional || Equals(target);
        }

        /// <summary>
        /// Combines two conditions into one that covers both.
        /// </summary>
        /// <param name="first">The first condition</param>
        /// <param name="second">The second condition</param>
        /// <returns>If the conditions are equal or one covers the other, simply
        /// returns the one that covers the other. Otherwise it returns the unconditional symbol.</returns>
        public static CompilationSymbol Combine(CompilationSymbol first, CompilationSymbol second) {
            if (first.Covers(second))
                return first;
            if (second.Covers(first))
                return second;
            return None;
        }

        /// <summary>
        /// Gets whether a source symbol is compatible with a target symbol.
        /// </summary>
        /// <param name="target">The target symbol</param>
        /// <returns><c>true</c> if the source symbol <see cref="Covers"/> the target,
        /// or if the target symbol <see cref="IsUnconditional"/>
        /// or if the target <see cref="CompilationSymbol.ConditionalSymbol"/> contains
        /// this <see cref="CompilationSymbol.ConditionalSymbol"/> without any Else annotation.</returns>
        public bool Compatible(CompilationSymbol target) {
            // Matching uses substring search, so a symbol also matches other symbols that contain
            // it as text, for example "SL" within "SL4".
            return Covers(target) || target.IsUnconditional ||
                target.ConditionalSymbol.Contains(ConditionalSymbol) && !target.ConditionalSymbol.Contains("!" + ConditionalSymbol);
        }

        /// <summary>
        /// Appends one symbol to another.
        /// </summary>
        /// <param name="other">Another symbol to append.</param>
        /// <returns>An expression that evaluates to <c>true</c> only when both symbols are defined,
        /// if the symbols are not equal.  If they are equal, returns that symbol.
        /// If the symbols are not equal and <c>this</c> is unconditional, then
        /// <paramref name="other"/> is returned.</returns>
        public CompilationSymbol Append(CompilationSymbol other) {
            // Appending to an unconditional symbol returns the other symbol; equal symbols return
            // themselves, and only different ones are joined with "&&".
            if (Covers(other))
                return other;
            if (other.Covers(this))
                return this;
            // The result is a plain symbol holding the whole expression, for example "SILVERLIGHT
            // && !DEBUG", and no longer an else condition.
            return new CompilationSymbol(ConditionalSymbol + " && " + other.ConditionalSymbol);
        }

        /// <summary>
        /// Converts this condition to an opening preprocessor directive when <see cref="IsUnconditional"/>
        /// is <c>false</c>; otherwise returns an empty string.
        /// </summary>
        /// <example>
        /// For a condition, <c>#if bool</c> := <c>boolCondition.ToString() == "#if bool"</c>;
        /// for an else condition: <c>#else // !bool</c> := <c>boolCondition.ToString() == "#else // !bool"</c>;
        /// for an unconditional: <c>""</c>.
        /// </example>
        public override string ToString() {
            return IsUnconditional ? "" : (IsElseCondition ? "#else // !" + Symbol : "#if " + Symbol);
        }

        public override int GetHashCode() {
            // A null symbol always hashes to 0, which matches Equals because an else condition
            // needs a non-empty symbol.
            return Symbol == null ? 0 : Symbol.GetHashCode() + IsElseCondition.GetHashCode();
        }

        public override bool Equals(object obj) {
            return obj is CompilationSymbol && Equals((CompilationSymbol)obj);
        }

        public bool Equals(CompilationSymbol other) {
            return Symbol == other.Symbol && IsElseCondition == other.IsElseCondition;
        }

        public int CompareTo(CompilationSymbol other) {
            // For equal symbols the plain condition sorts first, since false is less than true.
            int compare = Comparer<string>.Default.Compare(Symbol, other.Symbol);
            if (compare == 0)
                compare = IsElseCondition.CompareTo(other.IsElseCondition);
            else {
                // Compare the sorted order symbols where the strings are stripped of ! notations,
                // which retaining relative ordering with all positive symbols being less 
                // (ordered) that the negative symbols.

                compare = Comparer<string>.Default.Compare(ConditionalSymbol.Replace("!", ""), other.ConditionalSymbol.Replace("!", ""));
                if (compare == 0)
                    compare = Comparer<string>.Default.Compare(ConditionalSymbol.Replace("!", "ZZZ"), other.ConditionalSymbol.Replace("!", "ZZZ"));
            }
            return compare;
        }
    }
}
