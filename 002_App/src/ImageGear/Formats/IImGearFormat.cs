namespace ImageGear.Formats
{
	/// <summary>
	/// A file format that an add-on creates for the toolkit to read and write: what the vector
	/// format classes hand back from their Create methods.
	/// </summary>
	public interface IImGearFormat
	{
	}
}
