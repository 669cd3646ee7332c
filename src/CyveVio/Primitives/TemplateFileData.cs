/*
 * Keeps the open template, its loaded contents and a status line, raising PropertyChanged through
 * one event. Setting SourceFile loads the file and resets the status to its path. Save writes the
 * contents and, unless the generated file is already current, calls Transform. Transform copies
 * the template and its includes into the project's output folder, runs the text transformation
 * tool there and puts its result or error output in the status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CyveVio.Properties;
using CyveVio.Restricted;

namespace CyveVio.Primitives
{
    /// <summary>
    /// The main window's model: the open template, its text and the status text, and saving with the
    /// transformation that writes the generated file.
    /// </summary>
    [DebuggerDisplay("TemplateFileData: SourceFile={SourceFile}")]
    public class TemplateFileData : INotifyPropertyChanged
    {
        public FileData SourceFile
        {
            get { return _privateBackingFieldForProperty_SourceFile; }
            set
            {
                // object.Equals compares FileData by reference, since FileData overrides no
                // Equals, so a second FileData for the same path still reloads the contents.
                if (!Equals(_privateBackingFieldForProperty_SourceFile, value))
                {
                    _privateBackingFieldForProperty_SourceFile = value;
                    // Loads the new file before SourceFile's own change event is raised.
                    SourceFileContents = value == null ? null : new FileContents(value);
                    // The status shows the new file's full path, or is empty when the file is
                    // cleared.
                    CurrentStatusText = value == null ? "" : value.FilePath;
                    OnPropertyChanged(SourceFilePropertyName);
                }
            }
        }

        public FileContents SourceFileContents
        {
            get { return _privateBackingFieldForProperty_SourceFileContents; }
            private set
            {
                if (!Equals(_privateBackingFieldForProperty_SourceFileContents, value))
                {
                    _privateBackingFieldForProperty_SourceFileContents = value;
                    OnPropertyChanged(SourceFileContentsPropertyName);
                }
            }
        }

        public string CurrentStatusText
        {
            get { return _privateBackingFieldForProperty_CurrentStatusText; }
            set
            {
                if (!Equals(_privateBackingFieldForProperty_CurrentStatusText, value))
                {
                    _privateBackingFieldForProperty_CurrentStatusText = value;
                    OnPropertyChanged(CurrentStatusTextPropertyName);
                }
            }
        }

        public const string SourceFilePropertyName = "SourceFile";

        public const string SourceFileContentsPropertyName = "SourceFileContents";

        public const string CurrentStatusTextPropertyName = "CurrentStatusText";

        private FileData _privateBackingFieldForProperty_SourceFile;

        private FileContents _privateBackingFieldForProperty_SourceFileContents;

        private string _privateBackingFieldForProperty_CurrentStatusText;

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
            // Comparing with null and storing null leaves the field as it was but reads it
            // atomically, so the null test and the call use one snapshot even if handlers change
            // in between.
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

        /// <summary>
        /// Writes the template, then transforms it when it was written, when forced, or when the
        /// generated file (X.b.tt gives X.b.cs) is missing or older than the template.
        /// </summary>
        public bool Save(bool forceTransform)
        {
            // Save needs a loaded file: with no SourceFile, contents is null and reading its path
            // throws.
            var contents = SourceFileContents;
            var templatePath = contents.FilePath;
            // The time before saving shows whether contents.Save wrote the file; a missing file
            // gives a fixed early time, so a newly created template counts as written.
            var writtenBefore = File.GetLastWriteTimeUtc(templatePath);
            if (!contents.Save())
            {
                CurrentStatusText = "Could not save " + SourceFile.Name;
                return false;
            }

            var outputPath = Path.ChangeExtension(templatePath, ".cs");
            var written = File.GetLastWriteTimeUtc(templatePath) != writtenBefore;
            // Transformation is skipped only when all four hold, e.g. an unchanged template
            // stamped 10:00 with output stamped 10:05 just gives "Saved".
            if (!written && !forceTransform && File.Exists(outputPath) && File.GetLastWriteTimeUtc(outputPath) >= File.GetLastWriteTimeUtc(templatePath))
            {
                CurrentStatusText = "Saved " + SourceFile.Name;
                return true;
            }

            return Transform(contents, outputPath);
        }

        /// <summary>
        /// Runs TextTransform.exe on the template's shadow in its project's output folder, where the
        /// built assembly that the template reflects on lies, with each include it references copied
        /// beside it. The shadow and the copies are deleted once the tool has run, so they are never
        /// listed as templates.
        /// </summary>
        private bool Transform(FileContents contents, string outputPath)
        {
            // The parent must be a ProjectData; another parent throws InvalidCastException, and a
            // null one fails on the next line.
            var project = (ProjectData)SourceFile.Parent;
            var binDirectory = project.GetBinDirectory();
            Directory.CreateDirectory(binDirectory);

            var shadowPath = Path.Combine(binDirectory, SourceFile.Name);
            var copies = new List<string> { shadowPath };
            var templateDirectory = Path.GetDirectoryName(contents.FilePath);
            // Include paths from SaveShadow are resolved against the template's own folder; each
            // copy keeps only the file name and overwrites a file of that name in the output
            // folder.
            foreach (var include in contents.SaveShadow(shadowPath))
            {
                var includePath = Path.GetFullPath(Path.Combine(templateDirectory, include));
                var copyPath = Path.Combine(binDirectory, Path.GetFileName(includePath));
                File.Copy(includePath, copyPath, true);
                copies.Add(copyPath);
            }

            // The output goes beside the real template, not into the output folder; both paths are
            // quoted so that spaces survive.
            var start = new ProcessStartInfo(Settings.Default.TextTransformPath, Ex.With("-out \"{0}\" \"{1}\"", outputPath, shadowPath))
            {
                WorkingDirectory = binDirectory,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            var messages = new StringBuilder();
            using (var process = new Process { StartInfo = start })
            {
                // One handler serves both streams; it runs on pool threads, possibly at the same
                // time, hence the lock, and a null Data only marks a stream's end.
                DataReceivedEventHandler received = (sender, e) =>
                {
                    if (e.Data != null)
                    {
                        lock (messages)
                        {
                            messages.AppendLine(e.Data);
                        }
                    }
                };
                process.OutputDataReceived += received;
                process.ErrorDataReceived += received;
                process.Start();
                // Both streams are read asynchronously, so a tool that writes much output cannot
                // block on a full pipe while this thread waits.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // The wait without a timeout also waits for the asynchronous reads to finish, so
                // messages is complete afterwards.
                process.WaitForExit();
                // The copies are deleted whether or not the tool succeeded; a delete that throws
                // leaves the status unchanged.
                copies.ForEach(File.Delete);

                var success = process.ExitCode == 0;
                // On failure the status holds the tool's collected output, trimmed of outer blank
                // lines.
                CurrentStatusText = success ? "Saved and transformed " + SourceFile.Name : messages.ToString().Trim();
                return success;
            }
        }
    }
}
