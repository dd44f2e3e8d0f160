namespace ImageGear.Formats
{
	/// <summary>
	/// What a detection found out about a stream, handed on to the load that follows it.
	/// </summary>
	public class IGDetectData
	{
	}
}
