/*
 * Describes the DWG format to the filter framework. The constructor fills in the ID, names,
 * extension and MIME type. A signature check passes the first 256 bytes of the stream to a native
 * detector while holding m_LockObject, and export hands its arguments straight to a native writer.
 */
using System;
using ImageGear.Formats;
using App.Strings;
using ToolkitModules;
using FormatCapabilities;

namespace App.Plotting
{
  internal class DwgFormat : FormatLocks
  {
    public DwgFormat()
    {
      InitializeInfoFields();
    }

    private void InitializeInfoFields()
    {
      m_ID = ImGearFormats.DWG;
      m_Name = LineNames.GetString(1539843564);
      m_FullName = LineNames.GetString(1539843567);
      m_DefaultExtension = LineNames.GetString(1539843574);
      m_MIMEType = LineNames.GetString(1539843565);
    }

    public override bool IsSignatureValid(FileHandle stream)
    {
      lock (m_LockObject)
      {
        return IsDwgCode(stream);
      }
    }

    private bool IsDwgCode(FileHandle stream)
    {
      byte[] buffDwg = new byte[256];
      stream.Read(buffDwg, 0, 256);

      bool returnValue = CadNative.DwgDetect(System.IntPtr.Zero, buffDwg, 256u) != 0; // 0 - false otherwise true
      // Rewinds to the start whatever the detector decided, so a later loader reads the file from
      // byte 0.
      stream.Seek(0L, StreamPosition.BEGIN);

      return returnValue;
    }

    internal override int ExportToBuffer(System.IntPtr theStreamSource, ref System.IntPtr buffer, ref int bufferLength, string additionalInfo)
    {
      return CadNative.WriteDotnet(theStreamSource, ref buffer, ref bufferLength, additionalInfo, 0);
    }
  }
}
