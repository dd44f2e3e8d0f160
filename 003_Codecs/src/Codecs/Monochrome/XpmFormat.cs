using System;
using System.Collections;
using ImageGear.Core;
using ImageGear.Formats;
using EncodedStrings;
using FormatCapabilities;
using ToolkitModules;
using CodecModel;
using PageWriting;
using CodecColorSpaces;
using TextBytes;

namespace Codecs.Monochrome
{
    /// <summary>
    /// Every parsing helper is static and stateless. The per-image data travels in an
    /// XpmImageState, which flows from CreateReader through ReadPage and FillPage, and from
    /// WriteHeader to WritePixels.
    /// </summary>
    internal sealed class XpmFormat : App.Imaging.Resampling.RasterCodec
    {
        /// <summary>
        /// Only fills in the format identity; InitializeExtras has no body.
        /// </summary>
        public XpmFormat()
        {
            InitializeFormatInfo();
            InitializeExtras();
        }

        /// <summary>
        /// CR then LF. ReadLine stops at either byte, and every line the writer emits ends with
        /// both bytes.
        /// </summary>
        protected static readonly byte[] EOLN = new byte[2] { 13, 10 };

        /// <summary>
        /// GetColorKind returns the position of a match in this array as an XpmColorKind, so the
        /// order must stay aligned with that enum: 0 MONO, 1 COLOR, 2 GRAY4, 3 GRAY, 4 SYMBOLIC.
        /// Keys are compared against the lowercased token, so an entry that holds uppercase letters
        /// can never match.
        /// </summary>
        protected static string[] ColorKeys = new string[] { StringTableFirst.GetString(1263514851), EncodedStrings.StringTableFirst.GetString(1263514852), StringDecoderA.DecodeString(1263514849), StringTableFirst.GetString(1263514855), StringDecoderC.DecodeString(1263514850) };

        /// <summary>
        /// Maps names to RGB in both directions. ParseColorEntry takes the first record whose name
        /// has the same length and matches case-insensitively. WriteHeader takes the first record
        /// with exactly the same red, green and blue values. Some triples occur more than once, for
        /// example 0,0,0 and 84,84,84, so for them the record order decides which name gets
        /// written.
        /// </summary>
        public static XpmRgbRecord[] XPM_RGBRecords = new XpmRgbRecord[]
        {
            new XpmRgbRecord(StringTableFirst.GetString(1263514855), 240, 248, 255),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514849), 250, 235, 215),
            new XpmRgbRecord(StringTableThird.GetString(1263514863), 50, 191, 193),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514875), 240, 255, 255),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514848), 245, 245, 220),
            new XpmRgbRecord(StringTableFirst.GetString(1263514854), 255, 228, 196),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514849), 0, 0, 0),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514874), 255, 235, 205),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514855), 0, 0, 255),
            new XpmRgbRecord(StringTableFirst.GetString(1263514854), 138, 43, 226),
            new XpmRgbRecord(StringTableThird.GetString(1263514862), 165, 42, 42),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514854), 222, 184, 135),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514848), 95, 146, 158),
            new XpmRgbRecord(StringTableSecond.GetString(1263514861), 127, 255, 0),
            new XpmRgbRecord(StringTableThird.GetString(1263514861), 210, 105, 30),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514853), 255, 114, 86),
            new XpmRgbRecord(StringTableFirst.GetString(1263514860), 34, 34, 152),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514848), 255, 248, 220),
            new XpmRgbRecord(StringTableSecond.GetString(1263514860), 0, 255, 255),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514852), 184, 134, 11),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514855), 0, 86, 45),
            new XpmRgbRecord(StringTableSecond.GetString(1263514851), 189, 183, 107),
            new XpmRgbRecord(StringTableFirst.GetString(1263514853), 85, 86, 47),
            new XpmRgbRecord(StringTableFirst.GetString(1263514852), 255, 140, 0),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514854), 139, 32, 139),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514873), 233, 150, 122),
            new XpmRgbRecord(StringTableFirst.GetString(1263514853), 143, 188, 143),
            new XpmRgbRecord(StringTableThird.GetString(1263514860), 56, 75, 102),
            new XpmRgbRecord(StringTableThird.GetString(1263514851), 47, 79, 79),
            new XpmRgbRecord(StringTableThird.GetString(1263514850), 0, 166, 166),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514872), 148, 0, 211),
            new XpmRgbRecord(StringTableThird.GetString(1263514849), 255, 20, 147),
            new XpmRgbRecord(StringTableFirst.GetString(1263514851), 0, 191, 255),
            new XpmRgbRecord(StringTableFirst.GetString(1263514852), 84, 84, 84),
            new XpmRgbRecord(StringTableFirst.GetString(1263514875), 30, 144, 255),
            new XpmRgbRecord(StringTableFirst.GetString(1263514850), 142, 35, 35),
            new XpmRgbRecord(StringTableThird.GetString(1263514848), 255, 250, 240),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514853), 80, 159, 105),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514855), 220, 220, 220),
            new XpmRgbRecord(StringTableFirst.GetString(1263514874), 248, 248, 255),
            new XpmRgbRecord(StringTableThird.GetString(1263514855), 218, 170, 0),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514879), 239, 223, 132),
            new XpmRgbRecord(StringTableFirst.GetString(1263514875), 126, 126, 126),
            new XpmRgbRecord(StringTableFirst.GetString(1263514874), 0, 0, 0),
            new XpmRgbRecord(StringTableFirst.GetString(1263514873), 3, 3, 3),
            new XpmRgbRecord(StringTableSecond.GetString(1263514850), 26, 26, 26),
            new XpmRgbRecord(StringTableSecond.GetString(1263514849), 255, 255, 255),
            new XpmRgbRecord(StringTableFirst.GetString(1263514849), 28, 28, 28),
            new XpmRgbRecord(StringTableFirst.GetString(1263514848), 31, 31, 31),
            new XpmRgbRecord(StringTableFirst.GetString(1263514855), 33, 33, 33),
            new XpmRgbRecord(StringTableFirst.GetString(1263514854), 36, 36, 36),
            new XpmRgbRecord(StringTableFirst.GetString(1263514853), 38, 38, 38),
            new XpmRgbRecord(StringTableFirst.GetString(1263514852), 41, 41, 41),
            new XpmRgbRecord(StringTableFirst.GetString(1263514875), 43, 43, 43),
            new XpmRgbRecord(StringTableFirst.GetString(1263514874), 46, 46, 46),
            new XpmRgbRecord(StringTableFirst.GetString(1263514873), 48, 48, 48),
            new XpmRgbRecord(StringTableFirst.GetString(1263514872), 5, 5, 5),
            new XpmRgbRecord(StringTableFirst.GetString(1263514873), 51, 51, 51),
            new XpmRgbRecord(StringTableFirst.GetString(1263514872), 54, 54, 54),
            new XpmRgbRecord(StringTableFirst.GetString(1263514879), 56, 56, 56),
            new XpmRgbRecord(StringTableFirst.GetString(1263514878), 59, 59, 59),
            new XpmRgbRecord(StringTableFirst.GetString(1263514877), 61, 61, 61),
            new XpmRgbRecord(StringTableFirst.GetString(1263514876), 64, 64, 64),
            new XpmRgbRecord(StringTableFirst.GetString(1263514867), 66, 66, 66),
            new XpmRgbRecord(StringTableFirst.GetString(1263514866), 69, 69, 69),
            new XpmRgbRecord(StringTableFirst.GetString(1263514865), 71, 71, 71),
            new XpmRgbRecord(StringTableFirst.GetString(1263514864), 74, 74, 74),
            new XpmRgbRecord(StringTableFirst.GetString(1263514871), 8, 8, 8),
            new XpmRgbRecord(StringTableFirst.GetString(1263514872), 77, 77, 77),
            new XpmRgbRecord(StringTableFirst.GetString(1263514879), 79, 79, 79),
            new XpmRgbRecord(StringTableFirst.GetString(1263514878), 82, 82, 82),
            new XpmRgbRecord(StringTableFirst.GetString(1263514877), 84, 84, 84),
            new XpmRgbRecord(StringTableFirst.GetString(1263514876), 87, 87, 87),
            new XpmRgbRecord(StringTableFirst.GetString(1263514867), 89, 89, 89),
            new XpmRgbRecord(StringTableFirst.GetString(1263514866), 92, 92, 92),
            new XpmRgbRecord(StringTableFirst.GetString(1263514865), 94, 94, 94),
            new XpmRgbRecord(StringTableFirst.GetString(1263514864), 97, 97, 97),
            new XpmRgbRecord(StringTableFirst.GetString(1263514871), 99, 99, 99),
            new XpmRgbRecord(StringTableFirst.GetString(1263514870), 10, 10, 10),
            new XpmRgbRecord(StringTableFirst.GetString(1263514869), 102, 102, 102),
            new XpmRgbRecord(StringTableFirst.GetString(1263514868), 105, 105, 105),
            new XpmRgbRecord(StringTableFirst.GetString(1263514827), 107, 107, 107),
            new XpmRgbRecord(StringTableFirst.GetString(1263514826), 110, 110, 110),
            new XpmRgbRecord(StringTableFirst.GetString(1263514825), 112, 112, 112),
            new XpmRgbRecord(StringTableFirst.GetString(1263514824), 115, 115, 115),
            new XpmRgbRecord(StringTableFirst.GetString(1263514831), 117, 117, 117),
            new XpmRgbRecord(StringTableFirst.GetString(1263514830), 120, 120, 120),
            new XpmRgbRecord(StringTableFirst.GetString(1263514829), 122, 122, 122),
            new XpmRgbRecord(StringTableFirst.GetString(1263514828), 125, 125, 125),
            new XpmRgbRecord(StringTableFirst.GetString(1263514819), 13, 13, 13),
            new XpmRgbRecord(StringTableFirst.GetString(1263514818), 127, 127, 127),
            new XpmRgbRecord(StringTableFirst.GetString(1263514817), 130, 130, 130),
            new XpmRgbRecord(StringTableThird.GetString(1263514854), 133, 133, 133),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514852), 135, 135, 135),
            new XpmRgbRecord(StringTableSecond.GetString(1263514848), 138, 138, 138),
            new XpmRgbRecord(StringTableFirst.GetString(1263514879), 140, 140, 140),
            new XpmRgbRecord(StringTableFirst.GetString(1263514850), 143, 143, 143),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514878), 145, 145, 145),
            new XpmRgbRecord(StringTableFirst.GetString(1263514870), 148, 148, 148),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514875), 150, 150, 150),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514854), 15, 15, 15),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514853), 153, 153, 153),
            new XpmRgbRecord(StringTableFirst.GetString(1263514816), 156, 156, 156),
            new XpmRgbRecord(StringTableThird.GetString(1263514853), 158, 158, 158),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514875), 161, 161, 161),
            new XpmRgbRecord(StringTableSecond.GetString(1263514855), 163, 163, 163),
            new XpmRgbRecord(StringTableFirst.GetString(1263514878), 166, 166, 166),
            new XpmRgbRecord(StringTableFirst.GetString(1263514849), 168, 168, 168),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514877), 171, 171, 171),
            new XpmRgbRecord(StringTableFirst.GetString(1263514869), 173, 173, 173),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514874), 176, 176, 176),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514852), 18, 18, 18),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514875), 179, 179, 179),
            new XpmRgbRecord(StringTableFirst.GetString(1263514823), 181, 181, 181),
            new XpmRgbRecord(StringTableThird.GetString(1263514852), 184, 184, 184),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514874), 186, 186, 186),
            new XpmRgbRecord(StringTableSecond.GetString(1263514854), 189, 189, 189),
            new XpmRgbRecord(StringTableFirst.GetString(1263514877), 191, 191, 191),
            new XpmRgbRecord(StringTableFirst.GetString(1263514848), 194, 194, 194),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514876), 196, 196, 196),
            new XpmRgbRecord(StringTableFirst.GetString(1263514868), 199, 199, 199),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514873), 201, 201, 201),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514874), 20, 20, 20),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514873), 204, 204, 204),
            new XpmRgbRecord(StringTableFirst.GetString(1263514822), 207, 207, 207),
            new XpmRgbRecord(StringTableThird.GetString(1263514875), 209, 209, 209),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514873), 212, 212, 212),
            new XpmRgbRecord(StringTableSecond.GetString(1263514853), 214, 214, 214),
            new XpmRgbRecord(StringTableThird.GetString(1263514874), 217, 217, 217),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514872), 219, 219, 219),
            new XpmRgbRecord(StringTableFirst.GetString(1263514827), 222, 222, 222),
            new XpmRgbRecord(StringTableFirst.GetString(1263514855), 224, 224, 224),
            new XpmRgbRecord(StringTableSecond.GetString(1263514852), 227, 227, 227),
            new XpmRgbRecord(StringTableThird.GetString(1263514873), 23, 23, 23),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514872), 229, 229, 229),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514867), 232, 232, 232),
            new XpmRgbRecord(StringTableFirst.GetString(1263514876), 235, 235, 235),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514872), 237, 237, 237),
            new XpmRgbRecord(StringTableFirst.GetString(1263514821), 240, 240, 240),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514879), 242, 242, 242),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514866), 245, 245, 245),
            new XpmRgbRecord(StringTableFirst.GetString(1263514867), 247, 247, 247),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514879), 250, 250, 250),
            new XpmRgbRecord(StringTableFirst.GetString(1263514820), 252, 252, 252),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514878), 0, 255, 0),
            new XpmRgbRecord(StringTableFirst.GetString(1263514866), 173, 255, 47),
            new XpmRgbRecord(StringTableFirst.GetString(1263514854), 240, 255, 240),
            new XpmRgbRecord(StringTableSecond.GetString(1263514875), 255, 105, 180),
            new XpmRgbRecord(StringTableFirst.GetString(1263514865), 107, 57, 57),
            new XpmRgbRecord(StringTableThird.GetString(1263514872), 255, 255, 240),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514879), 179, 179, 126),
            new XpmRgbRecord(StringTableFirst.GetString(1263514843), 230, 230, 250),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514877), 255, 240, 245),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514865), 124, 252, 0),
            new XpmRgbRecord(StringTableThird.GetString(1263514879), 255, 250, 205),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514878), 176, 226, 255),
            new XpmRgbRecord(StringTableFirst.GetString(1263514826), 240, 128, 128),
            new XpmRgbRecord(StringTableFirst.GetString(1263514853), 224, 255, 255),
            new XpmRgbRecord(StringTableSecond.GetString(1263514874), 238, 221, 130),
            new XpmRgbRecord(StringTableThird.GetString(1263514878), 250, 250, 210),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514877), 168, 168, 168),
            new XpmRgbRecord(StringTableFirst.GetString(1263514825), 255, 182, 193),
            new XpmRgbRecord(StringTableFirst.GetString(1263514852), 255, 160, 122),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514864), 32, 178, 170),
            new XpmRgbRecord(StringTableFirst.GetString(1263514824), 135, 206, 250),
            new XpmRgbRecord(StringTableFirst.GetString(1263514875), 132, 112, 255),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514871), 119, 136, 153),
            new XpmRgbRecord(StringTableFirst.GetString(1263514831), 124, 152, 211),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514876), 255, 255, 224),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514870), 0, 175, 20),
            new XpmRgbRecord(StringTableThird.GetString(1263514877), 250, 240, 230),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514876), 255, 0, 255),
            new XpmRgbRecord(StringTableThird.GetString(1263514876), 143, 0, 82),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514869), 0, 147, 143),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514867), 50, 50, 204),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514878), 50, 129, 75),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514868), 209, 193, 102),
            new XpmRgbRecord(StringTableFirst.GetString(1263514830), 189, 82, 189),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514866), 147, 112, 219),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514867), 52, 119, 102),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514827), 106, 106, 141),
            new XpmRgbRecord(StringTableFirst.GetString(1263514842), 35, 142, 35),
            new XpmRgbRecord(StringTableFirst.GetString(1263514864), 0, 210, 210),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514826), 213, 32, 121),
            new XpmRgbRecord(StringTableFirst.GetString(1263514841), 47, 47, 100),
            new XpmRgbRecord(StringTableFirst.GetString(1263514829), 245, 255, 250),
            new XpmRgbRecord(StringTableFirst.GetString(1263514874), 255, 228, 225),
            new XpmRgbRecord(StringTableSecond.GetString(1263514873), 255, 228, 181),
            new XpmRgbRecord(StringTableThird.GetString(1263514867), 255, 222, 173),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514866), 35, 35, 117),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514825), 35, 35, 117),
            new XpmRgbRecord(StringTableSecond.GetString(1263514872), 0, 0, 0),
            new XpmRgbRecord(StringTableSecond.GetString(1263514879), 253, 245, 230),
            new XpmRgbRecord(StringTableThird.GetString(1263514866), 107, 142, 35),
            new XpmRgbRecord(StringTableFirst.GetString(1263514873), 255, 135, 0),
            new XpmRgbRecord(StringTableFirst.GetString(1263514828), 255, 69, 0),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514877), 239, 132, 239),
            new XpmRgbRecord(StringTableFirst.GetString(1263514840), 238, 232, 170),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514865), 115, 222, 120),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514876), 175, 238, 238),
            new XpmRgbRecord(StringTableFirst.GetString(1263514847), 219, 112, 147),
            new XpmRgbRecord(StringTableThird.GetString(1263514865), 255, 239, 213),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514865), 255, 218, 185),
            new XpmRgbRecord(StringTableFirst.GetString(1263514819), 205, 133, 63),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514864), 255, 181, 197),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514824), 197, 72, 155),
            new XpmRgbRecord(StringTableFirst.GetString(1263514818), 176, 224, 230),
            new XpmRgbRecord(StringTableFirst.GetString(1263514872), 160, 32, 240),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514831), 255, 0, 0),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514867), 188, 143, 143),
            new XpmRgbRecord(StringTableFirst.GetString(1263514846), 65, 105, 225),
            new XpmRgbRecord(StringTableFirst.GetString(1263514871), 139, 69, 19),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514871), 233, 150, 122),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514864), 244, 164, 96),
            new XpmRgbRecord(StringTableFirst.GetString(1263514845), 82, 149, 132),
            new XpmRgbRecord(StringTableThird.GetString(1263514864), 255, 245, 238),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514871), 150, 82, 45),
            new XpmRgbRecord(StringTableSecond.GetString(1263514878), 114, 159, 255),
            new XpmRgbRecord(StringTableFirst.GetString(1263514868), 126, 136, 171),
            new XpmRgbRecord(StringTableFirst.GetString(1263514878), 112, 128, 144),
            new XpmRgbRecord(EncodedStrings.StringTableFirst.GetString(1263514830), 255, 250, 250),
            new XpmRgbRecord(StringTableFirst.GetString(1263514826), 65, 172, 65),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514868), 84, 112, 170),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514871), 222, 184, 135),
            new XpmRgbRecord(StringTableFirst.GetString(1263514835), 216, 191, 216),
            new XpmRgbRecord(StringDecoderA.DecodeString(1263514825), 255, 99, 71),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514870), 0, 0, 1),
            new XpmRgbRecord(StringDecoderC.DecodeString(1263514868), 25, 204, 223),
            new XpmRgbRecord(StringTableSecond.GetString(1263514876), 156, 62, 206),
            new XpmRgbRecord(StringTableFirst.GetString(1263514825), 243, 62, 150),
            new XpmRgbRecord(StringTableFirst.GetString(1263514867), 245, 222, 179),
            new XpmRgbRecord(StringTableSecond.GetString(1263514867), 255, 255, 255),
            new XpmRgbRecord(StringTableThird.GetString(1263514868), 245, 245, 245),
            new XpmRgbRecord(StringDecoderB.DecodeString(1263514826), 255, 255, 0),
            new XpmRgbRecord(StringTableThird.GetString(1263514827), 50, 216, 56)
        };

        private void InitializeExtras()
        {
        }

        /// <summary>
        /// The format id 44 set here is also passed to the CANT_SAVE_FORMAT error in WritePage and
        /// to the metadata tree in CreateReader, so these values must change together.
        /// </summary>
        private void InitializeFormatInfo()
        {
            m_ID = (ImGearFormats)44;
            m_Name = EncodedStrings.StringTableFirst.GetString(1263514855);
            m_FullName = StringTableFirst.GetString(1263514861);
            m_DefaultExtension = StringTableFirst.GetString(1263514862);
            m_MIMEType = StringTableSecond.GetString(1263514857);
        }

        /// <summary>
        /// Returns the first data line that is longer than 7 characters and holds a digit after its
        /// first character; shorter lines and lines without digits are skipped. Because it reads
        /// through ReadDataLine, comment blocks are skipped as well.
        /// </summary>
        private static string ReadDimensionLine(FileHandle stream)
        {
            string line = ReadDataLine(stream);
            bool found = false;
            while (!found)
            {
                if (line.Length <= 7)
                {
                    line = ReadDataLine(stream);
                    continue;
                }
                // The scan starts at index 1, so a digit in the first character alone does not
                // qualify. A line such as "16 16 2 1", counts because of the digits after the
                // opening quote. The loop keeps running after the first digit, but that only sets
                // the same flag again.
                for (int i = 1; i < line.Length; i++)
                {
                    if (char.IsDigit(line[i]))
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    line = ReadDataLine(stream);
                }
            }
            return line;
        }

        /// <summary>
        /// Calls ReadLine until it returns a non-empty string, which absorbs the empty strings that
        /// ReadLine produces for the LF of a CR LF pair. Comment blocks are not skipped here,
        /// unlike in ReadDataLine.
        /// </summary>
        private static byte[] ReadNonEmptyLineBytes(FileHandle stream)
        {
            string s;
            do
            {
                s = ReadLine(stream);
            }
            while (s.Length == 0);
            return ByteEncoding.GetBytes(s);
        }

        /// <summary>
        /// Builds the result one character at a time, starting from null. A count of zero therefore
        /// returns null rather than an empty string, which happens in ReadColors when CharsPerPix
        /// is 0. String.CopyTo throws ArgumentOutOfRangeException when start plus count runs past
        /// the source.
        /// </summary>
        private static string CopySubstring(string source, int start, int count)
        {
            char[] array = new char[count];
            source.CopyTo(start, array, 0, count);
            string text = null;
            for (int i = 0; i < count; i++)
            {
                text += array[i];
            }
            return text;
        }

        /// <summary>
        /// If the line contains the opening marker, lines are read until one contains the closing
        /// marker. That line is discarded too, and the line after it is returned. Only one block is
        /// skipped per call, so if the returned line opens another block it comes back unchanged.
        /// When both markers sit on the same line, the inner loop does not run and the next line is
        /// returned.
        /// </summary>
        private static string ReadDataLine(FileHandle stream)
        {
            string text = ReadLine(stream);
            if (text.IndexOf(StringTableSecond.GetString(1263514856)) != -1)
            {
                while (text.IndexOf(StringTableFirst.GetString(1263514860)) == -1)
                {
                    text = ReadLine(stream);
                }
                text = ReadLine(stream);
            }
            return text;
        }

        /// <summary>
        /// Scans byte by byte from the current position until a CR or LF has been consumed, or
        /// until Position reaches Length - 1. It then seeks back to the start, reads the span minus
        /// the terminator length, decodes it, and leaves the stream just after the terminator.
        /// Example "ab\r\n" at offset 0: bytes a, b and CR are consumed, and the result is "ab"
        /// with the stream at offset 3. The next call consumes only the LF and returns an empty
        /// string, which callers skip with their empty or short line checks.
        /// </summary>
        private static string ReadLine(FileHandle stream)
        {
            // Saved so the line can be read again as one block once its end is known.
            long start = stream.Position;
            byte current = 0;
            byte previous = 0;
            while (true)
            {
                // The Position != start test stops the loop from breaking before at least one byte
                // has been read from this line.
                if ((current == EOLN[0] || current == EOLN[1]) && stream.Position != start)
                {
                    break;
                }
                // A separate exit for the end of the stream, so a last line without a terminator
                // still ends the scan.
                if (stream.Position >= stream.Length - 1)
                {
                    break;
                }
                previous = current;
                current = stream.ReadByte();
            }
            // One byte is normally dropped from the span as the terminator; two are dropped when
            // the byte before the terminator was CR.
            int terminatorLength = 1;
            if (previous == EOLN[0])
            {
                terminatorLength = 2;
            }
            long end = stream.Position;
            // The stream is rewound so the line can be read in one call, then moved back to end so
            // the next ReadLine starts after the terminator.
            stream.Seek(start, StreamPosition.BEGIN);
            byte[] array = stream.ReadBytes((int)(end - start) - terminatorLength);
            string text = ByteEncoding.GetString(array.Length, array, 0);
            stream.Seek(end, StreamPosition.BEGIN);
            return text;
        }

        /// <summary>
        /// Combines two hexadecimal digit characters into a byte, high nibble first. It compares
        /// the ASCII codes of 0-9, A-F and a-f. An invalid high digit counts as 0, and an invalid
        /// low digit adds nothing. For example, ('F','0') gives 15 &lt;&lt; 4 = 240, ('a','B')
        /// gives 160 + 11 = 171, and ('8',' ') gives 128, which is how ParseColorEntry scales
        /// single-digit colors.
        /// </summary>
        private static byte HexPairToByte(char high, char low)
        {
            byte b = 0;
            byte b2 = ByteEncoding.GetBytes(high.ToString())[0];
            byte b3 = ByteEncoding.GetBytes(low.ToString())[0];
            if (b2 >= 48 && b2 <= 57)
            {
                b = (byte)(b2 - ByteEncoding.GetBytes('0'.ToString())[0]);
            }
            else if (b2 >= 65 && b2 <= 70)
            {
                b = (byte)(b2 - ByteEncoding.GetBytes('A'.ToString())[0] + 10);
            }
            else if (b2 >= 97 && b2 <= 102)
            {
                b = (byte)(b2 - ByteEncoding.GetBytes('a'.ToString())[0] + 10);
            }
            else
            {
                b = 0;
            }
            // The high nibble moves into bits 4 to 7 before the low nibble is added, so the two
            // additions cannot overlap.
            b <<= 4;
            if (b3 >= 48 && b3 <= 57)
            {
                b += (byte)(b3 - ByteEncoding.GetBytes('0'.ToString())[0]);
            }
            else if (b3 >= 65 && b3 <= 70)
            {
                b = (byte)(b + (byte)(b3 - ByteEncoding.GetBytes('A'.ToString())[0] + 10));
            }
            else if (b3 >= 97 && b3 <= 102)
            {
                b += (byte)(b3 - ByteEncoding.GetBytes('a'.ToString())[0] + 10);
            }
            return b;
        }

        /// <summary>
        /// The returned XpmOptions is the type that CreateWriter casts options to; options of any
        /// other type make that cast throw InvalidCastException.
        /// </summary>
        public override LoadOptions CreateDefaultOptions()
        {
            return new XpmOptions();
        }

        /// <summary>
        /// The format holds a single image, so the count is 1 whatever the stream contains.
        /// </summary>
        public override int GetPageCount(FileHandle stream, LoadOptions options)
        {
            return 1;
        }

        /// <summary>
        /// Offers indexed color-space entries to ColorSpaceBuilder.Build, which chooses the layout
        /// for the page. When requirePalette is set and the chosen writer has no palette, the call
        /// fails with PARAMETER_HAS_INVALID_VALUE. A null writer is returned as is.
        /// </summary>
        public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool requirePalette)
        {
            // Only the type check of the cast matters here; the cast value is discarded.
            _ = (XpmOptions)options;
            ArrayList arrayList = new ArrayList();
            // The eight entries differ only in their second argument, which runs from 1 to 8;
            // WritePixels handles indexed depths 1 through 8.
            arrayList.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 1, 0, null));
            arrayList.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 2, 0, null));
            arrayList.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 3, 0, null));
            arrayList.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 4, 0, null));
            arrayList.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 5, 0, null));
            arrayList.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 6, 0, null));
            arrayList.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 7, 0, null));
            arrayList.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 8, 0, null));
            PageWriter writer = ColorSpaceBuilder.Build(page, arrayList, saveOptions, requirePalette);
            if (requirePalette && writer != null && writer.ColorSpaceAttribs.Palette == null)
            {
                ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, StringDecoderC.DecodeString(1263514863));
            }
            return writer;
        }

        /// <summary>
        /// Left-pads the decimal form of value with '0' up to width. For example, (7, 3) gives
        /// "007". A number already as long as width or longer, such as (123, 2) giving "123", is
        /// returned unchanged.
        /// </summary>
        private string PadNumber(int value, int width)
        {
            string text = Convert.ToString(value);
            int num = width - text.Length;
            while (true)
            {
                if (num > 0)
                {
                    text = '0' + text;
                    num--;
                    continue;
                }
                return text;
            }
        }

        /// <summary>
        /// Writes two fixed lines, then a dimension line (width, height, color count and chars per
        /// pixel), then one line per palette color. It also fills state.nColors, state.CharsPerPix
        /// and state.Palettes, which WritePixels reads afterwards, so the header must be written
        /// first on the same state.
        /// </summary>
        private void WriteHeader(ImGearRasterPage page, FileHandle stream, PageWriter writer, XpmImageState state)
        {
            byte space = 32;
            string openingText = StringTableFirst.GetString(1263514851);
            byte[] opening = ByteEncoding.GetBytes(openingText);
            string closingText = StringTableFirst.GetString(1263514849);
            byte[] closing = ByteEncoding.GetBytes(closingText);
            ImGearRGBQuad[] palette = writer.ColorSpaceAttribs.Palette;
            byte[] bytes = ByteEncoding.GetBytes(StringTableFirst.GetString(1263514850));
            stream.WriteBytes(bytes);
            stream.WriteBytes(EOLN);
            bytes = ByteEncoding.GetBytes(StringDecoderB.DecodeString(1263514851));
            stream.WriteBytes(bytes);
            stream.WriteBytes(EOLN);
            stream.WriteBytes(opening);
            bytes = ByteEncoding.GetDecimalBytes(page.DIB.Width);
            stream.WriteBytes(bytes);
            stream.WriteByte(space);
            bytes = ByteEncoding.GetDecimalBytes(page.DIB.Height);
            stream.WriteBytes(bytes);
            stream.WriteByte(space);
            // The color count comes from the writer's palette. A writer without a palette fails
            // here with NullReferenceException.
            state.nColors = palette.Length;
            bytes = ByteEncoding.GetDecimalBytes(state.nColors);
            stream.WriteBytes(bytes);
            stream.WriteByte(space);
            // Counts how many powers of ten are at most nColors, which gives the number of decimal
            // digits in nColors. Examples: 2 colors gives 1, 10 colors gives 2, and 256 colors
            // gives 3. With 10 colors the highest code, 9, is still written as "09".
            int limit = 1;
            state.CharsPerPix = 0;
            while (state.nColors >= limit)
            {
                state.CharsPerPix++;
                limit *= 10;
            }
            bytes = ByteEncoding.GetDecimalBytes(state.CharsPerPix);
            stream.WriteBytes(bytes);
            bytes = ByteEncoding.GetBytes(EncodedStrings.StringTableFirst.GetString(1263514854));
            stream.WriteBytes(bytes);
            stream.WriteBytes(EOLN);
            // Each color's code is its palette index zero-padded to CharsPerPix. With 16 colors,
            // index 5 is written as "05", so WritePixels can emit a code straight from the pixel
            // index.
            state.Palettes = new XpmColorEntry[state.nColors];
            for (int i = 0; i < palette.Length; i++)
            {
                state.Palettes[i].name = PadNumber(i, state.CharsPerPix);
                // Only for a direct writer whose page has a transparency display color that
                // exactly equals this palette color. The entry then gets a fixed symbolic value
                // instead of a color name, and continue skips the name search.
                if (page.Transparency != null
                    && page.Transparency.DisplayColor != null
                    && writer.IsDirect
                    && page.Transparency.DisplayColor.Red == palette[i].Red
                    && page.Transparency.DisplayColor.Green == palette[i].Green
                    && page.Transparency.DisplayColor.Blue == palette[i].Blue)
                {
                    state.Palettes[i].symbolic = StringDecoderB.DecodeString(1263514850);
                    continue;
                }
                // A linear search for the first record with exactly the same RGB. The record's
                // name is written when one is found.
                int record = 0;
                while (record < XPM_RGBRecords.Length
                    && !(palette[i].Red == XPM_RGBRecords[record].rgb.Red
                        && palette[i].Green == XPM_RGBRecords[record].rgb.Green
                        && palette[i].Blue == XPM_RGBRecords[record].rgb.Blue))
                {
                    record++;
                }
                if (record != XPM_RGBRecords.Length)
                {
                    state.Palettes[i].symbolic = XPM_RGBRecords[record].name;
                }
                else
                {
                    // Without a named match, the value becomes a prefix string followed by two
                    // uppercase hex digits per channel. For example, (18, 52, 171) appends
                    // "1234AB".
                    state.Palettes[i].symbolic = StringDecoderC.DecodeString(1263514862);
                    state.Palettes[i].symbolic += ByteEncoding.GetString(2, ByteToHex(palette[i].Red), 0);
                    state.Palettes[i].symbolic += ByteEncoding.GetString(2, ByteToHex(palette[i].Green), 0);
                    state.Palettes[i].symbolic += ByteEncoding.GetString(2, ByteToHex(palette[i].Blue), 0);
                }
            }
            // Each color line is: opening text, code, space, fixed key text, space, value, closing
            // text, then CR LF.
            for (int i = 0; i < state.Palettes.Length; i++)
            {
                stream.WriteBytes(opening);
                stream.WriteBytes(ByteEncoding.GetBytes(state.Palettes[i].name));
                stream.WriteByte(space);
                stream.WriteBytes(ByteEncoding.GetBytes(StringTableFirst.GetString(1263514849)));
                stream.WriteByte(space);
                stream.WriteBytes(ByteEncoding.GetBytes(state.Palettes[i].symbolic));
                stream.WriteBytes(closing);
                stream.WriteBytes(EOLN);
            }
        }

        /// <summary>
        /// Returns two ASCII bytes, high nibble first, using uppercase A-F (65 is 'A', 48 is '0').
        /// For example, 171 (0xAB) gives 'A','B' and 5 gives '0','5'.
        /// </summary>
        private byte[] ByteToHex(byte value)
        {
            byte[] hex = new byte[2];
            if (value >> 4 >= 10)
            {
                hex[0] = (byte)(65 + (value >> 4) - 10);
            }
            else
            {
                hex[0] = (byte)(48 + (value >> 4));
            }
            if ((value & 15) >= 10)
            {
                hex[1] = (byte)(65 + (value & 15) - 10);
            }
            else
            {
                hex[1] = (byte)(48 + (value & 15));
            }
            return hex;
        }

        /// <summary>
        /// Lowercases both strings with the current culture and compares them with the
        /// culture-sensitive CompareTo. A null argument throws NullReferenceException, which is why
        /// callers test symbolic for null first.
        /// </summary>
        private static bool EqualsIgnoreCase(string first, string second)
        {
            bool result = false;
            string a = first.ToLower();
            string b = second.ToLower();
            if (a.CompareTo(b) == 0)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// For each row, gets the raster from the writer, works out the pixel index of every
        /// column, and writes that index's code from state.Palettes. Each row gets a prefix text,
        /// and its closing text depends on whether it is the last row; a trailer ends the pixel
        /// data. Every index must be below Palettes.Length, which holds when the raster indexes the
        /// writer palette used by WriteHeader.
        /// </summary>
        private void WritePixels(ImGearRasterPage page, FileHandle stream, PageWriter writer, XpmImageState state)
        {
            int width = page.DIB.Width;
            // Sized for 1 bit per pixel, because only 1-bit rows are unpacked into this buffer.
            // For example, a width of 10 gives 4 bytes.
            int stride = GetStride(page.DIB.Width, 1);
            byte[] unpacked = new byte[stride];
            byte[] source = null;
            for (int row = 0; row < page.DIB.Height; row++)
            {
                ImGearArrayRef raster = writer.GetRaster(page.DIB, row, writer);
                // Total bits per pixel, assuming all channels share the first channel's depth. For
                // example, one 4-bit channel gives 4.
                int depth = writer.ChannelDepths.Length * writer.ChannelDepths[0];
                switch (depth)
                {
                    case 1:
                        // 1-bit rows arrive as an int[] run form and are expanded into packed
                        // bytes in unpacked; the deeper depths already arrive as bytes.
                        ImageTransforms.RasterHelper.UnpackRuns((int[])raster.Content, unpacked, raster.Offset, -1);
                        source = unpacked;
                        break;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                        source = (byte[])raster.Content;
                        break;
                }
                stream.WriteBytes(ByteEncoding.GetBytes(StringTableSecond.GetString(1263514863)));
                for (int x = 0; x < width; x++)
                {
                    byte index = 0;
                    switch (depth)
                    {
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                            // Pixels of fewer than 8 bits are packed, the first in the high bits.
                            int bit = raster.Offset * 8 + x * depth;
                            // Example at depth 4, offset 0 and x = 3: bit is 12, byte index 1,
                            // shift 8 - 4 - 4 = 0, and the mask 15 keeps the low nibble of byte 1.
                            index = (byte)(source[bit >> 3] >> (8 - depth - (bit & 7)) & ((1 << depth) - 1));
                            break;
                        case 8:
                            // At 8 bits each pixel is one byte, taken from raster.Offset onward.
                            index = source[raster.Offset + x];
                            break;
                        case 1:
                            // The byte is at x / 8 and the bit at 7 - x % 8, so column 0 is the
                            // most significant bit. For example, x = 10 reads byte 1 shifted right
                            // by 5.
                            index = source[raster.Offset + x / 8];
                            index = (byte)(index >> 7 - x % 8 & 1);
                            break;
                    }
                    stream.WriteBytes(ByteEncoding.GetBytes(state.Palettes[index].name));
                }
                // The last row ends with a different closing text than the rows before it.
                if (row == page.DIB.Height - 1)
                {
                    stream.WriteBytes(ByteEncoding.GetBytes(StringTableSecond.GetString(1263514863)));
                }
                else
                {
                    stream.WriteBytes(ByteEncoding.GetBytes(StringTableThird.GetString(1263514856)));
                }
                stream.WriteBytes(EOLN);
            }
            stream.WriteBytes(ByteEncoding.GetBytes(StringDecoderC.DecodeString(1263514861)));
        }

        /// <summary>
        /// BeginSave's writer is disposed by the using block. A null writer is reported as
        /// CANT_SAVE_FORMAT, with format 44 and the requested compression. A fresh state is created
        /// for each call, and the header must be written before the pixels because the pixel codes
        /// live in that state. The page number and saving mode are not used.
        /// </summary>
        public override void WritePage(ImGearRasterPage page, FileHandle stream, int pageNumber, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, LoadOptions options)
        {
            using (PageWriter writer = base.BeginSave(page, options, compression, saveOptions))
            {
                if (writer == null)
                {
                    ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT, StringTableSecond.GetString(1263514862), 44, (int)compression);
                }
                XpmImageState state = new XpmImageState();
                WriteHeader(page, stream, writer, state);
                WritePixels(page, stream, writer, state);
            }
        }

        /// <summary>
        /// Picks the page layout from nColors. Up to 2 colors gives a 1-bit indexed page decoded by
        /// DecodeMonoRow. Up to 256 gives an indexed page at BitDepth, the smallest power of two
        /// covering nColors, so 5 colors gives 3 bits. More than 256 gives 8-8-8 RGB decoded by
        /// DecodeRgbRow. The chosen decoder is stored in state.Decoder, which FillPage calls, so
        /// ReadPage must run first on the same state.
        /// </summary>
        public override ImGearRasterPage ReadPage(CodecPage codecPage)
        {
            XpmImageState state = (XpmImageState)codecPage;
            int[] depths;
            ImGearColorSpace colorSpace;
            if (state.nColors <= 2)
            {
                depths = new int[1] { 1 };
                colorSpace = new ImGearColorSpace(ImGearColorSpaceIDs.I);
                state.Decoder = new RowDecoder(DecodeMonoRow);
            }
            else if (state.nColors <= 256)
            {
                depths = new int[1] { state.BitDepth };
                colorSpace = new ImGearColorSpace(ImGearColorSpaceIDs.I);
                state.Decoder = new RowDecoder(DecodeIndexedRow);
            }
            else
            {
                depths = new int[3] { 8, 8, 8 };
                colorSpace = new ImGearColorSpace(ImGearColorSpaceIDs.RGB);
                state.Decoder = new RowDecoder(DecodeRgbRow);
            }
            ImGearRasterPage page = new ImGearRasterPage(state.Width, state.Height, colorSpace, depths, false);
            // Each palette entry whose symbolic value matches the tested string sets page
            // transparency to that entry's color. When several entries match, the last one wins.
            // The loop is bounded by both nColors and the palette length.
            if (colorSpace.Value == ImGearColorSpaceIDs.I && state.GetPalette() != null)
            {
                for (int i = 0; i < state.nColors && i < state.GetPalette().Length; i++)
                {
                    if (state.Palettes[i].symbolic != null && EqualsIgnoreCase(state.Palettes[i].symbolic, StringDecoderC.DecodeString(1263514860)))
                    {
                        page.Transparency = new ImGearTransparency(state.Palettes[i].color.Red, state.Palettes[i].color.Green, state.Palettes[i].color.Blue);
                    }
                }
            }
            // Header parsing never sets Resolution, so pages get the constructor's default of 300
            // by 300 per inch.
            page.DIB.ImageResolution = state.Resolution;
            page.Metadata.Child = (ImGearMetadataNode)state.GetMetadata();
            return page;
        }

        /// <summary>
        /// Slides a window of text.Length bytes over the stream from its current position and
        /// returns true when the window equals text ordinally. A nonzero limit caps the bytes read,
        /// prefill included; a limit of 0 scans until Position reaches Length - 1. After a match
        /// the stream sits just past it, so a second call continues from there. Example with a
        /// 5-character text and limit 250: 4 prefill bytes leave 246 single-byte steps.
        /// </summary>
        public static bool MatchTextAt(FileHandle stream, string text, int limit)
        {
            int remaining = limit;
            bool found = false;
            byte[] window = new byte[text.Length];
            bool limited = remaining != 0;
            // Fills the window from index 1. Each step first shifts everything left by one, so
            // index 0 only ever holds a byte that is about to be dropped.
            stream.Read(window, 1, window.Length - 1);
            if (limited)
            {
                remaining -= window.Length - 1;
            }
            do
            {
                for (int i = 0; i < window.Length - 1; i++)
                {
                    window[i] = window[i + 1];
                }
                window[window.Length - 1] = stream.ReadByte();
                string candidate = ByteEncoding.GetString(text.Length, window, 0);
                if (string.CompareOrdinal(candidate, text) == 0)
                {
                    found = true;
                }
                if (limited)
                {
                    remaining--;
                    if (remaining == 0)
                    {
                        break;
                    }
                }
            }
            while (!found && stream.Position < stream.Length - 1);
            return found;
        }

        public override bool IsSignatureValid(FileHandle stream)
        {
            bool result = false;
            int headerLength = 7;
            byte[] header = new byte[headerLength];
            App.Imaging.ArrayHelper.Fill(header, (byte)0);
            if (stream.Length <= headerLength)
            {
                return result;
            }
            header = stream.ReadBytes(headerLength);
            if (header[0] == '/' && header[1] == '*' && header[2] == ' ' && header[3] == 'X' && header[4] == 'P' && header[5] == 'M')
            {
                return true;
            }
            if (header[0] == '!' && header[1] == ' ' && header[2] == 'X' && header[3] == 'P' && header[4] == 'M')
            {
                return true;
            }
            if (header[0] == '#' && header[1] == 'd' && header[2] == 'e' && header[3] == 'f' && header[4] == 'i' && header[5] == 'n' && header[6] == 'e')
            {
                // Rewinds so the search for the first string covers the whole "#define" line.
                stream.Seek(0L, StreamPosition.BEGIN);
                string first = StringTableFirst.GetString(1263514848);
                string second = StringTableFirst.GetString(1263514861);
                if (MatchTextAt(stream, first, 250) && MatchTextAt(stream, second, 250))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// ReadHeader parses the header and color table and leaves the stream after them, where
        /// FillPage later continues. The page number is ignored because there is only one page.
        /// </summary>
        public override CodecPage CreateReader(FileHandle stream, int pageNumber, bool readMetadata, LoadOptions options)
        {
            XpmImageState state = new XpmImageState();
            state.ReadHeader(stream);
            if (readMetadata)
            {
                state.SetMetadata(new ImGearMetadataTree((ImGearMetadataFormats)44, 44));
            }
            return state;
        }

        /// <summary>
        /// Splits on every character of the separator string and drops the empty parts, so runs of
        /// separators count as one. For example, with ' ' among the separators, "a  b " gives ["a",
        /// "b"]. The first pass counts the non-empty parts so the result array has the exact size.
        /// </summary>
        private static string[] SplitTokens(string text)
        {
            char[] separators = StringTableFirst.GetString(1263514860).ToCharArray();
            string[] parts = text.Split(separators);
            int count = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Length > 0)
                {
                    count++;
                }
            }
            string[] result = new string[count];
            int next = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Length > 0)
                {
                    result[next++] = parts[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Bytes per row, padded to a 32-bit boundary: (bits + 31) &amp; -32 rounds up, and
        /// &gt;&gt; 3 converts to bytes. Examples: width 20 at 24 bits is 480 bits, so 60 bytes;
        /// width 21 is 504 bits, rounded to 512, so 64 bytes; width 10 at 1 bit gives 4 bytes.
        /// </summary>
        private static int GetStride(int width, int bitsPerPixel)
        {
            return (width * bitsPerPixel + 31 & -32) >> 3;
        }

        /// <summary>
        /// Converts a packed 1-bit row into run form and stores a copy as row number row of the
        /// page's binary DIB. The cast requires that ReadPage created a 1-bit page.
        /// </summary>
        private void DecodeMonoRow(ImGearRasterPage page, int row, byte[] data)
        {
            ImageScaling.BinaryDib dib = (ImageScaling.BinaryDib)page.DIB;
            int[] pixels = ImageTransforms.RasterHelper.AllocateRaster(dib.Width);
            ImageTransforms.RasterHelper.EncodeRuns(data, 0, pixels, dib.Width);
            dib.Rasters[row] = ImageTransforms.RasterHelper.CopyRaster(pixels);
        }

        /// <summary>
        /// Copies every byte of data, the whole padded row buffer, verbatim into the DIB raster
        /// starting at its offset.
        /// </summary>
        private void DecodeIndexedRow(ImGearRasterPage page, int row, byte[] data)
        {
            FormatCodecs.ColorDib dib = (FormatCodecs.ColorDib)page.DIB;
            ImGearArrayRef imGearArrayRef = ((ImGearDIB)dib).GetRaster(row);
            byte[] array = (byte[])imGearArrayRef.Content;
            for (int num = 0; num < data.Length; num++)
            {
                array[imGearArrayRef.Offset + num] = data[num];
            }
        }

        /// <summary>
        /// Copies the row like DecodeIndexedRow. FillPage stores each pixel as blue, green, red,
        /// and SwapRedBlue then exchanges the first and third byte of each of the Width pixels.
        /// </summary>
        private void DecodeRgbRow(ImGearRasterPage page, int row, byte[] data)
        {
            FormatCodecs.ColorDib dib = (FormatCodecs.ColorDib)page.DIB;
            ImGearArrayRef imGearArrayRef = ((ImGearDIB)dib).GetRaster(row);
            byte[] array = (byte[])imGearArrayRef.Content;
            for (int num = 0; num < data.Length; num++)
            {
                array[imGearArrayRef.Offset + num] = data[num];
            }
            ImageTransforms.RasterHelper.SwapRedBlue(array, imGearArrayRef.Offset, ((ImGearDIB)dib).Width);
        }

        /// <summary>
        /// Decodes the code bytes and returns the first entry among the first nColors whose name
        /// starts with that text, using the culture-sensitive IndexOf. Without a match it returns a
        /// default entry, whose index is 0 and whose color is black. The search is linear in
        /// nColors.
        /// </summary>
        public XpmColorEntry FindPaletteEntry(byte[] code, XpmImageState state)
        {
            XpmColorEntry result = default(XpmColorEntry);
            result.index = 0;
            string text = ByteEncoding.GetString(code.Length, code, 0);
            for (int i = 0; i < state.nColors; i++)
            {
                if (state.Palettes[i].name.IndexOf(text) == 0)
                {
                    return state.Palettes[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Reads Height rows of pixel text from where ReadHeader stopped. Each pixel is codeLength
        /// bytes, and each code is looked up in state.Palettes. The result goes into rowBuffer as a
        /// packed bit (1-bit pages), one index byte (2 to 8 bits) or blue, green and red bytes
        /// (RGB). Each finished row goes to the decoder that ReadPage set. Rows that are too short,
        /// or that lack the leading byte where it is required, fail with CANT_READ_PIXELS.
        /// </summary>
        public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
        {
            XpmImageState state = (XpmImageState)codecPage;
            int bitsPerChannel;
            // The buffer holds 1 bit per pixel for 1-bit pages, and otherwise 8 bits per channel.
            // So every indexed page deeper than 1 bit gets one byte per pixel here, and RGB of
            // width 10 gets 30 bytes, padded to 32.
            if (page.DIB.ChannelDepths[0] == 1)
            {
                bitsPerChannel = 1;
            }
            else
            {
                bitsPerChannel = 8;
            }
            int stride = GetStride(page.DIB.Width, bitsPerChannel * page.DIB.ChannelCount);
            byte[] rowBuffer = new byte[stride];
            int codeLength;
            // Type 2 codes are one byte longer than CharsPerPix.
            if (state.Type == XpmFormatType.XPM_TYPE2)
            {
                codeLength = state.CharsPerPix + 1;
            }
            else
            {
                codeLength = state.CharsPerPix;
            }
            byte[] code = new byte[codeLength];
            // A leading zero byte means "no previous code", which forces a lookup for the first
            // pixel.
            byte[] previousCode = new byte[codeLength];
            App.Imaging.ArrayHelper.Fill(previousCode, (byte)0);
            XpmColorEntry entry = default(XpmColorEntry);
            entry.index = 0;
            entry.color = default(ImGearRGBQuad);
            // For type 0, the do/while also consumes the first line that does not start with the
            // tested text and discards it. The pixel data is then read from the lines after it.
            if (state.Type == XpmFormatType.XPM_TYPE0)
            {
                string skipped;
                do
                {
                    skipped = ReadLine(stream);
                }
                while (skipped.IndexOf(StringDecoderC.DecodeString(1263514851)) == 0);
            }
            // The first row is read through ReadDataLine, skipping comment blocks and empty lines.
            // Later rows come from ReadNonEmptyLineBytes.
            string line = ReadDataLine(stream);
            while (line.Length == 0)
            {
                line = ReadDataLine(stream);
            }
            byte[] lineBytes = ByteEncoding.GetBytes(line);
            for (int row = 0; row < page.DIB.Height; row++)
            {
                int start = 0;
                if (row > 0)
                {
                    lineBytes = ReadNonEmptyLineBytes(stream);
                }
                // Rows of the other types must begin with a given byte, and the pixel codes start
                // right after it.
                if (state.Type != XpmFormatType.XPM_TYPE2)
                {
                    if (lineBytes[0] == ByteEncoding.GetBytes(StringTableFirst.GetString(1263514848))[0])
                    {
                        start = 1;
                    }
                    else
                    {
                        ImGearException.ThrowError(ImGearErrorCodes.CANT_READ_PIXELS, EncodedStrings.StringTableFirst.GetString(1263514853));
                    }
                }
                // The long cast keeps Width * codeLength from overflowing int. Example: width 16,
                // code length 2 and start 1 need at least 33 bytes.
                if (lineBytes.Length < start + (long)page.DIB.Width * codeLength)
                {
                    ImGearException.ThrowError(ImGearErrorCodes.CANT_READ_PIXELS, EncodedStrings.StringTableFirst.GetString(1263514853));
                }
                int bit = 0;
                int byteIndex = 0;
                App.Imaging.ArrayHelper.Fill(rowBuffer, (byte)0);
                for (int x = 0; x < page.DIB.Width; x++)
                {
                    for (int i = 0; i < codeLength; i++)
                    {
                        code[i] = lineBytes[start + x * codeLength + i];
                    }
                    // When the code equals the previous pixel's code, the entry is reused and the
                    // palette search is skipped.
                    bool sameAsPrevious = true;
                    if (previousCode[0] == 0)
                    {
                        sameAsPrevious = false;
                    }
                    else
                    {
                        for (int i = 0; i < previousCode.Length && sameAsPrevious; i++)
                        {
                            if (previousCode[i] != code[i])
                            {
                                sameAsPrevious = false;
                            }
                        }
                    }
                    if (!sameAsPrevious)
                    {
                        entry = FindPaletteEntry(code, state);
                    }
                    if (page.DIB.ColorSpace.Value == ImGearColorSpaceIDs.I)
                    {
                        switch (page.DIB.ChannelDepths[0])
                        {
                            // Packs entry.index into bit 7 - bit of the current byte and moves to
                            // the next byte after 8 pixels. For example, x = 9 lands in byte 1 at
                            // shift 6. The buffer is cleared per row, so OR is enough.
                            case 1:
                                if (bit >= 8)
                                {
                                    bit = 0;
                                    byteIndex++;
                                }
                                rowBuffer[byteIndex] = (byte)(rowBuffer[byteIndex] | entry.index << 7 - bit);
                                bit++;
                                break;
                            case 2:
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                            case 7:
                            case 8:
                                // These depths look the code up again whatever the previous-code
                                // check found.
                                entry = FindPaletteEntry(code, state);
                                rowBuffer[x] = (byte)entry.index;
                                break;
                        }
                    }
                    else if (page.DIB.ColorSpace.Value == ImGearColorSpaceIDs.RGB)
                    {
                        // Stored as blue, green, red; DecodeRgbRow later swaps the first and third
                        // byte.
                        rowBuffer[x * 3] = entry.color.Blue;
                        rowBuffer[x * 3 + 1] = entry.color.Green;
                        rowBuffer[x * 3 + 2] = entry.color.Red;
                    }
                    for (int i = 0; i < previousCode.Length; i++)
                    {
                        previousCode[i] = code[i];
                    }
                }
                // Throws NullReferenceException if ReadPage has not run on this state, because
                // Decoder is only set there.
                state.Decoder(page, row, rowBuffer);
            }
        }

        /// <summary>
        /// Holds what the header said and what the codec derived: dimensions, the color table, the
        /// chosen row decoder and the variant. Readers fill it in CreateReader, ReadPage and
        /// FillPage; writers fill it in WriteHeader and read it in WritePixels.
        /// </summary>
        public class XpmImageState : CodecPage
        {
            public int Width;
            public int Height;
            public int HotspotX;
            public int HotspotY;
            /// <summary>
            /// A byte: Convert.ToByte throws OverflowException for values above 255 in type 1
            /// headers, while the #define path truncates with a cast.
            /// </summary>
            public byte CharsPerPix;
            public int nColors;
            /// <summary>
            /// One entry per color-table line, in file order. BuildPalette makes an entry's
            /// position its palette index.
            /// </summary>
            public XpmColorEntry[] Palettes;
            public RowDecoder Decoder;
            /// <summary>
            /// Set by BuildPalette to log2 of the palette size; ReadPage uses it for indexed pages
            /// with 3 to 256 colors.
            /// </summary>
            public int BitDepth;
            public bool Extensions;
            public XpmFormatType Type;
            public ImGearResolution Resolution;
            public XpmColorKind ColorTableFormat = XpmColorKind.UNDEFINED;

            /// <summary>
            /// Sets the default resolution of 300 by 300 per inch, which ReadPage copies to the
            /// page.
            /// </summary>
            public XpmImageState()
            {
                Resolution = default(ImGearResolution);
                Resolution.Units = ImGearResolutionUnits.INCHES;
                Resolution.XNumerator = Resolution.YNumerator = 300;
                Resolution.XDenominator = Resolution.YDenominator = 1;
            }

            /// <summary>
            /// Joins every digit character of the text, in order, and ignores everything else. So
            /// "img2_width 16" gives 216, not 16. Long digit runs wrap around in the default
            /// unchecked arithmetic.
            /// </summary>
            private int ParseNumber(string text)
            {
                int value = 0;
                char[] chars = text.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    char c = chars[i];
                    if (char.IsDigit(c))
                    {
                        value = value * 10 + Convert.ToInt32(c.ToString());
                    }
                }
                return value;
            }

            /// <summary>
            /// Reads lines as long as they contain the tested text. Each line can set Width or
            /// Height (only one of the two) and, independently, nColors or CharsPerPix, depending
            /// on where keywords appear. The first line without the text ends the loop and is
            /// consumed.
            /// </summary>
            private void ReadDefineHeader(FileHandle stream)
            {
                string line = XpmFormat.ReadLine(stream);
                while (line.IndexOf(StringTableFirst.GetString(1263514879)) != -1)
                {
                    if (line.IndexOf(StringDecoderC.DecodeString(1263514866)) > StringDecoderC.DecodeString(1263514865).Length)
                    {
                        Width = ParseNumber(line);
                    }
                    else if (line.IndexOf(StringTableFirst.GetString(1263514870)) > StringTableFirst.GetString(1263514869).Length)
                    {
                        Height = ParseNumber(line);
                    }
                    if (line.IndexOf(StringDecoderA.DecodeString(1263514870)) > StringDecoderA.DecodeString(1263514869).Length)
                    {
                        nColors = ParseNumber(line);
                    }
                    if (line.IndexOf(StringDecoderC.DecodeString(1263514864)) > StringDecoderC.DecodeString(1263514865).Length)
                    {
                        CharsPerPix = (byte)ParseNumber(line);
                    }
                    line = XpmFormat.ReadLine(stream);
                }
            }

            /// <summary>
            /// Returns the ColorKeys position of the lowercased key as its kind, or UNDEFINED when
            /// no key matches; the comparison is culture-sensitive.
            /// </summary>
            private XpmColorKind GetColorKind(string key)
            {
                XpmColorKind kind = XpmColorKind.UNDEFINED;
                for (int i = 0; i < XpmFormat.ColorKeys.Length; i++)
                {
                    if (XpmFormat.ColorKeys[i].CompareTo(key.ToLower()) == 0)
                    {
                        kind = (XpmColorKind)i;
                        break;
                    }
                }
                return kind;
            }

            /// <summary>
            /// Resets the entry, then reads tokens as key/value pairs. mono, gray and gray4 start
            /// at 256, outside the 0 and 1 that a MONO value sets, so BuildPalette's mono == 1 test
            /// fails for unset entries. A COLOR value sets the RGB from a name or '#' hex, and a
            /// SYMBOLIC value is stored as is. An unknown key fails with INVALID_HEADER_FOR_FORMAT.
            /// </summary>
            private void ParseColorEntry(int index, string[] tokens)
            {
                Palettes[index].mono = 256u;
                Palettes[index].gray = 256u;
                Palettes[index].gray4 = 256u;
                Palettes[index].color = default(ImGearRGBQuad);
                Palettes[index].colorDefined = false;
                Palettes[index].symbolic = null;
                for (int i = 0; i < tokens.Length; i += 2)
                {
                    XpmColorKind kind = GetColorKind(tokens[i]);
                    switch (kind)
                    {
                        case XpmColorKind.MONO:
                            // The first recognized value sets mono to 1, the other two set 0, and
                            // any other value leaves it at 256.
                            if (StringTableFirst.GetString(1263514817).CompareTo(tokens[i + 1]) == 0)
                            {
                                Palettes[index].mono = 1u;
                            }
                            else if (StringTableFirst.GetString(1263514844).CompareTo(tokens[i + 1]) == 0)
                            {
                                Palettes[index].mono = 0u;
                            }
                            else if (StringTableSecond.GetString(1263514872).CompareTo(tokens[i + 1]) == 0)
                            {
                                Palettes[index].mono = 0u;
                            }
                            break;
                        case XpmColorKind.COLOR:
                            bool notFound = true;
                            // Set even when the value is neither a known name nor '#' hex. Such an
                            // entry stays black in BuildPalette instead of falling back to its
                            // mono value.
                            Palettes[index].colorDefined = true;
                            for (int r = 0; r < XpmFormat.XPM_RGBRecords.Length && notFound; r++)
                            {
                                if (tokens[i + 1].Length == XpmFormat.XPM_RGBRecords[r].name.Length
                                    && XpmFormat.EqualsIgnoreCase(tokens[i + 1], XpmFormat.XPM_RGBRecords[r].name))
                                {
                                    Palettes[index].color.Red = XpmFormat.XPM_RGBRecords[r].rgb.Red;
                                    Palettes[index].color.Green = XpmFormat.XPM_RGBRecords[r].rgb.Green;
                                    Palettes[index].color.Blue = XpmFormat.XPM_RGBRecords[r].rgb.Blue;
                                    notFound = false;
                                }
                            }
                            if (!notFound)
                            {
                                // When the matched name equals the tested string and no symbolic
                                // value is set yet, the name itself is kept as the symbolic value.
                                if (XpmFormat.EqualsIgnoreCase(StringTableSecond.GetString(1263514872), tokens[i + 1]) && Palettes[index].symbolic == null)
                                {
                                    Palettes[index].symbolic = tokens[i + 1];
                                }
                            }
                            else
                            {
                                char[] chars = tokens[i + 1].ToCharArray();
                                if (chars[0] == '#' && tokens[i + 1].Length > 3)
                                {
                                    // Four characters give one digit per channel scaled by 16, for
                                    // example "#F80" gives 240, 128, 0. Five to twelve characters
                                    // take consecutive pairs, for example "#FF8000" gives 255,
                                    // 128, 0. Longer values take the first two digits of each
                                    // four-digit group, for example "#FFFF80800000" gives 255,
                                    // 128, 0.
                                    if (chars.Length < 5)
                                    {
                                        Palettes[index].color.Red = XpmFormat.HexPairToByte(chars[1], ' ');
                                        Palettes[index].color.Green = XpmFormat.HexPairToByte(chars[2], ' ');
                                        Palettes[index].color.Blue = XpmFormat.HexPairToByte(chars[3], ' ');
                                    }
                                    else if (chars.Length < 13)
                                    {
                                        Palettes[index].color.Red = XpmFormat.HexPairToByte(chars[1], chars[2]);
                                        Palettes[index].color.Green = XpmFormat.HexPairToByte(chars[3], chars[4]);
                                        Palettes[index].color.Blue = XpmFormat.HexPairToByte(chars[5], chars[6]);
                                    }
                                    else
                                    {
                                        Palettes[index].color.Red = XpmFormat.HexPairToByte(chars[1], chars[2]);
                                        Palettes[index].color.Green = XpmFormat.HexPairToByte(chars[5], chars[6]);
                                        Palettes[index].color.Blue = XpmFormat.HexPairToByte(chars[9], chars[10]);
                                    }
                                }
                            }
                            break;
                        case XpmColorKind.GRAY4:
                        case XpmColorKind.GRAY:
                            break;
                        case XpmColorKind.SYMBOLIC:
                            Palettes[index].symbolic = tokens[i + 1];
                            break;
                        case XpmColorKind.UNDEFINED:
                            ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, StringTableFirst.GetString(1263514827));
                            break;
                    }
                }
            }

            /// <summary>
            /// Parses nColors color lines into Palettes. Each line must start with '"', end with
            /// ',' and hold at least 1 + CharsPerPix characters. The code is the CharsPerPix
            /// characters after the quote, and the remainder is tokenized and parsed. The palette
            /// is built only for up to 256 colors; larger tables are used directly as RGB in
            /// FillPage.
            /// </summary>
            private void ReadColors(FileHandle stream)
            {
                Palettes = new XpmColorEntry[nColors];
                string line = XpmFormat.ReadDataLine(stream);
                for (int i = 0; i < nColors; i++)
                {
                    if (i > 0)
                    {
                        // Later lines are read with ReadLine, and the short-line loop below skips
                        // the empty strings ReadLine returns for CR LF endings.
                        line = XpmFormat.ReadLine(stream);
                    }
                    while (line.Length < 3)
                    {
                        line = XpmFormat.ReadDataLine(stream);
                    }
                    char[] chars = line.ToCharArray();
                    if (chars[0] != '"' || chars[chars.Length - 1] != ',' || line.Length < 1 + CharsPerPix)
                    {
                        ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, StringTableFirst.GetString(1263514877));
                    }
                    Palettes[i].name = XpmFormat.CopySubstring(line, 1, CharsPerPix);
                    // The remainder runs to the end of the line, closing characters included.
                    // Whether they stay on the last token depends on SplitTokens's separator set.
                    // Example with one char per pixel: from "a c #FF0000", the code is "a" and the
                    // remainder is ` c #FF0000",`.
                    line = XpmFormat.CopySubstring(line, 1 + CharsPerPix, line.Length - 1 - CharsPerPix);
                    string[] tokens = XpmFormat.SplitTokens(line);
                    ParseColorEntry(i, tokens);
                }
                if (nColors <= 256)
                {
                    BuildPalette();
                }
            }

            /// <summary>
            /// Sizes the palette to the smallest power of two of at least nColors and sets BitDepth
            /// to its log2. Examples: 5 colors give 8 entries and 3 bits, 256 give 256 and 8 bits,
            /// and 0 or 1 give 1 entry and 0 bits. If an entry is marked transparent, a substitute
            /// color is chosen. Finally each palette slot is filled: the parsed color if
            /// colorDefined, white if mono == 1, else black.
            /// </summary>
            public void BuildPalette()
            {
                BitDepth = 0;
                int paletteSize = 1;
                while (paletteSize < nColors)
                {
                    paletteSize *= 2;
                    BitDepth++;
                }
                base.SetPalette(new ImGearRGBQuad[paletteSize]);
                RgbBytes transparent = default(RgbBytes);
                bool hasTransparent = false;
                for (int i = 0; i < nColors; i++)
                {
                    Palettes[i].index = i;
                    // When several entries match, the last one's color becomes the starting point.
                    if (Palettes[i].symbolic != null && XpmFormat.EqualsIgnoreCase(Palettes[i].symbolic, EncodedStrings.StringTableFirst.GetString(1263514829)))
                    {
                        hasTransparent = true;
                        transparent.Red = Palettes[i].color.Red;
                        transparent.Green = Palettes[i].color.Green;
                        transparent.Blue = Palettes[i].color.Blue;
                    }
                }
                if (hasTransparent)
                {
                    // Steps red upward until the candidate matches no entry's color. Offset 0
                    // always matches the starting entry itself, so the first usable offset is 1.
                    // Past 255, red becomes 0 and green is raised by one, for example red 254 at
                    // offset 3 gives red 0, green + 1. Example: from (250, 10, 10) with (251, 10,
                    // 10) in use, (252, 10, 10) is chosen. If all 256 tries match, the color stays
                    // unchanged.
                    for (int offset = 0; offset < 256; offset++)
                    {
                        RgbBytes candidate = transparent;
                        int red = transparent.Red + offset;
                        if (red < 256)
                        {
                            candidate.Red = (byte)red;
                        }
                        else
                        {
                            candidate.Red = 0;
                            candidate.Green = (byte)(candidate.Green + 1);
                        }
                        int i = 0;
                        while (i < nColors
                            && !(Palettes[i].color.Red == candidate.Red
                                && Palettes[i].color.Green == candidate.Green
                                && Palettes[i].color.Blue == candidate.Blue))
                        {
                            i++;
                        }
                        if (i == nColors)
                        {
                            transparent = candidate;
                            break;
                        }
                    }
                    // Entries whose symbolic value matches this test take the substitute color
                    // found above.
                    for (int i = 0; i < nColors; i++)
                    {
                        if (Palettes[i].symbolic != null && XpmFormat.EqualsIgnoreCase(Palettes[i].symbolic, StringTableFirst.GetString(1263514816)))
                        {
                            Palettes[i].color.Red = transparent.Red;
                            Palettes[i].color.Green = transparent.Green;
                            Palettes[i].color.Blue = transparent.Blue;
                        }
                    }
                }
                // Palettes.Length equals nColors and the palette has at least that many slots, so
                // every index fits.
                for (int i = 0; i < Palettes.Length; i++)
                {
                    if (Palettes[i].colorDefined)
                    {
                        base.GetPalette()[i].Red = Palettes[i].color.Red;
                        base.GetPalette()[i].Green = Palettes[i].color.Green;
                        base.GetPalette()[i].Blue = Palettes[i].color.Blue;
                        base.GetPalette()[i].Reserved = 0;
                    }
                    else if (Palettes[i].mono == 1u)
                    {
                        base.GetPalette()[i].Red = 255;
                        base.GetPalette()[i].Green = 255;
                        base.GetPalette()[i].Blue = 255;
                        base.GetPalette()[i].Reserved = 0;
                    }
                    else
                    {
                        base.GetPalette()[i].Red = 0;
                        base.GetPalette()[i].Green = 0;
                        base.GetPalette()[i].Blue = 0;
                        base.GetPalette()[i].Reserved = 0;
                    }
                }
            }

            /// <summary>
            /// Rewinds and classifies the first line: two exact texts mean type 1, a third means
            /// type 2, and anything else is type 0. Type 0 parses #define lines, plus the colors
            /// when nColors &gt; 0. Type 1 skips to a marker line and then reads "width height
            /// colors [chars] [extension or hotspot x] [hotspot y] [extension]". Finally,
            /// non-positive dimensions, a negative color count, or more pixels than the stream has
            /// bytes fail with INVALID_HEADER_FOR_FORMAT.
            /// </summary>
            public void ReadHeader(FileHandle stream)
            {
                stream.Seek(0L, StreamPosition.BEGIN);
                string line = XpmFormat.ReadLine(stream);
                if (StringTableSecond.GetString(1263514877).CompareTo(line) == 0)
                {
                    Type = XpmFormatType.XPM_TYPE1;
                }
                else if (StringTableThird.GetString(1263514871).CompareTo(line) == 0)
                {
                    Type = XpmFormatType.XPM_TYPE1;
                }
                else if (StringDecoderB.DecodeString(1263514870).CompareTo(line) == 0)
                {
                    Type = XpmFormatType.XPM_TYPE2;
                }
                else
                {
                    Type = XpmFormatType.XPM_TYPE0;
                }
                switch (Type)
                {
                    case XpmFormatType.XPM_TYPE0:
                        ReadDefineHeader(stream);
                        if (nColors > 0)
                        {
                            ReadColors(stream);
                        }
                        break;
                    case XpmFormatType.XPM_TYPE1:
                        Extensions = false;
                        HotspotX = HotspotY = 0;
                        line = XpmFormat.ReadLine(stream);
                        while (line.IndexOf(StringDecoderA.DecodeString(1263514827)) == -1)
                        {
                            line = XpmFormat.ReadLine(stream);
                        }
                        // Convert.ToInt32 and Convert.ToByte throw FormatException for tokens that
                        // are not plain numbers.
                        line = XpmFormat.ReadDimensionLine(stream);
                        string[] values = XpmFormat.SplitTokens(line);
                        Width = Convert.ToInt32(values[0]);
                        Height = Convert.ToInt32(values[1]);
                        nColors = Convert.ToInt32(values[2]);
                        if (values.Length > 3)
                        {
                            CharsPerPix = Convert.ToByte(values[3]);
                        }
                        // A fifth token that equals the tested text marks extensions; otherwise it
                        // is read as the hotspot x coordinate.
                        if (values.Length > 4)
                        {
                            if (XpmFormat.EqualsIgnoreCase(values[4], StringDecoderB.DecodeString(1263514869)))
                            {
                                Extensions = true;
                            }
                            else
                            {
                                HotspotX = Convert.ToInt32(values[4]);
                            }
                        }
                        if (values.Length > 5)
                        {
                            HotspotY = Convert.ToInt32(values[5]);
                        }
                        if (values.Length > 6 && XpmFormat.EqualsIgnoreCase(values[6], StringTableFirst.GetString(1263514876)))
                        {
                            Extensions = true;
                        }
                        // Every color needs its own line, so a count larger than the file's byte
                        // count cannot be valid and is rejected before Palettes is allocated.
                        if (nColors < 0 || nColors > stream.Length)
                        {
                            ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, StringTableThird.GetString(1263514870));
                        }
                        ReadColors(stream);
                        break;
                    case XpmFormatType.XPM_TYPE2:
                        break;
                }
                // Each pixel takes at least one byte of text, so Width * Height, computed as a
                // long, cannot exceed the stream length. For example, 1000 × 1000 needs at least
                // 1,000,000 bytes.
                if (Height <= 0 || Width <= 0 || nColors < 0 || (long)Width * Height > stream.Length)
                {
                    ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, StringTableThird.GetString(1263514870));
                }
            }

            /// <summary>
            /// Pixels are stored as plain text codes, so no compression is reported.
            /// </summary>
            public override ImGearCompressions GetCompression()
            {
                return ImGearCompressions.NONE;
            }
        }

        /// <summary>
        /// Carries no settings; CreateDefaultOptions returns it, and CreateWriter's cast accepts
        /// it.
        /// </summary>
        public class XpmOptions : LoadOptions
        {
            public XpmOptions()
            {
            }
        }

        /// <summary>
        /// A named color as used in both directions of XPM_RGBRecords.
        /// </summary>
        public class XpmRgbRecord
        {
            public string name;
            public RgbBytes rgb;

            public XpmRgbRecord(string name, byte red, byte green, byte blue)
            {
                this.name = name;
                rgb.Red = red;
                rgb.Green = green;
                rgb.Blue = blue;
            }
        }

        /// <summary>
        /// One color-table line and what was derived from it. index is the palette slot assigned by
        /// BuildPalette, and stays 0 otherwise.
        /// </summary>
        public struct XpmColorEntry
        {
            /// <summary>
            /// The pixel code; FindPaletteEntry matches pixel text against it by prefix.
            /// </summary>
            public string name;
            public string symbolic;
            /// <summary>
            /// Starts at 256 as "unset"; a MONO value sets 0 or 1, and only 1 turns the slot white
            /// in BuildPalette.
            /// </summary>
            public uint mono;
            public uint gray4;
            public uint gray;
            public ImGearRGBQuad color;
            /// <summary>
            /// True once any COLOR key was seen, even for an unrecognized value, and then takes
            /// precedence over mono in BuildPalette.
            /// </summary>
            public bool colorDefined;
            public int index;
        }

        /// <summary>
        /// Receives one padded row buffer from FillPage. ReadPage binds it to DecodeMonoRow,
        /// DecodeIndexedRow or DecodeRgbRow according to the page layout.
        /// </summary>
        public delegate void RowDecoder(ImGearRasterPage page, int row, byte[] data);

        /// <summary>
        /// The fields are declared blue, green, red, but all code here reaches them by name, so the
        /// order does not affect any result shown.
        /// </summary>
        public struct RgbBytes
        {
            public byte Blue;
            public byte Green;
            public byte Red;
        }

        /// <summary>
        /// Values 0 to 4 are positions in ColorKeys, so they must match that array's order.
        /// UNDEFINED is 10, outside that range, so no key maps to it.
        /// </summary>
        public enum XpmColorKind
        {
            MONO = 0,
            SYMBOLIC = 4,
            GRAY4 = 2,
            GRAY = 3,
            COLOR = 1,
            UNDEFINED = 10
        }

        /// <summary>
        /// ReadHeader sets this from the first line. Type 0 is the fallback for any unrecognized
        /// first line, type 1 parses a dimension line, and type 2 makes FillPage use one extra code
        /// byte and skip the row-start check.
        /// </summary>
        public enum XpmFormatType
        {
            XPM_TYPE0 = 0,
            XPM_TYPE1 = 1,
            XPM_TYPE2 = 2
        }
    }
}
