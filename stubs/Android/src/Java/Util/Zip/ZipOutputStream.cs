// Stand-in for Mono.Android (not served): Java.Util.Zip.ZipOutputStream, writes a zip archive.
using System.IO;
using System.IO.Compression;

namespace Java.Util.Zip
{
    /// <summary>
    /// Each entry put is a deflated file of the archive; closing finishes the archive and closes
    /// the stream.
    /// </summary>
    public class ZipOutputStream : Lang.Object
    {
        private readonly ZipArchive _archive;
        private Stream _entry;

        public ZipOutputStream(Stream output)
        {
            _archive = new ZipArchive(output, ZipArchiveMode.Create, false);
        }

        public void PutNextEntry(ZipEntry e)
        {
            CloseEntry();
            _entry = _archive.CreateEntry(e.Name, CompressionLevel.Optimal).Open();
        }

        public void Write(byte[] buffer, int offset, int count) => _entry.Write(buffer, offset, count);

        public void CloseEntry()
        {
            _entry?.Dispose();
            _entry = null;
        }

        public void Close()
        {
            CloseEntry();
            _archive.Dispose();
        }
    }
}
