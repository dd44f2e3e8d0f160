using System.Reflection;

namespace EncodedStrings
{
    internal sealed class StringTableSecond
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
                case  3: encoded = "ࢯග"; break;
                case  4: encoded = "൘"; break;
                case  5: encoded = ""; break;
                case  6: encoded = ""; break;
                case  7: encoded = "வ\u001Fૣഔ"; break;
                case  8: encoded = ""; break;
                case  9: encoded = ""; break;
                case 10: encoded = ""; break;
                case 11: encoded = ""; break;
                case 12: encoded = ""; break;
                case 13: encoded = "ૅഈ࣡ාێଌ"; break;
                case 14: encoded = "!૰ഛࣹඎۍ"; break;
                case 15: encoded = ""; break;
                case 16: encoded = ""; break;
                case 17: encoded = ""; break;
                case 18: encoded = ""; break;
                case 19: encoded = "࣮ෙڗଢ଼"; break;
                case 20: encoded = ""; break;
                case 21: encoded = "૱\u0D11ࣹුڕ୍ள"; break;
                case 22: encoded = ""; break;
                case 23: encoded = ""; break;
                case 24: encoded = ""; break;
                case 25: encoded = ""; break;
                case 26: encoded = ""; break;
                case 27: encoded = "ࣆ\u0DFBڊ\u0B53"; break;
                case 28: encoded = ""; break;
                case 29: encoded = ""; break;
                case 30: encoded = "*૰ോࢶ"; break;
                case 31: encoded = "\u0BBA\u0013૬ഓ"; break;
                case 32: encoded = ""; break;
                case 33: encoded = ""; break;
                case 34: encoded = ""; break;
                case 35: encoded = "ࣳෞږ\u0B4A\u0BA2"; break;
                case 36: encoded = ""; break;
                case 37: encoded = "મ"; break;
                case 38: encoded = ""; break;
                case 39: encoded = ""; break;
                case 40: encoded = "ଖ\u0B9D "; break;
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

        static StringTableSecond()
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
            cache = new string[41];
        }
    }
}
