/*
 * Declares a subclass of Int32PixelBuffer that adds no behavior. Also declares MetadataTag, a
 * value that pairs a metadata format with a tag enum and an optional name.
 */
using System;
using ImageGear.Core;
using ImageGear.Formats;



namespace App.Imaging.Accumulation
{
    internal class Int32PixelBufferView : Int32PixelBuffer
    {
        //===================================
        public Int32PixelBufferView(ScanlineBuffers.KernelRowProcessor opt)
            : base(opt)
        {
        }
    }

    internal struct MetadataTag
    {
        public ImGearMetadataFormats Format;
        public Enum Tag;
        public string Name;

        /// <summary>
        /// Name is left null when only the format and the tag are given.
        /// </summary>
        public MetadataTag(ImGearMetadataFormats format, Enum tag)
        {
            Format = format;
            Tag = tag;
            Name = null;
        }

        public MetadataTag(ImGearMetadataFormats format, Enum tag, String name)
        {
            Format = format;
            Tag = tag;
            Name = name;
        }
    }
}
