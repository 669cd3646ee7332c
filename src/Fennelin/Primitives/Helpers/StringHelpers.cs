using System.Globalization;

namespace Fennelin.Primitives.Helpers
{
    public static class StringHelpers
    {
        /// <summary>
        /// Formats with the invariant culture, so generated code never depends on the machine's culture.
        /// </summary>
        public static string FormatInvariant(this string format, params object[] args)
        {
            Ensure.NotNull(format);
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
