/*
 * Writes zip archives and splits files into numbered parts on disk. The public static
 * CreateZipSegments compresses one file and, whenever the output file passes
 * CECommon.Global.DownloadPartSize megabytes, closes that archive and opens another named with the
 * next three-digit suffix, starting a new entry with the same name. Each part is therefore a
 * complete archive holding a slice of the input. The segmentsCreated value passed in and returned
 * carries the part count across calls, so names continue from earlier parts. SplitZipFile instead
 * cuts an existing file into raw byte ranges, and GenerateZip packs whole files into one archive.
 */
namespace CyteNix.Services;

using System.IO;
using System.IO.Compression;
using CEStructures;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;

/// <summary>
/// Helper class for zip file processing (extraction and generation).
/// </summary>
public class ZipHandlingService
{
    /// <summary>
    /// Adds a file to a segmented zip file, starting a new segment whenever the current one
    /// grows above the configured download part size.
    /// </summary>
    /// <param name="path">The path to the zip file.</param>
    /// <param name="zipFileName">The name of the zip file to create.</param>
    /// <param name="segmentsCreated">Track of the number of files at each point of processing.</param>
    public static int CreateZipSegments(string path, string zipFileName, int segmentsCreated)
    {
        // The public entry point always uses the System.IO.Compression variant, not either
        // SharpZipLib variant.
        return CreateZipSegments_SystemIO(path, zipFileName, segmentsCreated);
    }

    /// <summary>
    /// Copies the file into parts named zipFilePath.001, .002 and so on, each up to maxPartSize
    /// bytes, and returns their paths in order. For example, a 2.5 MB file with maxPartSize of 1 MB
    /// gives three parts of 1, 1 and 0.5 MB. An empty file gives an empty list.
    /// </summary>
    public static async Task<List<string>> SplitZipFile(string zipFilePath, long maxPartSize)
    {
        var parts = new List<string>();
        byte[] buffer = new byte[1024 * 1024];
        int partNumber = 1;
        await using var sourceStream = new FileStream(zipFilePath, FileMode.Open, FileAccess.Read);
        // The outer loop stops when the source is fully read, so a file whose length is an exact
        // multiple of maxPartSize gets no empty trailing part.
        while (sourceStream.Position < sourceStream.Length)
        {
            string partFileName = $"{zipFilePath}.{partNumber:D3}";
            await using var partStream = new FileStream(partFileName, FileMode.Create, FileAccess.Write);
            long remainingBytes = maxPartSize;
            while (remainingBytes > 0)
            {
                // Reads no more than the part still has room for, so a part never exceeds
                // maxPartSize even with the 1 MB buffer.
                int toRead = (int)Math.Min(buffer.Length, remainingBytes);
                int bytesRead = await sourceStream.ReadAsync(buffer.AsMemory(0, toRead));
                if (bytesRead == 0) break;
                await partStream.WriteAsync(buffer.AsMemory(0, bytesRead));
                remainingBytes -= bytesRead;
            }
            partNumber++;
            parts.Add(partFileName);
        }
        return parts;
    }

    /// <summary>
    /// Generates a zip file containing the specified list of file paths.
    /// </summary>
    /// <param name="zipFileName">Full path for the output .zip file.</param>
    /// <param name="files">Absolute paths of files to add to the archive.</param>
    public void GenerateZip(string zipFileName, List<string> files)
    {
        try
        {
            using var stream = new FileStream(zipFileName, FileMode.Create, FileAccess.Write);
            using var archive = new ZipArchive(stream, ZipArchiveMode.Create);
            foreach (var file in files)
            {
                // Entries take only the file name, so folder structure is lost and two inputs with
                // the same name become two entries with the same name.
                var entryName = Path.GetFileName(file);
                var entry = archive.CreateEntry(entryName, CompressionLevel.Optimal);
                using var entryStream = entry.Open();
                using var fileStream = File.OpenRead(file);
                fileStream.CopyTo(entryStream);
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// SharpZipLib variant that takes the entry name from the caller and always counts from zero,
    /// so the first part is always zipFileName.001. It returns the number of parts written.
    /// </summary>
    protected int CreateZipSegments(string path, string zipFileName, string entryFileName)
    {
        int segmentsCreated = 0;
        // Converts megabytes to bytes, e.g. a DownloadPartSize of 10 gives 10485760.
        int SegmentSize = CECommon.Global.DownloadPartSize * 1024 * 1024;

        string fname = $"{zipFileName}.{(segmentsCreated + 1):000}";
        FileStream? fileStream = null;
        ICSharpCode.SharpZipLib.Zip.ZipOutputStream? zipOutputStream = null;
        try
        {
            fileStream = new FileStream(fname, FileMode.Create);
            zipOutputStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(fileStream) { UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.Dynamic };
            zipOutputStream.SetLevel(9);

            using (FileStream inputStream = System.IO.File.OpenRead(path))
            {
                var ZipEntryName = entryFileName;
                var zipEntry =
                    new ICSharpCode.SharpZipLib.Zip.ZipEntry(ZipEntryName)
                    {
                        DateTime = System.IO.File.GetLastWriteTime(path)
                    };

                zipOutputStream.PutNextEntry(zipEntry);

                // Zip the file in buffered chunks
                // the "using" will close the stream even if an exception occurs
                byte[] buffer = new byte[4096];
                int nRead;

                while ((nRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    zipOutputStream.Write(buffer, 0, nRead);

                    // The size is checked after each write of up to 4096 input bytes, so a part
                    // rolls over once it has grown past the limit rather than exactly at it.
                    if (fileStream.Length > SegmentSize)
                    {
                        // CloseEntry, then Finish to write the central directory, then closing
                        // both streams leaves the finished part readable as an archive on its own.
                        zipOutputStream.CloseEntry();
                        zipOutputStream.Finish();
                        zipOutputStream.Close();
                        fileStream.Close();
                        segmentsCreated++;

                        // next part
                        fname = $"{zipFileName}.{(segmentsCreated + 1):000}";
                        fileStream = new FileStream(fname, FileMode.Create);
                        zipOutputStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(fileStream) { UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.Dynamic };
                        zipOutputStream.SetLevel(9);

                        // A new entry with the same name and date is started in each new
                        // segment, and the input continues from where the previous segment
                        // stopped.
                        zipEntry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(ZipEntryName) { DateTime = zipEntry.DateTime };
                        // The continued data goes into a fresh entry in the new part, so
                        // extraction yields one piece of the input per part.
                        zipOutputStream.PutNextEntry(zipEntry);
                    }
                }
                zipOutputStream.CloseEntry();
            }
            // Counts the last part, which is still open when the loop ends.
            segmentsCreated++;
        }
        finally
        {
            // On the normal path this Finish writes the last part's central directory before the
            // streams are disposed.
            if (zipOutputStream != null)
            {
                zipOutputStream.Finish();
            }
            zipOutputStream?.Dispose();
            fileStream?.Dispose();
        }
        return segmentsCreated;
    }

    /// <summary>
    /// Same process as the protected overload, but the entry is named after the input file, and
    /// numbering continues from the segmentsCreated passed in.
    /// </summary>
    private static int CreateZipSegments_SharpZipLib(string path, string zipFileName, int segmentsCreated)
    {
        int SegmentSize = CECommon.Global.DownloadPartSize * 1024 * 1024;
        string fname = $"{zipFileName}.{(segmentsCreated + 1):000}";
        FileStream? fileStream = null;
        ICSharpCode.SharpZipLib.Zip.ZipOutputStream? zipOutputStream = null;
        try
        {
            fileStream = new FileStream(fname, FileMode.Create);
            zipOutputStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(fileStream) { UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.Dynamic };
            zipOutputStream.SetLevel(9);

            using (FileStream inputStream = System.IO.File.OpenRead(path))
            {
                var ZipEntryName = Path.GetFileName(path);
                var zipEntry =
                    new ICSharpCode.SharpZipLib.Zip.ZipEntry(ZipEntryName)
                    {
                        DateTime = System.IO.File.GetLastWriteTime(path)
                    };

                zipOutputStream.PutNextEntry(zipEntry);

                // Zip the file in buffered chunks
                // the "using" will close the stream even if an exception occurs
                byte[] buffer = new byte[4096];
                int nRead;

                while ((nRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    zipOutputStream.Write(buffer, 0, nRead);

                    if (fileStream.Length > SegmentSize)
                    {
                        zipOutputStream.CloseEntry();
                        zipOutputStream.Finish();
                        zipOutputStream.Close();
                        fileStream.Close();
                        segmentsCreated++;

                        // next part
                        fname = $"{zipFileName}.{(segmentsCreated + 1):000}";
                        fileStream = new FileStream(fname, FileMode.Create);
                        zipOutputStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(fileStream) { UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.Dynamic }; 
                        zipOutputStream.SetLevel(9);

                        zipEntry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(ZipEntryName) { DateTime = zipEntry.DateTime };
                        zipOutputStream.PutNextEntry(zipEntry);
                    }
                }
                zipOutputStream.CloseEntry();
            }
            segmentsCreated++;
        }
        finally
        {
            if (zipOutputStream != null)
            {
                zipOutputStream.Finish();
            }
            zipOutputStream?.Dispose();
            fileStream?.Dispose();
        }
        return segmentsCreated;
    }

    /// <summary>
    /// With zipFileName "out.zip" and segmentsCreated 2, the first part is out.zip.003. One
    /// rollover moves to out.zip.004 with the count at 3, and the final increment returns 4, the
    /// total number of parts so far.
    /// </summary>
    private static int CreateZipSegments_SystemIO(string path, string zipFileName, int segmentsCreated)
    {
        int SegmentSize = CECommon.Global.DownloadPartSize * 1024 * 1024;
        byte[] buffer = new byte[4096];
        string fname = $"{zipFileName}.{(segmentsCreated + 1):000}";
        FileStream? fileStream = null;
        ZipArchive? zipArchive = null;
        try
        {
            fileStream = new FileStream(fname, FileMode.Create, FileAccess.Write);
            // leaveOpen keeps the file stream alive when the archive is disposed, so the file
            // stream is disposed separately at each rollover and in the outer finally.
            zipArchive = new ZipArchive(fileStream, ZipArchiveMode.Create, leaveOpen: true);

            var ZipEntryName = Path.GetFileName(path);
            using (FileStream inputStream = System.IO.File.OpenRead(path))
            {
                var zipEntry = zipArchive.CreateEntry(ZipEntryName, CompressionLevel.Optimal);
                var entryStream = zipEntry.Open();
                try
                {
                    int nRead;
                    while ((nRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        entryStream.Write(buffer, 0, nRead);

                        // Compressed data may still be held in the entry stream, so the file
                        // length read here can lag behind what has been written.
                        if (fileStream.Length > SegmentSize)
                        {
                            // Disposing the archive in Create mode completes it on disk before the
                            // next part's file is created.
                            zipArchive.Dispose();
                            fileStream.Dispose();
                            segmentsCreated++;

                            // next part
                            fname = $"{zipFileName}.{(segmentsCreated + 1):000}";
                            fileStream = new FileStream(fname, FileMode.Create, FileAccess.Write);
                            zipArchive = new ZipArchive(fileStream, ZipArchiveMode.Create, leaveOpen: true);
                            zipEntry = zipArchive.CreateEntry(ZipEntryName, CompressionLevel.Optimal);
                            // Reassigning entryStream means the inner finally disposes the entry
                            // of the current part, not the first one.
                            entryStream = zipEntry.Open();
                        }
                    }
                }
                finally
                {
                    // Disposing the entry stream here completes the last entry before the outer
                    // finally disposes its archive.
                    entryStream.Dispose();
                }
            }
            segmentsCreated++;
        }
        finally
        {
            zipArchive?.Dispose();
            fileStream?.Dispose();
        }

        return segmentsCreated;
    }

}
