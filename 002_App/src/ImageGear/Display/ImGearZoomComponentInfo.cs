/*
 * Holds a zoom value together with a flag that marks it as fixed.
 */
namespace ImageGear.Display
{
	public struct ImGearZoomComponentInfo
	{
		public bool														Fixed;
		public double													Value;
	}
}
