namespace CodecModel
{
	/// <summary>
	/// The options of one load or save through a format filter: each format derives its own from
	/// this one and fills it from its parameters.
	/// </summary>
	internal abstract class LoadOptions
	{
	}
}
