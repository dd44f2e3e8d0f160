using System;

namespace ImageGear.Vector
{
    /// <summary>
    /// Color description with operation flags.
    /// </summary>
    public struct ImGearVectorColorEx
    {
        public ImGearVectorColor m_color;    //!< Color.
        public int               m_flags;    //!< Flags
    }

}
