using System;

namespace PageLoading
{
	/// <summary>
	/// What a filter reads with a page besides its pixels.
	/// </summary>
	[Flags]
	internal enum PageParameters
	{
		READ_METADATA = 1
	}
}
