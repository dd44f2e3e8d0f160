/*
 * Declares an ellipse shape given by two settable corner points.
 */
namespace ImageGear.Core
{
	public interface IImGearEllipse: IImGearShape
	{
		ImGearPoint LeftTop {get; set;}
		ImGearPoint RightBottom {get; set;}
	}
}
