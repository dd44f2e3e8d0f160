/*
 * Writes a constant byte into one channel of each pixel in a run, leaving the other bytes of every
 * pixel as they were.
 */
using ImageGear.Core;

namespace App.Compositing.Kernels {
	internal class ConstantFiller : ConstantKernel {
		public ConstantFiller(int size, int index, uint value) 
            : base(size, index, value) {
		}

        public override void ConvertToSource(ImGearArrayRef target, int count) {
            byte[] data;
            int index;
            
            data = (byte[])target.Content;
            index = target.Offset+this.destinationAlphaIndex_;

            // A count of zero writes nothing. Each pass steps one whole destination pixel, and
            // only the low byte of the constant is stored.
            for (; count != 0; --count, 
                            index += this.destinationPixelSize_) {
                data[index] = (byte)(this.constantValue_);
            }
        }
	}
}
