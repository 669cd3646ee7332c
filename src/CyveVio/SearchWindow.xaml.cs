/*
 * A find/replace window owned by another window. Each Find, Replace or Replace All action captures
 * the search and replace text, plus the case, regex and wrap checkboxes, into a new SearchData and
 * raises SearchDataChanged for the owner to act on. Closing only hides the window, so the same
 * instance is reused. Each time it becomes visible it preloads SelectedText into the search box
 * and focuses it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CyveVio.Primitives;

namespace CyveVio
{
  public partial class SearchWindow
  {
    #region SearchDataChanged event
    /// <summary>
    /// Initialised with an empty delegate so the SearchData setter can raise it without a null
    /// check.
    /// </summary>
    public event EventHandler SearchDataChanged = delegate {};
    #endregion

    SearchData searchData_;
    string selectedText_;

    public SearchWindow(Window owner)
    {
      this.InitializeComponent();

      this.Owner = owner;
    }

    public SearchData SearchData
    {
      get { return this.searchData_; }
      private set
      {
        this.searchData_ = value;
        this.SearchDataChanged(this, EventArgs.Empty);
      }
    }

    public string SelectedText
    {
      get { return this.selectedText_; }
      set
      {
        this.selectedText_ = value;
        // Mirrors the text into the preview control at once. It reaches the search box only when
        // the window next becomes visible.
        this.preview_.Text = value;
      }
    }

    public bool ShowReplace
    {
      get { return (bool)this.GetValue(ShowReplaceProperty); }
      set { this.SetValue(ShowReplaceProperty, value); }
    }

    public static readonly DependencyProperty ShowReplaceProperty =
      DependencyProperty.Register("ShowReplace", typeof(bool), typeof(SearchWindow), new PropertyMetadata(false));

    bool IsCaseSensitive { get { return this.caseSensitive_.IsChecked.Value; } }
    bool UseRegex { get { return this.useRegex_.IsChecked.Value; } }
    bool Wrap { get { return !this.noWrap_.IsChecked.Value; } }

    void FindNext(object sender, RoutedEventArgs e)
    {
      // A null replacement marks a plain find. The bool arguments give the direction (true means
      // forward) and whether to replace all.
      this.UpdateSearchData(this.search_.Text, null, true, false);
    }

    void FindPrevious(object sender, RoutedEventArgs e)
    {
      this.UpdateSearchData(this.search_.Text, null, false, false);
    }

    void Replace(object sender, RoutedEventArgs e)
    {
      this.UpdateSearchData(this.search_.Text, this.replace_.Text, true, false);
    }

    void ReplaceAll(object sender, RoutedEventArgs e)
    {
      this.UpdateSearchData(this.search_.Text, this.replace_.Text, true, true);
    }

    void TextBoxGotFocus(object sender, RoutedEventArgs e)
    {
      var target = (System.Windows.Controls.TextBox)sender;
      target.SelectAll();
    }

    void SearchCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // CanExecute stays at its default of false for an empty search box, so commands using this
      // check remain disabled.
      if (this.search_.Text.Length > 0)
      {
        e.CanExecute = true;
      }
    }

    void FindExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      this.ShowReplace = false;
    }

    void ReplaceExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      this.ShowReplace = true;
    }

    void CloseExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      this.Hide();
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      base.OnClosing(e);
      // Cancelling the close keeps the window and its entered text alive for the next Show.
      e.Cancel = true;
      this.Hide();
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);
      if (e.Property == VisibilityProperty && e.NewValue.Equals(Visibility.Visible))
      {
        if (!string.IsNullOrEmpty(SelectedText))
        {
          this.search_.Text = this.SelectedText;
        }
        this.search_.Focus();
        this.search_.SelectAll();
      }
    }

    void UpdateSearchData(string find, string replace, bool searchNext, bool all)
    {
      this.SearchData = new SearchData(find, replace, searchNext, this.IsCaseSensitive, this.UseRegex, this.Wrap, all);
    }
  }
}
