using System.IO;
using System.Linq;
using System.Reflection;
using CyveVio.Primitives;
using CyveVio.Properties;
using Xunit;

namespace CyveVio.Tests
{
    public class TemplateFileDataTests
    {
        /// <summary>
        /// The TextTransform stand-in that the build of this project builds first.
        /// </summary>
        private static readonly string TextTransformPath = typeof(TemplateFileDataTests).Assembly
            .GetCustomAttributes(typeof(AssemblyMetadataAttribute), false).Cast<AssemblyMetadataAttribute>()
            .Single(a => a.Key == "TextTransformPath").Value;

        private static TemplateFileData Open(TestFolder folder, string template)
        {
            folder.Write("Solution.sln", "");
            folder.Write("Includes.tt", "<#+ int Square(int x) { return x * x; } #>\n");
            var projectPath = folder.Write("Project/Project.csproj", TestFolder.ProjectFile);
            folder.Write("Project/Controls/X.b.tt", template);
            Settings.Default.TextTransformPath = Path.GetFullPath(TextTransformPath);

            var project = new ProjectData(projectPath);
            // Single throws unless the project lists exactly one Fennelin file.
            return new TemplateFileData { SourceFile = project.FennelinFiles.Single() };
        }

        [Fact]
        public void SaveTransformsTheTemplateThroughTextTransform()
        {
            using (var folder = new TestFolder())
            {
                // ../../Includes.tt, relative to Project/Controls, reaches the solution root;
                // Square(7) is 49, so the output is // 49.
                var data = Open(folder, "<#@ template language=\"C#\" #>\n<#@ include file=\"../../Includes.tt\" #>\n// <#= Square(7) #>\n");

                Assert.True(data.Save(true), data.CurrentStatusText);

                Assert.Equal("// 49", File.ReadAllText(folder.Combine("Project/Controls/X.b.cs")).Trim());
                // After saving, the project still lists one template and no .tt file is left in
                // bin/Debug.
                Assert.Single(new ProjectData(folder.Combine("Project/Project.csproj")).TemplateFiles);
                Assert.Empty(Directory.GetFiles(folder.Combine("Project/bin/Debug"), "*.tt"));
            }
        }

        [Fact]
        public void SaveReportsTheToolsErrorsWhenTheTemplateFails()
        {
            using (var folder = new TestFolder())
            {
                var data = Open(folder, "<#@ template language=\"C#\" #>\n<#= Undefined() #>\n");

                Assert.False(data.Save(true));

                Assert.Contains("error CS0103", data.CurrentStatusText);
            }
        }
    }
}
