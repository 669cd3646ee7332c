using System;

namespace Fennelin.Primitives {
    /// <summary>
    /// Represents a code writer.
    /// </summary>
    public interface ICodeWriter {
        /// <summary>
        /// Adds an indent to the text writer.
        /// </summary>
        /// <param name="indent">The indent text to add.</param>
        IDisposable PushIndent(string indent);

        /// <summary>
        /// Writes the specified string value to the text writer's stream.
        /// </summary>
        /// <param name="value">The string value to write.</param>
        void Write(string value);

        /// <summary>
        /// Writes the specified string value to the text writer's stream.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        void Write(string format, params object[] args);

        /// <summary>
        /// Writes the specified string value to the text writer's stream with indents ignored.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        void WriteUnindented(string format, params object[] args);

        /// <summary>
        /// Writes a line terminator to the text writer's stream.
        /// </summary>
        void WriteLine();

        /// <summary>
        /// Writes a string value to the text writer's stream, followed by
        /// a line terminator.
        /// </summary>
        /// <param name="value">The string value to write.</param>
        void WriteLine(string value);

        /// <summary>
        /// Writes a string value to the text writer's stream, followed by
        /// a line terminator.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        void WriteLine(string format, params object[] args);

        /// <summary>
        /// Writes a string value to the text writer's stream with indents ignored,
        /// followed by a line terminator.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        void WriteLineUnindented(string format, params object[] args);
    }
}
