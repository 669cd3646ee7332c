/*
 * Lets the user pick a solution, choose some of its projects, search their template files and then
 * either accept an existing file or create a new one. The selected projects supply the file list's
 * items, and the search text reaches that list's filter through a 250 ms timer that restarts on
 * each keystroke. Creating a file writes the template, its generated file and, when missing, a
 * visible parent class file. It then registers them in every matching project file and deletes the
 * written files if a step fails. The project directory filter is saved in user settings, and the
 * refresh button turns bold while the filter in the box differs from the one applied.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using CyveVio.Primitives;
using Microsoft.Win32;

#endregion

namespace CyveVio
{
  public partial class OpenWindow
  {
    #region Constructors

    /// <summary>
    /// DataContext is set before InitializeComponent so the XAML bindings resolve against openData.
    /// The list view groups by Group and sorts Fennelin files first, then by SearchString. On
    /// Loaded, all projects are selected if none are, and the search filter is applied once without
    /// waiting for the timer.
    /// </summary>
    public OpenWindow(Window owner, OpenData openData)
    {
      Owner = owner;
      ShowInTaskbar = owner == null;
      // The timer starts disabled and only OnSearchTextChanged starts it, so the filter is applied
      // once, 250 ms after the last keystroke.
      searchDelay_ = new DispatcherTimer(TimeSpan.FromMilliseconds(250), DispatcherPriority.Background, OnSearchDelayTick, Dispatcher) { IsEnabled = false };
      openData_ = openData;
      DataContext = openData;
      
      InitializeComponent();
      FileItems.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
      FileItems.SortDescriptions.Add(new SortDescription("IsFennelinFile", ListSortDirection.Descending));
      FileItems.SortDescriptions.Add(new SortDescription("SearchString", ListSortDirection.Ascending));
      Loaded += (sender, e) => { UpdateProjectSelection(); OnSearchDelayTick(this, EventArgs.Empty); };
    }

    #endregion

    #region Properties

    /// <summary>
    /// A lazy cast, evaluated again on every enumeration, so it always reflects the current
    /// selection.
    /// </summary>
    public IEnumerable<ProjectData> SelectedProjects { get { return projectListBox_.SelectedItems.Cast<ProjectData>(); } }

    public FileData SelectedFile
    {
      get
      {
        return (FileData)fileListBox_.SelectedItem;
      }

      set
      {
        fileListBox_.SelectedItem = value;
      }
    }

    /// <summary>
    /// The dialog is created on first use and then reused, so InitialDirectory comes from the
    /// solution directory at that first call only.
    /// </summary>
    private OpenFileDialog BrowseSolution
    {
      get
      {
        if (!browseSolution_.HasValue())
        {
          browseSolution_ = new OpenFileDialog
          {
            InitialDirectory = openData_.SolutionDirectory,
            CheckFileExists = true,
            Filter = "Solution Files (*.sln)|*.sln",
          };
        }

        return browseSolution_;
      }
    }

    private System.Windows.Controls.ItemCollection FileItems { get { return fileListBox_.Items; } }

    #endregion

    #region Methods

    private void BrowseForSolution()
    {
      OpenFileDialog browse = BrowseSolution;
      if (browse.ShowDialog().GetValueOrDefault())
      {
        openData_.SolutionPath = browse.FileName;
        projectListBox_.SelectAll();
      }
    }

    /// <summary>
    /// When no project is selected, all projects are selected, so the file list is not left empty.
    /// </summary>
    private void UpdateProjectSelection()
    {
      if (projectListBox_.SelectedItems.Count == 0)
        projectListBox_.SelectAll();
    }

    private void Refresh(string filter, bool includeEmpty)
    {
      filterBox_.Text = filter;
      if (Properties.Settings.Default.ProjectDirectoryFilter != filter)
      {
        Properties.Settings.Default.ProjectDirectoryFilter = filter;
        Properties.Settings.Default.Save();
      }

      openData_.ProjectDirectoryFilter = filter;
      openData_.IncludeEmptyProjects = includeEmpty;
      // Queued on the dispatcher, so the selection check runs after this method returns rather
      // than in the middle of the update.
      Dispatcher.BeginInvoke(new Action(UpdateProjectSelection));
      // Recomputes the refresh button's weight now that the applied filter matches the box; the
      // null event args are not read.
      OnFilterChanged(this, null);
    }

    private void SelectFile() { DialogResult = true; }

    private void CreateFile()
    {
      // Example: search text "Controls\Foo" with project directory C:\Sln\App gives
      // C:\Sln\App\Controls\Foo.b.tt, hidden file C:\Sln\App\Controls\Foo.b.cs and visible parent
      // C:\Sln\App\Controls\Foo.cs.
      string templateRelativePath = GetFilePath();
      string hiddenParentRelativePath = Path.ChangeExtension(templateRelativePath, ".cs");
      string visibleParentRelativePath = hiddenParentRelativePath.Replace(".b.cs", ".cs");
      bool addParentFile = !File.Exists(visibleParentRelativePath);
      var fileNames = addParentFile
                      ? new[] { templateRelativePath, hiddenParentRelativePath, visibleParentRelativePath + " (UPDATE AND REBUILD WPF DEBUG)", }
                      : new[] { templateRelativePath, hiddenParentRelativePath };
      ProjectData selectedProject = (ProjectData)projectListBox_.SelectedItem;
      // Keeps .csproj files whose names match the project name after ".SL" is removed, shortest
      // first, so App.csproj comes before App.SL.csproj. Element namespace and root namespace are
      // read from the first of these, so at least one must match.
      string[] projectPaths = selectedProject.ProjectDirectory.GetFiles("*.csproj", SearchOption.TopDirectoryOnly).Where(path => Path.GetFileName(path).Replace(".SL", "").OrdinalEqual(selectedProject.Name)).OrderBy(path => path.Length).ToArray();
      string parentDirectory = Path.GetDirectoryName(templateRelativePath);
      string solutionDirectory = openData_.SolutionDirectory;
      // Each reference is searched for from the new file's directory upward toward the solution
      // directory.
      string fennelinFileRelativePath = FindRelativePath(solutionDirectory, "Fennelin.tt", parentDirectory);
      string includesFileRelativePath = FindRelativePath(solutionDirectory, "Includes.tt", parentDirectory);
      string message =
        "Do you want to create this new Fennelin file?" + Environment.NewLine + Environment.NewLine +
        "File Names:" + Environment.NewLine +
        "  " + ListPaths(fileNames) + Environment.NewLine + Environment.NewLine +
        "Directory" + (Directory.Exists(parentDirectory) ? "" : " (NEW)") + ":" + Environment.NewLine +
        "\u00A0\u00A0" + parentDirectory + Environment.NewLine + Environment.NewLine +
        "References:" + Environment.NewLine +
        "  " + ListPaths(new[] { fennelinFileRelativePath, includesFileRelativePath, }) + Environment.NewLine + Environment.NewLine +
        "Projects:" + Environment.NewLine +
        "  " + ListPaths(projectPaths);
      MessageBoxResult result = MessageBox.Show(message, "Confirm File Creation", MessageBoxButton.YesNo, MessageBoxImage.Question);
      if (result == MessageBoxResult.Yes)
      {
        XDocument[] projectsToUpdate = Array.ConvertAll(projectPaths, LoadProject);
        // MSBuild elements must carry the project's default namespace, so every element name is
        // built from it; Include is an unqualified attribute.
        XNamespace projectNamespace = projectsToUpdate[0].Root.Attribute("xmlns").Value;
        var n = new
                {
                  Compile = projectNamespace + "Compile",
                  DependentUpon = projectNamespace + "DependentUpon",
                  Generator = projectNamespace + "Generator",
                  ItemGroup = projectNamespace + "ItemGroup",
                  LastGenOutput = projectNamespace + "LastGenOutput",
                  None = projectNamespace + "None",
                  PropertyGroup = projectNamespace + "PropertyGroup",
                  RootNamespace = projectNamespace + "RootNamespace",
                  Include = "Include",
                };
        // Exactly one RootNamespace element is required across all PropertyGroups; otherwise
        // Single throws.
        string rootNamespace = projectsToUpdate[0].Root.Elements(n.PropertyGroup).SelectMany(e => e.Elements(n.RootNamespace)).Single().Value;
        Func<string, string> relativeToSelectedProject =
          path => GetRelativePath(selectedProject.ProjectDirectory, path).TrimStart('.', Path.DirectorySeparatorChar);
        string parentFileRelativePath = relativeToSelectedProject(visibleParentRelativePath);
        string[] namespaceParts = Path.GetDirectoryName(parentFileRelativePath).Split(Path.DirectorySeparatorChar);
        // Root namespace "App" and directory "Controls" give "App.Controls"; a file at the project
        // root gives an empty segment, which is dropped, leaving "App".
        string parentFileNamespace =
          namespaceParts.Where(s => s.Length > 0)
            .Aggregate(rootNamespace, (l, r) => l + "." + r);
        bool success = true;
        FileData templateFile = null;
        var createdFiles = new List<string>();
        // The third entry is null when the parent already exists and is filtered out below.
        var files = new[]
                    {
                      new { FilePath = templateRelativePath, Template = FennelinFileTemplate, },
                      new { FilePath = hiddenParentRelativePath, Template = "", },
                      addParentFile ? new { FilePath = visibleParentRelativePath, Template = ParentFileTemplate, } : null,
                    };
        foreach (var file in files.Where(file => file.HasValue()))
        {
          string filePath = file.FilePath;
          // Captured before the save; the source-control add is called only when the file did not
          // exist yet.
          bool addToSourceControl = File.Exists(filePath);
          var fileData = new FileData(filePath, selectedProject.RootDirectory, selectedProject);
          if (fileData.IsFennelinFile)
            templateFile = fileData;

          var fileContents = new FileContents(fileData);
          // The format arguments are {0} Fennelin.tt, {1} Includes.tt, {2} the class name and {3}
          // the namespace. The hidden file's empty template ignores all of them.
          fileContents.Content = string.Format(file.Template, fennelinFileRelativePath, includesFileRelativePath, Path.GetFileNameWithoutExtension(visibleParentRelativePath), parentFileNamespace);
          // Stops at the first failure; a file is recorded for cleanup only after its save and
          // source-control step both succeed.
          success = fileContents.Save() && (addToSourceControl || filePath.CallSourceControlTool(Ex.SourceControlAction.Add));
          if (!success)
            break;

          createdFiles.Add(filePath);
        }

        // Project files are edited only if every file was written.
        for (int i = 0; success && i < projectPaths.Length; i++)
        {
          string projectPath = projectPaths[i];
          var project = projectsToUpdate[i];

          // .SL projects get no template entry, so the generated file is nested directly under the
          // parent class file.
          bool isSL = Path.GetFileName(projectPath).Contains(".SL");
          XElement existingElement;
          if (!addParentFile)
          {
            // If the parent already existed, its Compile element must appear exactly once in the
            // project.
            existingElement = project.Root.Elements(n.ItemGroup).SelectMany(ig => ig.Elements(n.Compile)).Single(e => e.Attribute(n.Include).Value.OrdinalEqual(parentFileRelativePath));
          }
          else
          {
            // A new parent Compile element goes into the first ItemGroup that already holds
            // Compile items.
            var itemGroup = project.Root.Elements(n.ItemGroup).First(ig => ig.Elements(n.Compile).Any());
            existingElement = new XElement(n.Compile, new XAttribute(n.Include, parentFileRelativePath));
            itemGroup.Add(existingElement);
          }

          XElement parentElement;
          if (isSL)
            parentElement = existingElement;
          else
          {
            // Registers the template with the text-templating generator, names the hidden file as
            // its output and nests it under the parent, giving the chain Foo.cs, Foo.b.tt,
            // Foo.b.cs.
            parentElement = new XElement(n.None,
                                         new XAttribute(n.Include, relativeToSelectedProject(templateRelativePath)),
                                         new XElement(n.Generator, "TextTemplatingFileGenerator"),
                                         new XElement(n.LastGenOutput, Path.GetFileName(hiddenParentRelativePath)),
                                         new XElement(n.DependentUpon, Path.GetFileName(parentFileRelativePath)));
            existingElement.AddAfterSelf(parentElement);
          }

          // DependentUpon takes the file name from parentElement's Include, so it points at the
          // template, or at the parent .cs in .SL projects.
          var generatedElement = new XElement(n.Compile,
                                              new XAttribute(n.Include, relativeToSelectedProject(hiddenParentRelativePath)),
                                              new XElement(n.DependentUpon, Path.GetFileName(parentElement.Attribute(n.Include).Value)));
          parentElement.AddAfterSelf(generatedElement);

          var projectFile = new FileData(projectPath, selectedProject.RootDirectory, null);
          // XDocument's string form omits the XML declaration, so it is prepended.
          var fileContents = new FileContents(projectFile) { Content = @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine + project, };
          success = fileContents.Save();
        }

        if (success)
        {
          // On success, the template is added to the project's list and selected, and DialogResult
          // closes the window with it.
          selectedProject.TemplateFiles.Add(templateFile);
          // The list's items are a snapshot of the projects' files, so they are refreshed before the
          // new file can be selected.
          FileItems.Refresh();
          SelectedFile = templateFile;
          SelectFile();
        }
        else
        {
          createdFiles.ForEach(File.Delete);
        }
      }
    }

    private static XDocument LoadProject(string path)
    {
      // DTDs are refused and no external resolver is used. Ignoring whitespace means the saved
      // project gets XDocument's own indentation.
      var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true, };
      using (XmlReader reader = XmlReader.Create(path, settings))
        return XDocument.Load(reader);
    }

    private const string FennelinFileTemplate = @"<#@ include file=""{0}"" #>
<#@ include file=""{1}"" #>
<#
Partial.Type<{2}>( )
    .Run( this.Write );
#>
";

    /// <summary>
    /// Doubled braces are literal braces under string.Format.
    /// </summary>
    private const string ParentFileTemplate = @"
using System;
using System.Windows;

namespace {3}
{{
    public partial class {2} : DependencyObject // TODO: UPDATE AND BUILD WPF DEBUG
    {{
    }}
}}
";

    /// <summary>
    /// Example: compareDirectory C:\Sln\App\Controls and path C:\Sln\Shared\Fennelin.tt share
    /// segments 0 and 1, so lastOverlappingDirectory is 1, the parents count is 4-1-1=2 and the
    /// result is "..\..\Shared\Fennelin.tt". The first segment must match, or Last has nothing to
    /// return.
    /// </summary>
    private static string GetRelativePath(string compareDirectory, string path)
    {
      string[] sourceDirectories = compareDirectory.Split(Path.DirectorySeparatorChar);
      string[] pathDirectories = path.Split(Path.DirectorySeparatorChar);
      string separator = Path.DirectorySeparatorChar.ToString();
      int lastOverlappingDirectory = Enumerable.Range(0, Math.Min(sourceDirectories.Length, pathDirectories.Length)).TakeWhile(i => sourceDirectories[i].OrdinalEqual(pathDirectories[i])).Last();
      int greaterParentsCount = sourceDirectories.Length - lastOverlappingDirectory - 1;
      // A directory that fully contains the path gives "." as the prefix.
      string greaterParents = (greaterParentsCount == 0 ? "." : Fennelin.Primitives.Util.Join(Enumerable.Repeat("..", greaterParentsCount), separator));
      int firstDifferingDirectory = lastOverlappingDirectory + 1;
      string lesserFileName = Fennelin.Primitives.Util.Join(pathDirectories.Skip(firstDifferingDirectory), separator);
      return Path.Combine(greaterParents, lesserFileName);
    }

    private static string FindRelativePath(string rootDirectory, string fileName, string compareDirectory)
    {
      string path = null;
      // Each step searches only the top of one directory and stops once a match is found or the
      // directory is no longer longer than the root.
      for (string directory = compareDirectory; path == null && directory.Length > rootDirectory.Length; directory = Path.GetDirectoryName(directory))
        path = directory.GetFiles(fileName, SearchOption.TopDirectoryOnly).FirstOrDefault();

      path = path ?? rootDirectory.GetFiles(fileName).FirstOrDefault();
      // When nothing is found, the returned text stands in place of the path in the confirmation
      // and in the written template.
      return path.HasValue() ? GetRelativePath(compareDirectory, path) : "Could not find reference " + fileName;
    }

    private static string ListPaths(IEnumerable<string> paths)
    {
      // Rooted paths are shown by file name only; relative ones are shown whole, on lines indented
      // to match the message.
      IEnumerable<string> fileNames = paths.Select(path => Path.IsPathRooted(path) ? Path.GetFileName(path) : path);
      return String.Join(Environment.NewLine + "  ", fileNames);
    }

    private void BrowseExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      BrowseForSolution();
    }

    private void RefreshExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      Refresh(filterBox_.Text, includeEmpty_.IsChecked.Value);
    }

    /// <summary>
    /// CanExecute stays false unless the list exists and a file is selected.
    /// </summary>
    private void SelectCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      if (fileListBox_.HasValue() && SelectedFile.HasValue())
        e.CanExecute = true;
    }

    private void SelectExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      SelectFile();
    }

    private void CreateCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      string fileName = GetFilePath();
      // Creation is offered only for a valid path that does not exist yet.
      if (fileName.IsValidPath() && !File.Exists(fileName))
        e.CanExecute = true;
    }

    private void CreateExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      CreateFile();
    }

    private void PropertiesExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      var settingsWindow = new SettingsWindow(this);
      bool result = settingsWindow.ShowDialog().GetValueOrDefault();
      if (result)
      {
        Properties.WindowSettings settings = Properties.Settings.Default.OpenWindowSettings;
        settings.Apply(this);
        // Refreshes only when the saved filter differs from the one in the box.
        if (filterBox_.Text != Properties.Settings.Default.ProjectDirectoryFilter)
          Refresh(Properties.Settings.Default.ProjectDirectoryFilter, openData_.IncludeEmptyProjects);
      }
    }

    private void CloseExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      Close();
    }

    private void ProjectSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      // A lazy query over the selected projects' files; the grouping, sorting and filter set on
      // the view still apply.
      fileListBox_.ItemsSource = SelectedProjects.SelectMany(project => project.TemplateFiles);
    }

    private void OnSearchDelayTick(object sender, EventArgs e)
    {
      searchDelay_.Stop();
      FileItems.Filter = GetFilter(searchBox_.Text);
      // With a blank search, the Fennelin-only filter may match nothing; the filter is then
      // removed so every file shows.
      if (FileItems.IsEmpty && String.IsNullOrWhiteSpace(searchBox_.Text))
        FileItems.Filter = null;

      // A single remaining match is selected, so Select can run at once.
      if (fileListBox_.Items.Count == 1)
        SelectedFile = (FileData)fileListBox_.Items[0];

      // Makes WPF query the Select and Create commands again, now that the selection and search
      // changed.
      CommandManager.InvalidateRequerySuggested();
    }

    private void OnSearchTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      searchDelay_.Stop();
      searchDelay_.Start();
    }

    private void OnFilterChanged(object sender, RoutedEventArgs e)
    {
      // Checkbox events can fire before InitializeComponent has assigned refreshButton_.
      if (refreshButton_ == null)
        return;

      bool? includeEmpty = includeEmpty_.IsChecked;
      // An indeterminate checkbox also counts as a change.
      bool filterChanged = includeEmpty.GetValueOrDefault() != openData_.IncludeEmptyProjects || !includeEmpty.HasValue || filterBox_.Text != openData_.ProjectDirectoryFilter;
      refreshButton_.FontWeight = filterChanged ? FontWeights.Bold : FontWeights.Normal;
    }

    private Predicate<object> GetFilter(string text)
    {
      Predicate<FileData> filter;
      // Example: "foo con" keeps files whose SearchString contains both "foo" and "con", ignoring
      // case. With no terms and all projects selected, only Fennelin files are kept; otherwise
      // there is no filter.
      var searches = (text ?? "").Split().Where(search => !String.IsNullOrEmpty(search)).ToArray();
      if (searches.Any())
        filter = file => searches.All(search => file.SearchString.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0);
      else if (projectListBox_.SelectedItems.Count == projectListBox_.Items.Count)
        filter = file => file.IsFennelinFile;
      else
        filter = null;

      return filter == null ? (Predicate<object>)null : obj => filter((FileData)obj);
    }

    private string GetFilePath()
    {
      if (!searchBox_.HasValue())
        return null;

      // Returns the path from the first selected project that yields a non-empty one, or null
      // before the search box exists.
      return SelectedProjects.Select(project => GetFilePath(project.ProjectDirectory, searchBox_.Text)).FirstOrDefault(file => !String.IsNullOrEmpty(file));
    }

    private static string GetFilePath(string solutionDirectory, string text)
    {
      try
      {
        string directory = Path.GetDirectoryName(text);
        string fileName = Path.GetFileName(text);
        // "Foo" and "Foo.b" both become "Foo.b.tt"; "Foo.tt" is kept as it is.
        if (!fileName.EndsWith(".tt"))
        {
          if (!fileName.EndsWith(".b"))
            fileName += ".b";

          fileName += ".tt";
        }

        string relativeFilePath = Path.Combine(directory, fileName);
        string filePath = Path.Combine(solutionDirectory, relativeFilePath);
        // Callers pass each project directory, and the result is normalized to a full path.
        return Path.GetFullPath(filePath);
      }
      catch (NullReferenceException)
      {
        // Invalid or null text ends up here or in the next handler, and the empty string makes the
        // caller try the next project.
        return "";
      }
      catch (ArgumentException)
      {
        return "";
      }
    }

    private void FileListBoxDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Clicks can originate from elements that are not FrameworkElements; the placeholder's null
      // DataContext makes them fall through.
      var source = (e.OriginalSource as FrameworkElement) ?? EmptyFrameworkElement;
      var fileData = source.DataContext as FileData;
      // Only a double-click on the already selected file accepts it.
      if (fileData.HasValue() && fileData == SelectedFile)
        SelectFile();
    }

    private void SearchBoxPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      // Down with no modifiers moves from the search box into the list, but only when it has
      // items.
      bool focusNext = e.Key == Key.Down && e.KeyboardDevice.Modifiers == ModifierKeys.None && FileItems.Count > 0 && Keyboard.FocusedElement == searchBox_;
      FrameworkElement current = searchBox_;
      // Focus is moved forward until a list item receives it; it is then selected and the key is
      // consumed. The loop ends if focus cannot move further.
      while (focusNext && current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
      {
        current = (FrameworkElement)Keyboard.FocusedElement;
        var item = current as System.Windows.Controls.ListBoxItem;
        if (item.HasValue())
        {
          item.IsSelected = true;
          e.Handled = true;
          return;
        }
      }
    }

    private static readonly FrameworkElement EmptyFrameworkElement = new FrameworkElement();

    #endregion

    #region Fields

    private readonly DispatcherTimer searchDelay_;
    private readonly OpenData openData_;
    private OpenFileDialog browseSolution_;

    #endregion
  }
}
