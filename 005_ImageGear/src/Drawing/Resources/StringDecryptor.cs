/*
 * Turns a numeric id into a text value at run time by picking a fixed encoded string and XOR-ing
 * it, character by character, against a key built from the public key token of the running
 * assembly. The key is built once, when the type is first used, and is shared by every call. Each
 * decoded result is kept in a static array indexed by the same slot number, so each entry is
 * decoded at most once per slot while it stays stored. Callers pass an id rather than a slot
 * number, and the id is mapped to its slot with a fixed XOR before anything else happens.
 */
using System.Reflection;

namespace Drawing.Resources
{
    /// <summary>
    /// Holds only static state and a static method, so it acts as a process-wide lookup shared by
    /// every caller. Both static fields are set by their initializers before Decrypt first runs,
    /// which guarantees that keyChars is ready whenever a string is decoded.
    /// </summary>
    internal sealed class StringDecryptor
    {
        /// <summary>
        /// Key material derived from the assembly's public key token, with one char per token byte.
        /// Its length sets how often the key repeats while a string is decoded, and every call to
        /// Decrypt reads it without changing it.
        /// </summary>
        private static readonly char[] keyChars = InitializeChars1();
        /// <summary>
        /// One slot per switch case, numbered 0 to 267, which is why the size is 268. A null slot
        /// means that entry has not been decoded yet. The array bounds are also what stop a slot
        /// number outside 0..267, because reading cache[index] throws IndexOutOfRangeException
        /// before the switch is reached.
        /// </summary>
        private static readonly string[] cache = new string[268];

        /// <summary>
        /// Builds the key by mixing each token byte with a copy of itself shifted up by four bits.
        /// Because it runs from the static field initializer, it runs once per load of the type,
        /// and its output depends only on the token of the assembly that holds this code.
        /// </summary>
        private static char[] InitializeChars1()
        {
        	// GetExecutingAssembly returns the assembly that contains this method, so the key
        	// follows that assembly's own strong-name token. The key has exactly as many chars as
        	// this array has bytes.
        	byte[] InitializedArray = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
        	int InitializedArrayLength = InitializedArray.Length;
        	char[] charArray = new char[InitializedArrayLength];
        	for (int compInt = 0; compInt < InitializedArrayLength; ++compInt)
        	{
        		// Each byte is promoted to int before the shift, so nothing is lost. For a byte
        		// with high nibble h and low nibble l, the result has h in bits 8 to 11, h XOR l
        		// in bits 4 to 7 and l in bits 0 to 3. Example: 0x12 gives 0x120 ^ 0x12 = 0x132.
        		// The largest possible value is 0xFFF, so the cast to char never truncates.
        		charArray[compInt] = (char)(InitializedArray[compInt] ^ (InitializedArray[compInt] << 4));
        	}
        	return charArray;
        }

        /// <summary>
        /// Maps the id to a slot, returns the cached text if that slot is filled, and otherwise
        /// selects the slot's encoded literal. It then XORs the literal with the repeating key and
        /// stores the result in the cache before returning it. Repeated calls with the same id
        /// return the same string instance once it has been stored.
        /// </summary>
        internal static string Decrypt(int id)
        {
            // XOR with a constant is its own inverse, so the id for a slot is that slot number XOR
            // the same constant. For example, slot 5 is reached with id 454670861, because the
            // constant's low four bits are 1000 and XOR with 5 adds 5. The constant is positive
            // and below 2^29, so every id that lands in 0..267 is non-negative and below 2^29 as
            // well.
            int index = id ^ 454670856;
            string cached;
            // The assignment inside the condition reads the slot only once. A hit skips the switch
            // and the decoding loop completely and returns the instance stored earlier.
            if ((cached = cache[index]) != null)
            {
                return cached;
            }

            string encrypted;
            // Each slot number selects one fixed encoded literal, and the literals differ in
            // length. The decoded text always has the same number of chars as its literal, because
            // decoding changes each char's value but never adds or removes chars.
            switch (index)
            {
                // Cases run from 0 to 267 without gaps, matching the 268 slots of the cache, so
                // every slot that passes the array bounds check has its own literal.
                case 0:
                    encrypted = "";
                    break;
                case 1:
                    encrypted = "";
                    break;
                case 2:
                    encrypted = "";
                    break;
                case 3:
                    encrypted = "";
                    break;
                case 4:
                    encrypted = "";
                    break;
                case 5:
                    encrypted = "2૧ംࣴ";
                    break;
                case 6:
                    encrypted = "";
                    break;
                case 7:
                    encrypted = "";
                    break;
                case 8:
                    encrypted = "";
                    break;
                case 9:
                    encrypted = "";
                    break;
                case 10:
                    encrypted = "";
                    break;
                case 11:
                    encrypted = "";
                    break;
                case 12:
                    encrypted = "";
                    break;
                case 13:
                    encrypted = "";
                    break;
                case 14:
                    encrypted = "";
                    break;
                case 15:
                    encrypted = "ഁࢰ\u0dcb";
                    break;
                case 16:
                    encrypted = "";
                    break;
                case 17:
                    encrypted = "";
                    break;
                case 18:
                    encrypted = "";
                    break;
                case 19:
                    encrypted = "";
                    break;
                case 20:
                    encrypted = "";
                    break;
                case 21:
                    encrypted = "";
                    break;
                case 22:
                    encrypted = "";
                    break;
                case 23:
                    encrypted = "";
                    break;
                case 24:
                    encrypted = "";
                    break;
                case 25:
                    encrypted = "";
                    break;
                case 26:
                    encrypted = "";
                    break;
                case 27:
                    encrypted = "";
                    break;
                case 28:
                    encrypted = "\u0BFC";
                    break;
                case 29:
                    encrypted = "\u0011૫ഞࣴෞ";
                    break;
                case 30:
                    encrypted = "";
                    break;
                case 31:
                    encrypted = "";
                    break;
                case 32:
                    encrypted = "";
                    break;
                case 33:
                    encrypted = "";
                    break;
                case 34:
                    encrypted = "";
                    break;
                case 35:
                    encrypted = "";
                    break;
                case 36:
                    encrypted = "";
                    break;
                case 37:
                    encrypted = "";
                    break;
                case 38:
                    encrypted = "";
                    break;
                case 39:
                    encrypted = "ഔ࣡ෛڜ";
                    break;
                case 40:
                    encrypted = "";
                    break;
                case 41:
                    encrypted = "ෂڀୈள";
                    break;
                case 42:
                    encrypted = "";
                    break;
                case 43:
                    encrypted = "";
                    break;
                case 44:
                    encrypted = "";
                    break;
                case 45:
                    encrypted = "";
                    break;
                case 46:
                    encrypted = "";
                    break;
                case 47:
                    encrypted = "";
                    break;
                case 48:
                    encrypted = "";
                    break;
                case 49:
                    encrypted = "";
                    break;
                case 50:
                    encrypted = "";
                    break;
                case 51:
                    encrypted = "";
                    break;
                case 52:
                    encrypted = "";
                    break;
                case 53:
                    encrypted = "";
                    break;
                case 54:
                    encrypted = "";
                    break;
                case 55:
                    encrypted = "";
                    break;
                case 56:
                    encrypted = "";
                    break;
                case 57:
                    encrypted = "";
                    break;
                case 58:
                    encrypted = "";
                    break;
                case 59:
                    encrypted = "";
                    break;
                case 60:
                    encrypted = "";
                    break;
                case 61:
                    encrypted = "";
                    break;
                case 62:
                    encrypted = "";
                    break;
                case 63:
                    encrypted = "";
                    break;
                case 64:
                    encrypted = "";
                    break;
                case 65:
                    encrypted = "";
                    break;
                case 66:
                    encrypted = "";
                    break;
                case 67:
                    encrypted = "";
                    break;
                case 68:
                    encrypted = "";
                    break;
                case 69:
                    encrypted = "";
                    break;
                case 70:
                    encrypted = "";
                    break;
                case 71:
                    encrypted = "";
                    break;
                case 72:
                    encrypted = "";
                    break;
                case 73:
                    encrypted = "";
                    break;
                case 74:
                    encrypted = "";
                    break;
                case 75:
                    encrypted = "";
                    break;
                case 76:
                    encrypted = "";
                    break;
                case 77:
                    encrypted = "";
                    break;
                case 78:
                    encrypted = "";
                    break;
                case 79:
                    encrypted = "";
                    break;
                case 80:
                    encrypted = "";
                    break;
                case 81:
                    encrypted = "";
                    break;
                case 82:
                    encrypted = "";
                    break;
                case 83:
                    encrypted = "";
                    break;
                case 84:
                    encrypted = "\u0be3";
                    break;
                case 85:
                    encrypted = "";
                    break;
                case 86:
                    encrypted = "";
                    break;
                case 87:
                    encrypted = "";
                    break;
                case 88:
                    encrypted = "";
                    break;
                case 89:
                    encrypted = "";
                    break;
                case 90:
                    encrypted = "";
                    break;
                case 91:
                    encrypted = "";
                    break;
                case 92:
                    encrypted = "";
                    break;
                case 93:
                    encrypted = "";
                    break;
                case 94:
                    encrypted = "";
                    break;
                case 95:
                    encrypted = "ഛࣤි";
                    break;
                case 96:
                    encrypted = "࣫ීڀ";
                    break;
                case 97:
                    encrypted = "";
                    break;
                case 98:
                    encrypted = "";
                    break;
                case 99:
                    encrypted = "";
                    break;
                case 100:
                    encrypted = "";
                    break;
                case 101:
                    encrypted = "";
                    break;
                case 102:
                    encrypted = "૫ം࣒සڗ୬ி\u000B૧";
                    break;
                case 103:
                    encrypted = "";
                    break;
                case 104:
                    encrypted = "";
                    break;
                case 105:
                    encrypted = "";
                    break;
                case 106:
                    encrypted = "";
                    break;
                case 107:
                    encrypted = "";
                    break;
                case 108:
                    encrypted = "";
                    break;
                case 109:
                    encrypted = "";
                    break;
                case 110:
                    encrypted = "";
                    break;
                case 111:
                    encrypted = "";
                    break;
                case 112:
                    encrypted = "";
                    break;
                case 113:
                    encrypted = "";
                    break;
                case 114:
                    encrypted = "";
                    break;
                case 115:
                    encrypted = "";
                    break;
                case 116:
                    encrypted = "";
                    break;
                case 117:
                    encrypted = "";
                    break;
                case 118:
                    encrypted = "";
                    break;
                case 119:
                    encrypted = "";
                    break;
                case 120:
                    encrypted = "";
                    break;
                case 121:
                    encrypted = "";
                    break;
                case 122:
                    encrypted = "ۉୀ";
                    break;
                case 123:
                    encrypted = "\u0ae3ଃڟෛߥ";
                    break;
                case 124:
                    encrypted = "\u0ae4";
                    break;
                case 125:
                    encrypted = "";
                    break;
                case 126:
                    encrypted = "";
                    break;
                case 127:
                    encrypted = "";
                    break;
                case 128:
                    encrypted = "";
                    break;
                case 129:
                    encrypted = "";
                    break;
                case 130:
                    encrypted = "";
                    break;
                case 131:
                    encrypted = "";
                    break;
                case 132:
                    encrypted = "";
                    break;
                case 133:
                    encrypted = "\u0018";
                    break;
                case 134:
                    encrypted = "";
                    break;
                case 135:
                    encrypted = "";
                    break;
                case 136:
                    encrypted = "";
                    break;
                case 137:
                    encrypted = "";
                    break;
                case 138:
                    encrypted = "";
                    break;
                case 139:
                    encrypted = "";
                    break;
                case 140:
                    encrypted = "";
                    break;
                case 141:
                    encrypted = "";
                    break;
                case 142:
                    encrypted = "";
                    break;
                case 143:
                    encrypted = "ഒࣴෂډ";
                    break;
                case 144:
                    encrypted = "࣭ෙڌୋள2૭ക࣬";
                    break;
                case 145:
                    encrypted = "";
                    break;
                case 146:
                    encrypted = "";
                    break;
                case 147:
                    encrypted = "";
                    break;
                case 148:
                    encrypted = "";
                    break;
                case 149:
                    encrypted = "";
                    break;
                case 150:
                    encrypted = "";
                    break;
                case 151:
                    encrypted = "";
                    break;
                case 152:
                    encrypted = "";
                    break;
                case 153:
                    encrypted = "";
                    break;
                case 154:
                    encrypted = "";
                    break;
                case 155:
                    encrypted = "ୀ";
                    break;
                case 156:
                    encrypted = "\u0ae3m";
                    break;
                case 157:
                    encrypted = "\u000e૧ഓࣧෞڍ";
                    break;
                case 158:
                    encrypted = "";
                    break;
                case 159:
                    encrypted = "";
                    break;
                case 160:
                    encrypted = "";
                    break;
                case 161:
                    encrypted = "";
                    break;
                case 162:
                    encrypted = "";
                    break;
                case 163:
                    encrypted = "\u0B11௭l૿൰";
                    break;
                case 164:
                    encrypted = "";
                    break;
                case 165:
                    encrypted = "\u0b03ஜ";
                    break;
                case 166:
                    encrypted = "ફു";
                    break;
                case 167:
                    encrypted = "";
                    break;
                case 168:
                    encrypted = "";
                    break;
                case 169:
                    encrypted = "";
                    break;
                case 170:
                    encrypted = "";
                    break;
                case 171:
                    encrypted = "";
                    break;
                case 172:
                    encrypted = "";
                    break;
                case 173:
                    encrypted = "3૬\u0d11࣮ෙڎୖ";
                    break;
                case 174:
                    encrypted = "";
                    break;
                case 175:
                    encrypted = "ഊ";
                    break;
                case 176:
                    encrypted = "࣯";
                    break;
                case 177:
                    encrypted = "ේښ";
                    break;
                case 178:
                    encrypted = "ڕ\u0b4f";
                    break;
                case 179:
                    encrypted = "\u0b54\u0ba5";
                    break;
                case 180:
                    encrypted = "௴\n૱൘ࢺ\u0dcdۉ\u0b45௺";
                    break;
                case 181:
                    encrypted = "\u000E";
                    break;
                case 182:
                    encrypted = "";
                    break;
                case 183:
                    encrypted = "൘࣯ඔۃୃ௦\u001bમ";
                    break;
                case 184:
                    encrypted = "ࣛ";
                    break;
                case 185:
                    encrypted = "";
                    break;
                case 186:
                    encrypted = "";
                    break;
                case 187:
                    encrypted = "";
                    break;
                case 188:
                    encrypted = "";
                    break;
                case 189:
                    encrypted = "";
                    break;
                case 190:
                    encrypted = "\u0AE4ഏ࣬ේ";
                    break;
                case 191:
                    encrypted = "";
                    break;
                case 192:
                    encrypted = "";
                    break;
                case 193:
                    encrypted = "";
                    break;
                case 194:
                    encrypted = "";
                    break;
                case 195:
                    encrypted = "";
                    break;
                case 196:
                    encrypted = "ர\u0010";
                    break;
                case 197:
                    encrypted = "";
                    break;
                case 198:
                    encrypted = "";
                    break;
                case 199:
                    encrypted = "ൗ";
                    break;
                case 200:
                    encrypted = "";
                    break;
                case 201:
                    encrypted = "ඖ";
                    break;
                case 202:
                    encrypted = "";
                    break;
                case 203:
                    encrypted = "";
                    break;
                case 204:
                    encrypted = "";
                    break;
                case 205:
                    encrypted = "\u0014૧ഖ";
                    break;
                case 206:
                    encrypted = "૪എࣴෆڊ";
                    break;
                case 207:
                    encrypted = "\u000e";
                    break;
                case 208:
                    encrypted = "";
                    break;
                case 209:
                    encrypted = "ඟۂଲ";
                    break;
                case 210:
                    encrypted = "\u000ex";
                    break;
                case 211:
                    encrypted = "ଃ";
                    break;
                case 212:
                    encrypted = "\u0B8B\u001B";
                    break;
                case 213:
                    encrypted = "";
                    break;
                case 214:
                    encrypted = "";
                    break;
                case 215:
                    encrypted = "";
                    break;
                case 216:
                    encrypted = "ࢢ";
                    break;
                case 217:
                    encrypted = "෪ڗ";
                    break;
                case 218:
                    encrypted = "ڥ\u0B5E";
                    break;
                case 219:
                    encrypted = "\u0B5Eவ";
                    break;
                case 220:
                    encrypted = "\u0BBA\u0010";
                    break;
                case 221:
                    encrypted = "";
                    break;
                case 222:
                    encrypted = "";
                    break;
                case 223:
                    encrypted = "";
                    break;
                case 224:
                    encrypted = "û";
                    break;
                case 225:
                    encrypted = "";
                    break;
                case 226:
                    encrypted = "";
                    break;
                case 227:
                    encrypted = "";
                    break;
                case 228:
                    encrypted = "";
                    break;
                case 229:
                    encrypted = "";
                    break;
                case 230:
                    encrypted = "";
                    break;
                case 231:
                    encrypted = "";
                    break;
                case 232:
                    encrypted = "";
                    break;
                case 233:
                    encrypted = "";
                    break;
                case 234:
                    encrypted = "";
                    break;
                case 235:
                    encrypted = "\u0B64௴";
                    break;
                case 236:
                    encrypted = "ஊ\u0012";
                    break;
                case 237:
                    encrypted = "";
                    break;
                case 238:
                    encrypted = "";
                    break;
                case 239:
                    encrypted = "";
                    break;
                case 240:
                    encrypted = "";
                    break;
                case 241:
                    encrypted = "";
                    break;
                case 242:
                    encrypted = "ښ\u0b4e";
                    break;
                case 243:
                    encrypted = "\u0ae4";
                    break;
                case 244:
                    encrypted = "";
                    break;
                case 245:
                    encrypted = "\u0b0c\u0be8ఴێ";
                    break;
                case 246:
                    encrypted = "ૡഖࣣ";
                    break;
                case 247:
                    encrypted = "ഓࣣ";
                    break;
                case 248:
                    encrypted = "\u0bcd";
                    break;
                case 249:
                    encrypted = "ෞڟ\u0b5b";
                    break;
                case 250:
                    encrypted = "ڐୖ\u0ba2";
                    break;
                case 251:
                    encrypted = "୫\u0ba2\u0014૫ഔࣧ";
                    break;
                case 252:
                    encrypted = "ౖ";
                    break;
                case 253:
                    encrypted = "\n૭ഔࣧ";
                    break;
                case 254:
                    encrypted = "቟";
                    break;
                case 255:
                    encrypted = "";
                    break;
                case 256:
                    encrypted = "Ἳ";
                    break;
                case 257:
                    encrypted = "Ỿ";
                    break;
                case 258:
                    encrypted = "";
                    break;
                case 259:
                    encrypted = "辪";
                    break;
                case 260:
                    encrypted = "";
                    break;
                case 261:
                    encrypted = "괪";
                    break;
                case 262:
                    encrypted = "";
                    break;
                case 263:
                    encrypted = "";
                    break;
                case 264:
                    encrypted = "";
                    break;
                case 265:
                    encrypted = "";
                    break;
                case 266:
                    encrypted = "ὺ";
                    break;
                case 267:
                    encrypted = "";
                    break;
                default:
                    encrypted = null;
                    break;
            }

            // The output buffer is sized from the selected literal, so the loop below writes
            // exactly one output char for each encoded char.
            int length = encrypted.Length;
            char[] chars = new char[length];
            // Copies the static array reference and its length into locals once, so the loop reads
            // locals instead of loading the static field on each pass.
            char[] key = StringDecryptor.keyChars;
            int keyLength = key.Length;
            // Walks the literal from first to last char, pairing each char with one key char in
            // turn.
            for (int i = 0; i < length; i++)
                chars[i] = (char)(encrypted[i] ^ key[(i + id) % keyLength]);
            // Builds a new string from the decoded buffer. Because this is a new instance, the
            // buffer is not shared with the string that is returned.
            cached = new string(chars);
            // Storing the result before returning means later calls for the same slot take the
            // early return. There is no lock here, so two threads decoding the same slot at once
            // each compute an equal string, and whichever write lands last is the one that stays
            // in the cache.
            StringDecryptor.cache[index] = cached;
            return cached;
        }
    }
}
