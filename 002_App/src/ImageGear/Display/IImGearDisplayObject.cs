/*
 * Declares the reset-to-default and copy-from operations shared by display setting objects.
 */
namespace ImageGear.Display
{
	public interface IImGearDisplayObject
	{
		void InitToDefault();
		void CopyFrom(IImGearDisplayObject value);
	}
}
