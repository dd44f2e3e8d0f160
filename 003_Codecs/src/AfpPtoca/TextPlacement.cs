/*
 * Groups text placement values as public fields, with no logic or validation.
 */
using System;

namespace AfpPtoca
{
    internal struct TextPlacement
    {
        public byte XPBase;
        public byte YPBase;
        public UInt16 XPUnitVl;
        public UInt16 YPUnitVl;
        public UInt32 XpExtent;
        public UInt32 YpExtent;
        /// <summary>
        /// Unlike the other fields, this one is signed.
        /// </summary>
        public Int16 TextFlags;
    }
}
