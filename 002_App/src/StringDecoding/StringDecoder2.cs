/*
 * Turns an integer id into a string that is stored in scrambled form and is unscrambled on first
 * use. The id is XORed with a fixed constant to give a table index, and that index picks both a
 * cache slot and one case of a switch holding the scrambled text. Each character of the text is
 * XORed with a key character taken from the running assembly's public key token, and the key
 * position shifts with the id. Results are kept in a static cache, so each index is unscrambled at
 * most once and later calls return the stored string. The static constructor must build the key
 * and cache before the first lookup, which the runtime guarantees.
 */
using System.Reflection;

namespace StringDecoding
{
    /// <summary>
    /// Has only static members and is never instantiated; callers use DecodeString alone.
    /// </summary>
    internal sealed class StringDecoder2
    {

        /// <summary>
        /// One key character per byte of the public key token, so its length sets the modulus used
        /// when picking a key character in DecodeString.
        /// </summary>
        static readonly char[] Key;
        /// <summary>
        /// One slot per switch case (indexes 0 to 191); a null slot means that index has not been
        /// unscrambled yet.
        /// </summary>
        static readonly string[] Cache;

        /// <summary>
        /// Runs once, before DecodeString's first call, so Key and Cache are both set by the time
        /// any lookup reads them.
        /// </summary>
        static StringDecoder2()
        {
            byte[] b;
            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyName assemblyName = assembly.GetName();
            // The key depends on the token of the assembly this code is compiled into, so the
            // scrambled strings only come out right when the assembly carries the matching token.
            b = assemblyName.GetPublicKeyToken();
            int length = b.Length;

            char[] s = new char[length];
            for (int i = 0; i < length; i++)
            {
                // Each token byte is XORed with itself shifted left four bits, which widens it
                // into a char above 0xFF; for example, byte 0x12 gives 0x12 ^ 0x120 = 0x132.
                s[i] = (char)((b[i] & 0xff) ^ ((b[i] & 0xff) << 4));
            }

            Key = s;
            // Sized to match the switch below, which has cases 0 through 191.
            Cache = new string[192];
        }

        /// <summary>
        /// Returns the cached string when one exists; otherwise it unscrambles the text for this
        /// id, stores it and returns it.
        /// </summary>
        internal static string DecodeString(int id)
        {
            // The caller passes a masked id, not a raw index; for example, an id of 492986931
            // gives index 0 and 492986931 ^ 5 gives index 5.
            int index = id ^ 492986931;
            string cached = Cache[index];
            // A hit skips the switch and the XOR loop, and returns the same string instance every
            // time after the first call.
            if (cached != null)
            {
                return cached;
            }

            
            string encoded;
            // Selects the scrambled text for the index; the same index is used for the cache slot,
            // so the two always refer to the same entry.
            switch (index)
            {
            	default: encoded = null; break;
                case 0: encoded = ""; break;
                case 1: encoded = ""; break;
                case 2: encoded = ""; break;
                case 3: encoded = ""; break;
                case 4: encoded = ""; break;
                case 5: encoded = ""; break;
                case 6: encoded = ""; break;
                case 7: encoded = ""; break;
                case 8: encoded = ""; break;
                case 9: encoded = ""; break;
                case 10: encoded = "෨ں"; break;
                case 11: encoded = ""; break;
                case 12: encoded = ""; break;
                case 13: encoded = ""; break;
                case 14: encoded = ""; break;
                case 15: encoded = "௸"; break;
                case 16: encoded = ""; break;
                case 17: encoded = ""; break;
                case 18: encoded = ""; break;
                case 19: encoded = ""; break;
                case 20: encoded = ""; break;
                case 21: encoded = ""; break;
                case 22: encoded = ""; break;
                case 23: encoded = ""; break;
                case 24: encoded = "୫ி\u001C૧ോ"; break;
                case 25: encoded = ""; break;
                case 26: encoded = "\u0DE2ڀୈள"; break;
                case 27: encoded = ""; break;
                case 28: encoded = ""; break;
                case 29: encoded = ""; break;
                case 30: encoded = ""; break;
                case 31: encoded = ""; break;
                case 32: encoded = ""; break;
                case 33: encoded = ""; break;
                case 34: encoded = ""; break;
                case 35: encoded = ""; break;
                case 36: encoded = ""; break;
                case 37: encoded = ""; break;
                case 38: encoded = ""; break;
                case 39: encoded = ""; break;
                case 40: encoded = ""; break;
                case 41: encoded = ""; break;
                case 42: encoded = "෮ڴ୨"; break;
                case 43: encoded = "ࣄීډୌா"; break;
                case 44: encoded = ""; break;
                case 45: encoded = "\u0AD6ളࣆ"; break;
                case 46: encoded = ""; break;
                case 47: encoded = ""; break;
                case 48: encoded = ""; break;
                case 49: encoded = ""; break;
                case 50: encoded = ""; break;
                case 51: encoded = ""; break;
                case 52: encoded = ""; break;
                case 53: encoded = ""; break;
                case 54: encoded = ""; break;
                case 55: encoded = "ங#ુ഼"; break;
                case 56: encoded = ""; break;
                case 57: encoded = ""; break;
                case 58: encoded = ""; break;
                case 59: encoded = ""; break;
                case 60: encoded = ""; break;
                case 61: encoded = "\u0ACEടࣦෂ"; break;
                case 62: encoded = ""; break;
                case 63: encoded = ""; break;
                case 64: encoded = ""; break;
                case 65: encoded = ""; break;
                case 66: encoded = ""; break;
                case 67: encoded = ""; break;
                case 68: encoded = ""; break;
                case 69: encoded = ""; break;
                case 70: encoded = "!શ"; break;
                case 71: encoded = "ச<\u0AD5"; break;
                case 72: encoded = ""; break;
                case 73: encoded = "څ"; break;
                case 74: encoded = ""; break;
                case 75: encoded = ""; break;
                case 76: encoded = ""; break;
                case 77: encoded = ""; break;
                case 78: encoded = ""; break;
                case 79: encoded = ""; break;
                case 80: encoded = ""; break;
                case 81: encoded = ""; break;
                case 82: encoded = ""; break;
                case 83: encoded = "࣒\u0DF1ڻ"; break;
                case 84: encoded = ""; break;
                case 85: encoded = ""; break;
                case 86: encoded = ""; break;
                case 87: encoded = ""; break;
                case 88: encoded = ""; break;
                case 89: encoded = ""; break;
                case 90: encoded = ""; break;
                case 91: encoded = ""; break;
                case 92: encoded = ""; break;
                case 93: encoded = ""; break;
                case 94: encoded = ""; break;
                case 95: encoded = ""; break;
                case 96: encoded = ""; break;
                case 97: encoded = ""; break;
                case 98: encoded = ""; break;
                case 99: encoded = ""; break;
                case 100: encoded = ""; break;
                case 101: encoded = ""; break;
                case 102: encoded = "I"; break;
                case 103: encoded = ""; break;
                case 104: encoded = ""; break;
                case 105: encoded = ""; break;
                case 106: encoded = ""; break;
                case 107: encoded = ""; break;
                case 108: encoded = ""; break;
                case 109: encoded = ""; break;
                case 110: encoded = "#૮ട࣭ීڗୌ\u0BA5"; break;
                case 111: encoded = ""; break;
                case 112: encoded = ""; break;
                case 113: encoded = ""; break;
                case 114: encoded = ""; break;
                case 115: encoded = ""; break;
                case 116: encoded = ""; break;
                case 117: encoded = ""; break;
                case 118: encoded = ""; break;
                case 119: encoded = ""; break;
                case 120: encoded = ""; break;
                case 121: encoded = ""; break;
                case 122: encoded = ""; break;
                case 123: encoded = ""; break;
                case 124: encoded = ""; break;
                case 125: encoded = ""; break;
                case 126: encoded = "5૫ഀࣥ\u0DE2ږୌஷ\n"; break;
                case 127: encoded = ""; break;
                case 128: encoded = ""; break;
                case 129: encoded = "ڮ\u0B7A\u0B9B6"; break;
                case 130: encoded = ""; break;
                case 131: encoded = "ࣃ\u0DFAک"; break;
                case 132: encoded = "഼ࣩේڜୱல"; break;
                case 133: encoded = "\u0ADBവ࣒\u0DF1"; break;
                case 134: encoded = "4\u0AD6ഃࣰී"; break;
                case 135: encoded = "அ4ુഽ࣐\u0DFE"; break;
                case 136: encoded = ""; break;
                case 137: encoded = "ڰ୵ஂ"; break;
                case 138: encoded = ""; break;
                case 139: encoded = ""; break;
                case 140: encoded = "ശࣖ"; break;
                case 141: encoded = "\u0AD2ഓࣸීڕୋ"; break;
                case 142: encoded = ""; break;
                case 143: encoded = ""; break;
                case 144: encoded = "୰உ4૧ഉ"; break;
                case 145: encoded = ""; break;
                case 146: encoded = ""; break;
                case 147: encoded = ""; break;
                case 148: encoded = ""; break;
                case 149: encoded = ""; break;
                case 150: encoded = ""; break;
                case 151: encoded = ""; break;
                case 152: encoded = ""; break;
                case 153: encoded = "ڪୌஷ\u000B\u0AF2ാ࣡ා"; break;
                case 154: encoded = ""; break;
                case 155: encoded = ""; break;
                case 156: encoded = ""; break;
                case 157: encoded = ""; break;
                case 158: encoded = ""; break;
                case 159: encoded = ""; break;
                case 160: encoded = ""; break;
                case 161: encoded = ""; break;
                case 162: encoded = ""; break;
                case 163: encoded = ""; break;
                case 164: encoded = ""; break;
                case 165: encoded = ""; break;
                case 166: encoded = "+ૈൈ"; break;
                case 167: encoded = ""; break;
                case 168: encoded = ""; break;
                case 169: encoded = ""; break;
                case 170: encoded = ""; break;
                case 171: encoded = ""; break;
                case 172: encoded = ""; break;
                case 173: encoded = ""; break;
                case 174: encoded = ""; break;
                case 175: encoded = ""; break;
                case 176: encoded = "ୋஔ/\u0AD6"; break;
                case 177: encoded = "ڃ୬எ\u0012"; break;
                case 178: encoded = "ෑڰ\u0B7Eற"; break;
                case 179: encoded = ""; break;
                case 180: encoded = ""; break;
                case 181: encoded = "ીഖࣵී"; break;
                case 182: encoded = "-૧ഃࣷෙڋଡ଼"; break;
                case 183: encoded = ""; break;
                case 184: encoded = ""; break;
                case 185: encoded = "ڽ\u0B59ய"; break;
                case 186: encoded = ""; break;
                case 187: encoded = ""; break;
                case 188: encoded = ""; break;
                case 189: encoded = ""; break;
                case 190: encoded = ""; break;
                case 191: encoded = ""; break;

            }
            char[] arrayOfChar;
            // ToCharArray gives a fresh array, so the loop below can overwrite it in place without
            // touching the literal.
            int i = (arrayOfChar = encoded.ToCharArray()).Length;
            char[] arrayOfChar1 = Key;
            int j = arrayOfChar1.Length;
            // One pass over the text, XORing each character with one key character; applying the
            // same XOR to the plain text would give the scrambled text back.
            for (int k = 0; k < i; k++)
            {
                // The key position starts at id modulo the key length and moves forward one per
                // character, so the same literal would decode differently under another id. With
                // an 8-character key and id 492986931, character 0 uses key position 3 (492986931
                // % 8 = 3), character 1 uses position 4, and so on.
                arrayOfChar[k] = (char)(arrayOfChar[k] ^ arrayOfChar1[(k + id) % j]);
            }

            // The new string is built from the unscrambled chars after the loop finishes, so the
            // cache never holds a half-decoded value.
            cached = new string(arrayOfChar);
            // Stored under the index, not the id, matching the lookup above so the next call with
            // this id returns early.
            Cache[index] = cached;
            return cached;
        }
    }
}
