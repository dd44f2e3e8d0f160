using ToolkitModules;

namespace App.Psd
{
	/// <summary>
	/// An additional layer information block: signature, 4-byte key, 4-byte length, then the data,
	/// padded to a multiple of 4 bytes. Blocks stand after the layer records (global) and at the end
	/// of each layer record.
	/// </summary>
	internal sealed class PsdTaggedBlock
	{
		public byte[] Key;
		/// <summary>Length of the data, without its padding.</summary>
		public uint dwLen;
		public byte[] lpData;
		/// <summary>Where the data starts in the file.</summary>
		public long m_dataOffest;

		/// <summary>
		/// Reads signature, key and length, leaving the stream at the start of the data.
		/// </summary>
		public void ReadHeader(FileHandle stream, PsdHeader header)
		{
			// The signature (8BIM, or 8B64 for some blocks) is not checked.
			stream.ReadBytes(4);
			Key = stream.ReadBytes(4);
			dwLen = (uint)stream.ReadInt32();
			m_dataOffest = stream.Position;
		}

		/// <summary>
		/// Reads the data into lpData and returns the stream to the start of the data; of data that
		/// runs past the end of the stream, the bytes up to the end are read.
		/// </summary>
		public void ReadData(FileHandle stream)
		{
			stream.Position = m_dataOffest;
			lpData = stream.ReadBytes((int)System.Math.Max(0L, System.Math.Min(dwLen, stream.Length - m_dataOffest)));
			stream.Position = m_dataOffest;
		}

		/// <summary>
		/// The block read whole: the stream is left after its padding.
		/// </summary>
		public void Read(FileHandle stream, PsdHeader header)
		{
			ReadHeader(stream, header);
			ReadData(stream);
			stream.Position = m_dataOffest + GetSize() - 12;
		}

		/// <summary>
		/// The key as text.
		/// </summary>
		public string GetKeyText()
		{
			return Key == null ? null : TextBytes.ByteEncoding.GetString(Key);
		}

		/// <summary>
		/// Bytes of the block without the padding of its data: 12 + dwLen.
		/// </summary>
		public long GetUnpaddedSize()
		{
			return 12L + dwLen;
		}

		/// <summary>
		/// Bytes the block takes in the file, padding included: a 5-byte data gives 12 + 8 = 20.
		/// </summary>
		public int GetSize()
		{
			return 12 + (int)((dwLen + 3u) & ~3u);
		}
	}
}
