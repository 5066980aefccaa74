// Stand-in for Microsoft.Internal.VisualStudio.Shell.DataStreamFromComStream (Microsoft.VisualStudio.Shell.15.0
// 17.14): a working System.IO.Stream over an OLE IStream, through which the package reads and writes its .suo
// user options. Every member maps onto the wrapped IStream; Dispose does not touch it.
using System;
using System.IO;
using Microsoft.VisualStudio.OLE.Interop;

namespace Microsoft.Internal.VisualStudio.Shell
{
    /// <summary>
    /// Read copies through a temporary buffer of count bytes and returns however many bytes the
    /// IStream reports, while Write throws an IOException on a short write. Length, Position and
    /// Seek call IStream.Stat and IStream.Seek each time, so every query is a COM call and nothing
    /// is cached.
    /// </summary>
    public class DataStreamFromComStream : Stream, IDisposable
    {
        private const uint STREAM_SEEK_SET = 0;
        private const uint STREAM_SEEK_CUR = 1;
        private const uint STREAM_SEEK_END = 2;
        private const uint STATFLAG_NONAME = 1;

        private readonly IStream comStream;

        public DataStreamFromComStream(IStream comStream)
        {
            if (comStream == null)
            {
                throw new ArgumentNullException(nameof(comStream));
            }
            this.comStream = comStream;
        }

        public override bool CanRead => true;

        public override bool CanSeek => true;

        public override bool CanWrite => true;

        public override long Length
        {
            get
            {
                STATSTG[] stat = new STATSTG[1];
                comStream.Stat(stat, STATFLAG_NONAME);
                return (long)stat[0].cbSize.QuadPart;
            }
        }

        public override long Position
        {
            get { return Seek(0, SeekOrigin.Current); }
            set { Seek(value, SeekOrigin.Begin); }
        }

        public override void Flush()
        {
            comStream.Commit(0);
        }

        public override int Read(byte[] buffer, int index, int count)
        {
            CheckRange(buffer, index, count);
            if (count == 0)
            {
                return 0;
            }
            byte[] data = new byte[count];
            uint read;
            comStream.Read(data, (uint)count, out read);
            Array.Copy(data, 0, buffer, index, (int)read);
            return (int)read;
        }

        public override void Write(byte[] buffer, int index, int count)
        {
            CheckRange(buffer, index, count);
            if (count == 0)
            {
                return;
            }
            byte[] data = buffer;
            if (index != 0)
            {
                data = new byte[count];
                Array.Copy(buffer, index, data, 0, count);
            }
            uint written;
            comStream.Write(data, (uint)count, out written);
            if (written != (uint)count)
            {
                throw new IOException("IStream.Write wrote " + written + " of " + count + " bytes.");
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            uint comOrigin;
            switch (origin)
            {
                case SeekOrigin.Begin: comOrigin = STREAM_SEEK_SET; break;
                case SeekOrigin.Current: comOrigin = STREAM_SEEK_CUR; break;
                case SeekOrigin.End: comOrigin = STREAM_SEEK_END; break;
                default: throw new ArgumentOutOfRangeException(nameof(origin));
            }
            ULARGE_INTEGER[] newPosition = new ULARGE_INTEGER[1];
            comStream.Seek(new LARGE_INTEGER { QuadPart = offset }, comOrigin, newPosition);
            return (long)newPosition[0].QuadPart;
        }

        public override void SetLength(long value)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value));
            }
            comStream.SetSize(new ULARGE_INTEGER { QuadPart = (ulong)value });
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private static void CheckRange(byte[] buffer, int index, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }
            if (index < 0 || count < 0 || count > buffer.Length - index)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
        }
    }
}
