/*
 * Checks that an image source keeps its values in a byte, short or int store, and passes the
 * outcome to Checks.Require with a decoded message.
 */
using ImageTransforms;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using ImageScaling;
using StringDecoding;

namespace App.Flags
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506", Justification = "MED: This type is too coupled with other types")]
	internal sealed class SourceValidator
	{
		#region private fields
		
		/// <summary>
		/// The allowed value store kinds; Validate accepts a source only if its ValueStore equals
		/// one of these three.
		/// </summary>
		private static readonly RasterHelper.ValueStoreKind[] supportedKinds = 
			new RasterHelper.ValueStoreKind[]
			{
				RasterHelper.ValueStoreKind.BYTE, 
				RasterHelper.ValueStoreKind.SHORT, 
				RasterHelper.ValueStoreKind.INT
			};
		#endregion private fields

		#region public static methods

		[SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "MED: This method is too complex")]
		[SuppressMessage("Microsoft.Performance", "CA1804", Justification = "MED: This method is too complex")]
		public static void Validate( [SuppressMessage("Microsoft.Design", "CA1030", Justification = "MED: Arg is from another class")] ColorConverter.ImageSource source)
		{
			#region preconditions
			
			bool isDesiredFormat = false;
			// The linear scan stops at the first match, and an unmatched kind leaves
			// isDesiredFormat false.
			foreach(RasterHelper.ValueStoreKind new_type in SourceValidator.supportedKinds)
			{
				if(new_type == source.ValueStore)
				{
					isDesiredFormat = true;
					break;
				}
			}

			// The message comes from StringDecoder2 using a numeric key and is built before
			// Require runs, even when the check passes.
			ImageScaling.Checks.Require(isDesiredFormat, StringDecoding.StringDecoder2.DecodeString(0x1D626206));
			#endregion preconditions
		}
		#endregion public static methods
	}
}
