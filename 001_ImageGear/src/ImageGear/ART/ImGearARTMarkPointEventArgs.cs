using System;
using System.Windows.Forms;
using System.Drawing;
using ImageGear.Core;
namespace ImageGear.ART
{
    /// <summary>
    /// Carries both the point and the mark it belongs to; internal construction means only this
    /// assembly can raise these events.
    /// </summary>
    public class ImGearARTMarkPointEventArgs : EventArgs
    {
        //--------------------------------------------------------------------------------
        // C O N S T R U C T O R
        //
        ImGearPoint m_point;
        ImGearARTMark m_mark;

        /// <summary>
        /// Internal constructor to satisfy compiler warnings insisting this class have
        /// a public constructor, and to allow it to have internal fields.
        /// </summary>
        internal ImGearARTMarkPointEventArgs
            (ImGearPoint point, ImGearARTMark mark)
        {
            // Both values are stored as given; neither is checked for null here.
            m_point = point; m_mark = mark;
        }
        //--------------------------------------------------------------------------------
        // Public Properties
        //
        public ImGearARTMark Mark
        {
            get { return m_mark; }
        }

        public ImGearPoint Point
        {
            get { return m_point; }
        }
    }
}
