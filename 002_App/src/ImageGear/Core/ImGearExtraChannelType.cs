/*
 * Defines extra-channel kinds as unknown, mask or spot, with explicit values 0, 1 and 2.
 */
namespace ImageGear.Core
{
	public enum ImGearExtraChannelType
	{
		Unknown = 0x0000,
		Mask = 0x0001,
		Spot = 0x0002
	}
}
