using System;

namespace Drawing.Resources
{
    // Placeholder for a hidden-string table absent from the tree: returns String.Empty.
    internal sealed class StringDecoder2
    {
        internal static string GetString(int id)
        {
            return String.Empty;
        }
    }
}
