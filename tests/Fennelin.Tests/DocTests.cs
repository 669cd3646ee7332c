/*
 * Tests the Doc builder by asserting on the exact text it produces. They cover how placeholders,
 * escapes and keywords in doc text are expanded, and how repeated summaries and exceptions are
 * laid out in the XML comment. They also cover the include tag written when a summary is left to
 * external documentation, reading existing docs back from this assembly's XML documentation file,
 * and how generic type names are rendered for cref use. CountDoc gives each test a fresh Doc, and
 * Write renders a Doc through a StringBuilderCodeWriter. Tests that set the static
 * GlobalSettings.ExternalDocumentationPrefix reset it to null in a finally block so later tests
 * see the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fennelin.Primitives;
using Fennelin.Primitives.Members;
using Xunit;

namespace Fennelin.Tests
{
    public class DocTests
    {
        private static Doc CountDoc()
        {
            // The second argument is what %see:name% and %paramref:name% expand to. The first is
            // the member name used in the include path. The last two feed %see:type% and
            // %see:parent_type%.
            return new Doc("Count", "count", "List<int>", "MyControl");
        }

        private static string Write(Doc doc)
        {
            var writer = new StringBuilderCodeWriter();
            doc.Write(writer);
            return writer.ToString();
        }

        [Fact]
        public void ExpandersAndReplacementsAreAppliedToTheText()
        {
            // The replacement's format is filled with "null", so %value% turns into
            // %langword:null%, which is then expanded like any other placeholder.
            var doc = CountDoc().AddReplacement("%value%", "%langword:{0}%", "null");

            // "%%" becomes a literal percent sign, and bare true and false become langword
            // references. List<int> is turned into the cref form List{T}.
            Assert.Equal("<see cref='MyControl'/>.<see cref='List{T}'/> is <see langword='null'/>; 5% <see langword='true'/> or 10 <see langword='false'/>",
                doc.ApplyReplacements("%see:parent_type%.%see:type% is %value%; 5%% true or 10 false"));
            Assert.Equal("<paramref name='count'/><see langword='null'/>", doc.ApplyReplacements("%paramref:name%%langword:null%"));
            // A lone percent sign that is neither escaped nor part of a placeholder is rejected
            // rather than copied through.
            Assert.Throws<InvalidOperationException>(() => doc.ApplyReplacements("100% sure"));
        }

        [Fact]
        public void RepeatedElementsShareOneTagAndExceptionsAreSeparatedByOr()
        {
            // Both summaries go into one summary tag, with the second wrapped in an indented para.
            // The two exceptions share one cref and are merged into one tag separated by a "-or-"
            // para.
            var doc = CountDoc()
                .AddSummary("Gets the %see:name%.")
                .AddSummary("Second part.")
                .AddException("System.ArgumentException", "First.")
                .AddException("System.ArgumentException", "Second.");

            Assert.Equal(WriterTests.Lines(
                "/// <summary>",
                "/// Gets the <see cref='count'/>.",
                "/// <para>",
                "///   Second part.",
                "/// </para>",
                "/// </summary>",
                "/// <exception cref='System.ArgumentException'>",
                "/// First.",
                "/// <para>-or-</para>",
                "/// <para>",
                "///   Second.",
                "/// </para>",
                "/// </exception>"), Write(doc));
        }

        [Fact]
        public void ANullSummaryAsksForTheIncludeTagOfTheExternalDocumentation()
        {
            GlobalSettings.ExternalDocumentationPrefix = "Docs/";
            try
            {
                // A null summary means the text lives in an external file, so only an include tag
                // pointing at Docs/MyControl.xml and the member name "Count" is written.
                var doc = CountDoc().AddSummary(null, (object)null);

                Assert.Equal(WriterTests.Lines("/// <include file='Docs/MyControl.xml' path='/doc/member[@name=\"Count\"]/*' />"), Write(doc));
            }
            finally
            {
                GlobalSettings.ExternalDocumentationPrefix = null;
            }
        }

        /// <summary>
        /// Add and Clear below are private static, so reflection needs these flags to find them.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

        /// <summary>Adds the values.</summary>
        /// <param name="values">The values to add.</param>
        /// <param name="scale"/>
        private static void Add(List<int> values, int scale, int offset)
        {
        }

        /// <param name="value">The value.</param>
        private static void Clear(int value)
        {
        }

        [Fact]
        public void ExistingMethodDocsAreReadFromThisAssemblysDocumentationFile()
        {
            var descriptions = new List<string>();
            // ToArray enumerates the result so the callback has run for every parameter before the
            // asserts.
            MethodMember.GetParameters(typeof(DocTests).GetMethod("Add", Private), (name, type, description) =>
            {
                descriptions.Add(name + ": " + description);
                return null;
            }).ToArray();

            // Both "scale", whose param tag has no text, and "offset", which has no tag, come back
            // with an empty description.
            Assert.Equal(new[] { "values: The values to add.", "scale: ", "offset: " }, descriptions);
            Assert.Equal("Adds the values.", XmlDocumentation.GetSummary(typeof(DocTests).GetMethod("Add", Private)));
            // Clear documents only a parameter, so its summary reads as an empty string.
            Assert.Equal("", XmlDocumentation.GetSummary(typeof(DocTests).GetMethod("Clear", Private)));
        }

        [Fact]
        public void DocTypeNamesNumberOrCountOrKeepTheGenericArguments()
        {
            // Only top-level arguments are counted, so the nested List<int, int> still gives two
            // placeholders, T0 and T1. A single argument is named T.
            Assert.Equal("Dictionary{T0,T1}", Doc.GetDocTypeName("Dictionary<int, List<int, int>>"));
            Assert.Equal("List{T}", Doc.GetDocTypeName("List<int>"));
            // Passing false gives the backtick-arity form, and passing null keeps the real
            // argument names with the spaces removed.
            Assert.Equal("Dictionary`2", Doc.GetDocTypeName("Dictionary<int, string>", false));
            Assert.Equal("Dictionary{int,string}", Doc.GetDocTypeName("Dictionary<int, string>", null));
            Assert.Equal("int", Doc.GetDocTypeName("int"));
        }
    }
}
