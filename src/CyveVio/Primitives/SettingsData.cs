using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using CyveVio.Properties;

namespace CyveVio.Primitives
{
    /// <summary>
    /// The user settings of one Settings object, each as an editable SettingPropertyData.
    /// </summary>
    internal sealed class SettingsData
    {
        public SettingsData(Settings settings)
        {
            Settings = settings;
            // Reading each value loads it, so that PropertyValues holds every setting.
            Properties = settings.Properties.Cast<SettingsProperty>()
                .Where(p => p.Attributes.Contains(typeof(UserScopedSettingAttribute)))
                .Select(p => new SettingPropertyData(GetValue(settings, p.Name)))
                .ToReadOnlyCollection();
        }

        public Settings Settings { get; private set; }

        public ReadOnlyCollection<SettingPropertyData> Properties { get; private set; }

        public void Save()
        {
            Settings.Save();
        }

        private static SettingsPropertyValue GetValue(Settings settings, string name)
        {
            var unused = settings[name];
            return settings.PropertyValues[name];
        }
    }
}
