/*
 * Checks how OpenData finds the solution folder and the projects under it, and how the project
 * list follows the directory filter and IncludeEmptyProjects.
 */
using System;
using System.IO;
using System.Linq;
using CyveVio.Primitives;
using Xunit;

namespace CyveVio.Tests
{
    public class OpenDataTests
    {
        [Fact]
        public void CreateFindsTheSolutionAboveTheWorkingDirectoryAndItsProjects()
        {
            using (var folder = new TestFolder())
            {
                folder.Write("Solution.sln", "");
                folder.Write("Controls/Controls.csproj", TestFolder.ProjectFile);
                folder.Write("Controls/Button/Button.b.tt", "");
                folder.Write("Controls/Includes.tt", "");
                folder.Write("Empty/Empty.csproj", TestFolder.ProjectFile);
                var workingDirectory = Environment.CurrentDirectory;
                // The working directory belongs to the whole process, so it is restored in
                // finally; TestFolder turns off parallel tests so that no other test sees the
                // change.
                try
                {
                    Environment.CurrentDirectory = Path.GetDirectoryName(folder.Write("Controls/Button/Button.cs", ""));

                    // Starting from Controls/Button, Create goes up to the folder holding
                    // Solution.sln; Empty.csproj, with no template under it, is not listed.
                    var data = OpenData.Create("*");

                    Assert.Equal(Path.GetFullPath(folder.Path), Path.GetFullPath(data.SolutionDirectory));
                    var project = Assert.Single(data.Projects);
                    Assert.Equal("Controls.csproj", project.DisplayName);
                    // SearchString is relative to the project folder, and Includes.tt is one of
                    // the two TemplateFiles but not a Fennelin file; the first template's Group is
                    // the project's display name.
                    Assert.Equal(new[] { "Button" + Path.DirectorySeparatorChar + "Button.b.tt" }, project.FennelinFiles.Select(f => f.SearchString));
                    Assert.Equal(2, project.TemplateFiles.Count);
                    Assert.Equal("Controls.csproj", project.TemplateFiles[0].Group);
                }
                finally
                {
                    Environment.CurrentDirectory = workingDirectory;
                }
            }
        }

        [Fact]
        public void EmptyProjectsAndTheDirectoryFilterChangeTheProjectList()
        {
            using (var folder = new TestFolder())
            {
                folder.Write("Controls/Controls.csproj", TestFolder.ProjectFile);
                folder.Write("Controls/Button.b.tt", "");
                folder.Write("Empty/Empty.csproj", TestFolder.ProjectFile);
                // The solution folder is given directly here, so no .sln file is needed; Projects
                // is read again after each change and reflects the current settings.
                var data = new OpenData { ProjectDirectoryFilter = "*", SolutionDirectory = folder.Path };

                data.IncludeEmptyProjects = true;
                Assert.Equal(new[] { "Controls.csproj", "Empty.csproj" }, data.Projects.Select(p => p.Name));

                // Emp* keeps only the Empty folder, and with empty projects then turned off the
                // list is empty.
                data.ProjectDirectoryFilter = "Emp*";
                Assert.Equal(new[] { "Empty.csproj" }, data.Projects.Select(p => p.Name));

                data.IncludeEmptyProjects = false;
                Assert.Empty(data.Projects);
            }
        }
    }
}
