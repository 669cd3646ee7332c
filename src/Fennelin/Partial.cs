using System;
using Fennelin.Primitives;

namespace Fennelin {
    /// <summary>
    /// Contains helper methods for creating partial types.  The C# language uses the type
    /// parameter to infer the partial type's name, but when required the name can be
    /// specified explicitly.
    /// </summary>
    public static class Partial {
        /// <summary>
        /// Creates a new partial type based on the specified type with its inferred base type.
        /// </summary>
        /// <typeparam name="T">The type on which to base the new partial type.</typeparam>
        /// <returns>The new partial type.</returns>
        public static PartialType Type<T>() {
            // Every overload passes to a PartialType constructor, so the only difference between
            // them is which type, name and base type arguments are supplied.
            return Type(typeof(T));
        }

        /// <summary>
        /// Creates a new partial type based on the specified type with its inferred base type.
        /// </summary>
        /// <param name="type">The type on which to base the new partial type.</param>
        /// <returns>The new partial type.</returns>
        public static PartialType Type(Type type) {
            return new PartialType(type);
        }

        /// <summary>
        /// Creates a new partial type with the specified name and base type.
        /// </summary>
        /// <typeparam name="T">The type of which to create the new partial type.</typeparam>
        /// <param name="name">The name of the new partial type.</param>
        /// <returns>The new partial type.</returns>
        public static PartialType Type<T>(string name) {
            return Type(name, typeof(T));
        }

        /// <summary>
        /// Creates a new partial type with the specified name and base type.
        /// </summary>
        /// <param name="name">The name of the new partial type.</param>
        /// <param name="baseType">The type of which to create the new partial type.</param>
        /// <returns>The new partial type.</returns>
        public static PartialType Type(string name, Type baseType) {
            return new PartialType(name, baseType);
        }

        /// <summary>
        /// Creates a new partial type based on the specified type with the specified base type.
        /// </summary>
        /// <typeparam name="T">The type on which to base the new partial type.</typeparam>
        /// <param name="baseType">The base type of the new partial type.</param>
        /// <returns>The new partial type.</returns>
        public static PartialType Type<T>(Type baseType) {
            return Type(typeof(T), baseType);
        }

        /// <summary>
        /// Creates a new partial type based on the specified type with the specified base type.
        /// </summary>
        /// <param name="type">The type on which to base the new partial type.</param>
        /// <param name="baseType">The base type of the new partial type.</param>
        /// <returns>The new partial type.</returns>
        public static PartialType Type(Type type, Type baseType) {
            return new PartialType(type, baseType);
        }

        /// <summary>
        /// Creates a new partial type based on the specified type with the specified base type.
        /// </summary>
        /// <typeparam name="T">The type on which to base the new partial type.</typeparam>
        /// <param name="baseType">The base type of the new partial type.</param>
        /// <param name="silverlightBaseTypeName">The base type name of the new partial type for Silverlight builds.</param>
        /// <returns>The new partial type.</returns>
        public static PartialType Type<T>(Type baseType, string silverlightBaseTypeName) {
            // The Silverlight base type is given by name and not as a Type.
            return Type(typeof(T), baseType, silverlightBaseTypeName);
        }

        /// <summary>
        /// Creates a new partial type based on the specified type with the specified base type.
        /// </summary>
        /// <param name="type">The type on which to base the new partial type.</param>
        /// <param name="baseType">The base type of the new partial type.</param>
        /// <param name="silverlightBaseTypeName">The base type name of the new partial type for Silverlight builds.</param>
        /// <returns>The new partial type.</returns>
        public static PartialType Type(Type type, Type baseType, string silverlightBaseTypeName) {
            return new PartialType(type, baseType, silverlightBaseTypeName);
        }
    }
}
