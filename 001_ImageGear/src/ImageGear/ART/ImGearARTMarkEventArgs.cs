using System;
using System.Windows.Forms;
using ImageGear.Core;
namespace ImageGear.ART
{
    /// <summary>
    /// Carries the mark an event is about; the mark is fixed at construction and exposed read-only.
    /// </summary>
    public class ImGearARTMarkEventArgs : EventArgs
    {
        //--------------------------------------------------------------------------------
        // C O N S T R U C T O R
        //
        ImGearARTMark m_mark;

        public ImGearARTMarkEventArgs(ImGearARTMark mark)
        {
            m_mark = mark;
        }
        //--------------------------------------------------------------------------------
        // Public Properties
        //
        public ImGearARTMark Mark
        {
            get { return m_mark; }
        }
    }
}
