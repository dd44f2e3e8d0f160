using System;
using ImageGear.Core;

namespace ImageScaling
{
	/// <summary>
	/// Internal consistency checks; a failed check throws INTERNAL_FAILURE with its message.
	/// </summary>
	internal sealed class Checks
	{
		private Checks()
		{
		}

		/// <summary>
		/// Throws when condition is false.
		/// </summary>
		public static void Require(bool condition, string message)
		{
			if (!condition)
				Fail(null, message);
		}

		/// <summary>
		/// Throws for a state that must not be reached; source names the object that reached it,
		/// when there is one.
		/// </summary>
		public static void Fail(object source, string message)
		{
			if (source != null)
				ImGearException.ThrowError(ImGearErrorCodes.INTERNAL_FAILURE, message, source.GetType().Name);
			ImGearException.ThrowError(ImGearErrorCodes.INTERNAL_FAILURE, message);
		}
	}
}
