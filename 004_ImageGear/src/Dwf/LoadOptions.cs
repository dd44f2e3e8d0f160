/*
 * Holds two layouts: a three-float point, and ReadState, which native read calls fill by
 * reference.
 */
using ImageGear.Vector;
using System;
using System.Runtime.InteropServices;

namespace Dwf
{
    internal struct LoadOptions
    {
        public float x;

        public float y;

        public float z;
    }

    internal struct ReadState
    {
        public int Width;

        public int Height;

        public int ColorSpaceID;

        public int Bpp;

        /// <summary>
        /// Callers allocate 1024 bytes to match SizeConst before passing the struct by ref, as
        /// LoadPageCore does.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] Palette;

        public IntPtr pdrwng;

        public IntPtr lpBuffer;
    }
}
