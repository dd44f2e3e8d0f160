using System.Reflection;

namespace EncodedStrings
{
    internal sealed class StringTableFirst
    {
        private static readonly char[] key;
        private static readonly string[] cache;

        internal static string GetString(int id)
        {
            int index = id ^ 1263514859;
            string cached;
            if ((cached = cache[index]) != null) return cached;
            string encoded;
            switch (index)
            {
                default: encoded = null; break;
                case  0: encoded = ""; break;
                case  1: encoded = ""; break;
                case  2: encoded = ""; break;
                case  3: encoded = ""; break;
                case  4: encoded = ""; break;
                case  5: encoded = ""; break;
                case  6: encoded = ""; break;
                case  7: encoded = "\u0BFCI"; break;
                case  8: encoded = "ଚ"; break;
                case  9: encoded = ""; break;
                case 10: encoded = "\u0DD5"; break;
                case 11: encoded = "ࢣිڜ\u0B5Eி\u0008૧"; break;
                case 12: encoded = "ഝ"; break;
                case 13: encoded = ""; break;
                case 14: encoded = ""; break;
                case 15: encoded = ""; break;
                case 16: encoded = ""; break;
                case 17: encoded = ""; break;
                case 18: encoded = ""; break;
                case 19: encoded = ""; break;
                case 20: encoded = ""; break;
                case 21: encoded = "ૅഈ࣡ාۊଊ"; break;
                case 22: encoded = "!૰ഛࣹඅۊ"; break;
                case 23: encoded = "\u0B91\u0014ૣഃࢳං"; break;
                case 24: encoded = ""; break;
                case 25: encoded = ""; break;
                case 26: encoded = ""; break;
                case 27: encoded = ""; break;
                case 28: encoded = ""; break;
                case 29: encoded = "ૅഈ࣡ාۍ"; break;
                case 30: encoded = "!૰ഛࣹංۉ"; break;
                case 31: encoded = ""; break;
                case 32: encoded = ""; break;
                case 33: encoded = ""; break;
                case 34: encoded = ""; break;
                case 35: encoded = ""; break;
                case 36: encoded = ""; break;
                case 37: encoded = "ૅഈ࣡ාۍଏ"; break;
                case 38: encoded = "!૰ഛࣹංہ"; break;
                case 39: encoded = ""; break;
                case 40: encoded = "\u0B7Fத\u0007ૻ൏"; break;
                case 41: encoded = ""; break;
                case 42: encoded = ""; break;
                case 43: encoded = ""; break;
                case 44: encoded = ""; break;
                case 45: encoded = "ૅഈ࣡ාہଉ"; break;
                case 46: encoded = "!૰ഛࣹඏۍ"; break;
                case 47: encoded = ""; break;
                case 48: encoded = ""; break;
                case 49: encoded = ""; break;
                case 50: encoded = ""; break;
                case 51: encoded = ""; break;
                case 52: encoded = ""; break;
                case 53: encoded = ""; break;
                case 54: encoded = ""; break;
                case 55: encoded = "ழ\nૣങ࣫"; break;
                case 56: encoded = "ୌா\u000F૱എ࣬ී"; break;
                case 57: encoded = ""; break;
                case 58: encoded = ""; break;
                case 59: encoded = ""; break;
                case 60: encoded = "഼࣍ළڒ"; break;
                case 61: encoded = ""; break;
                case 62: encoded = "/૯ഛࣧීڰ\u0B7C"; break;
                case 63: encoded = ""; break;
                case 64: encoded = ""; break;
                case 65: encoded = ""; break;
                case 66: encoded = "ඝ"; break;
                case 67: encoded = "ࣣෞژ\u0B4A"; break;
                case 68: encoded = "ൔࣳ\u0DD5ڍ"; break;
                case 69: encoded = ""; break;
                case 70: encoded = "W"; break;
                case 71: encoded = ""; break;
                case 72: encoded = "୵அ6"; break;
            }
            string source = encoded;
            int length;
            char[] chars = new char[length = source.Length];
            char[] keyChars = key;
            int keyLength = keyChars.Length;
            for (int i = 0; i < length; i = 1 + i)
                chars[i] = (char)(ushort)(source[i] ^ keyChars[(i + id) % keyLength]);
            cached = new string(chars);
            cache[index] = cached;
            return cached;
        }

        static StringTableFirst()
        {
            byte[] token;
            char[] keyChars;
            int length = (token = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken()).Length;
            keyChars = new char[length];
            for (int i = 0; i < length; i = 1 + i)
            {
                char[] target = keyChars;
                int position = i;
                int value = token[i] & 255;
                target[position] = (char)(value ^ value << 4);
            }
            key = keyChars;
            cache = new string[73];
        }
    }
}
