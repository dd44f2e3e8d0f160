/*
 * Declares the callback signature that hands an ImGearWarning to a receiver and returns nothing.
 */
namespace ImageGear.Core
{
	public delegate void ImGearAddWarning(ImGearWarning warning);
}
