// Stand-in for Visual Studio 2022's IDE part: the user-options stream (OLE IStream) the solution hands a package,
// over a MemoryStream.
using System;
using System.IO;
using Microsoft.VisualStudio.OLE.Interop;

namespace VisualStudioStandIn
{
    internal sealed class MemoryComStream : IStream
    {
        private readonly MemoryStream stream;

        public MemoryComStream(byte[] content = null)
        {
            stream = new MemoryStream();
            if (content != null)
            {
                stream.Write(content, 0, content.Length);
                stream.Position = 0;
            }
        }

        public byte[] ToArray() => stream.ToArray();

        public void Read(byte[] pv, uint cb, out uint pcbRead)
        {
            pcbRead = (uint)stream.Read(pv, 0, (int)Math.Min(cb, (uint)pv.Length));
        }

        public void Write(byte[] pv, uint cb, out uint pcbWritten)
        {
            stream.Write(pv, 0, (int)cb);
            pcbWritten = cb;
        }

        public void Seek(LARGE_INTEGER dlibMove, uint dwOrigin, ULARGE_INTEGER[] plibNewPosition)
        {
            long position = stream.Seek(dlibMove.QuadPart, dwOrigin == 0 ? SeekOrigin.Begin : dwOrigin == 1 ? SeekOrigin.Current : SeekOrigin.End);
            if (plibNewPosition != null && plibNewPosition.Length > 0)
            {
                plibNewPosition[0].QuadPart = (ulong)position;
            }
        }

        public void SetSize(ULARGE_INTEGER libNewSize)
        {
            stream.SetLength((long)libNewSize.QuadPart);
        }

        /// <summary>
        /// Only the size is set and grfStatFlag is ignored, where IStream::Stat fills the whole
        /// STATSTG, including its type and, unless STATFLAG_NONAME is given, its name.
        /// </summary>
        public void Stat(STATSTG[] pstatstg, uint grfStatFlag)
        {
            pstatstg[0].cbSize.QuadPart = (ulong)stream.Length;
        }

        public void Commit(uint grfCommitFlags)
        {
        }

        public void CopyTo(IStream pstm, ULARGE_INTEGER cb, ULARGE_INTEGER[] pcbRead, ULARGE_INTEGER[] pcbWritten) { throw new NotImplementedException(); }
        public void Revert() { throw new NotImplementedException(); }
        public void LockRegion(ULARGE_INTEGER libOffset, ULARGE_INTEGER cb, uint dwLockType) { throw new NotImplementedException(); }
        public void UnlockRegion(ULARGE_INTEGER libOffset, ULARGE_INTEGER cb, uint dwLockType) { throw new NotImplementedException(); }
        public void Clone(out IStream ppstm) { throw new NotImplementedException(); }
    }
}
