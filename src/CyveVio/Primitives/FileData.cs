using System;
using System.Diagnostics;
using System.IO;

namespace CyveVio.Primitives
{
	/// <summary>
	/// A file of a solution as the open window lists it: a template under its project, or a project.
	/// </summary>
	[DebuggerDisplay("FileData: FilePath={FilePath}")]
	public class FileData
	{
		private readonly string _privateBackingFieldForProperty_FilePath;
		private readonly string _privateBackingFieldForProperty_DisplayName;
		private readonly string _privateBackingFieldForProperty_RootDirectory;
		private readonly FileData _privateBackingFieldForProperty_Parent;

		public FileData(string filePath, string rootDirectory, FileData parent)
		{
			_privateBackingFieldForProperty_FilePath = Path.GetFullPath(filePath);
			_privateBackingFieldForProperty_RootDirectory = rootDirectory;
			_privateBackingFieldForProperty_Parent = parent;
			_privateBackingFieldForProperty_DisplayName = GetDisplayName(FilePath, rootDirectory);
		}

		public string FilePath { get { return _privateBackingFieldForProperty_FilePath; } }

		/// <summary>
		/// The folder that DisplayName is relative to.
		/// </summary>
		public string RootDirectory { get { return _privateBackingFieldForProperty_RootDirectory; } }

		public string Name { get { return Path.GetFileName(FilePath); } }

		public string DisplayName { get { return _privateBackingFieldForProperty_DisplayName; } }

		public FileData Parent { get { return _privateBackingFieldForProperty_Parent; } }

		/// <summary>
		/// A Fennelin template is named X.b.tt.
		/// </summary>
		public bool IsFennelinFile { get { return FilePath.EndsWith(".b.tt", StringComparison.OrdinalIgnoreCase); } }

		public string SearchString { get { return DisplayName; } }

		/// <summary>
		/// Files are grouped by their project.
		/// </summary>
		public string Group { get { return Parent.GetValueOrDefault(p => p.DisplayName, ""); } }

		/// <summary>
		/// The path below the root folder, e.g. "Controls\X.b.tt".
		/// </summary>
		protected virtual string GetDisplayName(string path, string rootDirectory)
		{
			var root = Path.GetFullPath(rootDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return path.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? path.Substring(root.Length) : path;
		}
	}
}
