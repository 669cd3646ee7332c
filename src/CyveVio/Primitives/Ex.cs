using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using CyveVio.Properties;

namespace CyveVio.Primitives
{
    /// <summary>
    /// Helpers shared by the editor's windows and models.
    /// </summary>
    public static class Ex
    {
        public enum SourceControlAction
        {
            Add,
            Edit,
        }

        /// <summary>
        /// The editor's tab: four spaces.
        /// </summary>
        public const string TabString = "    ";

        public static readonly int NewLineLength = Environment.NewLine.Length;

        private static readonly Dictionary<Type, string> TypeAliases = new Dictionary<Type, string>
        {
            { typeof(bool), "bool" }, { typeof(byte), "byte" }, { typeof(char), "char" }, { typeof(decimal), "decimal" },
            { typeof(double), "double" }, { typeof(float), "float" }, { typeof(int), "int" }, { typeof(long), "long" },
            { typeof(object), "object" }, { typeof(short), "short" }, { typeof(string), "string" }, { typeof(void), "void" },
        };

        public static bool HasValue<T>(this T value) where T : class
        {
            return value != null;
        }

        public static TResult GetValueOrDefault<T, TResult>(this T value, Func<T, TResult> selector, TResult fallback) where T : class
        {
            return value == null ? fallback : selector(value);
        }

        public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> items)
        {
            return new ReadOnlyCollection<T>(items.ToList());
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        public static int IndexOf<T>(this IEnumerable<T> items, T item)
        {
            var index = 0;
            foreach (var i in items)
            {
                if (EqualityComparer<T>.Default.Equals(i, item))
                {
                    return index;
                }

                ++index;
            }

            return -1;
        }

        public static bool OrdinalEqual(this string left, string right)
        {
            return string.Equals(left, right, StringComparison.Ordinal);
        }

        public static string With(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Yields the start and each value the step gives, while the test holds.
        /// </summary>
        public static IEnumerable<T> Enumerate<T>(this T start, Func<T, bool> test, Func<T, T> next)
        {
            for (var value = start; test(value); value = next(value))
            {
                yield return value;
            }
        }

        /// <summary>
        /// The folders that hold the path, nearest first.
        /// </summary>
        public static IEnumerable<string> GetParentDirectories(string path)
        {
            return Path.GetDirectoryName(path).Enumerate(directory => !string.IsNullOrEmpty(directory), Path.GetDirectoryName);
        }

        public static IEnumerable<string> GetFiles(this string directory, string searchPattern)
        {
            return GetFiles(directory, searchPattern, "*");
        }

        public static IEnumerable<string> GetFiles(this string directory, string searchPattern, SearchOption searchOption)
        {
            return searchOption == SearchOption.AllDirectories ? GetFiles(directory, searchPattern) : GetFilesIn(directory, searchPattern);
        }

        /// <summary>
        /// Searches the folder and every folder below it that can be read; a file is kept when its folder,
        /// relative to the searched one, fits the wildcard directory filter (none or "*" keeps all).
        /// </summary>
        public static IEnumerable<string> GetFiles(this string directory, string searchPattern, string directoryFilter)
        {
            var filter = new Regex("^" + Regex.Escape(string.IsNullOrEmpty(directoryFilter) ? "*" : directoryFilter).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            var root = directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var pending = new Stack<string>(new[] { root });
            while (pending.Count > 0)
            {
                var current = pending.Pop();
                var relative = current.Length > root.Length ? current.Substring(root.Length + 1) : "";
                if (filter.IsMatch(relative))
                {
                    foreach (var file in GetFilesIn(current, searchPattern))
                    {
                        yield return file;
                    }
                }

                string[] subdirectories;
                try
                {
                    subdirectories = Directory.GetDirectories(current);
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
                {
                    continue;
                }

                foreach (var subdirectory in subdirectories.Reverse())
                {
                    pending.Push(subdirectory);
                }
            }
        }

        private static string[] GetFilesIn(string directory, string searchPattern)
        {
            try
            {
                return Directory.GetFiles(directory, searchPattern, SearchOption.TopDirectoryOnly);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Whether the folder itself holds a file that fits the pattern.
        /// </summary>
        public static bool TestFile(this string directory, string searchPattern)
        {
            return GetFilesIn(directory, searchPattern).Any();
        }

        /// <summary>
        /// The file's text, or null when there is no such file.
        /// </summary>
        public static string ReadFile(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null;
        }

        public static bool IsValidPath(this string path)
        {
            return !string.IsNullOrEmpty(path) && path.IndexOfAny(Path.GetInvalidPathChars()) < 0;
        }

        /// <summary>
        /// Saves to the path, creating its folder and checking a read-only file out first. An error that
        /// the message builder explains is shown with Retry and Cancel: Retry saves again, Cancel gives
        /// false. Other errors propagate.
        /// </summary>
        public static bool Retry(string path, Action<string> save, string caption, Func<Exception, string> buildMessage)
        {
            while (true)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    if (File.Exists(path) && new FileInfo(path).IsReadOnly)
                    {
                        path.CallSourceControlTool(SourceControlAction.Edit);
                    }

                    save(path);
                    return true;
                }
                catch (Exception ex)
                {
                    var message = buildMessage(ex);
                    if (message == null)
                    {
                        throw;
                    }

                    if (!AskRetry(message, caption))
                    {
                        return false;
                    }
                }
            }
        }

        private static bool AskRetry(string message, string caption)
        {
            // WPF's message box has no Retry button: OK stands for Retry.
            return MessageBox.Show(message + Environment.NewLine + Environment.NewLine + "OK to retry.", caption, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK;
        }

        public static string ProgramFilesDirectory
        {
            get { return Environment.GetEnvironmentVariable("ProgramFiles(x86)") ?? Environment.GetEnvironmentVariable("ProgramFiles"); }
        }

        /// <summary>
        /// The last file of that name under the Program Files folder, or null when there is none.
        /// </summary>
        public static string FindProgramFile(string fileName)
        {
            var matches = GetFiles(ProgramFilesDirectory, fileName).ToArray();
            // Sorted by path so the last entry is taken as the newest install, assuming version
            // folders sort in ascending order.
            Array.Sort(matches);
            return matches.LastOrDefault();
        }

        /// <summary>
        /// Runs the source control tool of the settings on the file; true when it succeeds. When the
        /// setting names no file, the tool is searched for under Program Files and kept in the
        /// setting; with none found, there is nothing to run.
        /// </summary>
        public static bool CallSourceControlTool(this string path, SourceControlAction action)
        {
            var settings = Settings.Default;
            if (!File.Exists(settings.SourceControlPath))
            {
                var toolPath = FindProgramFile(settings.SourceControlSearchName);
                if (toolPath == null)
                {
                    return true;
                }

                settings.SourceControlPath = toolPath;
                settings.Save();
            }

            var actionArguments = action == SourceControlAction.Add ? settings.SourceControlAddArguments : settings.SourceControlEditArguments;
            var arguments = settings.SourceControlCommonArguments.With(actionArguments.With(path));
            var start = new ProcessStartInfo(settings.SourceControlPath, arguments) { UseShellExecute = false, CreateNoWindow = true };
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }

        /// <summary>
        /// A type's C# name, e.g. int or List&lt;string&gt;.
        /// </summary>
        public static string GetTypeName(Type type)
        {
            if (TypeAliases.ContainsKey(type))
            {
                return TypeAliases[type];
            }

            if (!type.IsGenericType)
            {
                return type.Name;
            }

            var name = type.Name.Substring(0, type.Name.IndexOf('`'));
            return name + "<" + string.Join(", ", type.GetGenericArguments().Select(GetTypeName)) + ">";
        }

        /// <summary>
        /// A snippet value as C# source for its type: strings quoted, enum members qualified, bools in
        /// lower case, other values as written.
        /// </summary>
        public static string GetValueString(string value, Type type)
        {
            if (value == null)
            {
                return "null";
            }

            if (type == typeof(string))
            {
                return '"' + value + '"';
            }

            if (type.IsEnum)
            {
                return string.Join(" | ", value.Split(',').Select(member => GetTypeName(type) + "." + member.Trim()));
            }

            if (type == typeof(bool))
            {
                return value.ToLowerInvariant();
            }

            return value;
        }

        public static T GetCustomAttribute<T>(this MemberInfo member) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(member, typeof(T), true);
        }
    }
}
