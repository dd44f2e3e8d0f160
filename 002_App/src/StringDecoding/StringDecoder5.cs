/*
 * Turns an integer id into a text value by mapping it to an index, picking a stored encoded string
 * for that index, and XOR-ing each of its characters against a key derived from the executing
 * assembly's public key token. The static constructor builds that key and a 213-slot cache before
 * any call can reach GetString. Each decoded result is written to the cache under its index, so
 * later calls with the same id return the stored string without decoding again.
 */
using System.CodeDom.Compiler;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Management;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Windows.Forms;

namespace StringDecoding
{
	/// <summary>
	/// All state is static and read-only after the static constructor, apart from the cache slots
	/// that GetString fills in as ids are requested.
	/// </summary>
	internal sealed class StringDecoder5
	{
		/// <summary>
		/// Holds one char per public key token byte; GetString indexes it cyclically, so its length
		/// sets the period of the XOR pattern.
		/// </summary>
		private static readonly char[] key;

		/// <summary>
		/// Has one slot per switch case (indices 0 through 212); a null slot means that index has
		/// not been decoded yet.
		/// </summary>
		private static readonly string[] cache;

		/// <summary>
		/// Callers pass an encoded id rather than the index itself; the result is the cached string
		/// if present, otherwise the decoded switch entry, which is then cached.
		/// </summary>
		internal static string GetString(int id)
		{
			// XOR with the constant recovers the index, so id 492986931 gives index 0 and
			// 492986934 (the constant XOR 5) gives index 5; an index outside 0 to 212 throws when
			// the cache is read on the next line.
			int num = id ^ 492986931;
			string text;
			// The cached value is assigned to text in the same expression, so a hit skips the
			// switch and decoding entirely and falls straight through to the return.
			if ((text = StringDecoder5.cache[num]) == null)
			{
				// Only reached on a cache miss; the case chosen supplies the still-encoded
				// characters for that index.
				switch (num)
				{
				// Each case maps one index to its stored encoded string, and the case labels run 0
				// through 212 to match the 213 cache slots created in the static constructor.
				case 0:
					text = "";
					break;
				case 1:
					text = "";
					break;
				case 2:
					text = "\u0DF9ڼ୵";
					break;
				case 3:
					text = "";
					break;
				case 4:
					text = "ശ࣓";
					break;
				case 5:
					text = "\u0AD1റ";
					break;
				case 6:
					text = "#\u0ADAഴ";
					break;
				case 7:
					text = "";
					break;
				case 8:
					text = "";
					break;
				case 9:
					text = "";
					break;
				case 10:
					text = "";
					break;
				case 11:
					text = "";
					break;
				case 12:
					text = "";
					break;
				case 13:
					text = "";
					break;
				case 14:
					text = "";
					break;
				case 15:
					text = "";
					break;
				case 16:
					text = "";
					break;
				case 17:
					text = "ەଘ";
					break;
				case 18:
					text = "";
					break;
				case 19:
					text = "";
					break;
				case 20:
					text = "";
					break;
				case 21:
					text = "";
					break;
				case 22:
					text = "";
					break;
				case 23:
					text = "";
					break;
				case 24:
					text = "";
					break;
				case 25:
					text = "";
					break;
				case 26:
					text = "ෳژୋய+૭ഞࣥ";
					break;
				case 27:
					text = "";
					break;
				case 28:
					text = "";
					break;
				case 29:
					text = "";
					break;
				case 30:
					text = "";
					break;
				case 31:
					text = "";
					break;
				case 32:
					text = "";
					break;
				case 33:
					text = "";
					break;
				case 34:
					text = "";
					break;
				case 35:
					text = "";
					break;
				case 36:
					text = "";
					break;
				case 37:
					text = "";
					break;
				case 38:
					text = "";
					break;
				case 39:
					text = "";
					break;
				case 40:
					text = "ୱஐ\"૱";
					break;
				case 41:
					text = "";
					break;
				case 42:
					text = "";
					break;
				case 43:
					text = "";
					break;
				case 44:
					text = "";
					break;
				case 45:
					text = "";
					break;
				case 46:
					text = "";
					break;
				case 47:
					text = "";
					break;
				case 48:
					text = "";
					break;
				case 49:
					text = "";
					break;
				case 50:
					text = "";
					break;
				case 51:
					text = "";
					break;
				case 52:
					text = "";
					break;
				case 53:
					text = "હ൚";
					break;
				case 54:
					text = "";
					break;
				case 55:
					text = "";
					break;
				case 56:
					text = "";
					break;
				case 57:
					text = "";
					break;
				case 58:
					text = "";
					break;
				case 59:
					text = "";
					break;
				case 60:
					text = "";
					break;
				case 61:
					text = "";
					break;
				case 62:
					text = "";
					break;
				case 63:
					text = "";
					break;
				case 64:
					text = "";
					break;
				case 65:
					text = "ڼୠட ";
					break;
				case 66:
					text = "";
					break;
				case 67:
					text = "";
					break;
				case 68:
					text = "";
					break;
				case 69:
					text = "";
					break;
				case 70:
					text = "";
					break;
				case 71:
					text = "\u0B80\u0007૮ഏࣥ";
					break;
				case 72:
					text = "";
					break;
				case 73:
					text = "";
					break;
				case 74:
					text = "";
					break;
				case 75:
					text = "";
					break;
				case 76:
					text = "";
					break;
				case 77:
					text = "";
					break;
				case 78:
					text = "";
					break;
				case 79:
					text = "";
					break;
				case 80:
					text = "";
					break;
				case 81:
					text = "ۗ";
					break;
				case 82:
					text = "";
					break;
				case 83:
					text = "";
					break;
				case 84:
					text = "";
					break;
				case 85:
					text = "";
					break;
				case 86:
					text = "";
					break;
				case 87:
					text = "";
					break;
				case 88:
					text = "";
					break;
				case 89:
					text = "";
					break;
				case 90:
					text = "";
					break;
				case 91:
					text = "";
					break;
				case 92:
					text = "";
					break;
				case 93:
					text = "";
					break;
				case 94:
					text = "7\u0AF7ഛ࣬ෟڍୁ";
					break;
				case 95:
					text = "";
					break;
				case 96:
					text = "";
					break;
				case 97:
					text = "";
					break;
				case 98:
					text = "";
					break;
				case 99:
					text = "";
					break;
				case 100:
					text = "";
					break;
				case 101:
					text = "";
					break;
				case 102:
					text = "";
					break;
				case 103:
					text = "";
					break;
				case 104:
					text = "";
					break;
				case 105:
					text = "";
					break;
				case 106:
					text = "";
					break;
				case 107:
					text = "ࣃ\u0DFBڠ୳";
					break;
				case 108:
					text = "";
					break;
				case 109:
					text = "";
					break;
				case 110:
					text = "/\u0AF6ട࣭෭ڤ";
					break;
				case 111:
					text = "";
					break;
				case 112:
					text = "";
					break;
				case 113:
					text = "";
					break;
				case 114:
					text = "";
					break;
				case 115:
					text = "";
					break;
				case 116:
					text = "";
					break;
				case 117:
					text = "";
					break;
				case 118:
					text = "";
					break;
				case 119:
					text = "";
					break;
				case 120:
					text = "";
					break;
				case 121:
					text = "";
					break;
				case 122:
					text = "";
					break;
				case 123:
					text = "ࢯ";
					break;
				case 124:
					text = "";
					break;
				case 125:
					text = "";
					break;
				case 126:
					text = "";
					break;
				case 127:
					text = "";
					break;
				case 128:
					text = "";
					break;
				case 129:
					text = "";
					break;
				case 130:
					text = "";
					break;
				case 131:
					text = "";
					break;
				case 132:
					text = "";
					break;
				case 133:
					text = "";
					break;
				case 134:
					text = "";
					break;
				case 135:
					text = "";
					break;
				case 136:
					text = "";
					break;
				case 137:
					text = "";
					break;
				case 138:
					text = "";
					break;
				case 139:
					text = "ࣖීڋୋி\t૬";
					break;
				case 140:
					text = "";
					break;
				case 141:
					text = "";
					break;
				case 142:
					text = "";
					break;
				case 143:
					text = "";
					break;
				case 144:
					text = "";
					break;
				case 145:
					text = "";
					break;
				case 146:
					text = "";
					break;
				case 147:
					text = "";
					break;
				case 148:
					text = "";
					break;
				case 149:
					text = "ીഃࢭේڐୖள";
					break;
				case 150:
					text = "";
					break;
				case 151:
					text = "அ\t\u0AF7ഈࣣී";
					break;
				case 152:
					text = "";
					break;
				case 153:
					text = "";
					break;
				case 154:
					text = "";
					break;
				case 155:
					text = "";
					break;
				case 156:
					text = "";
					break;
				case 157:
					text = "";
					break;
				case 158:
					text = "(ૣഗࣥ";
					break;
				case 159:
					text = "";
					break;
				case 160:
					text = "";
					break;
				case 161:
					text = "";
					break;
				case 162:
					text = "";
					break;
				case 163:
					text = "࣒ෟڞ\u0B50\u0BA2";
					break;
				case 164:
					text = "ഹࣕ\u0DE2";
					break;
				case 165:
					text = "\u0ADAഭࣄ";
					break;
				case 166:
					text = "";
					break;
				case 167:
					text = "";
					break;
				case 168:
					text = "";
					break;
				case 169:
					text = "";
					break;
				case 170:
					text = "\u0DE4ڸ୫";
					break;
				case 171:
					text = "";
					break;
				case 172:
					text = "ഽࣅ\u0DFB";
					break;
				case 173:
					text = "\u0ACAടࣩෑڑୌ";
					break;
				case 174:
					text = "1૫ഞࣥ";
					break;
				case 175:
					text = "";
					break;
				case 176:
					text = "";
					break;
				case 177:
					text = "";
					break;
				case 178:
					text = "෴ڭ୪";
					break;
				case 179:
					text = "";
					break;
				case 180:
					text = "";
					break;
				case 181:
					text = "ીഓࣴ\u0DE5ڜୀ";
					break;
				case 182:
					text = "";
					break;
				case 183:
					text = "";
					break;
				case 184:
					text = "୯ி\u0002\u0AF6ഒ";
					break;
				case 185:
					text = "";
					break;
				case 186:
					text = "";
					break;
				case 187:
					text = "࣐\u0DFBڰ";
					break;
				case 188:
					text = "";
					break;
				case 189:
					text = "ીഃࣴීڿୗத\u000Bૣഎ";
					break;
				case 190:
					text = ">ળ";
					break;
				case 191:
					text = "ஂ!ૃ";
					break;
				case 192:
					text = "୳ள\u001Fળ";
					break;
				case 193:
					text = "";
					break;
				case 194:
					text = "\u0DFBڳଊ";
					break;
				case 195:
					text = "ࣉ෦ګ";
					break;
				case 196:
					text = "";
					break;
				case 197:
					text = "";
					break;
				case 198:
					text = "";
					break;
				case 199:
					text = "";
					break;
				case 200:
					text = "";
					break;
				case 201:
					text = "ڰ୰ஒ4";
					break;
				case 202:
					text = "";
					break;
				case 203:
					text = "";
					break;
				case 204:
					text = "";
					break;
				case 205:
					text = "";
					break;
				case 206:
					text = "";
					break;
				case 207:
					text = "";
					break;
				case 208:
					text = "୬ி\u0012૮ട";
					break;
				case 209:
					text = "ڪଢ଼\u0BA7";
					break;
				case 210:
					text = "";
					break;
				case 211:
					text = "";
					break;
				case 212:
					text = "";
					break;
				default:
					text = null;
					break;
				}
				// From here the encoded text is decoded in place of the switch result, and the
				// output string has the same length as the input.
				string text2 = text;
				// A fresh buffer is used so the stored literal is left unchanged and the decoded
				// characters are gathered before a string is built.
				char[] array = new char[text2.Length];
				char[] array2 = StringDecoder5.key;
				// The loop count follows the encoded text's length, so a longer entry simply wraps
				// around the key more times.
				for (int i = 0; i < text2.Length; i++)
				{
					// The key position is offset by the original id, not the index, so the same
					// encoded text decodes differently for different ids. With an 8-byte token and
					// id 492986934, which leaves remainder 6 when divided by 8, character 0 uses
					// key[6], character 1 uses key[7] and character 2 wraps to key[0].
					array[i] = (char)((int)text2[i] ^ (int)array2[(i + id) % array2.Length]);
				}
				text = new string(array);
				// Storing the decoded string under the index means the next call with this id
				// takes the cache branch; an empty result is also stored, and it is non-null, so
				// it counts as a hit too.
				StringDecoder5.cache[num] = text;
			}
			// Returns either the freshly decoded string or the one read from the cache, and in
			// both cases it is the same value that the cache slot now holds.
			return text;
		}

		/// <summary>
		/// The runtime runs this once before the first access to GetString, so key and cache are
		/// always set before any decoding happens.
		/// </summary>
		static StringDecoder5()
		{
			// The key therefore depends on the identity under which the executing assembly was
			// signed, and the same id decodes differently if that public key token changes.
			byte[] publicKeyToken = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
			int num = publicKeyToken.Length;
			char[] array = new char[num];
			for (int i = 0; i < num; i++)
			{
				// Each byte b becomes b XOR (b shifted left by 4); for example b = 0x12 gives 0x12
				// ^ 0x120 = 0x132. Because b is at most 0xFF, every key char is below 0x1000.
				array[i] = (char)((int)publicKeyToken[i] ^ (int)publicKeyToken[i] << 4);
			}
			// Assigning the finished array at the end means GetString never sees a partly filled
			// key.
			StringDecoder5.key = array;
			// The size 213 matches the switch cases 0 through 212, and every slot starts as null,
			// so each index is decoded on its first request.
			StringDecoder5.cache = new string[213];
		}
	}
}
