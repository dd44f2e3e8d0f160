using System.IO;
using ToolkitModules;

namespace PageCoordinates
{
	/// <summary>
	/// The data of a named block of the binary annotation format.
	/// </summary>
	internal abstract class ArchiveData
	{
		public abstract void Save(FileHandle writer);

		/// <summary>
		/// The bytes Save writes.
		/// </summary>
		public virtual byte[] ToBytes()
		{
			MemoryStream stream = new MemoryStream();
			using (FileHandle writer = FileHandle.Wrap(stream))
			{
				Save(writer);
				writer.Flush();
			}
			return stream.ToArray();
		}
	}
}
