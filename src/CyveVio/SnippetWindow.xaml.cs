/*
 * Shows the declarations from DeclarationData.GetDeclarations in a list grouped and sorted by
 * category, then name; the owner reads Declaration after the dialog returns true.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using CyveVio.Primitives.Snippets;

namespace CyveVio
{
  /// <summary>
  /// Lists Fennelin's declarations by category; the chosen one, with its arguments and set members,
  /// is the Declaration whose text the main window inserts.
  /// </summary>
  public partial class SnippetWindow
  {
    public SnippetWindow(Window owner, bool ignoreDocumentation)
    {
      this.InitializeComponent();

      this.Owner = owner;
      var declarations = new ListCollectionView(DeclarationData.GetDeclarations(ignoreDocumentation).ToList());
      declarations.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
      declarations.SortDescriptions.Add(new SortDescription("Category", ListSortDirection.Ascending));
      declarations.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
      this.declarationListBox_.ItemsSource = declarations;
      // Selecting the first item in sorted order lets OK work without a click, unless the list is
      // empty.
      this.declarationListBox_.SelectedIndex = 0;
    }

    public DeclarationData Declaration { get { return (DeclarationData)this.declarationListBox_.SelectedItem; } }

    void OkClick(object sender, RoutedEventArgs e)
    {
      if (this.Declaration != null)
      {
        // Setting DialogResult closes the modal window; with nothing selected, OK does nothing.
        this.DialogResult = true;
      }
    }

    void CancelExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      this.Close();
    }
  }
}
