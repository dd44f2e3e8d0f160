/*
 * Decodes strings by id in three steps. The id XORed with a fixed constant selects one of 58
 * slots, the switch supplies that slot's stored characters, and each character is XORed with an
 * entry of a key computed from the executing assembly's public key token. Because XOR undoes
 * itself, each stored literal equals the plain text XORed with the same key pattern. Each result
 * is cached in its slot, and the static constructor sets up the key and the cache before first
 * use.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace EncodedStrings
{
	internal sealed class StringDecoderC
	{
		private static readonly char[] key;

		private static readonly string[] cache;

		internal static string DecodeString(int id)
		{
			// Slot 19, for example, is reached only with id 1263514859 ^ 19. An id that XORs to a
			// value past 57 fails on the cache read before the switch runs.
			int num = id ^ 1263514859;
			string text = cache[num];
			if (text != null)
			{
				return text;
			}
			string s;
			switch (num)
			{
			default:
				s = null;
				break;
			case 0:
				s = "";
				break;
			case 1:
				s = "";
				break;
			case 2:
				s = "";
				break;
			case 3:
				s = "";
				break;
			case 4:
				s = "";
				break;
			case 5:
				s = "ડ";
				break;
			case 6:
				s = "\u001Bહ";
				break;
			case 7:
				s = "ஸ\t૬ട";
				break;
			case 8:
				s = "";
				break;
			case 9:
				s = "ڊ";
				break;
			case 10:
				s = "ුڕ\u0B59வ\r";
				break;
			case 11:
				s = "";
				break;
			case 12:
				s = "";
				break;
			case 13:
				s = "";
				break;
			case 14:
				s = "";
				break;
			case 15:
				s = "";
				break;
			case 16:
				s = "";
				break;
			case 17:
				s = "";
				break;
			case 18:
				s = "";
				break;
			case 19:
				s = "ࣇහژୁ௯U";
				break;
			case 20:
				s = "ഽࣲ\u0DD7ڀଁ௮";
				break;
			case 21:
				s = "";
				break;
			case 22:
				s = "\t૰ങࣨෟڝ";
				break;
			case 23:
				s = "";
				break;
			case 24:
				s = "";
				break;
			case 25:
				s = "";
				break;
			case 26:
				s = "";
				break;
			case 27:
				s = "";
				break;
			case 28:
				s = "എ࣡ෘ";
				break;
			case 29:
				s = "";
				break;
			case 30:
				s = "";
				break;
			case 31:
				s = "";
				break;
			case 32:
				s = "";
				break;
			case 33:
				s = "";
				break;
			case 34:
				s = "";
				break;
			case 35:
				s = "࣌\u0DFBڊ\u0B53";
				break;
			case 36:
				s = "഻࣬ෆڑ";
				break;
			case 37:
				s = "\u0AD2ഹࣘ";
				break;
			case 38:
				s = "";
				break;
			case 39:
				s = "ஊ";
				break;
			case 40:
				s = "";
				break;
			case 41:
				s = "";
				break;
			case 42:
				s = "";
				break;
			case 43:
				s = "";
				break;
			case 44:
				s = "";
				break;
			case 45:
				s = "\u0AE4ഓࣧෟڝ";
				break;
			case 46:
				s = "";
				break;
			case 47:
				s = "";
				break;
			case 48:
				s = "";
				break;
			case 49:
				s = "ڋୌய\u0016૧";
				break;
			case 50:
				s = "";
				break;
			case 51:
				s = "";
				break;
			case 52:
				s = "ഈࣤීڗୋ";
				break;
			case 53:
				s = "૬കࣴීڊ";
				break;
			case 54:
				s = "";
				break;
			case 55:
				s = "";
				break;
			case 56:
				s = "";
				break;
			case 57:
				s = "";
				break;
			}
			string text2 = s;
			int num2;
			char[] array = new char[num2 = text2.Length];
			char[] array2 = key;
			int num3 = array2.Length;
			for (int i = 0; i < num2; i++)
			{
				// The key offset is (i + id) modulo the key length. Two slots with identical
				// stored text can therefore decode differently when their ids differ modulo that
				// length.
				array[i] = (char)((uint)text2[i] ^ (uint)array2[(i + id) % num3]);
			}
			text = new string(array);
			cache[num] = text;
			return text;
		}

		static StringDecoderC()
		{
			global::System.Reflection.AssemblyName name = Assembly.GetExecutingAssembly().GetName();
			byte[] publicKeyToken = name.GetPublicKeyToken();
			int num = publicKeyToken.Length;
			char[] array = new char[num];
			for (int i = 0; i < num; i++)
			{
				// The token bytes are used in order, so a different signing key yields a different
				// key and different output for every entry.
				array[i] = (char)(publicKeyToken[i] ^ ((uint)publicKeyToken[i] << 4));
			}
			key = array;
			// Slots stay null until first requested. No code removes an entry, so each decoded
			// string stays cached once built.
			cache = new string[58];
		}
	}
}
