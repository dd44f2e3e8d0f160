/*
 * Turns a numeric id into a plain string. The id is XORed with a fixed constant to get a slot, the
 * slot picks a stored literal, and each character of that literal is XORed with a key built from
 * the executing assembly's public key token. Results are memoized per slot. The static constructor
 * builds the key and the 50-slot cache before any lookup can run.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace EncodedStrings
{
	internal sealed class StringDecoderA
	{
		/// <summary>
		/// Built once from the public key token. Its length is the modulus in the character loop,
		/// so the token must be non-empty.
		/// </summary>
		private static readonly char[] key;

		/// <summary>
		/// One slot per switch case, 0 to 49. A non-null entry means that slot was already decoded.
		/// </summary>
		private static readonly string[] cache;

		internal static string DecodeString(int id)
		{
			// This is the slot index. For example, id 1263514856 XOR 1263514859 gives slot 3. Any
			// id whose result falls outside 0 to 49 fails on the cache read.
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
				s = "࣒\u0DF7ڪ";
				break;
			case 4:
				s = "";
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
				s = "ڰ\u0B7Eஐ";
				break;
			case 10:
				s = "ෑۍ";
				break;
			case 11:
				s = "\u08E2ීڐୟள";
				break;
			case 12:
				s = "ഘ࣬සڜ";
				break;
			case 13:
				s = "";
				break;
			case 14:
				s = "\u0005૭ഈ࣡ේ";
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
				s = "ࣇහژୁ௯V";
				break;
			case 20:
				s = "";
				break;
			case 21:
				s = "\u0AE5ഈࣥීڗ";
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
				s = "ࣰෟڗ\u0B53";
				break;
			case 28:
				s = "ഉ࣡ේڔୗஸ";
				break;
			case 29:
				s = "";
				break;
			case 30:
				s = "E૦ടࣦෟڗଢ଼";
				break;
			case 31:
				s = "";
				break;
			case 32:
				s = "";
				break;
			case 33:
				s = "ۛଘ௺o";
				break;
			case 34:
				s = "";
				break;
			case 35:
				s = "";
				break;
			case 36:
				s = "";
				break;
			case 37:
				s = "";
				break;
			case 38:
				s = "*ૣഃࣥහۙଉ";
				break;
			case 39:
				s = "ச\u0007ૻഈ";
				break;
			case 40:
				s = "";
				break;
			case 41:
				s = "";
				break;
			case 42:
				s = "ඛ";
				break;
			case 43:
				s = "ࣳෞږ\u0B4A\u0BA2";
				break;
			case 44:
				s = "ഹࣁ\u0DFA";
				break;
			case 45:
				s = "";
				break;
			case 46:
				s = "";
				break;
			case 47:
				s = "ஆ2્ഹࣁ";
				break;
			case 48:
				s = "\u0B12௸\u000B૱ഊ";
				break;
			case 49:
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
				// The key position starts at id, not at the slot. With an 8-byte token and id
				// 1263514856, which is a multiple of 8, character i uses key[i % 8]. Valid ids lie
				// near the constant, so i + id stays positive and the modulus never goes negative.
				array[i] = (char)((uint)text2[i] ^ (uint)array2[(i + id) % num3]);
			}
			text = new string(array);
			cache[num] = text;
			return text;
		}

		static StringDecoderA()
		{
			global::System.Reflection.AssemblyName name = Assembly.GetExecutingAssembly().GetName();
			byte[] publicKeyToken = name.GetPublicKeyToken();
			int num = publicKeyToken.Length;
			char[] array = new char[num];
			for (int i = 0; i < num; i++)
			{
				array[i] = (char)(publicKeyToken[i] ^ ((uint)publicKeyToken[i] << 4));
			}
			key = array;
			cache = new string[50];
		}
	}
}
