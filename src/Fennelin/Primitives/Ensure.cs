/*
 * Argument and state checks used across the generator, each throwing at the first failed
 * condition. Null or empty inputs and false conditions raise ArgumentException or
 * ArgumentNullException, and failed operation preconditions raise InvalidOperationException with a
 * formatted message.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

namespace Fennelin.Primitives
{
    internal static class Ensure
    {
        [DebuggerStepThrough]
        public static void NotNull(params object[] args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }
            if (args.Length == 0)
            {
                throw new ArgumentException("args");
            }

            for (var i = 0; i < args.Length; ++i)
            {
                if (args[i] == null)
                {
                    throw new ArgumentNullException("args[" + i + "]");
                }
            }
        }

        [DebuggerStepThrough]
        public static void NotNullOrEmpty(string value)
        {
            // A null string reaches NotNull wrapped in a one-element array, so it is reported as
            // args[0].
            NotNull(value);
            if (value.Length == 0)
            {
                throw new ArgumentException("String cannot be empty.");
            }
        }

        [DebuggerStepThrough]
        public static void NotNullOrEmpty<T>(IEnumerable<T> collection)
        {
            NotNull(collection);
            // Any() stops at the first element, so a lazy sequence is checked without being read
            // to the end.
            if (!collection.Any())
            {
                throw new ArgumentException("Collection cannot be empty.");
            }
        }

        [DebuggerStepThrough]
        public static void ArgSatisfies(bool condition, string argumentName, string message, params object[] args)
        {
            if (!condition)
            {
                // message is a composite format filled from args, e.g. ("{0} must be positive", 5)
                // gives "5 must be positive", and argumentName becomes the exception's ParamName.
                throw new ArgumentException(string.Format(message, args), argumentName);
            }
        }

        [DebuggerStepThrough]
        public static void ArgTypeMatches<T>(Type propertyType)
        {
            // When T carries an AliasTypeAttribute, the property type must equal the alias type
            // instead of T itself.
            var alias = Util.GetAttribute<AliasTypeAttribute>(typeof(T));
            var comparedType = alias == null ? typeof(T) : alias.Alias;
            ArgSatisfies(propertyType == comparedType, "T", "Property type {0} does not match implementer type argument {1}.", propertyType, typeof(T));
        }

        [DebuggerStepThrough]
        public static void Satisfies(bool condition, string message, params object[] args)
        {
            if (!condition)
            {
                throw new InvalidOperationException(string.Format(message, args));
            }
        }
    }
}
