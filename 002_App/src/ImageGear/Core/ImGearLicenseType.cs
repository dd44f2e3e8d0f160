/*
 * Defines license kinds with values 1 to 3. The Obsolete attribute makes the compiler warn on code
 * that references the type.
 */
using System;

namespace ImageGear.Core
{
	[Obsolete("ImGearLicenseType is internal enumeration which will be removed from the public API in a future release.")]
	public enum ImGearLicenseType
	{
		EVALUATION		=	0x0001,
		DEVELOPMENT		= 0x0002,
		DEPLOYMENT		=	0x0003
	}
}
