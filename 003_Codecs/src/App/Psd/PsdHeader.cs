using ToolkitModules;

namespace App.Psd
{
	/// <summary>
	/// The 26-byte file header of a PSD (version 1) or PSB (version 2) file, all fields big-endian.
	/// </summary>
	internal sealed class PsdHeader
	{
		public byte[] aSignature = new byte[4];
		public ushort wVersion;
		public byte[] aReserved = new byte[6];
		public ushort wChannels;
		public uint dwRows;
		public uint dwColumns;
		public ushort wDepth;
		public ushort wMode;

		/// <summary>
		/// Reads the header at the stream's position, in the stream's byte order.
		/// </summary>
		public void Read(FileHandle stream)
		{
			aSignature = stream.ReadBytes(4);
			wVersion = (ushort)stream.ReadInt16();
			aReserved = stream.ReadBytes(6);
			wChannels = (ushort)stream.ReadInt16();
			dwRows = (uint)stream.ReadInt32();
			dwColumns = (uint)stream.ReadInt32();
			wDepth = (ushort)stream.ReadInt16();
			wMode = (ushort)stream.ReadInt16();
		}
	}
}
