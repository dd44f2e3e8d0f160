namespace ImageGear.Processing
{
	/// <summary>
	/// How the pixels of two pages are combined when they are merged.
	/// </summary>
	public enum ImGearMergeModes
	{
		OVER,
		ADD,
		SUB,
		MULT,
		DIVIDE,
		AND,
		OR,
		XOR,
		NOT,
		ADD_SIGN_CENTERED
	}
}
