/*
 * Defines one concrete vector format on top of the shared base. The base constructor registers the
 * control parameters first, and then this constructor fills the identity fields. Signature checks
 * run native detection over the file's first 256 bytes while holding the base's shared lock, and
 * saving hands the export to a native writer.
 */
using App.Strings;
using ImageGear.Formats;
using System;
using System.Threading;
using FormatCapabilities;
using ToolkitModules;

namespace App.Plotting
{
    internal class DxfFormat : FormatLocks
    {
        public DxfFormat()
        {
            this.InitFormat();
        }

        private void InitFormat()
        {
            this.m_ID = ImGearFormats.VECT;
            this.m_Name = LineNames.GetString(1539843565);
            this.m_FullName = LineNames.GetString(1539843564);
            this.m_DefaultExtension = LineNames.GetString(1539843575);
            this.m_MIMEType = LineNames.GetString(1539843562);
        }

        public override bool IsSignatureValid(FileHandle reader)
        {
            object lockObj;
            bool result;
            Monitor.Enter(lockObj = FormatLocks.m_LockObject);
            try
            {
                result = this.DetectCore(reader);
            }
            finally
            {
                Monitor.Exit(lockObj);
            }
            return result;
        }

        private bool DetectCore(FileHandle reader)
        {
            byte[] header = new byte[256];
            // Bytes past the end of a shorter file stay zero in the buffer. The reader is rewound
            // afterwards so that later loading starts at offset 0.
            reader.Read(header, 0, 256);
            bool result = CadNative.DxfDetect(IntPtr.Zero, header, 256U) != 0;
            reader.Seek(0L, StreamPosition.BEGIN);
            return result;
        }

        internal override int ExportToBuffer(nint drawing, ref nint buffer, ref int size, string version)
        {
            return CadNative.WriteDotnet(drawing, ref buffer, ref size, version, 1);
        }
    }
}
