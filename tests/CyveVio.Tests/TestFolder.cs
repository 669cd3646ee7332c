/*
 * Gives each test a folder of its own under the temp path and a project file whose Debug output
 * path is bin/Debug. It also turns off parallel runs for the assembly, since these tests change
 * the working directory, environment variables and shared settings.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyveVio.Tests
{
    /// <summary>
    /// A solution folder made for one test, deleted after it.
    /// </summary>
    internal sealed class TestFolder : IDisposable
    {
        public const string ProjectFile = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Project ToolsVersion=""4.0"" xmlns=""http://schemas.microsoft.com/developer/msbuild/2003"">
  <PropertyGroup Condition="" '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' "">
    <OutputPath>bin/Debug/</OutputPath>
  </PropertyGroup>
</Project>
";

        public TestFolder()
        {
            // A GUID in N format keeps each folder name unique, so tests never share files.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "CyveVio.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string Write(string relativePath, string text)
        {
            var path = Combine(relativePath);
            // Write takes paths with / separators, creates any missing parent folders first and
            // returns the full path.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public string Combine(string relativePath)
        {
            return System.IO.Path.Combine(Path, relativePath.Replace('/', System.IO.Path.DirectorySeparatorChar));
        }

        public void Dispose()
        {
            // The delete is recursive, so everything a test wrote is removed with the folder.
            Directory.Delete(Path, true);
        }
    }
}
