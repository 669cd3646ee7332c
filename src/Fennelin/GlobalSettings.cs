/*
 * Holds process-wide, mutable generator settings that code such as Guard and Doc reads when it
 * runs, so a change affects only objects built or written afterwards.
 */
using Fennelin.Primitives;

namespace Fennelin
{
    public static class GlobalSettings
    {
        static GlobalSettings()
        {
            // The three sub-namespace settings start with the same value. The other properties
            // start as null, which for ExternalDocumentationPrefix means guard descriptions are
            // required.
            SilverlightSymbol = "SL3_0";

            var restricted = "Restricted";
            ValidationSubNamespace = restricted;
            DependencyPropertySubNamespace = restricted;
            FreezableSubNamespace = restricted;
        }

        public static string SilverlightSymbol { get; set; }
        public static string ValidationSubNamespace { get; set; }
        public static string DependencyPropertySubNamespace { get; set; }
        public static string FreezableSubNamespace { get; set; }
        public static string CodeAnalysisRuleNamespace { get; set; }
        public static string WeakEventCodeAnalysisRule { get; set; }
        public static string ExternalDocumentationPrefix { get; set; }
    }
}
