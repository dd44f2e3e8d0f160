/*
 * Declares a rounded rectangle shape given by two corner points and an integer Radius.
 */
namespace ImageGear.Core
{
	public interface IImGearRoundedRectangle: IImGearShape
	{
		ImGearPoint LeftTop {get; set;}
		ImGearPoint RightBottom {get; set;}
		int Radius {get; set;}
	}
}
