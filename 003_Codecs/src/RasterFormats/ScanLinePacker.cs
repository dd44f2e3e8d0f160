/*
 * Sets up the run-length decoder for one-plane rows from bit depth, packed row size and pattern
 * length; its plane and finish hooks do nothing.
 */
namespace RasterFormats
{
	internal sealed class ScanLinePacker : RleDecoder
	{
		public ScanLinePacker()
		{
		}

		public ScanLinePacker(int bitDepth, int bytesPerScanLine, int patternLength)
		{
			bitsPerPixel = bitDepth;
			m_BytesPerScanLine = bytesPerScanLine;
			m_PatternLength = patternLength;
		}

		public override void NextPlane()
		{
		}

		public override void FinishDecoding()
		{
		}
	}
}
