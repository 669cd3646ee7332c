/*
 * Tests StringBuilderCodeWriter indentation and Member.WriteMembers ordering. The Lines helper
 * builds the expected text with Environment.NewLine after every line, including the last, to match
 * what the writer produces. The assembly attribute turns off test parallelization across the whole
 * assembly, so tests that change GlobalSettings cannot interfere with each other.
 */
using System;
using Fennelin.Primitives;
using Fennelin.Primitives.Members;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fennelin.Tests
{
    public class WriterTests
    {
        internal static string Lines(params string[] lines)
        {
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        [Fact]
        public void BracesIndentTheirContentAndDirectivesStayUnindented()
        {
            var writer = new StringBuilderCodeWriter();
            writer.WriteLine("namespace N");
            // Each Braces scope writes an opening brace and indents the lines inside it, and
            // disposing it writes the closing brace.
            using (Enclose.Braces(writer))
            {
                writer.Write("partial class {0}", "X");
                writer.WriteLine();
                using (Enclose.Braces(writer))
                {
                    // Preprocessor lines ignore the current indent, while the field inside them
                    // keeps it.
                    writer.WriteLineUnindented("#if {0}", "DEBUG");
                    writer.WriteLine("int x;");
                    writer.WriteLineUnindented("#endif");
                }
            }

            Assert.Equal(Lines("namespace N", "{", "    partial class X", "    {", "#if DEBUG", "        int x;", "#endif", "    }", "}"), writer.ToString());
        }

        [Fact]
        public void MembersAreWrittenByKindWithTheirConditionsInIfElseBlocks()
        {
            var writer = new StringBuilderCodeWriter();
            // Fields are written before methods, and unconditional fields come first. Fields with
            // the "SL" condition go under #if SL, while the one created with true goes under
            // #else. A blank line separates the kinds, and Member.Empty adds nothing.
            var members = new Member[]
            {
                new MethodMember("OnCountChanged", "void"),
                new FieldMember("b", "int") { Condition = new CompilationSymbol("SL", true) },
                new FieldMember("a", "int") { Condition = new CompilationSymbol("SL") },
                new FieldMember("c", "int"),
                Member.Empty,
            };

            Member.WriteMembers(writer, members);

            Assert.Equal(Lines("private int c;", "#if SL", "private int a;", "#else", "private int b;", "#endif", "", "partial void OnCountChanged();"), writer.ToString());
        }
    }
}
