/*
 * Declares a metadata dictionary record that pairs an integer tag with a settable name.
 */
namespace ImageGear.Core
{
	public interface IImGearMetadataDictRecord
	{
		int Tag						{get; set;}
		string Name				{get; set;}
	}
}
