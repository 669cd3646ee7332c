/*
 * Checks that CallSourceControlTool, when the SourceControlPath setting names a missing file,
 * finds tf.exe under the ProgramFiles folder, writes its path into the setting and runs it with
 * the action and the file. The tool is a shell script made executable with chmod, so this test
 * needs a Unix shell.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using CyveVio.Primitives;
using CyveVio.Properties;
using Xunit;

namespace CyveVio.Tests
{
    public class SourceControlTests
    {
        [Fact]
        public void AToolThatTheSettingDoesNotNameIsFoundUnderProgramFilesKeptAndRun()
        {
            using (var folder = new TestFolder())
            {
                var argumentsPath = folder.Combine("arguments.txt");
                // The script writes the arguments it gets into arguments.txt, which is how the
                // test sees what was passed.
                var tool = folder.Write("Program Files/Team/tf.exe", "#!/bin/sh\necho \"$@\" > '" + argumentsPath + "'\n");
                Process.Start("chmod", "+x \"" + tool + "\"").WaitForExit();
                var file = folder.Write("X.b.tt", "");
                var settings = Settings.Default;
                // Both the environment variable and the setting are process-wide, so their old
                // values are saved here and put back in finally.
                var programFiles = Environment.GetEnvironmentVariable("ProgramFiles");
                var sourceControlPath = settings.SourceControlPath;
                try
                {
                    Environment.SetEnvironmentVariable("ProgramFiles", folder.Combine("Program Files"));
                    settings.SourceControlPath = folder.Combine("missing.exe");
                    // Mono has no WPF to write the window placements with when the settings are saved,
                    // and saves a default that was never set as empty unless it is set again.
                    settings.PropertyValues.Remove("MainWindowSettings");
                    settings.PropertyValues.Remove("OpenWindowSettings");
                    foreach (SettingsPropertyValue value in settings.PropertyValues)
                    {
                        value.PropertyValue = value.PropertyValue;
                    }

                    Assert.True(file.CallSourceControlTool(Ex.SourceControlAction.Add));

                    // The tool that was found replaces the missing path in the setting.
                    Assert.Equal(tool, settings.SourceControlPath);
                    // The Add action is passed as add followed by the file's full path.
                    Assert.Equal("add " + file, File.ReadAllText(argumentsPath).Trim());
                }
                finally
                {
                    Environment.SetEnvironmentVariable("ProgramFiles", programFiles);
                    settings.SourceControlPath = sourceControlPath;
                }
            }
        }
    }
}
