namespace ImageGear.Formats
{
	/// <summary>
	/// The type in which a metadata leaf's value is stored in its file.
	/// </summary>
	public enum ImGearNativeDataTypes
	{
		INT8S = 1,
		BYTE = 2,
		WORD = 3,
		NDT_INT16 = 4,
		ImGearNTULong = 5,
		INT32 = 6,
		/// <summary>
		/// A 32-bit value stored most significant byte first.
		/// </summary>
		DT_BE_LONG = 7,
		NDT_AsciiString = 8,
		/// <summary>
		/// One character.
		/// </summary>
		S = 9,
		/// <summary>
		/// Free text kept as the bytes read.
		/// </summary>
		X = 10,
		FLOAT64 = 12,
		BYTE_ARRAY_INDIRECT = 13
	}
}
