using System;
using System.Text;

namespace ImageGear.Web
{
    /// <summary>
    /// Turns document identifiers and annotation text into a form that travels safely in a URL
    /// query and in the client state, and back: UTF-8 bytes in base64 with '-' and '_' in place
    /// of '+' and '/' and without padding.
    /// </summary>
    internal static class DocumentIdentifierEncoder
    {
        /// <summary>
        /// Encodes the text; null stays null.
        /// </summary>
        internal static string Encode(string text)
        {
            if (text == null)
                return null;
            string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            return base64.TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Decodes text made by Encode; null stays null. Text that is not in that form throws
        /// <see cref="FormatException"/>.
        /// </summary>
        internal static string Decode(string encoded)
        {
            if (encoded == null)
                return null;
            string base64 = encoded.Replace('-', '+').Replace('_', '/');
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
                case 1: throw new FormatException("The encoded identifier has a length that no encoding gives.");
            }
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
