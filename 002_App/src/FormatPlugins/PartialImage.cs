namespace FormatPlugins
{
	/// <summary>
	/// What a codec reads for a page's thumbnail, handed from its alternate reader to the page it
	/// makes of it; each codec derives its own.
	/// </summary>
	internal abstract class PartialImage
	{
	}
}
