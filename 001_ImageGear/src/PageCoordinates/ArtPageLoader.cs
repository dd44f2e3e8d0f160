/*
 * Loads and saves annotation pages stored as XML in a stream, converting between the XML
 * serialization classes and live page and mark objects through ArtPageMapper. Reading first scans
 * the stream with an XmlTextReader to get the line and column where the requested page's element
 * starts and ends. It then copies that text slice, wraps it in document-level text and
 * deserializes it, falling back to the single-page form when the document form fails. Saving
 * either serializes a whole one-page document, or rebuilds the existing text with newly serialized
 * page XML spliced in at positions found by a similar scan. Both scans and the splice work from
 * the stream position held on entry, so callers must place the stream at the start of the XML
 * first.
 */
using Conversion;
using Utilities;
using System;
using System.IO;

namespace PageCoordinates
{
    /// <summary>
    /// Its only state is the load-events object, which is handed to the mapper when a page is read
    /// in the document form.
    /// </summary>
    internal class ArtPageLoader
    {
        public const string XmlFileHead = "<?xml version=\"1.0\"?>\n";
        public const string XmlPageTag = "ARTPage";
        public const string XmlDocumentTag = "ARTDocument";
        /// <summary>
        /// Opening document tag carrying the XML Schema, schema-instance and default namespace
        /// declarations, followed by a newline.
        /// </summary>
        public const string XmlDocumentOpenTag = "<ARTDocument xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://tempuri.org/ARTXMLStorage.xsd\">\n";
        public const string XmlDocumentCloseTag = "</ARTDocument>";
        /// <summary>
        /// Passed to ArtPageMapper only on the document-form path of LoadPageFromXml; the
        /// single-page fallback and DeserializePage build mappers without it.
        /// </summary>
        private ImageGear.ART.ImGearARTLoadEvents loadEvents;
        public ImageGear.ART.ImGearARTLoadEvents LoadEvents { get { return loadEvents; } set { loadEvents = value; } }
        /// <summary>
        /// Returns the page at pageIndex by cutting its XML text out of the stream and loading only
        /// that text. Returns null when the position scan fails or the slice cannot be
        /// deserialized. The stream position is put back to where it was on entry in every case
        /// that returns.
        /// </summary>
        public ImageGear.ART.ImGearARTPage ReadPage(Stream stream, int pageIndex)
        {
            ImageGear.ART.ImGearARTPage page = null;
            // Kept so the caller's position is restored after both the marker scan and the
            // line-by-line read below have moved it.
            long startPosition = stream.Position;
            // Special handling to support loading of the format begin/end XML mark information
            TextSpan span = FindPageMarkers(stream, pageIndex);
            // FindPageMarkers returns null when no element matches pageIndex or the XML cannot be
            // parsed; page then stays null.
            if (span != null)
            {
                // Mark begin/end parsing worked.  Handle the begin/end pos info to load only the raw XML for this page
                StreamReader reader = new StreamReader(stream);
                // FindPageMarkers has already restored the stream position, so this reader starts
                // at the same text the scan saw. IXmlLineInfo line numbers are 1-based, so the
                // counter is incremented before the comparison. For example, lineStart 3 stops the
                // loop after the third ReadLine, with line holding that third line.
                int current = 0;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    current++;
                    if (current >= span.lineStart)
                        break;
                }
                // Initial accumulated text, resolved from a numeric key; it is replaced when the
                // first line still has content after trimming.
                string buffer = Utilities.TextResolver.DecodeString(305715191);
                if (line != null)
                {
                    // linePosStart is the column of the element's opening "<", so Remove drops the
                    // linePosStart - 1 characters before it. For example, with four spaces of
                    // indent the "<" is at column 5 and four characters are removed. The trim is
                    // skipped when linePosStart is 0.
                    if (span.linePosStart > 0)
                        line = line.Remove(0, span.linePosStart - 1);
                    // If trimming leaves an empty line, buffer keeps its initial value and nothing
                    // from that line is added.
                    if (line.Length > 0)
                        buffer = line + Utilities.TextResolver.DecodeString(305715190);
                    while ((line = reader.ReadLine()) != null)
                    {
                        current++;
                        // lineEnd 0 means no end position was found (the requested page is the
                        // last one), so the loop copies to the end of the stream. On the end line,
                        // Remove keeps only the first linePosEnd - 1 characters, which drops the
                        // following element's "<" and everything after it. That part is appended
                        // with no separator and reading stops.
                        if (span.lineEnd > 0 && current >= span.lineEnd)
                        {
                            // Process last line if we ate into it
                            line = line.Remove(span.linePosEnd - 1, line.Length - (span.linePosEnd - 1));
                            buffer = buffer + line;
                            break;
                        }
                        // Every complete line inside the slice is appended with a resolved
                        // separator after it.
                        buffer = buffer + line + Utilities.TextResolver.DecodeString(305715144);
                    }
                    // Build an ImGearARTDocument XML file from the valid portion of the XML file containing this page only
                    buffer = Utilities.TextResolver.DecodeString(305715146) + buffer + Utilities.TextResolver.DecodeString(305715145);
                    // Encoded with the shared TextBytes encoding; the serializer reads the bytes
                    // back through a MemoryStream.
                    byte[] bufferAsBytes = TextBytes.ByteEncoding.GetBytes(buffer);
                    if (bufferAsBytes != null)
                    {
                        // The memory stream is read-only. Index 0 is passed because the wrapped
                        // text holds only the requested page.
                        MemoryStream bufferStream = new MemoryStream(bufferAsBytes, false);
                        page = LoadPageFromXml(bufferStream, 0);
                    }
                }
            }
            // Reset input stream
            stream.Position = startPosition;

            // A freshly loaded page starts with MarksChanged cleared.
            if (page != null)
                page.MarksChanged = false;
            return page;
        }

        /// <summary>
        /// Deserializes single-page XML from the stream's current position and maps it to a page.
        /// Serializer exceptions reach the caller, unlike in LoadPageFromXml.
        /// </summary>
        public static ImageGear.ART.ImGearARTPage DeserializePage(Stream stream, int pageIndex)
        {
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ImageGear.ART.XML.ImGearARTPageXML));
            ImageGear.ART.XML.ImGearARTPageXML pageXml = (ImageGear.ART.XML.ImGearARTPageXML)xmlSerializer.Deserialize(stream);
            ImageGear.ART.ImGearARTPage page = new ArtPageMapper().ToPage(pageXml);
            return page;
        }
        /// <summary>
        /// Deserializes one mark object from the stream and returns the mark held in the entry
        /// produced by ArtPageMapper.ParseMarkObject.
        /// </summary>
        public ImageGear.ART.ImGearARTMark ReadMark(Stream stream)
        {
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ImageGear.ART.XML.ImGearARTMarkObjectXML));
            ImageGear.ART.XML.ImGearARTMarkObjectXML markXml = (ImageGear.ART.XML.ImGearARTMarkObjectXML)xmlSerializer.Deserialize(stream);
            Conversion.MarkEntry entry = new ArtPageMapper().ParseMarkObject(markXml);
            return entry.m_mark;
        }
        /// <summary>
        /// Writes page into stream according to mode. OVERWRITE serializes a one-page document at
        /// the current position. REPLACE, INSERT and APPEND scan the existing XML and rewrite the
        /// whole text from the entry position with the new page spliced in. When that scan fails, a
        /// fresh one-page document is written instead.
        /// </summary>
        public void SavePage(ImageGear.ART.ImGearARTPage page, Stream stream, ImageGear.Formats.ImGearSavingModes mode, int pageIndex)
        {
            if (mode == ImageGear.Formats.ImGearSavingModes.OVERWRITE)
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ImageGear.ART.XML.ImGearARTDocumentXML));
                ImageGear.ART.XML.ImGearARTDocumentXML documentXml = ArtPageMapper.ToDocumentXml(page);
                // Cutting the stream at the current position first means a shorter new document
                // leaves no old bytes after it.
                stream.SetLength(stream.Position);
                xmlSerializer.Serialize(stream, documentXml);
            }
            else
            {
                // The rebuilt text is written back starting here, replacing everything from this
                // position onward.
                long startPosition = stream.Position;
                // FindDocumentContent returns null only when the XML scan throws; that case falls
                // through to writing a fresh document.
                PageBounds contentInfo = FindDocumentContent(stream, pageIndex);
                if (contentInfo != null)
                {
                    // If content marks were found for the section, write out the replacement content
                    try
                    {
                        // headSpan marks where copying of old text stops, and tailSpan marks where
                        // old text resumes after the new page. Only head's end fields and tail's
                        // start fields are read below.
                        TextSpan headSpan = new TextSpan();
                        TextSpan tailSpan = new TextSpan();
                        switch (mode)
                        {
                            // Replace Existing Page (Use Content Info to calculate new page start and end)
                            case ImageGear.Formats.ImGearSavingModes.REPLACE:
                                {
                                    // pageNum is null when pageIndex is past the last page
                                    // element, so the page is appended instead.
                                    if (contentInfo.pageNum == null)
                                        goto case ImageGear.Formats.ImGearSavingModes.APPEND;
                                    // Head stops at the target page's opening "<". The tail
                                    // resumes where the next page begins, or at the closing
                                    // element when the target is last, so the old page's text is
                                    // dropped.
                                    headSpan.lineStart = 1;
                                    headSpan.linePosStart = 1;
                                    headSpan.lineEnd = contentInfo.pageNum.lineStart;
                                    headSpan.linePosEnd = contentInfo.pageNum.linePosStart;
                                    tailSpan.lineStart = contentInfo.pageNum.lineEnd;
                                    tailSpan.linePosStart = contentInfo.pageNum.linePosEnd;
                                    break;
                                }
                            // Insert a New Page
                            case ImageGear.Formats.ImGearSavingModes.INSERT:
                                {
                                    if (contentInfo.pageNum == null)
                                        goto case ImageGear.Formats.ImGearSavingModes.APPEND;
                                    // Head and tail both sit at the target page's start, so no old
                                    // text is dropped and the new page lands in front of the
                                    // existing page at pageIndex.
                                    headSpan.lineStart = 1;
                                    headSpan.linePosStart = 1;
                                    headSpan.lineEnd = contentInfo.pageNum.lineStart;
                                    headSpan.linePosEnd = contentInfo.pageNum.linePosStart;
                                    tailSpan.lineStart = contentInfo.pageNum.lineStart;
                                    tailSpan.linePosStart = contentInfo.pageNum.linePosStart;
                                    break;
                                }
                            // Append New Page
                            case ImageGear.Formats.ImGearSavingModes.APPEND:
                                {
                                    // Both spans sit at the end position recorded when the scan
                                    // reached its closing end element (column of its "<"), so the
                                    // new page goes just before that closing tag.
                                    headSpan.lineStart = 1;
                                    headSpan.linePosStart = 1;
                                    headSpan.lineEnd = contentInfo.pageEnd.lineEnd;
                                    headSpan.linePosEnd = contentInfo.pageEnd.linePosEnd;
                                    tailSpan.lineStart = contentInfo.pageEnd.lineEnd;
                                    tailSpan.linePosStart = contentInfo.pageEnd.linePosEnd;
                                    break;
                                }
                        }
                        StreamReader oldFileReader = new StreamReader(stream);
                        int current = 0;
                        string textLine;
                        // Receives the line on which the head cut happens, so the tail can reuse
                        // it when the tail starts on the same line.
                        string tempLine = Utilities.TextResolver.DecodeString(305715190);
                        string newPageContents = Utilities.TextResolver.DecodeString(305715148);
                        // Copies whole old lines with separators until the head's end line. On
                        // that line only the first linePosEnd - 1 characters are kept, appended
                        // without a line break.
                        while ((textLine = oldFileReader.ReadLine()) != null)
                        {
                            current++;
                            if (current >= headSpan.lineEnd)
                            {
                                tempLine = textLine;
                                textLine = textLine.Remove(headSpan.linePosEnd - 1, textLine.Length - (headSpan.linePosEnd - 1));
                                // 1 - Line, Append text (note, last line of page not terminated by new line)
                                newPageContents = newPageContents + textLine;
                                break;
                            }
                            // Append text and termination
                            newPageContents = newPageContents + textLine + Utilities.TextResolver.DecodeString(305715149);
                        }
                        // The new page is serialized on its own and then read back line by line so
                        // it can be placed into the old text.
                        MemoryStream pageOutput = new MemoryStream();
                        WritePageXml(page, pageOutput);
                        pageOutput.Position = 0;
                        StreamReader pageOutReader = new StreamReader(pageOutput);

                        // Handle indent or not of saved new page to be injected in existing archive
                        textLine = pageOutReader.ReadLine();
                        // The first two lines of the serialized page are discarded; the second is
                        // only tested for null. When no line follows them, firstLine stays true
                        // and the injected text is replaced by a single resolved string.
                        textLine = pageOutReader.ReadLine();
                        bool firstLine = true;
                        string indentText = Utilities.TextResolver.DecodeString(305715191);
                        if (textLine != null)
                        {
                            indentText = indentText + Utilities.TextResolver.DecodeString(305715145);
                            while ((textLine = pageOutReader.ReadLine()) != null)
                            {
                                indentText = indentText + textLine + Utilities.TextResolver.DecodeString(305715144);
                                firstLine = false;
                            }
                        }
                        if (firstLine == true)
                            indentText = Utilities.TextResolver.DecodeString(305715145);
                        newPageContents = newPageContents + indentText;

                        // If the tail begins on a later line, the reader skips ahead to it and
                        // drops its first linePosStart - 1 characters. Otherwise the tail is on
                        // the line where the head was cut, so the saved line loses the head's
                        // linePosEnd - 1 characters instead.
                        if (current < tailSpan.lineStart)
                        {
                            // current is compared before each ReadLine, so reading stops with
                            // textLine holding line tailSpan.lineStart.
                            while (current < tailSpan.lineStart && (textLine = oldFileReader.ReadLine()) != null)
                                current++;
                            if (textLine != null)
                                tempLine = textLine.Remove(0, tailSpan.linePosStart - 1);
                        }
                        else
                        {
                            tempLine = tempLine.Remove(0, headSpan.linePosEnd - 1);
                        }

                        // Terminate the new page contents and continue with remainder of file
                        newPageContents = newPageContents + tempLine + Utilities.TextResolver.DecodeString(305715190);
                        // Copies the remaining old lines unchanged, each followed by a resolved
                        // separator.
                        while ((textLine = oldFileReader.ReadLine()) != null)
                        {
                            current++;
                            newPageContents = newPageContents + textLine + Utilities.TextResolver.DecodeString(305715145);
                        }
                        byte[] pageOutputAsBytes = TextBytes.ByteEncoding.GetBytes(newPageContents);
                        if (pageOutputAsBytes != null)
                        {
                            // Rewinds to the entry position and writes the rebuilt text over the
                            // old content. SetLength then trims any old bytes left past the new
                            // end.
                            stream.Position = startPosition;
                            stream.Write(pageOutputAsBytes, 0, pageOutputAsBytes.Length);
                        }
                        stream.SetLength(stream.Position);
                    }
                    catch (Exception)
                    {
                        // Rethrows the caught exception unchanged, keeping its stack trace.
                        throw;
                    }
                }
                else
                {
                    // No usable positions: the page is serialized as a new one-page document from
                    // the entry position, and the stream is cut after it.
                    stream.Position = startPosition;
                    System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ImageGear.ART.XML.ImGearARTDocumentXML));
                    ImageGear.ART.XML.ImGearARTDocumentXML documentXml = ArtPageMapper.ToDocumentXml(page);
                    xmlSerializer.Serialize(stream, documentXml);
                    stream.SetLength(stream.Position);
                }
            }
        }
        /// <summary>
        /// Serializes a page in the single-page XML form; SavePage uses this to produce the text it
        /// splices in.
        /// </summary>
        public static void WritePageXml(ImageGear.ART.ImGearARTPage page, Stream stream)
        {
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ImageGear.ART.XML.ImGearARTPageXML));
            ImageGear.ART.XML.ImGearARTPageXML pageXml = ArtPageMapper.ToPageXml(page);
            xmlSerializer.Serialize(stream, pageXml);
        }
        /// <summary>
        /// Serializes a mark through the mapper's ToMarkObjectXmlWithoutId conversion.
        /// </summary>
        public void WriteMark(ImageGear.ART.ImGearARTMark mark, Stream stream)
        {
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ImageGear.ART.XML.ImGearARTMarkObjectXML));
            ImageGear.ART.XML.ImGearARTMarkObjectXML markXml = ArtPageMapper.ToMarkObjectXmlWithoutId(mark);
            xmlSerializer.Serialize(stream, markXml);
        }
        /// <summary>
        /// Tries the document form first and falls back to single-page XML from the same start
        /// position if it throws. Returns null when both attempts fail, or when the document parses
        /// but holds no pages; the second case does not trigger the fallback.
        /// </summary>
        private ImageGear.ART.ImGearARTPage LoadPageFromXml(Stream stream, int pageIndex)
        {
            ImageGear.ART.ImGearARTPage page = null;
            bool retryAsPage = false;

            long startingPosition = stream.Position;

            // Try full document Serialization first
            try
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ImageGear.ART.XML.ImGearARTDocumentXML));
                ImageGear.ART.XML.ImGearARTDocumentXML documentXml = (ImageGear.ART.XML.ImGearARTDocumentXML)xmlSerializer.Deserialize(stream);
                if (documentXml != null && documentXml.ARTPage.Length > 0)
                {
                    int pageToLoad = 0;
                    // An out-of-range index falls back to the first page; for example, three pages
                    // with pageIndex 5 load page 0.
                    if (documentXml.ARTPage.Length > pageIndex)
                        pageToLoad = pageIndex;

                    // Serialization succeeded - convert to Current structures
                    page = new ArtPageMapper { LoadEvents = this.LoadEvents }.ToPage(documentXml.ARTPage[pageToLoad]);
                }
            }
            // Current Structes not compatible with old structures - handle second serialization attempt below
            catch (System.Exception)
            {
                retryAsPage = true;
            }
            // OK, Now try to see if it is an old XML for a single old page structure
            if (retryAsPage == true)
            {
                try
                {
                    System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ImageGear.ART.XML.ImGearARTPageXML));
                    // The failed document attempt consumed part of the stream, so it is rewound
                    // before the second attempt.
                    stream.Position = startingPosition;
                    ImageGear.ART.XML.ImGearARTPageXML pageXml = (ImageGear.ART.XML.ImGearARTPageXML)xmlSerializer.Deserialize(stream);

                    // Serialization succeeded - convert to Current structures
                    page = new ArtPageMapper().ToPage(pageXml);
                }
                // Known Format - Serialization did not work.  Unknown incompatibility - skip page
                catch (System.Exception)
                {
                }
            }

            return page;
        }
        // Find line numbers for start and end of given page within a document
        private static TextSpan FindPageMarkers(Stream stream, int pageIndex)
        {
            // Restored before returning so ReadPage can read the same text again.
            long startPosition = stream.Position;
            TextSpan span = null;

            // Counts matching page elements in order. The element numbered pageIndex sets the span
            // start and the next one sets its end. For example, with pageIndex 1 the first match
            // is skipped, the second sets the start and the third ends the scan.
            int pageCount = 0;
            try
            {
                System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(stream);
                // With no resolver, the reader does not fetch external DTDs or entities during the
                // scan.
                reader.XmlResolver = null;
                System.Xml.IXmlLineInfo lineInfo = (System.Xml.IXmlLineInfo)reader;
                while (reader.Read())
                {
                    if (reader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        if (reader.Name == Utilities.TextResolver.DecodeString(305715186))
                        {
                            // Found optional mark begin
                            if (pageCount == pageIndex)
                            {
                                // Found requested page number - set start pos
                                span = new TextSpan();
                                span.lineStart = lineInfo.LineNumber;
                                // For an element, LinePosition points at its name just after "<",
                                // so subtracting 1 gives the column of the "<" itself.
                                span.linePosStart = lineInfo.LinePosition - 1;
                            }
                            else if (pageCount == pageIndex + 1)
                            {
                                // The end is the start of the next page element, at the same
                                // column convention as the start.
                                span.lineEnd = lineInfo.LineNumber;
                                span.linePosEnd = lineInfo.LinePosition - 1;
                                // N + 1 since exact end position between this page and next not valid
                                break;
                            }
                            // Skip contents between begin and end indexes
                            reader.Skip();
                            // Skip has moved past the whole page subtree, so elements nested
                            // inside a page are never counted.
                            pageCount++;
                        }
                    }
                    else if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
                    {
                        // Closing a different, resolved element name ends the span. For an end
                        // tag, LinePosition points at the name after "</", so subtracting 2 gives
                        // the "<" column. ReadPage then cuts the line there.
                        if (reader.Name == Utilities.TextResolver.DecodeString(305715144))
                        {
                            if (span != null)
                            {
                                span.lineEnd = lineInfo.LineNumber;
                                span.linePosEnd = lineInfo.LinePosition - 2;  // 2 - Exact end of Line does not include >
                                break;
                            }
                        }
                    }
                }
                // If PageEnd not found - last page in document - set file end location
                if (span != null && span.lineEnd == 0)
                {
                    // Save for appending contents to end of file
                    span.posEndFile = stream.Position;
                }

            }
            catch (System.Exception)
            {
                // Any parse failure discards a partly filled span, so ReadPage returns no page.
                span = null;
            }
            stream.Position = startPosition;
            return span;
        }

        // Find line numbers for start and end of given page within a document
        private PageBounds FindDocumentContent(Stream stream, int pageIndex)
        {
            // Collects the first page's start and end, the target page's span and the position of
            // the closing element, for SavePage to use.
            PageBounds bounds = new PageBounds();

            long startPosition = stream.Position;

            // Incremented after each page element, so it equals the number of page elements passed
            // so far.
            int pageCount = 0;
            try
            {
                System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(stream);
                reader.XmlResolver = null;
                System.Xml.IXmlLineInfo lineInfo = reader;

                // Its start is updated at every page element, and its end is set when the closing
                // element is reached.
                TextSpan endSpan = new TextSpan();
                while (reader.Read())
                {
                    if (reader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        // Only the first page element creates pageStart. The second (pageCount 1)
                        // sets pageStart's end, and pageNum follows the same start/next-start rule
                        // as FindPageMarkers.
                        if (reader.Name == Utilities.TextResolver.DecodeString(305715147))
                        {
                            // Found optional mark begin
                            if (bounds.pageStart == null)
                            {
                                bounds.pageStart = new TextSpan();
                                bounds.pageStart.lineStart = lineInfo.LineNumber;
                                bounds.pageStart.linePosStart = lineInfo.LinePosition - 1;
                            }
                            if (pageCount == 1)
                            {
                                bounds.pageStart.lineEnd = lineInfo.LineNumber;
                                bounds.pageStart.linePosEnd = lineInfo.LinePosition - 2;
                            }
                            if (pageCount == pageIndex)
                            {
                                // Found requested page number - set start pos
                                bounds.pageNum = new TextSpan();
                                bounds.pageNum.lineStart = lineInfo.LineNumber;
                                bounds.pageNum.linePosStart = lineInfo.LinePosition - 1;
                            }
                            if (pageCount == pageIndex + 1)
                            {
                                bounds.pageNum.lineEnd = lineInfo.LineNumber;
                                bounds.pageNum.linePosEnd = lineInfo.LinePosition - 1;
                            }
                            endSpan.lineStart = lineInfo.LineNumber;
                            endSpan.linePosStart = lineInfo.LinePosition;
                            // Skip contents between begin and end indexes
                            reader.Skip();
                            pageCount++;
                        }
                    }
                    else if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
                    {
                        // The closing element stops the scan. If the target page is the last one
                        // and has no end yet, its end is set here to the closing tag's "<" column.
                        if (reader.Name == Utilities.TextResolver.DecodeString(305715146))
                        {
                            // End of the document tag
                            if (endSpan != null)
                            {
                                endSpan.lineEnd = lineInfo.LineNumber;
                                endSpan.linePosEnd = lineInfo.LinePosition - 2;  // 2 - Exact end of Line does not include >
                            }

                            if (bounds.pageNum != null && bounds.pageNum.lineEnd == 0 && pageCount == pageIndex + 1)
                            {
                                // Special case - last page in document = delete page content through to end of document
                                bounds.pageNum.lineEnd = lineInfo.LineNumber;
                                bounds.pageNum.linePosEnd = lineInfo.LinePosition - 2;  // 2 - Exact end of Line does not include >
                                break;
                            }
                            break;
                        }
                    }
                }
                // If PageEnd not found - last page in document - set file end location
                if (endSpan != null && endSpan.lineEnd == 0)
                {
                    // Save for appending contents to end of file
                    endSpan.posEndFile = stream.Position;
                }
                bounds.pageEnd = endSpan;
            }
            catch (System.Exception)
            {
                // A parse failure returns null, and SavePage then writes a fresh document.
                bounds = null;
            }
            stream.Position = startPosition;
            return bounds;
        }

        /// <summary>
        /// Serializes a one-page document at the current position without truncating the stream.
        /// </summary>
        private static void WriteDocumentXml(ImageGear.ART.ImGearARTPage page, Stream stream)
        {
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ImageGear.ART.XML.ImGearARTDocumentXML));
            ImageGear.ART.XML.ImGearARTDocumentXML documentXml = ArtPageMapper.ToDocumentXml(page);
            xmlSerializer.Serialize(stream, documentXml);
        }
    }
}
