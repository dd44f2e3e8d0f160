/*
 * Declares an orientation value that raises change notifications and can be rotated, flipped or
 * reset to its default.
 */
using System.ComponentModel;

namespace ImageGear.Core
{
	public interface IImGearOrientation : INotifyPropertyChanged
	{
		ImGearOrientationModes Value 		{get; set;}

		void Rotate(ImGearRotationValues rotationValue);
		void Flip(ImGearFlipModes flipMode);
		void SetToDefault();
	}
}
