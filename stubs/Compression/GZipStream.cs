// Stand-in for Unity.IO.Compression: CompressionMode and GZipStream, handed on to System.IO.Compression.
using System.IO;

namespace Unity.IO.Compression
{
    public enum CompressionMode
    {
        Decompress = 0,
        Compress = 1,
    }

    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode) : this(stream, mode, false) { }

        /// <summary>
        /// An undefined mode decompresses here, where the library throws ArgumentException.
        /// </summary>
        public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen)
            : base(stream, mode == CompressionMode.Compress
                ? System.IO.Compression.CompressionMode.Compress
                : System.IO.Compression.CompressionMode.Decompress, leaveOpen)
        {
        }
    }
}
