using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Markup;

namespace CyveVio.Primitives
{
    // This class compares the value that gets passed in through the Convert routine,
    // against the list of MatchPair objects. The idea is that we will return a value
    // if the comparison of the input value and the bound matched value resolves to true.
    [ContentProperty("Matches")]
    public sealed class MatchedValueConverter : IValueConverter
    {
        #region Properties

        public List<MatchPair> Matches
        {
            get { return matches_; }
        }

        public object DefaultResult
        {
            get { return default_.Result; }
            set { default_.Result = value; }
        }

        #endregion
        // Convert a value.
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Iterate over the values in the matches list to find a suitable result.
            foreach(var match in this.Matches)
            {
                object matchedValue = match.GetConvertedValue(value);

                // The input is compared with the match value converted to the input's type, so a
                // value written as a string in XAML can match a typed value.
                if(object.Equals(value, matchedValue))
                    return match.GetConvertedResult(targetType);
            }

            // If we didn't have a match, return the default result
            return default_.GetConvertedResult(targetType);
        }

        // ConvertBack is not implemented for a OneWay binding.
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }

        private readonly List<MatchPair> matches_ = new List<MatchPair>();

        private readonly MatchPair default_ = new MatchPair();
    }
}
