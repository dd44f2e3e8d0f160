using System.Reflection;

namespace App.Strings
{
	internal sealed class StringDecoder
	{
		private static readonly char[] Key;

		private static readonly string[] Cache;

		private static readonly string[] Encoded =
		{
			"", "", "", "", "", "", "", "", "ଖ", "",
			"", "", "", "", "", "ஔ+\u0AD2", "", "", "", "",
			"", "", "", "", "", "", "", "", "", "",
			"", "", "୨அ\"", "", "", "", "", "", "+ૣ\u0D11ࣥ", "ஏ4૧ഉ࣯ේڌୌி\t૬",
			"", "", "", "", "", "", "", "", "", "",
			"", "", "ഴ", "ૅഛ࣭ෛژ", "", "", "", "", "ඍۙ", "ࣔ\u0DF9ک",
			"", "", "", "௺", "", "", "", "", "", "",
			"", "", "", "", "", "", "", "", "5ૣഎࣵහژୌி\t૬", "",
			"", "", "", "࣍\u0DF5ڪ", "", "", "*ૣഘ", "", "", "",
			"", "", "", "", "", "", "", "", "", "",
			"", "", "", "", "", "ڂଈ\u0BABF", "", "", "ോ", "",
			"", "", "", "", "", "", "", "", "", "",
			"\u0B7Cக9ૃഹ", "", "", "", "", "", "", "", "", "",
			"", "ࣗෟڝୌா", "", "", "", "", "୳ள\u001F", "ڡ୨\u0B9B", "\u0DF5ڬ୬", "ࣖීڋୋி\t૬",
			"", "", "/ૄ഼", "க'\u0ACE", "\u0B7Cங%ુശ࣓", "", "\u0DFFڴ୬", "", "", "",
			"", "", "ୡ௧", "گ୧\u0B84\u0003૱", "", "ࣄ\u0DF5ڡ", "റࣥාۋ", "", "6ૣഞࣤෟڗୟ", "",
			"", "", "෮ڴ୴", "", "഼ࣩීڕଡ଼\u0BA5", "", "\u0012ૐഴ࣓", "\u0BA56\u0ACEമ", "\u0B51ஂ>\u0AF6", "",
			"", "", "ം", "", "", "", "", "ڱୗண\u0014", "", "",
			"", "", "", "", ""
		};

		internal static string Decode(int id)
		{
			int index = id ^ 0x1D626233;
			string cached = Cache[index];
			if (cached != null)
			{
				return cached;
			}
			char[] chars = Encoded[index].ToCharArray();
			char[] key = Key;
			int keyLength = key.Length;
			for (int i = 0; i < chars.Length; i++)
			{
				chars[i] = (char)(chars[i] ^ key[(i + id) % keyLength]);
			}

			string result = new string(chars);
			Cache[index] = result;
			return result;
		}

		static StringDecoder()
		{
			byte[] publicKeyToken = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
			int length = publicKeyToken.Length;
			char[] array = new char[length];
			for (int i = 0; i < length; i++)
			{
				array[i] = (char)((publicKeyToken[i] & 0xFF) ^ ((publicKeyToken[i] & 0xFF) << 4));
			}
			Key = array;
			Cache = new string[185];
		}
	}
}
