using System;

namespace Drawing.Resources
{
    // Placeholder for a hidden-string table absent from the tree: returns String.Empty.
    internal sealed class StringDecoder
    {
        internal static string DecodeString(int id)
        {
            return String.Empty;
        }
    }
}
