/*
 * Checks how FileContents reads a file into Content, writes a shadow copy whose include paths are
 * cut to file names, and saves to a path whose folders do not exist yet. Each test writes its
 * input into a TestFolder, so every file is deleted after the test. Inputs use \n line breaks,
 * while the expected Content uses Environment.NewLine and ends with one.
 */
using System;
using System.IO;
using CyveVio.Primitives;
using Xunit;

namespace CyveVio.Tests
{
    public class FileContentsTests
    {
        private static FileContents Read(TestFolder folder, string name, string text)
        {
            var path = folder.Write(name, text);
            // The text is written to disk before FileContents is made, so the content under test
            // comes from the file.
            return new FileContents(new FileData(path, folder.Path, null));
        }

        [Fact]
        public void ReadFormatsTheCodeBlocksOfATemplate()
        {
            using (var folder = new TestFolder())
            {
                var contents = Read(folder, "X.b.tt", string.Join("\n",
                    "<#@ include file=\"(a).tt\" #>",
                    "<#",
                    "Partial.Type<X>()",
                    "\t.Add(\"(text)\", typeof( int ))   ",
                    "\tif (x) Run(Go(1));",
                    "#>",
                    "Text (kept)",
                    "<# Run(y); #>  ",
                    "Text (kept)"));

                // In a .tt file, code inside <# #> blocks has tabs turned into four spaces and
                // trailing white space dropped, spaces go inside parentheses and after if, as in
                // if( x ), and typeof( int ) loses them; quoted text, directives and text outside
                // the blocks keep their parentheses as they are.
                var expected = string.Join(Environment.NewLine,
                    "<#@ include file=\"(a).tt\" #>",
                    "<#",
                    "Partial.Type<X>( )",
                    "    .Add( \"(text)\", typeof(int) )",
                    "    if( x ) Run( Go( 1 ) );",
                    "#>",
                    "Text (kept)",
                    "<# Run( y ); #>",
                    "Text (kept)",
                    "");
                Assert.Equal(expected, contents.Content);
            }
        }

        [Fact]
        public void OtherFilesOnlyLoseTrailingWhiteSpaceAndTabs()
        {
            using (var folder = new TestFolder())
            {
                // For a file that is not a template the block markers are not formatted: only the
                // tab becomes four spaces, trailing spaces go, and a line break is added at the
                // end.
                var contents = Read(folder, "X.txt", "<#\n\tRun(x)  \n#>");

                Assert.Equal("<#" + Environment.NewLine + "    Run(x)" + Environment.NewLine + "#>" + Environment.NewLine, contents.Content);
            }
        }

        [Fact]
        public void TheShadowNamesIncludesByFileNameAndTheReferencesKeepTheirPaths()
        {
            using (var folder = new TestFolder())
            {
                // Both include and INCLUDE count as references to .tt files, while Data.xml does
                // not; the shadow keeps only the file name of the first path, and Content still
                // holds the full relative path.
                var contents = Read(folder, "Sub/X.b.tt", "<#@ include file=\"../../Shared/Fennelin.tt\" #>\n<#@ INCLUDE file=\"Includes.tt\" #>\n<#@ include file=\"Data.xml\" #>\nText");
                var shadowPath = folder.Combine("Shadow.tt");

                var references = contents.SaveShadow(shadowPath);

                Assert.Equal(new[] { "../../Shared/Fennelin.tt", "Includes.tt" }, references);
                Assert.Equal(references, contents.GetReferences());
                Assert.Equal(new[] { "<#@ include file=\"Fennelin.tt\" #>", "<#@ INCLUDE file=\"Includes.tt\" #>", "<#@ include file=\"Data.xml\" #>", "Text", "" }, File.ReadAllLines(shadowPath));
                Assert.Contains("../../Shared/Fennelin.tt", contents.Content);
            }
        }

        [Fact]
        public void SaveWritesAFileInAFolderThatDoesNotExistYet()
        {
            using (var folder = new TestFolder())
            {
                var path = folder.Combine("Controls/New/X.b.tt");
                // Content is set directly without reading anything; Save creates the missing
                // Controls/New folders and writes the text exactly, with no line break added.
                var contents = new FileContents(new FileData(path, folder.Path, null)) { Content = "Text" };

                Assert.True(contents.Save());

                Assert.Equal("Text", File.ReadAllText(path));
            }
        }
    }
}
