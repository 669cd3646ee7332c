using System;

namespace CyveVio.Restricted
{
    /// <summary>
    /// The argument guards that Fennelin's generated code calls: <c>x.GuardParam("x").NotNull()</c>.
    /// </summary>
    public static class Guard
    {
        public static ParamGuard<T> GuardParam<T>(this T value, string name)
        {
            return new ParamGuard<T>(value, name);
        }
    }

    public struct ParamGuard<T>
    {
        private readonly T value_;
        private readonly string name_;

        public ParamGuard(T value, string name)
        {
            value_ = value;
            name_ = name;
        }

        /// <summary>
        /// Throws an <see cref="ArgumentNullException"/> naming the parameter when its value is null.
        /// </summary>
        public ParamGuard<T> NotNull()
        {
            if (value_ == null)
            {
                throw new ArgumentNullException(name_);
            }

            return this;
        }
    }
}
