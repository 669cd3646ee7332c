/*
 * Runs the template editor window: on load it either batch-transforms every template listed by
 * OpenData (argument "-all"), opens a template file passed on the command line, or asks for one
 * through OpenWindow, and closes if none is chosen. A named mutex built from the command-line
 * arguments stops a second instance started with the same arguments. If the TextTransform.exe
 * setting does not point to an existing file, the constructor starts a background search for it,
 * and Save waits for that search before it uses the path. All saving, whether from commands or
 * from the close prompt, goes through Save, which passes the forced flag to templateData_.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CyveVio.Primitives;

namespace CyveVio
{
	public partial class MainWindow
	{
		public MainWindow()
		{
			InitializeComponent();
			// Close is called here, but the constructor still runs on and still subscribes
			// WindowLoaded.
			if(IsDuplicateInstance())
			{
				Close();
			}

			var transformPath = Properties.Settings.Default.TextTransformPath;
			if(!File.Exists(transformPath))
			{
				Action updateProc = UpdateTextTransformTool;
				// The delegate runs on a thread-pool thread, and EndInvoke is its completion
				// callback; the IAsyncResult is kept so Save can block until the search has
				// written the setting.
				toolSearch_ = updateProc.BeginInvoke(updateProc.EndInvoke, null);
			}
			else
			{
				toolSearch_ = null;
			}

			Loaded += WindowLoaded;
		}

		private void WindowLoaded(Object sender, RoutedEventArgs e)
		{
			Loaded -= WindowLoaded;
			// The window stays hidden until a template file is known; in "-all" mode it is never
			// shown and is closed once the batch ends.
			Hide();

			var first = App.Arguments.FirstOrDefault();
			Boolean useFile;
			if(Ex.OrdinalEqual(first, "-all"))
			{
				useFile = false;
				var second = App.Arguments.ElementAtOrDefault(1);

				var data = OpenData.Create(second);

				Console.WriteLine("Converting all .b.tt files in " + data.SolutionDirectory);

				foreach(var project in data.Projects)
				{
					Console.WriteLine("  Project: " + project.DisplayName);

					foreach(var file in project.FennelinFiles)
					{
						Console.WriteLine("    File: " + file.FilePath);
						// Reuses the single template model for every file, and a failure is only
						// reported, so the batch continues with the remaining files. The
						// transformation is forced, so unchanged templates are transformed too.
						templateData_.SourceFile = file;

						if(!Save(true))
						{
							Console.WriteLine("      Failure:");
							Console.WriteLine(templateData_.CurrentStatusText);
						}
					}
				}

				Console.WriteLine("Done");
				Console.WriteLine();
			}
			else
			{
				var file = MainWindow.FindOverrideFile(first);
				if(file.HasValue())
				{
					templateData_.SourceFile = file;
					useFile = true;
				}
				else
				{
					useFile = ShowOpenWindow(null);
				}
			}

			if(useFile)
			{
				DataContext = templateData_;
				ShowInTaskbar = true;
				// Releasing the mutex once the editor is shown means a later launch with the same
				// arguments is no longer refused.
				CloseMutex();
				Show();
			}
			else
			{
				Close();
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if(!ConfirmedSave())
			{
				e.Cancel = true;
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			CloseMutex();
		}

		private Boolean IsDuplicateInstance()
		{
			// Directory separators are replaced because a backslash in a mutex name is read as a
			// kernel namespace separator; for example "C:\a\b.tt" becomes part of the name as
			// "C:|a|b.tt".
			var args = String.Join(" ", App.Arguments)
				.Replace(Path.DirectorySeparatorChar, '|')
				.Replace(Path.AltDirectorySeparatorChar, '|');
			var name = "CyveVio; " + args;

			Boolean createdNew;
			// The mutex is created without being owned; only the createdNew flag matters, and it
			// is false when another process already holds a mutex with this name.
			mutex_ = new Mutex(false, name, out createdNew);
			return !createdNew;
		}

		private void CloseMutex()
		{
			using(mutex_)
			{
				mutex_ = null;
			}
		}

		private Boolean ShowOpenWindow(MainWindow owner)
		{
			// OpenData is built once and reused, so every later open dialog starts from the same
			// data.
			if(openData_ == null)
			{
				openData_ = OpenData.Create(Properties.Settings.Default.ProjectDirectoryFilter);
			}

			var window = new OpenWindow(owner, openData_);
			var result = window.ShowDialog();
			if(result.GetValueOrDefault())
			{
				var file = window.SelectedFile;
				templateData_.SourceFile = file;
			}

			// True only when the dialog was accepted; a cancelled or closed dialog gives null,
			// which counts as false.
			return result.GetValueOrDefault();
		}

		private Boolean ShowPropertiesWindow()
		{
			var window = new SettingsWindow(this);
			var result = window.ShowDialog();
			if(result.GetValueOrDefault())
			{
				var ws = Properties.Settings.Default.MainWindowSettings;
				ws.Apply(this);
			}

			return result.GetValueOrDefault();
		}

		private Boolean ShowSnippetWindow()
		{
			var contents = templateData_.SourceFileContents;

			var references = contents.GetReferences();
			// Descriptions are left out only when the referenced Includes.tt assigns an external
			// documentation prefix, since Fennelin then forbids them; with no such include they
			// are written.
			var includes = references.FirstOrDefault(path => Ex.OrdinalEqual(Path.GetFileName(path), "Includes.tt"));
			Boolean ignoreDocumentation;
			if(includes == null)
			{
				ignoreDocumentation = false;
			}
			else
			{
				// The include path is resolved against the template's own folder, so a relative
				// reference such as "..\Includes.tt" points next to the template's parent
				// directory.
				var sourceDir = Path.GetDirectoryName(templateData_.SourceFile.FilePath);
				var includesPath = Path.GetFullPath(Path.Combine(sourceDir, includes));

				var includesText = File.ReadAllText(includesPath);

				ignoreDocumentation = AssignsExternalDocumentationPrefix.IsMatch(includesText);
			}

			var window = new SnippetWindow(this, ignoreDocumentation);
			var result = window.ShowDialog();
			if(result.GetValueOrDefault())
			{
				var decl = window.Declaration;
				var insert = decl.GetDeclarationText(ignoreDocumentation);
				InsertBehavior.Insert(templateBox_, insert);
			}

			return result.GetValueOrDefault();
		}

		private SearchWindow SearchWindow
		{
			get
			{
				if(searchWindow_ == null)
				{
					searchWindow_ = new SearchWindow(this);
					// Any change of search text or options repeats the search at once, with no
					// direction (null).
					searchWindow_.SearchDataChanged += (sender, e) => Search(null);
				}

				return searchWindow_;
			}
		}

		private void ShowSearchWindow(Boolean replace)
		{
			var window = SearchWindow;
			window.ShowReplace = replace;
			window.SelectedText = templateBox_.SelectedText;
			window.Show();
			window.Focus();
		}

		private void Search(Boolean? findNext)
		{
			// Before the search window has been opened once, there is no search data and quick
			// find does nothing.
			if(searchWindow_ != null)
			{
				var data = searchWindow_.SearchData;
				SearchBehavior.Search(SearchWindow, templateBox_, data, findNext);
			}
		}

		private Boolean ShouldSave
		{
			get
			{
				var current = templateData_.SourceFileContents;
				return current.HasValue() && current.IsModified;
			}
		}

		private Boolean ConfirmedSave()
		{
			if(ShouldSave)
			{
				var text = String.Format(
					"Transform and save changes to \"{0}\"?",
					templateData_.SourceFile.Name);

				var result = MessageBox.Show(
					this,
					text,
					"CyveVio",
					MessageBoxButton.YesNoCancel,
					MessageBoxImage.Question);

				// The No answer falls through to true, so the window closes or opens another file
				// and the edits are dropped.
				switch(result)
				{
					case MessageBoxResult.Cancel:
						return false;
					case MessageBoxResult.Yes:
						// A failed save returns false, which keeps the current window and file
						// open.
						return Save();
				}
			}

			return true;
		}

		private Boolean Save(Boolean forceTransform = false)
		{
			if(toolSearch_.HasValue())
			{
				// Blocks until UpdateTextTransformTool has finished, so the File.Exists check
				// below sees the final setting and not the interim status text.
				toolSearch_.AsyncWaitHandle.WaitOne();
				toolSearch_ = null;
			}

			if(!File.Exists(Properties.Settings.Default.TextTransformPath))
			{
				MessageBox.Show(
					this,
					"The path to the TextTransform.exe tool could not be found automatically. Please set it manually.",
					"CyveVio.Save",
					MessageBoxButton.OK,
					MessageBoxImage.Warning);
				return false;
			}

			return templateData_.Save(forceTransform);
		}

		private void OpenExecuted(Object sender, ExecutedRoutedEventArgs e)
		{
			if(ConfirmedSave())
			{
				ShowOpenWindow(this);
			}
		}

		private void SaveCanExecute(Object sender, CanExecuteRoutedEventArgs e)
		{
			// CanExecute starts as false, so saving is disabled unless the loaded contents are
			// modified.
			if(ShouldSave)
			{
				e.CanExecute = true;
			}
		}


		private void SaveExecuted(Object sender, ExecutedRoutedEventArgs e)
		{
			// Any command other than ApplicationCommands.Save that is routed here forces the
			// transformation.
			Save(e.Command != ApplicationCommands.Save);
		}

		private void PropertiesExecuted(Object sender, ExecutedRoutedEventArgs e)
		{
			ShowPropertiesWindow();
		}

		private void CloseExecuted(Object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		private void FindExecuted(Object sender, ExecutedRoutedEventArgs e)
		{
			ShowSearchWindow(false);
		}

		private void ReplaceExecuted(Object sender, ExecutedRoutedEventArgs e)
		{
			ShowSearchWindow(true);
		}

		private void QuickFindExecuted(Object sender, ExecutedRoutedEventArgs e)
		{
			var param = e.Parameter.ToString();
			// Any parameter other than "Forward" searches backwards.
			var forward = param == "Forward";
			Search(forward);
		}

		private void HelpExecuted(Object sender, ExecutedRoutedEventArgs e)
		{
			ShowSnippetWindow();
		}

		private static void UpdateTextTransformTool()
		{
			var rootPath = Ex.ProgramFilesDirectory;
			// While the search runs, the setting holds a status message instead of a path; it is
			// not an existing file, so Save warns if it is reached now.
			Properties.Settings.Default.TextTransformPath = Ex.With("Searching for {0} under {1}", "TextTransform.exe", rootPath);

			var newestPath = Ex.FindProgramFile("TextTransform.exe");
			// When no tool is found, an error message is stored; Save's File.Exists check then
			// fails and asks the user to set the path.
			Properties.Settings.Default.TextTransformPath = newestPath ?? Ex.With("Error: Could not find {0} under {1}", "TextTransform.exe", rootPath);

			Properties.Settings.Default.Save();
		}

		private static FileData FindOverrideFile(String filePath)
		{
			FileData file = null;
			if(File.Exists(filePath))
			{
				var fullPath = Path.GetFullPath(filePath);

				// The project is the first *.csproj found walking up from the file, skipping any
				// path containing ".SL".
				var projectPath = Ex.GetParentDirectories(fullPath)
					.SelectMany(directory => Ex.GetFiles(directory, "*.csproj", SearchOption.TopDirectoryOnly))
					.FirstOrDefault(path => !path.Contains(".SL"));

				// The solution folder is found by walking up from the project file, or from the
				// template itself if no project was found.
				var solutionPath = Ex.GetParentDirectories(projectPath ?? fullPath)
					.FirstOrDefault(directory => Ex.TestFile(directory, "*.sln"));

				if(!String.IsNullOrEmpty(projectPath) && !String.IsNullOrEmpty(solutionPath))
				{
					var project = new ProjectData(projectPath);
					// SingleOrDefault throws if the project lists the same template path twice.
					file = project.TemplateFiles.SingleOrDefault(templateFile => Ex.OrdinalEqual(templateFile.FilePath, fullPath));
					if(file.HasValue())
					{
						// The working directory becomes the solution folder only when the file
						// really belongs to the project.
						Environment.CurrentDirectory = solutionPath;
					}
				}
			}

			return file;
		}

		/// <summary>
		/// Matches an assignment of a string literal, that is "=" with optional whitespace around
		/// it followed by an opening double quote.
		/// </summary>
		private static readonly Regex AssignsExternalDocumentationPrefix = new Regex(@"GlobalSettings.ExternalDocumentationPrefix\s*=\s*""", RegexOptions.Compiled);

		private readonly TemplateFileData templateData_ = new TemplateFileData();
		/// <summary>
		/// Null when no tool search was started or after Save has waited on it.
		/// </summary>
		private IAsyncResult toolSearch_;
		private Mutex mutex_;
		private OpenData openData_;
		private SearchWindow searchWindow_;
	}
}
