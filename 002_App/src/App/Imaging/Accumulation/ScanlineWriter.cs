/*
 * Adds no behaviour of its own; all its work is inherited from ShortRowAccumulator.
 */
namespace App.Imaging.Accumulation {
    using ImageGear.Core;

    internal class ScanlineWriter : ScanlineBuffers.ShortRowAccumulator {
        public ScanlineWriter(ScanlineBuffers.KernelRowProcessor processor) : base(processor) {
        }
    }
}
