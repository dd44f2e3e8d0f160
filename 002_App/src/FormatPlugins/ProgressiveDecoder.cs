namespace FormatPlugins
{
	/// <summary>
	/// A codec's reader that decodes a page in steps; each codec that has one derives its own.
	/// </summary>
	internal abstract class ProgressiveDecoder
	{
	}
}
