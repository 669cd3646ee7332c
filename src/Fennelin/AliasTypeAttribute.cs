/*
 * Attribute for a class, struct, enum or interface that records one Type given at construction,
 * readable through Alias but not settable from outside.
 */
using System;
using Fennelin.Primitives;

namespace Fennelin
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface)]
    public sealed class AliasTypeAttribute : Attribute
    {
        public Type Alias { get; private set; }

        public AliasTypeAttribute(Type alias)
        {
            Ensure.NotNull(alias);

            Alias = alias;
        }
    }
}
