/*
 * Defines eight orientation modes numbered 1 to 8. No member has the value 0, so a
 * default-initialized field holds no named mode.
 */
namespace ImageGear.Core
{
	public enum ImGearOrientationModes
	{
		TOP_LEFT							=		1,
		TOP_RIGHT							=		2,
		BOTTOM_RIGHT						=		3,
		BOTTOM_LEFT							=		4,
		LEFT_TOP							=		5,
		RIGHT_TOP							=		6,
		RIGHT_BOTTOM						=		7,
		LEFT_BOTTOM							=		8
	}
}
