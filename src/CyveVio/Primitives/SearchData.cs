/*
 * Carries the options of one find or replace request as a read-only value. All fields are set once
 * in the constructor and exposed through getters only, so an instance can be passed around without
 * its options changing afterwards.
 */
using System.Diagnostics;

namespace CyveVio.Primitives
{
    [DebuggerDisplay("SearchData: Find={Find}")]
    public sealed class SearchData
    {
        public bool IsFindOperation
        {
            // Only a null Replace makes this a find operation; any non-null replacement string
            // marks a replace.
            get { return Replace == null; }
        }
        /// <summary>
        /// Arguments map to the properties in declaration order. Because five bools follow each
        /// other, swapping two of them, such as wrap and all, still compiles and silently changes
        /// the search behaviour.
        /// </summary>
        public SearchData(string find, string replace, bool next, bool caseSensitive, bool useRegex, bool wrap, bool all)
        {
            _privateBackingFieldForProperty_Find = find;
            _privateBackingFieldForProperty_Replace = replace;
            _privateBackingFieldForProperty_Next = next;
            _privateBackingFieldForProperty_CaseSensitive = caseSensitive;
            _privateBackingFieldForProperty_UseRegex = useRegex;
            _privateBackingFieldForProperty_Wrap = wrap;
            _privateBackingFieldForProperty_All = all;
        }
        
        private readonly string _privateBackingFieldForProperty_Find;
        public string Find
        {
            get { return _privateBackingFieldForProperty_Find; }
        }
        
        private readonly string _privateBackingFieldForProperty_Replace;
        public string Replace
        {
            get { return _privateBackingFieldForProperty_Replace; }
        }
        
        private readonly bool _privateBackingFieldForProperty_Next;
        public bool Next
        {
            get { return _privateBackingFieldForProperty_Next; }
        }
        
        private readonly bool _privateBackingFieldForProperty_CaseSensitive;
        public bool CaseSensitive
        {
            get { return _privateBackingFieldForProperty_CaseSensitive; }
        }
        
        private readonly bool _privateBackingFieldForProperty_UseRegex;
        public bool UseRegex
        {
            get { return _privateBackingFieldForProperty_UseRegex; }
        }
        
        private readonly bool _privateBackingFieldForProperty_Wrap;
        public bool Wrap
        {
            get { return _privateBackingFieldForProperty_Wrap; }
        }
        
        private readonly bool _privateBackingFieldForProperty_All;
        public bool All
        {
            get { return _privateBackingFieldForProperty_All; }
        }
    }
}
