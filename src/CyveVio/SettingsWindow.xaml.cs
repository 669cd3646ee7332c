/*
 * A dialog for editing settings on a separate Settings instance wrapped in SettingsData. Save is
 * enabled only when some property is dirty. Saving persists the settings and applies the new font
 * size to the running application.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CyveVio.Primitives;
using CyveVio.Properties;

namespace CyveVio
{
  public partial class SettingsWindow
  {
    readonly SettingsData settingsData_;

    public SettingsWindow(Window owner)
    {
      this.InitializeComponent();

      this.settingsData_ = new SettingsData(new Settings());

      this.Owner = owner;
      this.DataContext = this.settingsData_;
      this.settingsListBox_.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
    }

    void SaveCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      var enabled = this.settingsData_.HasValue() && this.settingsData_.Properties.Any(p => p.IsDirty);
      if (enabled)
      {
        e.CanExecute = true;
      }
    }

    void SaveExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      this.settingsData_.Save();
      App.Active.UpdateFontSize(this.settingsData_.Settings.FontSize);

      this.DialogResult = true;
    }

    void CancelExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      this.Close();
    }

    protected override void OnClosed(System.EventArgs e)
    {
      base.OnClosed(e);
      // Reloads the shared Settings.Default from storage so it picks up anything saved through the
      // separate instance, whether the dialog was saved or cancelled.
      Settings.Default.Reload();
    }
  }
}
