/*
 * Maps an id to a string. The id is XORed with a fixed constant to get one of 55 slots, the switch
 * chooses the literal for that slot, and each of its characters is XORed with a key taken from the
 * executing assembly's public key token. Decoded strings are kept per slot, so each is built once.
 * The type initializer builds the key and the cache, and the runtime runs it before DecodeString
 * first reads them.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace EncodedStrings
{
	internal sealed class StringDecoderB
	{
		private static readonly char[] key;

		private static readonly string[] cache;

		internal static string DecodeString(int id)
		{
			int num = id ^ 1263514859;
			// A hit returns the stored string without touching the key or the literal, so a
			// repeated id costs one array read.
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
				s = "\u0DE1ک\u0B7F";
				break;
			case 3:
				s = "";
				break;
			case 4:
				s = "ള࣍\u0DF1";
				break;
			case 5:
				s = "";
				break;
			case 6:
				s = "";
				break;
			case 7:
				s = "";
				break;
			case 8:
				s = "";
				break;
			case 9:
				s = "ڗୗஸ\u0003";
				break;
			case 10:
				s = "";
				break;
			case 11:
				s = "";
				break;
			case 12:
				s = "";
				break;
			case 13:
				s = "ૅഈ࣡ාۏ";
				break;
			case 14:
				s = "!૰ഛࣹ\u0D80ۉ";
				break;
			case 15:
				s = "\u0B91\u0014ૣഃࢷ";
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
				s = "ࣇහژୁ௮P";
				break;
			case 20:
				s = "";
				break;
			case 21:
				s = "";
				break;
			case 22:
				s = "";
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
				s = "ഉࣩීڗୖஷ";
				break;
			case 29:
				s = "ણ൚ࣘ෦ڴଊ";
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
				s = "࣌හۈ\u0B0E";
				break;
			case 36:
				s = "ൂࣂ\u0DFFڴ";
				break;
			case 37:
				s = "";
				break;
			case 38:
				s = "*ૣഃࣲ";
				break;
			case 39:
				s = "";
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
				s = "૿ു";
				break;
			case 46:
				s = "";
				break;
			case 47:
				s = "";
				break;
			case 48:
				s = "\u0B64";
				break;
			case 49:
				s = "";
				break;
			case 50:
				s = "";
				break;
			case 51:
				s = "";
				break;
			case 52:
				s = "";
				break;
			case 53:
				s = "";
				break;
			case 54:
				s = "+\u0AD1പ";
				break;
			}
			string text2 = s;
			int num2;
			char[] array = new char[num2 = text2.Length];
			char[] array2 = key;
			int num3 = array2.Length;
			for (int i = 0; i < num2; i++)
			{
				array[i] = (char)((uint)text2[i] ^ (uint)array2[(i + id) % num3]);
			}
			text = new string(array);
			// The entry is stored only after the whole string is built, so a later reader never
			// sees a partly filled value.
			cache[num] = text;
			return text;
		}

		static StringDecoderB()
		{
			global::System.Reflection.AssemblyName name = Assembly.GetExecutingAssembly().GetName();
			byte[] publicKeyToken = name.GetPublicKeyToken();
			int num = publicKeyToken.Length;
			char[] array = new char[num];
			for (int i = 0; i < num; i++)
			{
				// Each byte b becomes b XOR (b << 4). For b = 0x12 that is 0x120 XOR 0x012 =
				// 0x132, so every key character stays within 0 to 0xFFF.
				array[i] = (char)(publicKeyToken[i] ^ ((uint)publicKeyToken[i] << 4));
			}
			key = array;
			// The size matches the 55 cases, 0 to 54. It must grow with any added case, or the new
			// slots throw on the cache read.
			cache = new string[55];
		}
	}
}
