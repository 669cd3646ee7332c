using System;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers
{
    /// <summary>
    /// Implements a property which exposes a value and whose setter can be guarded.
    /// </summary>
    /// <typeparam name="T">The type of the value to expose.</typeparam>
    public abstract class Property<T> : ValueAccessor<T>
    {
        protected Property(PartialType parent, string name, string description)
            : base(parent, name, description)
        {
        }

        /// <summary>
        /// Adds a <see cref="Guard.NotNull">non-null guard</see> to the property's setter.
        /// </summary>
        public Property<T> NotNull(Action<Guard> configure = null)
        {
            // The guard reads Parent.IsInternal to decide how the guard is generated for internal
            // types.
            AddGuard(Guard.NotNull(CreateDoc(), Name, Parent.IsInternal), configure);
            return this;
        }

        /// <summary>
        /// Adds an <see cref="Guard.EnumIsDefined">enum guard</see> to the property's setter.
        /// </summary>
        public Property<T> EnumIsDefined(Action<Guard> configure = null)
        {
            // Fails at definition time, while the code is being generated, rather than in the
            // generated code, when T is not an enum.
            Ensure.Satisfies(typeof(T).IsEnum, "Property type {0} is not an enum type.", typeof(T));
            AddGuard(Guard.EnumIsDefined(CreateDoc(), Name, Parent.IsInternal), configure);
            return this;
        }

        /// <summary>
        /// Adds a <see cref="Guard.IsInRange">range guard</see> to the property's setter.
        /// </summary>
        public Property<T> IsInRange(string description, Action<Guard> configure, string condition, string format, params string[] args)
        {
            // The description and configure arguments are optional. The overloads below pass null
            // for whichever one is omitted.
            AddGuard(Guard.IsInRange(CreateDoc(), Name, description, condition, format, args), configure);
            return this;
        }

        /// <summary>
        /// Adds a <see cref="Guard.IsInRange">range guard</see> to the property's setter.
        /// </summary>
        public Property<T> IsInRange(string description, string condition, string format, params string[] args)
        {
            return IsInRange(description, null, condition, format, args);
        }

        /// <summary>
        /// Adds a <see cref="Guard.IsInRange">range guard</see> to the property's setter.
        /// </summary>
        public Property<T> IsInRange(Action<Guard> configure, string condition, string format, params string[] args)
        {
            return IsInRange(null, configure, condition, format, args);
        }

        /// <summary>
        /// Adds a <see cref="Guard.IsInRange">range guard</see> to the property's setter.
        /// </summary>
        public Property<T> IsInRange(string condition, string format, params string[] args)
        {
            return IsInRange(null, null, condition, format, args);
        }

        /// <summary>
        /// Adds a <see cref="Guard.Satisfies">condition guard</see> to the property's setter.
        /// </summary>
        public Property<T> Satisfies(string description, Action<Guard> configure, string condition, string format, params string[] args)
        {
            // Same overload pattern as IsInRange: the shorter overloads forward null for the
            // omitted description or configure argument.
            AddGuard(Guard.Satisfies(CreateDoc(), Name, description, condition, format, args), configure);
            return this;
        }

        /// <summary>
        /// Adds a <see cref="Guard.Satisfies">condition guard</see> to the property's setter.
        /// </summary>
        public Property<T> Satisfies(string description, string condition, string format, params string[] args)
        {
            return Satisfies(description, null, condition, format, args);
        }

        /// <summary>
        /// Adds a <see cref="Guard.Satisfies">condition guard</see> to the property's setter.
        /// </summary>
        public Property<T> Satisfies(Action<Guard> configure, string condition, string format, params string[] args)
        {
            return Satisfies(null, configure, condition, format, args);
        }

        /// <summary>
        /// Adds a <see cref="Guard.Satisfies">condition guard</see> to the property's setter.
        /// </summary>
        public Property<T> Satisfies(string condition, string format, params string[] args)
        {
            return Satisfies(null, null, condition, format, args);
        }
    }
}
