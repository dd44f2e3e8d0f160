namespace ႳႳႳ
{
	/// <summary>
	/// A surface marks are drawn on.
	/// </summary>
	internal abstract class DrawTarget
	{
	}
}
