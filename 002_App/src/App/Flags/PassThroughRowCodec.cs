using System;

using ImageGear.Core;

namespace App.Flags {
	/// <summary>
	/// Row codec for rows that already have the storage kind and depths wanted: the attached row
	/// is used as it is, so decoding and encoding leave it unchanged.
	/// </summary>
	internal sealed class PassThroughRowCodec : App.Imaging.Buffers.RowCodec {
		private ImGearArrayRef row;

		public PassThroughRowCodec() {
		}

		public override ImGearArrayRef ArrayRef {
			get {
				return row;
			}
		}

		public override void Attach(ImGearArrayRef array, int length) {
			row = array;
		}

		public override void Encode() {
		}

		public override void Decode() {
		}
	}
}
