/*
 * Defines whether mask color marks the selected area (0) or the masked area (1).
 */
namespace ImageGear.Core
{
	public enum ImGearMaskChannelModes 
	{
		ColorIndicatesSelectedArea = 0x00000000,
		ColorIndicatesMaskedArea = 0x00000001
	}
}
