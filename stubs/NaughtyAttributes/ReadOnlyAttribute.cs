// Stand-in for NaughtyAttributes, the inspector attributes package: the game's files name its
// namespace in using directives but use none of its attributes here; a namespace of another
// assembly is only seen through a type in it, so its read-only field marker holds it.
using System;

namespace NaughtyAttributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute
    {
    }
}
