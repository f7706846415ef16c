// Stand-in for RoboRyanTron.SearchableEnum, an inspector attribute library: a game file names its
// namespace in a using directive and calls nothing in it; a namespace of another assembly is only
// seen through a type in it, so its one attribute keeps it.
using System;

namespace RoboRyanTron.SearchableEnum
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SearchableEnumAttribute : Attribute
    {
    }
}
