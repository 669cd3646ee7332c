/*
 * Checks how DeclarationData turns a PartialType method marked with DisplayName into a name, a
 * category, arguments and groups of set members. It also checks how the declaration text changes
 * as the type argument, the argument values and the group choices are filled in. Each test builds
 * a new declaration through Declaration, so changes made in one test never reach another. The last
 * tests build SetMemberData from private methods of this class to check the entries of a flags
 * enum and of a shared-name group.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CyveVio.Primitives.Snippets;
using Fennelin.Primitives;
using Xunit;

namespace CyveVio.Tests
{
    public class DeclarationDataTests
    {
        /// <summary>
        /// Mono cannot load the dependency-property implementers, so declarations are made one by one.
        /// </summary>
        private static DeclarationData Declaration(string methodName, bool ignoreDocumentation = false)
        {
            // GetMethods returns only public methods, and IsDefined with false looks at this
            // method's own attributes, so overloads without DisplayName are skipped; Single throws
            // unless exactly one method is left.
            var method = typeof(PartialType).GetMethods().Single(m => m.Name == methodName && m.IsDefined(typeof(DisplayNameAttribute), false));
            return new DeclarationData(method, ignoreDocumentation);
        }

        private static SetMemberGroupData Group(DeclarationData declaration, string name)
        {
            // A group is found by any member name it holds, so a category group such as
            // DefaultValue with DefaultExpression is reached by either name; Single throws if the
            // name is in no group or in two.
            return declaration.MemberGroups.Single(g => g.Names.Contains(name));
        }

        [Fact]
        public void TheDeclarationTextChainsTheArgumentsAndTheSetMembers()
        {
            var declaration = Declaration("AddMutableProperty");
            Assert.Equal("Mutable Property", declaration.Name);
            Assert.Equal("Properties", declaration.Category);
            Assert.Equal(new[] { "Name", "Description" }, declaration.Arguments.Select(a => a.Name));
            Assert.Equal("Gets or sets {0}.", declaration.Arguments[1].Format);

            declaration.TypeArgument = "int";
            declaration.Arguments[0].Value = "count";
            declaration.Arguments[1].Value = "the number of items";
            // With the type argument int and both values filled, the description is written as the
            // second quoted argument, and with no group set the line ends right after the closing
            // parenthesis.
            Assert.Equal("    .AddMutableProperty<int>( \"count\", \"the number of items\" )" + Environment.NewLine, declaration.GetDeclarationText(false));

            var defaultValue = Group(declaration, "DefaultValue");
            // The member is chosen by its index in Names and given the value 5; once the group is
            // set, the text gains the lambda p => p and an indented .SetDefaultValue( 5 ) line,
            // and 5 is written without quotes.
            defaultValue.SelectedMemberIndex = defaultValue.Names.IndexOf("DefaultValue");
            defaultValue.SharedValue = "5";

            Assert.Equal(
                "    .AddMutableProperty<int>( \"count\", \"the number of items\", p => p" + Environment.NewLine +
                "        .SetDefaultValue( 5 ) )" + Environment.NewLine,
                declaration.GetDeclarationText(false));
        }

        [Fact]
        public void TheDescriptionIsLeftOutWhenDocumentationIsIgnored()
        {
            // With ignoreDocumentation true only the Name argument is made, which is why Single
            // can be used here; GetDeclarationText(true) then writes the name alone.
            var declaration = Declaration("AddEvent", true);
            declaration.TypeArgument = "EventHandler";
            declaration.Arguments.Single().Value = "opened";

            Assert.Equal("    .AddEvent<EventHandler>( \"opened\" )" + Environment.NewLine, declaration.GetDeclarationText(true));
        }

        [Fact]
        public void AGroupWritesOnlyAChosenEntryOtherThanTheDefault()
        {
            var declaration = Declaration("AddEvent");
            var group = Group(declaration, "EnableArgsConvenienceMethod");
            // The Boolean group offers True and False and is not editable, and it starts unset, so
            // it writes nothing until a value is chosen.
            Assert.Equal(new[] { "True", "False" }, group.SelectedMember.Entries);
            Assert.False(group.IsEditable);
            Assert.False(group.IsSet);

            group.SharedValue = "False";

            Assert.True(group.IsSet);
            // Choosing False sets the group, and AppendTo writes it as the lower-case literal
            // false, indented by eight spaces.
            Assert.Equal("        .SetEnableArgsConvenienceMethod( false )" + Environment.NewLine, group.AppendTo(new System.Text.StringBuilder()).ToString());
        }

        [Fact]
        public void ACategoryGroupWritesTheChosenMember()
        {
            var group = Group(Declaration("AddMutableProperty"), "DefaultExpression");
            // The shared name is empty because the group's members have different names; choosing
            // index 1 sends the value to DefaultExpression, which is written in quotes.
            Assert.Equal("", group.SharedName);
            Assert.Equal(new[] { "DefaultValue", "DefaultExpression" }, group.Names);

            group.SelectedMemberIndex = 1;
            group.SharedValue = "Create()";

            Assert.Equal("        .SetDefaultExpression( \"Create()\" )" + Environment.NewLine, group.AppendTo(new System.Text.StringBuilder()).ToString());
        }

        [Flags]
        public enum Sides { None = 0, Left = 1, Right = 2 }

        /// <summary>
        /// The default Left,Right limits SetEdges' entries to those two parts, while SetFill, with
        /// no default, lists every member of Sides, None included.
        /// </summary>
        [DefaultValue("Left,Right")]
        private static void SetEdges(Sides sides) { }

        private static void SetFill(Sides sides) { }

        [Fact]
        public void AFlagsDefaultListsItsOwnPartsForItsMemberAlone()
        {
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            var edges = new SetMemberData("Edges", typeof(Sides), typeof(DeclarationDataTests).GetMethod("SetEdges", flags));
            var fill = new SetMemberData("Fill", typeof(Sides), typeof(DeclarationDataTests).GetMethod("SetFill", flags));

            Assert.Equal(new[] { "Left", "Right" }, edges.Entries);
            Assert.Equal(new[] { "None", "Left", "Right" }, fill.Entries);
        }

        [Fact]
        public void ASharedNameGroupWritesAnUnlistedValueWithItsSecondMember()
        {
            var group = Group(Declaration("AddMutableProperty"), "Condition");
            // Condition names both members of this group; a value that is not among the entries
            // gives SharedValueIndex -1, and after AppendTo the value sits on the second member
            // while the first stays null.
            Assert.Equal("Condition", group.SharedName);
            Assert.Equal(2, group.Members.Count);

            group.SharedValue = "SILVERLIGHT";

            group.AppendTo(new System.Text.StringBuilder());

            Assert.Equal(-1, group.SharedValueIndex);
            Assert.Null(group.Members[0].Value);
            Assert.Equal("SILVERLIGHT", group.Members[1].Value);
        }
    }
}
