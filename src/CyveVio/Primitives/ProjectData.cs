/*
 * Models a project file as a FileData node whose TemplateFiles are filled, during construction,
 * with a FileData for each "*.tt" file found through ProjectDirectory. It can also read the
 * project file's XML to choose an output directory. The constructor must set ProjectDirectory and
 * create the empty collection before InitializeInstance runs, since that method uses both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CyveVio.Primitives
{
	[DebuggerDisplay("ProjectData: FileCount={TemplateFiles.Count}; ProjectDirectory={ProjectDirectory}")]
	public class ProjectData : FileData
	{
		private readonly string _privateBackingFieldForProperty_ProjectDirectory;

		public string ProjectDirectory
		{
			get
			{
				return _privateBackingFieldForProperty_ProjectDirectory;
			}
		}
		private readonly ObservableCollection<FileData> _privateBackingFieldForProperty_TemplateFiles;

		public ObservableCollection<FileData> TemplateFiles
		{
			get
			{
				return _privateBackingFieldForProperty_TemplateFiles;
			}
		}

		/// <summary>
		/// Uses the file's own directory as the root and passes no parent.
		/// </summary>
		public ProjectData(string filePath) : this(filePath, Path.GetDirectoryName(filePath), null) {}

		private void InitializeInstance()
		{
			// Each template takes the project directory as its root and this project as its
			// parent.
			IEnumerable<FileData> files = ProjectDirectory.GetFiles("*.tt").Select(path => new FileData(path, ProjectDirectory, this));
			TemplateFiles.AddRange(files);
		}

		public string GetBinDirectory()
		{
			return GetBinDirectory(FilePath, ProjectDirectory);
		}

		public IEnumerable<FileData> FennelinFiles
		{
			get
			{
				return TemplateFiles.Where(file => file.IsFennelinFile);
			}
		}

		/// <summary>
		/// Shows only the file name and ignores rootDirectory.
		/// </summary>
		protected override string GetDisplayName(string path, string rootDirectory)
		{
			return Path.GetFileName(path);
		}

		private static string GetBinDirectory(string path, string rootDirectory)
		{
			XDocument xDocument = XDocument.Load(path);
			string namespaceName = xDocument.Root.Name.NamespaceName;
			XName name = XName.Get("PropertyGroup", namespaceName);
			XName outputPathElementName = XName.Get("OutputPath", namespaceName);
			// Keeps PropertyGroups with an OutputPath and a Condition naming Debug or Release, and
			// resolves each OutputPath against rootDirectory to a full path.
			IEnumerable<string> binDirectories =
				from propertyGroup in xDocument.Root.Elements(name)
				let binElement = propertyGroup.Element(outputPathElementName)
				let condition = propertyGroup.Attribute("Condition")
				where binElement.HasValue() && condition.HasValue() && (condition.Value.Contains("Debug") || condition.Value.Contains("Release"))
				select Path.GetFullPath(Path.Combine(rootDirectory, binElement.Value));
			// Prefers the existing directory with the newest DLL, e.g. Release with a DLL at 11:00
			// over Debug at 10:00. If none exist, it takes the first candidate, and First throws
			// when there are no candidates.
			return binDirectories.Where(Directory.Exists).OrderByDescending(GetDirectoryLastWriteTime).FirstOrDefault() ?? binDirectories.First();
		}

		private static long GetDirectoryLastWriteTime(string directory)
		{
			string[] files = Directory.GetFiles(directory, "*.dll", SearchOption.TopDirectoryOnly);
			// A directory with no DLLs scores 0 and sorts last, and this check avoids Max throwing
			// on an empty list.
			if (files.Length <= 0) {
				return 0;
			}
			return files.Select(File.GetLastWriteTime).Max(time => time.Ticks);
		}

		public ProjectData(string path, string rootDirectory, FileData parent) : base(path, rootDirectory, parent)
		{
			this._privateBackingFieldForProperty_ProjectDirectory = Path.GetDirectoryName(path);
			this._privateBackingFieldForProperty_TemplateFiles = new ObservableCollection<FileData>();
			this.InitializeInstance();
		}
	}
}
