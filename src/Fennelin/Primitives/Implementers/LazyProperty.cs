using System;
using System.Collections.Generic;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers {
    /// <summary>
    /// Adds a read-only lazily-initialized object property.
    /// </summary>
    /// <typeparam name="T">The underlying type</typeparam>
    public sealed class LazyProperty<T> : MutableProperty<T>
        where T : class {
        /// <summary>
        /// Gets the initializer expression.
        /// </summary>
        public string InitializerExpression { get; private set; }

        protected override string FieldNamePrefix {
            get { return PropertyFieldNamePrefix; }
        }

        protected override IEnumerable<InitializationMember> Initializers {
            get {
                // No static initializer is needed because the field is filled in on first access.
                yield break;
            }
        }

        protected override AccessorMember Accessor {
            get {
                var member = base.Accessor;
                member.ObserveMember = CreateAccessorBlock(ObserveAccessorName, WriteAccessorBlock);
                return member;
            }
        }

        /// <summary>
        /// Creates a new lazily-initialized object property.
        /// </summary>
        /// <param name="parent">The parent type.</param>
        /// <param name="name">The object property name.</param>
        /// <param name="description">The object property description.</param>
        /// <param name="initializerExpression">The expression that initializes the property when its accessor is first called.
        /// Make sure this expression is thread safe!  The expression should not use member initializer syntax,
        /// use <i>new Uri("foo")</i> instead of <i>new Uri { Path = "foo" }</i>.</param>
        public LazyProperty(PartialType parent, string name, string description, string initializerExpression)
            : base(parent, name, description) {
            InitializerExpression = initializerExpression;
        }

        private void WriteAccessorBlock(ICodeWriter writer) {
            // ReferenceEquals avoids any overloaded == on T; a null from the initializer is
            // evaluated again on the next access.
            writer.WriteLine("if (object.ReferenceEquals(this.{0}, null))", FieldName);
            using (Enclose.Braces(writer)) {
                // Assigns through the accessor and not the field, so whatever the generated setter
                // does also runs on first initialization.
                writer.WriteLine("this.{0} = {1};", AccessorName, InitializerExpression);
            }
            writer.WriteLine();
            // The field is read again after the assignment so that the stored value is the one
            // returned.
            writer.WriteLine("return this.{0};", FieldName);
        }
    }
}
