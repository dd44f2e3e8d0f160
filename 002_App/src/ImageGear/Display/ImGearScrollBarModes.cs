/*
 * Defines scroll-bar modes as distinct bits: auto is 0x80, enable is 0x01 and disable is 0x02.
 */
namespace ImageGear.Display
{
	public enum ImGearScrollBarModes
	{
		SCROLLBAR_AUTO					= 	0x0080,	
		SCROLLBAR_ENABLE				= 	0x0001,	
		SCROLLBAR_DISABLE				=	0x0002	
	} 
}
