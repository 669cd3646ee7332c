/*
 * Checks that SettingsData lists the application's user settings, and that SettingPropertyData
 * converts text to the setting's type, marks itself dirty on change and rejects a path to a file
 * that does not exist.
 */
using System.Configuration;
using System.IO;
using System.Linq;
using CyveVio.Primitives;
using CyveVio.Properties;
using Xunit;

namespace CyveVio.Tests
{
    public class SettingsDataTests
    {
        private static SettingPropertyData Setting(string name, System.Type type, string serializedValue)
        {
            // Each call builds a standalone SettingsPropertyValue kept as a string, so these tests
            // never touch Settings.Default.
            var property = new SettingsProperty(name) { PropertyType = type, SerializeAs = SettingsSerializeAs.String };
            return new SettingPropertyData(new SettingsPropertyValue(property) { SerializedValue = serializedValue });
        }

        [Fact]
        public void EveryUserSettingIsListed()
        {
            var data = new SettingsData(new Settings());

            Assert.Contains("FontSize", data.Properties.Select(p => p.Name));
            Assert.Contains("OpenWindowSettings", data.Properties.Select(p => p.Name));
            // This count has to change whenever a user setting is added or removed.
            Assert.Equal(10, data.Properties.Count);
        }

        [Fact]
        public void TheTextIsConvertedToTheSettingsType()
        {
            var fontSize = Setting("FontSize", typeof(double), "12");
            Assert.Equal(12.0, fontSize.Value);
            // Reading the first value does not mark the setting dirty; setting new text writes
            // through to the underlying SettingsPropertyValue.
            Assert.False(fontSize.IsDirty);

            fontSize.SerializedValue = "14.5";

            Assert.Equal(14.5, fontSize.Value);
            Assert.Equal("14.5", fontSize.Setting.SerializedValue);
            Assert.True(fontSize.IsDirty);
        }

        [Fact]
        public void PathSettingsMustNameAnExistingFile()
        {
            using (var folder = new TestFolder())
            {
                var tool = folder.Write("tf.exe", "");
                var path = Setting("SourceControlPath", typeof(string), "");

                // A missing file throws FileNotFoundException and leaves the text, the stored
                // value and Value all empty; an existing path given in quotes is kept without
                // them.
                Assert.Throws<FileNotFoundException>(() => path.SerializedValue = folder.Combine("missing.exe"));
                Assert.Equal("", path.SerializedValue);
                Assert.Equal("", path.Setting.SerializedValue);
                Assert.Equal("", path.Value);

                path.SerializedValue = "\"" + tool + "\"";
                Assert.Equal(tool, path.SerializedValue);
                Assert.Equal(tool, path.Value);
            }
        }
    }
}
