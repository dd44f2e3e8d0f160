namespace ToolkitModules
{
	/// <summary>
	/// The base of the coders that compress the bytes of a row on their way into a stream.
	/// </summary>
	internal abstract class CompressionEncoder
	{
		/// <summary>
		/// Compresses count bytes of data from offset into the stream. A coder may hold back the
		/// end of its input until the next call continues it.
		/// </summary>
		public abstract void Encode(FileHandle stream, byte[] data, int offset, int count);
	}
}
