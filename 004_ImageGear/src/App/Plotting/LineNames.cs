/*
 * Maps integer IDs to strings. Each ID is XORed with a fixed constant to pick one of 25 slots, the
 * slot's stored characters are XORed against a key derived from the executing assembly's public
 * key token, and the result is cached per slot. The key is built once in the static constructor,
 * so the produced text depends on the key the assembly is signed with.
 */
using System.Reflection;

namespace App.Plotting
{
    internal sealed class LineNames
    {
        internal static string GetString(int id)
        {
            // The index must land in 0 to 24, the cache's size. For example, 1539843565 ^
            // 1539843558 = 11, since only the low four bits differ (1101 ^ 0110 = 1011).
            int index = id ^ 1539843558;
            string text;
            // Each slot is computed once, and later calls return the cached string object.
            if (LineNames.cache[index] != null)
            {
                return LineNames.cache[index];
            }
            string encoded;
            switch (index)
            {
                case 0:
                    encoded = "";
                    break;
                case 1:
                    encoded = "";
                    break;
                case 2:
                    encoded = "";
                    break;
                case 3:
                    encoded = "";
                    break;
                case 4:
                    encoded = "";
                    break;
                case 5:
                    encoded = "";
                    break;
                case 6:
                    encoded = "";
                    break;
                case 7:
                    encoded = "";
                    break;
                case 8:
                    encoded = "નൔࣤෑڗ";
                    break;
                case 9:
                    encoded = "";
                    break;
                case 10:
                    encoded = "";
                    break;
                case 11:
                    encoded = "'૰ഓ࣡ේ";
                    break;
                case 12:
                    encoded = "";
                    break;
                case 13:
                    encoded = "";
                    break;
                case 14:
                    encoded = "࢛ඓۉ\u0B7A";
                    break;
                case 15:
                    encoded = "";
                    break;
                case 16:
                    encoded = "";
                    break;
                case 17:
                    encoded = "ാࣉ";
                    break;
                case 18:
                    encoded = "ஐ2";
                    break;
                case 19:
                    encoded = ")ુ";
                    break;
                case 20:
                    encoded = "ڶ୫";
                    break;
                case 21:
                    encoded = "୨ஂ";
                    break;
                case 22:
                    encoded = "࣓ෲ";
                    break;
                case 23:
                    encoded = "\u0DE3ں";
                    break;
                case 24:
                    encoded = "\u0AD2ഽ";
                    break;
                default:
                    encoded = null;
                    break;
            }
            string source = encoded;
            char[] chars = new char[source.Length];
            char[] key = LineNames.xorKey;
            int keyLength = key.Length;
            for (int i = 0; i < source.Length; i++)
            {
                // The key position is offset by id rather than index, so character i uses key[(i +
                // id) % keyLength].
                chars[i] = (char)(source[i] ^ key[(i + id) % keyLength]);
            }
            text = new string(chars);
            LineNames.cache[index] = text;
            return text;
        }

        static LineNames()
        {
            byte[] token = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
            char[] keyChars = new char[token.Length];
            for (int i = 0; i < token.Length; i++)
            {
                // Each token byte b becomes b ^ (b << 4) as a char; for example, 0x12 gives 0x12 ^
                // 0x120 = 0x132.
                keyChars[i] = (char)(((int)token[i] & 255) ^ ((int)token[i] & 255) << 4);
            }
            LineNames.xorKey = keyChars;
            // Cache slots start as null, which marks them as not yet computed.
            LineNames.cache = new string[25];
        }

        private static readonly char[] xorKey;

        private static readonly string[] cache;
    }
}
