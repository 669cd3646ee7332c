using System;
using System.Windows;
using System.Xml.Schema;
using System.Xml.Serialization;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives
{
    /// <summary>
    ///   Provides methods that returns object that enclose writing to an <see cref = "ICodeWriter" />
    /// </summary>
    public static class Enclose
    {
        /// <summary>
        ///   Increase the indentation by 4 spaces during the lifetime of the returned object.
        /// </summary>
        /// <param name = "writer">The writer whose indentation is increased</param>
        public static IDisposable Indent(ICodeWriter writer)
        {
            return Indent(writer, null);
        }

        private static IDisposable Indent(ICodeWriter writer, IDisposable outer)
        {
            // Pushes the indent before returning, so it is active immediately. Disposing closes
            // the outer object after popping the indent.
            return new EncloseWriter(NoAction, NoAction, outer, writer.PushIndent("    "));
        }

        /// <summary>
        ///   Writes a '{' line at the beginning and a '}' line at the end of the returned object's lifetime, and increases
        ///   indentation by 4 spaces as well.
        /// </summary>
        /// <param name = "writer">The main writer.</param>
        public static IDisposable Braces(ICodeWriter writer)
        {
            // The brace opens at the current indent before the indent is pushed. Because outers
            // are reversed, disposal pops the indent first, so the closing brace aligns with the
            // opening one.
            return Indent(writer, new EncloseWriter(() => writer.WriteLine("{"), () => writer.WriteLine("}")));
        }

        /// <summary>
        ///   Writes a '(' at the beginning and ')' at the end of the returned object's lifetime.
        /// </summary>
        /// <param name = "writer">The main writer.</param>
        public static IDisposable Parenthesis(ICodeWriter writer)
        {
            return new EncloseWriter(() => writer.Write("("), () => writer.Write(")"));
        }

        /// <summary>
        ///   Writes a '[' at the beginning and ']' at the end of the returned object's lifetime.
        /// </summary>
        /// <param name = "writer">The main writer.</param>
        public static IDisposable Brackets(ICodeWriter writer)
        {
            return new EncloseWriter(() => writer.Write("["), () => writer.Write("]"));
        }

        /// <summary>
        ///   Writes a new line at the beginning and ending of the returned object's lifetime.
        /// </summary>
        /// <param name = "writer">The main writer.</param>
        public static IDisposable NewLine(ICodeWriter writer)
        {
            return new EncloseWriter(() => writer.WriteLine(), () => writer.WriteLine());
        }

        /// <summary>
        ///   Writes one line at the beginning and one line at the end of the returned object's lifetime.
        /// </summary>
        /// <param name = "writer">The main writer.</param>
        /// <param name = "openFormat">The line to write at the beginning.</param>
        /// <param name = "closeFormat">The line to write at the end.</param>
        /// <param name = "args">Optional arguments for <paramref name = "openFormat" /> and <paramref name = "closeFormat" />.</param>
        public static IDisposable Format(ICodeWriter writer, string openFormat, string closeFormat, params object[] args)
        {
            Ensure.NotNull(writer, openFormat, closeFormat, args);

            // Both lines share the same arguments, so the close format may reuse any placeholder
            // used by the open format.
            return new EncloseWriter(() => writer.WriteLine(openFormat, args), () => writer.WriteLine(closeFormat, args));
        }

        /// <summary>
        ///   Writes #region at the beginning and #endregion at the end of the returned object's lifetime.
        /// </summary>
        /// <param name = "writer">The main writer.</param>
        /// <param name = "name">The name of the region to write.</param>
        public static IDisposable Region(ICodeWriter writer, string name)
        {
            // Arguments run in order: the #region line, then a blank line. Disposal reverses this,
            // writing the blank line and then #endregion.
            return new EncloseWriter(NoAction, NoAction, Format(writer, "#region {0}", "#endregion", name), NewLine(writer));
        }

        private static void NoAction()
        {
        }

        /// <summary>
        ///   Encloses lifetime writers.
        /// </summary>
        private sealed class EncloseWriter : IDisposable
        {
            /// <summary>
            /// Holds the objects to dispose after this one's close action, stored in reverse of the
            /// order passed in.
            /// </summary>
            private readonly IDisposable[] outer_;
            private readonly Action close_;

            /// <summary>
            ///   Initializes a new instance of the <see cref = "EncloseWriter" /> class.
            /// </summary>
            public EncloseWriter(Action open, Action close, params IDisposable[] outer)
            {
                Ensure.NotNull(open, close, outer);

                close_ = close;

                // Disposing is done in reverse order
                outer_ = outer;
                // Reverses the caller's array in place, so an array passed explicitly as the
                // params argument is mutated.
                Array.Reverse(outer_);

                // The open action runs in the constructor, after the outer objects were created
                // and had already run their own opening actions.
                open();
            }

            public void Dispose()
            {
                // Dispose is not guarded, so calling it twice writes the closing text twice.
                close_();

                foreach (IDisposable inner in outer_)
                {
                    // Disposes each object even when it is null, because using tolerates a null
                    // resource.
                    using (inner)
                    {
                    }
                }
            }
        }
    }
}
