namespace ImageGear.Core
{
	/// <summary>
	/// A geometric shape: the common base of the rectangle, ellipse and other shape interfaces.
	/// </summary>
	public interface IImGearShape
	{
	}
}
