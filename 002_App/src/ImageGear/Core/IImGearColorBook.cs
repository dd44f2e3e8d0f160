/*
 * Declares a read-only view of a color book. It exposes the vendor id, the file and text labels,
 * the color count and paging values, the color space and the array of colors.
 */
namespace ImageGear.Core
{
	public interface IImGearColorBook
	{
		ImGearSpotColorVendorID VendorID 						{get;}
		string FileName 														{get;}
		string Title 																{get;}
		string Prefix																{get;}
		string Postfix 															{get;}
		string Description 													{get;}
		int NumberOfColors 													{get;}
		int ColorsPerPage 													{get;}
		int KeyColorPage 														{get;}
		ImGearColorSpaceIDs ColorType								{get;}
		ImGearColorBookColor[] Colors 							{get;}
	}
}
