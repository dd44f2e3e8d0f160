/*
 * Holds one piece of content for a file in a working directory, either in memory as pending
 * content or on disk. SetContent takes ownership of a stream and, unless keepOpen is set, copies
 * it to the file at once. With keepOpen the file stays open and exclusively locked until
 * FlushToFile writes it or CloseContent discards it. ReadContent returns a fresh MemoryStream
 * copy, preferring pending content over the file. OpenFile resolves the path and retries a locked
 * file for about ten seconds, and ReleaseFile closes the file only when keepOpen is off.
 */
using System;
using System.IO;
using System.Threading;
using System.Globalization;

namespace App.Layout
{
internal sealed class TempFileStream
{
    #region // Methods

	internal TempFileStream(string fileName, bool keepOpen, string directory, string fileNameFormat)
	{	
		this.keepOpen = keepOpen;    
		this.fileName = fileName;
		this.directory = directory;
		this.fileNameFormat = fileNameFormat;
	}

    internal Stream ReadContent()
	{	
	    try
	    {	
		    // In read mode with keepOpen off, a missing file leaves fileStream null instead of
		    // creating the file.
		    OpenFile(false);
    	
		    MemoryStream result = new MemoryStream();
		
	    	if (pendingContent == null)
		    {	
				// A missing file with nothing pending yields an empty stream at position 0 rather
				// than an error.
				if (!File.Exists(filePath) && fileStream == null && !keepOpen)
				{	
					result.Write(new byte[0], 0, 0);
					result.Flush();
					result.Seek(0, SeekOrigin.Begin);
					return result;
                }
                
				CopyStream(result, fileStream);
			}
			else
			{	
                CopyStream(result, pendingContent);
		    }
    	
		    return result;
        }
        finally
        {
            // The returned copy does not depend on the file, so the file is closed here unless
            // keepOpen holds it.
            ReleaseFile();
        }

	}    	

	internal void SetContent(Stream content)
	{	
        try
        {
		    // Opening for writing creates the file if needed and locks it exclusively before the
		    // content is stored.
		    OpenFile(true);
    	    
		    if (pendingContent != null)
		    {	
                pendingContent.Dispose();
			    pendingContent = null;
		    }
    	
		    // The caller's stream is owned from here on and must be seekable for CopyStream; it is
		    // disposed by the next SetContent, FlushToFile or CloseContent.
		    pendingContent = content;
    	
		    if (keepOpen == false)
		    {	
                FlushToFile();
		    }
		}
        finally
        {
            ReleaseFile();
        }
	}    	

	internal void CloseContent()
	{	
        if (pendingContent != null)
        {	
            pendingContent.Dispose();
            pendingContent = null;
        }
        // Clearing keepOpen is what lets ReleaseFile close the file; pending content is dropped
        // without being written.
        keepOpen = false;
        ReleaseFile();
    }

	internal void FlushToFile()
	{	
        if (pendingContent != null)
	    {	
		    // Relies on fileStream being open, as SetContent arranges; the file is truncated and
		    // replaced by the pending bytes.
		    CopyStream(fileStream, pendingContent);
            pendingContent.Dispose();
		    pendingContent = null;
	        keepOpen = false;
            ReleaseFile();
	    }
        // Runs even when nothing is pending, so any flush ends keepOpen and closes a kept-open
        // file.
        keepOpen = false;
        ReleaseFile();
    }

	static void CopyStream(Stream target, Stream source)
	{	
		// Both streams must be seekable. For example, 600 source bytes are copied as reads of 256,
		// 256 and 88 bytes, and the target is then rewound so readers start at its beginning.
		source.Seek(0, SeekOrigin.Begin);
    	
		// Copy location buffer contents to target file
		target.Seek(0, SeekOrigin.Begin);
		target.SetLength(0);
		
		int bufferSize = 256;
		byte[] buffer = new byte[bufferSize];
		int bytesRead = source.Read(buffer, 0, bufferSize);
    	
		while (bytesRead > 0)
		{	
			target.Write(buffer, 0, bytesRead);
			bytesRead = source.Read(buffer, 0, bufferSize);
		}
		
		target.Flush();
		target.Seek(0, SeekOrigin.Begin);
		source.Flush();
	}

    /// <summary>
    /// Output location is a file, open the file if not open already. If something goes wrong, then stop. 
    /// </summary>
    /// <param name="forWriting">Whether the file is opened for writing.</param>
	void OpenFile(bool forWriting)
	{	
        string directory = this.directory;
        // Characters missing from a short directory are read as '\0'.
        char first = directory.Length > 0 ? directory[0] : '\0';
        char second = directory.Length > 1 ? directory[1] : '\0';

        string path;

        // A directory beginning with a separator followed by Path.DirectorySeparatorChar, such as
        // a UNC prefix, is joined by plain concatenation with the raw name and skips
        // fileNameFormat. Any other directory goes through Path.Combine with the formatted name:
        // the format "{0}.tmp" with the name "a" gives "a.tmp".
        if ((first == Path.DirectorySeparatorChar || first == Path.AltDirectorySeparatorChar)
            && first != Path.VolumeSeparatorChar && second == Path.DirectorySeparatorChar)
        {	
			path = directory + fileName;
			this.filePath = path;
        }
        else
        {
			this.filePath = Path.Combine(directory, string.Format(CultureInfo.InvariantCulture, this.fileNameFormat, fileName));
			path = this.filePath;
        }
		
		// filePath is refreshed even when a stream is already open, and that open stream is
		// reused.
		if (fileStream != null)
		{	
            return;
        }
        
		DateTime start, now;
		start = DateTime.Now;
		now = DateTime.Now;
		TimeSpan elapsed = now - start;
		
        // Loops while the seconds part of the elapsed time is below 10. An IOException, such as a
        // sharing violation, waits one second and retries, while any other exception propagates.
        while (elapsed.Seconds < 10)
		{	
			try
			{	
                if (this.keepOpen || forWriting)
                {	
                    // FileShare.None keeps other openers out for as long as this stream stays
                    // open.
                    fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    if (fileStream != null)
                        break;
                }
				else 
                {	
					if (File.Exists(path))
					{	
						fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
						if (fileStream != null)
                            break;
					}
					else
                    {	
						// A missing file in read mode is not an error: the loop ends with
						// fileStream null, and no exception is thrown.
						break;
                    }
                }
			}
			catch (IOException)
			{	
				Thread.Sleep(1000);
            }
			
			now = DateTime.Now;
			elapsed = now - start;
        }

		if (fileStream == null && elapsed.Seconds >= 10)
		{
			throw new IOException("The file could not be opened: " + path);
		}

	}

    void ReleaseFile()
    {
        // With keepOpen set, the stream and its exclusive lock survive between calls.
        if (!this.keepOpen)
		{
			if (fileStream != null)
			{	
				fileStream.Close();
				fileStream = null;
			}
		}
    }
    #endregion // Methods


    #region // Fields

    bool keepOpen;


    string fileName;


    string directory;


    string fileNameFormat;


    /// <summary>
    /// Set by every OpenFile call; ReadContent tests it to see whether the file exists.
    /// </summary>
    string filePath;


    FileStream fileStream;


    /// <summary>
    /// Content that has been set but not yet written to the file; while present it takes precedence
    /// over the file in ReadContent.
    /// </summary>
    Stream pendingContent;

    #endregion // Fields
}
}
