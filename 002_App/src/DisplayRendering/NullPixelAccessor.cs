using ToolkitModules;

namespace DisplayRendering
{
	/// <summary>
	/// The accessor of 1-bit images kept as run-length rows, which have no interleaved channel
	/// to reach: reads give 0 and writes are dropped.
	/// </summary>
	internal sealed class NullPixelAccessor : PixelBuffer
	{
		public NullPixelAccessor()
			: base(1)
		{
		}

		public override void LoadFrom(object data, int offset, int count)
		{
		}

		public override void Initialize()
		{
		}

		public override uint[] GetPixels()
		{
			return Pixel;
		}

		public override uint[] ReadPixels(int count)
		{
			return Pixel;
		}

		public override void Release()
		{
		}

		public override void WritePixels(uint[] pixels)
		{
		}
	}
}
