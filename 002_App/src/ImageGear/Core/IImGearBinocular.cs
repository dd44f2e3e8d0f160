/*
 * Declares a shape contract defined by two corner points and an integer Distance.
 */
namespace ImageGear.Core
{
	public interface IImGearBinocular: IImGearShape
	{
		ImGearPoint LeftTop {get; set;}
		ImGearPoint RightBottom {get; set;}
		int Distance {get; set;}
	}
}
