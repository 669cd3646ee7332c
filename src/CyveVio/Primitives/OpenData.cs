/*
 * Holds the chosen solution folder and a list of project entries found under it, raising
 * PropertyChanged so a view can bind to it. Each setter compares old and new values, stores the
 * new one, runs a private hook, then raises the event. Setting SolutionPath derives
 * SolutionDirectory. Changing SolutionDirectory, ProjectDirectoryFilter or IncludeEmptyProjects
 * rebuilds Projects from the .csproj files below the directory. Create seeds an instance from the
 * current directory.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CyveVio.Restricted;

namespace CyveVio.Primitives
{
    [DebuggerDisplay("OpenData: SolutionDirectory={SolutionDirectory}")]
    public class OpenData : INotifyPropertyChanged
    {
        public OpenData()
        {
            _privateBackingFieldForProperty_Projects = new ObservableCollection<ProjectData>();
        }

        public string SolutionPath
        {
            get { return _privateBackingFieldForProperty_SolutionPath; }
            set
            {
                // The equality check keeps repeated assignments cheap: setting the same directory
                // twice scans the disk and notifies only once.
                if (!Equals(_privateBackingFieldForProperty_SolutionPath, value))
                {
                    string oldValue = _privateBackingFieldForProperty_SolutionPath;
                    _privateBackingFieldForProperty_SolutionPath = value;
                    // SolutionPathChanged assigns SolutionDirectory, so listeners receive
                    // SolutionDirectory's notification, with Projects already rebuilt, before
                    // SolutionPath's own.
                    SolutionPathChanged(oldValue);
                    OnPropertyChanged(SolutionPathPropertyName);
                }
            }
        }
        
        public string SolutionDirectory
        {
            get { return _privateBackingFieldForProperty_SolutionDirectory; }
            set
            {
                if (!Equals(_privateBackingFieldForProperty_SolutionDirectory, value))
                {
                    string oldValue = _privateBackingFieldForProperty_SolutionDirectory;
                    _privateBackingFieldForProperty_SolutionDirectory = value;
                    // The hook runs before notification, so handlers of this event already see the
                    // rebuilt Projects.
                    SolutionDirectoryChanged(oldValue);
                    OnPropertyChanged(SolutionDirectoryPropertyName);
                }
            }
        }
        
        public string ProjectDirectoryFilter
        {
            get { return _privateBackingFieldForProperty_ProjectDirectoryFilter; }
            set
            {
                if (!Equals(_privateBackingFieldForProperty_ProjectDirectoryFilter, value))
                {
                    string oldValue = _privateBackingFieldForProperty_ProjectDirectoryFilter;
                    _privateBackingFieldForProperty_ProjectDirectoryFilter = value;
                    ProjectDirectoryFilterChanged(oldValue);
                    OnPropertyChanged(ProjectDirectoryFilterPropertyName);
                }
            }
        }
        
        public bool IncludeEmptyProjects
        {
            get { return _privateBackingFieldForProperty_IncludeEmptyProjects; }
            set
            {
                if (!Equals(_privateBackingFieldForProperty_IncludeEmptyProjects, value))
                {
                    bool oldValue = _privateBackingFieldForProperty_IncludeEmptyProjects;
                    _privateBackingFieldForProperty_IncludeEmptyProjects = value;
                    IncludeEmptyProjectsChanged(oldValue);
                    OnPropertyChanged(IncludeEmptyProjectsPropertyName);
                }
            }
        }
        
        public const string SolutionPathPropertyName = "SolutionPath";
        
        public const string SolutionDirectoryPropertyName = "SolutionDirectory";
        
        public const string ProjectDirectoryFilterPropertyName = "ProjectDirectoryFilter";
        
        public const string IncludeEmptyProjectsPropertyName = "IncludeEmptyProjects";
        
        private string _privateBackingFieldForProperty_SolutionPath;
        
        private string _privateBackingFieldForProperty_SolutionDirectory;
        
        private string _privateBackingFieldForProperty_ProjectDirectoryFilter;
        
        private bool _privateBackingFieldForProperty_IncludeEmptyProjects;
        /// <summary>
        /// Readonly, so the same collection instance lives for the object's lifetime; rebuilds
        /// mutate it in place and existing bindings keep tracking it.
        /// </summary>
        private readonly ObservableCollection<ProjectData> _privateBackingFieldForProperty_Projects;
        
        public ObservableCollection<ProjectData> Projects
        {
            get { return _privateBackingFieldForProperty_Projects; }
        }
        private PropertyChangedEventHandler _privateBackingFieldForEvent_PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _privateBackingFieldForEvent_PropertyChanged += value;
            }
            remove
            {
                _privateBackingFieldForEvent_PropertyChanged -= value;
            }
        }
        
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            e.GuardParam("e").NotNull();
            // CompareExchange with null and null only reads the delegate atomically; invoking the
            // local copy avoids the field being emptied between the null test and the call.
            PropertyChangedEventHandler handler = Interlocked.CompareExchange(ref _privateBackingFieldForEvent_PropertyChanged, null, null);
            if (!ReferenceEquals(handler, null))
            {
                handler.Invoke(this, e);
            }
        }
        
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
            OnPropertyChanged(e);
        }
        
        public static OpenData Create(string projectDirectoryFilter)
        {
            // Walks from the current directory through its parents via Path.GetDirectoryName and
            // takes the first one where TestFile matches *.sln. If there is no match, it falls
            // back to the current directory itself.
            string solutionPath = Environment.CurrentDirectory.Enumerate(dir => !string.IsNullOrEmpty(dir), Path.GetDirectoryName)
                .FirstOrDefault(dir => dir.TestFile("*.sln")) ?? Environment.CurrentDirectory;
            // The filter is assigned before SolutionDirectory, so the scan triggered by
            // SolutionDirectory already applies it.
            return new OpenData
                {
                    ProjectDirectoryFilter = projectDirectoryFilter,
                    SolutionDirectory = solutionPath,
                };
        }
        
        /// <summary>
        /// Rebuilds Projects from scratch. Matching .csproj paths are sorted and grouped by
        /// containing folder, and one ProjectData is built per folder from the first path. A folder
        /// holding A.csproj and B.csproj yields only an entry for A.csproj. Entries with no
        /// TemplateFiles are dropped unless IncludeEmptyProjects is true.
        /// </summary>
        void UpdateProjects()
        {
            // Clearing first means a missing directory leaves an empty list rather than stale
            // entries.
            Projects.Clear();
            if (!SolutionDirectory.HasValue())
                return;
            var projects = SolutionDirectory.GetFiles("*.csproj", ProjectDirectoryFilter)
                .OrderBy(path => path)
                .GroupBy(path => Path.GetDirectoryName(path))
                .Select(g => new { g, project = new ProjectData(g.First(), SolutionDirectory, null) })
                .Where(a => IncludeEmptyProjects || a.project.TemplateFiles.Any())
                .Select(a => a.project);
            // The query is lazy; the file scan and ProjectData construction happen only as
            // AddRange enumerates it.
            Projects.AddRange(projects);
        }
        
        void SolutionPathChanged(String oldValue)
        {
            // The directory part of the path becomes SolutionDirectory. For example,
            // C:\src\App.sln gives C:\src, which triggers a project rebuild.
            SolutionDirectory = Path.GetDirectoryName(SolutionPath);
        }
        
        void SolutionDirectoryChanged(String oldValue)
        {
            UpdateProjects();
        }
        
        void ProjectDirectoryFilterChanged(String oldValue)
        {
            UpdateProjects();
        }
        
        void IncludeEmptyProjectsChanged(Boolean oldValue)
        {
            UpdateProjects();
        }
    }
}
