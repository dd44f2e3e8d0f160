namespace ToolkitModules
{
	/// <summary>
	/// The base of the coders that expand the compressed bytes of a stream into rows.
	/// </summary>
	internal abstract class CompressionDecoder
	{
		/// <summary>
		/// Reads from the stream until count bytes are expanded into buffer from offset. A run
		/// that goes past count is kept and given first by the next call.
		/// </summary>
		public abstract void Decode(FileHandle stream, byte[] buffer, int offset, int count);
	}
}
