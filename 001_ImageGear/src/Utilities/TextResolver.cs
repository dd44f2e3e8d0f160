/*
 * Returns strings by integer id, building each one from a stored character sequence and a key
 * derived from the executing assembly's public key token, then caching it. The static constructor
 * runs first to build the key and a 42-slot cache. DecodeString then maps the id to a slot and
 * returns the cached string if there is one. Otherwise it combines each stored char with the key
 * and stores the result.
 */
namespace Utilities
{
    internal sealed class TextResolver
    {
        private static readonly char[] KeyChars;
        private static readonly string[] Cache;

        static TextResolver()
        {
            byte[] token = System.Reflection.Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
            int length = token.Length;
            char[] key = new char[length];
            for (int i = 0; i < length; i++)
            {
                int value = token[i] & 0xFF;
                // Each key char is the byte XORed with itself shifted left four bits; for byte
                // 0x12 that is 0x12 ^ 0x120 = 0x132.
                key[i] = (char)(value ^ value << 4);
            }
            KeyChars = key;
            Cache = new string[42];
        }

        internal static string DecodeString(System.Int32 id)
        {
            // The slot is the id XORed with a fixed constant; any id whose slot falls outside 0 to
            // 41 throws IndexOutOfRangeException at the cache read.
            int index = id ^ 305715177;
            string result;
            if ((result = Cache[index]) != null) return result;
            string encoded;
            switch (index)
            {
                case 0: case 3: case 4: case 5: case 7: case 9: case 11: case 13: case 15: case 16:
                case 17: case 18: case 19: case 23: case 27: case 31: case 32: case 35: case 37:
                case 38: case 39: case 40: case 41:
                    encoded = "";
                    break;
                case 1: encoded = "\u08d6\u0ddf\u068a\u0b51\u0bb4\n\u0ae7"; break;
                case 2: encoded = "\u0b7e\u0bbf\n\u0ae7\u0d34\u08e1\u0ddb\u069c"; break;
                case 6: encoded = "\u0d3f\u08ee\u0dd2\u06a9\u0b57\u0bbf\u0008\u0af6"; break;
                case 8: encoded = "\u0df4\u0696\u0b4d\u0bb8\u0002\u0af1"; break;
                case 10: encoded = "\u0b60"; break;
                case 12: encoded = ")\u0af2\u0d1b\u08e3\u0ddf\u068d\u0b41"; break;
                case 14: encoded = "\u0d23"; break;
                case 20: encoded = "$\u0aed\u0d08\u08e4\u0dd3\u068b"; break;
                case 21: encoded = "\u0b86\u000f\u0aec"; break;
                case 22: encoded = "\u0d3b\u08f2\u0dd3\u0698"; break;
                case 24: encoded = "\u0def\u0698\u0b4a\u0bb2"; break;
                case 25: encoded = "\u08e3\u0ddb"; break;
                case 26: encoded = "\u0b68\u0bb9\u000f\u0aec\u0d0e\u08f3"; break;
                case 28: encoded = "F\u0aa2"; break;
                case 29: encoded = "\u0bf3\u0002\u0aa2\u0d17\u08ed"; break;
                case 30: encoded = "\u0d39\u08ef\u0dda\u0696\u0b4a"; break;
                case 33: encoded = "\u08cf\u0ddf\u06b8\u0b56\u0bb9\"\u0ae3\u0d0e"; break;
                case 34: encoded = "\u0b43\u0be6\u001b\u0a32"; break;
                case 36: encoded = "f"; break;
                default: encoded = null; break;
            }
            int count;
            char[] decoded = new char[count = encoded.Length];
            char[] key = KeyChars;
            int keyLength = key.Length;
            for (int i = 0; i < count; i = 1 + i)
            {
                // The key position is offset by the raw id, not the slot, so with a key length of
                // 8 and an id of 10 the first char uses key[2].
                decoded[i] = (char)((ushort)(encoded[i] ^ key[(i + id) % keyLength]));
            }
            result = new string(decoded);
            // Later calls with the same id return this stored string without repeating the loop.
            Cache[index] = result;
            return result;
        }
    }
}
