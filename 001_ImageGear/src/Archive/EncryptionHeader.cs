/*
 * Reads and writes a fixed-layout encryption header: a method Int32, four reserved Int32 values
 * and a 32-byte password stored with every byte inverted (XOR 0xFF). Read fills a new instance
 * from the stream and undoes the inversion. WriteHeader, also reached through Save, writes the
 * same layout, inverting the password on the way out so that the value kept in memory stays plain.
 */
using System;
using PageCoordinates;
using ToolkitModules;

namespace Archive
{
    internal class EncryptionHeader : ArchiveData
    {
        public const int SizeReserved = 4;
        public const int SizePassword = 32;

        public int lMethod;
        public int[] lReserved;
        public byte[] szPassword;

        public EncryptionHeader()
        {
            lReserved = new int[SizeReserved];
            szPassword = new byte[SizePassword];
        }

        public static EncryptionHeader Read(FileHandle reader, uint size)
        {
            var header = new EncryptionHeader();
            header.lMethod = reader.ReadInt32();
            for (var index = 0; index < SizeReserved; index++)
            {
                header.lReserved[index] = reader.ReadInt32();
            }

            reader.ReadFully(header.szPassword, 0, SizePassword);
            for (var index = 0; index < SizePassword; index++)
            {
                header.szPassword[index] ^= 0xFF;
            }

            return header;
        }

        public static void WriteHeader(EncryptionHeader header, FileHandle writer)
        {
            writer.WriteInt32(header.lMethod);
            for (var index = 0; index < SizeReserved; index++)
            {
                writer.WriteInt32(header.lReserved[index]);
            }

            // Inverting a clone leaves szPassword unchanged, so saving the same header more than
            // once produces identical bytes.
            var password = (byte[])header.szPassword.Clone();
            var position = 0;
            while (position < Math.Min(SizePassword, password.Length))
            {
                password[position] ^= 0xFF;
                position++;
            }

            writer.WriteBytes(password);
            // A 20-byte password gets 12 bytes of 0xFF here, which Read inverts back to zero
            // bytes.
            for (; position < SizePassword; position++)
            {
                writer.WriteByte(0xFF);
            }
        }

        public override void Save(FileHandle writer)
        {
            WriteHeader(this, writer);
        }
    }
}
