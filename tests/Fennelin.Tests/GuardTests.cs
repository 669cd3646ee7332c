/*
 * Tests how Guard values become fluent validation chains at the top of a method body, and how each
 * guard adds an exception entry to the Doc it is given. The first test builds a full MethodMember
 * and checks the layout: guard exceptions are documented before the parameter tags, and the guard
 * statement is followed by a blank line and then the body. Other tests cover the order WriteGuards
 * uses for several values, the rule tying descriptions to the external documentation setting, and
 * the compact and partial forms written when guards or a body are missing.
 */
using System;
using System.Linq;
using Fennelin.Primitives;
using Fennelin.Primitives.Members;
using Xunit;

namespace Fennelin.Tests
{
    public class GuardTests
    {
        private static Doc CountDoc()
        {
            return new Doc("Count", "count", "int", "MyControl");
        }

        [Fact]
        public void AMethodWritesItsGuardsFirstAndDocumentsTheirExceptions()
        {
            var doc = CountDoc().AddSummary("Sets the count.");
            // Both guards target "value", so they are written as one GuardParam chain ending in a
            // single semicolon. Their exception text goes into doc, the method's Doc, as
            // ArgumentNullException and ArgumentOutOfRangeException entries.
            var body = new BlockMember("SetCount", "this.count = value;")
                .AddGuards(Guard.NotNull(doc, "value", false), Guard.IsInRange(doc, "value", "%paramref:name% is negative.", "value >= 0", "{0} is negative.", "value"));
            // The parameter carries its own Doc, and its param tag is written after the method's
            // exception tags.
            var method = new MethodMember("SetCount", "void", body) { Doc = doc, Parameters = { new ParameterMember("value", "string") { Doc = CountDoc().AddParam("value", "The count.") } } };
            var writer = new StringBuilderCodeWriter();

            method.Write(writer);

            Assert.Equal(WriterTests.Lines(
                "/// <summary>",
                "/// Sets the count.",
                "/// </summary>",
                "/// <exception cref='System.ArgumentNullException'>",
                "/// <paramref name='value'/> is <see langword='null'/>.",
                "/// </exception>",
                "/// <exception cref='System.ArgumentOutOfRangeException'>",
                "/// <paramref name='value'/> is negative.",
                "/// </exception>",
                "/// <param name='value'>",
                "/// The count.",
                "/// </param>",
                "public void SetCount(string value)",
                "{",
                "    value.GuardParam(\"value\")",
                "        .NotNull()",
                "        .IsInRange(value >= 0, \"{0} is negative.\", value);",
                "",
                "    this.count = value;",
                "}"), writer.ToString());
            // Writing GuardParam chains marks the method as needing the Validation extensions.
            Assert.Equal(Extensions.Validation, method.UsedExtensions);
        }

        [Fact]
        public void ValueGuardsComeFirstAndEachValueGetsItsOwnChain()
        {
            var doc = CountDoc();
            // The accessor guard on "this" is written first even though it is second in the array,
            // and it uses GuardValue instead of GuardParam. Each other value gets its own chain in
            // array order, Guard.Empty writes nothing, and a blank line closes the block.
            var guards = new[]
            {
                Guard.NotNull(doc, "first", false),
                Guard.AccessorSatisfies(doc, "this", "The %see:parent_type% is frozen.", "!this.IsFrozen", "Frozen."),
                Guard.NotNull(doc, "second", false),
                Guard.Empty,
            };
            var writer = new StringBuilderCodeWriter();

            Guard.WriteGuards(writer, guards);

            Assert.Equal(WriterTests.Lines(
                "this.GuardValue(\"this\")",
                "    .Satisfies(!this.IsFrozen, \"Frozen.\");",
                "first.GuardParam(\"first\")",
                "    .NotNull();",
                "second.GuardParam(\"second\")",
                "    .NotNull();",
                ""), writer.ToString());
        }

        [Fact]
        public void ADescriptionIsRequiredWithoutExternalDocumentationAndForbiddenWithIt()
        {
            // With no external documentation prefix, a guard must be given a description.
            Assert.Throws<InvalidOperationException>(() => Guard.Satisfies(CountDoc(), "value", null, "value > 0", "Positive."));

            // Once a prefix is set, an explicit description is rejected. NotNull then creates one
            // only when its last argument is true.
            GlobalSettings.ExternalDocumentationPrefix = "";
            try
            {
                Assert.Throws<InvalidOperationException>(() => Guard.Satisfies(CountDoc(), "value", "Not positive.", "value > 0", "Positive."));
                Assert.Null(Guard.NotNull(CountDoc(), "value", false).Description);
                Assert.NotNull(Guard.NotNull(CountDoc(), "value", true).Description);
            }
            finally
            {
                GlobalSettings.ExternalDocumentationPrefix = null;
            }
        }

        [Fact]
        public void ACompactBlockHasNoGuardsAndAPartialMethodNoBody()
        {
            var writer = new StringBuilderCodeWriter();
            // A single-statement block with WriteName set is written on one line with its name and
            // no guards.
            new BlockMember("get", "return this.count;") { WriteName = true }.Write(writer);
            // A method with no body is written as a partial declaration, and "private" is left out
            // of its modifiers.
            new MethodMember("OnCountChanged", "void") { Modifiers = "private static", Doc = CountDoc().AddSummary("Called when the count changes.") }.Write(writer);

            Assert.Equal(WriterTests.Lines("get { return this.count; }", "/// <summary>", "/// Called when the count changes.", "/// </summary>", "static partial void OnCountChanged();"), writer.ToString());
        }
    }
}
