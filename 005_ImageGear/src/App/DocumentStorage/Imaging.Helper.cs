/*
 * Converts annotation documents between XML streams, an in-memory document object and a flat text
 * form, and adds small color and JSON string helpers. ReadDocument turns a stream into the
 * document object, ExportPagesText turns one page of it into text, and ReadDocumentText chains the
 * two and logs the result. SavePage and SavePageAt build a page from a shape list with CreatePage,
 * use EnsurePageSlots to grow the page array so the index exists, and rewrite the whole stream
 * from its start. Read and export failures are logged and become null or a default string, while
 * save failures reach the caller. The JSON helpers advance a caller-owned index passed by
 * reference.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using ImageGear.ART.XML;
using App.Layout;
using Drawing.Resources;

using System.Globalization;


namespace App.DocumentStorage
{
    /// <summary>
    /// Static-only helper class; every member is static, so callers use it without an instance.
    /// </summary>
    internal sealed class ArtDocumentCodec
    {    



        #region Constructor and Destructors
        /// <summary>
        /// Private so no instance can be created.
        /// </summary>
        private ArtDocumentCodec()
        { }
        #endregion Constructor and Destructors

        #region Save and Load
        /************************
         * 
         *      Save and Load
         * 
         * *********************/

        /************************
        *                  
        *   Load the document
        *                  
        ************************/
        internal static object ReadDocument(System.IO.Stream data)
        {
            ImGearARTDocumentXML artXML = null;

            try
            {
                // A null or empty stream skips parsing and yields null. A stream whose Length is
                // unsupported throws, and the catch below turns that into null as well.
                if (data != null && data.Length > 0)
                {
                    XmlTextReader xmlReader = new XmlTextReader(data);
                    // Only significant whitespace is reported, character normalization is off, and
                    // a null resolver stops the reader from fetching external resources while
                    // parsing.
                    xmlReader.WhitespaceHandling = WhitespaceHandling.Significant;
                    xmlReader.Normalization = false;
                    xmlReader.XmlResolver = null;
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(ImGearARTDocumentXML));
                    artXML = (ImGearARTDocumentXML)xmlSerializer.Deserialize(xmlReader);
                }
            }
            catch (System.Exception exc)
            {
                string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, "An exception message occurred while trying to Load the document:\r\n {0}", exc.Message);
                // The error is logged and swallowed, so callers see only a null result and must
                // check for it.
                Logger.GetInstance().TraceError(100, message);

            }
            return artXML;
        }

        #endregion Save and Load


        /************************
        *                  
        *   serialize the ART DOM of a page to a string
        *                  
        ************************/
        internal static string ExportPagesText(object artObject, int pageIndex)
        {
            // Returned for a null input, a wrong type, a page with no shapes, or any exception
            // during export.
            string defaultValue = StringDecoder2.GetString(454671083);
            try
            {
                if (artObject == null)
                {
                    return defaultValue;
                }
                else
                {
                    // An exact type match is required, so an instance of a derived type also gets
                    // the default value.
                    if (!artObject.GetType().Equals(typeof(ImGearARTDocumentXML)))
                    {
                        return defaultValue;
                    }
                }

                ImGearARTDocumentXML artXml = (ImGearARTDocumentXML)artObject;
                List<ShapeElement> listof_art_objects = null;
                // A document whose ARTPage is null throws here, and the catch returns the default
                // value.
                if (artXml.ARTPage.Length > 0)
                {
                    listof_art_objects = ShapeElement.LoadPage(artXml, pageIndex);
                }
                if (listof_art_objects != null && listof_art_objects.Count > 0)
                {
                    // The output is "ART{", then "{" plus each shape's SVG plus ",", with the
                    // final comma dropped and "}" added. For two shapes it reads ART{{svgA,{svgB}.
                    StringBuilder serizalized_xml = new StringBuilder("ART");
                    // now serialize all the art objects
                    serizalized_xml.Append("{");
                    foreach (ShapeElement art_obj in listof_art_objects)
                    {
                        // Null entries are skipped. If every entry is null, nothing ends in a
                        // comma and the result is "ART{}".
                        if (art_obj != null)
                        {
                            serizalized_xml.Append("{");
                            art_obj.AppendSvg(ref serizalized_xml);
                            serizalized_xml.Append(",");
                        }
                    }
                    // Drops only the comma after the last shape so the list has separators between
                    // items.
                    if (serizalized_xml[serizalized_xml.Length - 1] == ',')
                    {
                        serizalized_xml.Remove(serizalized_xml.Length - 1, 1);
                    }
                    serizalized_xml.Append("}");
                    return serizalized_xml.ToString();
                }
                return defaultValue;
            }
            catch (System.Exception exc)
            {
                string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, "An exception message occurred while trying to XML:\r\n {0}", exc.Message);
                Logger.GetInstance().TraceError(100, message);

            }
            return defaultValue;
        }

        // add/updates an ART object
        internal static void SavePage(List<ShapeElement> listof_art_objects, Stream data, int pageIndex, object articObject)
        {
            ImGearARTPageXML artpage = null;
            ImGearARTDocumentXML artOutXML = null;

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ImGearARTDocumentXML));
            if (articObject != null && articObject.GetType().Equals(typeof(ImGearARTDocumentXML)))
            {
                artOutXML = (ImGearARTDocumentXML)articObject;
            }

            // If the license check fails, no page is placed, and the document as passed in
            // (possibly null) is written out unchanged.
            if (LicenseInitializer.VerifyLicense())
            {
                EnsurePageSlots(ref artOutXML, pageIndex);
                artpage = CreatePage(listof_art_objects);

                artOutXML.ARTPage[pageIndex] = artpage;
            }

            // seek to the beggining of the stream
            data.Seek(0, SeekOrigin.Begin);
            // Truncating after the seek stops a shorter document from leaving the tail of older,
            // longer XML in the stream.
            data.SetLength(0);

            xmlSerializer.Serialize(data, artOutXML);
        }

        /// <summary>
        /// Like SavePage, but the page array is grown to cover the larger of pageIndex and
        /// pageCount before the page is placed.
        /// </summary>
        internal static void SavePageAt(List<ShapeElement> listof_art_objects, Stream data, int pageIndex, int pageCount, object articObject)
        {
            ImGearARTPageXML artpage = null;
            ImGearARTDocumentXML artOutXML = null;

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ImGearARTDocumentXML));
            if (articObject != null && articObject.GetType().Equals(typeof(ImGearARTDocumentXML)))
            {
                artOutXML = (ImGearARTDocumentXML)articObject;
            }

            if (LicenseInitializer.VerifyLicense())
            {
                // For an empty document with pageCount 3 and pageIndex 1, the array grows to 4
                // entries, slots 0 to 2 get blank pages, and slot 1 is then replaced by the new
                // page.
                if (pageCount < pageIndex)
                {
                    EnsurePageSlots(ref artOutXML, pageIndex);
                }
                else
                {
                    EnsurePageSlots(ref artOutXML, pageCount);
                }
                artpage = CreatePage(listof_art_objects);
                artOutXML.ARTPage[pageIndex] = artpage;
            }

            // seek to the beggining of the stream
            data.Seek(0, SeekOrigin.Begin);
            data.SetLength(0);

            xmlSerializer.Serialize(data, artOutXML);
        }


        // initialize the XML based on the number of pagess
        internal static void EnsurePageSlots(ref ImGearARTDocumentXML artOutXML, int pageIndex)
        {
            // A missing document or page array starts empty, so the loop below fills every slot
            // before pageIndex.
            if (artOutXML == null)
            {
                artOutXML = new ImGearARTDocumentXML();
                artOutXML.ARTPage = new ImGearARTPageXML[0];
            }
            else if (artOutXML.ARTPage == null)
            {
                artOutXML.ARTPage = new ImGearARTPageXML[0];
            }

            // The array already has the slot, so existing pages are left untouched.
            if (artOutXML.ARTPage.Length > pageIndex)
            {
                return;
            }
            // increment the page count
            int existingCount = artOutXML.ARTPage.Length;
            // With 2 existing pages and pageIndex 4, the new array has 5 entries, pages 0 and 1
            // are copied, slots 2 and 3 are filled below, and slot 4 stays null.
            ImGearARTPageXML[] temp = new ImGearARTPageXML[(pageIndex) + 1];
            if (existingCount > 0)
            {
                artOutXML.ARTPage.CopyTo(temp, 0);
            }
            artOutXML.ARTPage = temp;

            // now update the pages in the list
            int count = existingCount;
            while (count < pageIndex)
            {
                artOutXML.ARTPage[count] = CreatePage(null);
                count++;
            }
        }

        // build a page holding one group with the given art objects
        internal static ImGearARTPageXML CreatePage(List<ShapeElement> listof_art_objects)
        {
            ImGearARTPageXML artpage = new ImGearARTPageXML();
            artpage.ARTGroup = new ImGearARTGroupXML[1];

            ImGearARTGroupXML artGroup = new ImGearARTGroupXML();
            // A new Guid in the name makes each call's group name different from every other
            // call's.
            artGroup.Name = StringDecryptor.Decrypt(454671070) + Guid.NewGuid().ToString() + StringDecoder2.GetString(454671086);
            artGroup.Description = StringDecoder.DecodeString(454671082);

            string zOrder = string.Empty;
            if (listof_art_objects != null && listof_art_objects.Count > 0)
            {
                artGroup.Objects = new ImGearARTMarkObjectXML[listof_art_objects.Count];
                for (int count = 0; count < listof_art_objects.Count; count++)
                {
                    ImGearARTMarkObjectXML markObject = listof_art_objects[count].ToXmlObject();
                    // Mark IDs are the list positions, so they run 0, 1, 2 and match the order
                    // written into the z-order string.
                    markObject.ID = count;
                    artGroup.Objects[count] = markObject;
                    // The z-order string lists each index followed by the same separator, so three
                    // shapes give 0, 1 and 2 each with a separator after it.
                    zOrder = zOrder + count.ToString(CultureInfo.InvariantCulture) + StringDecryptor.Decrypt(454671067);
                }
            }
            else
            {
                // an empty page still carries a blank ellipse
                artGroup.Objects = new ImGearARTMarkObjectXML[1];
                ImGearARTMarkObjectXML markObject = new ImGearARTMarkObjectXML();
                // A default ellipse mark with coordinates type 1 and ID 0, so the group is never
                // empty.
                markObject.CoordinatesType = 1;
                markObject.ItemElementName = ItemChoiceType.ELLIPSE;
                markObject.ID = 0;
                markObject.Item = new ImGearARTEllipseXML();
                artGroup.Objects[0] = markObject;
                zOrder = StringDecoder.DecodeString(454671084);
            }

            artpage.ZOrder = zOrder;
            artpage.Orientation = 1;
            artpage.ARTGroup[0] = artGroup;
            return artpage;
        }


        /// <summary>
        /// Reads a hex color into red, green and blue bytes, ignoring case, surrounding spaces and
        /// a leading "#" or "0x". For example, "#FF8000" becomes 255, 128, 0.
        /// </summary>
        internal static byte[] ParseHexColor(string rgbColor)
        {
            byte[] rgbArray = new byte[3];
            string red = "00";
            string green = "00";
            string blue = "00";
            int stringLength = 0;
            if (!String.IsNullOrEmpty(rgbColor))
            {
                rgbColor = rgbColor.Trim();

                rgbColor = rgbColor.ToLower(System.Globalization.CultureInfo.InvariantCulture);

                if (rgbColor.StartsWith("#", StringComparison.Ordinal))
                {
                    rgbColor = rgbColor.Remove(0, 1);;
                }
                else if (rgbColor.StartsWith("0x", StringComparison.Ordinal))
                {
                    rgbColor = rgbColor.Remove(0, 2);;
                }

                stringLength = rgbColor.Length;

                // For 8 digits only the first six are used as red, green and blue, and the last
                // pair is ignored.
                if (stringLength == 8)
                { 
                    // Has alpha channel
                    red = rgbColor.Substring(0, 2);
                    green = rgbColor.Substring(2, 2);
                    blue = rgbColor.Substring(4, 2);
                }
                else if (stringLength == 6)
                {
                    red = rgbColor.Substring(0, 2);
                    green = rgbColor.Substring(2, 2);
                    blue = rgbColor.Substring(4, 2);
                }
                else if (stringLength == 4)
                {
                    // Short forms fill from the right. "0x1a2b" gives red 0, green 26, blue 43,
                    // and two digits set only blue.
                    green = rgbColor.Substring(0, 2);
                    blue = rgbColor.Substring(2, 2);
                }
                else if (stringLength == 2)
                {
                    blue = rgbColor.Substring(0, 2);
                }
          
            }

            // Any other length, or a pair that is not valid hex, leaves that channel at 0, because
            // a failed TryParse sets its output to zero.
            byte.TryParse(red, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgbArray[0]);
            byte.TryParse(green, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgbArray[1]);
            byte.TryParse(blue, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgbArray[2]);
            return rgbArray;
        }

        internal static string ToHexColor(byte R, byte G, byte B)
        {
            // Writes the form ParseHexColor reads back. For example, (255, 128, 0) gives "#ff8000".
            String message = String.Format(System.Globalization.CultureInfo.InvariantCulture, "#{0:x2}{1:x2}{2:x2}", R, G, B);
            return message;
        }

        #region "Serialization Helpers"        
        /// <summary>
        /// Reads a stream and exports one page as text in a single call. The text is logged only
        /// when verbose tracing is enabled, so it is not logged in normal runs.
        /// </summary>
        internal static string ReadDocumentText(System.IO.Stream data, int pageIndex)
        {
            object artObject = ArtDocumentCodec.ReadDocument(data);
            string serialized = ArtDocumentCodec.ExportPagesText(artObject, pageIndex);
            Logger logger = Logger.GetInstance();
            if (logger.IsEnabled(SourceLevels.Verbose))
            {
                String message = "XML Data Retrieved: " + serialized;
                logger.TraceVerbose(message);
            }
            return serialized;
        }

        #endregion  "Serialization Helpers"

        #region "JSON Helpers"
        // move the index past any whitespace
        internal static void SkipWhitespace(char[] json, ref int index)
        {
            while (index < json.Length && StringDecoder.DecodeString(454671086).IndexOf(json[index]) != -1)
            {
                index++;
            }
        }

        // quote and escape the text from the index on
        internal static string EscapeJsonString(string text, ref int index)
        {
            if (String.IsNullOrEmpty(text))
            {
                return String.Empty;
            }

            StringBuilder escaped = new StringBuilder(StringDecryptor.Decrypt(454671056));
            int length = text.Length;
            for (int position = index; position < length; position++)
            {
                char current = text[position];
                if (current == '"')
                {
                    escaped.Append(StringDecoder2.GetString(454671072));
                }
                else if (current == '\\')
                {
                    escaped.Append(StringDecoder.DecodeString(454671087));
                }
                else if (current == '\n')
                {
                    escaped.Append(StringDecryptor.Decrypt(454671057));
                }
                else if (current == '\r')
                {
                    escaped.Append(StringDecoder2.GetString(454671073));
                }
                else if (current == '\t')
                {
                    escaped.Append(StringDecoder.DecodeString(454671072));
                }
                else if (current == '\b')
                {
                    escaped.Append(StringDecoder.DecodeString(454671073));
                }
                else if (current == '\f')
                {
                    escaped.Append(StringDecryptor.Decrypt(454671058));
                }
                else
                {
                    int code = Convert.ToInt32(current);
                    if (code < 32 || code > 126)
                    {
                        // Characters below 32 or above 126 become a decoded prefix plus four
                        // lowercase hex digits. For example, 'é' (code 233) becomes the prefix
                        // followed by 00e9.
                        escaped.Append(StringDecoder.DecodeString(454671074) + Convert.ToString(code, 16).PadLeft(4, '0'));
                    }
                    else
                    {
                        escaped.Append(current);
                    }
                }
            }
            escaped.Append(StringDecoder.DecodeString(454671075));
            return escaped.ToString();
        }

        // read a quoted string starting at the index; null when it is not terminated
        internal static string ReadJsonString(string json, ref int index)
        {
            string result = string.Empty;
            SkipWhitespace(json.ToCharArray(), ref index);
            // The first non-space character is consumed as the opening quote without being
            // checked. If index is already at the end, this throws.
            char current = json[index++];
            bool complete = false;

            while (!complete)
            {
                if (index == json.Length)
                {
                    break;
                }

                current = json[index++];
                if (current == '"')
                {
                    complete = true;
                }
                else if (current == '\\')
                {
                    // A backslash as the last character ends the loop with complete still false,
                    // so the method returns null.
                    if (index == json.Length)
                    {
                        break;
                    }

                    current = json[index++];
                    // An escape letter that is not listed here adds nothing, so the backslash and
                    // that letter are both dropped.
                    if (current == '"')
                    {
                        result = result + '"';
                    }
                    else if (current == '\\')
                    {
                        result = result + '\\';
                    }
                    else if (current == '/')
                    {
                        result = result + '/';
                    }
                    else if (current == 'n')
                    {
                        result = result + '\n';
                    }
                    else if (current == 'r')
                    {
                        result = result + '\r';
                    }
                    else if (current == 't')
                    {
                        result = result + '\t';
                    }
                    else if (current == 'b')
                    {
                        result = result + '\b';
                    }
                    else if (current == 'f')
                    {
                        result = result + '\f';
                    }
                    else if (current == 'u')
                    {
                        int remaining = json.Length - index;
                        if (remaining < 4)
                        {
                            break;
                        }

                        char[] hexDigits = new char[4];
                        Array.Copy(json.ToCharArray(), index, hexDigits, 0, 4);
                        uint codePoint = uint.Parse(new string(hexDigits), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                        result += (char)codePoint;
                        index = index + 4;
                    }
                }
                else
                {
                    result = result + current;
                }
            }

            // Null means the input ended before a closing quote, so callers can tell a broken
            // string from an empty one.
            return complete ? result : null;
        }
        #endregion "JSON Helpers"
    }
}
