/*
 * A plain value record of font settings, with the italic and weight values held as ints and the
 * name held as characters.
 */
using ImageGear.Formats;
using ImageGear.Vector;

namespace App.Plotting
{
    internal struct FontInfo
    {
        public int nID;

        public float height;

        public float width;

        public int bItalic;

        public int bWeight;

        public float angle;

        public float slant;

        public char[] szName;
    }
}
