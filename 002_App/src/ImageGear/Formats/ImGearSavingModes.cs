namespace ImageGear.Formats
{
	/// <summary>
	/// How a page is written to a stream that may already hold pages. OVERWRITE is zero.
	/// </summary>
	public enum ImGearSavingModes
	{
		OVERWRITE						= 0,
		APPEND							= 1,
		INSERT							= 2,
		REPLACE							= 3
	}
}
