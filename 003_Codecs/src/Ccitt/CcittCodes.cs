namespace Ccitt
{
	/// <summary>
	/// The code tables of ITU-T T.4 and T.6 shared by the fax encoders and the decoder: the run
	/// codes of white and black runs and the mode codes of two-dimensional coding. A run code is
	/// kept by index: 0 to 63 are the terminating codes of runs 0 to 63, index 63 + n is the
	/// make-up code of a run of n * 64 (64 to 2560, the last 13 shared by both colours).
	/// </summary>
	internal static class CcittCodes
	{
		/// <summary>
		/// The end-of-line code: eleven zeros and a one.
		/// </summary>
		public const int EolCode = 1;
		public const int EolLength = 12;

		/// <summary>
		/// The mode indexes: pass, horizontal, then vertical with offset d at Vertical0 + d
		/// (d from -3 to 3).
		/// </summary>
		public const int Pass = 0;
		public const int Horizontal = 1;
		public const int Vertical0 = 5;

		/// <summary>
		/// The number of bits the run look-up tables are indexed by (the longest run code).
		/// </summary>
		public const int LookupBits = 13;
		public const int ModeLookupBits = 7;

		/// <summary>
		/// A look-up entry for the bits of an end-of-line code.
		/// </summary>
		public const int EolEntry = -2;

		private static readonly string[] WhiteTable = {
			"00110101", "000111", "0111", "1000", "1011", "1100", "1110", "1111",
			"10011", "10100", "00111", "01000", "001000", "000011", "110100", "110101",
			"101010", "101011", "0100111", "0001100", "0001000", "0010111", "0000011", "0000100",
			"0101000", "0101011", "0010011", "0100100", "0011000", "00000010", "00000011", "00011010",
			"00011011", "00010010", "00010011", "00010100", "00010101", "00010110", "00010111", "00101000",
			"00101001", "00101010", "00101011", "00101100", "00101101", "00000100", "00000101", "00001010",
			"00001011", "01010010", "01010011", "01010100", "01010101", "00100100", "00100101", "01011000",
			"01011001", "01011010", "01011011", "01001010", "01001011", "00110010", "00110011", "00110100",
			// make-up 64 to 1728
			"11011", "10010", "010111", "0110111", "00110110", "00110111", "01100100", "01100101",
			"01101000", "01100111", "011001100", "011001101", "011010010", "011010011", "011010100", "011010101",
			"011010110", "011010111", "011011000", "011011001", "011011010", "011011011", "010011000", "010011001",
			"010011010", "011000", "010011011"
		};

		private static readonly string[] BlackTable = {
			"0000110111", "010", "11", "10", "011", "0011", "0010", "00011",
			"000101", "000100", "0000100", "0000101", "0000111", "00000100", "00000111", "000011000",
			"0000010111", "0000011000", "0000001000", "00001100111", "00001101000", "00001101100", "00000110111", "00000101000",
			"00000010111", "00000011000", "000011001010", "000011001011", "000011001100", "000011001101", "000001101000", "000001101001",
			"000001101010", "000001101011", "000011010010", "000011010011", "000011010100", "000011010101", "000011010110", "000011010111",
			"000001101100", "000001101101", "000011011010", "000011011011", "000001010100", "000001010101", "000001010110", "000001010111",
			"000001100100", "000001100101", "000001010010", "000001010011", "000000100100", "000000110111", "000000111000", "000000100111",
			"000000101000", "000001011000", "000001011001", "000000101011", "000000101100", "000001011010", "000001100110", "000001100111",
			// make-up 64 to 1728
			"0000001111", "000011001000", "000011001001", "000001011011", "000000110011", "000000110100", "000000110101", "0000001101100",
			"0000001101101", "0000001001010", "0000001001011", "0000001001100", "0000001001101", "0000001110010", "0000001110011", "0000001110100",
			"0000001110101", "0000001110110", "0000001110111", "0000001010010", "0000001010011", "0000001010100", "0000001010101", "0000001011010",
			"0000001011011", "0000001100100", "0000001100101"
		};

		// make-up 1792 to 2560, the same for both colours
		private static readonly string[] ExtendedTable = {
			"00000001000", "00000001100", "00000001101", "000000010010", "000000010011", "000000010100", "000000010101",
			"000000010110", "000000010111", "000000011100", "000000011101", "000000011110", "000000011111"
		};

		// pass, horizontal, vertical -3 to 3
		private static readonly string[] ModeTable = {
			"0001", "001", "0000010", "000010", "010", "1", "011", "000011", "0000011"
		};

		public static readonly int[] WhiteCodes = new int[104], WhiteLengths = new int[104];
		public static readonly int[] BlackCodes = new int[104], BlackLengths = new int[104];
		public static readonly int[] ModeCodes = new int[9], ModeLengths = new int[9];

		/// <summary>
		/// Indexed by the next LookupBits (ModeLookupBits) bits of the data: (index &lt;&lt; 4) |
		/// code length, EolEntry for an end-of-line code, or -1 where no code starts.
		/// </summary>
		public static readonly int[] WhiteLookup = new int[1 << LookupBits];
		public static readonly int[] BlackLookup = new int[1 << LookupBits];
		public static readonly int[] ModeLookup = new int[1 << ModeLookupBits];

		static CcittCodes()
		{
			Fill(WhiteTable, ExtendedTable, WhiteCodes, WhiteLengths, WhiteLookup, LookupBits);
			Fill(BlackTable, ExtendedTable, BlackCodes, BlackLengths, BlackLookup, LookupBits);
			Fill(ModeTable, new string[0], ModeCodes, ModeLengths, ModeLookup, ModeLookupBits);
			for (int i = EolCode << (LookupBits - EolLength); i < (EolCode + 1) << (LookupBits - EolLength); i++)
			{
				WhiteLookup[i] = EolEntry;
				BlackLookup[i] = EolEntry;
			}
		}

		private static void Fill(string[] table, string[] extended, int[] codes, int[] lengths, int[] lookup, int bits)
		{
			for (int i = 0; i < lookup.Length; i++)
				lookup[i] = -1;
			for (int index = 0; index < table.Length + extended.Length; index++)
			{
				string text = index < table.Length ? table[index] : extended[index - table.Length];
				int code = 0;
				foreach (char bit in text)
					code = (code << 1) | (bit - '0');
				codes[index] = code;
				lengths[index] = text.Length;
				int shift = bits - text.Length;
				for (int entry = code << shift; entry < (code + 1) << shift; entry++)
					lookup[entry] = (index << 4) | text.Length;
			}
		}

		/// <summary>
		/// The index of the code for a run: the terminating code below 64, otherwise the make-up
		/// code of the multiple of 64 (run must then be one, at most 2560).
		/// </summary>
		public static int ToIndex(int run)
		{
			return run < 64 ? run : 63 + run / 64;
		}

		/// <summary>
		/// The run that the code at an index stands for.
		/// </summary>
		public static int ToRun(int index)
		{
			return index < 64 ? index : (index - 63) * 64;
		}

		/// <summary>
		/// A byte with its bit order turned round, for data filled least significant bit first.
		/// </summary>
		public static int Reverse(int value)
		{
			int result = 0;
			for (int bit = 0; bit < 8; bit++)
				result |= ((value >> bit) & 1) << (7 - bit);
			return result;
		}
	}
}
